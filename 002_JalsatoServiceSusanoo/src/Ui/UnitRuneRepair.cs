/*
 * One row in a rune repair list, showing the rune clip, its name, a gauge with now/max counts of
 * remaining uses, a new marker, the lord it is equipped on, and a repair price button. init fills
 * all of this from a RuneData; when the rune is already under repair it attaches a countdown view
 * and disables the price button. setRepairTime later attaches or removes that view as the time
 * changes. The unit registers no button handlers, and its press visuals change only when the on*
 * methods are called. BtnPriceRuneRepair drives the price button's frames and its
 * enough/not-enough number displays.
 */
using Jalsato;

namespace Jalsato.Service.Susanoo.Ui
{
internal class UnitRuneRepair : ViewBase
{
	private LWF.Movie _btnMc;
	private LWF.Button _btn;
	private LWF.Movie _btnMcInfo;
	private LWF.Button _btnInfo;
	private LWF.Movie _btnInfoMc;
	
	private BtnPriceRuneRepair _btnPriceMc;
	
	private bool _isBtnEnabled;
	
	private NumDigit3 _maxNum;
	
	/// <summary>
	/// X offsets for the max count, indexed by the digit count of the usable count; only indices 0
	/// to 3 exist.
	/// </summary>
	private ListEx<int> _xArr = new ListEx<int>() { 0, 14, 26, 38 };
	private NumDigit3 _nowNum;
	
	private GaugeBarNoTexture _gaugeBar;
	
	private LWF.Movie _newMc;
	
	private RepairViewRuneEquipUnit	_repairView;
	private LWF.Movie _targetRepair;
	/// <summary>
	/// Linkage name of the countdown clip, which is attached under targetRepair as "repairView".
	/// </summary>
	private string LINKAGE_REPAIR = "_runeRepair__runeUnit_repairView";
	
	private LWF.Movie _runeTarget;
	
	private RuneData _runeData;
	
	private LWF.Movie _equipLord;
	private LWF.Movie _iconTarget;
	
	public UnitRuneRepair( LWF.Movie mc ) : base( mc )
	{
		_btnMc = this.mc.SearchMovieInstance( "btnMc", true );
		_btn = ButtonSearcher.search( _btnMc, "btn" );
		_btnMcInfo = this.mc.SearchMovieInstance( "btnMcInfo", true );
		_btnInfo = ButtonSearcher.search( _btnMcInfo, "btn" );
		_btnInfoMc = this.mc.SearchMovieInstance( "btnInfoMc", true );
		
		_btnPriceMc = new BtnPriceRuneRepair( this.mc.SearchMovieInstance( "btnPrice", true ) );
		
		_isBtnEnabled = true;
		
		_maxNum = new NumDigit3( this.mc.SearchMovieInstance( "maxNum", true ) );
		_nowNum = new NumDigit3( this.mc.SearchMovieInstance( "nowNum", true ) );
		
		_gaugeBar = new GaugeBarNoTexture( this.mc.SearchMovieInstance( "gaugeBar", true ) );
		
		_runeTarget = this.mc.SearchMovieInstance( "runeTarget", true );
		
		_newMc = this.mc.SearchMovieInstance( "newMc", true );
		_targetRepair = this.mc.SearchMovieInstance( "targetRepair", true );
		
		_equipLord = this.mc.SearchMovieInstance( "equipLord", true );
		_iconTarget = _equipLord.SearchMovieInstance( "iconTarget", true );
	}
	
