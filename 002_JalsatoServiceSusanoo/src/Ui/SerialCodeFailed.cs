/*
 * Error dialog for a serial code, built like the success dialog but taking the title and body
 * strings directly. The constructor centres and hides the clip. init sets the text, makes close
 * and OK dispatch SerialCodeFailedEvent names and animates the clip in, and finalize clears the
 * handlers.
 */
using Jalsato;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
internal class SerialCodeFailed : ViewBase
{	
	private SubButton _btnClose;
	private SubButton _btnOk;
	
	private LWF.Movie _txtMain;
	private LWF.Movie _txtTitle;
		
	private float _width;
	private float _height;
		
	private float _mcScale = 1f;
	
	public SerialCodeFailed( LWF.Movie mc, float width, float height, bool isTablet) : base( mc )
	{
		_btnClose = new SubButton( this.mc.SearchMovieInstance( "btnCloseSerialCodeFailed", true ) );
		_btnOk = new SubButton( this.mc.SearchMovieInstance( "btnOkSerialCodeFailed", true ) );
		
		_txtMain = this.mc.SearchMovieInstance( "txtMain", true );
		_txtTitle = this.mc.SearchMovieInstance( "txtMain", true );
		
		// The 1.5 tablet scale is both the enlarged size and the target of the opening tween.
		if( isTablet )
		{
			_mcScale = 1.5f;
		}
		
		setX( width / 2f );
		setY( height / 2f );
		
		_width = width / _mcScale;
		_height = height / _mcScale;
		
		this.mc.alpha = 0f;
		this.mc.scaleY = this.mc.scaleX = _mcScale * BLACK_FRONT_ALPHA;
		this.mc.Visible = false;
	}
	
	/// <summary>
	/// Call this after construction; it is the only place the clip is made visible.
	/// </summary>
	public void init( string txtTitle, string txtMain )
	{
		setTxt( "txtTitle", txtTitle );
		setTxt( "txtMain", txtMain );

		_btnClose.init();
		_btnClose.AddEH( SubButton.PRESS, ()=>{
			_close();
		} );
		_btnOk.init();
		_btnOk.AddEH( SubButton.PRESS, ()=>{
			_ok();
		} );
		
		mc.Visible = true;
		
		// Fades alpha from 0 to 1 and grows from the reduced start scale to the full scale with a
		// Back.Out overshoot.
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
		DispatchE( SerialCodeFailedEvent.OK );
	}
	
	private void _close()
	{
		DispatchE( SerialCodeFailedEvent.CLOSE );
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

internal class SerialCodeFailedEvent
{
	public const string CLOSE = "CLOSE_SerialCodeFailedEvent";
	public const string OK = "OK_SerialCodeFailedEvent";
	public SerialCodeFailedEvent ()
	{
	}
}

}
