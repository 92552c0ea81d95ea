/*
 * Expanded battle chat panel that lays out its art for the extra screen height, fills in user
 * units, category tabs and six phrase buttons, and turns child events into its own events. The
 * constructor finds the child movies and positions them from differenceH. init must run after the
 * constructor to attach user units and wire the handlers. finalize clears each child's handlers
 * before finalizing that child. Phrase buttons raise CONTRIBUTE_TXT and the tab scroller is
 * relayed as PRESS_TAB, while the arrow and pointer become PRESS_ARROW and PRESS_POINTER.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class MainChatBattle : ViewBase
	{
		public MainChatBattle(Movie mc, float differenceH, bool isTablet) : base(mc)
		{
			_btnPointer  = new BtnPointerBattleChat (this.mc.SearchMovieInstance ("btnPointer", true));
			_btn1        = new BtnContributeBattleChat (this.mc.SearchMovieInstance ("btn1BattleChat", true));
			_btn2        = new BtnContributeBattleChat (this.mc.SearchMovieInstance ("btn2BattleChat", true));
			_btn3        = new BtnContributeBattleChat (this.mc.SearchMovieInstance ("btn3BattleChat", true));
			_btn4        = new BtnContributeBattleChat (this.mc.SearchMovieInstance ("btn4BattleChat", true));
			_btn5        = new BtnContributeBattleChat (this.mc.SearchMovieInstance ("btn5BattleChat", true));
			_btn6        = new BtnContributeBattleChat (this.mc.SearchMovieInstance ("btn6BattleChat", true));
			_btnMc       = this.mc.SearchMovieInstance ("btnMc", true);
			_btn         = ButtonSearcher.search (_btnMc, "btn");
			// Stretches the hit button so its height covers 640 plus differenceH, using the
			// button's own height as the divisor to get the scale.
			_btnMc.scaleY = (640+differenceH)/_btn.height;
			// Slot 1 moves down by one eighth of differenceH and slot 6 by seven eighths, so the
			// column grows by three quarters of differenceH; for example, differenceH 80 puts them
			// at 200.75 and 641.75.
			_btn1.setY(DEF_Y_1+(differenceH*MULTIPLY_PLUS_1px));
			_btn6.setY(DEF_Y_6+differenceH-(differenceH*MULTIPLY_PLUS_1px));
			// Spacing is the span divided over five gaps: with differenceH 0 it is (571.75 -
			// 190.75) / 5 = 76.2, so slots 2 to 5 land at 266.95, 343.15, 419.35 and 495.55.
			float a   = (_btn6.getY()-_btn1.getY()) / 5;
			_btn2.setY(_btn1.getY()+a);
			_btn3.setY(_btn1.getY()+a*2);
			_btn4.setY(_btn1.getY()+a*3);
			_btn5.setY(_btn1.getY()+a*4);
			// Slot order here is the index that setTxtBtnContribute pairs with the phrase list,
			// and that method assumes exactly six entries.
			_btnArr = new ListEx<BtnContributeBattleChat>{_btn1, _btn2, _btn3, _btn4, _btn5, _btn6};
			_btnArrow      = new SubButton (this.mc.SearchMovieInstance ("btnArrowBattleChat", true));
			_targetUserUnit= this.mc.SearchMovieInstance ("targetUserUnit", true);
			_tabScroll     = new TabScrollBattleChat(this.mc.SearchMovieInstance ("tabScroll", true), differenceH, isTablet);
			_frontUnder    = this.mc.SearchMovieInstance ("frontUnder", true);
			// The under pieces shift down by the full differenceH, unlike the phrase column, which
			// shifts by fractions of it.
			_frontUnder.y  = DEF_Y_frontUnder+differenceH;
			_bgUnder       = this.mc.SearchMovieInstance ("bgUnder", true);
			_bgUnder.y     = DEF_Y_bgUnder+differenceH;
			_frontBase     = this.mc.SearchMovieInstance ("frontBase", true);
			// Base strips are scaled to their default height plus differenceH, divided by 10; for
			// example, frontBase gets 37.645 when differenceH is 0.
			_frontBase.scaleY = (DEF_H_frontBase+differenceH)/10;
			_bgBase        = this.mc.SearchMovieInstance ("bgBase", true);
			_bgBase.scaleY = (DEF_H_bgBase+differenceH)/10;
		}

		//エラー値　必須引数----------------------------------------------//
		readonly float                      MULTIPLY_PLUS_1px  = 0.125f;
		/// <summary>
		/// Default Y of slots 1 and 6 at zero extra height; the four slots between them are
		/// interpolated.
		/// </summary>
		readonly float                      DEF_Y_1            = 190.75f;
		readonly float                      DEF_Y_6            = 571.75f;
		/// <summary>
		/// Linkage used to attach each user unit; each instance is named "userUnit" plus its index,
		/// and removeUserUnit and finalize detach by that same name.
		/// </summary>
		readonly string                       LINKAGE_USER_UNIT= "_battleChat__main_userUnit";
		/// <summary>
		/// Horizontal spacing of the user units: unit i sits at x = 102 * i.
		/// </summary>
		readonly int                          UNIT_W           = 102;
		readonly float                      DEF_Y_frontUnder   = 589.25f;
		readonly float                      DEF_H_frontBase    = 376.45f;
		readonly float                      DEF_H_bgBase       = 390.15f;
		readonly float                      DEF_Y_bgUnder      = 590.75f;
		//エラー値必須引数-----------------------------------------------//
		private BtnPointerBattleChat        _btnPointer;
		private BtnContributeBattleChat     _btn1;
		private BtnContributeBattleChat     _btn2;
		private BtnContributeBattleChat     _btn3;
		private BtnContributeBattleChat     _btn4;
		private BtnContributeBattleChat     _btn5;
		private BtnContributeBattleChat     _btn6;
		private ListEx<BtnContributeBattleChat>_btnArr;
		private SubButton                   _btnArrow;
		private Movie                       _targetUserUnit;
		/// <summary>
		/// Filled by init's attach callbacks, then walked by removeUserUnit, Surrender and
		/// finalize.
		/// </summary>
		private ListEx<UserUnitBattleChat>  _userUnitArr;
		private TabScrollBattleChat         _tabScroll;
		private Movie                       _frontUnder;
		private Movie                       _frontBase;
		private Movie                       _bgBase;
		private Movie                       _bgUnder;
		private Movie                       _btnMc;
		private LWF.Button                  _btn;

		//イベント----------------------------------------------------------//
		public static string PRESS_TAB              = "PRESS_TAB_MainChatBattle";
		/// <summary>
		/// Payload order is phrase text, then phrase text id, then slot index 0 to 5.
		/// </summary>
		public static string CONTRIBUTE_TXT         = "CONTRIBUTE_TXT_MainChatBattle";
		public static string PRESS_ARROW            = "PRESS_ARROW_MainChatBattle";
		public static string PRESS_POINTER          = "PRESS_POINTER_MainChatBattle";

		public void init(ListEx<BattleChatUserData> userDataArr, ListEx<uint> tabCategoryArr, ListEx<BattleChatPhraseData> contributeTxtArr, bool isBattlePointerMode)
		{			
			//ユーザデータの設置------------------------------------------------//
			_userUnitArr = new ListEx<UserUnitBattleChat>();
			int         len = userDataArr.Length;
			for (var i = 0; i < len; i++) {
				var        userData = userDataArr[i];
				// Each unit is attached under the user-unit container and built inside the attach
				// callback, taking its name, icon, trophies and player id from the matching
				// BattleChatUserData.
				_targetUserUnit.AttachMovie (LINKAGE_USER_UNIT, "userUnit" + i, -1, false, null, (Movie a) => {
					var unit      = new UserUnitBattleChat(a);
					unit.init (i, userData.UserName, userData.UserIconName, userData.TrophyNum, userData.PlayerId);
					unit.setX (UNIT_W*i);
					_userUnitArr.Add (unit);
				});
			}

			//タブ----------------------------------------------------//
			_tabScroll.AddEH (TabScrollBattleChat.PRESS_TAB, () => {
				// Re-dispatches the scroller's tab press as this panel's PRESS_TAB, passing along
				// element 1 of the static Movie.args array.
				DispatchEventE (PRESS_TAB, ((object[])Movie.args)[1]);
			});
			_tabScroll.init (tabCategoryArr);

			//コントリビュートボタン-----------------------------------------//
			setTxtBtnContribute(contributeTxtArr);

			//決定ボタン-------------------------------------------------//
			_btnArrow.AddEH (SubButton.PRESS, () => {
				DispatchE(PRESS_ARROW);
			});
			_btnArrow.init ();

			//ポインタボタン-----------------------------------------------//
			_btnPointer.AddEH (BtnPointerBattleChat.ON, () => {
				DispatchE(PRESS_POINTER);
			});
			_btnPointer.AddEH (BtnPointerBattleChat.OFF, () => {
				DispatchE(PRESS_POINTER);
			});
			// isBattlePointerMode only picks the starting visual and handler; ChangeOn and
			// ChangeOff dispatch nothing.
			_btnPointer.init(isBattlePointerMode);
		}

		/// <summary>
		/// Sets the toggle from outside without raising PRESS_POINTER.
		/// </summary>
		public void SetPointerBtn(bool isBattlePointerMode) {
			if (isBattlePointerMode) {
				_btnPointer.ChangeOn ();
			} else {
				_btnPointer.ChangeOff ();
			}
		}

		/// <summary>
		/// Passes an extra offset to the tab scroller, which adds it to its own position when
		/// hit-testing touches.
		/// </summary>
		public void setPoint(float xx, float yy)
		{
			_tabScroll.setPoint (xx, yy);
		}

		/// <summary>
		/// Fills the six fixed slots in order: slot i gets phrase i while phrases last, and each
		/// remaining slot loses its press handler and is disabled and hidden. With 4 phrases, slots
		/// 4 and 5 are hidden; an empty list hides all six; phrases past the sixth are ignored.
		/// </summary>
		public void setTxtBtnContribute(ListEx<BattleChatPhraseData> contributeTxtArr)
		{
			int    length = contributeTxtArr.Length;
			for (var i = 0; i < 6; i++) {
				BtnContributeBattleChat	_btn      = _btnArr [i];
				if (i < length) {
					//コントリビュートボタン初期化
					_btnInit(i, contributeTxtArr);
				} else {
					//ボタンを非表示に
					_btn.ClearEH (SubButton.PRESS);
					_btn.disable();
					_btn.setVisible(false);
				}
			}
		}

		private void _btnInit(int i, ListEx<BattleChatPhraseData> contributeTxtArr)
		{
			BtnContributeBattleChat	btn      = _btnArr [i];
			BattleChatPhraseData    a        = contributeTxtArr [i];
			btn.setContributeTxt(a);
			// Clearing PRESS first means reassigning phrases replaces the slot's handler instead
			// of adding a second one.
			btn.ClearEH (SubButton.PRESS);
			btn.AddEH (SubButton.PRESS, () => {
				// On press, a delay tween of 3 re-enables the button when it completes, and the
				// phrase text, id and slot index are dispatched right away.
				btn.AddTween().Delay(3).OnComplete((Movie __) => {
					btn.enable();
				}).Start();
				DispatchEventE (CONTRIBUTE_TXT, btn.getTxt(), btn.getTxtId(), i);
			});
			// Re-shows a slot that an earlier, shorter phrase list had hidden.
			btn.enable();
			btn.setVisible(true);
		}

		//消去処理------------------------------------------------------//
		public void removeUserUnit(int id)
		{
			// Finalizes and detaches only the unit whose index equals id; an id outside the list
			// matches nothing and does nothing.
			int len = _userUnitArr.Length;
			for (var i =0; i < len; i++) {
				var userUnit = _userUnitArr [i];
				if (userUnit != null && i == id) {
					userUnit.finalize ();
					_targetUserUnit.DetachMovie ("userUnit" + i);
					userUnit = null;
				}
			}
		}

		/// <summary>
		/// Matches units by the player id held in each unit's icon, not by index, and marks every
		/// match.
		/// </summary>
		public void Surrender(ulong playerId) {
			int count = _userUnitArr.Length;
			for (int i = 0; i < count; ++i) {
				UserUnitBattleChat unit = _userUnitArr[i];
				if( unit != null && unit._icon.PlayerId == playerId ) {
					unit.Surrender();
				}
			}
		}

		public override void finalize()
		{
			// Each phrase button's PRESS handler is cleared before that button is finalized.
			int len = _btnArr.Length;
			for (var i = 0; i < len; i++) {
				BtnContributeBattleChat pos = _btnArr [i];
				pos.ClearEH (SubButton.PRESS);
				pos.finalize ();
				pos = null;
			}
			_btnArr = null;
			_btnArrow.ClearEH (SubButton.PRESS);
			_btnArrow.finalize ();;
			_btnArrow = null;
			// User units are detached by the same "userUnit" plus index names that init used; null
			// entries are skipped.
			int length = _userUnitArr.Length;
			for (var i = 0; i < length; i++) {
				UserUnitBattleChat userUnit = _userUnitArr [i];
				if (userUnit != null) {
					userUnit.finalize ();
					_targetUserUnit.DetachMovie ("userUnit" + i);
					userUnit = null;
				}
			}
			_targetUserUnit = null;
			_btnPointer.ClearEH (BtnPointerBattleChat.ON);
			_btnPointer.ClearEH (BtnPointerBattleChat.OFF);
			_btnPointer.finalize ();
			_btnPointer = null;
			_tabScroll.ClearEH (TabScrollBattleChat.PRESS_TAB);
			_tabScroll.finalize ();;
			_tabScroll = null;
			_frontUnder = null;
			_frontBase = null;
			_bgBase = null;
			_bgUnder = null;

			// base.finalize runs last, after every child has been released.
			base.finalize ();
		}
	}
}
