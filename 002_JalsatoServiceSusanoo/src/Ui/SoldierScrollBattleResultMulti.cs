/*
 * Shows a horizontally scrollable grid of the units a player used: lords first, then soldiers,
 * then an optional union flag, packed two per column. init builds the cells, decides whether the
 * content is wide enough to need swiping and plays the "show" animation; its ON_SHOW event arms
 * the press handler. A press starts a swipe that drags _target with the finger, clamped between
 * -_btnsW and TARGET_X. A release with a step of at least one unit hands off to a decaying glide.
 * Every shift of _target is passed to _paperEdge and followed by a visibility pass over the cells.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using System;
	using UnityEngine;
	using LWF;
	
	//戦績　使用兵　　　
	internal class SoldierScrollBattleResultMulti: ViewBase
	{
		private Movie _target;
		private ListEx<UnitSoldierScrollBattleResultMulti> _btnArr;
		private UnitSoldierScrollBattleResultMulti _nowBtn;
		private Button _btnBase;
		private Movie _scrollMaskSet;
		private PaperEdgeCol _paperEdge;
		
		/// <summary>
		/// The leftmost allowed _target.x is -_btnsW; a value of zero or below disables dragging in
		/// _checkSwipe.
		/// </summary>
		private float _btnsW;
		private float _firstX;
		private float _firstY;
		private float _beforeX  ;
		private float _beforeTargetX  ;
		/// <summary>
		/// The last sampled horizontal finger step at release, then the per-frame glide speed, cut
		/// to 80% each frame.
		/// </summary>
		private float _movePower;
		private bool _isMustSwipe  ;
		private bool _anyPressed  ;
		
		private string LINKAGE_UNIT = "_battleResultMulti__soldierScroll_unitUseSoldier";
		
		/**1ユニット右の間隔*/
		private int DISTANCE_X = 2;
		/**1ユニットの大きさ*/
		private int BTN_W = 77;
		
		/**1ユニット下の間隔*/
		private int DISTANCE_Y = 7;
		/**1ユニットの大きさ*/
		private int BTN_H = 95;
		
		/**動き始める位置*/
		private float TARGET_X = -159;
		/**一度に見える範囲*/
		private float SHOW_AREA_W = 380;

		private float VISIBLE_MAX = -273;
		private float VISIBLE_MIN = 195;
		
		/// <summary>
		/// _t0 is the press time while the press is not yet confirmed as a drag, and 0 afterwards;
		/// _t1 and _pX0/_pX1 (_pY0/_pY1) are the time and the previous and current finger samples.
		/// </summary>
		private float _t0;
		private float _t1;
		private float _pX0  ;
		private float _pY0  ;
		private float _pX1;
		private float _pY1;
		
		private string ON_SHOW = "onShowSoldierScrollBattleResultMulti";

		public SoldierScrollBattleResultMulti(Movie mc): base(mc)
		{
			this._btnBase = (Button) ButtonSearcher.search(this.mc, "btnBase");
			
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			
			this._target = (Movie)this._scrollMaskSet.SearchMovieInstance("target", true);

			this._paperEdge = new PaperEdgeCol((Movie)this._scrollMaskSet.SearchMovieInstance("paperEdge", true),
				new ListEx<float> {208, 227.35f, 208, 227.35f, 208 ,227.35f},
				new ListEx<float> {227.35f, 208, 227.35f, 208, 227.35f ,208},
				1306.05f);
			
		}
		
		
		/// <summary>
		/// Cell k sits at column k/2, row k%2: x = 79 × (k/2), y = 102 × (k%2). With two lords and
		/// three soldiers, the soldiers take indices 2–4, so index 4 lands at x 158, y 0; a union
		/// flag would take index 5 at x 158, y 102.
		/// </summary>
		public void init(ListEx<SoldierData> lordDataArr, ListEx<SoldierData> soldierDataArr, string useUnionFlagName) {
			
			SoldierScrollBattleResultMulti self = this;
			
			this._btnArr = new ListEx<UnitSoldierScrollBattleResultMulti>();
			
			int len = lordDataArr.Length;
			int i = 0;
			for (; i < len; i++)
			{
				SoldierData lData = lordDataArr[i];
				this._target.AttachMovie(self.LINKAGE_UNIT, "unit"+i, -1, false, null,
				(Movie _mc) => 
				{
					UnitSoldierScrollBattleResultMulti unitSoldierScrollBattleResultMulti=  new UnitSoldierScrollBattleResultMulti(_mc);
					unitSoldierScrollBattleResultMulti.init("lord", lData.getName(), lData.getLv(), lData.getNum());
					unitSoldierScrollBattleResultMulti.setX((self.BTN_W + self.DISTANCE_X) * (float)Math.Floor((float)(i / 2)));
					unitSoldierScrollBattleResultMulti.setY((self.BTN_H + self.DISTANCE_Y) * (float)(i % 2));
					self._btnArr.Add(unitSoldierScrollBattleResultMulti);
				});
			}
			
			
			len = soldierDataArr.Length;
			int j = 0;
			for (; j < len; j++)
			{
				SoldierData sData = soldierDataArr[j];
				int nn = j + i;
				this._target.AttachMovie(self.LINKAGE_UNIT, "unit"+nn, -1, false, null,
				(Movie _mc) => 
				{
					UnitSoldierScrollBattleResultMulti unitSoldierScrollBattleResultMulti=  new UnitSoldierScrollBattleResultMulti(_mc);
					unitSoldierScrollBattleResultMulti.init("soldier", sData.getName(), sData.getLv(), sData.getNum());
					unitSoldierScrollBattleResultMulti.setX((self.BTN_W + self.DISTANCE_X) * (float)Math.Floor((float)(nn / 2)));
					unitSoldierScrollBattleResultMulti.setY((self.BTN_H + self.DISTANCE_Y) * (float)(nn % 2));
					self._btnArr.Add(unitSoldierScrollBattleResultMulti);
				});
				
				
			}
			
			if (useUnionFlagName != null && useUnionFlagName != String.Empty) {
				int n = i + j;
				this._target.AttachMovie(self.LINKAGE_UNIT, "unit"+n, -1, false, null,
				(Movie _mc) => 
				{
					UnitSoldierScrollBattleResultMulti unitSoldierScrollBattleResultMulti=  new UnitSoldierScrollBattleResultMulti(_mc);
					unitSoldierScrollBattleResultMulti.init("union", useUnionFlagName, 1, 1);
					unitSoldierScrollBattleResultMulti.setX((self.BTN_W + self.DISTANCE_X) * (float)Math.Floor((float)(n / 2)));
					unitSoldierScrollBattleResultMulti.setY((self.BTN_H + self.DISTANCE_Y) * (float)(n % 2));
					self._btnArr.Add(unitSoldierScrollBattleResultMulti);
				});
			}
			
			// Swiping is needed when the column width plus 30 exceeds the 380 view width. With 10
			// cells, 5 columns give 395 and 425 > 380, so _btnsW = 395 − 380 + 159 + 50 = 224 and
			// _target.x ranges from −224 to −159.
			if ((this.DISTANCE_X+this.BTN_W) * (float)Math.Ceiling( (float)this._btnArr.Length / 2.0f ) + 30 > this.SHOW_AREA_W) {
				
				this._btnsW = (this.BTN_W+this.DISTANCE_X) * (float)Math.Ceiling( (float)this._btnArr.Length / 2.0f ) - this.SHOW_AREA_W - this.TARGET_X+50;
				
				this._isMustSwipe = true;
			}else {
				this._isMustSwipe = false;
			}
			
			this.lwfSetEventHandler(this.ON_SHOW, (Movie m, Button b) => { self._onShow(); }); 
			
			this.mc.GotoAndPlay("show");
		}
		
		private void _onShow() {
			this.lwfClearEventHandler(this.ON_SHOW);
			this.mc.Stop();
			
			this._setSwipe();
		}
		
		/// <summary>
		/// A cell is hidden when its left edge in scroll coordinates lies right of VISIBLE_MIN
		/// (195) or its right edge lies left of VISIBLE_MAX (−273); null entries are skipped.
		/// </summary>
		private void _checkShowcaseVisible () {
			int len = this._btnArr.Length;
			for (int i = 0; i < len; i++)
			{
				UnitSoldierScrollBattleResultMulti unit = this._btnArr[i];
				if (unit != null) {
					float xfirst = unit.getX() + this._target.x;
					float xend = unit.getX() + this.BTN_W + this._target.x;
					if (xfirst > this.VISIBLE_MIN || xend < this.VISIBLE_MAX) {
						unit.setVisible(false);
					}else {
						unit.setVisible(true);
					}
				}
			}
		}
		
		/// <summary>
		/// Resets to idle by clearing the frame handler and all three button handlers. It then
		/// either starts a swipe right away, as when a press interrupts a glide, or waits for the
		/// next press.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			SoldierScrollBattleResultMulti self = this;
			
			this._anyPressed =false;
			mc.ClearEH(LwfEvent.ENTER_FRAME); 
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			
			if (shouldStartSwipeImmeidately) {
				self._startSwipe();
			}else {
				this._btnBase.AddEH(LwfButtonEvent.PRESS, () => {
					self._startSwipe();
				});
			}
			
		}
		
		/// <summary>
		/// Records the press position and time as both the start point and the first velocity
		/// samples. The dragging frame handler is added only when _isMustSwipe is set; otherwise
		/// only release and roll-out are listened for.
		/// </summary>
		private void _startSwipe() {
			SoldierScrollBattleResultMulti self = this;
			
			self.initTouchScale();
			self._btnBase.ClearEH(LwfButtonEvent.PRESS);
			
			self._nowBtn= null;
			self._firstX = self.touchX;
			self._firstY = self.touchY;
			self._t0 = self._t1 = Time.time;
			self._pX0 = self._pX1 = self._firstX;
			self._pY0 = self._pY1 = self._firstY;
			self._beforeX = self._firstX;
			self._beforeTargetX = self._target.x;
			
			
			
			this._btnBase.AddEH(LwfButtonEvent.RELEASE, () => {
				self._endSwipe();
			});
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => {
				self._endSwipe();
			});
			
			if (_isMustSwipe) {
				mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					float xx = self.touchX;
					float yy = self.touchY;
					float tt = Time.time;
					if (self._t0 != 0) { // swiping
						self._checkSwipe();
					}
					else if (self._pX1 != xx || self._pY1 != yy || tt - self._t1 > 0.3) {
						self._t1 = tt;
						self._pX0 = self._pX1;
						self._pX1 = xx;
						self._pY0 = self._pY1;
						self._pY1 = yy;
						self._checkSwipe();
					}
				});
			}
			
		}
		
		private void _checkSwipe()
		{
			if(this._btnsW <= 0){
				return;
			}
			float xx = touchX;
			float yy = touchY;
			
			// Until the finger has moved DragStartThreshold from the press point, movement is
			// ignored for up to 0.3 s. Past either limit, _t0 becomes 0 and dragging begins.
			if (_t0 != 0) { // スワイプ開始ずみ
				Vector2 vector2 = new Vector2(xx - this._firstX, yy - this._firstY);
				
				float magnitude = vector2.magnitude;
				
				
				//閾値により指操作がスワイプであると認めない
				//タイマーにより指操作がスワイプであると認めない
				if (magnitude < ScreenParameters.DragStartThreshold) { 
					if (Time.time - _t0 > 0.3) {
						_t0 = 0;
					}else {
						return;
					}
				}else {
					_t0 = 0;
				}
			}
			
			//２重押しに対応のため
			if (_anyPressed) {
				xx = _beforeX;
			}
			
			//必ずスワイプしなければならないならば
			_target.x = _target.x - (_isMustSwipe? (_beforeX - xx): 0);
			
			if (_target.x < -this._btnsW) {
				_target.x = -this._btnsW;
			}else if (this._target.x > this.TARGET_X) {
				_target.x = this.TARGET_X;
			}
			
			float mx = _target.x - _beforeTargetX;
			this._paperEdge.setMove(mx);
			
			_beforeX = xx;
			_beforeTargetX = _target.x;
			
			this._checkShowcaseVisible();
		}
		
		private void _endSwipe()
		{
			this._checkShowcaseVisible();
			
			
			SoldierScrollBattleResultMulti self = this;
			
			float xx = touchX;
			float yy = touchY;
			
			if (_t0 != 0) { 
				Vector2 vector2 = new Vector2(xx - this._firstX,  yy - this._firstY);
				float magnitude = vector2.magnitude;
				
				//閾値により指操作がスワイプでない場合に下記を行なう　今なし
				if (magnitude < ScreenParameters.DragStartThreshold) { 
					
				}
				_t0 = 0;
			}
			
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);	
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			float x = _firstX - touchX;
			_movePower = _isMustSwipe? _pX1 - _pX0 : 0;
			
			// A step under one unit in either direction, no scroll range, or no swiping needed
			// returns straight to idle; otherwise a new press can interrupt the glide.
			if ((_movePower < 1 && _movePower > -1) || _btnsW <= 0 || !_isMustSwipe) { //小さい動きなら終了
				this._setSwipe();
			}else {
				
				this._btnBase.AddEH(LwfButtonEvent.PRESS, () => {
					self._setSwipe(true);
				});
				mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					self._lastMoveSwipe();
				});
			}
		}
		
		
		/// <summary>
		/// Each frame the speed is cut to 80% before it is applied, so a release step of 10 moves
		/// 8, 6.4, 5.12, and so on. The glide stops once the speed is within ±1 or _target hits
		/// either bound, where it is clamped.
		/// </summary>
		private void _lastMoveSwipe() {
			
			this._movePower *= 0.8f;
			
			float oldx = _target.x;
			_target.x += _movePower;
			
			if (_movePower < 1 && _movePower > -1) {
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);	
				this._setSwipe();
			}
			if (_target.x < -this._btnsW) {
				this._target.x = -this._btnsW;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}else if (_target.x > this.TARGET_X) {
				this._target.x = this.TARGET_X;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			
			this._paperEdge.setMove(this._target.x - oldx);
			this._checkShowcaseVisible();
		}
		
		/// <summary>
		/// Clears every handler before detaching the cells, relying on cell i having been attached
		/// as "unit"+i.
		/// </summary>
		public override void finalize()
		{
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);	
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			int len = this._btnArr.Length;
			for (int i = 0; i < len; i++)
			{
				UnitSoldierScrollBattleResultMulti unit = this._btnArr[i];
				unit.finalize();
				
				this._target.DetachMovie("unit"+i);
					
				unit = null;
			}
			this._btnArr = null;
			this._target = null;
			
			this._nowBtn = null;
			
			this._btnBase = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._scrollMaskSet = null;
			
			base.finalize();
		}
	}
}
