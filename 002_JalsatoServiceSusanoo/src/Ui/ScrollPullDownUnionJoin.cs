/*
 * Implements a vertically scrolling pull-down list of selectable rows built on LWF movies. init
 * attaches one UnitPullDownUnionJoin per data entry into the target clip and plays the show
 * animation, and the LWF show event then arms touch handling on btnBase. A press starts
 * _startSwipe, which watches each frame to tell a tap from a drag and drags target between -_btnsH
 * and TARGET_Y. On release it either selects the touched row through _onPress or hands off to
 * _lastMoveSwipe for inertial scrolling. Each scroll step moves the paper edge by the actual delta
 * and hides rows outside the visible band.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using global::LWF;
	using global::TweenLWF;
	using global::UnityEngine;

	//ScrollPullDownUnionJoin//////////////////////////////////////////////////////////////////////////////////////////////////////
	//	ScrollPullDownUnionJoin//////////////////////////////////////////////////////////////////////////////////////////////////////
	//		ScrollPullDownUnionJoin//////////////////////////////////////////////////////////////////////////////////////////////////////
	class ScrollPullDownUnionJoin : ViewBase
	{
		/// <summary>
		/// Event names sent through DispatchE: PRESS after a row is chosen, and ON_HIDE once
		/// close() finishes its slide-out tween.
		/// </summary>
		public static string PRESS = "PRESS_PULLDOWN_UnionJoin";
		public static string ON_HIDE = "ON_HIDE_PULLDOWN_UnionJoin";

		//MovieClip
		private string LINKAGE_UNIT = "_unionJoin__pullDown__parts_pullDownUnit";
		private string LINKAGE_NUM_UNIT = "_unionJoin__pullDown__parts_pullDownNumUnit";
		private string _name;
		/// <summary>
		/// Each row takes BTN_H + DISTANCE = 72 units, so row i sits at y = 72 * i inside target
		/// (row 3 at 216).
		/// </summary>
		private float DISTANCE = 12.0f;
		private float BTN_H = 60.0f;
		/// <summary>
		/// TARGET_Y is the highest target.y allowed. VISIBLE_MAX and VISIBLE_MIN bound, in
		/// target-adjusted y, the band where rows stay visible: a row hides if its top exceeds 600
		/// or its bottom is under -62.
		/// </summary>
		private float TARGET_Y = 50.0f;
		private float VISIBLE_MAX = -62.0f;
		private float VISIBLE_MIN = 600.0f;
		private Button _btnBase;
		private Movie _scrollMaskSet;
		private Movie _target;
		private ListEx<UnitPullDownUnionJoin> _btnArr;
		private UnitPullDownUnionJoin _nowBtn;
		private PaperEdgeRow _paperEdge;

		/// <summary>
		/// Height of the visible area, used only to work out the scroll range in init.
		/// </summary>
		private float SHOW_AREA_H;

		/// <summary>
		/// _btnsH is how far target may scroll upward, since the lower clamp is -_btnsH. Zero or
		/// negative means the rows fit and dragging is disabled.
		/// </summary>
		private float _btnsH;
		private float _firstX;
		private float _firstY;
		/// <summary>
		/// Previous touch y and previous target y, so each frame moves by the delta since the last
		/// one.
		/// </summary>
		private float _beforeY;
		private float _beforeTargetY;
		private float _movePower;
		/// <summary>
		/// _isPressBtn stays true while a touched row is still a candidate for selection. Once a
		/// row is hit, _anyPressed pins the list so it stops following the finger for the rest of
		/// that touch.
		/// </summary>
		private bool _isPressBtn = false;
		private bool _isMustSwipe;
		private bool _anyPressed;

		private bool _isTablet;
		private float _width;
		private float _height;
		/// <summary>
		/// Offsets added to row rectangles so they line up with touch coordinates in hit tests.
		/// </summary>
		private float _pointPlusX;
		private float _pointPlusY;
		private string LWF_EVENT_SHOW;
		private string LWF_EVENT_HIDE;

		//swipe
		float _t0, _t1;
		/// <summary>
		/// _t0 is the touch start time while tap-or-drag is undecided, and 0 afterwards. _t1,
		/// _pX0/_pY0 and _pX1/_pY1 are the time and last two sampled touch points, and their y
		/// difference seeds the inertia.
		/// </summary>
		float _pX0, _pY0, _pX1, _pY1;



		public ScrollPullDownUnionJoin(Movie mc, float width, float height, bool isTablet, string name, float showAreaHeight): base(mc)
		{
			_name = name;

			LWF_EVENT_SHOW = "onShowUnionJoinPullDown_join";
			LWF_EVENT_HIDE = "onHideUnionJoinPullDown_join";

			SHOW_AREA_H = showAreaHeight;

			this._btnBase = ButtonSearcher.search(mc, "btnBase");
			this._scrollMaskSet = mc.SearchMovieInstance("scrollMaskSet", true);
			this._target = _scrollMaskSet.SearchMovieInstance("target", true);
			// The paper edge decoration follows target's vertical movement through setMove.
			this._paperEdge = new PaperEdgeRow(
					this._scrollMaskSet.SearchMovieInstance("paperEdge", true),
					new ListEx<float>(){
						177.35f,
						155.35f,
					    177.35f,
					    155.35f,
					    177.35f,
					},
					new ListEx<float>(){
						177.35f,
						155.35f,
						177.35f,
						155.35f,
						177.35f
					},842.75f
			);

			this._isTablet = isTablet;
			this._width = width;
			this._height = height;

		}


		//===============================================

		public void init(
			UnionCreate.Info[] pullDownDataArr,
			float xx,
			float yy) {

			int len = pullDownDataArr.Length;
			this._btnArr = new ListEx<UnitPullDownUnionJoin>();
			for (var i = 0; i < len; i++) {
				UnionCreate.Info pdData = pullDownDataArr [i];
				// i and the entry are copied per iteration, so each attach callback sees its own
				// row index and data.
				int index = i;


				// Numeric entries use a different movie linkage, matching the NumDigit8Wave path
				// in the row's init.
				var tmpLinkage = LINKAGE_UNIT;
				if (pdData.isNum) {
					tmpLinkage = LINKAGE_NUM_UNIT;
				}

				this._target.AttachMovie(
					tmpLinkage,
					"unit" + i,
					-1,
					false,
					null,
					(Movie mc2) => {
						UnitPullDownUnionJoin unit = new UnitPullDownUnionJoin(mc2);
						bool isFirst = (index == 0);
						bool isLast = (index == len - 1);
						bool isCheck = pdData.isCheck;

						bool isNum = pdData.isNum;
						bool lessThan = pdData.lessThan;
						unit.init (pdData.id, pdData.content, isCheck, isFirst, isLast, isNum, lessThan);

						// Stacks rows top-down at 72-unit steps.
						unit.setY ( ( ( BTN_H + DISTANCE ) * index ) );
						this._btnArr.Add( unit);
				});
			}

			//バトンに重なった時の判定
			_pointPlusX = xx;
			_pointPlusY = yy;

			//一番下のボタンの90もちょっと上に持ち上げるとはるかにいい
			_btnsH = ((this.BTN_H + this.DISTANCE) * len) - this.SHOW_AREA_H - TARGET_Y + 25.0f;

			this._isMustSwipe = this._btnsH > 0;

			// Touch handling is armed only when the show animation fires this LWF event, and
			// _onShow clears the handler so it runs once.
			lwfSetEventHandler (LWF_EVENT_SHOW, (Movie m, Button b) => {
				_onShow();
			});
			mc.GotoAndPlay ("show");
			_scrollMaskSet.GotoAndPlay ("show");

		} //init

		private void _onShow() {

			lwfClearEventHandler (LWF_EVENT_SHOW);

			this._setSwipe();
		}

		/// <summary>
		/// Clears every row's check mark and then marks the tapped row, leaving only that row
		/// checked.
		/// </summary>
		private void _onPress() {
			this._allBtnReset();
			this._nowBtn.setIsCheck(true);
			//強制的に非表示
			mc.GotoAndPlay ("hide");
			_scrollMaskSet.GotoAndPlay ("hide");

			var yy = this._target.y - 452f;

			// Unlike close(), this runs no slide-out tween and sends no ON_HIDE. Listeners read
			// the choice through getSelectedUnit.
			DispatchE(ScrollPullDownUnionJoin.PRESS);
		}


		public void close() {

			mc.GotoAndPlay ("hide");
			_scrollMaskSet.GotoAndPlay ("hide");
			//ここで消すとアウト

			var yy = this._target.y - 452f;

			// Slides target 452 units up with Duration(6) and sends ON_HIDE only when the tween
			// completes, so teardown should wait for that event.
			TweenLWF.LWFTween.AddTween(_target).Y(yy).Duration(6)
			 	.OnComplete(m => {DispatchE(ScrollPullDownUnionJoin.ON_HIDE);}).Start();
		}


		public UnitPullDownUnionJoin getSelectedUnit() { return this._nowBtn; }


		/*
		表示状態判定
		*/
		private void _checkShowcaseVisible() {
			int len = _btnArr.Length;

			for (var i = 0; i < len; i++) {
				UnitPullDownUnionJoin unit = _btnArr[i];
				if(unit != null) {
					// Example: a row at y 648 with target.y 0 has top 648 > 600 and is hidden.
					// After scrolling to target.y -95 its top is 553, so it shows.
					float _minY = unit.getY() + _target.y;
					float _maxY = unit.getY() + BTN_H + _target.y;
					if(_minY > VISIBLE_MIN || _maxY < VISIBLE_MAX) {
						unit.setVisible(false);
					} else {
						unit.setVisible(true);
					}
				}
			}
		}

		/// <summary>
		/// Returns to the idle state. It drops the frame and button handlers so no old drag or
		/// inertia survives, then starts a new swipe at once (a touch that broke into inertia) or
		/// waits for the next PRESS.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false) {

			this._anyPressed = false;
			this._isPressBtn = false;

			//終了時の掃除
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);



			if(shouldStartSwipeImmeidately) {
				this._startSwipe();
			}
			else {
				//押した時にスワイプ開始
				this._btnBase.AddEH(LwfButtonEvent.PRESS , ()=> {
					this._startSwipe();
				});
			}


		}
		private void _startSwipe()
		{
			initTouchScale();

			// PRESS is removed so a second press during this touch cannot restart the swipe. Only
			// release or roll-out ends it.
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);

			this._nowBtn = null;
			this._firstX = this.touchX;
			this._firstY = this.touchY;

			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;

			this._beforeY = this._firstY;
			this._beforeTargetY = _target.y;

			this._btnBase.AddEH(LwfButtonEvent.RELEASE,()=>this._endSwipe());
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT,()=>this._endSwipe());

			// Per-frame tracking runs only when the list can scroll. Otherwise the tap decision is
			// made entirely in _endSwipe.
			if(this._isMustSwipe) 
			{
				mc.AddEH(LwfEvent.ENTER_FRAME, () => 
				{
					var x = this.touchX;
					var y = this.touchY;
					var t = Time.time;
					float dt = t - this._t1;
					// While _t0 is nonzero the tap decision is pending and no samples are
					// recorded. After that a new sample is taken when the touch moves or 0.3 s
					// passes, keeping the last two for inertia.
					if(this._t0 != 0)
					{
						this._checkSwipe();
					}
					else if (this._pX1 != x || this._pY1 != y || dt > 0.3f)
					{
						this._t1 = t;
						this._pX0 = this._pX1;
						this._pX1 = x;
						this._pY0 = this._pY1;
						this._pY1 = y;
						this._checkSwipe();
					}
				});
			}
		}
		private void _checkBtnPush()
		{
			int len = this._btnArr.Length;

			for (var i = 0; i < len; i++)
			{
				UnitPullDownUnionJoin btn = this._btnArr[i];

				SizeData s = btn.getSize ();
				float minX = s.getMinX() + _target.x + _pointPlusX;
				float maxX = s.getMaxX() + _target.x + _pointPlusX;
				float minY = s.getMinY() + _target.y + _pointPlusY;
				float maxY = s.getMaxY() + _target.y + _pointPlusY;
				if (_firstX >= minX && _firstX <= maxX 
					&& _firstY >= minY && _firstY <= maxY) {
					_nowBtn = btn;
					_isPressBtn = true;
					_anyPressed = true;
					OnTap();
					break;
				}
			}
		}

		void _allBtnReset ()
		{
			int len = this._btnArr.Length;
			for (var i = 0; i < len; i++)
			{
				UnitPullDownUnionJoin btn = this._btnArr[i];
				btn.setIsCheck(false);   //一度全ボタンをfalseにする
			}
		}


		private void _checkSwipe ()
		{
			// Rows that fit in the show area never scroll.
			if (this._btnsH <= 0)
			{
				return;
			}

			float x = this.touchX;
			float y = this.touchY;
			// A touch that stays within DragStartThreshold of its start for over 0.3 s becomes a
			// row press through _checkBtnPush. Leaving the threshold sooner makes it a drag;
			// otherwise nothing moves yet.
			if (this._t0 != 0)
			{
				Vector2 vec = new Vector2(x - this._firstX, y - this._firstY);
				var v1 = (float)vec.magnitude;
				if (v1 < ScreenParameters.DragStartThreshold)
				{
					if (Time.time - this._t0 > 0.3f)
					{
						this._t0 = 0;
						this._checkBtnPush();
					}
					else
					{
						return;
					}
				}
				else
				{
					this._t0 = 0;
				}
			}
			//オブジェクトのy座標 - (移動した量)
			if (this._anyPressed)
			{
				// Once a row is hit the delta is forced to zero, so holding a row does not scroll
				// the list.
				y = this._beforeY;
			}

			// target follows the finger: a move from y 310 to 300 lowers target.y by 10.
			_target.y -= this._isMustSwipe ? (this._beforeY - y) : 0.0f;


			// Clamp to the range [-_btnsH, TARGET_Y].
			if (_target.y < -this._btnsH) {
				_target.y = -this._btnsH;
			} else if (_target.y > TARGET_Y) {
				_target.y = TARGET_Y;
			}

			// Uses the clamped delta, so the paper edge stops when the list hits a bound.
			var moveY = _target.y - this._beforeTargetY;
			this._paperEdge.setMove(moveY);
 
			this._beforeY = y;
			this._beforeTargetY = _target.y;
			this._checkShowcaseVisible();

			this._checkBtnPushing();
		}

		private void _checkBtnPushing()
		{
			if (this._nowBtn == null) {
				return;
			}

			// The press is cancelled once the latest sampled point leaves the held row's
			// rectangle. _anyPressed stays set, so the list remains pinned for this touch.
			if (this._isPressBtn)
			{
				SizeData s = this._nowBtn.getSize();
				float minX = s.getMinX() + _target.x + _pointPlusX;
				float maxX = s.getMaxX() + _target.x + _pointPlusX;
				float minY = s.getMinY() + _target.y + _pointPlusY;
				float maxY = s.getMaxY() + _target.y + _pointPlusY;
				if (_pX1 < minX || _pX1 > maxX || _pY1 < minY || _pY1 > maxY)
				{
					_isPressBtn = false;
				}
			}
		}

		private void _endSwipe()
		{
			
			this._checkShowcaseVisible();

			var _x = this.touchX;
			var _y = this.touchY;

			// A release still inside the tap window counts as a tap if it moved less than
			// DragStartThreshold, with the hit test done at the start point.
			if (this._t0 != 0)
			{
				Vector2 vec = new Vector2(_x - this._firstX, _y - this._firstY);
				var v1 = (float)vec.magnitude;
				if (v1 < ScreenParameters.DragStartThreshold)
				{
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				this._t0 = 0;
			}
		
			mc.ClearEH(LwfEvent.ENTER_FRAME);
		
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			float yy = this._firstY - _y;

			var isPress = false;
			// A row is selected only if it is still pressed and the finger ended less than 1 unit
			// vertically from where it started.
			if (_isPressBtn && yy < 1 && yy > -1) {
				isPress = true;
				// _setSwipe re-arms touch handling before _onPress sends PRESS.
				this._setSwipe();
				this._onPress();
			}
			if (!isPress) {
				// Inertia uses the last sampled vertical step: _pY0 300 and _pY1 318 give a power
				// of 18. A step under 1 either way, or a list that can't scroll, goes straight
				// back to idle.
				this._movePower = _isMustSwipe ? (this._pY1 - this._pY0) : 0.0f;
				if (this._movePower < 1 && this._movePower > -1 || this._btnsH <= 0)
				{
					this._setSwipe();
				}
				else
				{
					//慣性移動開始
					this._btnBase.AddEH(LwfButtonEvent.PRESS , ()=> {
						// A new touch during inertia restarts the swipe at once, and
						// _setSwipe(true) also removes the inertia frame handler.
						this._setSwipe(true);
					});
					mc.AddEH(LwfEvent.ENTER_FRAME, () => { _lastMoveSwipe(); });
				}
			}
		}

		//慣性移動の計算
		private void _lastMoveSwipe()
		{
			// Power decays by 0.8 per frame and is applied before the stop test. A power of 2
			// moves target 1.6, 1.28, 1.024, then 0.82 and stops, about 4.72 in all.
			this._movePower *= 0.8f;

			float t = _target.y;
			_target.y += this._movePower;
	
			//停止処理
			if (this._movePower < 1f && this._movePower > -1f)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
			
				this._setSwipe();
			}
			// Reaching either bound clamps target and ends inertia at once.
			if (_target.y < -this._btnsH)
			{
				_target.y = -this._btnsH;
			
				mc.ClearEH(LwfEvent.ENTER_FRAME);
			
				this._setSwipe();
			}
			else if (_target.y > TARGET_Y)
			{
				_target.y = TARGET_Y;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}

            // t holds target.y from before this frame, so the paper edge gets the clamped move.
            this._paperEdge.setMove(_target.y - t);
            this._checkShowcaseVisible();
		}






		//==========================


		public override void finalize()
		{	
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			int len = this._btnArr.Length;
			for (var i = 0; i< len; i++)
			{
				UnitPullDownUnionJoin unit = this._btnArr[i];
				unit.finalize();
				// Detaches each row's movie by the name "unit"+i that init gave it.
				_target.DetachMovie("unit"+i);
				unit = null;
			}
			this._btnArr = null;

		
		
			this._target = null;
			this._nowBtn = null;
			this._btnBase = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._scrollMaskSet.Stop();
			this._scrollMaskSet = null;

			base.finalize();
		} //finalize
	}

	//ScrollPullDownUnionJoin//////////////////////////////////////////////////////////////////////////////////////////////////////
}//namespace
