/*
 * Vertical scrollable list of category tabs. One full-height hit button covers all the tabs, so
 * taps and drags are told apart by hand. A press records the start point and time, then per-frame
 * checks decide, using the drag threshold and 0.3 seconds, between a tap or hold on a tab and a
 * drag that moves the tab container. Release or roll-out settles the gesture: a still tap on an
 * enabled tab dispatches PRESS_TAB with its category text id, and a flick continues as decaying
 * inertia. _setSwipe rearms the cycle after each outcome.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class TabScrollBattleChat : ViewBase
	{
		
		public TabScrollBattleChat(Movie mc, float differenceH, bool isTablet) : base(mc)
		{
			_btnMc      = this.mc.SearchMovieInstance ("btnMc", true);
			_btnBase    = ButtonSearcher.search (_btnMc, "btn");
			_target     = this.mc.SearchMovieInstance ("target", true);
			// Visible height is the default mask height plus differenceH; the hit button is scaled
			// to it, and the overflow test uses it less 5.
			float parameH = DEF_MASK_H+differenceH;
			SHOW_AREA_H  = parameH - 5;
			_btnMc.scaleY= parameH/_btnBase.height;
			_isTablet   = isTablet;
		}

		//エラー値　必須引数----------------------------------------------//
		readonly float        DEF_MASK_H       = 376.85f;
		readonly string       LINKAGE_UNIT     = "_battleChat__main__tabScroll_tabUnit";
		readonly float        BTN_H            = 87;
		//エラー値必須引数-----------------------------------------------//
		private Movie             _btnMc;
		private LWF.Button        _btnBase;
		private Movie             _target;
		/// <summary>
		/// Upper clamp for the container's y; it is not assigned here, so it stays 0 and also
		/// enters the _btnsH formula as 0.
		/// </summary>
		private float             TARGET_Y;
		private ListEx<TabUnitBattleChat>          _btnArr;
		private TabUnitBattleChat  _nowBtn;
		private float              SHOW_AREA_H;
		/// <summary>
		/// Farthest the container may scroll up; the container's y is kept between -_btnsH and
		/// TARGET_Y.
		/// </summary>
		private float              _btnsH;
		/// <summary>
		/// Touch position when the press began, used for tab hit tests and for total travel at
		/// release.
		/// </summary>
		private float              _firstX = 0;
		private float              _firstY = 0;
		private float              _beforeY = 0;
		private float              _beforeTargetY = 0;
		private float              _movePower = 0;
		private bool               _isPressBtn = false;
		/// <summary>
		/// True only when the tabs overflow the visible area; when it is false, dragging and
		/// inertia never move the list.
		/// </summary>
		private bool               _isMustSwipe = false;
		private bool               _anyPressed  = false;
		private bool               _isTablet    = false;
		/// <summary>
		/// Offset added to tab bounds so they can be compared with touch coordinates; init sets it
		/// to this movie's position, and setPoint adds a caller's offset to that.
		/// </summary>
		private float              _pointPlusX  = 0;
		private float              _pointPlusY  = 0;
		/// <summary>
		/// _t0 holds the press time while the gesture is undecided and 0 once it is decided; _t1 is
		/// the time of the latest sample.
		/// </summary>
		private float              _t0;
		private float              _t1;
		/// <summary>
		/// Previous and latest sampled touch points; the difference between their Y values becomes
		/// the flick speed.
		/// </summary>
		private float              _pX0;
		private float              _pY0;
		private float              _pX1;
		private float              _pY1;

		//イベント--------------------------------------//
		public static string PRESS_TAB       = "PRESS_TAB_TabScrollBattleChat";


		public void init(ListEx<uint> tabCategoryArr)
		{
			//バトン設置------------------------------------//
			_btnArr = new ListEx<TabUnitBattleChat>();
			int         len = tabCategoryArr.Length;
			for (var i = 0; i < len; i++) {
				uint        category = tabCategoryArr[i];
				_target.AttachMovie (LINKAGE_UNIT, "unit" + i, -1, false, null, (Movie a) => {
					var unit      = new TabUnitBattleChat(a);
					unit.init (category);
					unit.setEnable(true);
					// Every tab is enabled first, then index 0 is switched to disabled, so it
					// shows as current and cannot be hit.
					unit.setY (BTN_H*i);
					_btnArr.Add (unit);
					if (i == 0) {
						//初めは開いているウインドウを選択不可にする
						unit.setEnable(false);
					}
				});
			}
			_pointPlusX     = mc.x;
			_pointPlusY     = mc.y;
			// Scrolling is needed when the tabs plus a 10 unit margin exceed the visible height.
			// With differenceH 0 the area is 371.85, so 5 tabs (445) need it with _btnsH = 435 -
			// 371.85 + 10 = 73.15, while 4 tabs (358) do not.
			if (BTN_H*len+10 > SHOW_AREA_H) {
				_btnsH = BTN_H*len-SHOW_AREA_H-TARGET_Y+10;
				_isMustSwipe = true;
			} else {
				_isMustSwipe = false;
			}
			_setSwipe ();
		}

		public void setPoint(float xx, float yy)
		{
			_pointPlusX     = mc.x+xx;
			_pointPlusY     = mc.y+yy;
		}

		/// <summary>
		/// Resets the press flags and removes all frame and button handlers before arming a new
		/// PRESS, so only one gesture is tracked at a time; passing true starts tracking at once,
		/// which is used when a press interrupts inertia.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			_anyPressed = false;
			_isPressBtn = false;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH (LwfButtonEvent.PRESS);
			_btnBase.ClearEH (LwfButtonEvent.RELEASE);
			_btnBase.ClearEH (LwfButtonEvent.ROLL_OUT);
			if (shouldStartSwipeImmeidately) {
				this._startSwipe();
			} else {
				_btnBase.AddEH (LwfButtonEvent.PRESS, () => {
					this._startSwipe();
				});
			}
		}

		private void _startSwipe()
		{
			initTouchScale();
			_btnBase.ClearEH (LwfButtonEvent.PRESS);
			_nowBtn        = null;
			_firstX   = touchX;
			_firstY   = touchY;
			// Both timestamps and both sample points start at the press point, so the first frame
			// sees no movement.
			_t0            = _t1 = UnityEngine.Time.time;
			_pX0           = _pX1 = _firstX;
			_pY0           = _pY1 = _firstY;
			_beforeY       = _firstY;
			_beforeTargetY = _target.y;
			_btnBase.AddEH (LwfButtonEvent.RELEASE, () => {
				this._endSwipe();
			});
			_btnBase.AddEH (LwfButtonEvent.ROLL_OUT, () => {
				this._endSwipe();
			});
			// Without overflow no frame handler is added, so the gesture is resolved only at
			// release.
			if (_isMustSwipe == true) {
				mc.AddEH (LwfEvent.ENTER_FRAME, () => {
					var x = touchX;
					var y = touchY;
					var t = UnityEngine.Time.time;
					// While the gesture is undecided, every frame is checked; after that, a new
					// sample is taken only when the touch moved or 0.3 seconds passed, shifting
					// the latest point into the previous slot.
					if (_t0 != 0) {
						this._checkSwipe();
					} else if (_pX1 != x || _pY1 != y || t - _t1 > 0.3f) {
						_t1  = t;
						_pX0 = _pX1;
						_pX1 = x;
						_pY0 = _pY1;
						_pY1 = y;
						this._checkSwipe ();
					}
				});
			}
		}

		private void _checkBtnPush()
		{
			var length         = _btnArr.Length;
			for (var i = 0; i < length; i++) {
				var btn      = _btnArr [i];
				// Only enabled tabs are hit-tested, so the current tab cannot be pressed again;
				// the first tab whose shifted bounds contain the start point wins.
				if (btn.getEnable()) {
					SizeData          size = btn.getBtnSize();
					float             minX = size.getMinX()+_target.x+_pointPlusX;
					float             maxX = size.getMaxX()+_target.x+_pointPlusX;
					float             minY = size.getMinY()+_target.y+_pointPlusY;
					float             maxY = size.getMaxY()+_target.y+_pointPlusY;
					if (_firstX >= minX && _firstX <= maxX && _firstY >= minY && _firstY <= maxY) {
						_nowBtn = btn;
						_isPressBtn = true;
						_anyPressed = true;
						OnTap ();
						break;
					}
				}
			}
		}

		private void _checkSwipe()
		{
			var x = touchX;
			var y = touchY;
			// An undecided touch inside the drag threshold waits; after 0.3 seconds it becomes a
			// hold and presses the tab under the start point. Moving past the threshold makes it a
			// drag, and no tab is pressed.
			if (_t0 != 0) {
				var         delta = new Vector2(x-_firstX, y-_firstY);
				var         dist = delta.magnitude;
				if (dist < ScreenParameters.DragStartThreshold) {
					if (UnityEngine.Time.time - _t0 > 0.3f) {
						_t0 = 0;
						this._checkBtnPush();
					} else {
						return;
					}
				} else {
					_t0 = 0;
				}
			}
			// Once a tab is pressed, y is replaced by the previous y, so the list stops following
			// the finger.
			if (_anyPressed) {
				y = _beforeY;
			}
			// The container follows the finger's change since the last check: going from _beforeY
			// 200 to y 180 moves it up 20, and it is then clamped between -_btnsH and TARGET_Y.
			_target.y  -= _isMustSwipe ? _beforeY-y : 0;

			if (_target.y < -_btnsH) {
				_target.y = -_btnsH;
			} else if (_target.y > TARGET_Y) {
				_target.y = TARGET_Y;
			}
			_beforeY    = y;
			_beforeTargetY = _target.y;
			_checkBtnPushing();
		}

		private void _checkBtnPushing()
		{
			// Drops the press once the latest sample leaves the pressed tab's bounds, so sliding
			// off a tab cancels the selection.
			if (_nowBtn == null) {
				return;
			}
			if (_isPressBtn == true) {
				SizeData          size = _nowBtn.getBtnSize();
				float             minX = size.getMinX()+_target.x+_pointPlusX;
				float             maxX = size.getMaxX()+_target.x+_pointPlusX;
				float             minY = size.getMinY()+_target.y+_pointPlusY;
				float             maxY = size.getMaxY()+_target.y+_pointPlusY;
				if (_pX1 < minX || _pX1 > maxX || _pY1 < minY || _pY1 > maxY) {
					_isPressBtn=false;
					_nowBtn = null;
				}
			}
		}

		private void _endSwipe()
		{
			var        x = touchX;
			var        y = touchY;
			// A touch still undecided at release counts as a quick tap if it stayed within the
			// threshold, so the hit test runs now.
			if (_t0 != 0) {
				var         delta = new Vector2(x-_firstX, y-_firstY);
				var         dist = delta.magnitude;
				if (dist < ScreenParameters.DragStartThreshold) {
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				_t0 = 0;
			}
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH (LwfButtonEvent.RELEASE);
			_btnBase.ClearEH (LwfButtonEvent.ROLL_OUT);
			var        moveY = _firstY-y;
			bool       isEvent = false;
			// A tab is chosen only if one is still pressed and the finger's total vertical travel
			// is under 1 unit.
			if (_isPressBtn == true && moveY < 1 && moveY > -1) {
				isEvent = true;
				this._onPress();
			}
			if (!isEvent) {
				// Otherwise the last sampled step becomes the flick speed. Under 1 unit, or with
				// nothing to scroll, the gesture just ends; else inertia runs, and a new press
				// restarts tracking at once.
				_movePower = _isMustSwipe ? _pY1-_pY0 : 0;
				if (_movePower < 1 && _movePower > -1 || (_btnsH<= 0 || !_isMustSwipe)) {
					this._setSwipe();
				} else {
					_btnBase.AddEH (LwfButtonEvent.PRESS, () => {
						this._setSwipe(true);
					});
					mc.AddEH(LwfEvent.ENTER_FRAME, () => {
						this._lastMoveSwipe();
					});
				}
			}
		}

		private void _lastMoveSwipe()
		{
			// Speed drops to 80 percent each frame before the container moves; a flick of 10 stops
			// after 11 frames, at about 0.86. Reaching either clamp stops it early.
			_movePower *= 0.8f;
			_target.y  += _movePower;
			if (_movePower < 1 && _movePower > -1) {
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			if (_target.y < -_btnsH) {
				_target.y = -_btnsH;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			} else if (_target.y > TARGET_Y) {
				_target.y = TARGET_Y;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
		}

		private void _onPress()
		{
			// While the tutorial is busy, tab taps are ignored and tracking is rearmed.
			if (TutorialEngine.Instance.IsBusy) {
				this._setSwipe();
				return;
			}
			int         len = _btnArr.Length;
			for (var i = 0; i < len; i++) {
				TabUnitBattleChat btn = _btnArr [i];
				// Enabling every tab and then disabling the pressed one leaves exactly one current
				// tab.
				btn.setEnable(true);
			}
			_nowBtn.setEnable (false);
			DispatchEventE (PRESS_TAB, _nowBtn.getCategoryTextID());
			this._setSwipe();
		}


        public override void finalize ()
        {
			// Handlers are removed before references are released, and tab movies are detached by
			// the "unit" plus index names that init gave them.
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH (LwfButtonEvent.PRESS); 
			_btnBase.ClearEH (LwfButtonEvent.RELEASE); 
			_btnBase.ClearEH (LwfButtonEvent.ROLL_OUT); 
			_btnBase   = null;
			int len = _btnArr.Length;
			for (var i = 0; i < len; i++) {
				TabUnitBattleChat pos = _btnArr [i];
				pos.finalize ();
				_target.DetachMovie ("unit"+i);
				pos = null;
			}
			_btnArr = null;
			_target = null;
			_nowBtn = null;
			_btnMc = null;

            base.finalize ();
        }
	}
}
