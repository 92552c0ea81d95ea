/*
 * Shows a horizontally scrolling grid of flag units and lets the user pick one, in three rows with
 * columns added per three flags. init attaches one unit movie per flag, positions it and settles
 * which one is selected. Touch input is a state machine driven by handlers on the swipe button:
 * PRESS starts a gesture, ENTER_FRAME drags the content while the touch moves, and RELEASE or
 * ROLL_OUT decides between a tap on a unit and a fling that coasts with decaying speed. The chosen
 * flag is mirrored into the shared flag data array and announced through the events at the end of
 * the file.
 */
using System;
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	public class UnionCreateFlagSelect : ViewBase
	{
		/// <summary>
		/// Looks up the child movies by instance name and starts the content at TARGET_X, the
		/// rightmost clamp and so the unscrolled position.
		/// </summary>
		public UnionCreateFlagSelect (LWF.Movie mc, float width, float height, bool isTablet) : base (mc)
		{
			this._isTablet = isTablet;
			this._width = (int)width;
			this._height = (int)height;

			this._scrollMaskSet = this.mc.SearchMovieInstance ("scrollMaskSet");
			this._targetFlagUnit = this._scrollMaskSet.SearchMovieInstance ("targetFlagUnit");

			this._paperEdge = new PaperEdgeCol (
				this._scrollMaskSet.SearchMovieInstance ("paperEdge"),
				new ListEx<float> { 265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f },
				new ListEx<float> { 265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f },
				1592.1f
			);

            this._scrollBar = new ScrollBarCol(this.mc.SearchMovieInstance("scrollBar"), 790.05f, 10f);

			this._btnSwipe = ButtonSearcher.search (this.mc, "btnSwipe");

			this._targetFlagUnit.x = TARGET_X;
		}

		private string LINKAGE_RUNEUNIT = "_unionCreateFlagSelect__scroll_flagUnit";
		/// <summary>
		/// A unit cell is 100 wide with a 25 gap and 140 tall with a 12 gap, so one column step is
		/// 125 and one row step is 152.
		/// </summary>
		private float UNIT_W = 100f;
		private float DISTANCE_W = 25f;
		private float DISTANCE_H = 12f;
		private float UNIT_H = 140f;
		private float TARGET_X = 35f;
		private float SHOW_AREA_W = 755f;

		/// <summary>
		/// Visible horizontal band used by _checkShowcaseVisible: a unit whose left edge is past
		/// 829 or whose right edge is before 21 is hidden.
		/// </summary>
		private float VISIBLE_MAX = 21f;
		private float VISIBLE_MIN = 829f;

		/// <summary>
		/// Call before any touch handling; the swipe handlers read _unitArr, _btnsW and
		/// _isMustSwipe set here.
		/// </summary>
		public void init (UnionCreate.UnionFlag[] flagDataArr)
		{
            UnionCreateFlagSelect _this = this;

			this._selectedUnit = null;
			this._hasSelectedUnit = false;
			this._flagDataArr = flagDataArr;
			this._unitArr = new ListEx<FlagUnit> ();
			int length = flagDataArr.Length;
			for (int i = 0; i < length; i++) {
				UnionCreate.UnionFlag flagData = flagDataArr [i];
				this._targetFlagUnit.AttachMovie (this.LINKAGE_RUNEUNIT, "flagUnit" + i, -1, false, null, 
					new Action<LWF.Movie>((mc) => {
						var flagUnit = new FlagUnit(mc);
						flagUnit.init(flagData);
						if(flagUnit.isSelected()) {
							_this._selectedUnit = flagUnit;
							this._hasSelectedUnit = true;
						}
						// 表示位置調整
						flagUnit.setX((UNIT_W + DISTANCE_W) * MathEx.Floor (i / 3) + 20);
						flagUnit.setY((UNIT_H + DISTANCE_H) * MathEx.Floor (i % 3));

						this._unitArr.Add (flagUnit);
					}),
					null, null, null, null, null);
			}

			// When no flag data arrives marked selected, the first unit becomes the selection so
			// exactly one data entry ends up with isSelected true.
			if( !this._hasSelectedUnit ) {
				this._nowFlagUnit = this._unitArr[0];
				this._selectedUnit = this._nowFlagUnit;
				this._nowFlagUnit.setSelected(true);
				for (int i2 = 0; i2 < this._flagDataArr.Length; i2++) {
					this._flagDataArr[i2].isSelected = false;
				}
				this._selectedUnit.getData().isSelected = true;
	        }

			// _btnsW is the leftmost content x. With 30 flags the width is 1350, so _btnsW = 755 −
			// 1350 + 25 = −570 and the content can slide between −570 and 35.
			if ((float)this._getScrollWidth (length) > 755f) {
				this._btnsW = 755f - (float)this._getScrollWidth (length) + DISTANCE_W;
				this._isMustSwipe = true;
			} else {
				this._isMustSwipe = false;
			}
			// Offsets added to every button's bounds in the hit tests of _checkBtnPush and
			// _checkBtnPushing.
			this._pointPlusX = 150;

			this._pointPlusY = 70;

			this.setMultiResolutionDiff (569 - MathEx.Floor (this._width / 2), 320 - MathEx.Floor (this._height / 2));

			this._setSwipe ();
		}

		private ListEx<FlagUnit> _unitArr;
		private PaperEdgeCol _paperEdge;
		private UnionCreate.UnionFlag[] _flagDataArr;
        private ScrollBarCol _scrollBar;

		private LWF.Button _btnSwipe;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _targetFlagUnit;

		/// <summary>
		/// Left clamp for _targetFlagUnit.x; only assigned by init when the grid is wider than 755.
		/// </summary>
		private float _btnsW;
		private float _firstX;
		private float _firstY;
		private float _beforeX;
		private float _beforeTargetX;
		private float _movePower;
		public FlagUnit _nowFlagUnit;

		private bool _isPressUnit;
		private bool _isPressStar;
		private bool _isMustSwipe;
		private bool _anyPressed;
		private int _width;
		private int _height;
		private bool _isTablet;
		private float _pointPlusX;
		private float _pointPlusY;
		private FlagUnit _selectedUnit;
		private bool _hasSelectedUnit;

		/// <summary>
		/// _t0 stays non‑zero while a gesture is still undecided between tap and drag; setting it
		/// to 0 commits the gesture. _pX0/_pX1 and _pY0/_pY1 are the previous and latest touch
		/// samples, whose difference becomes the fling speed.
		/// </summary>
		private float _t0, _t1;
		private float _pX0, _pY0, _pX1, _pY1;

		/// <summary>
		/// flagNum / 3 is integer division before the Ceil call: 7 flags gives 7 / 3 = 2, so the
		/// width is 125 × 3 − 25 = 350.
		/// </summary>
		private float _getScrollWidth (int flagNum)
		{
			return (UNIT_W + DISTANCE_W) * (MathEx.Ceil (flagNum / 3) + 1) - DISTANCE_W;
		}

		/// <summary>
		/// Makes the unit at index both current and selected and keeps the data array consistent,
		/// with only that entry marked selected.
		/// </summary>
		public void setFlagData (int index)
		{
			this._nowFlagUnit = this._unitArr [index];
			this._selectedUnit = this._nowFlagUnit;
			this._nowFlagUnit.setSelected (true);
			for (int i = 0; i < this._flagDataArr.Length; i++) {
				this._flagDataArr [i].isSelected = false;
			}
			this._selectedUnit.getData().isSelected = true;
		}

		public void show ()
		{
			this._scrollBar.setVisible (true);
			this._scrollMaskSet.Visible = true;
		}

		public void hide ()
		{
			this._scrollBar.setVisible (false);
			this._scrollMaskSet.Visible = false;
		}

		/// <summary>
		/// Only purchased or free flags can be chosen; otherwise the selection stays unchanged and
		/// UNPURCHASED_FLAG_SELECT is dispatched instead. Returns whether the selection changed.
		/// </summary>
		private bool _onPush ()
		{
			if (this._nowFlagUnit.isPurchased () || this._nowFlagUnit.isFree ()) {
				if (this._selectedUnit != null) {
					this._selectedUnit.setSelected (false);
				}
				this._selectedUnit = this._nowFlagUnit;
				this._nowFlagUnit.setSelected (true);
				for (int i = 0; i < this._flagDataArr.Length; i++) {
					this._flagDataArr [i].isSelected = false;
				}
				this._selectedUnit.getData().isSelected = true;
				this.DispatchE (UnionCreateFlagSelectEvent.FLAG_SELECT);

				return true;
			} else {
				this.DispatchE (UnionCreateFlagSelectEvent.UNPURCHASED_FLAG_SELECT);

				return false;
			}
		}

		public FlagUnit getSelectedUnit ()
		{
			return this._selectedUnit;
		}

		public UnionCreate.UnionFlag getNowFlagData ()
		{
			return this._nowFlagUnit.getData ();
		}

		public UnionCreate.UnionFlag[] getFlagDataArr ()
		{
			return this._flagDataArr;
		}

		/// <summary>
		/// Linear search by id; returns the first match or null when no flag has that id.
		/// </summary>
		public UnionCreate.UnionFlag getPurchasedFlagData (uint purchasedFlagId)
		{
			for (int i = 0; i < this._flagDataArr.Length; i++) {
				if (purchasedFlagId == this._flagDataArr [i].id) {
					return this._flagDataArr [i];
				}
			}
			return null;
		}

		private void _checkShowcaseVisible ()
		{
			for (int i = this._unitArr.Length, j = 0; j < i; j++) {
				FlagUnit flagUnit = this._unitArr [j];
				if (flagUnit != null) {
					// Unit position is local to _targetFlagUnit, so the scroll offset is added to
					// get view coordinates.
					float left = flagUnit.getX () + this._targetFlagUnit.x;
					float right = flagUnit.getX () + UNIT_W + this._targetFlagUnit.x;
					if (left > VISIBLE_MIN || right < VISIBLE_MAX) {
						flagUnit.setVisible (false);
					} else {
						flagUnit.setVisible (true);
					}
				}
			}
		}

		/// <summary>
		/// Returns to the idle state. Clearing every handler first keeps only one set of gesture
		/// handlers live; passing true starts a new gesture at once, which is how a press during a
		/// fling takes over.
		/// </summary>
		private void _setSwipe (bool shouldStartSwipeImmeidately = false)
		{
            UnionCreateFlagSelect _this = this;
			this._anyPressed = false;
			this._isPressUnit = false;
			this.mc.ClearEH (LwfEvent.ENTER_FRAME);
			this._btnSwipe.ClearEH (LwfButtonEvent.PRESS);
			this._btnSwipe.ClearEH (LwfButtonEvent.RELEASE);
			this._btnSwipe.ClearEH (LwfButtonEvent.ROLL_OUT);
			if (shouldStartSwipeImmeidately) {
				_this._startSwipe ();
			} else {
				this._btnSwipe.AddEH (LwfButtonEvent.PRESS, delegate {
					_this._startSwipe ();
				});
			}
		}

		/// <summary>
		/// Records where and when the touch began. PRESS is cleared so a second press cannot
		/// restart the gesture while this one runs.
		/// </summary>
		private void _startSwipe ()
		{
            initTouchScale();

			this._btnSwipe.ClearEH (LwfButtonEvent.PRESS);
			this._nowFlagUnit = null;
			this._firstX = touchX;
			this._firstY = touchY;
			this._t0 = this._t1 = Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;
			this._beforeX = this._firstX;
			this._beforeTargetX = this._targetFlagUnit.x;
            UnionCreateFlagSelect _this = this;
            this._btnSwipe.AddEH (LwfButtonEvent.RELEASE, delegate {
				_this._endSwipe();
			});
			this._btnSwipe.AddEH (LwfButtonEvent.ROLL_OUT, delegate {
				_this._endSwipe();
			});
			// Drag tracking is installed only when the grid overflows; otherwise only release or
			// roll‑out matters and the gesture ends as a tap or nothing.
			if (this._isMustSwipe) {
				this.mc.AddEH (LwfEvent.ENTER_FRAME, delegate {
					float currentX = touchX;
					float currentY = touchY;
					float time = Time.time;
					if (this._t0 != 0f) {
						_this._checkSwipe ();
					} else if (this._pX1 != currentX || this._pY1 != currentY || time - this._t1 > 0.3f) {
						this._t1 = time;
						this._pX0 = this._pX1;
						this._pX1 = currentX;
						this._pY0 = this._pY1;
						this._pY1 = currentY;
						_this._checkSwipe ();
					}
				});
			}
		}

		/// <summary>
		/// Hit‑tests the first touch point against each unit's button; the first match becomes the
		/// pressed unit and triggers OnTap.
		/// </summary>
		private void _checkBtnPush ()
		{
			for (int i = this._unitArr.Length, j = 0; j < i; j++) {
				FlagUnit flagUnit = this._unitArr [j];
				SizeData btnSize = flagUnit.getBtnSize ();
				float minX = btnSize.getMinX () + this._targetFlagUnit.x + this._pointPlusX;
				float maxX = btnSize.getMaxX () + this._targetFlagUnit.x + this._pointPlusX;
				float minY = btnSize.getMinY () + this._targetFlagUnit.y + this._pointPlusY;
				float maxY = btnSize.getMaxY () + this._targetFlagUnit.y + this._pointPlusY;
				if (this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY) {
					this._nowFlagUnit = flagUnit;
					this._isPressUnit = true;
					this._anyPressed = true;
					this.OnTap ();
					break;
				}
			}
		}

		private void _checkSwipe ()
		{
			float currentX = touchX;
			float currentY = touchY;
			if (this._t0 != 0f) {
				Vector2 vector = new Vector2 (currentX - this._firstX, currentY - this._firstY);
				float magnitude = vector.magnitude;
				// A touch held within DragStartThreshold for over 0.3 s counts as a press on a
				// unit; under 0.3 s nothing scrolls yet. Moving beyond the threshold commits to a
				// drag.
				if (magnitude < ScreenParameters.DragStartThreshold) {
					if (Time.time - this._t0 > 0.3f) {
						this._t0 = 0f;
						this._checkBtnPush ();
					} else {
						return;
					}
				} else {
					this._t0 = 0f;
				}
			}
			// Once a unit has been pressed, currentX is pinned to _beforeX so the grid no longer
			// follows the finger.
			if (this._anyPressed) {
				currentX = this._beforeX;
			}
			this._targetFlagUnit.x -= (this._isMustSwipe ? (this._beforeX - currentX) : 0f);
			// Clamps the content between _btnsW and TARGET_X so neither end of the grid leaves the
			// view.
			if (this._targetFlagUnit.x < this._btnsW) {
				this._targetFlagUnit.x = this._btnsW;
			} else if (this._targetFlagUnit.x > TARGET_X) {
				this._targetFlagUnit.x = TARGET_X;
			}
			float deltaX = this._targetFlagUnit.x - this._beforeTargetX;
			this._paperEdge.setMove (deltaX);
			this._scrollBar.setScroll (755f, this._getScrollWidth (this._unitArr.Length), TARGET_X, this._targetFlagUnit.x);
			this._beforeX = currentX;
			this._beforeTargetX = this._targetFlagUnit.x;
			this._checkShowcaseVisible ();
			this._checkBtnPushing ();
		}

		/// <summary>
		/// Cancels the unit press when the latest touch sample leaves the pressed unit's bounds, so
		/// dragging off a unit does not select it on release.
		/// </summary>
		private void _checkBtnPushing ()
		{
			if (this._nowFlagUnit == null) {
				return;
			}
			if (!this._isPressUnit && !this._isPressStar) {
				return;
			}
			SizeData btnSize = this._nowFlagUnit.getBtnSize ();
			float minX = btnSize.getMinX () + this._targetFlagUnit.x + this._pointPlusX;
			float maxX = btnSize.getMaxX () + this._targetFlagUnit.x + this._pointPlusX;
			float minY = btnSize.getMinY () + this._targetFlagUnit.y + this._pointPlusY;
			float maxY = btnSize.getMaxY () + this._targetFlagUnit.y + this._pointPlusY;
			if (this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY) {
				this._isPressUnit = false;
			}
		}

		private void _endSwipe ()
		{
			this._checkShowcaseVisible ();
			float currentX = touchX;
			float currentY = touchY;
			// A release before the gesture was committed still counts as a tap when the touch
			// stayed within DragStartThreshold.
			if (this._t0 != 0f) {
				Vector2 vector = new Vector2 (currentX - this._firstX, currentY - this._firstY);
				float magnitude = vector.magnitude;
				if (magnitude < ScreenParameters.DragStartThreshold) {
					this._checkBtnPush ();
					this._checkBtnPushing ();
				}
				this._t0 = 0f;
			}
			this.mc.ClearEH (LwfEvent.ENTER_FRAME);
			this._btnSwipe.ClearEH (LwfButtonEvent.RELEASE);
			this._btnSwipe.ClearEH (LwfButtonEvent.ROLL_OUT);
			float dragX = this._firstX - currentX;
			bool pushed = false;
			// Selection needs a live unit press and under 1 pixel of net horizontal movement in
			// either direction.
			if (this._isPressUnit && dragX < 1f && dragX > -1f) {
				pushed = this._onPush ();
			}
			if (!pushed) {
				this._movePower = (this._isMustSwipe ? (this._pX1 - this._pX0) : 0f);
				// A fling below 1 pixel per sample, or a grid that fits without scrolling, goes
				// straight back to idle; otherwise inertia runs each frame and a new PRESS can
				// interrupt it.
				if (this._movePower < 1f && this._movePower > -1f || (this._btnsW >= TARGET_X || !this._isMustSwipe)) {
					this._setSwipe ();
				} else {
					UnionCreateFlagSelect _this = this;
					this._btnSwipe.AddEH (LwfButtonEvent.PRESS, delegate {
						_this._setSwipe(true);
					});
					this.mc.AddEH (LwfEvent.ENTER_FRAME, delegate {
						_this._lastMoveSwipe ();
					});
				}
			}
		}

		/// <summary>
		/// Each frame the speed decays by 0.8: starting at 10 it falls to 8, 6.4, 5.12 and drops
		/// below 1 on the eleventh frame, which stops the motion. Overshooting an end clamps the
		/// content and shrinks the speed to the step actually taken.
		/// </summary>
		private void _lastMoveSwipe ()
		{
			this._movePower *= 0.8f;
			float prevX = this._targetFlagUnit.x;
			this._targetFlagUnit.x += this._movePower;
			if (this._targetFlagUnit.x < this._btnsW) {
				this._movePower = this._btnsW - prevX;
				this._targetFlagUnit.x = this._btnsW;
			} else if (this._targetFlagUnit.x > TARGET_X) {
				this._movePower = TARGET_X - prevX;
				this._targetFlagUnit.x = TARGET_X;
			}
			if (this._movePower < 1f && this._movePower > -1f) {
				this.mc.ClearEH (LwfEvent.ENTER_FRAME);
				this._setSwipe ();
			}
			// Reaching either clamp also ends the fling and returns to idle.
			if (this._targetFlagUnit.x <= this._btnsW) {
				this._targetFlagUnit.x = this._btnsW;
				this.mc.ClearEH (LwfEvent.ENTER_FRAME);
				this._setSwipe ();
			} else if (this._targetFlagUnit.x >= TARGET_X) {
				this._targetFlagUnit.x = TARGET_X;
				this.mc.ClearEH (LwfEvent.ENTER_FRAME);
				this._setSwipe ();
			}
			this._scrollBar.setScroll (755f, this._getScrollWidth (this._unitArr.Length), TARGET_X, this._targetFlagUnit.x);
			this._paperEdge.setMove (this._targetFlagUnit.x - prevX);
			this._checkShowcaseVisible ();
		}
		
		public override void finalize() {
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			this._btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			this._btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			// Units were attached as "flagUnit" + index, so detaching by the same name removes
			// each one's movie.
			for (int i = _unitArr.Length, j = 0; j < i; j++) {
				var info = _unitArr[j];
				info.finalize();
				this._targetFlagUnit.DetachMovie("flagUnit" + j);
				info = null;
			}
			this._unitArr = null;
			
			this._paperEdge.finalize();
			this._paperEdge = null;

            this._scrollBar.finalize();
            this._scrollBar = null;

            this._btnSwipe = null;
			this._nowFlagUnit = null;
			this._flagDataArr = null;
			this._targetFlagUnit = null;
			
			base.finalize();
		}
		
	}

	/// <summary>
	/// Event names dispatched by _onPush: FLAG_SELECT after a successful choice,
	/// UNPURCHASED_FLAG_SELECT when a flag that is neither purchased nor free is tapped.
	/// </summary>
	public class UnionCreateFlagSelectEvent
	{
		public const string FLAG_SELECT = "FLAG_SELECT_UNION_CREATE_FLAG_SELECT";
		public const string UNPURCHASED_FLAG_SELECT = "UNPURCHASED_FLAG_SELECT_UNION_CREATE_FLAG_SELECT";
	}
}
