/*
 * A cell in the lobby's unit scroll showing a level, a use count and an icon. init jumps the clip
 * to the frame named by type, attaches an icon that depends on it and sets shouldVisible for the
 * caller. finalize detaches that icon.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnitSoldierScrollLobby : ViewBase
	{
		// mc
		private NumDigit3 _numLv;
		private NumDigit3 _numUse;
		private Movie _iconTarget;
		
		// valeu
		public bool shouldVisible;

		public UnitSoldierScrollLobby(Movie mc) : base( mc ) {
			this._numLv = new NumDigit3( this.mc.SearchMovieInstance( "numLv" ) );
			this._numUse = new NumDigit3( this.mc.SearchMovieInstance( "numUse" ) );
			this._iconTarget = this.mc.SearchMovieInstance( "iconTarget" );
		}
		
		// ____________________________________________________________________________________________________ initarea
		
		public void init(string type, string name, int lvNum, int useNum ) {
			this._numLv.setNum( lvNum );
			this._numUse.setNum( useNum );
			this.mc.GotoAndStop( type );
			
			// lord shows an icon with level only, and soldier shows an icon with level and use
			// count. Any other type uses a flag icon, hides both numbers and offsets the icon to
			// (29, 26).
			if( type == "lord" ) {
				this._attachLWF( this._iconTarget, "icon." + name, "icon" );
				this._numUse.setVisible( false );
				this._iconTarget.x = 0f;
				this._iconTarget.y = 0f;
			} else if( type == "soldier" ) {
				this._attachLWF( this._iconTarget, "icon." + name, "icon" );
				this._iconTarget.x = 0f;
				this._iconTarget.y = 0f;
			} else {
				this._attachLWF( this._iconTarget, "flag_s." + name, "icon" );
				this._numLv.setVisible( false );
				this._numUse.setVisible( false );
				this._iconTarget.x = 29f;
				this._iconTarget.y = 26f;
			}
			
			// A use count of zero marks the cell as not to be shown. This class only records the
			// flag and does not hide itself.
			this.shouldVisible = useNum == 0 ? false : true;
		}
		
		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			this._numLv.finalize();
			this._numLv = null;
			
			this._iconTarget.DetachLWFObject( "icon" );
			this._iconTarget = null;
			
			this._numUse.finalize();
			this._numUse = null;
			
			base.finalize();
		}
	}
}
