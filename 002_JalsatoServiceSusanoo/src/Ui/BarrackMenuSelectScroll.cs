/*
 * Shows the barrack soldiers as a two-row, horizontally scrolling grid, and turns touches on one
 * swipe button into drags, inertial glides and presses of each unit's make and info buttons.
 * initialize builds the units and the scroll bounds, then _setSwipe arms PRESS. A press runs
 * _startSwipe, which hit-tests the start point and hooks RELEASE, ROLL_OUT and a per-frame
 * _checkSwipe. _endSwipe either starts the _lastMoveSwipe glide or re-arms PRESS at once, and a
 * finished glide re-arms it too. Button hits are computed by hand from rectangles each unit
 * reports, offset by the scroll position and _pointPlusX/_pointPlusY.
 */
namespace Jalsato.Service.Susanoo.Ui {
	using System;
	
	internal class BarrackMenuSelectScroll : ViewBase {
		
		private LWF.Button _btnSwipe;
		
		private LWF.Movie _scrollMaskSet;
		
		private LWF.Movie _targetUnit;
		
		/// <summary>
		/// Units in the order their attach callbacks ran; update and finalize address them by
		/// index.
		/// </summary>
		private ListEx<BarrackMenuSelectUnit> _unitArr;
		
		private PaperEdgeCol _paperEdge;
		
		private ListEx<BarrackSoldierData> _soldiersListDataArr;
		
		/// <summary>
		/// How far left the grid may scroll: _targetUnit.x is clamped to the range -_btnsW to
		/// TARGET_X.
		/// </summary>
		private float _btnsW;
		
		/// <summary>
		/// _firstX and _firstY hold the touch point at press time; only they decide which button a
		/// press hit.
		/// </summary>
		private float _firstX;
		
		private float _firstY;
		
		/// <summary>
		/// Touch x from the previous frame, so each frame moves the grid by the finger's delta
		/// only.
		/// </summary>
		private float _beforeX;
		
		private float _beforeTargetX;
		
		/// <summary>
		/// Distance the grid moved in the last frame, after clamping; it seeds the glide after
		/// release and drives the paper edge.
		/// </summary>
		private float _movePower;
		
		/// <summary>
		/// Unit whose button the current press started on, or null for a pure drag.
		/// </summary>
		private BarrackMenuSelectUnit _nowUnit;
		
		/// <summary>
		/// Set once auto-repeat has started; _pressMakeRepeatFrame then holds the frame the next
		/// interval is measured from.
		/// </summary>
		private bool _isPressMakeRepeating;
		
		private int _pressMakeRepeatFrame;
		
		/// <summary>
		/// Frame the current make press began, read by getPressingFrameCount.
		/// </summary>
		private int _pressStartFrame;
		
		/// <summary>
		/// _isPressMake is set when the press began on a make button; _isPressingMake is cleared
		/// once the finger leaves that button.
		/// </summary>
		private bool _isPressMake;
		
		private bool _isPressingMake;
		
		private bool _isPressInfo;
		
		/// <summary>
		/// True when the grid is wider than the show area; only then are dragging and gliding
		/// enabled.
		/// </summary>
		private bool _isMustSwipe;
		
		/// <summary>
		/// Library symbol attached once per soldier under the names unit0, unit1 and so on;
		/// finalize detaches by the same names.
		/// </summary>
		private string LINKAGE_UNIT = "_barrackManu__middle_unit";
		
		/// <summary>
		/// A unit cell is UNIT_W by UNIT_H with DISTANCE_W and DISTANCE_H gaps, so columns step by
		/// 201 and rows by 150.
		/// </summary>
		private float UNIT_W = 196f;
		
		private float DISTANCE_W = 5f;
		
		private float DISTANCE_H = 10f;
		
		private float UNIT_H = 140f;
		
		/// <summary>
		/// Largest x the grid may scroll to; it is also the left offset added when deciding whether
		/// swiping is needed.
		/// </summary>
		private float TARGET_X = 67f;
		
		private float SHOW_AREA_W = 790f;
		
		private float VISIBLE_MAX = 21f;
		
		private float VISIBLE_MIN = 829f;
		
		private float _width;
		
		private float _height;
		
		/// <summary>
		/// Offsets from the grid's local space to touch space, set in initialize from mc's position
		/// and half the screen size.
		/// </summary>
		private float _pointPlusX;
		
