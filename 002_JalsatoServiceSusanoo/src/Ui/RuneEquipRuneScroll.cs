/*
 * Shows the player's runes as a sideways strip of RuneEquipUnit movies attached to a target movie.
 * Pointer input on one large base button becomes a rune tap, a cancel tap or a drag of the strip.
 * A press arms release, roll-out and per-frame handlers, and the frame handler moves the strip
 * once the pointer passes the drag threshold. On release, a press that never became a drag is
 * hit-tested at its starting point, against the cancel button first and then the units. The choice
 * (_choiceRuneData) and the tapped unit (_nowUnit) are kept apart: a rebuild keeps the choice but
 * forgets the tapped unit. init must run before any input, because it arms the first press.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Sideways strip of the player's runes on the rune equip screen, beside the lord strip
	/// (RuneEquipLordScroll). A press on _btnBase becomes a tap on a rune (PRESS_RUNE) or a drag of
	/// the strip; a tap on the cancel button dispatches PRESS_CANCEL while it is enabled. Runes are ordered by the
	/// sort condition. A rune chosen beforehand (setChoicePlayerRuneID) is kept as the choice.
	/// </summary>
	class RuneEquipRuneScroll : ViewBase
	{
		public static string PRESS_RUNE = "PRESS_RUNE_EQUIP_RUNE_SCROLL";
		public static string PRESS_CANCEL = "PRESS_CANCEL_RUNE_EQUIP_RUNE_SCROLL";

		private string LINKAGE_UNIT = "_runeEquipRuneScroll_runeEquipUnit";
		/// <summary>
		/// Units sit every UNIT_W + DISTANCE = 89 along the strip; TARGET_X = 103 is the strip's
		/// starting x and also the rightmost x a drag allows.
		/// </summary>
		private float DISTANCE = 12f;
		private float UNIT_W = 77f;
		private float TARGET_X = 103f;
		/// <summary>
		/// Width of the visible part of the strip, used to work out how far it can scroll.
		/// </summary>
		private float SHOW_AREA_W = 681f;

		private LWF.Button _btnBase;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		private BtnCancelRuneScroll _btnCancel;
		private ListEx<RuneEquipUnit> _unitArr = new ListEx<RuneEquipUnit>();
		private ListEx<RuneData> _runeDataArr;
		private RuneEquipUnit _nowUnit;
		private RuneData _choiceRuneData;
		private RuneSortCondition.Condition _sortCondition = RuneSortCondition.Condition.ID_D;

		private float _width;
		private float _height;
		/// <summary>
		/// Offsets, given to init, that shift local bounds into touch coordinates for the hit
		/// tests.
		/// </summary>
		private float _pointPlusX;
		private float _pointPlusY;
		/// <summary>
		/// Where the press started, used by the hit tests on release; _beforeX is the pointer's x
		/// on the previous frame, used for drag steps.
		/// </summary>
		private float _firstX;
		private float _firstY;
		private float _beforeX;
		/// <summary>
		/// How far left of 0 the strip may go: the target's x is clamped to the range -_btnsW to
		/// TARGET_X, and 0 means the strip can't scroll.
		/// </summary>
		private float _btnsW;
		private bool _isDragging;

		public RuneEquipRuneScroll(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnBase = ButtonSearcher.search(this.mc, "btnBase");
			_scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			_target = _scrollMaskSet.SearchMovieInstance("target", true);
			_btnCancel = new BtnCancelRuneScroll(this.mc.SearchMovieInstance("btnCancel", true));
			_target.x = TARGET_X;
			_width = width;
			_height = height;
		}

		public void init(ListEx<RuneData> runeDataArr, float xx, float yy)
		{
			_pointPlusX = xx;
			_pointPlusY = yy;
			_btnCancel.init();
			refreshRuneDataArr(runeDataArr);
			_setSwipe();
		}

		/// <summary>
		/// Rebuilds the strip from the data, keeping the sort condition and the choice.
		/// </summary>
		public void refreshRuneDataArr(ListEx<RuneData> runeDataArr)
		{
			_removeUnits();
			_runeDataArr = runeDataArr;
			int lnt = runeDataArr.Length;
			RuneData[] sorted = new RuneData[lnt];
			for (int i = 0; i < lnt; i++) {
				// Each rune gets the current sort condition before Array.Sort; with no comparer
				// given, the sort uses RuneData's own ordering, and _runeDataArr itself keeps its
				// original order.
				runeDataArr[i].setRuneSortCondition(_sortCondition);
				sorted[i] = runeDataArr[i];
			}
			System.Array.Sort(sorted);
			for (int i = 0; i < lnt; i++) {
				RuneData runeData = sorted[i];
				// index is copied on each pass so that each attach callback places its unit in its
				// own slot; the name "unit" + i is the one _removeUnits later detaches.
				int index = i;
				_target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, (mc) => {
					RuneEquipUnit unit = new RuneEquipUnit(mc);
					unit.init(runeData, index, this);
					unit.setX((UNIT_W + DISTANCE) * index);
					// A rebuilt unit is shown selected when it holds the chosen rune, so the
					// choice survives a refresh.
					unit.setSelect(_choiceRuneData != null && _choiceRuneData.getPlayerRuneId() == runeData.getPlayerRuneId());
					_unitArr.Add(unit);
				});
			}
			// Counts one slot more than the runes: 8 runes give 89 * 9 + 103 = 904, so _btnsW =
			// 904 - 681 = 223; 6 runes give 726, so 45; 5 runes give 637, so 0 and no drag.
			float allW = (UNIT_W + DISTANCE) * (lnt + 1) + TARGET_X;
			_btnsW = allW > SHOW_AREA_W ? allW - SHOW_AREA_W : 0f;
		}

		public RuneSortCondition.Condition GetSortCondition()
		{
			return _sortCondition;
		}

		public RuneData getNowRuneData()
		{
			// The rune of the last tapped unit, or null before any tap or after a rebuild.
			return _nowUnit == null ? null : _nowUnit.getRuneData();
		}

		public RuneData getChoiceRuneData()
		{
			return _choiceRuneData;
		}

		/// <summary>
		/// Makes the rune with that id the choice; with isSelect its unit shows the selection.
		/// </summary>
		public void setChoicePlayerRuneID(ulong playerRuneId, bool isSelect)
		{
			_choiceRuneData = null;
			int lnt = _runeDataArr == null ? 0 : _runeDataArr.Length;
			for (int i = 0; i < lnt; i++) {
				// There is no break, so with duplicate ids the last match wins; an unknown id
				// leaves the choice null.
				if (_runeDataArr[i].getPlayerRuneId() == playerRuneId) {
					_choiceRuneData = _runeDataArr[i];
				}
			}
			for (int i = 0; i < _unitArr.Length; i++) {
				RuneEquipUnit unit = _unitArr[i];
				// Every unit is updated, so an unknown id or isSelect false clears the selection
				// on all of them.
				unit.setSelect(isSelect && _choiceRuneData != null && unit.getRuneData().getPlayerRuneId() == playerRuneId);
			}
		}

		public void setBtnCancelEnable(bool isEnable)
		{
			_btnCancel.setIsEnable(isEnable);
		}

		public void hideSelectFlash()
		{
			for (int i = 0; i < _unitArr.Length; i++) {
				_unitArr[i].setSelect(false);
			}
		}

		private void _setSwipe()
		{
			// Clears every input handler first, so no handler is ever added twice, then waits for
			// a single press; _startSwipe removes that press handler again.
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			_btnBase.AddEH(LwfButtonEvent.PRESS, () => _startSwipe());
		}

		private void _startSwipe()
		{
			// The touch mapping is offset by half the screen size, floored, before touchX and
			// touchY are read.
			setMultiResolutionDiff(-Mathf.Floor(_width / 2f), -Mathf.Floor(_height / 2f));
			initTouchScale();
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_firstX = _beforeX = touchX;
			_firstY = touchY;
			_isDragging = false;
			_btnBase.AddEH(LwfButtonEvent.RELEASE, () => _endSwipe());
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => _endSwipe());
			mc.AddEH(LwfEvent.ENTER_FRAME, () => _drag());
		}

		/// <summary>
		/// Moving past DragStartThreshold makes the press a drag; the strip then follows the pointer
		/// within its bounds.
		/// </summary>
		private void _drag()
		{
			float x = touchX;
			// Only the first crossing of the threshold matters; after it, the press stays a drag
			// until release, even if the pointer comes back.
			if (!_isDragging && new Vector2(x - _firstX, touchY - _firstY).magnitude >= ScreenParameters.DragStartThreshold) {
				_isDragging = true;
			}
			if (_isDragging && _btnsW > 0) {
				// Moves by the pointer's x change since the last frame, e.g. a target at 103
				// dragged 30 to the left goes to 73, and with _btnsW 223 it can't go past -223.
				_target.x = Mathf.Clamp(_target.x + x - _beforeX, -_btnsW, TARGET_X);
			}
			// Updated on every frame, also before dragging starts, so the first drag frame moves
			// only by the latest step and not by the whole distance from the press.
			_beforeX = x;
		}

		private void _endSwipe()
		{
			// A drag never taps anything. The cancel test runs first and claims any press inside
			// its bounds even while it is disabled, so units under it don't get that press.
			if (!_isDragging && !_checkCancelPush()) {
				_checkUnitPush();
			}
			// The wait for the next press is re-armed in every case.
			_setSwipe();
		}

		/// <summary>
		/// A tap on the cancel button counts only while it is enabled.
		/// </summary>
		private bool _checkCancelPush()
		{
			SizeData bs = _btnCancel.getSize();
			// The bounds include their edges and are tested against the press position, not the
			// release position.
			if (_firstX < bs.getMinX() + _pointPlusX || _firstX > bs.getMaxX() + _pointPlusX
				|| _firstY < bs.getMinY() + _pointPlusY || _firstY > bs.getMaxY() + _pointPlusY) {
				return false;
			}
			if (_btnCancel.getIsEnable()) {
				OnTap();
				_btnCancel.press();
				DispatchE(PRESS_CANCEL);
			}
			return true;
		}

		private void _checkUnitPush()
		{
			for (int i = 0; i < _unitArr.Length; i++) {
				RuneEquipUnit unit = _unitArr[i];
				SizeData bs = unit.getSize();
				// Unit bounds are shifted by the strip's current position as well as the
				// _pointPlus offsets, so hit tests follow the scroll.
				float x1 = bs.getMinX() + _target.x + _pointPlusX;
				float x2 = bs.getMaxX() + _target.x + _pointPlusX;
				float y1 = bs.getMinY() + _target.y + _pointPlusY;
				float y2 = bs.getMaxY() + _target.y + _pointPlusY;
				if (_firstX >= x1 && _firstX <= x2 && _firstY >= y1 && _firstY <= y2) {
					OnTap();
					hideSelectFlash();
					_nowUnit = unit;
					unit.setSelect(true);
					// The first hit in _unitArr order wins, and only that unit is left selected.
					DispatchE(PRESS_RUNE);
					return;
				}
			}
		}

		private void _removeUnits()
		{
			for (int i = 0; i < _unitArr.Length; i++) {
				_unitArr[i].finalize();
				_target.DetachMovie("unit" + i);
			}
			_unitArr = new ListEx<RuneEquipUnit>();
			// _nowUnit is cleared too, so getNowRuneData gives null until the next tap.
			_nowUnit = null;
		}

		public override void finalize()
		{
			// Handlers are cleared before anything is released, so a pending frame or button event
			// can't reach released members.
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			_btnCancel.finalize();
			_btnCancel = null;
			_removeUnits();
			_unitArr = null;
			_target = null;
			_btnBase = null;
			_scrollMaskSet = null;
			base.finalize();
		}
	}
}
