/*
 * One user's row in the expanded chat, made of the name text, the icon and the trophy digits, with
 * Surrender passed on to the icon.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class UserUnitBattleChat : ViewBase
	{
		public UserUnitBattleChat(Movie mc) : base(mc)
		{
			_icon       = new UserIconBattleChat (this.mc.SearchMovieInstance ("icon", true));               
			_numTrophy  = new NumDigit8(this.mc.SearchMovieInstance ("numTrophy", true));
		}

		//エラー値　必須引数----------------------------------------------//
		readonly string       TXT_name    = "txtName";
		//エラー値必須引数-----------------------------------------------//
		private NumDigit8          _numTrophy;
		/// <summary>
		/// Exposed so owners can match units by the icon's PlayerId.
		/// </summary>
		public UserIconBattleChat  _icon { get; private set; }

		public void init(int id, string userName, string userIconName, int trophyNum, ulong playerId)
		{
			setTxt (TXT_name, userName);
			// Icon frame is the list index plus one, the same numbering that the collapsed view's
			// icons use.
			_icon.init(id+1, userIconName, playerId);
			_numTrophy.setNum(trophyNum);
		}

		public void Surrender() {
			_icon.Surrender();
		}

        public override void finalize ()
        {
			_icon.finalize ();
			_icon = null;
			_numTrophy.finalize();
			_numTrophy = null;

            base.finalize ();
        }
	}
}
