/*
 * One player row in the lobby, showing name, ready mark, league icon and lord, soldier and trophy
 * counts. The row is filled by init, or by initBlank with zeroed counts and no league icon, and
 * refreshed by update. addBtnEventPrivate makes the row's button dispatch ON_SOLDIER_DETAIL with
 * the player id. getBtnSize reports the button's bounds.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnitUserLobby : ViewBase
	{
		public static string ON_SOLDIER_DETAIL = "ON_SOLDIER_DETAIL_UnitUserLobby";
		
		// text
		private string TXT_nameSelf = "txtNameSelf";
		private string TXT_name = "txtName";
		
		// mc
		private Movie _btnMc;
		private Button _btn;
		
		private Movie _btnSoldier;
		private NumDigit8 _numTrophy;
		private NumDigit3 _numSoldier;
		private NumDigit3 _numLord;
		private Movie _targetIcon;
		private Movie _ready;
		 
		// value
		private int _id;
		private ulong _playerId;

		public UnitUserLobby(Movie mc) : base( mc ) {
			this._btnSoldier = this.mc.SearchMovieInstance( "btnSoldier" );
			this._numTrophy = new NumDigit8( this.mc.SearchMovieInstance( "numTrophy" ) );
			this._numSoldier = new NumDigit3( this.mc.SearchMovieInstance( "numSoldier" ) );
			this._numLord = new NumDigit3( this.mc.SearchMovieInstance( "numLord" ) );
			this._targetIcon = this.mc.SearchMovieInstance( "targetIcon" );
			this._ready = this.mc.SearchMovieInstance( "ready" );
			
			this._btnMc = this.mc.SearchMovieInstance( "btnMc" );
			this._btn = ButtonSearcher.search( this._btnMc, "btn" );
		}
		// ____________________________________________________________________________________________________ initarea

		public void init(
			int id, 
			ulong playerId, 
			string userName, 
			bool isSelf,
			bool isReady,
			string leagueName, 
			int lordNum, 
			int soldierNum, 
			int trophyNum 
		) {
			this._id = id;
			this._playerId = playerId;
			
			// Own rows write the name to the self field and blank the other. update and initBlank
			// always use the non-self field.
			if( isSelf ) {
				this.setTxt( this.TXT_name, string.Empty + "" );
				this.setTxt( this.TXT_nameSelf, userName );
			} else {
				this.setTxt( this.TXT_name, userName );
				this.setTxt( this.TXT_nameSelf, string.Empty + "" );
			}
			
			this._ready.Visible = isReady;
			
			// The league icon is attached under the name league, which finalize detaches.
			this._attachLWF( this._targetIcon, "iconLeague_s." + leagueName, "league" );
			this._numLord.setNum( lordNum );
			this._numSoldier.setNum( soldierNum );
			this._numTrophy.setNum( trophyNum );
			this._btnSoldier.GotoAndStop( "def" );
		}
		
		/// <summary>
		/// Placeholder row: counts are set to zero and no league icon is attached.
		/// </summary>
		public void initBlank( int id, ulong playerId, string userName, bool isReady) {
			this._id = id;
			this._playerId = playerId;
			
			this.setTxt( this.TXT_name, userName );
			this.setTxt( this.TXT_nameSelf, string.Empty + "" );
			
			this._ready.Visible = isReady;

			this._numLord.setNum( 0 );
			this._numSoldier.setNum( 0 );
			this._numTrophy.setNum( 0 );
			this._btnSoldier.GotoAndStop( "def" );
		}
		
		public void update( 
			string userName, 
			bool isReady,
			string leagueName, 
			int lordNum, 
			int soldierNum, 
			int trophyNum 
		) {
			this.setTxt( this.TXT_name, userName );
			this.setTxt( this.TXT_nameSelf, string.Empty + "" );
			
			this._ready.Visible = isReady;
			
			this._attachLWF( this._targetIcon, "iconLeague_s." + leagueName, "league" );
			this._numLord.setNum( lordNum );
			this._numSoldier.setNum( soldierNum );
			this._numTrophy.setNum( trophyNum );
			this._btnSoldier.GotoAndStop( "def" );
		}
		
		public void addBtnEventPrivate() {
			UnitUserLobby t = this;
			// Existing handlers are cleared first, so calling this more than once leaves exactly
			// one handler per event.
			this._btn.ClearEH( LwfButtonEvent.PRESS );
			this._btn.ClearEH( LwfButtonEvent.RELEASE );
			this._btn.AddEH( LwfButtonEvent.PRESS, delegate() {
				t.press();
			});
			this._btn.AddEH( LwfButtonEvent.RELEASE, delegate() {
				// The event name and the player id are sent together as an object array, and the
				// release animation plays after the dispatch.
				t.DispatchEventE( new object[]{ UnitUserLobby.ON_SOLDIER_DETAIL, t._playerId } );
				t.release();
			});
		}
		
		public void setReady() {
			this._ready.Visible = true;
		}
		
		public void setUnReady() {
			this._ready.Visible = false;
		}
		
		public SizeData getBtnSize() {
			// Bounds are in the coordinates of this row's parent: the button clip's offset plus
			// the button size scaled by the button clip's scale, not by the row's own scale. With
			// mc.x 100, _btnMc.x 20, width 50 and scaleX 2, left is 120 and right is 220.
			float left = this.mc.x + this._btnMc.x;
			float right = this.mc.x + this._btnMc.x + this._btn.width * this._btnMc.scaleX;
			float top = this.mc.y + this._btnMc.y;
			float bottom = this.mc.y + this._btnMc.y + this._btn.height * this._btnMc.scaleY;
			SizeData data = new SizeData( left, right, top, bottom );
			return data;
		}
		
		public int getID() {
			return this._id;
		}
		
		public ulong getPlayerId() {
			return this._playerId;
		}
		
		/// <summary>
		/// press and release only play the soldier button's frames, and the release handler calls
		/// release after dispatching.
		/// </summary>
		public void press() {
			this._btnSoldier.GotoAndPlay( "press" );
		}
		
		public void release() {
			this._btnSoldier.GotoAndPlay( "release" );
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			// Button handlers are cleared before the references are dropped, undoing
			// addBtnEventPrivate.
			this._btn.ClearEH( LwfButtonEvent.PRESS );
			this._btn.ClearEH( LwfButtonEvent.RELEASE );
			this._btn = null;
			this._btnMc = null;
			
			this._btnSoldier.Stop();
			this._btnSoldier = null;
			
			this._numLord.finalize();
			this._numLord = null;
			
			this._numSoldier.finalize();
			this._numSoldier = null;
			
			this._numTrophy.finalize();
			this._numTrophy = null;
			
			this._targetIcon.DetachLWFObject( "league" );
			this._targetIcon = null;
			
			this._ready = null;
			
			base.finalize();
		}
	}
}
