/*
 * Modal dialog for closing or choosing a private or public lobby. The constructor sizes a dimming
 * layer and hides the dialog. init wires the three buttons, shows the dialog and tweens it in.
 * Each button press is dispatched as one of the LobbySelectDialogEvent names. finalize removes the
 * button handlers before finalizing the buttons.
 */
using LWF;
using TweenLWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class LobbySelectDialog : ViewBase
	{
		// mc
		private Movie _black;
		private Button _btn;
		
		private SubButton _btnClose;
		private SubButton _btnPrivate;
		private SubButton _btnPublic;
		
		// value
		private float _mcScale;
		private float _width;
		private float _height;

		public LobbySelectDialog(Movie mc, float width, float height, bool isTablet) : base( mc ) {
			this._black = this.mc.SearchMovieInstance( "black" );
			this._btn = ButtonSearcher.search( this._black, "btn" );
			
			this._btnClose = new SubButton(this.mc.SearchMovieInstance( "btnCloseLobbySelect" ));
			this._btnPrivate = new SubButton(this.mc.SearchMovieInstance( "btnPrivateLobbySelect" ));
			this._btnPublic = new SubButton(this.mc.SearchMovieInstance( "btnPublicLobbySelect" ));
			
			// On tablets the dialog is drawn at 1.5 times scale, so the screen size is multiplied
			// by 0.666666 (about 1 / 1.5) to get its size in the dialog's own units.
			if( isTablet ) {
				this._mcScale = 1.5f;
				this._width = width * 0.666666f;
				this._height = height * 0.666666f;
				this._black.x = -MathEx.Floor( this._width );
				this._black.y = -MathEx.Floor( this._height );
				this._black.scaleX = this._width / this._btn.width * 2;
				this._black.scaleY = this._height / this._btn.height * 2;
			} else {
				this._mcScale = 1f;
				this._width = width;
				this._height = height;
				// The dialog is centred on screen, so the dimming layer starts one full width and
				// height above and left of the centre and is scaled to twice that size. With width
				// 960 on a phone it spans local x from -960 to 960, which is screen x from -480 to
				// 1440.
				this._black.x = -MathEx.Floor( this._width );
				this._black.y = -MathEx.Floor( this._height );
				this._black.scaleX = this._width / this._btn.width * 2;
				this._black.scaleY = this._height / this._btn.height * 2;
			}
			this.mc.x = width / 2;
			this.mc.y = height / 2;
			
			this._black.alpha = BLACK_FRONT_ALPHA;
			
			// The dialog starts transparent and hidden, at _mcScale divided by BLACK_FRONT_ALPHA.
			// init's tween brings alpha to 1 and scale to _mcScale with back-out easing.
			this.mc.alpha = 0f;
			this.mc.scaleX = this.mc.scaleY = this._mcScale / BLACK_FRONT_ALPHA;
			this.mc.Visible = false;
		}
		
		// ____________________________________________________________________________________________________ initarea

		public void init() {
			LobbySelectDialog t = this;
			this._btnClose.AddEH( SubButton.PRESS, delegate() {
				t._close();
			});
			this._btnClose.init();
			
			this._btnPrivate.AddEH( SubButton.PRESS, delegate() {
				t._onPrivate();
			});
			this._btnPrivate.init();
			
			this._btnPublic.AddEH( SubButton.PRESS, delegate() {
				t._onPublic();
			});
			this._btnPublic.init();
			
			// The constructor hid the clip, so it is made visible before the tween starts.
			this.mc.Visible = true;
			LWFTween
				.AddTween( this.mc )
				.Alpha( 1f )
				.ScaleX( this._mcScale )
				.ScaleY( this._mcScale )
				.Duration( 6 )
				.Delay( 1 )
				.SetEasing( TweenLWF.Tween.Easing.Back.Out )
				.Start();
		}
		
		private void _close() {
			this.DispatchE( LobbySelectDialogEvent.CLOSE );
		}
		
		private void _onPrivate() {
			this.DispatchE( LobbySelectDialogEvent.PRIVATE );
		}

		private void _onPublic() {
			this.DispatchE( LobbySelectDialogEvent.PUBLIC );
		}
		
		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			this._btnClose.ClearEH( SubButton.PRESS );
			this._btnClose.finalize();
			this._btnClose = null;
			
			this._btnPrivate.ClearEH( SubButton.PRESS );
			this._btnPrivate.finalize();
			this._btnPrivate = null;
			
			this._btnPublic.ClearEH( SubButton.PRESS );
			this._btnPublic.finalize();
			this._btnPublic = null;
			
			base.finalize();
		}
	}
}