	public void init( RuneData runeData )
	{
		_runeData = runeData;
		
		setTxt( "txtRuneName", _runeData.getJName() );
		
		_gaugeBar.setParam( _runeData.getNumUsable(), _runeData.getNumMaxUsable() );
		
		_nowNum.setNum( runeData.getNumUsable() );
		_maxNum.setNum( runeData.getNumMaxUsable() );
		// With 7 usable the string is "7" with length 1, so maxNum sits 14 right of nowNum; 120
		// usable gives length 3 and an offset of 38.
		string temp = "" + runeData.getNumUsable();
		int length = temp.Length;
		_maxNum.setX( _nowNum.getX() + _xArr[ length ] );
		_btnInfoMc.GotoAndStop( "def" );
		
		// A rune under repair always shows its price as enough; otherwise getIsEnoughRepair
		// decides.
		_btnPriceMc.init( runeData.getNumRepairType(), runeData.getNumRepair(), (_runeData.getIsRepair() || runeData.getIsEnoughRepair()) );
		
		_newMc.Visible = _runeData.getIsNew();
		
		if( _runeData.getIsRepair() )
		{
			_targetRepair.AttachMovie( LINKAGE_REPAIR, "repairView", -1, false, null,
				(LWF.Movie movie)=>{
					_repairView = new RepairViewRuneEquipUnit( movie );
					_repairView.setRestTime( _runeData.getRepairTime() );
				}, null, null, null, null );
			
			// This must follow _btnPriceMc.init, which jumps to the def frame and would undo an
			// earlier disable.
			_btnPriceMc.disable();
		}
		
		_attachLWF( _runeTarget, "rune_m." + _runeData.getName(), "rune", null );
		
		// A null or empty lord name hides the whole equipped-lord block instead of attaching an
		// icon.
		if( _runeData.getEquipLordName() != null && _runeData.getEquipLordName() != string.Empty )
		{			
			_attachLWF( _iconTarget, "icon_s." + _runeData.getEquipLordName(), "icon", null );
		}
		else
		{
			_equipLord.Visible = false;
		}
	}
	
	public void setNumUsable()
	{
		// Rereads the stored RuneData, so change the rune's usable count first and then call this
		// to redraw the gauge and counts.
		RuneData runeData = _runeData;
		
		_gaugeBar.setParam( runeData.getNumUsable(), runeData.getNumMaxUsable() );
		
		_nowNum.setNum( runeData.getNumUsable() );
		_maxNum.setNum( runeData.getNumMaxUsable() );
		string temp = "" + runeData.getNumUsable();
		int length = temp.Length;
		_maxNum.setX( _nowNum.getX() + _xArr[ length ] );
	}
	
	public void setRepairTime( int restTime )
	{
		// There are four cases. With no view, a time of 0 or less does nothing, and a time above 0
		// attaches a view and disables the price button. With a view, 0 or less removes it, and
		// any other time updates its countdown.
		if( _repairView == null )
		{
			if( restTime <= 0 )
			{
				return;
			}
			
			_targetRepair.AttachMovie( LINKAGE_REPAIR, "repairView", -1, false, null,
				(LWF.Movie movie)=>{
					_repairView = new RepairViewRuneEquipUnit( movie );
					_repairView.setRestTime( restTime );
				}, null, null, null, null );
			
			_btnPriceMc.disable();
		}
		else
		{
			if( restTime <= 0 )
			{
				// Removing the view does not re-enable the price button; setBtnEnable does that.
				_repairView.finalize();
				_targetRepair.DetachMovie( "repairView" );
				_repairView = null;
				return;
			}
			_repairView.setRestTime( restTime );
		}
	}
	
	public bool getIsRepair()
	{
		return _runeData.getIsRepair();
	}
	
	public void setIsEnough( bool isEnough )
	{
		_btnPriceMc.setIsEnough( isEnough );
	}
	
	public void setBtnEnable( bool boo )
	{
		if( boo )
		{
			_btnPriceMc.enable();
		}
		else
		{
			_btnPriceMc.disable();	
		}
		
		// This flag, not the frame shown, is what onPressBtn and onReleaseBtn check.
		_isBtnEnabled = boo;
	}
	
	public bool getBtnEnable()
	{
		return _isBtnEnabled;
	}
	
	public RuneData getRuneData()
	{
		return _runeData;
	}
	
	public SizeData getSizeBtn()
	{
		// Rectangle in this unit's parent coordinates: for mc.x 100, button clip x 20, width 50
		// and scaleX 2, the x range is 120 to 220. Y is computed the same way.
		float i00 = mc.x + _btnMc.x;
		float i10 = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
		float i01 = mc.y + _btnMc.y;
		float i11 = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;
		SizeData sizeData = new SizeData( i00, i10, i01, i11 );
		return sizeData;
	}
	
