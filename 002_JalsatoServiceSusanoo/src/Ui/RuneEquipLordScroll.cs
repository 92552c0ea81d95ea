/*
 * A horizontally swiped strip of lord buttons with tap selection and momentum scrolling. init
 * attaches one BtnLordScroll per lord into a target movie and decides whether the row is wider
 * than the visible area. Pressing the base button starts a gesture, and a per-frame handler drags
 * the target and clamps it. On release, a short still touch counts as a tap on the button under
 * the first touch point; otherwise scrolling continues with decaying speed. Each scroll step moves
 * the paper edge by the same delta and hides buttons outside the visible band, and _setSwipe
 * resets all handlers between gestures.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui{
	class RuneEquipLordScroll: ViewBase {
		/// <summary>
		/// width and height become a half-size touch offset when a swipe starts.
		/// </summary>
		public RuneEquipLordScroll(LWF.Movie mc, float width , float height, bool isTablet):base(mc){
			_btnBase      = ButtonSearcher.search(this.mc, "btnBase");
			_scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			_target       = _scrollMaskSet.SearchMovieInstance("target", true);
			_paperEdge    = new PaperEdgeCol(
				_scrollMaskSet.SearchMovieInstance("paperEdge", true) , 
				new ListEx<float>(){257.35f , 293.35f, 257.35f , 293.35f , 257.35f , 293.35f} ,
				new ListEx<float>(){257.35f + 0 , 293.35f + 0 , 257.35f + 0 , 293.35f + 0 , 257.35f +  0, 293.35f + 0 } ,
				1652.1f);

			// The strip starts at TARGET_X, which is also the right-hand clamp for every scroll
			// step.
			_target.x     = TARGET_X;
			_isTablet     = isTablet;
			_width        = width;
			_height       = height;
		}
		private string LINKAGE_BTNLORD = "_runeLordScroll_btnLord";
		private float DISTANCE = 12f;
		private float BTN_W = 77;
		private float TARGET_X = 103;
		/// <summary>
		/// Used to decide whether the buttons overflow and how far the strip may scroll.
		/// </summary>
		private float SHOW_AREA_W = 681;
		/// <summary>
		/// Bounds for _checkShowcaseVisible: a button whose left edge is past VISIBLE_MIN or whose
		/// right edge is below VISIBLE_MAX is hidden.
		/// </summary>
		private float VISIBLE_MAX = -76;
		private float VISIBLE_MIN = 725;
		public static string PRESS = "PRESS_RUNE_EQUIP_LORD_SCROLL"; 

		private LWF.Button   _btnBase;
		private LWF.Movie    _scrollMaskSet;
		private LWF.Movie    _target;
		private ListEx<BtnLordScroll> _btnArr;
		private BtnLordScroll  _nowBtn;
		private PaperEdgeCol  _paperEdge;
		
		
		/// <summary>
		/// How far left the strip may scroll; the target is clamped to -_btnsW.
		/// </summary>
		private float _btnsW;
		private float _firstX;
		private float _firstY;
		private float _beforeX;
		private float _beforeTargetX;
		/// <summary>
		/// Last per-frame pointer delta at release, decayed each frame by _lastMoveSwipe.
		/// </summary>
		private float _movePower;
		private bool  _isPressBtn;
		private bool  _isMustSwipe;
		private bool _anyPressed;
		private bool _isTablet;
		private float _width;
		private float _height;
		private float _pointPlusX;
		private float _pointPlusY;
		/// <summary>
		/// _t0 is the gesture start time and stays nonzero until the touch is settled as a drag or
		/// a held press. _t1 and the _pX/_pY pairs keep the two latest pointer samples used for
		/// release speed.
		/// </summary>
		private float _t0;
		private float _t1;
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;


		public void init(ListEx<LordData> lordDataArr , float xx, float yy, int selectLordID){
			_btnArr = new ListEx<BtnLordScroll>();

			int len = lordDataArr.Length;
			for(int i = 0 ; i < len ; i++){
				LordData lordData = lordDataArr[i];
				// Each button is named btnLord plus its index so finalize can detach it by that
				// name. The button whose index equals selectLordID starts selected, and buttons
				// sit BTN_W + DISTANCE = 89 apart.
				_target.AttachMovie(LINKAGE_BTNLORD, "btnLord" + i, -1, false, null, (mc) => {
					BtnLordScroll btnLord = new BtnLordScroll(mc);
					btnLord.init(lordData);
					if(i == selectLordID) btnLord.select();
					btnLord.setX((BTN_W + DISTANCE) * (float)i);
					_btnArr.Add(btnLord);
				});
			}
			_pointPlusX = xx;
			_pointPlusY = yy;
			// The overflow check counts one extra slot. With 7 lords, 89 * 8 + 103 = 815 > 681, so
			// scrolling is needed and _btnsW = 712 - 681 = 31.
			if((DISTANCE + BTN_W) * (_btnArr.Length + 1) + TARGET_X > SHOW_AREA_W){
				_btnsW = (BTN_W + DISTANCE) * (_btnArr.Length + 1) - SHOW_AREA_W;
				_isMustSwipe = true;
			}else{
				_isMustSwipe = false;
			}
			_setSwipe();
		}
		
		/// <summary>
		/// _nowBtn has already been set by _checkBtnPush when _endSwipe calls this.
		/// </summary>
		private void _onPress(){
			_allBtnReset();
			_nowBtn.select();
			DispatchE(PRESS);
		}

		public LordData getNowLordData(){
			return _nowBtn.getLordData();
		}

		private void _checkShowcaseVisible(){
			int len = _btnArr.Length;
			for(int i = 0 ; i < len ; i++){
				BtnLordScroll btn = _btnArr[i];
				if(btn != null){
					float x1 = btn.getX() + _target.x;
					float x2 = btn.getX() + BTN_W + _target.x;
					if(x1 > VISIBLE_MIN  || x2 < VISIBLE_MAX){
						btn.setVisible(false);
					}else{
						btn.setVisible(true);
					}
				}
			}
		}

		/// <summary>
		/// Clears all gesture handlers and flags, then waits for the next base press. Passing true
		/// starts a swipe at once; this is used when a press interrupts momentum scrolling.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false){
			_anyPressed = false;
			_isPressBtn = false;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			if(shouldStartSwipeImmeidately) {
				_startSwipe();
				return;
			}

			_btnBase.AddEH(LwfButtonEvent.PRESS, () => {
				_startSwipe();
			});
		}

		private void _startSwipe(){

			// Touch coordinates are offset by half the given width and height before the start
			// position is sampled.
			setMultiResolutionDiff(-MathEx.Floor(_width / 2f), -MathEx.Floor(_height / 2f));
			initTouchScale();
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_nowBtn     = null;
			_firstX     = touchX;
			_firstY     = touchY;
			// The start sample seeds both the time and position history, so a release without
			// movement gives zero speed.
			_t0         = _t1 = UnityEngine.Time.time;
			_pX0        = _pX1 = _firstX;
			_pY0        = _pY1 = _firstY;
			_beforeX    = _firstX;
			_beforeTargetX    = _target.x;
			_btnBase.AddEH(LwfButtonEvent.RELEASE, () => _endSwipe());
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => _endSwipe());
			
			// The frame handler exists only when the row overflows; otherwise a tap is detected
			// solely on release.
			if(_isMustSwipe){
				mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					float swipeX = touchX;
					float swipeY = touchY;
					float timeX = UnityEngine.Time.time;
					// While _t0 is set, the gesture is undecided and _checkSwipe runs every frame.
					// After that, a sample is taken only when the pointer moved or 0.3 s passed,
					// so a pointer held still ends with a zero delta.
					if(_t0 != 0){
						_checkSwipe();
					}else if(_pX1 != swipeX || _pY1 != swipeY || timeX - _t1 > 0.3f){
					   	_t1  = timeX;
						_pX0 = _pX1 ;
						_pX1 = swipeX;
						_pY0 = _pY1 ;
						_pY1 = swipeY;
				    	_checkSwipe();
					}
				});
			}
		}

		/// <summary>
		/// Tests the first touch point against each button's rectangle, shifted by the strip
		/// position and the xx/yy offsets from init. The first hit becomes _nowBtn.
		/// </summary>
		private void _checkBtnPush(){
			int len = _btnArr.Length;
			for(int i = 0 ; i < len ; i++){
				BtnLordScroll btn = _btnArr[i];
				SizeData bs       = btn.getSize();
				float x1          = bs.getMinX() + _target.x + _pointPlusX;
				float x2          = bs.getMaxX() + _target.x + _pointPlusX;
				float y1          = bs.getMinY() + _target.y + _pointPlusY;
				float y2          = bs.getMaxY() + _target.y + _pointPlusY;
				if(_firstX >= x1 && _firstX <= x2 && _firstY >= y1 && _firstY <= y2){
					_nowBtn = btn;
					_isPressBtn = true;
					_anyPressed = true;
					OnTap();
					break;
				}
			}
		}

		private void _allBtnReset(){
			int len = _btnArr.Length;
			for(int i = 0 ; i < len ; i++){
				BtnLordScroll btn = _btnArr[i];
				btn.reset();
			}
		}

		private void _checkSwipe(){
			// With no scroll range, nothing moves.
			if(_btnsW <= 0) return;

			float swipeX = touchX;
			float swipeY = touchY;
			if(_t0 != 0){
				Vector2 vec = new Vector2(swipeX - _firstX, swipeY - _firstY);
				float len = vec.magnitude;
				// A touch that stays under the drag threshold waits up to 0.3 s and then counts as
				// a press on the button under it. Moving past the threshold makes the gesture a
				// drag and skips button selection.
				if(len < ScreenParameters.DragStartThreshold) {
					if(UnityEngine.Time.time - _t0 > 0.3f) {
						_t0 = 0;
						_checkBtnPush();
					} else {
						return;
					}
				} 
				else {
					_t0 = 0;
				}
			}

			// Once a button is pressed, reusing _beforeX zeroes the pointer delta, so holding a
			// button does not scroll the strip.
			if(_anyPressed){
				swipeX = _beforeX;
			}
			// The strip follows the pointer delta and is clamped to the range -_btnsW to TARGET_X.
			// For example, _beforeX 300 and touch 280 move the target 20 to the left.
			_target.x -= _isMustSwipe ? _beforeX - swipeX : 0;
			if(_target.x < -_btnsW){
				_target.x = -_btnsW;
			}else if(_target.x > TARGET_X){
				_target.x = TARGET_X;
			}
			// The paper edge gets the clamped movement, not the raw pointer delta.
			float dif = (_target.x - _beforeTargetX);
			_paperEdge.setMove(dif);
			_beforeX = swipeX;
			_beforeTargetX = _target.x;
			_checkShowcaseVisible();
			_checkBtnPushing();
		}

		/// <summary>
		/// Cancels the pending press once the latest sample leaves the pressed button's rectangle.
		/// </summary>
		private void _checkBtnPushing(){
			if(_nowBtn == null) return;
			if(_isPressBtn){
				SizeData bs       = _nowBtn.getSize();
				float x1          = bs.getMinX() + _target.x + _pointPlusX;
				float x2          = bs.getMaxX() + _target.x + _pointPlusX;
				float y1          = bs.getMinY() + _target.y + _pointPlusY;
				float y2          = bs.getMaxY() + _target.y + _pointPlusY;
				if(_pX1 < x1 || _pX1 > x2 || _pY1 < y1 || _pY1 > y2){
					_isPressBtn = false;
				}
			}
		}

		private void _endSwipe(){

			_checkShowcaseVisible();
			float swipeX = touchX;
			float swipeY = touchY;
			// A gesture still undecided at release is checked as a tap if it stayed within the
			// drag threshold.
			if(_t0 != 0){
				Vector2 vec = new Vector2(swipeX - _firstX, swipeY - _firstY);
				float len = vec.magnitude;
				if(len < ScreenParameters.DragStartThreshold) {
					_checkBtnPush();
					_checkBtnPushing();
				}
				_t0 = 0;
			}
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			// A click needs the release within 1 unit of the start x, with the pointer still on
			// the pressed button.
			float dif = _firstX - swipeX;
			
			bool isClick = false;
			if(_isPressBtn && dif < 1 && dif > -1){
				isClick = true;
				_onPress();
				_setSwipe();
			}
			if(!isClick){
				// Release speed is the last sampled x delta. Below 1 unit, with no scroll range,
				// or with no overflow, the strip just resets. Otherwise momentum runs each frame
				// until a new press restarts a swipe.
				_movePower = _isMustSwipe ? _pX1 - _pX0 : 0;
				if((_movePower < 1 && _movePower > -1) || _btnsW <= 0 || !_isMustSwipe){
					_setSwipe();
				}else{
					_btnBase.AddEH(LwfButtonEvent.PRESS, () => {
						_setSwipe(true);
					});
					mc.AddEH(LwfEvent.ENTER_FRAME, () => _lastMoveSwipe());
				}
			}
		}
		
		private void _lastMoveSwipe(){
			// Each frame keeps 80% of the speed, for example 20 to 16 to 12.8, and stops below 1.
			// Reaching either bound also ends the momentum and re-arms swiping.
			_movePower *= 0.8f;
			float prevX = _target.x;
			float before = _target.x;
			_target.x += _movePower;
			if(_target.x < -_btnsW){
				_movePower = _btnsW - Mathf.Abs(prevX);
				_target.x = -_btnsW;
			}else if(_target.x > TARGET_X){
				_movePower = TARGET_X - prevX;
				_target.x = TARGET_X;
			}
			if(_movePower < 1 && _movePower > -1){
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			if(_target.x <= -_btnsW){
				_target.x = -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}else if(_target.x >= TARGET_X){
				_target.x = TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			_paperEdge.setMove(_target.x - before);
			_beforeTargetX = _target.x;
			_checkShowcaseVisible();
		}

		public override void finalize(){
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// Buttons are detached by the same index-based names given in init.
			int len = _btnArr.Length;
			for(int i = 0 ; i < len ; i++){
				BtnLordScroll btn = _btnArr[i];
				btn.finalize();
				_target.DetachMovie("btnLord" + i);
				btn = null;
			}
			_btnArr = null;
			_target = null;
			_nowBtn = null;
			_btnBase = null;
			_paperEdge.finalize();
			_paperEdge = null;
			_scrollMaskSet = null;
			base.finalize();
		}

	}
}
