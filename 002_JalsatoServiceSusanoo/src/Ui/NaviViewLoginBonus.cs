/*
 * Balloon that announces a received bonus. init sets the amount, shows the icon frame named by
 * bonusType and plays the clip from frame 1. The clip's timeline fires the onShowNaviView event,
 * which stops playback, removes the handler and dispatches ON_SHOW_NAVI.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class NaviViewLoginBonus : ViewBase
	{
		public static string ON_SHOW_NAVI = "ON_SHOW_NaviViewLoginBonus";
		
		// text
		private string TXT_CrystalExp = "txtCrystalExp";
		
		// action
		private string ON_SHOW = "onShowNaviView";

		// mc
		private Movie _hukidasi;
		private NumDigit8 _numBonus;
		private Movie _icon;

		public NaviViewLoginBonus(Movie mc) : base( mc ) {
			this._hukidasi = this.mc.SearchMovieInstance( "hukidasi" );
			this._numBonus = new NumDigit8(_hukidasi.SearchMovieInstance( "numBonus" ));
			this._icon = this._hukidasi.SearchMovieInstance( "icon" );
		}
		
		// ____________________________________________________________________________________________________ initarea

		public void init( string bonusType, int bonusNum, int limitDay = 0 ) {
			this._numBonus.setNum( bonusNum );
			// bonusType is used directly as a frame label of the icon clip.
			this._icon.GotoAndStop( bonusType );
			
			if( bonusType == "crystal" && limitDay != 0 ) {
				this._hukidasi.SetText( this.TXT_CrystalExp, string.Empty + "" );
			} else {
				this._hukidasi.SetText( this.TXT_CrystalExp, string.Empty + "" );
			}
			
			NaviViewLoginBonus t = this;
			// The handler is registered before GotoAndPlay, so an event reached early in playback
			// is still handled.
			this.lwfSetEventHandler( this.ON_SHOW, delegate( Movie m, Button b ) {
				t._onShow();
			});
			
			this.mc.GotoAndPlay( 1 );
		}
		
		private void _onShow() {
			// Clearing the handler first makes the event act only once per init.
			this.lwfClearEventHandler( this.ON_SHOW );
			this.mc.Stop();
			this.DispatchE( NaviViewLoginBonus.ON_SHOW_NAVI );
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			this.lwfClearEventHandler( this.ON_SHOW );
			
			this.mc.Stop();
			
			this._numBonus.finalize();
			this._numBonus = null;
			
			this._icon.Stop();
			this._icon = null;
			
			this._hukidasi = null;
			
			base.finalize();
		}
	}
}
