/*
 * Collapsed battle chat: a column of small player icons plus an arrow button that dispatches OPEN.
 * init must run after construction to attach one icon per user and wire the arrow. Surrender marks
 * icons by player id. finalize clears the arrow handler and detaches the icons by the "icon" plus
 * index names they were attached under.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class OpenBtnBattleChat : ViewBase
	{
		public OpenBtnBattleChat(Movie mc) : base(mc)
		{
			_btnArrow = new SubButton (this.mc.SearchMovieInstance ("btnArrowBattleChat", true));
			_target   = this.mc.SearchMovieInstance("target", true);
		}

		//エラー値　必須引数----------------------------------------------//
		readonly string LINKAGE_ICON = "_battleChat__main__userUnit_icon";
		readonly int    ICON_H       = 45;
		//エラー値必須引数-----------------------------------------------//
		private SubButton     _btnArrow;
		private Movie         _target;
		private ListEx<UserIconBattleChat> _iconArr;
		//イベント--------------------------------------//
		public static string OPEN  = "OPEN_OpenBtnBattleChat";

		public void init(ListEx<BattleChatUserData> usersData)
		{			
			//ユーザデータの設置------------------------------------------------//
			_iconArr = new ListEx<UserIconBattleChat>();
			int         len = usersData.Length;
			for (var i = 0; i < len; i++) {
				var        userData = usersData[i];
				// Icons are attached into the target container and built in the attach callback;
				// they are numbered from 1, spaced 45 apart vertically and drawn at 70 percent
				// scale.
				_target.AttachMovie (LINKAGE_ICON, "icon" + i, -1, false, null, (Movie a) => {
					var icon      = new UserIconBattleChat(a);
					icon.init (i + 1, userData.UserIconName, userData.PlayerId);
					icon.setY (ICON_H*i);
					icon.setScaleX (0.7f);
					icon.setScaleY (0.7f);
					_iconArr.Add (icon);
				});
			}
				
			//決定ボタン-------------------------------------------------//
			_btnArrow.AddEH(SubButton.PRESS, () => {
				DispatchE (OPEN);
			});
			_btnArrow.init ();
		}
			
		public void Surrender(ulong playerId) {
			int count = _iconArr.Length;
			for (int i = 0; i < count; ++i) {
				UserIconBattleChat icon = _iconArr[i];
				// Every icon with a matching player id is marked, not just the first one.
				if (icon != null && icon.PlayerId == playerId) {
					icon.Surrender();
				}
			}
		}
			
        public override void finalize ()
        {
			_btnArrow.ClearEH (SubButton.PRESS);
			_btnArrow.finalize ();;
			_btnArrow = null;
			int len = _iconArr.Length;
			for (var i = 0; i < len; i++) {
				UserIconBattleChat userIcon = _iconArr [i];
				userIcon.finalize ();
				_target.DetachMovie ("icon" + i);
				userIcon = null;
			}
			_iconArr = null;
			_target  = null;

            base.finalize ();
        }
	}
}
