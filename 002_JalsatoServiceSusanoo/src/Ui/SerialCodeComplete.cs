/*
 * Success dialog for a serial code. init writes the title and body from a SerialCodeData and makes
 * the close and OK buttons dispatch SerialCodeCompleteEvent names. It then fades and scales in the
 * clip, which the constructor left hidden and centred. finalize removes the PRESS handlers before
 * releasing the buttons.
 */
using Jalsato;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
internal class SerialCodeComplete : ViewBase
{	
	private SubButton _btnClose;
	private SubButton _btnOk;
	
	private LWF.Movie _txtMain;
	private LWF.Movie _txtTitle;
	
	
	private float _width;
	private float _height;
	
	private float _mcScale = 1f;
	
	public SerialCodeComplete( LWF.Movie mc, float width, float height, bool isTablet) : base( mc )
	{
		_btnClose = new SubButton( this.mc.SearchMovieInstance( "btnCloseSerialCodeComplete", true ) );
		_btnOk = new SubButton( this.mc.SearchMovieInstance( "btnOkSerialCodeComplete", true ) );
		
		_txtMain = this.mc.SearchMovieInstance( "txtMain", true );
		_txtTitle = this.mc.SearchMovieInstance( "txtMain", true );

		// Tablets use a 1.5 scale, which is also the end value of the tween in init.
		if( isTablet )
		{
			_mcScale = 1.5f;
		}
		
		_width = width / _mcScale;
		_height = height / _mcScale;
		
		this.mc.alpha =0f;
		// The clip begins transparent, hidden and shrunk by BLACK_FRONT_ALPHA, so nothing shows
		// until init runs.
		this.mc.scaleY = this.mc.scaleX = _mcScale * BLACK_FRONT_ALPHA;
		this.mc.Visible = false;
		
		setX( width / 2f );
		setY( height / 2f );
	}
	
	public void init( SerialCodeData serialCodeData )
	{
		// Text is set through setTxt by field name, so the clip needs text fields named txtTitle
		// and txtMain.
		setTxt( "txtTitle", serialCodeData.TxtTitle );
		setTxt( "txtMain", serialCodeData.TxtMain );
		
		_btnClose.init();
		_btnClose.AddEH( SubButton.PRESS, ()=>{
			_close();
		} );
		_btnOk.init();
		_btnOk.AddEH( SubButton.PRESS, ()=>{
			_ok();
		} );
		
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
	
	private void _ok()
	{
		DispatchE( SerialCodeCompleteEvent.OK );
	}
	
	private void _close()
	{
		DispatchE( SerialCodeCompleteEvent.CLOSE );
	}
	
	public override void finalize ()
	{
		_btnClose.ClearEH( SubButton.PRESS );
		_btnClose.finalize();
		_btnClose = null;
		
		_btnOk.ClearEH( SubButton.PRESS );
		_btnOk.finalize();
		_btnOk = null;
		
		base.finalize ();
	}
}

internal class SerialCodeCompleteEvent
{
	public const string CLOSE = "CLOSE_SerialCodeCompleteEvent";
	public const string OK = "OK_SerialCodeCompleteEvent";
	public SerialCodeCompleteEvent ()
	{
	}
}

}
