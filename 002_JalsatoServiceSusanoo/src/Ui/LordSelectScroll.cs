/*
 * Shows lords as tiles in a two-row grid inside a horizontally scrolled strip, _target, and turns
 * touches into scrolling, selection or info requests. init attaches one unit per entry and
 * measures how far the strip may scroll. A full-area button drives each gesture: PRESS runs
 * _startSwipe, each frame _checkSwipe either waits to tell a tap from a drag or moves the strip,
 * and RELEASE or ROLL_OUT runs _endSwipe. _endSwipe either confirms a tap by dispatching an event
 * or hands off to _lastMoveSwipe for decaying inertia. Each gesture ends in _setSwipe, which
 * re-arms PRESS. _target.x, clamped between -_btnsW and TARGET_X, drives the paper edge, the
 * scroll bar and tile visibility.
 */
using LWF;
using Jalsato.Service.Susanoo.Tutorial;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class LordSelectScroll : ViewBase
	{
		private Button _btnBase;

		private Movie _scrollMaskSet;

		private Movie _target;

		/// <summary>
		/// These set the grid pitch: columns are BTN_W + DISTANCE_X = 253 apart, and rows are BTN_H
		/// + DISTANCE_Y = 268 apart.
		/// </summary>
		private int DISTANCE_X = 2;

		private int DISTANCE_Y = 22;

		private int BTN_W = 251;

		private int BTN_H = 246;

		/// <summary>
		/// The largest allowed _target.x, which is the strip's position at the start of the list.
		/// </summary>
		private float TARGET_X = 27f;

		/// <summary>
		/// The width of the visible window, compared with the total column width to decide whether
		/// scrolling is needed.
		/// </summary>
		private float SHOW_AREA_W = 784f;
        
        /// <summary>
        /// A tile is hidden when its right edge, in the strip's parent coordinates, is left of
        /// VISIBLE_MAX or its left edge is right of VISIBLE_MIN.
        /// </summary>
        private float VISIBLE_MAX = -228f;

		private float VISIBLE_MIN = 809f;

		private string LINKAGE_UNIT = "_lordSelect_unit";

		private ListEx<UnitLordSelectScroll> _btnArr;

		private UnitLordSelectScroll _nowBtn;

		private PaperEdgeCol _paperEdge;

		private ScrollBarCol _scrollBar;

		/// <summary>
		/// How far left the strip may scroll, since the lower clamp is -_btnsW. It is set only when
		/// the tiles are wider than SHOW_AREA_W, and _checkSwipe does nothing while it is 0 or
		/// less.
		/// </summary>
		private float _btnsW;
		
		// Start, End Move
		private float _firstX;
		
		/// <summary>
		/// _firstX and _firstY are the touch point at press, used for hit tests and for the
		/// tap-distance checks. _beforeX is the previous frame's X that the strip moves by, and
		/// _beforeTargetX lets the paper edge receive only each frame's movement.
		/// </summary>
		private float _firstY;
		
		// For _checkSwipe
		private float _beforeX;
		
		// For PaperEdge's calc
		private float _beforeTargetX;
		
		/// <summary>
		/// The fling speed per frame, set in _endSwipe from the last two sampled X positions and
		/// multiplied by 0.8 each frame in _lastMoveSwipe.
		/// </summary>
		private float _movePower;
		
		/// <summary>
		/// True when tile bodies select a lord; false when a tile press opens its info instead.
		/// </summary>
		private bool _isLordSelect;
		
		/// <summary>
		/// Marks a pending tap on a tile body (_isPressBtn) or on its info area (_isPressInfo).
		/// _checkBtnPushing clears them when the sampled point leaves the hit box, and _endSwipe
		/// acts only on one that is still set.
		/// </summary>
		private bool _isPressBtn;

		private bool _isPressInfo;
		
		/// <summary>
		/// True only when the columns are wider than SHOW_AREA_W. Otherwise no per-frame handler
		/// runs and there is no inertia.
		/// </summary>
		private bool _isMustSwipe;
		
		/// <summary>
		/// Set once a tile hit is found. _checkSwipe then uses _beforeX as the touch X, so the
		/// strip stops following the finger.
		/// </summary>
		private bool _anyPressed;

		private bool _isTablet;

		private float _width;

		private float _height;

		/// <summary>
		/// The offset from tile-local coordinates to touch coordinates: the clip position plus half
		/// the screen, floored.
		/// </summary>
		private float _pointPlusX;

		private float _pointPlusY;

		private bool _isFromItemList;

		/// <summary>
		/// The press time while it is still open whether the gesture is a tap or a drag, and 0 once
		/// decided. _t1 holds the last sample time, and _pX0/_pX1 and _pY0/_pY1 hold the last two
		/// sampled points, whose X difference gives the fling speed.
		/// </summary>
		private float _t0;
		
		private float _t1;
		
		private float _pX0;
		
		private float _pY0;
		
		private float _pX1;
		
		private float _pY1;

		public LordSelectScroll(Movie mc, float width, float height, bool isTablet)
			: base(mc)
		{
			_btnBase = ButtonSearcher.search(this.mc, "btnBase");
			_scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			_target = _scrollMaskSet.SearchMovieInstance("target", true);
			_paperEdge = new PaperEdgeCol(
				_scrollMaskSet.SearchMovieInstance("paperEdge", true),
				new ListEx<float>() {
					203.35f, 210.65f, 203.35f, 210.65f, 203.35f, 210.65f
				},
				new ListEx<float>() {
					203.35f, 210.65f, 203.35f, 210.65f, 203.35f, 210.65f
				},
				1239.65f);
			_scrollBar = new ScrollBarCol(
				this.mc.SearchMovieInstance("scrollBar", true),
				786.4f,
				10.0f);

			_isTablet = isTablet;

			_width = width;
			_height = height;

			this.setX(getMcPoint().x);
			this.setY(getMcPoint().y);
		}

		#region implemented abstract members of ViewBase

		/// <summary>
		/// Handlers are cleared before units are finalized so no callback reaches released fields.
		/// The names "unit" + i match those given in init.
		/// </summary>
		public override void finalize()
		{
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			var lim = _btnArr.Length;
			for (var i = 0; i < lim; ++i)
			{
				var btn = _btnArr[i];
				btn.finalize();
				_target.DetachMovie("unit" + i);
				btn = null;
			}
			
			_btnArr   = null;
			_target   = null;
			_nowBtn   = null;
			_btnBase  = null;

			_paperEdge = null;

			base.finalize();
		}

		#endregion

		public LWF.Point getMcPoint()
		{
			return new LWF.Point(-416f, -270f);
		}

		/// <summary>
		/// Call once before any touch is handled. The size check below reads _btnArr.Length, so it
		/// counts only units whose attach callback has already run.
		/// </summary>
		public void init(ListEx<LordSelectData> lordDataArr, bool isLordSelect, bool isFromItemList)
		{
			_isFromItemList = isFromItemList;

			// Create Btn
			var self = this;
			_btnArr = new ListEx<UnitLordSelectScroll>();
			var lim = lordDataArr.Length;
			for (var i = 0; i < lim; ++i)
			{
				var lordData = lordDataArr[index: i];
				// Unit i goes to column i / 2 and row i % 2, filling each column top then bottom.
				// For example, i = 0 lands at (0, 0), i = 1 at (0, 268), i = 2 at (253, 0) and i =
				// 3 at (253, 268).
				_target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, (movie) => {
					var btn = new UnitLordSelectScroll(movie);

					// This clears the flags on the caller's data objects themselves.
					if (isFromItemList)
					{
						lordData.setIsOtherLordSquare(false);
						lordData.setIsSelected(false);
					}

					btn.init(lordData.Name, lordData.JName, lordData.Level, lordData.IsSelected, lordData.IsOtherLordSquare, lordData.IsLocked, lordData.IsNew, lordData.RunesState);
					btn.setX((BTN_W + DISTANCE_X) * MathEx.Floor(i / 2));
					btn.setY((BTN_H + DISTANCE_Y) * (i % 2));
					_btnArr.Add(btn);
				});
			}

			_pointPlusX = mc.x + MathEx.Floor(_width / 2f);
			_pointPlusY = mc.y + MathEx.Floor(_height / 2f);

			// For example, 7 lords give maxCol = ceil(3.5) = 4 and a width of 253 * 4 = 1012 >
			// 784. That sets _btnsW = 1012 - 784 - 27 + 2 = 203, so _target.x ranges from -203 to
			// 27. With 3 lords the width of 506 fits, so no swipe is needed.
			var maxCol = MathEx.Ceil((float)_btnArr.Length / 2);
			if ((DISTANCE_X + BTN_W) * maxCol > SHOW_AREA_W)
			{
				// (All width) - (Show area width) - (Scroll default) + (Small adj)
				_btnsW = (BTN_W + DISTANCE_X) * maxCol - SHOW_AREA_W - TARGET_X + DISTANCE_X;
				_isMustSwipe = true;
			}
			else
			{
				_isMustSwipe = false;
			}
			_scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE_X) * maxCol, TARGET_X, TARGET_X);

			_isLordSelect = isLordSelect;
			
			_setSwipe();
		}

		/// <summary>
		/// Marks only the touched tile as selected and dispatches the event for its name, and an
		/// unlisted name dispatches nothing. For lord_kyzer, the tutorial SelectLord event fires
		/// before the dispatch.
		/// </summary>
		private void _onPressBtn()
		{
			var lim = _btnArr.Length;
			for (var i = 0; i < lim; ++i)
			{
				var btn = _btnArr[i];
				btn.setIsSelect(false);
			}
			_nowBtn.setIsSelect(true);

			switch (_nowBtn.getName())
			{
				case "lord_fennel":
					DispatchE("ON_SELECT_LORD_FENNEL");
					break;
				case "lord_lemlus":
					DispatchE("ON_SELECT_LORD_LEMLUS");
					break;
				case "lord_fraga":
					DispatchE("ON_SELECT_LORD_FRAGA");
					break;
				case "lord_nelfy":
					DispatchE("ON_SELECT_LORD_NELFY");
					break;
				case "lord_luko":
					DispatchE("ON_SELECT_LORD_LUKO");
					break;
				case "lord_kyzer":
					TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.SelectLord);
					DispatchE("ON_SELECT_LORD_KYZER");
					break;
				case "lord_didi":
					DispatchE("ON_SELECT_LORD_DIDI");
					break;
				case "lord_davin":
					DispatchE("ON_SELECT_LORD_DAVIN");
					break;
				case "lord_alon":
					DispatchE("ON_SELECT_LORD_ALON");
					break;
				case "lord_ford":
					DispatchE("ON_SELECT_LORD_FORD");
					break;
				case "lord_ryzac":
					DispatchE("ON_SELECT_LORD_RYZAC");
					break;
				case "lord_ryuki":
					DispatchE("ON_SELECT_LORD_RYUKI");
					break;
				case "lord_merrill":
					DispatchE("ON_SELECT_LORD_MERRILL");
					break;
				case "lord_mighorn":
					DispatchE("ON_SELECT_LORD_MIGHORN");
					break;
				case "lord_tsubaki":
					DispatchE("ON_SELECT_LORD_TSUBAKI");
					break;
			}
		}

		private void _onPressInfo()
		{
			// While the tutorial is busy the press is dropped. Otherwise the tile's info highlight
			// is released before the event for its name is dispatched.
			if (TutorialEngine.Instance.IsBusy)
			{
				return;
			}

			_nowBtn.onReleaseInfo();

			switch (_nowBtn.getName())
			{
				case "lord_fennel":
					DispatchE("ON_PRESS_INFO_LORD_FENNEL");
					break;
				case "lord_lemlus":
					DispatchE("ON_PRESS_INFO_LORD_LEMLUS");
					break;
				case "lord_fraga":
					DispatchE("ON_PRESS_INFO_LORD_FRAGA");
					break;
				case "lord_nelfy":
					DispatchE("ON_PRESS_INFO_LORD_NELFY");
					break;
				case "lord_luko":
					DispatchE("ON_PRESS_INFO_LORD_LUKO");
					break;
				case "lord_kyzer":
					DispatchE("ON_PRESS_INFO_LORD_KYZER");
					break;
				case "lord_didi":
					DispatchE("ON_PRESS_INFO_LORD_DIDI");
					break;
				case "lord_davin":
					DispatchE("ON_PRESS_INFO_LORD_DAVIN");
					break;
				case "lord_alon":
					DispatchE("ON_PRESS_INFO_LORD_ALON");
					break;
				case "lord_ford":
					DispatchE("ON_PRESS_INFO_LORD_FORD");
					break;
				case "lord_ryzac":
					DispatchE("ON_PRESS_INFO_LORD_RYZAC");
					break;
				case "lord_ryuki":
					DispatchE("ON_PRESS_INFO_LORD_RYUKI");
					break;
				case "lord_merrill":
					DispatchE("ON_PRESS_INFO_LORD_MERRILL");
					break;
				case "lord_mighorn":
					DispatchE("ON_PRESS_INFO_LORD_MIGHORN");
					break;
				case "lord_tsubaki":
					DispatchE("ON_PRESS_INFO_LORD_TSUBAKI");
					break;
			}
		}

		/// <summary>
		/// Hides tiles lying wholly outside the window. For example, with _target.x = 27 the tile
		/// at x = 1265 has its left edge at 1292 &gt; 809 and is hidden, while the tile at x = 0
		/// spans 27 to 278 and stays visible.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			var lim = _btnArr.Length;
			for (var i = 0; i < lim; ++i)
			{
				var btn = _btnArr[i];
				if (btn == null)
				{
					continue;
				}
				var left = btn.getX() + _target.x;
				var right = btn.getX() + BTN_W + _target.x;
				if (left > VISIBLE_MIN || right < VISIBLE_MAX)
				{
					btn.setVisible(false);
				}
				else
				{
					btn.setVisible(true);
				}
			}
		}
		
		/// <summary>
		/// Returns the view to idle by clearing the press flags and every touch and frame handler.
		/// It then waits for PRESS, or, when the flag is set, starts a gesture at once, which
		/// _endSwipe uses for a press that interrupts inertia.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			var self = this;

			// Reset
			_anyPressed = false;
			_isPressBtn = false;
			_isPressInfo = false;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			if (shouldStartSwipeImmeidately)
			{
				self._startSwipe();
				return;
			}

			// Start Swipe
			_btnBase.AddEH(LwfButtonEvent.PRESS, () => {
				self._startSwipe();
			});
		}

		/// <summary>
		/// Records the touch start and resets both sample points to it, then swaps PRESS for
		/// RELEASE and ROLL_OUT, both of which end the gesture.
		/// </summary>
		private void _startSwipe()
		{
			initTouchScale();
			
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			
			_nowBtn = null;
			_firstX = touchX;
			_firstY = touchY;

			// Tap safeguard set
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;

			_beforeX = _firstX;
			_beforeTargetX = _target.x;
			
			var self = this;
			
			// End Swipe
			_btnBase.AddEH(LwfButtonEvent.RELEASE, () => {
				self._endSwipe();
			});
			// End Swipe called Release
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => {
				self._endSwipe();
			});

			// Check Swipe
			if (_isMustSwipe)
			{
				// While _t0 is set, every frame goes to _checkSwipe. After that, a new sample is
				// taken only when the point has moved or 0.3 s have passed. Without this handler,
				// a tap is judged only in _endSwipe.
				mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					var x = touchX;
					var y = touchY;

					var t1 = Time.time;
					if (_t0 != 0f)
					{
						self._checkSwipe();
					}
					else if (_pX1 != x || _pY1 != y || (t1 - _t1) > 0.3f)
					{
						_t1 = t1;
						_pX0 = _pX1;
						_pX1 = x;
						_pY0 = _pY1;
						_pY1 = y;
						self._checkSwipe();
					}
				});
			}
			
		}

		/// <summary>
		/// Hit-tests the press point against each tile and stops at the first hit. For a known
		/// tile, the first test uses the info box in lord-select or item-list mode and the whole
		/// tile box otherwise, and a hit there is an info press. The second test covers unselected,
		/// enabled tiles: a hit is a select press in lord-select mode, an info press in plain mode,
		/// and only a recorded hit in item-list mode.
		/// </summary>
		private void _checkBtnPush()
		{
			var lim = _btnArr.Length;

			for (var i = 0; i < lim; ++i)
			{
				var btn = _btnArr[i];

				if (btn.getIsUnknown() == false)
				{
					var sizeBtn =
						_isLordSelect || _isFromItemList
						? btn.getSizeBtnInfo()
						: btn.getSizeBtn();
					
					// Tile bounds are shifted by the strip position and by _pointPlusX /
					// _pointPlusY so they compare with raw touch coordinates.
					var btnMinX = sizeBtn.getMinX() + _target.x + _pointPlusX;
					var btnMaxX = sizeBtn.getMaxX() + _target.x + _pointPlusX;
					var btnMinY = sizeBtn.getMinY() + _target.y + _pointPlusY;
					var btnMaxY = sizeBtn.getMaxY() + _target.y + _pointPlusY;
					
					if (_firstX >= btnMinX && _firstX <= btnMaxX &&
						_firstY >= btnMinY && _firstY <= btnMaxY)
					{
						_nowBtn = btn;
						_isPressInfo = true;
						_nowBtn.onPressInfo();
						_anyPressed = true;
						OnTap();
						break;
					}
				}

				if (btn.getIsSelect() == false && btn.getIsDisable() == false)
				{
					var sizeBtn = btn.getSizeBtn();

					var btnMinX = sizeBtn.getMinX() + _target.x + _pointPlusX;
					var btnMaxX = sizeBtn.getMaxX() + _target.x + _pointPlusX;
					var btnMinY = sizeBtn.getMinY() + _target.y + _pointPlusY;
					var btnMaxY = sizeBtn.getMaxY() + _target.y + _pointPlusY;
					
					if (_firstX >= btnMinX && _firstX <= btnMaxX &&
						_firstY >= btnMinY && _firstY <= btnMaxY)
					{
						_nowBtn = btn;
						if (_isLordSelect)
						{
							_isPressBtn = true;
						}
						else
						{
							if (_isFromItemList == false)
							{
								_isPressInfo = true;
								_nowBtn.onPressInfo();
							}
						}
						_anyPressed = true;
						OnTap();
						break;
					}
				}
			}
		}
		
		private void _checkSwipe()
		{
			// Default move check
			if (_btnsW <= 0f)
			{
				return;
			}
			
			var x = touchX;
			var y = touchY;
			
			// While the gesture is undecided, a finger held within DragStartThreshold for more
			// than 0.3 s becomes a press and is hit-tested, and within 0.3 s nothing moves. Moving
			// past the threshold makes the gesture a drag with no tile hit.
			if (_t0 != 0f)
			{
				var diff = new Vector2(x - _firstX, y - _firstY);
				var mag = diff.magnitude;

				if (mag < ScreenParameters.DragStartThreshold)
				{
					if (Time.time - _t0 > 0.3f)
					{
						_t0 = 0f;
						_checkBtnPush();
					}
					else
					{
						return;
					}
				}
				else
				{
					_t0 = 0f;
				}
			}

			// After a tile hit the X delta is forced to zero, so the strip stays put while the
			// press is tracked.
			if (_anyPressed)
			{
				x = _beforeX;
			}

			// The strip follows the finger: a 30 px move left lowers _target.x by 30 before it is
			// clamped to the range from -_btnsW to TARGET_X.
			_target.x -= _isMustSwipe ? _beforeX - x : 0f;

			if (_target.x < -_btnsW)
			{
				_target.x = -_btnsW;
			}
			else if (_target.x > TARGET_X)
			{
				_target.x = TARGET_X;
			}
			
			// Calc for PaperEdge
			var diffTarget = _target.x - _beforeTargetX;
			
			_paperEdge.setMove(diffTarget);
			
			// After calc *for ScrollBar
			_scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE_X) * MathEx.Ceil((float)_btnArr.Length / 2), TARGET_X, _target.x);

			// After all calcs
			_beforeX = x;
			_beforeTargetX = _target.x;
			
			_checkShowcaseVisible();
			_checkBtnPushing();
		}
		
		/// <summary>
		/// Cancels a pending press once the latest sampled point leaves the pressed tile's box,
		/// using the info box for an info press and the tile box for a select press.
		/// </summary>
		private void _checkBtnPushing()
		{
			// Press condition is needed
			if (_nowBtn == null || (_isPressInfo == false && _isPressBtn == false))
			{
				return;
			}
			
			if (_isPressInfo)
			{
				var sizeBtn = _nowBtn.getSizeBtnInfo();
				
				var btnMinX = sizeBtn.getMinX() + _target.x + _pointPlusX;
				var btnMaxX = sizeBtn.getMaxX() + _target.x + _pointPlusX;
				var btnMinY = sizeBtn.getMinY() + _target.y + _pointPlusY;
				var btnMaxY = sizeBtn.getMaxY() + _target.y + _pointPlusY;
				
				if (_pX1 < btnMinX || _pX1 > btnMaxX ||
				    _pY1 < btnMinY || _pY1 > btnMaxY)
				{
					_isPressInfo = false;
					_nowBtn.onReleaseInfo();
				}
			}
			
			if (_isPressBtn)
			{
				var sizeBtn = _nowBtn.getSizeBtn();
				
				var btnMinX = sizeBtn.getMinX() + _target.x + _pointPlusX;
				var btnMaxX = sizeBtn.getMaxX() + _target.x + _pointPlusX;
				var btnMinY = sizeBtn.getMinY() + _target.y + _pointPlusY;
				var btnMaxY = sizeBtn.getMaxY() + _target.y + _pointPlusY;
				
				if (_pX1 < btnMinX || _pX1 > btnMaxX ||
				    _pY1 < btnMinY || _pY1 > btnMaxY)
				{
					_isPressBtn = false;
				}
			}
		}
		
		/// <summary>
		/// A release that is still undecided and inside the drag threshold is hit-tested as a quick
		/// tap. A pending press is confirmed only when the release X is within 1 px of the press X;
		/// otherwise an info highlight is released.
		/// </summary>
		private void _endSwipe()
		{
			var self = this;

			_checkShowcaseVisible();

			var x = touchX;
			var y = touchY;

			if (_t0 != 0)
			{
				var diff = new Vector2(x - _firstX, y - _firstY);
				var mag = diff.magnitude;

				if (mag < ScreenParameters.DragStartThreshold)
				{
					_checkBtnPush();
					_checkBtnPushing();
				}

				_t0 = 0f;
			}

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			var diffX = _firstX - x;
			var isConfirming = false;

			if (_isPressInfo)
			{
				if (diffX < 1 && diffX > -1)
				{
					isConfirming = true;
					_onPressInfo();
					_setSwipe();
				}
				else
				{
					_nowBtn.onReleaseInfo();
				}
			}
			else if (_isPressBtn)
			{
				if (diffX < 1 && diffX > -1)
				{
					isConfirming = true;
					_onPressBtn();
					_setSwipe();
				}
			}

			// Without a confirmed tap, the last sampled X step becomes the fling speed; for
			// example, samples at 300 then 320 give 20. Below 1 px, or with no scrolling, the view
			// just re-arms. Otherwise inertia runs each frame, and a new press restarts a drag at
			// once.
			if (!isConfirming)
			{
				// _lastMoveSwipe
				_movePower = _isMustSwipe ? _pX1 - _pX0 : 0f;

				if (_movePower < 1 && _movePower > -1 || (_btnsW <= 0f || _isMustSwipe == false))
				{
					_setSwipe();
					return;
				}
				else
				{
					_btnBase.AddEH(LwfButtonEvent.PRESS, () => {
						self._setSwipe(true);
					});
					mc.AddEH(LwfEvent.ENTER_FRAME, () => {
						self._lastMoveSwipe();
					});
				}
			}
		}
		
		private void _lastMoveSwipe()
		{
			// The speed decays by 0.8 each frame, so 20 drops below 1 after 14 frames (20 * 0.8^14
			// ≈ 0.88).
			_movePower *= 0.8f;

			var before = _target.x;
			var beforeDiff = _target.x;

			_target.x += _movePower;

			// On overshoot, the strip is clamped and _movePower becomes the distance actually
			// travelled, so the paper edge gets a consistent step. The bound checks below then
			// stop the inertia.
			if (Mathf.Abs(_target.x) > _btnsW)
			{
				// Temp parts for _paperEdge's diff set 
				_movePower = _btnsW - Mathf.Abs(before);
				_target.x = -_btnsW;
			}
			else if (_target.x > TARGET_X)
			{
				// Temp parts for _paperEdge's diff set 
				_movePower = TARGET_X - before;
				_target.x = TARGET_X;
			}

			if (_movePower < 1 && _movePower > -1)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}

			if (_target.x <= -_btnsW)
			{
				_target.x = -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if (_target.x >= TARGET_X)
			{
				_target.x = TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			_beforeTargetX = _target.x;
			
			if (_target.x < -_btnsW)
			{
				_target.x = -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if (_target.x > TARGET_X)
			{
				_target.x = TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			_scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE_X) * MathEx.Ceil((float)_btnArr.Length / 2), TARGET_X, _target.x);
			// The paper edge receives this frame's real movement after clamping.
			_paperEdge.setMove(_target.x - beforeDiff);

			_checkShowcaseVisible();
		}
	}
	
	/// <summary>
	/// Names of the events LordSelectScroll dispatches. The dispatch calls use equal string
	/// literals rather than these constants, so any change here must be matched in _onPressBtn and
	/// _onPressInfo.
	/// </summary>
	internal class LordSelectScrollEvent
	{
		public const string ON_SELECT_LORD_FENNEL = "ON_SELECT_LORD_FENNEL";
		public const string ON_SELECT_LORD_LEMLUS = "ON_SELECT_LORD_LEMLUS";
		public const string ON_SELECT_LORD_FRAGA = "ON_SELECT_LORD_FRAGA";
		public const string ON_SELECT_LORD_NELFY = "ON_SELECT_LORD_NELFY";
		public const string ON_SELECT_LORD_LUKO = "ON_SELECT_LORD_LUKO";
		public const string ON_SELECT_LORD_KYZER = "ON_SELECT_LORD_KYZER";
		public const string ON_SELECT_LORD_DIDI = "ON_SELECT_LORD_DIDI";
		public const string ON_SELECT_LORD_DAVIN = "ON_SELECT_LORD_DAVIN";
		public const string ON_SELECT_LORD_ALON = "ON_SELECT_LORD_ALON";
		public const string ON_SELECT_LORD_FORD = "ON_SELECT_LORD_FORD";
		public const string ON_SELECT_LORD_RYZAC = "ON_SELECT_LORD_RYZAC";
		public const string ON_SELECT_LORD_RYUKI = "ON_SELECT_LORD_RYUKI";
		public const string ON_SELECT_LORD_MERRILL = "ON_SELECT_LORD_MERRILL";
		public const string ON_SELECT_LORD_MIGHORN = "ON_SELECT_LORD_MIGHORN";
		public const string ON_SELECT_LORD_TSUBAKI = "ON_SELECT_LORD_TSUBAKI";
		public const string ON_PRESS_INFO_LORD_FENNEL = "ON_PRESS_INFO_LORD_FENNEL";
		public const string ON_PRESS_INFO_LORD_LEMLUS = "ON_PRESS_INFO_LORD_LEMLUS";
		public const string ON_PRESS_INFO_LORD_FRAGA = "ON_PRESS_INFO_LORD_FRAGA";
		public const string ON_PRESS_INFO_LORD_NELFY = "ON_PRESS_INFO_LORD_NELFY";
		public const string ON_PRESS_INFO_LORD_LUKO = "ON_PRESS_INFO_LORD_LUKO";
		public const string ON_PRESS_INFO_LORD_KYZER = "ON_PRESS_INFO_LORD_KYZER";
		public const string ON_PRESS_INFO_LORD_DIDI = "ON_PRESS_INFO_LORD_DIDI";
		public const string ON_PRESS_INFO_LORD_DAVIN = "ON_PRESS_INFO_LORD_DAVIN";
		public const string ON_PRESS_INFO_LORD_ALON = "ON_PRESS_INFO_LORD_ALON";
		public const string ON_PRESS_INFO_LORD_FORD = "ON_PRESS_INFO_LORD_FORD";
		public const string ON_PRESS_INFO_LORD_RYZAC = "ON_PRESS_INFO_LORD_RYZAC";
		public const string ON_PRESS_INFO_LORD_RYUKI = "ON_PRESS_INFO_LORD_RYUKI";
		public const string ON_PRESS_INFO_LORD_MERRILL = "ON_PRESS_INFO_LORD_MERRILL";
		public const string ON_PRESS_INFO_LORD_MIGHORN = "ON_PRESS_INFO_LORD_MIGHORN";
		public const string ON_PRESS_INFO_LORD_TSUBAKI = "ON_PRESS_INFO_LORD_TSUBAKI";
	}
}
