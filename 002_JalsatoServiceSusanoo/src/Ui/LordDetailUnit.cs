/*
 * Builds one lord's detail panel from a LordDetailData and turns horizontal swipes on its base
 * button into paging events. The constructor finds the child movies. init fills them and attaches
 * one movie per rune slot through AttachMovie callbacks that store what was created. finalize uses
 * those stored references to detach what was attached. Swipe handling swaps handlers on the base
 * button: a press records the x position and arms a release handler, and the release either
 * dispatches BACK or NEXT or re-arms the press handler.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui {
	class LordDetailUnit : ViewBase {
		SubButton _btnInfo;
		string LINKAGE_RUNEPLUSBTN = "_lordDetail__detail_runePlusBtn";
		SubButton _runePlusBtn1;
		SubButton _runePlusBtn2;
		SubButton _runePlusBtn3;
		string LINKAGE_RUNENO = "_lordDetail__detail_runeNo";
		Movie _runeNo1;
		Movie _runeNo2;
		Movie _runeNo3;
		string LINKAGE_RUNEUNIT = "_lordDetail__detail_runeUnit";
		RuneUnitLordDetail _runeUnit1;
		RuneUnitLordDetail _runeUnit2;
		RuneUnitLordDetail _runeUnit3;

		Movie _targetRuneUnit1;
		Movie _targetRuneUnit2;
		Movie _targetRuneUnit3;
		Button _btnBase;
		GaugeLordDetailUnit _gaugeHP;
		GaugeLordDetailUnit _gaugeDamage;
		NumDigit3 _numLv;
		Movie _nameMc;
		Movie _iconTarget;
		/// <summary>
		/// X position captured at press, compared with the x read again at release.
		/// </summary>
		float _firstX;
		/// <summary>
		/// Minimum horizontal travel in either direction that counts as a swipe; shorter moves are
		/// treated as no swipe.
		/// </summary>
		float SWIPE_DISTANCE = 50;
		/// <summary>
		/// Paging limits: the left limit suppresses BACK and the right limit suppresses NEXT.
		/// </summary>
		bool _isRightLimit;
		bool _isLeftLimit;
		string _lordName;
		uint _lordId;
		public static string PRESS_SKILL_INFO = "PRESS_SKILL_INFO_LordDetailUnit";
		public static string PRESS_RUNE_INFO = "PRESS_RUNE_INFO_LordDetailUnit";
		public static string PRESS_RUNE_PLUS = "PRESS_RUNE_PLUS_LordDetailUnit";
		public LordDetailUnit(Movie mc, bool isLeftLimit = default(bool), bool isRightLimit = default(bool)) : base(mc) {
			_btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoLordDetail", true));
			_targetRuneUnit1 = this.mc.SearchMovieInstance("targetRuneUnit1", true);
			_targetRuneUnit2 = this.mc.SearchMovieInstance("targetRuneUnit2", true);
			_targetRuneUnit3 = this.mc.SearchMovieInstance("targetRuneUnit3", true);
			_btnBase = ButtonSearcher.search(this.mc, "btnBase");
			_gaugeDamage = new GaugeLordDetailUnit(this.mc.SearchMovieInstance("gaugeDamage", true));
			_gaugeHP = new GaugeLordDetailUnit(this.mc.SearchMovieInstance("gaugeHP", true));
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
			_nameMc = this.mc.SearchMovieInstance("nameMc", true);
			_iconTarget = this.mc.SearchMovieInstance("iconTarget", true);
			_isLeftLimit = isLeftLimit;
			_isRightLimit = isRightLimit;
		}
		
		/// <summary>
		/// Stores the id and name used by the press events, then fills the name, level, gauges,
		/// texts, icon and rune slots, and finally arms the info button and swipe detection.
		/// </summary>
		public void init(LordDetailData lData) {
			_lordId = lData.LordId;
			_lordName = lData.LordName;
			_nameMc.GotoAndStop(lData.LordName);
			_numLv.setNum(lData.LvNum);
			_gaugeDamage.setGauge(lData.NumNowDamage, lData.NumMaxDamage, lData.NumRunePlusDamage);
			_gaugeHP.setGauge(lData.NumNowHP, lData.NumMaxHP, lData.NumRunePlusHP);
			setTxt("txtType", lData.LordType);
			setTxt("txtPriority", lData.Priority);
			setTxt("txtDamageType", lData.DamageType);
			setTxt("txtAttackType", lData.AttackType);
			setTxt("txtMoveType", lData.MoveType);
			setTxt("txtPassiveSkill", lData.PassiveSkill);
			setTxt("txtActiveSkill", lData.ActiveSkill);
			setTxt("txtExp", lData.Exp);
			// The same lord name string selects the frame of _nameMc and, here, forms the icon key
			// "icon_all." plus the name.
			_attachLWF(_iconTarget, "icon_all." + lData.LordName, "icon");
			// Each slot follows the same rule: "equip" attaches a rune unit filled from the
			// matching RuneData, "no" attaches a marker movie and keeps it so finalize can detach
			// it, and "empty" attaches nothing.
			switch(lData.RuneState1) {
				case "equip":
					_targetRuneUnit1.AttachMovie(
						LINKAGE_RUNEUNIT,
						"runeUnit1",
						-1,
						false,
						null,
						(Movie a) =>
					{
						// The unit is created inside the attach callback, so _runeUnit1 stays null
						// unless the callback runs, and finalize then skips it.
						_runeUnit1 = new RuneUnitLordDetail(a);
						_runeUnit1.init(lData.RuneData1.Id, lData.RuneData1.NumNow, lData.RuneData1.NumMax);
					},
						null,
						null,
						null,
						null	
					);
					break;
				case "empty":
					break;
				case "no":
					_targetRuneUnit1.AttachMovie(
						LINKAGE_RUNENO,
						"runeNo1",
						-1,
						false,
						null,
						(Movie a) =>
					{
						_runeNo1 = a;
					},
						null,
						null,
						null,
						null	
					);
					break;
			}
			switch(lData.RuneState2) {
				case "equip":
					_targetRuneUnit2.AttachMovie(
						LINKAGE_RUNEUNIT,
						"runeUnit2",
						-1,
						false,
						null,
						(Movie a) =>
					{
						_runeUnit2 = new RuneUnitLordDetail(a);
						_runeUnit2.init(lData.RuneData2.Id, lData.RuneData2.NumNow, lData.RuneData2.NumMax);
					},
						null,
						null,
						null,
						null	
					);
					break;
				case "empty":
					break;
				case "no":
					_targetRuneUnit2.AttachMovie(
						LINKAGE_RUNENO,
						"runeNo2",
						-1,
						false,
						null,
						(Movie a) =>
					{
						_runeNo2 = a;
					},
						null,
						null,
						null,
						null	
					);
					break;
			}
			switch(lData.RuneState3) {
				case "equip":
					_targetRuneUnit3.AttachMovie(
						LINKAGE_RUNEUNIT,
						"runeUnit3",
						-1,
						false,
						null,
						(Movie a) =>
					{
						_runeUnit3 = new RuneUnitLordDetail(a);
						_runeUnit3.init(lData.RuneData3.Id, lData.RuneData3.NumNow, lData.RuneData3.NumMax);
					},
						null,
						null,
						null,
						null	
					);
					break;
				case "empty":
					break;
				case "no":
					_targetRuneUnit3.AttachMovie(
						LINKAGE_RUNENO,
						"runeNo3",
						-1,
						false,
						null,
						(Movie a) =>
					{
						_runeNo3 = a;
					},
						null,
						null,
						null,
						null	
					);
					break;
			}
			_btnInfo.AddEH(SubButton.PRESS, _pressSkillInfo);
			_btnInfo.init();
			_checkSwipe();
		}
		public string getLordName() {
			return _lordName;
		}
		private void _pressSkillInfo() {
			// Listeners receive the event name followed by the lord id.
			DispatchEventE(new object[]{PRESS_SKILL_INFO, _lordId});
		}
		private void _pressRuneInfo1() {
		}
		private void _pressRunePlus1() {
			// Payload is the event name, the lord name and the slot number, 1 to 3.
			DispatchEventE(new object[]{PRESS_RUNE_PLUS, _lordName, 1});
		}
		private void _pressRuneInfo2() {
		}
		private void _pressRunePlus2() {
			DispatchEventE(new object[]{PRESS_RUNE_PLUS, _lordName, 2});
		}
		private void _pressRuneInfo3() {
		}
		private void _pressRunePlus3() {
			DispatchEventE(new object[]{PRESS_RUNE_PLUS, _lordName, 3});
		}
		/// <summary>
		/// Public way to re-arm swipe detection, needed after a swipe dispatched BACK or NEXT,
		/// because that path does not re-add the press handler.
		/// </summary>
		public void checkSwipe() {
			_checkSwipe();
		}
		private void _checkSwipe() {
			_btnBase.AddEH(LwfButtonEvent.PRESS, _startSwipe);
		}
		private void _startSwipe() {
			initTouchScale();
			// The press handler is removed while a swipe is in progress, so only the release
			// handler is active until the finger lifts.
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_firstX = touchX;
			_btnBase.AddEH(LwfButtonEvent.RELEASE, _endSwipe);
		}
		private void _endSwipe() {
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			// Example: press at x 100 and release at 170 gives 70, a rightward swipe and BACK;
			// release at 120 gives 20, under the threshold, so the press handler is simply
			// re-armed.
			var len = touchX - _firstX;
			// Strict bounds: a move of exactly 50 or -50 already counts as a swipe.
			if(len < SWIPE_DISTANCE && len > -SWIPE_DISTANCE) {
				_btnBase.AddEH(LwfButtonEvent.PRESS, _startSwipe);
			} else if (len > 0) {
				if(!_isLeftLimit) {
					DispatchE(LordDetailEvent.BACK);
				} else {
					_btnBase.AddEH(LwfButtonEvent.PRESS, _startSwipe);
				}
			} else {
				// Leftward travel of at least the threshold asks for the next page unless this is
				// the right end.
				if(!_isRightLimit) {
					DispatchE(LordDetailEvent.NEXT);
				} else {
					_btnBase.AddEH(LwfButtonEvent.PRESS, _startSwipe);
				}
			}
		}
		/// <summary>
		/// Clears handlers before finalizing each child and detaches child movies from their target
		/// slots before those targets are nulled; each rune branch runs only if init created that
		/// child.
		/// </summary>
		public override void finalize () {
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase = null;
			_btnInfo.ClearEH(SubButton.PRESS);
			_btnInfo.finalize();
			_btnInfo = null;
			if(_runeNo1 != null) {
				_targetRuneUnit1.DetachMovie("runeNo1");
				_runeNo1 = null;
			}
			if(_runeNo2 != null) {
				_targetRuneUnit2.DetachMovie("runeNo2");
				_runeNo2 = null;
			}
			if(_runeNo3 != null) {
				_targetRuneUnit3.DetachMovie("runeNo3");
				_runeNo3 = null;
			}
			if(_runePlusBtn1 != null) {
				_runePlusBtn1.ClearEH(SubButton.PRESS);
				_runePlusBtn1.finalize();
				_targetRuneUnit1.DetachMovie("runePlusBtn1");
				_runePlusBtn1 = null;
			}
			if(_runePlusBtn2 != null) {
				_runePlusBtn2.ClearEH(SubButton.PRESS);
				_runePlusBtn2.finalize();
				_targetRuneUnit2.DetachMovie("runePlusBtn2");
				_runePlusBtn2 = null;
			}
			if(_runePlusBtn3 != null) {
				_runePlusBtn3.ClearEH(SubButton.PRESS);
				_runePlusBtn3.finalize();
				_targetRuneUnit3.DetachMovie("runePlusBtn3");
				_runePlusBtn3 = null;
			}
			if(_runeUnit1 != null) {
				_runeUnit1.ClearEH(RuneUnitLordDetail.PRESS_INFO);
				_runeUnit1.finalize();
				_targetRuneUnit1.DetachMovie("runeUnit1");
				_runeUnit1 = null;
			}
			if(_runeUnit2 != null) {
				_runeUnit2.ClearEH(RuneUnitLordDetail.PRESS_INFO);
				_runeUnit2.finalize();
				_targetRuneUnit2.DetachMovie("runeUnit2");
				_runeUnit2 = null;
			}
			if(_runeUnit3 != null) {
				_runeUnit3.ClearEH(RuneUnitLordDetail.PRESS_INFO);
				_runeUnit3.finalize();
				_targetRuneUnit3.DetachMovie("runeUnit3");
				_runeUnit3 = null;
			}
			_targetRuneUnit1 = null;
			_targetRuneUnit2 = null;
			_targetRuneUnit3 = null;
			_nameMc.Stop();
			_nameMc = null;
			_numLv.finalize();
			_numLv = null;
			_gaugeDamage.finalize();
			_gaugeDamage = null;
			_gaugeHP.finalize();
			_gaugeHP = null;
			// Removes the icon attached in init under the name "icon" before the base class cleans
			// up.
			_iconTarget.DetachLWFObject("icon");

			base.finalize ();
		}
	}
}
