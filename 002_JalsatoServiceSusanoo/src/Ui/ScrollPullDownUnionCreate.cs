using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 要素を引き締めたり飛ばしたりする物理運動
	/// </summary>
	public class ScrollPullDownUnionCreate : ViewBase
	{
		/// <summary>
		/// Bounds for hit tests and visibility are in the coordinate space of `_target`'s parent,
		/// not in screen pixels.
		/// </summary>
		private string _name;
		private string LINKAGE_UNIT = "_unionCreate__pulldown__parts_pullDownUnit";
		private string LINKAGE_NUM_UNIT = "_unionCreate__pulldown__parts_pullDownNumUnit";
		private LWF.Button _btnBase;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		private ListEx<UnitPullDownUnionCreate> _btnArr;
		private UnitPullDownUnionCreate _nowBtn;

		public static string PRESS = "PRESS_PULLDOWN_UnionCreate";
		public static string ON_HIDE = "ON_HIDE_PULLDOWN_UnionCreate";

		private float DISTANCE = 12;
		private float BTN_H = 60;
		private float SHOW_AREA_H;
		private float TARGET_Y = 160;
		private float VISIBLE_MAX = -62f;
		private float VISIBLE_MIN = 600f;
		private float _btnsH = 0.0f;
		private float _firstX;
		private float _firstY;
		private float _beforeY;
		private float _beforeTargetY;
		private float _movePower = 0.0f;
		private bool _isPressBtn;
		private PaperEdgeRow _paperEdge;
		private bool _isMustSwipe;
		private bool _anyPressed;
		private bool _isTablet;
		private float _width;
		private float _height;
		private float _pointPlusX = 0f;
		private float _pointPlusY = 0f;

		private string LWF_EVENT_SHOW;
		private string LWF_EVENT_HIDE;

		private float _t0 = 0;
		private float _t1 = 0;
		private float _pX0 = 0;
		private float _pY0 = 0;
		private float _pX1 = 0;
		private float _pY1 = 0;

		public ScrollPullDownUnionCreate( LWF.Movie mc, float width, float height, bool isTablet, string name, float showAreaHeight ) : base( mc )
		{
			_name = name;
			LWF_EVENT_SHOW = "onShowUnionCreatePullDown_" + name;
			LWF_EVENT_HIDE = "onHideUnionCreatePullDown_" + name;
			SHOW_AREA_H = showAreaHeight;
			_btnBase = ButtonSearcher.search( this.mc, "btnBase" );
			_scrollMaskSet = this.mc.SearchMovieInstance( "scrollMaskSet", true );
			_target = _scrollMaskSet.SearchMovieInstance( "target", true );
			_paperEdge = new PaperEdgeRow(
				_scrollMaskSet.SearchMovieInstance( "paperEdge", true ),
				new ListEx<float>{
					177.35f, 155.35f,
					177.35f, 155.35f
				},
				new ListEx<float>{
					177.35f, 155.35f,
					177.35f, 155.35f
				},
				665.4f
			);
			_isTablet = isTablet;
			_width = width;
			_height = height;
		}

		public void init ( UnionCreate.Info[] pullDownDataArr, float xx, float yy ){
			_btnArr = new ListEx<UnitPullDownUnionCreate>();
			int len = pullDownDataArr.Length;

			for( int i = 0 ; i < len; i++ ) {
				UnionCreate.Info pdData = pullDownDataArr[i];
				int index = i;
				string  linkageName = LINKAGE_UNIT;
				if( pdData.isNum ) linkageName = LINKAGE_NUM_UNIT;
				// Each option is attached under `_target` as "unit" + i. `finalize` detaches these
				// by the same names.
				_target.AttachMovie( linkageName, "unit" + i, -1, false, null, (LWF.Movie mc) => {
					UnitPullDownUnionCreate unit = new UnitPullDownUnionCreate( mc );
					bool isFirst = index == 0;
					bool isLast = index == len - 1;
					bool isCheck = pdData.isCheck;
					bool isNum = pdData.isNum;
					bool lessThan = pdData.lessThan;
					unit.init(pdData.id, pdData.content, isCheck, isFirst, isLast, isNum, lessThan );
					// Rows are stacked at a 72 pitch (60 height + 12 gap), so row 3 sits at y =
					// 216.
					unit.setY( (BTN_H + DISTANCE) * index );
					_btnArr.Add( unit );
				});
			}

			_pointPlusX = xx;
			// This offset is added to row bounds so they can be compared with raw touch positions.
			_pointPlusY = yy - 150;

			// This is the scroll limit: `_target.y` is held within [-_btnsH, TARGET_Y]. With 10
			// rows and a show area of 400: 720 - 400 - 160 = 160.
			_btnsH = (BTN_H + DISTANCE) * (float)len - SHOW_AREA_H - TARGET_Y;
			// Scrolling is enabled only when the rows are at least as tall as the show area. For
			// example, 10 rows give 720, and 720 - 400 ≥ 0.
			_isMustSwipe = (BTN_H + DISTANCE) * (float)len - SHOW_AREA_H >= 0.0f;

			// The handler is registered before "show" plays so the animation's event cannot be
			// missed. `_onShow` removes it, so it runs only once.
			lwfSetEventHandler( LWF_EVENT_SHOW, (LWF.Movie m, LWF.Button b) => {
				_onShow();
			});

			mc.GotoAndPlay( "show" );

			_scrollMaskSet.GotoAndPlay( "show" );
		}

		private void _onShow() {
			lwfClearEventHandler( LWF_EVENT_SHOW );
			_setSwipe( false );
		}

		/// <summary>
		/// This relies on `_nowBtn` being set. It is called only when `_isPressBtn` is true, and
		/// `_checkBtnPush` sets both together.
		/// </summary>
		private void _onPress() {
			_allBtnReset ();
			_nowBtn.setIsCheck ( true );

			mc.GotoAndPlay( "hide" );
			_scrollMaskSet.GotoAndPlay( "hide" );
			DispatchE( PRESS );
		}

		public void close() {
			lwfSetEventHandler( LWF_EVENT_HIDE, (LWF.Movie m, LWF.Button b) => {
				DispatchE(ON_HIDE);
			});
			mc.GotoAndPlay( "hide" );
			_scrollMaskSet.GotoAndPlay( "hide" );
			// While "hide" plays, the list slides 452 toward negative y.
			float _targetMinY = _target.y - 452f;

			LWFTween.AddTween (_target)
				.Y (_targetMinY)
				.Duration (6)
				.Start ();
		}

		public UnitPullDownUnionCreate getSelectedUnit() {
			return _nowBtn;
		}

		private void _checkShowcaseVisible() {
			int len = _btnArr.Length;
			for (int i = 0; i < len; i++) {
				UnitPullDownUnionCreate unit = _btnArr [i];
				if (unit != null) {
					float minY = unit.getY () + (float)_target.y;
					float maxY = unit.getY () + BTN_H + (float)_target.y;

					// A row is hidden when its top is below 600 or its bottom is above -62.
					if(minY > VISIBLE_MIN || maxY < VISIBLE_MAX) {
						unit.setVisible (false);
					} else {
						unit.setVisible (true);
					}

				}
			}
		}
		/// <summary>
		/// Returns to the idle state. All handlers are cleared first so repeated calls never stack
		/// duplicates. Passing true starts a new swipe right away.
		/// </summary>
		private void _setSwipe( bool shouldStartSwipeImmeidately = false ) {
			_anyPressed = false;
			_isPressBtn = false;
			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_btnBase.ClearEH( LwfButtonEvent.PRESS );
			_btnBase.ClearEH( LwfButtonEvent.RELEASE );
			_btnBase.ClearEH( LwfButtonEvent.ROLL_OUT );
			if(shouldStartSwipeImmeidately){
				_startSwipe();
			}else{
				_btnBase.AddEH( LwfButtonEvent.PRESS, () => {
					_startSwipe();
				});
			}
		}

		private void _startSwipe() {
			initTouchScale();
			_btnBase.ClearEH( LwfButtonEvent.PRESS );
			_nowBtn = null;
			_firstX = touchX;
			_firstY = touchY;
			// A nonzero `_t0` means the touch is not yet classified as a tap or a drag. It is set
			// to 0 once that is decided.
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeY = _firstY;
			_beforeTargetY = _target.y;
			_movePower = 0.0f;

			_btnBase.AddEH( LwfButtonEvent.RELEASE, () => {
				_endSwipe();
			});

			_btnBase.AddEH( LwfButtonEvent.ROLL_OUT, () => {
				_endSwipe();
			});

			// Without scrollable content, no frame handler runs; only release or roll-out decides
			// whether a row was tapped.
			if( _isMustSwipe ){
				mc.AddEH( LwfEvent.ENTER_FRAME, () => {
					float xx = touchX;
					float yy = touchY;
					float tt = Time.time;

					if( _t0 != 0.0f ) {
						_checkSwipe();
					} else {
						// After classification, a sample is taken only on movement or every 0.3s.
						// The last two samples give the release velocity.
						if( _pX1 != xx || _pY1 != yy || tt - _t1 > 0.3f ) {
							_t1 = tt;
							_pX0 = _pX1; _pX1 = xx;
							_pY0 = _pY1; _pY1 = yy;
							_checkSwipe();
						}
					}
				});
			}

		}

		private void _checkBtnPush() {
			int len = _btnArr.Length;
			for( int i = 0; i < len; i++) {
				UnitPullDownUnionCreate unit = _btnArr[i];
				SizeData sizeData = unit.getSize();
				float minX = sizeData.getMinX() + (float)_target.x + _pointPlusX;
				float maxX = sizeData.getMaxX() + (float)_target.x + _pointPlusX;
				float minY = sizeData.getMinY() + (float)_target.y + _pointPlusY;
				float maxY = sizeData.getMaxY() + (float)_target.y + _pointPlusY;
				if( _firstX >= minX && _firstX <= maxX && _firstY >= minY && _firstY <= maxY ) {
					_nowBtn = unit;
					_isPressBtn = true;
					_anyPressed = true;
					OnTap();
					break;
				}
			}
		}

		private void _allBtnReset() {
			int len = _btnArr.Length;
			for( int i = 0; i < len; i++) {
				UnitPullDownUnionCreate unit = _btnArr[i];
				unit.setIsCheck( false );
			}
		}

		private void _checkSwipe() {
			if ( !_isMustSwipe ) {
				return;
			}
			float xx = touchX;
			float yy = touchY;
			if( _t0 != 0.0f ) {
				Vector2 d = new Vector2( xx - _firstX, yy - _firstY );
				float length = d.magnitude;
				// A touch held inside the drag threshold for over 0.3s counts as a press on a row.
				// Before that, nothing scrolls.
				if( length < ScreenParameters.DragStartThreshold ) {
					if( Time.time - _t0 > 0.3f ) {
						_t0 = 0;
						_checkBtnPush();
					} else {
						return;
					}
				} else {
					_t0 = 0;
				}
			}

			// Once a row is pressed, the finger's movement no longer scrolls the list.
			if( _anyPressed ) yy = _beforeY;

			_target.y -= _isMustSwipe ? (_beforeY - yy) : 0.0f;

			if( _target.y < -_btnsH ) {
				_target.y = -_btnsH;
			}
			else if( _target.y > TARGET_Y ) {
				_target.y = TARGET_Y;
			}

			// This frame's clamped movement drives the paper edge stretch.
			_movePower = _target.y - _beforeTargetY;
			_paperEdge.setMove( _movePower );
			_beforeY = yy;
			_beforeTargetY = _target.y;
			_checkShowcaseVisible();
			_checkBtnPushing();
		}

		/// <summary>
		/// The press is cancelled once the latest sampled point (`_pX1`, `_pY1`) leaves the pressed
		/// row's bounds.
		/// </summary>
		private void _checkBtnPushing() {
			if( _nowBtn == null ) {
				return;
			}
			if( _isPressBtn ) {
				SizeData sizeData = _nowBtn.getSize();
				float minX = sizeData.getMinX() + (float)_target.x + _pointPlusX;
				float maxX = sizeData.getMaxX() + (float)_target.x + _pointPlusX;
				float minY = sizeData.getMinY() + (float)_target.y + _pointPlusY;
				float maxY = sizeData.getMaxY() + (float)_target.y + _pointPlusY;
				if( _pX1 < minX || _pX1 > maxX || _pY1 < minY || _pY1 > maxY ) {
					_isPressBtn = false;
				}
			}
		}

		private void _endSwipe() {
		    _checkShowcaseVisible ();
			float xx = touchX;
			float yy = touchY;
			if( _t0 != 0.0f ) {
				Vector2 d = new Vector2( xx - _firstX, yy - _firstY );
				float length = d.magnitude;
				// A short tap released inside the threshold before 0.3s also counts as a press.
				if( length < ScreenParameters.DragStartThreshold ) {
					_checkBtnPush();
					_checkBtnPushing();
				}
				_t0 = 0;
			}

			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_btnBase.ClearEH( LwfButtonEvent.RELEASE );
			_btnBase.ClearEH( LwfButtonEvent.ROLL_OUT );

			float dy = (_firstY - yy);
			bool toPress = false;
			// A selection fires only if the release is within 1 unit vertically of where the touch
			// started.
			if(_isPressBtn && dy < 1 && dy > -1f){
				toPress = true;
				_setSwipe( false );
				_onPress();
			}
			if (!toPress) {
				// Inertia starts from the last sampled step. Steps under 1 unit, or having no
				// scroll range, stop at once.
				_movePower = _isMustSwipe ? ( _pY1 - _pY0 ) : 0.0f;

				if( ( _movePower < 1.0f && _movePower > -1.0f ) || _btnsH <= 0.0f ) {
					_setSwipe( false );
				} else {
					// A press during inertia cancels it and starts a new swipe immediately.
					_btnBase.AddEH( LwfButtonEvent.PRESS, () => {
						_setSwipe( true );
					});
					mc.AddEH( LwfEvent.ENTER_FRAME, () => {
						_lastMoveSwipe();
					});
				}
			}
		}

		private void _lastMoveSwipe() {
			// The speed decays by 20% per frame. From 10 it drops below 1 after 11 frames (10 ×
			// 0.8^11 ≈ 0.86).
			_movePower *= 0.8f;
			float lastY = _target.y;
			_target.y += _movePower;

			if( _movePower < 1.0f && _movePower > -1.0f ) {
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe( false );
			}

			// Hitting either scroll limit also ends the inertia.
			if( _target.y < -_btnsH ) {
				_target.y = -_btnsH;
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe( false );
			}
			else if( _target.y > TARGET_Y ) {
				_target.y = TARGET_Y;
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe( false );
			}

		    // The edge receives the actual movement after clamping, not `_movePower`.
		    _paperEdge.setMove(_target.y - lastY);
		    _checkShowcaseVisible();
		}
		
		public override void finalize () {
			// Handlers are cleared first so no callback can reach the fields nulled below.
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			int len = _btnArr.Length;
			for( int i = 0; i < len; i ++ ) {
				UnitPullDownUnionCreate unit = _btnArr[i];
				unit.finalize();
				_target.DetachMovie("unit" + i);
				unit = null;
			}
			_btnArr = null;
			_target = null;
			_nowBtn = null;
			_btnBase = null;
			_paperEdge.finalize();
			_paperEdge = null;
			_scrollMaskSet.Stop();
			_scrollMaskSet = null;
			base.finalize ();
		}
	}
}
