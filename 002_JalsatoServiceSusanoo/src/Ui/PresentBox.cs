/*
 * PresentData holds the fields of one present. PresentBox shows a scrolling list of them, with one
 * UnitPresentBox per entry stacked 130 apart under _target. A press on _btnBase starts a touch.
 * While the touch is undecided, the code waits up to 0.3 s for the finger to pass the drag
 * threshold, then either scrolls _target or hit-tests the units. On release, a unit tapped in
 * place dispatches GET_PRESENT; otherwise the list coasts with decaying speed. The owner answers
 * the dispatched events and then calls removeNowPresent or removeAllPresent to update the list.
 */
using LWF;
using TweenLWF;
using UnityEngine;

/// <summary>
/// A read-only record of one present. The constructor sets each field once, and each field has a
/// get-only property. PresentBox hands the record to a unit and passes it back out as the
/// GET_PRESENT payload.
/// </summary>
public class PresentData {
	private uint presentId;
	private string itemType;
	private bool isNew;
	private string itemName;
	private string itemJName;
	private int itemNum;
	private string exp;
	private int numYear;
	private int numMonth;
	private int numDay;
	private bool isNoLimit;
	private int numLimitMinute;

	public PresentData(uint presentId, string itemType, bool isNew, string itemName, string itemJName, int itemNum, string exp, int numYear, int numMonth, int numDay, bool isNoLimit, int numLimitMinute)
	{
		this.presentId = presentId;
		this.itemType = itemType;
		this.isNew = isNew;
		this.itemName = itemName;
		this.itemJName = itemJName;
		this.itemNum = itemNum;
		this.exp = exp;
		this.numYear = numYear;
		this.numMonth = numMonth;
		this.numDay = numDay;
		this.isNoLimit = isNoLimit;
		this.numLimitMinute = numLimitMinute;
	}

	public uint PresentId
	{
		get { return this.presentId; }
	}
	public string ItemType
	{
		get { return this.itemType; }
	}
	public bool IsNew
	{
		get { return this.isNew; }
	}
	public string ItemName
	{
		get { return this.itemName; }
	}
	public string ItemJName
	{
		get { return this.itemJName; }
	}
	public int ItemNum
	{
		get { return this.itemNum; }
	}
	public string Exp
	{
		get { return this.exp; }
	}
	public int NumYear
	{
		get { return this.numYear; }
	}
	public int NumMonth
	{
		get { return this.numMonth; }
	}
	public int NumDay
	{
		get { return this.numDay; }
	}
	public bool IsNoLimit
	{
		get { return this.isNoLimit; }
	}
	public int NumLimitMinute
	{
		get { return this.numLimitMinute; }
	}
}

namespace Jalsato.Service.Susanoo.Ui
{
	internal class PresentBox : ViewBase
	{
		//============================================================
		//定数
		//============================================================
		
		private string LINKAGE_UNIT = "_presentBox_unit";
		private string LINKAGE_NOPRESENT = "_presentBox_noPresent";
		
		//============================================================
		//変数
		//============================================================
		
		private Button _btnBase;
		private Movie _scrollMaskSet;
		private Movie _target;
		/** UnitPresentBoxの配列 */
		private ListEx<UnitPresentBox> _btnArr;
		/** 現在タッチしているボタン */
		private UnitPresentBox _nowBtn;
		private PaperEdgeRow _paperEdge;
		private ScrollBarRow _scrollBar;
		/** プレゼントがない場合にでるmc */
		private Movie _noPresent;
		
		private SubButton _btnAllGet;
		private SubButton _btnReload;

		private Movie _exp;

		/// <summary>
		/// DISTANCE has no initializer and is not assigned in this class, so it is 0, and each slot
		/// is BTN_H, 130, tall.
		/// </summary>
		private float DISTANCE;//ボタン間の距離
		private float BTN_H = 130f;//ボタンの高さ

