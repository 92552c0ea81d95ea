/*
 * Player icon that selects its frame from id, loads the icon LWF named by userIconName and id
 * under the name "userIcon", and keeps the player id so Surrender can show the surrender overlay.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class UserIconBattleChat : ViewBase
	{
		public UserIconBattleChat(Movie mc) : base(mc)
		{
			_iconTarget = this.mc.SearchMovieInstance ("iconTarget", true);
			_surrender  = this.mc.SearchMovieInstance ("surrender", true);
			// The overlay stays hidden until Surrender is called.
			_surrender.SetVisible(false);
		}

		private Movie         _iconTarget;
		private Movie         _surrender;

		public ulong          PlayerId { get; private set; }

		public void init(int id, string userIconName, ulong playerId)
		{
			mc.GotoAndStop(id);
			_attachLWF(_iconTarget, userIconName+":"+id, "userIcon");
			this.PlayerId = playerId;
		}

		public void Surrender() {
			_surrender.SetVisible(true);
		}

        public override void finalize ()
        {
			_iconTarget.DetachLWFObject("userIcon");
			_iconTarget = null;

            base.finalize ();
        }
	}
}
