/*
 * Shows a popup where the player picks soldiers to send, laid out in a two-row grid that scrolls
 * sideways when it is wider than the show area. initialize builds the cells and buttons and tweens
 * the popup in, and showResult later replaces the grid with a message. Touch runs through one
 * swipe button: PRESS calls _startSwipe, ENTER_FRAME calls _checkSwipe while scrolling is
 * possible, and RELEASE or ROLL_OUT calls _endSwipe. _endSwipe may count a tap through _onPush and
 * may start the inertia loop _lastMoveSwipe. These paths return to _setSwipe, which clears the
 * handlers before rearming PRESS.
 */
using Jalsato;
using TweenLWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnionChatDialog : ViewBase
	{
		// atr
		//
		private LWF.Button _btnSwipe;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _targetUnit;
		private ListEx<UnionChatDialogUnit> _unitArr;
		private PaperEdgeCol _paperEdge;
		private SubButton _btnSubmit;
		private NumDigit2 _numSupport;
		private NumDigit2 _numMaxSupport;
		private SubButton _btnOk;
		private ListEx<SoldierData> _dataArr;
		private string LINKAGE_UNIT = "_unionChatDialog_unit2";
		/// <summary>
		/// Column step is UNIT_W + DISTANCE_W = 97 and row step is UNIT_H + DISTANCE_H = 108.
		/// </summary>
		private float UNIT_W = 77;
		private float DISTANCE_W = 20;
		private float DISTANCE_H = 15;
		private float UNIT_H = 93;
		/// <summary>
		/// Largest and starting x of the grid.
		/// </summary>
		private float TARGET_X = 35f;
		private float SHOW_AREA_W = 235f;
		private float VISIBLE_MAX = 21f;
		private float VISIBLE_MIN = 500f;
		/// <summary>
		/// _targetUnit.x is clamped between -_btnsW and TARGET_X.
		/// </summary>
		private float _btnsW;
		private float _firstX;
		private float _firstY;
		private float _beforeX;
		private float _beforeTargetX;
		private float _movePower;
		private UnionChatDialogUnit _nowUnit;
		private bool _isPressUnit;
		private bool _isPressStar;
		/// <summary>
		/// When false, drags do not move the grid and releases start no inertia.
		/// </summary>
		private bool _isMustSwipe;
		private bool _anyPressed;
		private LWF.Point _offset;
		private float _mcScale = 1f;
		private SubButton _btnClose;
		private bool _isTablet;
		private float _width;
		private float _height;
		private int _giveNum;
		private int _giveMaxNum;
		private int _capacity;
		private int _giveCost;
		/// <summary>
		/// _t0 holds the press time until the press resolves as a drag, a long press or a release,
		/// and is then 0. _pX0/_pX1 are the two latest touch samples, used for fling speed.
		/// </summary>
		private float _t0;
		private float _t1;
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;

		//--------------------------------------------------
		// ctr/dtr
		//--------------------------------------------------
		public UnionChatDialog(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			// tablet
			_isTablet = isTablet;
			// Tablets draw at double scale, while _width and _height stay in unscaled units.
			if (isTablet) {
				_mcScale = 2f;
			}
			setX (width / 2);
			setY (height/ 2);
			_width = width / _mcScale;
			_height = height / _mcScale;
			this.mc.alpha = 0;
			this.mc.scaleX = this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;
			this.mc.Visible = false;

			_scrollMaskSet = this.mc.SearchMovieInstance ("scrollMaskSet");
			_targetUnit = _scrollMaskSet.SearchMovieInstance ("target");
			_paperEdge = new PaperEdgeCol (_scrollMaskSet.SearchMovieInstance ("paperEdge"),
				new ListEx<float>() {265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f}, 
				new ListEx<float>() {265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f},
				1592.1f);

			_btnSwipe = ButtonSearcher.search (this.mc, "btnSwipe");
			_btnClose = new SubButton (this.mc.SearchMovieInstance ("btnCloseUnionChatDialog"));
			_btnSubmit = new SubButton (this.mc.SearchMovieInstance ("btnSubmit"));
			_numSupport = new NumDigit2 (this.mc.SearchMovieInstance ("num"));
			_numMaxSupport = new NumDigit2 (this.mc.SearchMovieInstance ("num_slash"));
			_btnOk = new SubButton (this.mc.SearchMovieInstance ("btnOk"));
		}



		/// <summary>
		/// Must run before any touch handling, since it creates _unitArr and the scroll range. The
		/// cost used restarts at zero.
		/// </summary>
		public void initialize (int giveNum, int giveMaxNum, int capacity, ListEx<SoldierData> soldierDataList)
		{
			this._giveNum = giveNum;
			this._giveMaxNum = giveMaxNum;
			this._capacity = capacity;
			this._giveCost = 0;

			UnionChatDialog self = this;
			_btnClose.init ();
			_btnClose.AddEH (SubButton.PRESS, () => { self._close(); });
			_btnSubmit.init ();
			// One Param per cell, in creation order.
			_btnSubmit.AddEH (SubButton.PRESS, () => {
				ListEx<UnionChatDialog.Param> idArr = new ListEx<UnionChatDialog.Param>();
				for (int i = 0; i < self._unitArr.Length; i ++) {
					idArr.Add (new UnionChatDialog.Param(self._unitArr[i].getId(), self._unitArr[i].getGiveNum()));
				}
				self.DispatchEventE (UnionChatDialogEvent.SUBMIT, idArr);
			});
			_btnSubmit.disable ();
			_btnOk.init ();
			_btnOk.AddEH (SubButton.PRESS, () => { self._close(); });
			_btnOk.setVisible (false);

			// def
			setTxt ("txtNormal", string.Empty);
			setTxt ("txtRed", string.Empty);

			// view
			setNumSupport (giveNum);
			_numMaxSupport.setNum (giveMaxNum);

			// create
			ListEx<SoldierData> sArr = soldierDataList;
			_dataArr = sArr;
			_unitArr = new ListEx<UnionChatDialogUnit>();
			int boardNum = sArr.Length;
			for (int i = 0; i < sArr.Length; i ++) {
				SoldierData data = sArr[i];
				// movieAttach
				this._targetUnit.AttachMovie (LINKAGE_UNIT, "soldier_unit" + i, -1, false, null,
					(LWF.Movie mc) => {
						UnionChatDialogUnit unit = new UnionChatDialogUnit(mc);
						unit.initialize(data);
						// Cell i goes to column i/2 and row i%2, so cell 5 sits at x = 97 * 2 =
						// 194, y = 108.
						unit.setX ((UNIT_W + DISTANCE_W) * MathEx.Floor (i / 2));
						unit.setY ((UNIT_H + DISTANCE_H) * MathEx.Floor (i % 2));
						self._unitArr.Add (unit);
					}
				);				
			}

			_targetUnit.x = TARGET_X;

			// 10 soldiers make 5 columns: 485 + 35 > 235, so _btnsW = 485 - 20 - 235 - 35 = 195. 4
			// soldiers give 194 + 35 = 229, which fits.
			if ((DISTANCE_W + UNIT_W) * MathEx.Ceil (boardNum / 2f) + TARGET_X > SHOW_AREA_W) {
				_btnsW = (UNIT_W + DISTANCE_W) * MathEx.Ceil (boardNum / 2f) - DISTANCE_W - SHOW_AREA_W - TARGET_X;
				// swipe
				_isMustSwipe = true;
			} else {
				_isMustSwipe = false;
			}
			_setSwipe ();

			// anim
			mc.Visible = true;
			LWFTween.AddTween (mc).Alpha (1f)
				.ScaleX (_mcScale).ScaleY(_mcScale).Duration (6).Delay (1).SetEasing (Tween.Easing.Back.Out).Start ();
		}

		/// <summary>
		/// Moves the max display 18 to the right per extra digit, so 12 puts it at -31.8 + 18 =
		/// -13.8.
		/// </summary>
		public void setNumSupport (int value)
		{
			_giveNum = value;
			_numSupport.setNum (value);
			int len = (value + string.Empty).Length;
			_numMaxSupport.setX (-31.8f + (18 * (len - 1)));
		}

		/// <summary>
		/// Removing PRESS stops new swipes and taps. The grid and counters hide, and OK appears,
		/// which dispatches CLOSE.
		/// </summary>
		public void showResult (string message, bool isSuccess)
		{
			_btnSwipe.ClearEH (LwfButtonEvent.PRESS);
			_numMaxSupport.setVisible (false);
			_numSupport.setVisible (false);
			_btnSubmit.setVisible (false);
			_targetUnit.Visible = false;
			this.mc.SetText ("txtSupportSum", string.Empty);
			_btnOk.setVisible (true);
			if (isSuccess) {
				this.mc.SetText ("txtNormal", message);
				this.mc.SetText ("txtRed", string.Empty);
			} else {
				this.mc.SetText ("txtNormal", string.Empty);
				this.mc.SetText ("txtRed", message);
			}
		}



		//
		// METHOD
		//--------------------------------------------------

		//
		// TOUCH
		//-------------------------------------
		private void _onPush ()
		{
			// Adds a unit only below the count limit and within capacity, and addUnit may still
			// refuse it. Going over capacity (used 8, cost 3, capacity 10) shows a red toast,
			// while hitting the count limit alone does nothing.
			if (_giveNum < _giveMaxNum && _giveCost + _nowUnit.getCost () <= _capacity) {
				if (_nowUnit.addUnit ()) {
					_giveCost += _nowUnit.getCost ();
					setNumSupport (_giveNum + 1);
					_btnSubmit.enable ();	
				}
			} else if (_giveCost + _nowUnit.getCost () > _capacity) {
				Toast.SharedInstance ().PopupMessage (MasterText.GetText (18703005u), Color.red);
			}
		}



		private void _checkShowcaseVisible ()
		{
			// A cell is hidden when, after adding the grid offset, it lies wholly left of
			// VISIBLE_MAX or wholly right of VISIBLE_MIN.
			for (int i = 0, max = _unitArr.Length; i < max; i ++) {
				UnionChatDialogUnit unit = _unitArr [i];
				if (unit != null) {
					float minX = unit.getX () + _targetUnit.x;
					float maxX = unit.getX () + UNIT_W + _targetUnit.x;
					if (minX > VISIBLE_MIN || maxX < VISIBLE_MAX) {
						unit.setVisible (false);
					} else {
						unit.setVisible (true);
					}
				}
			}
		}

		private void _setSwipe (bool shouldStartSwipeImmeidately = false)
		{
			UnionChatDialog self = this;
			// Clearing ENTER_FRAME here also stops a running inertia loop.
			_anyPressed = false;
			_isPressUnit = false;
			mc.ClearEH (LwfEvent.ENTER_FRAME);
			_btnSwipe.ClearEH (LwfButtonEvent.PRESS);
			_btnSwipe.ClearEH (LwfButtonEvent.RELEASE);
			_btnSwipe.ClearEH (LwfButtonEvent.ROLL_OUT);
			if (shouldStartSwipeImmeidately) {
				// 即スワイプ開始.
				self._startSwipe ();
			} else {
				_btnSwipe.AddEH (LwfButtonEvent.PRESS, () => {
					self._startSwipe ();
				});
			}
		}

		private void _startSwipe ()
		{
			initTouchScale ();
			// Gives the mask set's global origin in touch units. Hit tests subtract it from touch
			// points to reach grid space.
			_offset = _scrollMaskSet.LocalToGlobal (new LWF.Point (0, 0));
			_offset.x /= scaleToPointX;
			_offset.y /= scaleToPointY;
			_btnSwipe.ClearEH (LwfButtonEvent.PRESS);
			_nowUnit = null;
			_firstX = touchX;
			_firstY = touchY;
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeX = _firstX;
			_beforeTargetX = _targetUnit.x;
			UnionChatDialog self = this;
			_btnSwipe.AddEH (LwfButtonEvent.RELEASE, () => {
				self._endSwipe ();
			});
			_btnSwipe.AddEH (LwfButtonEvent.ROLL_OUT, () => {
				self._endSwipe ();
			});

			// 要スワイプ	
			if (_isMustSwipe) {

				// While the press is unresolved, each frame runs _checkSwipe. After that, a sample
				// is taken only when the touch has moved or more than 0.3 s have passed.
				mc.AddEH (LwfEvent.ENTER_FRAME, () => {
					// マウスをチェック.
					float mX = touchX;
					float mY = touchY;
					float t = Time.time;
					if (_t0 != 0) {
						self._checkSwipe ();
					} else if (!(_pX1 == mX && _pY1 == mY && t - _t1 <= 0.3f)) {
						_t1 = t;
						_pX0 = _pX1;
						_pX1 = mX;
						_pY0 = _pY1;
						_pY1 = mY;
						self._checkSwipe ();
					}
				});
			}
		}

		private void _checkBtnPush ()
		{
			int numBtns = _unitArr.Length;
			// Tests where the touch began, not where it is now. The first cell whose button
			// contains that point is pressed.
			LWF.Point p = new LWF.Point (_firstX - _offset.x, _firstY - _offset.y);
			// btns.
			for (int i = 0; i < numBtns; i ++) {
				UnionChatDialogUnit unit = _unitArr [i];
				SizeData data = unit.getBtnSize ();
				float minX = data.getMinX () + _targetUnit.x;
				float maxX = data.getMaxX () + _targetUnit.x;
				float minY = data.getMinY () + _targetUnit.y;
				float maxY = data.getMaxY () + _targetUnit.y;
				if (p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY) {
					// ボタン押下(Press button).
					_nowUnit = unit;
					_isPressUnit = true;
					_nowUnit.press ();
					_anyPressed = true;
					OnTap ();
					break;
				}
			}
		}

		private void _checkSwipe ()
		{
			// マウスをチェック.
			float mX = touchX;
			float mY = touchY;
			if (_t0 != 0) {
				// 押下直後状態.
				Vector2 v = new Vector2 (mX - _firstX, mY - _firstY);
				// Within DragStartThreshold nothing scrolls until 0.3 s pass, and then the touch
				// is a long press tested on the buttons. Moving farther makes it a drag.
				float m = v.magnitude;
				if (m < ScreenParameters.DragStartThreshold) {
					// 指が動かないままの場合.
					if (Time.time - _t0 > 0.3f) {
						_t0 = 0f;
						this._checkBtnPush ();
					} else {
						return;
					}
				} else {
					// スワイプ開始.
					_t0 = 0f;
				}
			}
			// Once a cell is pressed, scrolling freezes because the finger delta is zeroed.
			if (_anyPressed) {
				mX = _beforeX;
			}
			_targetUnit.x -= (_isMustSwipe ? (_beforeX - mX) : 0);
			if (_targetUnit.x < -_btnsW) {
				_targetUnit.x = -_btnsW;
			} else if (_targetUnit.x > TARGET_X) {
				_targetUnit.x = TARGET_X;
			}
			// The paper edge follows the clamped change, so it also stops at the ends.
			float dX = _targetUnit.x - _beforeTargetX;
			_paperEdge.setMove (dX);
			_beforeX = mX;
			_beforeTargetX = _targetUnit.x;
			this._checkShowcaseVisible ();
			this._checkBtnPushing ();
		}

		private void _checkBtnPushing ()
		{
			if (_nowUnit == null) {
				return;
			}
			if (!_isPressUnit && !_isPressStar) {
				return;
			}
			// Leaving the button releases it and clears _isPressUnit, so _endSwipe will not count
			// it.
			LWF.Point p = new LWF.Point (_pX1 - _offset.x, _pY1 - _offset.y);
			SizeData data = _nowUnit.getBtnSize ();
			float minX = data.getMinX () + _targetUnit.x;
			float maxX = data.getMaxX () + _targetUnit.x;
			float minY = data.getMinY () + _targetUnit.y;
			float maxY = data.getMaxY () + _targetUnit.y;
			if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY) {
				// ボタン
				_nowUnit.release ();
				_isPressUnit = false;
			}
		}

		private void _endSwipe ()
		{
			UnionChatDialog self = this;
			_checkShowcaseVisible ();
			float mX = touchX;
			float mY = touchY;
			// A press still unresolved at release is a quick tap, and it is hit-tested here if it
			// stayed within the threshold.
			if (_t0 != 0) {
				Vector2 v = new Vector2 (mX - _firstX, mY - _firstY);
				float m = v.magnitude;
				if (m < ScreenParameters.DragStartThreshold) {
					this._checkBtnPush ();
					this._checkBtnPushing ();
				}
				_t0 = 0f;
			}
			mc.ClearEH (LwfEvent.ENTER_FRAME);
			_btnSwipe.ClearEH (LwfButtonEvent.RELEASE);
			_btnSwipe.ClearEH (LwfButtonEvent.ROLL_OUT);
			// A push counts only if the finger ends less than 1 from its start in x.
			float dX = _firstX - mX;
			bool shouldReturn = false;
			// 押下.
			if (_isPressUnit) {
				if (dX < 1f && dX > -1f) {
					_onPush ();
				}
				_nowUnit.release ();
			}
			if (!shouldReturn) {
				// Fling speed is the last sample step, so 100 then 112 gives 12. If it is under 1
				// in size or there is no scroll range, the swipe just rearms. Otherwise inertia
				// runs, and a new press stops it and starts a swipe.
				_movePower = (_isMustSwipe ? (_pX1 - _pX0) : 0);
				if ((_movePower < 1f && _movePower > -1f) || _btnsW <= 0f || !_isMustSwipe) {
					_setSwipe ();
				} else {
					_btnSwipe.AddEH (LwfButtonEvent.PRESS, () => {
						_setSwipe (true);
					});
					mc.AddEH (LwfEvent.ENTER_FRAME, () => {
						self._lastMoveSwipe ();
					});
				}
			}
		}

		private void _lastMoveSwipe ()
		{
			// Decays by 0.8 per frame, so 10 moves 8, 6.4 and so on, and stops on the 11th frame.
			// Reaching either end of the range stops it at once.
			_movePower *= 0.8f;
			float before = _targetUnit.x;
			_targetUnit.x += _movePower;
			if (_movePower < 1f && _movePower > -1f) {
				mc.ClearEH (LwfEvent.ENTER_FRAME);
				_setSwipe ();
			}
			if (_targetUnit.x < -_btnsW) {
				_targetUnit.x = -_btnsW;
				mc.ClearEH (LwfEvent.ENTER_FRAME);
				_setSwipe ();
			} else if (_targetUnit.x > TARGET_X) {
				_targetUnit.x = TARGET_X;
				mc.ClearEH (LwfEvent.ENTER_FRAME);
				_setSwipe ();
			}
			_paperEdge.setMove (_targetUnit.x - before);
			_checkShowcaseVisible ();
		}

		private void _close ()
		{
			this.DispatchE (UnionChatDialogEvent.CLOSE);
		}

		public override void finalize ()
		{
			// Handlers and tweens stop before the child views are finalized.
			mc.ClearEH (LwfEvent.ENTER_FRAME);
			_btnSwipe.ClearEH (LwfButtonEvent.PRESS);
			_btnSwipe.ClearEH (LwfButtonEvent.RELEASE);
			_btnSwipe.ClearEH (LwfButtonEvent.ROLL_OUT);
			TweenLWF.LWFTween.StopTweens (mc.lwf);
			_scrollMaskSet = null;
			_targetUnit = null;
			_paperEdge.finalize ();
			_paperEdge = null;
			_btnSwipe = null;
			_btnClose.finalize ();
			_btnClose = null;
			_btnSubmit.finalize ();
			_btnSubmit = null;
			_numSupport.finalize ();
			_numSupport = null;
			_numMaxSupport.finalize ();
			_numMaxSupport = null;
			_btnOk.finalize ();
			_btnOk = null;
			base.finalize ();
		}



		//
		// CLASS
		//--------------------------------------------------
		public class SoldierData
		{
			/// <summary>
			/// Read-only input for one soldier cell.
			/// </summary>
			public SoldierData (int id, string name, int level, int cost, int giveNum, int restNum)
			{
				this.id = id;
				this.name = name;
				this.level = level;
				this.cost = cost;
				this.giveNum = giveNum;
				this.restNum = restNum;
			}

			public int id { get; private set; }

			public string name { get; private set; }

			public int level { get; private set; }

			public int cost { get; private set; }

			public int giveNum { get; private set; }

			public int restNum { get; private set; }

		}

		/// <summary>
		/// Entry sent with SUBMIT: a cell id and its give count.
		/// </summary>
		public class Param
		{
			public Param (int id, int giveNum)
			{
				this.id = id;
				this.giveNum = giveNum;
			}

			public int id { get; private set; }

			public int giveNum { get; private set; }
		}



	}
}
