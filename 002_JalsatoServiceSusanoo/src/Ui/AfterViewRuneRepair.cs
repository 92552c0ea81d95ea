/*
 * Shows a rune that is being repaired, its remaining repair time and a crystal price button, and
 * turns the two button presses into CANCEL or USE_CRYSTAL events for its listener. The constructor
 * finds the child clips, and init fills them from a RuneData and the two prices. setRestTime and
 * setPriceCrystal update the timer and the price afterwards, and finalize removes the handlers and
 * releases the clips.
 */
using Jalsato;

namespace Jalsato.Service.Susanoo.Ui
{
internal class AfterViewRuneRepair : ViewBase
{
	/// <summary>
	/// Event names passed to DispatchE; a listener must compare against these same strings.
	/// </summary>
	public static string CANCEL = "CANCEL_AfterViewRuneRepair";
	public static string USE_CRYSTAL = "USE_CRYSTAL_AfterViewRuneRepair";
	
	private SubButton _btnCancel;
	private ButtonPrice _btnDone;
	private RestTimeView _restTimeView;
	/// <summary>
	/// These keep the prices given to init; setPriceCrystal does not update them.
	/// </summary>
	public int numCrystalsRequired{ get; private set; }
	public int numCrystalsShortage{ get; private set; }
	
	private LWF.Movie _runeTarget;
	
	private LWF.Movie _effect;
	
	public AfterViewRuneRepair( LWF.Movie mc ) : base( mc )
	{
		_btnCancel = new SubButton( this.mc.SearchMovieInstance( "btnCancelRuneRepair", true ) );
		_btnDone = new ButtonPrice( this.mc.SearchMovieInstance( "btnDoneRuneRepair", true ) );
		_restTimeView = new RestTimeView( this.mc.SearchMovieInstance( "restTimeView", true ), false );
		
		_runeTarget = this.mc.SearchMovieInstance( "runeTarget", true );
		_effect = this.mc.SearchMovieInstance( "effect", true );
	}
	
	public void init( RuneData runeData, int numPriceDone, int numPriceShortage )
	{
		numCrystalsRequired = numPriceDone;
		numCrystalsShortage	= numPriceShortage;
		
		_btnCancel.AddEH( SubButton.PRESS, ()=>{
			_cancel();
		} );
		_btnCancel.init();
		// A shortage of 0 shows the price as affordable, while a shortage of 5 shows it as not
		// enough.
		_btnDone.setPrice( "crystal", numPriceDone, numPriceShortage == 0 );
		_btnDone.AddEH( SubButton.PRESS, ()=>{
			_useCrystal();
		} );
		_btnDone.init();
		
		setTxt( "txtRuneName", runeData.getJName() );
		
		_restTimeView.timeCount( runeData.getRepairTime() );
		
		// The rune clip is attached under the name "rune", which finalize uses to detach it.
		_attachLWF( _runeTarget, "rune_m." + runeData.getName(), "rune", null );
	}
	
	public void setRestTime( int restTime )
	{
		_restTimeView.timeCount( restTime );
	}
	
	public void setPriceCrystal( int numPriceDone, bool isEnough )
	{
		_btnDone.setPrice( "crystal", numPriceDone, isEnough );
	}
	
	private void _cancel()
	{
		DispatchE( CANCEL );
	}
	
	private void _useCrystal()
	{
		DispatchE( USE_CRYSTAL );
	}
	
	public override void finalize ()
	{
		_btnCancel.ClearEH( SubButton.PRESS );
		_btnCancel.finalize();
		_btnCancel = null;
		
		_btnDone.ClearEH( SubButton.PRESS );
		_btnDone.finalize();
		_btnDone = null;
		
		_effect.Stop();
		_effect = null;
		
		_restTimeView.finalize();
		_restTimeView = null;
		
		_runeTarget.DetachLWFObject( "rune" );
		_runeTarget = null;
		
		base.finalize ();
	}
}

}