	public SizeData getSizeBtnInfo()
	{
		float i00 = mc.x + _btnMcInfo.x;
		float i10 = mc.x + _btnMcInfo.x + _btnInfo.width * _btnMcInfo.scaleX;
		float i01 = mc.y + _btnMcInfo.y;
		float i11 = mc.y + _btnMcInfo.y + _btnInfo.height * _btnMcInfo.scaleY;
		SizeData sizeData = new SizeData( i00, i10, i01, i11 );
		return sizeData;
	}
	
	public void onPressInfo()
	{
		_btnInfoMc.GotoAndPlay( "press" );
	}
	
	public void onReleaseInfo()
	{
		_btnInfoMc.GotoAndPlay( "release" );
	}
	
	public void onPressBtn()
	{
		// Presses and releases are ignored while setBtnEnable(false) is in effect.
		if( ! _isBtnEnabled )
		{
			return;
		}
		_btnPriceMc.press();
	}
	
	public void onReleaseBtn()
	{
		if( ! _isBtnEnabled )
		{
			return;
		}
		
		_btnPriceMc.release();
	}
	
	public override void finalize()
	{
		_btn = null;
		_btnMc = null;
		_btnInfoMc.Stop();
		_btnInfoMc = null;
		_btnMcInfo = null;
		_btnInfo = null;
		
		_gaugeBar.finalize();
		_gaugeBar = null;
		
		_maxNum.finalize();
		_maxNum = null;
		_nowNum.finalize();
		_nowNum = null;
		
		if( _repairView != null )
		{
			_repairView.finalize();
			_targetRepair.DetachMovie( "repairView" );
			_repairView = null;
		}
		_repairView = null;
		_newMc = null;
		
		// An icon is attached only when a lord name exists, so it is detached only if present.
		if( _iconTarget[ "icon" ] != null )
		{
			_iconTarget.DetachLWFObject( "icon" );
		}
		_iconTarget = null;
		_equipLord = null;
		
		_runeTarget.DetachLWFObject( "rune" );
		_runeTarget = null;
		
		_runeData = null;
		
		base.finalize ();
	}
}

/// <summary>
/// Price button whose def, press, release and disable frames are driven by UnitRuneRepair; the
/// not-enough number display is optional.
/// </summary>
internal class BtnPriceRuneRepair : ViewBase
{
	private NumPrice _numPrice;
	private NumPrice _numPriceNotEnough;
	
	public BtnPriceRuneRepair( LWF.Movie mc ) : base( mc )
	{
		_numPrice = new NumPrice( this.mc.SearchMovieInstance( "numPrice", true ) );
		// Without a numPriceNotEnough child the field stays null, and every use of it is skipped.
		if( this.mc.SearchMovieInstance( "numPriceNotEnough", true ) != null)
		{
			_numPriceNotEnough = new NumPrice( this.mc.SearchMovieInstance( "numPriceNotEnough", true ) );
		}
	}
	
	public void init( string priceType, int num, bool isEnough = true )
	{
		_numPrice.setIcon( priceType );
		_numPrice.setNum( num );
		if( _numPriceNotEnough != null)
		{
			_numPriceNotEnough.setIcon( priceType );
			_numPriceNotEnough.setNum( num );
			setIsEnough( isEnough );
		}
		
		mc.GotoAndStop( "def" );
	}
	
	/// <summary>
	/// Shows exactly one of the two number displays: numPrice when enough, numPriceNotEnough
	/// otherwise.
	/// </summary>
	public void setIsEnough( bool isEnough )
	{
		if( _numPriceNotEnough != null)
		{
			if( isEnough )
			{
				_numPrice.setVisible( true );
				_numPriceNotEnough.setVisible( false );
			}
			else
			{
				_numPrice.setVisible( false );
				_numPriceNotEnough.setVisible( true );
			}
		}
	}
	
	public void press()
	{
		mc.GotoAndPlay( "press" );
	}
	
	public void release()
	{
		mc.GotoAndPlay( "release" );
	}
	
	public void disable()
	{
		mc.GotoAndStop( "disable" );
	}
	
	public void enable()
	{
		mc.GotoAndStop( "def" );
	}
	
	public override void finalize()
	{
		_numPrice.finalize();
		_numPrice = null;
		if( _numPriceNotEnough != null)
		{
			_numPriceNotEnough.finalize();
			_numPriceNotEnough = null;
		}
		base.finalize ();
	}
}

}
