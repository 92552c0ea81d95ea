/*
 * Serial code entry dialog, plus SerialCodeData, the title and body pair that SerialCodeComplete
 * displays. SerialCodeInput reports presses on its two text-entry buttons as PUSH_TXT_INPUT1/2
 * events. It lets the listener write or read the text in txtInput1 and txtInput2, and dispatches
 * SEND or CLOSE from its sub-buttons. Like the other dialogs it starts hidden, centred and shrunk,
 * and init makes it visible with a tween.
 */
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Immutable pair of strings, set only through the constructor.
	/// </summary>
	public class SerialCodeData
	{
		private string txtTitle;
		private string txtMain;
		
		public SerialCodeData( string txtTitle, string txtMain )
		{
			this.txtTitle = txtTitle;
			this.txtMain = txtMain;
		}
		
		public string TxtTitle
		{
			get
			{
				return txtTitle;
			}
		}
		
		public string TxtMain
		{
			get
			{
				return txtMain;
			}
		}
	}

	
	internal class SerialCodeInput : ViewBase
	{
		private SubButton _btnClose;
		private SubButton _btnSend;
		
		private LWF.Button _btnTxtInput1;
		private LWF.Button _btnTxtInput2;
		
		private float _width;
		private float _height;
		
		private float _mcScale = 1f;
		
		
		public SerialCodeInput (LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnClose = new SubButton( this.mc.SearchMovieInstance( "btnCloseSerialCodeInput", true ) );
			_btnSend = new SubButton( this.mc.SearchMovieInstance( "btnSendSerialCodeInput", true ) );
			
			// The input fields are raw LWF buttons found by name rather than SubButton wrappers,
			// so they register with LwfButtonEvent.PRESS.
			_btnTxtInput1 = ButtonSearcher.search( this.mc, "btnInput1SerialCodeInput" );
			_btnTxtInput2 = ButtonSearcher.search( this.mc, "btnInput2SerialCodeInput" );
			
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
		
		public void init()
		{
			_btnClose.init();
			_btnClose.AddEH( SubButton.PRESS, ()=>{
				_close();
			} );
			_btnSend.init();
			_btnSend.AddEH( SubButton.PRESS, ()=>{
				_send();
			} );
			
			// Pressing an input only raises an event; entering the text is left to the listener,
			// which writes it back with setInputTxt1 or setInputTxt2.
			_btnTxtInput1.AddEH( LwfButtonEvent.PRESS, ()=>{
				DispatchE( SerialCodeInputEvent.PUSH_TXT_INPUT1 );		
			} );
			_btnTxtInput2.AddEH( LwfButtonEvent.PRESS, ()=>{
				DispatchE( SerialCodeInputEvent.PUSH_TXT_INPUT2 );		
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
		
		public void setInputTxt1( string txt )
		{
			setTxt( "txtInput1", txt );
		}
		
		public void setInputTxt2( string txt )
		{
			setTxt( "txtInput2", txt );	
		}
		
		/// <summary>
		/// Returns whatever text the txtInput1 field holds now, such as text stored earlier by
		/// setInputTxt1.
		/// </summary>
		public string getInputTxt1()
		{
			return mc.GetText( "txtInput1" );	
		}
		public string getInputTxt2()
		{
			return mc.GetText( "txtInput2" );	
		}
		
		private void _send()
		{
			DispatchE( SerialCodeInputEvent.SEND );	
		}
		
		private void _close()
		{
			DispatchE( SerialCodeInputEvent.CLOSE );
		}
		
		public override void finalize ()
		{
			_btnClose.ClearEH( SubButton.PRESS );
			_btnClose.finalize();
			_btnClose = null;
			
			_btnSend.ClearEH( SubButton.PRESS );
			_btnSend.finalize();
			_btnSend = null;
			
			// Only the SubButtons get ClearEH and finalize; the two input button references are
			// simply dropped.
			_btnTxtInput1 = null;
			_btnTxtInput2 = null;
			
			base.finalize ();
		}
	}
	
	internal class SerialCodeInputEvent
	{
		public const string CLOSE = "CLOSE_SerialCodeInputEvent";
		public const string SEND = "SEND_SerialCodeInputEvent";
		public const string PUSH_TXT_INPUT1 = "PUSH_TXT_INPUT1_SERIAL_CODE_INPUT_EVENT";
		public const string PUSH_TXT_INPUT2 = "PUSH_TXT_INPUT2_SERIAL_CODE_INPUT_EVENT";
		
		public SerialCodeInputEvent ()
		{
		}
	}
	
}
