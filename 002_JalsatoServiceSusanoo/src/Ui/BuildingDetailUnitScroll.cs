/*
 * Runs a horizontally swipeable strip of unit buttons: init attaches one scroll unit per data
 * entry to the target movie and computes how far target may move. Touch handling cycles through
 * states kept in fields: _setSwipe waits for a press on btnBase, _startSwipe records the start
 * point and follows the finger each frame through _checkSwipe, and _endSwipe either re-arms or
 * starts a glide in _lastMoveSwipe that decays each frame. target.x stays between -_btnsW and
 * TARGET_X, and _checkShowcaseVisible hides units outside the visible span after each move.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class BuildingDetailUnitScroll : ViewBase
	{
		private LWF.Movie _title;
		private LWF.Button _btnBase;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		private ListEx<BuildingDetailScrollUnit> _unitArr;
		private LWF.Movie _paperEdge;

		string LINKAGE_UNIT = "_buildingDetailUnitScroll_scrollUnit";

		int BTN_W = 81;

		int DISTANCE;

		/// <summary>
		/// _targetの初期位置。
		/// ここが変わると、移動可能範囲が変わる。
		/// </summary>
		int TARGET_X = 36;

		/// <summary>
		/// 全部表示できる幅
		/// </summary>
		int SHOW_AREA_W = 745;

		/// <summary>
		/// ボタンの最大座標。
		/// scroll左より少しだけ左
		/// </summary>
		int VISIBLE_MAX = -49;

		/// <summary>
		/// 右側見切れ座標
		/// </summary>
		int VISIBLE_MIN = 776;

		/// <summary>
		/// ボタンが表示される横幅
		/// </summary>
		int _btnsW;

		float _firstX;
		float _firstY;
		float _beforeX;
		float _beforeTargetX;

		/// <summary>
		/// Glide speed in pixels per frame, taken from the last sampled finger step and multiplied
		/// by 0.8 each glide frame.
		/// </summary>
		float _movePower;

		bool _isTablet;

		float _width;
		float _height;

		bool _isMustSwipe;
		bool _anyPressed;

		//マウスのスピード計測用
		float _t0;
		/// <summary>
		/// _t0 is the press start time and becomes 0 once a drag has begun, which switches the
		/// frame handler to sampling; _t1, _pX0/_pX1 and _pY0/_pY1 hold the last sample time and
		/// the previous and latest sampled finger positions.
		/// </summary>
		float _t1;
		float _pX0;
		float _pY0;
		float _pX1;
		float _pY1;

		public BuildingDetailUnitScroll(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_title = this.mc.SearchMovieInstance("title", true);
			_btnBase = ButtonSearcher.search(this.mc, "btnBase");
			_scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			_target = _scrollMaskSet.SearchMovieInstance("target", true);
			_paperEdge = _scrollMaskSet.SearchMovieInstance("paperEdge", true);
			_target.x = TARGET_X;

			_isTablet = isTablet;
			_width = width;
			_height = height;
		}

		public void init(string buildingName, ListEx<BuildingDetailUnitData> unitDataArr)
		{
			_title.GotoAndStop(buildingName);

			BuildingDetailUnitScroll self = this;
			_unitArr = new ListEx<BuildingDetailScrollUnit>();
			int buildMax = unitDataArr.Length;
			for (int i = 0; i < buildMax; i++)
			{
				BuildingDetailUnitData unitData = unitDataArr[i];

				// Units sit BTN_W + DISTANCE apart inside target, named "unit" plus the index that
				// finalize detaches by.
				_target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, delegate(LWF.Movie mc)
				{
					BuildingDetailScrollUnit scrollUnit = new BuildingDetailScrollUnit(mc);
					scrollUnit.init(unitData.getName(), unitData.getNum(), unitData.isNew(), unitData.getLv());
					scrollUnit.setX((self.BTN_W + self.DISTANCE) * i);
					self._unitArr.Add(scrollUnit);
				});
			}

			// Scroll range is the strip width minus the visible width and start offset: 12 units
			// at spacing 81 give 972 - 745 - 36 = 191, so target may go from 36 down to -191; with
			// 9 units the result is negative and swiping is off.
			_btnsW = (BTN_W + DISTANCE) * buildMax - SHOW_AREA_W - TARGET_X;

			_isMustSwipe = _btnsW > 0;
			_setSwipe();
		}

		/// <summary>
		/// Hides a unit when its left edge in mask space is past 776 or its right edge is left of
		/// -49; with target.x at -150 the unit at 0 ends at -69 and is hidden.
		/// </summary>
		void _checkShowcaseVisible()
		{
			int maxNum = _unitArr.Length;

			for (int i = 0; i < maxNum; i++)
			{
				BuildingDetailScrollUnit showcase = _unitArr[i];
				if (showcase != null)
				{
					float x = showcase.getX() + this._target.x;
					float xr = showcase.getX() + this.BTN_W + this._target.x;

					if (x > this.VISIBLE_MIN || xr < this.VISIBLE_MAX)
					{
						showcase.setVisible(false);
					}
					else
					{
						showcase.setVisible(true);
					}
				}
			}
		}

		/// <summary>
		/// Returns to the idle state; all frame and button handlers are cleared first so no earlier
		/// drag or glide handler survives, and with the flag set a press that interrupts a glide
		/// starts a new drag at once.
		/// </summary>
		void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			BuildingDetailUnitScroll self = this;

			this._anyPressed = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			if (shouldStartSwipeImmeidately) {
				self._startSwipe();
			}
			else
			{
				this._btnBase.AddEH(LwfButtonEvent.PRESS, delegate() {
					self._startSwipe();
				});
			}
		}

		void _startSwipe()
		{
			this.initTouchScale();

			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._firstX = touchX;
			this._firstY = touchY;
			this._t0 = this._t1 = UnityEngine.Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;
			this._beforeX = this._firstX;
			this._beforeTargetX = this._target.x;

			BuildingDetailUnitScroll self = this;
			this._btnBase.AddEH(LwfButtonEvent.RELEASE, delegate() {
				self._endSwipe();
			});

			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, delegate() {
				self._endSwipe();
			});

			if (_isMustSwipe)
			{
				this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate() {
					float fingerX = touchX;
					float fingerY = touchY;
					float nowTime = UnityEngine.Time.time;

					// Until the drag threshold is passed, _checkSwipe alone decides when dragging
					// starts; afterwards the finger is resampled whenever it moves or 0.3 seconds
					// pass, keeping the previous sample for the release speed.
					if (self._t0 != 0)
					{
						self._checkSwipe();
					}
					//以降は、0.3秒経過したら改めて計測し直し
					else if (self._pX1 != fingerX || self._pY1 != fingerY || nowTime - self._t1 > 0.3f ) {// 前回の計測時刻から0.3秒以上経過したらやりなおす
						self._t1 = nowTime;
						self._pX0 = self._pX1;
						self._pX1 = fingerX;
						self._pY0 = self._pY1;
						self._pY1 = fingerY;

						self._checkSwipe();
					}
				});
			}
		}

		void _checkSwipe()
		{
			if (_btnsW <= 0)
			{
				return;
			}

			float x = touchX;
			float y = touchY;

			// A press must move past DragStartThreshold or be held longer than 0.3 seconds before
			// target moves; until then the method returns early.
			if (_t0 != 0)
			{
				var vec = new UnityEngine.Vector2(x - _firstX, y - _firstY);
				var dist = vec.magnitude;

				if (dist < ScreenParameters.DragStartThreshold)
				{
					if (UnityEngine.Time.time - _t0 > 0.3f)
					{
						_t0 = 0;
					}
					else
					{
						return;
					}
				}
				else
				{
					_t0 = 0;
				}
			}

			if (_anyPressed)
			{
				x = _beforeX;
			}

			// Target follows the finger delta: a finger moving from 300 to 280 moves target 20
			// left, then the clamp keeps it within -_btnsW to TARGET_X.
			_target.x -= _isMustSwipe ? _beforeX - x : 0;

			if (_target.x < -_btnsW)
			{
				_target.x = -_btnsW;
			}
			else if (_target.x > TARGET_X)
			{
				_target.x = TARGET_X;
			}

			_beforeX = x;
			_beforeTargetX = _target.x;
			_checkShowcaseVisible();
		}

		void _endSwipe()
		{
			BuildingDetailUnitScroll self = this;
			this._checkShowcaseVisible();
			float x = this.touchX;
			float y = this.touchY;

			if (this._t0 != 0)
			{
				var vec = new UnityEngine.Vector2(x - _firstX, y - _firstY);
				var dist = vec.magnitude;

				if (dist < ScreenParameters.DragStartThreshold)
				{
				}

				this._t0 = 0;
			}

			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			// Release speed is the last sampled finger step, e.g. samples 280 then 268 give -12.
			this._movePower = this._isMustSwipe ? this._pX1 - this._pX0 : 0;

			//慣性を止めるかどうか
			if ((this._movePower < 1 && this._movePower > -1) || this._btnsW <= 0) {
				this._setSwipe();
			}
			else {
				this._btnBase.AddEH(LwfButtonEvent.PRESS, delegate() {
					self._setSwipe(true);
				});

				this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate() {
					self._lastMoveSwipe();
				});
			}
		}

		void _lastMoveSwipe()
		{
			// A speed of 10 becomes 8, 6.4, 5.12 and so on, dropping under 1 after 11 frames and
			// covering about 37 pixels unless a range end stops it first.
			this._movePower *= 0.8f;
			this._target.x += this._movePower;
			if (this._movePower < 1 && this._movePower > -1) {
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}

			if (this._target.x < -this._btnsW) {
				this._target.x = -this._btnsW;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			else if (this._target.x > this.TARGET_X) {
				this._target.x = this.TARGET_X;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}

			this._checkShowcaseVisible();
		}

		public override void finalize()
		{
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// init must have run, since _unitArr is read here; each unit is finalized before its
			// child movie is detached by the name init gave it.
			int num = this._unitArr.Length;
			for (int i = 0; i < num; i++)
			{
				BuildingDetailScrollUnit unit = this._unitArr[i];
				unit.finalize();
				this._target.DetachMovie("unit" + i);
				unit = null;
			}
			this._unitArr = null;


			this._target = null;

			this._title.Stop();
			this._title = null;
			this._btnBase = null;
			this._paperEdge = null;
			this._scrollMaskSet = null;

			base.finalize();
		}
	}
}
