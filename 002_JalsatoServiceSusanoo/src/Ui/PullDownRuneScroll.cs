/*
 * Builds a vertically scrollable list of sort-option rows inside a masked target movie, and turns
 * touches into taps on a row or drags and flings of the list. init attaches one row per menu entry
 * and plays the show animation; when its end event fires, _setSwipe arms a PRESS handler on the
 * base button. A press runs _startSwipe, which feeds touch samples each frame into _checkSwipe
 * until release or roll-out calls _endSwipe. _endSwipe either confirms a tap and dispatches PRESS,
 * or starts the _lastMoveSwipe friction loop. close plays the hide animation and dispatches
 * ON_HIDE once the target tween ends.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
using LWF;
using UnityEngine;
using TweenLWF;

internal class PullDownRuneScroll : ViewBase
{
	/// <summary>
	/// Library linkage name of the row movie, attached once per menu entry.
	/// </summary>
	private string LINKAGE_UNIT = "_runeRuneScroll__pullDown_pullDownUnit";
	/// <summary>
	/// The row pitch is BTN_H + DISTANCE = 89, so row i sits at y = 89 * i inside the target.
	/// </summary>
	private float DISTANCE = 12f;	// 移動したあとの値 後で加算するのを忘れずに
	private float BTN_H = 77f;	// 移動したあとの値 後で加算するのを忘れずに
	/// <summary>
	/// target.y is always clamped between -_btnsH (fully scrolled) and this top value.
	/// </summary>
	private float TARGET_Y = 43f;	// 一番上の座標
	private float SHOH_AREA_H = 392f;
	
	/// <summary>
	/// A row is hidden when its bottom, offset by target.y, is above VISIBLE_MAX or its top is
	/// below VISIBLE_MIN.
	/// </summary>
	private float VISIBLE_MAX = -62f;	// 上から見えなくなる臨界点
	private float VISIBLE_MIN = 423f;	// 下から見えなくなる臨界点

	private Button _btnBase;

	private ListEx<PullDownRuneScrollMenu> _pullDownDataArr;

	private Movie _scrollMaskSet;
	private Movie _target;
	private ListEx<UnitPullDownRuneScroll> _btnArr;
	/// <summary>
	/// The row hit by the current gesture; _startSwipe resets it to null at every new press.
	/// </summary>
	private UnitPullDownRuneScroll _nowBtn;
	private PaperEdgeRow _paperEdge;

	/// <summary>
	/// Overflow height of the rows beyond the visible area; a positive value means the list must
	/// scroll.
	/// </summary>
	private float _btnsH;
	private float _firstX;
	private float _firstY;
	private float _beforeY;
	private float _beforeTargetY;
	private float _movePower;

	private bool _isPressBtn;
	private bool _isMustSwipe;
	private bool _anyPressed;
	private bool _isTablet;

	private float _width;
	private float _height;

	/// <summary>
	/// Offset added to row boxes so they compare in the same space as the touch coordinates.
	/// </summary>
	private float _pointPlusX;
	private float _pointPlusY;
	
	public static string PRESS = "PRESS_PULLDOWN_RUNESCROLL";
	public static string ON_HIDE = "ON_HIDE_PULLDOWN_RUNESCROLL";

	/// <summary>
	/// Latches after one confirmed tap, so _onPress ignores further taps until close's tween
	/// completes and clears it.
	/// </summary>
	public bool _isPress ;//押したかどうか

	//スワイプ判定用
	private float _t0;
	/// <summary>
	/// _t0 is the gesture start time and stays nonzero while the touch is undecided between tap and
	/// drag. _t1, _pX1 and _pY1 hold the latest sample, and _pX0 and _pY0 hold the previous one,
	/// whose difference gives the fling power.
	/// </summary>
	private float _t1;
	private float _pX0;
	private float _pY0;
	private float _pX1;
	private float _pY1;

	public PullDownRuneScroll(Movie mc, float width, float height, bool isTablet) : base(mc)
	{
		_isPress=false;
		
		//ボタンのベース
		_btnBase = ButtonSearcher.search(this.mc, "btnBase");
		
		//スクロールのマスク
		_scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
		
		//動く用
		_target = _scrollMaskSet.SearchMovieInstance("target");
		
		// The paper edge is shifted by the same delta as the target in _checkSwipe and
		// _lastMoveSwipe.
		_paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance("paperEdge"), new ListEx<float>(){
			177.35f , 155.35f , 177.35f , 155.35f
		}, new ListEx<float>(){
			177.35f , 155.35f , 177.35f , 155.35f
		}, 665.4f);

		_isTablet = isTablet;
		_width = width;
		_height = height;
		
		_isPress = false;
	}

	public void init(ListEx<PullDownRuneScrollMenu> pullDownDataArr, float xx, float yy)
	{
		_pullDownDataArr = pullDownDataArr;
		_btnArr = new ListEx<UnitPullDownRuneScroll>();
		
		int len = _pullDownDataArr.Length;
		for (int i = 0; i < len; i++)
		{
			PullDownRuneScrollMenu pdData = _pullDownDataArr[i];
			//以下の処理はわかりやすいようにまとめておく
			System.Action<Movie> initF = a =>
			{
				UnitPullDownRuneScroll unit = new UnitPullDownRuneScroll(a);
				// The first and last flags choose which decorative patterns the row hides.
				bool isFirst = (i == 0);
				bool isLast = (i == len-1);
				bool checkFlag = pdData.isCheck;
				unit.init(pdData.condition, pdData.str, checkFlag, isFirst, isLast);
				
				unit.setY((BTN_H+DISTANCE) * i);
				_btnArr.Add(unit);
			};
			
			// Each row movie is named "unit" + i, and finalize detaches rows by the same names.
			_target.AttachMovie(LINKAGE_UNIT, "unit"+i, -1, false, null, initF, null, null, null, null);
			
		}
		
		_pointPlusX = xx;
		_pointPlusY = yy;
		
		// With 6 rows: 89*6 - 392 - 43 + 25 = 124, so target.y may range from -124 to 43. With 4
		// rows the value is -54, swiping is off and _checkSwipe returns at once.
		_btnsH = ((BTN_H + DISTANCE)*len) - SHOH_AREA_H - TARGET_Y + 25f;	// どうしてもこの数値がでるので無理やり加算処理
		_isMustSwipe = _btnsH > 0;
		
		// Swiping is armed only after the show animation raises this event, so touches during the
		// intro do nothing.
		lwfSetEventHandler("onShowRuneEquipRuneScrollPullDown", (m, b) => {
			_onShow();
		});
		mc.GotoAndPlay("show");
		_scrollMaskSet.GotoAndPlay("show");
	}
	
	//出現終わり
	private void _onShow()
	{
		lwfClearEventHandler("onShowRuneEquipRuneScrollPullDown");
		_setSwipe();
	}
	
	//下でよばれる　ボタンが押されたらよばれる
	private void _onPress()
	{
		if(_isPress==true)return;
		_isPress = true;	//押したかどうか
		// Clears every row's check, then marks only the tapped row, before listeners read the
		// choice through getSortText or getSortCondition.
		_allBtnReset();
		_nowBtn.setIsCheck(true);
		DispatchE(PRESS);
		
	}	
	
	//閉じるときによばれる
	public void close()
	{
		lwfSetEventHandler("onHideRuneEquipRuneScrollPullDown", (m, b) => {
		});
		mc.GotoAndPlay("hide");
		_scrollMaskSet.GotoAndPlay("hide");
		// Slides the list down by 409 over a duration of 6 while the hide animation plays; ON_HIDE
		// is sent and _isPress is reset only when this tween completes.
		float tarY = _target.y + 457-48;
		LWFTween.AddTween(_target).Y(tarY).Duration(6).Start().OnComplete (_ =>
		{
			DispatchE(ON_HIDE);
			_isPress=false;
		});
	}
	
	/**
	 * 押されたボタンが返ってくる
	 **/
	public string getSortText()
	{
		// _nowBtn must be set by a tap; otherwise this dereferences null.
		return _nowBtn.getSortText();
	}
	
	/**
	 * 押されたボタンの条件が返ってくる
	 **/
	public RuneSortCondition.Condition getSortCondition()
	{
		return _nowBtn.getSortCondition();
	}
	
	/**
	 * チェックの状態を変化して選ばれたボタンにチェックマークを付ける。
	 * どの条件を選んだときでもこの関数を呼び出して欲しい。
	 */	 
	public void ChangeChecked()
	{
		// Matches by display text, so every entry whose str equals the current row's text is
		// marked checked and all others are cleared; these flags seed the check marks the next
		// time init builds rows.
		foreach(PullDownRuneScrollMenu menu in _pullDownDataArr)
		{
			if(menu.str==_nowBtn.getSortText())
			{
				menu.isCheck = true;
			}
			else
			{
				menu.isCheck = false;
			}
		}
		
		_nowBtn.setIsCheck(true);
	}
	
	/**
	 * 見えないをfalseにして押せなくしたい
	 */
	private void _checkShowcaseVisible()
	{
		int len = _btnArr.Length;
		for (int i= 0;i < len; ++i)
		{
			UnitPullDownRuneScroll unit = _btnArr[i];
			if(unit != null)
			{
				// Example: with target.y at 43, row 5 has its top at 445 + 43 = 488, which is
				// below VISIBLE_MIN (423), so it is hidden.
				float nowY = unit.getY()+ _target.y;
				float nowY1 = (unit.getY()+ BTN_H) + _target.y;
				
				if(nowY > VISIBLE_MIN || nowY1 < VISIBLE_MAX)
				{
					unit.setVisible(false);
				}
				else
				{
					unit.setVisible(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns to idle: clears the frame loop and all base-button handlers, then either starts a
	/// gesture at once (when a press interrupts a fling) or waits for the next PRESS.
	/// </summary>
	private void _setSwipe(bool shouldStartSwipeImmeidately = false)
	{
		_anyPressed = false;
		_isPressBtn = false;
		
			
		mc.ClearEH(LwfEvent.ENTER_FRAME);
		_btnBase.ClearEH(LwfButtonEvent.PRESS);
		_btnBase.ClearEH(LwfButtonEvent.RELEASE);
		_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

		if (shouldStartSwipeImmeidately) {
			_startSwipe();
		} else {
			_btnBase.AddEH(LwfButtonEvent.PRESS,() => {
				
				_startSwipe();
			});
		}
	}

	// スワイプ開始
	private void _startSwipe()
	{
		setMultiResolutionDiff(-MathEx.Floor(_width/2f), -MathEx.Floor(_height/2f)); 
		initTouchScale();
		// Removing PRESS keeps a second press from restarting the gesture while this one is live.
		_btnBase.ClearEH(LwfButtonEvent.PRESS);
		_nowBtn = null;
		_firstX = touchX;
		_firstY = touchY;	

		// All samples start at the first touch, so a release with no motion yields zero fling
		// power.
		_t0 = _t1 = Time.time;
		_pX0 = _pX1 = _firstX;
		_pY0 = _pY1 = _firstY;

		_beforeY = _firstY;
		_beforeTargetY = _target.y;

		_btnBase.AddEH(LwfButtonEvent.RELEASE,() => {
			_endSwipe();									
		});
		
		_btnBase.AddEH(LwfButtonEvent.ROLL_OUT,() => {
			_endSwipe();									
		});
		
		// Without overflow no per-frame tracking is installed, and only release or roll-out is
		// handled.
		if (_isMustSwipe)
		{
			mc.AddEH(LwfEvent.ENTER_FRAME,()=>{
				float tx = touchX;
				float ty = touchY;
				float now = Time.time;

				//スワイプ判定
				if (_t0 != 0)
				{
					// While the touch is undecided, _checkSwipe runs every frame so the 0.3 s hold
					// can be timed.
					_checkSwipe();
				}
				else if (_pX1 != tx || _pY1 != ty || now - _t1 > 0.3f)
				{
					// Once decided, the sample pair shifts only when the pointer moves or 0.3 s
					// pass, so a still finger ends with equal samples and zero power.
					_t1 = now;
					_pX0 = _pX1;
					_pX1 = tx;
					_pY0 = _pY1;
					_pY1 = ty;

					_checkSwipe();
				}
			});
		}
	}
	
	/**
	 * ボタンを押しているかをチェックする
	 */
	private void _checkBtnPush ()
	{
		// Hit-tests the first touch point against each row's box, takes the first match, then
		// calls OnTap.
		int len = _btnArr.Length;
		for (int i= 0;i < len; ++i)
		{
			UnitPullDownRuneScroll unit = _btnArr[i];
			SizeData size = unit.getSize();
			
			
			float nowX = size.getMinX() + _target.x + _pointPlusX;
			float nowX1 = size.getMaxX() + _target.x + _pointPlusX;
			
			float nowY = size.getMinY() + _target.y + _pointPlusY;
			float nowY1 = size.getMaxY() + _target.y + _pointPlusY;
			
			//このタッチポイントが押したときの座標
			if(_firstX >= nowX && _firstX <= nowX1 && _firstY >= nowY && _firstY <= nowY1)
			{
				_nowBtn = unit;
				_isPressBtn = true;
				_anyPressed = true;
				OnTap();
				break;
			}
		}
		
	}

	/**
	 * すべてのボタンの選ばれている物を非表示にする
	 */
	private void _allBtnReset()
	{
		int len = _btnArr.Length;
		for(int i=0 ; i<len;i++)
		{
			UnitPullDownRuneScroll unit = _btnArr[i];
			unit.setIsCheck(false);
		}
	}

	//ここでスワイプやタッチの処理をする
	private void _checkSwipe()
	{

		// Nothing moves or gets hit-tested here when the rows fit.
		if (_btnsH <= 0)
		{
			return;
		}
		
		float tx = touchX;
		float ty = touchY;

		//タッチかスワイプか判定
		if (_t0 != 0)
		{
			//HACK 画面移動の判定メソッドを触る時はプロジェクト内で要はunit,earth,pitの画面の判定メソッドも調べること。
			Vector2 v = new Vector2(tx - _firstX, ty - _firstY);

			// A hold longer than 0.3 s inside the drag threshold ends the decision and hit-tests
			// the first touch. If a row is hit, _anyPressed pins the list for the rest of the
			// gesture.
			if (v.magnitude < ScreenParameters.DragStartThreshold)
			{
				//一定の時間タッチすると移動用の判定は無視する
				if (Time.time - _t0 > 0.3f)
				{
					_t0 = 0;
					_checkBtnPush();	// やっとのことで最上段が押せるようになるリターンが効いていたことが判明したので置いておく
				}
				else
				{
					return;
				}
			}
			else
			{
				//スワイプ判定
				_t0 = 0;
			}
		}
		
		//ボタンが押されていたら動かないようにする
		if(_anyPressed)
		{
			// Reusing the previous y makes the delta zero, so a held row stops the list from
			// scrolling.
			ty = _beforeY;
		}

		//移動処理
		_target.y -= (_isMustSwipe) ? (_beforeY - ty) : 0f;
		
		//制限をかける
		if(_target.y < -_btnsH)
		{
			// Clamp example: with _btnsH at 124, a drag to -150 is held at -124, and anything
			// above 43 is held at 43.
			_target.y = -_btnsH ;
		}
		else if(_target.y > TARGET_Y)
		{
			_target.y = TARGET_Y ;
		}

		// ボタンが移動した分を紙のエッジも移動させる
		float moveTargetY = _target.y - _beforeTargetY;
		// The edge moves by the clamped delta, not the raw finger delta.
		_paperEdge.setMove(moveTargetY);

		//移動した分を記憶させておく 終了と移動に使われる
		_beforeY = ty;
		_beforeTargetY = _target.y;

		_checkShowcaseVisible();
		_checkBtnPushing();
	}

	//スワイプでボタンが押されたらisPressをfalseにする
	private void _checkBtnPushing()
	{
		if (_nowBtn == null) {
			return;
		}

		// If the latest sample leaves the pressed row's box, the press is dropped so the release
		// will not count as a tap.
		if(_isPressBtn == true)
		{
			SizeData size = _nowBtn.getSize();
			float nowX = size.getMinX() + _target.x + _pointPlusX;
			float nowX1 = size.getMaxX() + _target.x + _pointPlusX;
			
			float nowY = size.getMinY() + _target.y + _pointPlusY;
			float nowY1 = size.getMaxY() + _target.y + _pointPlusY;
			
			//押されているボタンと今のポイントがあっているかチェック
			if(_pX1 < nowX || _pX1 > nowX1 || _pY1 < nowY || _pY1 > nowY1)
			{
				_isPressBtn = false;
			}
		}
	}

	//終了処理
	private void _endSwipe()
	{
		// Visibility is refreshed first because a gesture may end before any frame has run
		// _checkSwipe.
		_checkShowcaseVisible();
		float tx = touchX;
		float ty = touchY;


		if (_t0 != 0)
		{
			//HACK 画面移動の判定メソッドを触る時はプロジェクト内で要はunit,earth,pitの画面の判定メソッドも調べること。
			Vector2 v = new Vector2(tx - _firstX, ty - _firstY);

			if (v.magnitude < ScreenParameters.DragStartThreshold)
			{
				// A still-undecided touch that moved less than the threshold is hit-tested here,
				// then checked against the latest sample.
				_checkBtnPush();
				_checkBtnPushing();
			}
			_t0 = 0;
		}

		// All gesture handlers are removed before choosing between tap and fling, so either branch
		// starts from a clean set.
		mc.ClearEH(LwfEvent.ENTER_FRAME);
		_btnBase.ClearEH(LwfButtonEvent.RELEASE);
		_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

		// 押されたボタンがあった
		float tempY = _firstY - ty;

		// 移動量が少なすぎた
		bool isTap = false;
		// A tap needs the row still held and less than the drag threshold of vertical travel from the first touch.
		if (_isPressBtn && Mathf.Abs(tempY) < ScreenParameters.DragStartThreshold)
		{
			isTap = true;
			//ボタンを押されたときの処理
			_onPress();
			_setSwipe();

		}

		if (!isTap)
		{
			// スワイプによってかけられる圧
			_movePower = _isMustSwipe ? (_pY1 - _pY0) : 0;

			// 移動量が少なかった or すくろーるするような量ではない
			if ((_movePower < 1 && _movePower > -1) || _btnsH <= 0)
			{
				// Power is only the last sampled vertical step; under one unit either way, or with
				// no overflow, the list simply rearms.
				_setSwipe();
			}
			else
			{
				// A new press during the fling starts a gesture immediately, and _setSwipe clears
				// the friction loop first.
				_btnBase.AddEH(LwfButtonEvent.PRESS,() => {
					_setSwipe(true);	// 摩擦で止めるのを邪魔しないように
				});

				mc.AddEH(LwfEvent.ENTER_FRAME,() => {
					_lastMoveSwipe();
				});
			}
		}
	}

	// 摩擦で遊びましょう
	private void _lastMoveSwipe()
	{
		// 摩擦開始
		_movePower *= 0.8f;
	
		// Power decays by 0.8 each frame before moving. From 10 it falls below 1 after 11 frames
		// (10 × 0.8^11 ≈ 0.86), having moved about 36.6 units.
		float tempTargetY = _target.y;
		_target.y += _movePower;

		// 上へ移動しすぎた
		if (_target.y < -_btnsH)
		{
			// パワーを無理やり変えるのは好きではないなぁ
			_movePower = _btnsH - Mathf.Abs(tempTargetY);

			// On overshoot, power becomes the leftover distance from the pre-move position and the
			// target snaps to the limit; the checks below then end the loop.
			_target.y = -_btnsH;
		}

		// 下へ移動しすぎた
		else if(_target.y > TARGET_Y)
		{
			// パワーを無理やり変えるのは好きではないなぁ
			_movePower = TARGET_Y - tempTargetY;

			_target.y = TARGET_Y;
		}

		// 移動量が少ないので摩擦終了
		if (_movePower < 1 && _movePower > -1)
		{
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_setSwipe();
		}

		// Reaching either limit ends the fling even if power remains.
		if(_target.y <= -_btnsH)
		{
			_target.y = -_btnsH;	// やっとのことでスクロールの迫力が戻ってきた
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_setSwipe();
		}
		else if(_target.y >= TARGET_Y)
		{
			_target.y = TARGET_Y;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_setSwipe();
		}
		
		//移動した分を記憶させておく
		_paperEdge.setMove(_target.y - tempTargetY);
		// The edge moves by this frame's actual delta, including any clamp.
		_beforeTargetY = _target.y;

		_checkShowcaseVisible();
	}

	public override void finalize()
	{
		// Handlers are cleared before rows are detached so no frame or button callback reaches
		// released rows.
		mc.ClearEH(LwfEvent.ENTER_FRAME);
		_btnBase.ClearEH(LwfButtonEvent.PRESS);
		_btnBase.ClearEH(LwfButtonEvent.RELEASE);
		_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

		int len = _btnArr.Length;
		for(int i=0 ; i<len;i++)
		{
			UnitPullDownRuneScroll v = _btnArr[i];
			v.finalize();
			_target.DetachMovie("unit"+i);
			v = null;
		}

		_btnArr = null;
		_target =null;
		_nowBtn = null;
		_btnBase = null;

		_paperEdge.finalize();
		_paperEdge = null;

		_scrollMaskSet.Stop();
		_scrollMaskSet = null;

		base.finalize();
	}
}

/// <summary>
/// One list row: holds its sort condition and label, shows the label in either the plain or the
/// checked text field, and reports a hit box from its inner button.
/// </summary>
class UnitPullDownRuneScroll : ViewBase
{
	private Movie _btnMc;
	private Button _btn;
	
	private Movie _check;
	private bool _isCheck;

	private Movie _line;

	private Movie _patternUp;
	private Movie _patternDown;

	private string _sortStr;
	private RuneSortCondition.Condition _sortCondition;

	public UnitPullDownRuneScroll(Movie mc) : base (mc)
	{
		_btnMc = this.mc.SearchMovieInstance("btnMc");
		_btn = ButtonSearcher.search(_btnMc, "btn");
		
		_check = this.mc.SearchMovieInstance("check");
		_line = this.mc.SearchMovieInstance("line");

		_patternDown = this.mc.SearchMovieInstance("patternDown");
		_patternUp = this.mc.SearchMovieInstance("patternUp");	
		
		
		//これをいれておかないとRuneSortCondition.Condition.ID_D以外の時にだめなことになる
		_sortCondition = RuneSortCondition.Condition.ID_D;
	}

	public void init(RuneSortCondition.Condition condition, string sortStr, bool isCheck, bool isFirst, bool isLast)
	{
		_sortCondition = condition;
		_sortStr = sortStr;

		_isCheck = isCheck;
		// The label goes into exactly one of txt or txtCheck and the other is emptied, matching
		// the check mark's visibility.
		_check.Visible = isCheck;

		if(isCheck)
		{
			setTxt("txt" , string.Empty);
			setTxt("txtCheck" , sortStr);
		}else
		{
			setTxt("txt" , sortStr);
			setTxt("txtCheck" , string.Empty);
		}

		// A single-row list counts as first, so only patternDown is hidden; the last row also
		// hides its separator line.
		if(isFirst)
		{
			_patternDown.Visible = false;
		}
		else if(isLast)
		{
			_patternUp.Visible = false;
			_line.Visible = false;
		}
		else
		{
			_patternDown.Visible = false;
			_patternUp.Visible = false;
		}
		
	}
	
	/**
	 * 選ばれているかどうか？
	 **/
	public void setIsCheck(bool boo)
	{
		_isCheck = boo;
		
		if(_isCheck)
		{
			setTxt("txt" , string.Empty);
			setTxt("txtCheck" , _sortStr);
		}else
		{
			setTxt("txt" , _sortStr);
			setTxt("txtCheck" , string.Empty);
		}
		
		_check.Visible = _isCheck;
	}
	
	/**
	 * 選ばれているかどうか
	 **/
	public bool getIsCheck()
	{
		return _isCheck;
	}
	
	/**
	 * 大きさを返す
	 **/
	public SizeData getSize()
	{
		float minX = mc.x;
		// Same box rule as the cancel button; minY follows the row's y, so row i starts at 89 * i.
		float maxX = mc.x + (_btn.width * _btnMc.scaleX);
		float minY = mc.y;
		float maxY = mc.y + (_btn.height * _btnMc.scaleY);
		SizeData sizeData = new SizeData(minX, maxX, minY, maxY);
		return sizeData;
	}

	/**
	 * ソート名が返ってくる
	 **/
	public string getSortText()
	{
		return _sortStr;
	}
	
	/**
	 * ソート条件が返ってくる
	 **/
	public RuneSortCondition.Condition getSortCondition()
	{
		return _sortCondition;
	}

	public override void finalize()
	{
		_btn = null;
		_btnMc = null;
		_check = null;
		_line = null;
		_patternDown = null;
		_patternUp = null;
		base.finalize();
	}
}
}