		/// <summary>
		/// TARGET_Y is both the resting y of _target and the upper clamp of its scroll range; the
		/// lower clamp is -_btnsH.
		/// </summary>
		private float TARGET_Y = 75f;//targetが初期位置になる
		private float SHOW_AREA_H = 488f;//スクロールして見れる領域の高さ y=-247~240
		/// <summary>
		/// _checkShowcaseVisible compares a unit's top and bottom edges, offset by _target.y,
		/// against these two bounds.
		/// </summary>
		private float VISIBLE_MAX = -73f;//unitPresentBoxが見える最大彼差 その値以下に行くと消える
		private float VISIBLE_MIN = 548f;//unitPresentBoxが見える最小彼差 その値以上に行くと消える
		/// <summary>
		/// The amount _target may scroll below zero. For 5 units it is 130*5 - 488 - 75 + 15 = 102,
		/// so _target.y ranges from -102 to 75.
		/// </summary>
		private float _btnsH;//全てのボタンの高さ

		private float _firstX;
		private float _firstY;
		private float _beforeY;//ボタンのタッチする度に更新
		private float _beforeTargetY;//_targetのy座標をタッチする度に更新
		/// <summary>
		/// During a drag this is the per-frame change in _target.y. After release it is the fling
		/// speed that _lastMoveSwipe decays.
		/// </summary>
		private float _movePower;//ボタンを離すときにかかる力

		private bool _isPressBtn;//プレスボタンが入っているか

		private bool _isMustSwipe;//スワイプする必要があるか

		private bool _anyPressed;//いずれのボタンが押されているか

		private bool _isTablet;

		private float _width;
		private float _height;

		private float _pointPlusX;
		private float _pointPlusY;

		/// <summary>
		/// _t0 is nonzero while a touch is still undecided between tap and drag, and 0 once
		/// decided. _t1, _pX0/_pX1 and _pY0/_pY1 hold the two latest touch samples.
		/// </summary>
		private float _t0;
		private float _t1;
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;

		//============================================================
		//コンストラクタ
		//============================================================

		public PresentBox(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnBase = ButtonSearcher.search(this.mc, "btnBase");
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			this._target = this._scrollMaskSet.SearchMovieInstance("target", true);
			this._paperEdge = new PaperEdgeRow(this._scrollMaskSet.SearchMovieInstance("paperEdge", true), new ListEx<float>(){
				177.35f, 155.35f, 177.35f, 155.35f
			}, new ListEx<float>(){
				177.35f, 155.35f, 177.35f, 155.35f
			}, 665.4f);
			this._scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar", true), 472, 10);

			this._btnAllGet = new SubButton(this.mc.SearchMovieInstance("btnAllGetPresentBox", true));
			this._btnReload = new SubButton(this.mc.SearchMovieInstance("btnReloadPresentBox", true));
			
			this._exp = this.mc.SearchMovieInstance("exp", true);
			
			_width = width;
			_height = height;

			this._isTablet = isTablet;

			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}

		public LWF.Point getMcPoint()
		{
			return new LWF.Point(-437,-258);
		}
		
		//============================================================
		//初期化
		//============================================================

		/**
		 * 初期化
		 */
		public void init(ListEx<PresentData> presentDataArr, bool isWaitingResponse = false)
		{
			var self = this;

			this._btnArr = new ListEx<UnitPresentBox>();

			var arrNum = presentDataArr.Length;
			for (var i = 0; i < arrNum; i++)
			{
				var pData = presentDataArr[i];
				// The unit's index i also forms its instance name, so "unit" + getID() later finds
				// the movie for DetachMovie.
				this._target.AttachMovie(this.LINKAGE_UNIT, "unit"+i, -1, false, null, (a)=>{
					var unitPresentBox = new UnitPresentBox(a);
					unitPresentBox.init(i, pData);
					unitPresentBox.setY((self.BTN_H + self.DISTANCE)*i);
					self._btnArr.Add(unitPresentBox);
				});
			}

			// Adds the view's position and half the screen size, so unit bounds measured inside
			// _target can be compared with touchX and touchY.
			this._pointPlusX = mc.x + MathEx.Floor(this._width/2);
			this._pointPlusY = mc.y + MathEx.Floor(this._height/2);

			// The 15 is a margin: 3 units need 405, which fits in 488, while 4 units need 535 and
			// must be swiped.
			if ((this.DISTANCE + this.BTN_H) * arrNum + 15 > this.SHOW_AREA_H)
			{
				this._btnsH = (this.BTN_H + this.DISTANCE)*arrNum - this.SHOW_AREA_H - this.TARGET_Y + 15;
				this._isMustSwipe = true;
			}
			else
			{
				this._isMustSwipe = false;
			}

			if (arrNum > 0)
			{
				this._setSwipe ();

				this._btnAllGet.ClearEH(SubButton.PRESS);
				this._btnAllGet.AddEH(SubButton.PRESS, ()=>{self._allGet();});
				this._btnAllGet.init();
				this._btnAllGet.enable();
				this._btnAllGet.setVisible(true);

				this._scrollBar.setVisible(false);//最初は見せない
				// The scroll bar is sized for the whole list at the top position but stays hidden
				// until a drag updates it.
				this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * arrNum, this.TARGET_Y, this.TARGET_Y);
			}
			else
			{
				// While a response is pending, an empty list does not attach the "no present"
				// placeholder.
				if (!isWaitingResponse){
					this.mc.AttachMovie(this.LINKAGE_NOPRESENT, "noPresent", -1, false);
				}
				this._btnAllGet.disable();
				this._btnAllGet.setVisible(false);
				this._scrollBar.setVisible(false);
			}

