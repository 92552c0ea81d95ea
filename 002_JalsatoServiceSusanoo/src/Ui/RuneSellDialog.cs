/*
 * Confirmation dialog for selling a rune. It shows a signed price with a currency icon, an
 * optional rare-rune warning, and close, no and yes buttons that each dispatch a
 * RuneSellDialogEvent. The constructor centres the clip and hides it at zero alpha and a reduced
 * scale. init fills the content, wires the buttons and tweens the clip in, and finalize removes
 * the button handlers and releases the child clips.
 */
using Jalsato;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
internal class RuneSellDialog : ViewBase
{
	//Text
	private string TXT_attention = "txtAttention";
	
	private SubButton _btnClose;
	private SubButton _btnNo;
	private SubButton _btnYes;
	
	private LWF.Movie _minus;
	private LWF.Movie _plus;
	private NumDigit8 _numPrice;
	private LWF.Movie _icon;
	private LWF.Movie _attention;
	
	private float _width;
	private float _height;
	
	private float _mcScale = 1f;
	
	public RuneSellDialog( LWF.Movie mc, float width, float height, bool isTablet ) : base( mc )
	{
		_btnClose = new SubButton( this.mc.SearchMovieInstance( "btnCloseRuneSellDialog", true ) );
		_btnNo = new SubButton( this.mc.SearchMovieInstance( "btnNoRuneSellDialog", true ) );
		_btnYes = new SubButton( this.mc.SearchMovieInstance( "btnYesRuneSellDialog", true ) );
		
		_minus = this.mc.SearchMovieInstance( "minus", true );
		_plus = this.mc.SearchMovieInstance( "plus", true );
		_numPrice = new NumDigit8( this.mc.SearchMovieInstance( "numPrice", true ) );
		_icon = this.mc.SearchMovieInstance( "icon", true );
		
		_attention = this.mc.SearchMovieInstance( "attention", true );
		
		// Tablets draw the dialog 1.5 times larger; this scale is also the final value of the
		// opening tween.
		if( isTablet )
		{
			_mcScale = 1.5f;
		}
		
		_width = width / _mcScale;
		_height = height / _mcScale;
		
		setX( width / 2f );
		setY( height / 2f );
		
		// Starts at the scale times BLACK_FRONT_ALPHA, so the tween in init can grow it to the
		// full scale while it fades in.
		this.mc.scaleY = this.mc.scaleX = _mcScale * BLACK_FRONT_ALPHA;
		this.mc.alpha = 0f;
		this.mc.Visible = false;
	}
	
	public void init( string priceType, int priceNum, bool isRareRune )
	{
		_attention.Visible = isRareRune;
		
		_btnClose.AddEH( SubButton.PRESS, ()=>{
			_close();
		} );
		_btnClose.init();
		_btnNo.AddEH( SubButton.PRESS, ()=>{
			_no();
		} );
		_btnNo.init();
		_btnYes.AddEH( SubButton.PRESS, ()=>{
			_yes();
		} );
		_btnYes.init();
		
		// The number display gets the absolute value and the sign is shown separately: -300 shows
		// 300 with the minus clip, while 0 or 300 shows the plus clip.
		int price = priceNum < 0 ? -priceNum : priceNum;
		_numPrice.setNum( price );
		_minus.Visible = priceNum < 0;
		_plus.Visible = priceNum >= 0;
		
		// priceType must name a frame label in the icon clip.
		_icon.GotoAndStop( priceType );
		
		mc.Visible = true;
		
		LWFTween.AddTween( mc )
			.Alpha( 1f )
			.ScaleX( _mcScale )
			.ScaleY( _mcScale )
			.Duration( 6 )
			.Delay( 1 )
			.SetEasing( TweenLWF.Tween.Easing.Back.Out )
			.Start();
	}
	
	private void _close()
	{
		DispatchE( RuneSellDialogEvent.CLOSE );
	}
	
	private void _yes()
	{
		DispatchE( RuneSellDialogEvent.YES );
	}
	
	private void _no()
	{
		DispatchE( RuneSellDialogEvent.NO );
	}
	
	public override void finalize ()
	{
		_btnClose.ClearEH( SubButton.PRESS );
		_btnClose.finalize();
		_btnClose = null;
		
		_btnNo.ClearEH( SubButton.PRESS );
		_btnNo.finalize();
		_btnNo = null;
		
		_btnYes.ClearEH( SubButton.PRESS );
		_btnYes.finalize();
		_btnYes = null;
		
		_numPrice.finalize();
		_numPrice = null;
		
		_icon.Stop();
		_icon = null;
		
		_minus = null;
		_plus = null;
		
		base.finalize ();
	}
}

internal class RuneSellDialogEvent
{
	public const string CLOSE = "CLOSE_RuneSellDialogEvent";
	public const string YES = "YES_RuneSellDialogEvent";
	public const string NO = "NO_RuneSellDialogEvent";
	public RuneSellDialogEvent ()
	{
	}
}

}