		private float _pointPlusY;
		
		public BarrackMenuSelectScroll(LWF.Movie mc, float width, float height, bool isTablet) : 
				base(mc) {
			this._width = width;
			this._height = height;
			this._scrollMaskSet = this.mc.SearchMovieInstance("selectScrollMaskSet", true);
			this._targetUnit = this._scrollMaskSet.SearchMovieInstance("targetUnit", true);
			// The paper edge is built from the paperEdge child; later it receives every frame's
			// scroll delta through setMove.
			this._paperEdge = new PaperEdgeCol(this._scrollMaskSet.SearchMovieInstance("paperEdge", true), new ListEx<float>() {
						265.35f,
						265.35f,
						265.35f,
						265.35f,
						265.35f,
						265.35f
					}, new ListEx<float>() {
						265.35f,
						265.35f,
						265.35f,
						265.35f,
						265.35f,
						265.35f
					}, 1592.1f);
			this._btnSwipe = ButtonSearcher.search(this.mc, "selectBtnSwipe");
		}
		
		public void initialize(ListEx<BarrackSoldierData> soldiersListDataArr) {
			this._soldiersListDataArr = soldiersListDataArr;
			this._unitArr = new ListEx<BarrackMenuSelectUnit>();
			int num = soldiersListDataArr.Length;
			for (int i = 0; (i < num); i = (i + 1)) {
				BarrackSoldierData data = soldiersListDataArr[i];
				// Each soldier gets its own movie inside _targetUnit, named unit plus its index;
				// the callback wraps it in a unit, fills it from the data and places it.
				this._targetUnit.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, delegate (LWF.Movie a) {
					BarrackMenuSelectUnit b = new BarrackMenuSelectUnit(a);
					b.initialize(data.name, data.numMake, data.numLv, data.numPrice, data.requiredLevel, data.isUnLock, data.hasEnoughMateria, data.isOverCapacity);
					// Units fill each column top then bottom: index i goes to column floor(i/2)
					// and row i%2, so index 5 lands at x=402, y=150.
					b.setX((UNIT_W + DISTANCE_W) * MathEx.Floor(i / 2));
					b.setY((UNIT_H + DISTANCE_H) * MathEx.Floor(i % 2));
					this._unitArr.Add(b);
				}, null, null, null, null);
			}
			// Swiping is needed when the grid width plus TARGET_X exceeds the 790-wide show area.
			// With 10 soldiers that is 201*5+67=1072, so _btnsW=1005-5-790-67=143 and the grid
			// scrolls between -143 and 67.
			if ((((DISTANCE_W + UNIT_W) * MathEx.Ceil(num / 2f)) 
						+ TARGET_X > SHOW_AREA_W)) {
				this._btnsW = ((((UNIT_W + DISTANCE_W) * MathEx.Ceil(num / 2f)) 
							- DISTANCE_W - SHOW_AREA_W - TARGET_X));
				this._isMustSwipe = true;
			}
			else {
				this._isMustSwipe = false;
			}
			// Combined with _targetUnit's position, these offsets map grid-space button rectangles
			// into touch coordinates in _isInFirst and _isOut.
			this._pointPlusX = (this.mc.x + (MathEx.Floor((this._width / 2)) - 462));
			this._pointPlusY = (this.mc.y + (MathEx.Floor((this._height / 2)) - 160));
			// Arms the press handler; nothing responds to touch before this runs.
			this._setSwipe();
		}
		
		/// <summary>
		/// Refreshes only the count, materia and capacity display. An entry applies only when its
		/// index exists and its name matches the unit at that index, so entries from a reordered or
		/// longer list are skipped; those changes need initialize.
		/// </summary>
		public void update(ListEx<BarrackSoldierData> barrackSoldierDataArr) {
			int num = barrackSoldierDataArr.Length;
			for (int i = 0; (i < num); i = (i + 1)) {
				BarrackSoldierData data = barrackSoldierDataArr[i];
				if ((((i < this._unitArr.Length) 
							&& (this._unitArr[i].name == data.name)))) {
					this._unitArr[i].setNum(data.numMake);
					this._unitArr[i].setIsEnoughMaterial(data.hasEnoughMateria);
					this._unitArr[i].setIsOverCapacity(data.isOverCapacity);
				}
			}
		}
		