			this._btnReload.ClearEH(SubButton.PRESS);
			this._btnReload.AddEH(SubButton.PRESS, ()=>{self._reload();});
			this._btnReload.init();

			// Shows the "over" or "def" frame of _exp, depending on whether the user data reports
			// more presents.
			setExpOver100(AnimalMain.Instance.UserData.HasMorePresent());
		}

		public void setExpOver100(bool isOver)
		{
			var label = isOver ? "over" : "def";
			this._exp.GotoAndStop(label);
		}
		
		public void initAllGetButton()
		{
			this._btnAllGet.init();
		}

		private void _reload()
		{
			this.DispatchE(PresentBoxEvent.RELOAD);
		}


		/// <summary>
		/// Returns to the idle state by dropping every touch handler. With true it starts a new
		/// touch at once, which lets a press during a coast catch the list. Otherwise it waits for
		/// the next PRESS.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			var self = this;
			this._anyPressed = false;
			this._isPressBtn = false;

			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			if (shouldStartSwipeImmeidately){
				self._startSwipe();
				return;
			}

			this._btnBase.AddEH(LwfButtonEvent.PRESS, () => {
				self._startSwipe();
			});
		}

		/// <summary>
		/// Hides units outside the visible band. For example, a unit at y 520 with _target.y 75 has
		/// its top at 595, which is above 548, so it is hidden.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			int length = this._btnArr.Length;
			for (int i = 0; i < length; ++i)
			{
				UnitPresentBox btn = this._btnArr[i];
				if (btn == null)
				{ continue; }
				
				float y1 = btn.getY() + _target.y;
				float y2 = btn.getY() + this.BTN_H + _target.y;
				if (y1 > this.VISIBLE_MIN || y2 < this.VISIBLE_MAX) 
				{
					btn.setVisible(false);
					continue;
				}
				btn.setVisible(true);
			}
		}
		
		private void _startSwipe()
		{
			this.initTouchScale();

			// Removes PRESS so that only one touch sequence runs. Both RELEASE and ROLL_OUT end
			// that sequence.
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._nowBtn = null;
			this._firstX = touchX;
			this._firstY = touchY;
			
			// Stamping _t0 with the current time marks the touch as undecided, and both samples
			// start at the first touch point.
			this._t0 = this._t1 = Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;

			
			this._beforeY = this._firstY;
			this._beforeTargetY = this._target.y;
			this._movePower = 0;
			
			var self = this;
			
			this._btnBase.AddEH(LwfButtonEvent.RELEASE, () => {self._endSwipe();});
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => {self._endSwipe();});
			
			// The per-frame check runs only for lists that need swiping. For shorter lists,
			// _endSwipe resolves a tap.
			if (this._isMustSwipe)
			{
				this.mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					var l = this.touchX;
					var t = this.touchY;
					var time = Time.time;
					
					// スワイプもWinチェックも毎フレーム行うと、フォーマット外の端末に影響が出るため、
					// ここでスワイプチェックをだけ間引く。（クリック処理は毎フレームとる。）
					if (this._t0 != 0) {
						// スワイプの判断がついていないので、スワイプしているかチェックする。
						this._checkSwipe();
					}
					else if (this._pX1 != l || this._pY1 != t || (time - this._t1 > 0.3f)) {
						// Shifts the older sample out whenever the finger moves or 0.3 s passes,
						// so _pY1 - _pY0 is the most recent movement.
						this._t1 = time;
						
						this._pX0 = this._pX1;
						this._pX1 = l;
						this._pY0 = this._pY1;
						this._pY1 = t;
						this._checkSwipe();
					}
				});
			}
		}

		/// <summary>
		/// Hit-tests the first touch point against each unit's bounds, moved by _target and
		/// _pointPlusX/_pointPlusY.
		/// </summary>
		private void _checkBtnPush()
		{
			//押した初期位置に、どのbtnがあるのか判定
			var length = this._btnArr.Length;
			for (var i = 0; i < length; i++)
			{
				var btn = this._btnArr[i];
				var btnSize = btn.getBtnSize();
				var btnMinX = btnSize.getMinX() + this._target.x + this._pointPlusX;
				var btnMaxX = btnSize.getMaxX() + this._target.x + this._pointPlusX;
				var btnMinY = btnSize.getMinY() + this._target.y + this._pointPlusY;
				var btnMaxY = btnSize.getMaxY() + this._target.y + this._pointPlusY;

				if (this._firstX >= btnMinX && this._firstX <= btnMaxX &&
				    this._firstY >= btnMinY && this._firstY <= btnMaxY)
				{
					// The first unit that matches wins. Setting _anyPressed freezes scrolling for
					// the rest of this touch.
					this._nowBtn = btn;
					this._nowBtn.press();
					this._isPressBtn = true;
					this._anyPressed = true;
					this.OnTap();
					break;
				}
			}
		}

		private void _checkSwipe()
		{
			var tX = this.touchX;
			var tY = this.touchY;
			if (this._t0 != 0)
			{
				var moveVec = new Vector2(tX - _firstX, tY - _firstY);
				var dragDist = moveVec.magnitude;
				// Under the drag threshold, the code waits up to 0.3 s and then treats the touch
				// as a tap. Past the threshold it becomes a drag, and no hit test runs, so a drag
				// never presses a unit.
				if (dragDist < ScreenParameters.DragStartThreshold)
				{
					if ((Time.time - this._t0) > 0.3f)
					{
						// ドラッグ待ちタイムアウト。単純な処理
						this._t0 = 0;
						this._checkBtnPush();
					}
					else
					{
						return; // ドラッグ待ち中
					}
				}
				else
				{
					this._t0 = 0;
				}
			}

			if (this._anyPressed)
			{
				// While a unit is pressed, the move uses the previous y, so the scroll change is
				// 0.
				tY = this._beforeY;
			}
			// The list follows the finger: a finger moving 12 down raises _target.y by 12.
			this._target.y -= this._isMustSwipe ? (this._beforeY - tY) : 0;

			// Clamps to [-_btnsH, TARGET_Y] so the list cannot scroll past either end.
			if (this._target.y < -this._btnsH)
			{
				this._target.y = -this._btnsH;
			}
			else if (this._target.y > this.TARGET_Y)
			{
				this._target.y = this.TARGET_Y;
			}

			this._movePower = this._target.y - this._beforeTargetY;
			// The edge effect receives the movement truncated to an int.
			this._paperEdge.setMove((int)this._movePower);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * this._btnArr.Length, this.TARGET_Y, this._target.y);

			this._beforeY = tY;
			this._beforeTargetY = this._target.y;
			
			this._checkBtnPushing();
		}

		//押しっぱなしのボタンが画面外に出たり入ったりしたときの処理
		private void _checkBtnPushing()
		{
			//押されているボタンがない場合はスルー
			if (this._nowBtn == null)
			{ return; }
			
			//今押しているボタンの座標取得
			if (this._isPressBtn)
			{
				// Releases the pressed unit once the latest touch sample leaves its current
				// bounds, so sliding off a unit cancels the press.
				var btnSize = this._nowBtn.getBtnSize();
				var btnMinX = btnSize.getMinX() + this._target.x + this._pointPlusX;
				var btnMaxX = btnSize.getMaxX() + this._target.x + this._pointPlusX;
				var btnMinY = btnSize.getMinY() + this._target.y + this._pointPlusY;
				var btnMaxY = btnSize.getMaxY() + this._target.y + this._pointPlusY;

				//今押しているボタンが画面外に出たかどうか
				if (this._pX1 < btnMinX || 
				    this._pX1 > btnMaxX ||
				    this._pY1 < btnMinY ||
				    this._pY1 > btnMaxY)
				{
					this._isPressBtn = false;
					this._nowBtn.release();
					this._nowBtn = null;
				}
			}
		}
		
		/// <summary>
		/// Finishes a touch by resolving a possible tap, removing the move and release handlers,
		/// and then either dispatching a press or starting a coast.
		/// </summary>
		private void _endSwipe()
		{
			var self = this;
			var tX = this.touchX;
			var tY = this.touchY;
			
			if (this._t0 != 0)
			{
				var moveVec = new Vector2(tX - _firstX, tY - _firstY);
				var dragDist = moveVec.magnitude;
				if (dragDist < ScreenParameters.DragStartThreshold)
				{
					// use forced check.
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				this._t0 = 0;
			}

			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			var dragDistY = this._firstY - tY;
			bool skipLastMove = false;

			if (this._isPressBtn)
			{
				// A press counts only if vertical movement from the first touch is under 1. It
				// then dispatches, and coasting is skipped.
				if (dragDistY < 1f && dragDistY > -1f)
				{
					skipLastMove = true;
					this._onPress();
				}
				else
				{
					this._nowBtn.release();
				}
			}

			if (!skipLastMove)
			{
				// The fling speed is the last sampled finger movement. For example, samples at y
				// 300 then 320 give a speed of 20.
				this._movePower = this._isMustSwipe ? (this._pY1 - this._pY0) : 0;
				
				// Stops at once for slow flings, for lists with nothing to scroll, or for lists
				// that fit on screen.
				if (this._movePower < 1 && this._movePower > -1 || this._btnsH <= 0 || !this._isMustSwipe)
				{
					//動いてる量が才程小さい場合は動きを止める。
					this._setSwipe(false);
				}
				else
				{
					// A press during the coast restarts swiping immediately. _setSwipe first
					// clears ENTER_FRAME, which stops the coast.
					this._btnBase.AddEH(LwfButtonEvent.PRESS, () => {
						self._setSwipe(true);
					});
					
					
					this.mc.AddEH(LwfEvent.ENTER_FRAME, () => {
						self._lastMoveSwipe();
					});
				}
			}
		}

		/// <summary>
		/// The speed decays by 0.8 each frame before it is applied. A speed of 20 drops below 1 on
		/// the 14th frame, about 0.88, and that last step is still applied before stopping.
		/// </summary>
		private void _lastMoveSwipe()
		{
			this._movePower *= 0.8f;
			
			var beforeY = this._target.y;
			this._target.y += this._movePower;
			
			if (this._movePower < 1 && this._movePower > -1)
			{
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			
			// Reaching either end snaps to the limit and ends the coast.
			if (this._target.y < -this._btnsH)
			{
				this._target.y = -this._btnsH;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			else if (this._target.y > this.TARGET_Y)
			{
				this._target.y = this.TARGET_Y;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			
			this._paperEdge.setMove(this._target.y - beforeY);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * this._btnArr.Length, this.TARGET_Y, this._target.y);
		}
		
		/// <summary>
		/// _nowBtn is kept after dispatch so removeNowPresent can find the unit. The next touch's
		/// _startSwipe clears it.
		/// </summary>
		private void _onPress()
		{
			this._nowBtn.release();
			this.DispatchEventE(PresentBoxEvent.GET_PRESENT, this._nowBtn.getPresentData());
		}

		/// <summary>
		/// Removes the unit in _nowBtn, slides every later unit up one slot, and recomputes the
		/// scroll range. It must be called before another touch starts, or no unit matches.
		/// </summary>
		public void removeNowPresent()
		{
			var self = this;
			var length = this._btnArr.Length;
			var isRemoved = false;
			for (var i = 0; i < length; i++)
			{
				var unit = this._btnArr[i];
				if (unit == null)
				{ continue; }
				
				if (this._nowBtn != null && unit.getID() == _nowBtn.getID())
				{
					var id = unit.getID();
					unit.finalize();
					this._target.DetachMovie("unit" + id);
					unit = null;
					this._nowBtn = null;
					// Decrementing i makes the loop revisit this index, which now holds the next
					// unit.
					this._btnArr.RemoveAt(i);
					length = this._btnArr.Length;
					i--;
					isRemoved = true;
				}

				if (isRemoved && unit != null)
				{
					// Only units after the removed one get here, each moving up by 130. When a
					// tween completes, the scroll bar is refreshed.
					var nextY = unit.getY() - this.BTN_H - this.DISTANCE;
					unit.AddTween().Y(nextY).Duration(5).OnComplete((_)=>{self._setScrollBar();}).Start();
				}
			}

			if ((this.DISTANCE + this.BTN_H) * length + 15 > this.SHOW_AREA_H)
			{
				this._btnsH = (this.BTN_H + this.DISTANCE)*length - this.SHOW_AREA_H - this.TARGET_Y + 15;
				this._isMustSwipe = true;
			}
			else
			{
				this._isMustSwipe = false;
				// Once the list fits on screen, _target tweens back to its resting y.
				LWFTween.AddTween(_target).Y(TARGET_Y).Duration(5).Start();
			}

			if (length > 0)
			{
				this._setSwipe(false);
				
				this._btnAllGet.ClearEH(SubButton.PRESS);
				this._btnAllGet.AddEH(SubButton.PRESS, ()=>{self._allGet();});
				this._btnAllGet.init();
				this._btnAllGet.enable();
				this._btnAllGet.setVisible(true);
			}
			else
			{
				this.mc.AttachMovie(this.LINKAGE_NOPRESENT, "noPresent", -1, false);
				this._btnAllGet.ClearEH(SubButton.PRESS);
				this._btnAllGet.disable();
				this._btnAllGet.setVisible(false);
			}
		}

		/**
		 * スクロールバー
		 */
		private void _setScrollBar()
		{
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * this._btnArr.Length, this.TARGET_Y, this._target.y);
		}

		/**
		 * プレゼント一括受け取り
		 */
		private void _allGet()
		{
			this.DispatchE(PresentBoxEvent.GET_ALL);
		}

		/// <summary>
		/// Detaches every unit and scrolls back to the top. The placeholder appears only when
		/// hasMorePresent is false.
		/// </summary>
		public void removeAllPresent(bool hasMorePresent)
		{
			var length = this._btnArr.Length;
			for (var i = 0; i < length; i++)
			{
				var unit = this._btnArr[i];
				unit.finalize();
				this._target.DetachMovie("unit" + unit.getID());
				unit = null;
			}
			this._btnArr = new ListEx<UnitPresentBox>();
			this._target.y = this.TARGET_Y;
			
			if (!hasMorePresent)
			{
				this.mc.AttachMovie(this.LINKAGE_NOPRESENT, "noPresent", -1, false);
			}

			this._btnAllGet.ClearEH(SubButton.PRESS);
			this._btnAllGet.disable();
			this._btnAllGet.setVisible(false);
			this._setScrollBar();
		}
		
		//============================================================
		//終了処理
		//============================================================
		
		public override void finalize()
		{
			// Drops all touch handlers before detaching units, so no callback runs on a finalized
			// unit.
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			var length = this._btnArr.Length;
			for (var i = 0; i < length; i++)
			{
				var unit = this._btnArr[i];
				unit.finalize();
				this._target.DetachMovie("unit" + unit.getID());
				unit = null;
			}
			
			this._btnArr = null;
			this._target = null;
			this._nowBtn = null;
			this._btnBase = null;
			
			this._paperEdge.finalize();
			this._paperEdge = null;
			
			this._scrollMaskSet = null;
			
			this._scrollBar.finalize();
			this._scrollBar = null;
			
			base.finalize();
		}
	}}
