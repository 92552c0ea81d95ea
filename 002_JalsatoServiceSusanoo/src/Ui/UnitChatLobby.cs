/*
 * One chat line in the lobby. init writes the sender name and message, then measures the message
 * text and places the separator line below it. getHeight returns the measured height only after
 * that measurement callback has run, and the callback then calls the optional callback.
 */
using System;
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnitChatLobby : ViewBase
	{
		// text
		private string TXT_name = "txtName";
		private string TXT_nameSelf = "txtNameSelf";
		private string TXT_message = "txtMessage";
		
		// y
		private int Y_TXT_MESSAGE = 24;

		// mc
		private Movie _line;
		
		// value
		private float _height;
		
		// datas
		public LobbyChatData data;

		public UnitChatLobby(Movie mc) : base( mc ) {
			_line = this.mc.SearchMovieInstance( "line" );
		}


		// ____________________________________________________________________________________________________ initarea

		public void init( LobbyChatData data, Action callback = null ) {
			this.data = data;
			// The user's own messages put the name in the self field and clear the other, so only
			// one name field shows text.
			if( data.IsSelf ) {
				this.setTxt( this.TXT_name, string.Empty + "" );
				this.setTxt( this.TXT_nameSelf, data.UserName );
			} else {
				this.setTxt( this.TXT_name, data.UserName );
				this.setTxt( this.TXT_nameSelf, string.Empty + "" );
			}
			this.setTxt( this.TXT_message, data.Message );
			UnitChatLobby t = this;
			this.mc.RequestTextDimensions( this.TXT_message, delegate( Movie m, string name, float w, float h ) {
				// Line y = 24 + text height + 10 and row height = line y + 5, so a 40-high message
				// gives 74 and 79.
				t._line.y = ( float )t.Y_TXT_MESSAGE + h + 10f;
				t._height = t._line.y + 5f;
				
				if( callback != null ) {
					callback();
				}
			} );
		}

		public float getHeight() {
			return this._height;
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			this.data = null;
			base.finalize();
		}
	}
}