		/// <summary>
		/// Frames since the current make press began; meaningful only after a make press has set
		/// _pressStartFrame.
		/// </summary>
		public int getPressingFrameCount() {
			return (UnityEngine.Time.frameCount - this._pressStartFrame);
		}
		
		/// <summary>
		/// Fires one make request for _nowUnit, on the first press and on each auto-repeat. If the
		/// tutorial says to skip this soldier, nothing happens. Otherwise the tutorial is told, tap
		/// feedback plays, and the event matching the soldier name is dispatched. A name outside
		/// the eight cases dispatches nothing.
		/// </summary>
		private void sendMakeEvent() {
			if (TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.MakeSoldier, this._nowUnit.name))
				return;
			TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.MakeSoldier, this._nowUnit.name);
			OnTap();
			switch (this._nowUnit.name) {
				case "soldier_fighter":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_FIGHTER");
					break;
				case "soldier_elf":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_ELF");
					break;
				case "soldier_cat":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_CAT");
					break;
				case "soldier_ogre":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_OGRE");
					break;
				case "soldier_element":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_ELEMENT");
					break;
				case "soldier_harpy":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_HARPY");
					break;
				case "soldier_knight":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_KNIGHT");
					break;
				case "soldier_dragon":
					this.DispatchE("ON_PRESS_MAKE_BARRACKMENU_DRAGON");
					break;
			}
		}
		
		/// <summary>
		/// Opens info for _nowUnit on release. While the tutorial is busy the press is dropped
		/// without an event.
		/// </summary>
		private void _onPressInfo() {
			if (TutorialEngine.Instance.IsBusy) {
				return;
			}
			OnTap();
			this._nowUnit.releaseInfo();
			switch (this._nowUnit.name) {
				case "soldier_fighter":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_FIGHTER");
					break;
				case "soldier_elf":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_ELF");
					break;
				case "soldier_cat":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_CAT");
					break;
				case "soldier_ogre":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_OGRE");
					break;
				case "soldier_element":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_ELEMENT");
					break;
				case "soldier_harpy":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_HARPY");
					break;
				case "soldier_knight":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_KNIGHT");
					break;
				case "soldier_dragon":
					this.DispatchE("ON_PRESS_INFO_BARRACKMENU_DRAGON");
					break;
			}
		}
		
		/// <summary>
		/// Idle state: clears the press flags and installs a single PRESS handler. ClearEH runs
		/// first, so repeated calls do not stack handlers.
		/// </summary>
		private void _setSwipe() {
			this._isPressInfo = this._isPressMake = this._isPressingMake = false;
			this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			this._btnSwipe.AddEH(LwfButtonEvent.PRESS, new Action(() => {
				this._startSwipe();
			}));
		}
		
		/// <summary>
		/// Begins one touch. PRESS is removed so a second press cannot restart the gesture
		/// mid-drag. The start point and grid position are recorded, the buttons are hit-tested,
		/// and RELEASE, ROLL_OUT and the per-frame check are installed. initTouchScale runs before
		/// touchX and touchY are read.
		/// </summary>
		private void _startSwipe() {
			this.initTouchScale();
			this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			this._nowUnit = null;
			this._firstX = this.touchX;
			this._firstY = this.touchY;
			this._beforeX = this._firstX;
			this._beforeTargetX = this._targetUnit.x;
			this._movePower = 0;
			this._checkBtnPush();
			this._btnSwipe.AddEH(LwfButtonEvent.RELEASE, new Action(() => {
				this._endSwipe();
			}));
			this._btnSwipe.AddEH(LwfButtonEvent.ROLL_OUT, new Action(() => {
				this._endSwipe();
			}));
			this.mc.AddEH(LwfEvent.ENTER_FRAME, new Action(() => {
				this._checkSwipe();
			}));
		}
		
		/// <summary>
		/// Finds the first unit whose info or make rectangle contains the start point. Info is
		/// tested first and ignores lock and capacity; make counts only when canPushButton is true.
		/// A make hit sends the first make event at once and starts the repeat timer at this frame.
		/// </summary>
		private void _checkBtnPush() {
			int num = this._unitArr.Length;
			for (int i = 0; (i < num); i = (i + 1)) {
				BarrackMenuSelectUnit unit = this._unitArr[i];
				if (this._isInFirst(unit.getInfoBtnSize())) {
					this._nowUnit = unit;
					this._isPressInfo = true;
					this._nowUnit.pressInfo();
					break;
				}
				if ((unit.canPushButton() && this._isInFirst(unit.getMakeBtnSize()))) {
					this._nowUnit = unit;
					this._isPressMake = (this._isPressingMake = true);
					unit.pressMake();
					this._isPressMakeRepeating = false;
					this._pressMakeRepeatFrame = (this._pressStartFrame = UnityEngine.Time.frameCount);
					this.sendMakeEvent();
					break;
				}
			}
		}
		
		/// <summary>
		/// Inclusive rectangle test of the press start point. The grid-space rectangle is shifted
		/// by the grid's current position and the _pointPlus offsets.
		/// </summary>
		private bool _isInFirst(SizeData size) {
			float num = (size.getMinX() 
						+ (this._targetUnit.x + this._pointPlusX));
			float num2 = (size.getMaxX() 
						+ (this._targetUnit.x + this._pointPlusX));
			float num3 = (size.getMinY() 
						+ (this._targetUnit.y + this._pointPlusY));
			float num4 = (size.getMaxY() 
						+ (this._targetUnit.y + this._pointPlusY));
			return ((((this._firstX >= num) 
						&& (this._firstX <= num2)) 
						&& ((this._firstY >= num3) 
								&& (this._firstY <= num4))));
		}
		
		/// <summary>
		/// Runs every frame while touching. The grid is dragged only when swiping is needed and the
		/// press did not start on a button, so holding a button never scrolls. The grid follows the
		/// finger delta and is clamped to -_btnsW..TARGET_X.
		/// </summary>
		private void _checkSwipe() {
			if ((((this._isMustSwipe 
						&& !(this._isPressMake)) 
						&& !(this._isPressInfo)))) {
				float num = this.touchX;
				this._targetUnit.x = (this._targetUnit.x - (this._beforeX - num));
				if ((this._targetUnit.x < -this._btnsW)) {
					this._targetUnit.x = -this._btnsW;
				}
				else {
					if ((this._targetUnit.x > this.TARGET_X)) {
						this._targetUnit.x = this.TARGET_X;
					}
				}
				// Measured after clamping, so pushing against an end gives zero and no glide.
				this._movePower = (this._targetUnit.x - this._beforeTargetX);
				this._paperEdge.setMove(this._movePower);
				this._beforeX = num;
				this._beforeTargetX = this._targetUnit.x;
			}
			this._checkInfoBtnPushing();
			this._checkMakeBtnPushing();
		}
		
		/// <summary>
		/// Cancels an info press once the finger leaves the button. Coming back does not re-arm it,
		/// so release then opens nothing.
		/// </summary>
		private void _checkInfoBtnPushing() {
			if ((this._nowUnit == null)) {
				return;
			}
			if ((this._isPressInfo == false)) {
				return;
			}
			SizeData size = this._nowUnit.getInfoBtnSize();
			if ((size == null)) {
				return;
			}
			if (this._isOut(size)) {
				this._isPressInfo = false;
				this._nowUnit.releaseInfo();
			}
		}
		
		/// <summary>
		/// Tests the current touch against the rectangle, mapped as in _isInFirst; edges count as
		/// inside in both tests.
		/// </summary>
		private bool _isOut(SizeData size) {
			float num = this.touchX;
			float num2 = this.touchY;
			float num3 = (size.getMinX() + (this._targetUnit.x + this._pointPlusX));
			float num4 = (size.getMaxX() + (this._targetUnit.x + this._pointPlusX));
			float num5 = (size.getMinY() + (this._targetUnit.y + this._pointPlusY));
			float num6 = (size.getMaxY() + (this._targetUnit.y + this._pointPlusY));
			return ((((num < num3) 
						|| (num > num4)) 
						|| ((num2 < num5) 
								|| (num2 > num6))));
		}
		
		/// <summary>
		/// Handles the held make button each frame. Leaving its rectangle drops the pressed look
		/// and ends the checks on later frames. While the finger stays, auto-repeat sends more make
		/// events: the first repeat waits more than ButtonStartRepeatingFrame frames, later ones
		/// more than ButtonRepeatIntervalFrame.
		/// </summary>
		private void _checkMakeBtnPushing() {
			if ((this._nowUnit == null)) {
				return;
			}
			if ((this._isPressMake == false)) {
				return;
			}
			if ((this._isPressingMake == false)) {
				return;
			}
			SizeData size = this._nowUnit.getMakeBtnSize();
			if ((size == null)) {
				return;
			}
			if (this._isOut(size)) {
				this._isPressingMake = false;
				this._nowUnit.releaseMake();
			}
			if (this._isPressMake) {
				int num = UnityEngine.Time.frameCount;
				if (this._isPressMakeRepeating) {
					if (((num - this._pressMakeRepeatFrame) 
								> BarrackMenu.ButtonRepeatIntervalFrame)) {
						if (this._nowUnit.canPushButton()) {
							this._pressMakeRepeatFrame = num;
							this.sendMakeEvent();
						}
						else {
							// When the unit can no longer be made, only the pressed look is
							// dropped; the press flags stay set until release.
							this._nowUnit.releaseMake();
						}
					}
				}
				else {
					if (((num - this._pressMakeRepeatFrame) 
								> BarrackMenu.ButtonStartRepeatingFrame)) {
						if (this._nowUnit.canPushButton()) {
							this._isPressMakeRepeating = true;
							// The base is pushed one interval ahead. Starting at frame 100 with a
							// start delay of 20 and an interval of 4, makes fire at 100, 121, 130,
							// 135 and so on.
							this._pressMakeRepeatFrame = (num + BarrackMenu.ButtonRepeatIntervalFrame);
							this.sendMakeEvent();
						}
						else {
							this._nowUnit.releaseMake();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Ends the touch. It removes the per-frame and release handlers, opens info if the info
		/// press survived, and restores the make button's look. It then either starts a glide or
		/// returns to idle.
		/// </summary>
		private void _endSwipe() {
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			this._btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);
			float num = this.touchX;
			float num2 = (this._firstX - num);
			if (this._isPressInfo) {
				this._onPressInfo();
				this._nowUnit.releaseInfo();
			}
			if ((this._isPressMake && this._isPressingMake)) {
				this._nowUnit.releaseMake();
			}
			// A glide starts only if the last frame moved at least 1 unit, the scroll range is
			// positive and swiping is needed. PRESS stays unarmed until the glide ends.
			if (!((this._movePower < 1) 
						&& (this._movePower > -1)) 
						&& (this._btnsW > 0) 
						&& this._isMustSwipe) {
				this.mc.AddEH(LwfEvent.ENTER_FRAME, new Action(() => {
					this._lastMoveSwipe();
				}));
			}
			else {
				this._setSwipe();
			}
		}
		
		/// <summary>
		/// Each frame scales _movePower by BLACK_FRONT_ALPHA and moves the grid by it. The glide
		/// stops and re-arms PRESS once the step is under 1 unit or the grid hits either bound. The
		/// paper edge gets the movement actually applied after clamping.
		/// </summary>
		private void _lastMoveSwipe() {
			this._movePower = (this._movePower * BLACK_FRONT_ALPHA);
			float x = this._targetUnit.x;
			this._targetUnit.x = (this._targetUnit.x + this._movePower);
			if ((((this._movePower < 1) 
						&& (this._movePower > -1)))) {
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			if ((this._targetUnit.x < -this._btnsW)) {
				this._targetUnit.x = -this._btnsW;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			else {
				if ((this._targetUnit.x > this.TARGET_X)) {
					this._targetUnit.x = this.TARGET_X;
					this.mc.ClearEH(LwfEvent.ENTER_FRAME);
					this._setSwipe();
				}
			}
			this._paperEdge.setMove((this._targetUnit.x - x));
		}
		
		/// <summary>
		/// Removes every handler before releasing the units, so no frame or button callback reaches
		/// the cleared fields. Units are detached under the same unit-index names used in
		/// initialize.
		/// </summary>
		public override void finalize() {
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			this._btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			this._btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);
			int num = this._unitArr.Length;
			for (int i = 0; (i < num); i = (i + 1)) {
				BarrackMenuSelectUnit unit = this._unitArr[i];
				unit.finalize();
				this._targetUnit.DetachMovie(("unit" + i));
				unit = null;
			}
			this._unitArr = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._btnSwipe = null;
			this._nowUnit = null;
			this._soldiersListDataArr = null;
			this._targetUnit = null;
			base.finalize();
		}
	}
}
