/*
 * Shows a scrollable list of sort options. init attaches one row per PullDownRuneScrollMenu into a
 * masked target clip and plays the show animation; touch handling is armed only when the
 * "onShowRuneListPullDown" event fires. A touch on the base button starts a swipe that follows the
 * finger vertically within clamped bounds, moves the paper edge by the same amount and hides rows
 * outside the visible band. On release, the touch either selects a row as a tap or keeps the list
 * scrolling with decaying momentum. Selecting a row checks it and dispatches PRESS, then plays the
 * hide animation, and ON_HIDE is dispatched when that animation ends.
 */
using LWF;
using UnityEngine;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class PullDownRuneList : ViewBase { 

		#region field
		private Button _btnBase;
		private ListEx<PullDownRuneScrollMenu> _pullDownDataArr;

		private Movie _scrollMaskSet;
		private Movie _target;
		private ListEx<UnitPullDownRuneList> _btnArr;
		private UnitPullDownRuneList _nowBtn;
		private PaperEdgeRow _paperEdge;

		private string LINKAGE_UNIT = "_runeList__pullDown_pullDownUnit";
		/// <summary>
		/// Rows are spaced BTN_H + DISTANCE = 89 apart.
		/// </summary>
		private float DISTANCE = 12f;
		private float BTN_H = 77f;
		private float TARGET_Y = 48f;
		private float SHOH_AREA_H = 512f;
		/// <summary>
		/// A row whose span, shifted by the target offset, lies wholly outside
		/// VISIBLE_MAX..VISIBLE_MIN is hidden.
		/// </summary>
		private float VISIBLE_MAX = -62f;
		private float VISIBLE_MIN = 546f;
		/// <summary>
		/// How far the rows overshoot the scroll area; the lowest value _target.y may take is
		/// -_btnsH.
		/// </summary>
		private float _btnsH;

		private float _firstX;
		private float _firstY;
		private float _beforeY;
		private float _beforeTargetY;
		/// <summary>
		/// Last sampled vertical finger step, reused after release as the per-frame inertia.
		/// </summary>
		private float _movePower;
		private bool _isPressBtn;
		/// <summary>
		/// True only when the rows are taller than the scroll area; otherwise no per-frame tracking
		/// is installed.
		/// </summary>
		private bool _isMustSwipe;
		/// <summary>
		/// Set once a row has been hit during the current touch, which freezes scrolling for the
		/// rest of that touch.
		/// </summary>
		private bool _anyPressed;

		private bool _isTablet;

		private float _width;
		private float _height;

			private float _pointPlusX;
			private float _pointPlusY;

		public bool _isPress;
		/// <summary>
		/// Touch start time; zero means the tap-or-hold decision for the current touch has already
		/// been made.
		/// </summary>
		private float _t0;
		private float _t1;
		/// <summary>
		/// _pX0/_pY0 and _pX1/_pY1 are the previous and latest sampled touch positions, and their Y
		/// difference gives the release velocity.
		/// </summary>
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;

		#endregion

			#region eventTypes
			public static string PRESS  = "PRESS_PULLDOWN_RUNELIST";
			public static string ON_HIDE  = "ON_HIDE_PULLDOWN_RUNELIST";
			#endregion

		#region constructor
		public PullDownRuneList( Movie mc, float width, float height, bool isTablet) : base( mc ) {

				// set value.
				_isPress = false;

		// get buttons.
		_btnBase = ButtonSearcher.search( this.mc, "btnBase" );

		// get doMovies.
		_scrollMaskSet = this.mc.SearchMovieInstance( "scrollMaskSet", true );
		_target = _scrollMaskSet.SearchMovieInstance( "target", true );

		// set paperEdge.	
		_paperEdge = new PaperEdgeRow(
			_scrollMaskSet.SearchMovieInstance( "paperEdge", true ),
			new ListEx<float>()
				{177.35f, 155.35f, 177.35f, 155.35f},
			new ListEx<float>()
				{177.35f, 155.35f, 177.35f, 155.35f},
			665.4f
		);

			_isTablet = isTablet;

			_width = width;
			_height = height;

			_isPress = false;
		}
		#endregion

		// ---------- [VIEW]

		#region method
		public void init( ListEx<PullDownRuneScrollMenu> pullDownDataArr, float xx, float yy ){

			var	self = this;

			// set value.
			_pullDownDataArr = pullDownDataArr;

			// create pullDownBtn.
			_btnArr = new ListEx<UnitPullDownRuneList>();
			var len = pullDownDataArr.Length;
			for( int i = 0; i < len; i++ ){

				var pdData = pullDownDataArr[i];
				_target.AttachMovie( LINKAGE_UNIT, "unit"+i, -1, false, null,
					( mc ) => {
						var unit = new UnitPullDownRuneList( mc );
						var isFirst = i == 0;
						var isLast  = i == len - 1;
						var isCheck  = pdData.isCheck;
						unit.init(pdData.condition, pdData.str,isCheck, isFirst, isLast );
						// Row i is placed at 89 * i, so the third row (i = 2) sits at 178.
						unit.setY((BTN_H + DISTANCE) * i );
						_btnArr.Add( unit );
					}, null, null, null, null, null
				);
			}

				// set hittest point.
				_pointPlusX = mc.x + MathEx.Floor(_width / 2f) + xx;
				_pointPlusY = mc.y + MathEx.Floor(_height / 2f) + yy;

			// can swipe ?
			_btnsH = (BTN_H + DISTANCE) * len - 520f;
			_isMustSwipe = _btnsH > 0 ? true : false;

			// show & init swipe.
			lwfSetEventHandler( "onShowRuneListPullDown", (m,b)=>{
				self._onShow();
			});
			this.mc.GotoAndPlay( "show" );
			_scrollMaskSet.GotoAndPlay( @"show" );
		}

		/// <summary>
		/// Constant offset added to every hit-test bound, along with _pointPlusX and _pointPlusY.
		/// </summary>
		public LWF.Point getMcPoint(){
			return new LWF.Point(-424f, -254f);
		}

		/// <summary>
		/// Clears the show handler before arming the swipe, so arming happens only once.
		/// </summary>
		private void _onShow(){
			lwfClearEventHandler( "onShowRuneListPullDown" );
			_setSwipe();
		}

		/// <summary>
		/// Only reached from _endSwipe, when _nowBtn holds the tapped row.
		/// </summary>
		private void _onPress(){

			// set button.
			_allBtnReset();
			_nowBtn.setIsCheck( true );

			// dispatch
			DispatchE( PRESS );

			// hide close.
			var self = this;
			lwfSetEventHandler( "onHideRuneListPullDown", (m,b)=>{
				self.DispatchE( ON_HIDE );
			});
			this.mc.GotoAndPlay( "hide" );
			_scrollMaskSet.GotoAndPlay( @"hide" );
		}

		/// <summary>
		/// Hides the list without changing the checked row; ON_HIDE follows when the hide animation
		/// raises its event.
		/// </summary>
		public void close(){

			// hide close.
			var self = this;
			lwfSetEventHandler( "onHideRuneListPullDown", (m,b)=>{
				self.DispatchE( ON_HIDE );
			});

			this.mc.GotoAndPlay( "hide" );
			_scrollMaskSet.GotoAndPlay( @"hide" );
		}

		/// <summary>
		/// _nowBtn is set only when a row is hit and is reset to null when a new touch starts, so
		/// these getters are meant to be read after PRESS and before the next touch.
		/// </summary>
		public string getSortText()
		{
			return _nowBtn.getSortText();
		}

		public RuneSortCondition.Condition getSortCondition()
		{
			return _nowBtn.getSortCondition();
		}

			/// <summary>
			/// Copies the current selection back into the menu data by matching label text, so a
			/// later init with the same data shows the same row checked; every entry with that
			/// label is marked.
			/// </summary>
			public void ChangeChecked()
			{
				foreach(var pd in  _pullDownDataArr)
				{
					if(pd.str == _nowBtn.getSortText())
					{
						pd.isCheck = true;
					}else
					{
						pd.isCheck = false;
					}
				}

				_nowBtn.setIsCheck(true);
			}

		/// <summary>
		/// Example: with _target.y at 0, the row at 623 (i = 7) has yMin 623, which exceeds
		/// VISIBLE_MIN 546, so it is hidden.
		/// </summary>
		private void _checkShowcaseVisible(){
			var len = _btnArr.Length;
			for(int i = 0; i < len; i++){
				var unit = _btnArr[i];
				if(unit != null){

					var yMin = unit.getY() + _target.y;
					var yMax = unit.getY() + BTN_H + _target.y;
					if(yMin > VISIBLE_MIN || yMax < VISIBLE_MAX){
						unit.setVisible( false );
					}else{
						unit.setVisible( true );
					}
				}
			}
		}

		/// <summary>
		/// Resets the touch flags and removes every input and frame handler. It then either starts
		/// a new swipe at once, which is how momentum scrolling is interrupted, or waits for the
		/// next press on the base button.
		/// </summary>
		private void _setSwipe( bool shouldStartSwipeImmeidately = false ){

				var self = this;
			_anyPressed = false;
			_isPressBtn = false;
			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_btnBase.ClearEH( LwfButtonEvent.PRESS );
			_btnBase.ClearEH( LwfButtonEvent.RELEASE );
			_btnBase.ClearEH( LwfButtonEvent.ROLL_OUT );

			if(shouldStartSwipeImmeidately){
				self._startSwipe();
			}else{

			_btnBase.AddEH( LwfButtonEvent.PRESS , () => {
						self._startSwipe();
			} );
		}
		}

		private void _startSwipe(){

			// Refreshes touch scaling before touchX and touchY are read as the start point.
			initTouchScale();

			_btnBase.ClearEH( LwfButtonEvent.PRESS );

			// init eh.
			_nowBtn = null;

			// set param.
			_firstX = touchX;
			_firstY = touchY;
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeY = _firstY;
			_beforeTargetY = _target.y;

			// set release.
			var self = this;
			_btnBase.AddEH( LwfButtonEvent.RELEASE , () => {
					self._endSwipe ();
			} );

			_btnBase.AddEH( LwfButtonEvent.ROLL_OUT , () => {
					self._endSwipe (); 
			} );

			// eh.
			if(_isMustSwipe){
				// While the tap-or-hold window is open, each frame goes straight to _checkSwipe.
				// After that, positions are sampled only when the touch moves or 0.3 s have
				// passed, shifting the newest sample into slot 1 and the previous one into slot 0.
				mc.AddEH( LwfEvent.ENTER_FRAME , () => {
					var x = touchX;
					var y = touchY;
					var time = Time.time;

					if (_t0 != 0) {
						self._checkSwipe ();
					} else {
						if (_pX1 != x || _pY1 != y || time - _t1 > 0.3f) {
							_t1 = time;
							_pX0 = _pX1;
							_pX1 = x;
							_pY0 = _pY1;
							_pY1 = y;
							self._checkSwipe ();
						}
					}

				} );
			}
		}

		/// <summary>
		/// Hit-tests the touch start point, not the current point, against each row and takes the
		/// first match.
		/// </summary>
		private void _checkBtnPush(){
			var len = _btnArr.Length;
			{
				for(int i = 0; i < len; i++){

					var btn = _btnArr[i];

					var size = btn.getSize();

					// Row bounds are local to the target, so the target's scroll offset plus the
					// fixed offsets move them into touch space.
					var btnMinX = size.getMinX() + _target.x + _pointPlusX + getMcPoint().x;
					var btnMaxX = size.getMaxX() + _target.x + _pointPlusX + getMcPoint().x;
					var btnMinY = size.getMinY() + _target.y + _pointPlusY + getMcPoint().y;
					var btnMaxY = size.getMaxY() + _target.y + _pointPlusY + getMcPoint().y;

					if( _firstX >= btnMinX && _firstX <= btnMaxX && _firstY >= btnMinY && _firstY <= btnMaxY){
						_nowBtn = btn;
						_isPressBtn = true;
						_anyPressed = true;
						OnTap (); 
						break;
					}
				}
			}
		}

		private void _allBtnReset(){
			var len = _btnArr.Length;
			{
				for(int i = 0; i < len; i++){
					var btn = _btnArr[i];
					btn.setIsCheck( false );
				}
			}
		}

		private void _checkSwipe(){

			if(_btnsH <= 0){return;} // there is no need to swipe.

			var x = touchX;
			var y = touchY;

			// While _t0 is set, a finger held within DragStartThreshold of its start for more than
			// 0.3 s counts as a press on the row under it. Moving further first turns the touch
			// into a drag with no row hit.
			if (_t0 != 0) {
				var v = new Vector2 (x - _firstX, y - _firstY);
				var dis = v.magnitude;
				if (dis < ScreenParameters.DragStartThreshold) {
					if (Time.time - _t0 > 0.3f) {
						_t0 = 0;
						_checkBtnPush ();
					}else{
						return;
					}
				} else {
					_t0=0f;
				}
			}

			// fix position.
			if(_anyPressed == true){
				y = _beforeY;
			}

			// move target.
			_target.y -= _isMustSwipe ? (_beforeY - y) : 0f;

			// fix.
			if(_target.y < -_btnsH){
				_target.y = -_btnsH;
			}else
			if(_target.y > TARGET_Y){
				_target.y = TARGET_Y;
			}

			// move paperEdge.
			var moveBe = _target.y - _beforeTargetY;
			_paperEdge.setMove( moveBe );

			// set before position.
			_beforeY = y;
			_beforeTargetY = _target.y;

			// check showcaseVisible.
			_checkShowcaseVisible();

			_checkBtnPushing();
		}

		/// <summary>
		/// Cancels the press once the latest sampled touch point leaves the pressed row's bounds;
		/// the row stays in _nowBtn but is not selected on release.
		/// </summary>
		private void _checkBtnPushing(){
			if(_nowBtn == null){return;}



			if(_isPressBtn){
				var size = _nowBtn.getSize();

					var btnMinX = size.getMinX() + _target.x + _pointPlusX + getMcPoint().x;
					var btnMaxX = size.getMaxX() + _target.x + _pointPlusX + getMcPoint().x;
					var btnMinY = size.getMinY() + _target.y + _pointPlusY + getMcPoint().y;
					var btnMaxY = size.getMaxY() + _target.y + _pointPlusY + getMcPoint().y;


					if( _pX1 < btnMinX || _pX1 > btnMaxX || _pY1 < btnMinY || _pY1 > btnMaxY){
					_isPressBtn = false;
				}
			}
		}

		private void _endSwipe(){

			var self = this;

			_checkShowcaseVisible();

			var x = touchX;
			var y = touchY;

			// A release inside the tap window with little movement is hit-tested right away. This
			// covers taps too short for the 0.3 s hold check, and lists that have no per-frame
			// handler.
			if (_t0 != 0) {
				var v = new Vector2 (x - _firstX, y - _firstY);
				var dis = v.magnitude;
				if (dis < ScreenParameters.DragStartThreshold) {
					_checkBtnPush ();
					_checkBtnPushing ();
				}
				_t0 = 0;
			}

			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_btnBase.ClearEH( LwfButtonEvent.RELEASE );
			_btnBase.ClearEH( LwfButtonEvent.ROLL_OUT );

			// Vertical drift from the touch start; a press counts as a tap only when this is under
			// 1 in either direction.
			var dis2 = _firstY - y;

			var isNotMove = false;
			if(_isPressBtn && dis2 < 1f && dis2 > -1f){
				isNotMove = true;
							_onPress();
				_setSwipe();
			}

			if(isNotMove == false){

				// check power.
				_movePower = _isMustSwipe ? (_pY1 - _pY0) : 0f;
							if(_movePower < 1f && _movePower > -1f || _btnsH <= 0){
					_setSwipe();
				}else{

								// A new press during inertia restarts the swipe at once, and
								// _setSwipe removes the inertia handler.
								_btnBase.AddEH( LwfButtonEvent.PRESS , () => {
									_setSwipe (true);
								} );

					mc.AddEH( LwfEvent.ENTER_FRAME , () => {
						self._lastMoveSwipe();
					} );
				}
			}
		}

		private void _lastMoveSwipe(){

			// move power.
			_movePower *= 0.8f;
			var beC = _target.y;
			_target.y += _movePower;

			// stop swipe by power.
			if(_movePower < 1f && _movePower > -1f){
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe();
			}

			// stop swipe by target.
			if(_target.y < -_btnsH ){
				_target.y = -_btnsH;
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe();
			}else
			if(_target.y > TARGET_Y){
				_target.y = TARGET_Y;
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe();
			}

			// move plaperEdge.
			_paperEdge.setMove( _target.y - beC );

			// check showcaseVisible.
			_checkShowcaseVisible();
		}
		#endregion

		#region finalize
		/// <summary>
		/// Rows are detached under the same "unit"+i names that init gave them.
		/// </summary>
		public override void finalize(){

			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_btnBase.ClearEH( LwfButtonEvent.PRESS );
			_btnBase.ClearEH( LwfButtonEvent.RELEASE );
			_btnBase.ClearEH( LwfButtonEvent.ROLL_OUT );

			var len = _btnArr.Length;
			for(int i = 0; i < len; i++){
				var btn = _btnArr[i];
				btn.finalize();
				_target.DetachMovie( "unit"+i );
				btn = null;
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
		#endregion
	}
}
