/*
 * Shows the result popup for invasions of the player: a scrolling list with one row per
 * InvadedData entry, the net trophy change, and Detail/OK buttons that dispatch
 * AlertBattleResultEvent names. init attaches the rows, checks whether they overflow the visible
 * area and arms the swipe. Scrolling runs as states over _btnBase and ENTER_FRAME. _setSwipe waits
 * for a press, _startSwipe records the touch, and _checkSwipe drags _target within [-_btnsH,
 * TARGET_Y]. _endSwipe then either goes idle or hands off to _lastMoveSwipe for decaying inertia.
 * Each state clears the previous handlers before adding its own.
 */
using System;
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// One invasion shown as a row: attacker name, trophy count and time, passed on to
	/// UnitAlertBattleResult.
	/// </summary>
	public class InvadedData
	{
		public string enemyName;
		public int enemyTrophy;
		public long invadedTime;
	}

	public class AlertBattleResultData
	{
		public ListEx<InvadedData> invadedData;
		public int playerResultTrophy;
	}

	class AlertBattleResult : ViewBase
	{
		private string LINKAGE_UNIT = "_alertBattleResult_unit";
		LWF.Movie _targetNavi;

		PaperEdgeRow _paperEdge;
		NumDigit8PlusMinus _numPlusMinus;
		
		LWF.Movie _scrollMaskSet;
		LWF.Movie _target;
		LWF.Button _btnBase;
		float DISTANCE;
		ListEx<UnitAlertBattleResult> _btnArr;
		SubButton _btnClose;
		SubButton _btnDetail;
		SubButton _btnOK;

		float BTN_H = 56.0f;
		
		/// <summary>
		/// TARGET_Y is the largest y _target may take, and SHOW_AREA_H is the visible list height.
		/// VISIBLE_MIN and VISIBLE_MAX are the row visibility bounds.
		/// </summary>
		float TARGET_Y = -68.0f;
		float SHOW_AREA_H = 189.0f;
		float VISIBLE_MAX = -128.0f;
		float VISIBLE_MIN = 117.0f;
		
		float _btnsH;
		float _firstX;
		float _firstY;
		float _beforeY;
		float _beforeTargetY;
		float _movePower;
		/// <summary>
		/// _isMustSwipe is true only when the rows overflow the visible area. _btnsH then bounds
		/// _target.y from below at -_btnsH.
		/// </summary>
		bool _isMustSwipe;
		bool _anyPressed;
		
		private float _mcScale = 1.0f;

		/// <summary>
		/// _t0 is the press time and is set to zero once a drag is recognised. _t1 and the _pX/_pY
		/// pairs hold the last two touch samples, and their Y difference becomes the fling speed.
		/// </summary>
		float _t0;
		float _t1;
		float _pX0;
		float _pY0;
		float _pX1;
		float _pY1;


		public AlertBattleResult(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseAlertBattleResult"));
			_targetNavi = this.mc.SearchMovieInstance("targetNavi");
			_btnDetail = new SubButton(this.mc.SearchMovieInstance("btnDetailAlertBattleResult"));
			_btnOK = new SubButton(this.mc.SearchMovieInstance("btnOKAlertBattleResult"));
			
			_btnBase = ButtonSearcher.search(this.mc, "btnBase");
			_scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
			_target = _scrollMaskSet.SearchMovieInstance("target");
			_paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance("paperEdge"),
				new ListEx<float>(){177.35f, 155.35f, 177.35f, 155.35f},
				new ListEx<float>(){177.35f, 155.35f, 177.35f, 155.35f},
				665.4f);
			_numPlusMinus = new NumDigit8PlusMinus(this.mc.SearchMovieInstance("numPlusMinus"));
			
			if(isTablet)
			{
				_mcScale = 1.5f;
			}
			
			setX(width / 2.0f);
			setY(height/ 2.0f);
			
			this.mc.alpha = 0.0f;
			this.mc.scaleX = this.mc.scaleY = _mcScale * BLACK_FRONT_ALPHA;

			this.mc.Visible = false;
		}

		public void init(ListEx<InvadedData> logDataArr, int numGetTrophy)
		{
			AlertBattleResult self = this;
			
			int i;
			
			var len = logDataArr.Length;
			
			_btnArr = new ListEx<UnitAlertBattleResult>();
			for(i = 0;i < len;i++)
			{
				InvadedData lData = logDataArr[i];
				_target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1,  false, null, (LWF.Movie a) =>
				{
					
					var unit = new UnitAlertBattleResult(a);
					unit.init(lData.enemyName, lData.enemyTrophy, lData.invadedTime);
					// Rows stack downward from 0, with row i at (BTN_H + DISTANCE) * i.
					unit.setY((self.BTN_H + self.DISTANCE) * i);
					self._btnArr.Add(unit);
				});
			}
			_attachLWF(_targetNavi, "icon_all.navi", "navi");
			
			
			// With DISTANCE 0, 3 rows need 183 ≤ 189 and do not scroll. 4 rows need 239, so _btnsH
			// = 224 - 189 + 68 + 5 = 108 and _target.y stays between -108 and -68.
			if((DISTANCE + BTN_H) * len + 15.0f > SHOW_AREA_H)
			{
				_btnsH = (BTN_H + DISTANCE) * len - SHOW_AREA_H - TARGET_Y + 5;
				_isMustSwipe = true;
			}else
			{
				_isMustSwipe = false;
			}
			_setSwipe();
			
			_numPlusMinus.setNum(numGetTrophy);
			
			_btnClose.init();
			_btnClose.setVisible(false);
			_btnDetail.AddEH(SubButton.PRESS, () => {self._detail();});
			_btnDetail.init();
			_btnOK.AddEH(SubButton.PRESS, () => {self._ok();});
			_btnOK.init();
			
			mc.Visible = true;
			LWFTween.AddTween(mc).Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6).Delay(1).SetEasing(TweenLWF.Tween.Easing.Back.Out).Start();
		}
		
		private void _close()
		{
			DispatchE(AlertBattleResultEvent.CLOSE);
		}
		private void _ok()
		{
			DispatchE(AlertBattleResultEvent.OK);
		}
		private void _detail()
		{
			DispatchE(AlertBattleResultEvent.DETAIL);
		}
		
		/** スワイプの動き **/
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{	
			AlertBattleResult self = this;
			_anyPressed = false;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if(shouldStartSwipeImmeidately)
			{
				self._startSwipe();
			}
			else
			{
				_btnBase.AddEH(LwfButtonEvent.PRESS, () => { self._startSwipe(); });
			}
		}

		/** Unitが表示領域内かどうか判定し、表示・非表示を分ける **/
		private void _checkShowcaseVisible()
		{
			for (int i = 0, len = _btnArr.Length; i < len; i++)
			{
				var unit = _btnArr[i];
				if (unit != null)
				{
					var unitTop = unit.getY() + _target.y;
					var unitBottom = unit.getY() + BTN_H + _target.y;
					if (unitTop > VISIBLE_MIN || unitBottom < VISIBLE_MAX)
					{
						unit.setVisible(false);
					}else
					{
						unit.setVisible(true);
					}
				}
			}
		}
		
		/** スワイプ開始時の動き **/
		private void _startSwipe()
		{
			initTouchScale();
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			
			//タッチ時のマウス位置保持　スクロールの位置判定に使う
			_firstX = touchX;
			_firstY = touchY;
			
			//移動力計算に使う時間
			_t0 = _t1 = UnityEngine.Time.time;
			
			//移動力計算に使うスワイプ位置
			_pX0 = _pX1 = touchX;
			_pY0 = _pY1 = touchY;
			
			//初期タッチ位置Y
			_beforeY = touchY;
			//スクロールターゲットY座標初期位置
			_beforeTargetY = _target.y;
			AlertBattleResult self = this;
			// Both release and roll-out end the drag, so sliding off the button also stops it.
			_btnBase.AddEH(LwfButtonEvent.RELEASE, () => { self._endSwipe(); });
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => { self._endSwipe(); });
			// The per-frame handler exists only for lists that scroll; a short list just waits for
			// release.
			if(_isMustSwipe)
			{
				mc.AddEH(LwfEvent.ENTER_FRAME, () =>
				{
					var x = touchX;
					var y = touchY;
					var now = UnityEngine.Time.time;
					// Until a drag is recognised, _checkSwipe runs every frame to test the dead
					// zone. After that, samples advance only when the touch moved or 0.3 s passed,
					// so the kept pair reflects the last real movement.
					if (_t0 != 0)
					{
						self._checkSwipe();
					}
					else
					{
						if (_pX1 != x || _pY1 != y || now - _t1 > 0.3f)
						{
							_t1 = now;
							_pX0 = _pX1;
							_pX1 = x;
							_pY0 = _pY1;
							_pY1 = y;
							self._checkSwipe();
						}
					}
				});
			}
		}
		
		/** スワイプチェック **/
		private void _checkSwipe()
		{
			var x = touchX;
			var y = touchY;
			
			//最初の位置から移動してなければスクロールしない
			if (_t0 != 0)
			{
				var first = new UnityEngine.Vector2(x - _firstX, y - _firstY);
				var len = first.magnitude;
				if (len < ScreenParameters.DragStartThreshold)
				{
					if (UnityEngine.Time.time - _t0 > 0.3f)
					{
						_t0 = 0;
					}else
					{
						return;
					}
				}else
				{
					_t0 = 0;
				}
			}
			
			// While _anyPressed is set, y is pinned to the previous value, so the delta is zero.
			if (_anyPressed)
			{
				y = _beforeY;
			}
			
			//変化量
			_target.y -= _isMustSwipe ? _beforeY - y : 0;
			if (_target.y < -_btnsH)
			{
				_target.y = -_btnsH;
			}
			else if (_target.y > TARGET_Y)
			{
				_target.y = TARGET_Y;
			}
			// The paper edge moves by the change after clamping, so it stops at the limits too.
			var dif = _target.y - _beforeTargetY;
			_paperEdge.setMove(dif);
			
			//1フレーム前の位置記録
			_beforeY = y;
			//1フレーム前のターゲットy座標
			_beforeTargetY = _target.y;
		}
		
		/** スワイプ終了時の動き **/
		private void _endSwipe()
		{
			AlertBattleResult self = this;
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			if (_t0 != 0)
			{
				_t0 = 0;
			}
			
			// The fling speed is the Y difference of the last two samples. A speed under 1 in
			// either direction, or a list that cannot scroll, goes straight back to idle.
			_movePower = _isMustSwipe ? _pY1 - _pY0 : 0;
			if (_movePower < 1 && _movePower > -1 || _btnsH <= 0 || !_isMustSwipe)
			{
				_setSwipe();
			}
			else
			{
				// During inertia, a new press restarts the drag immediately, while each frame
				// continues the fling.
				_btnBase.AddEH(LwfButtonEvent.PRESS, () => { self._setSwipe(true); });
				mc.AddEH(LwfEvent.ENTER_FRAME, () => { self._lastMoveSwipe(); });
			}
		}
		
		/** スワイプ終了時の動き（移動力で勢いをつける） **/
		private void _lastMoveSwipe()
		{
			// The speed decays by 0.8 per frame: 10 becomes 8, 6.4, … and drops under 1 on the
			// 11th frame, which ends the fling.
			_movePower *= 0.8f;
			var beforeTargetY = _target.y;
			_target.y += _movePower;
			if (_target.y < -_btnsH)
			{
				_movePower = _btnsH - Math.Abs(beforeTargetY);
				_target.y = -_btnsH;
			}
			else if (_target.y > TARGET_Y)
			{
				_movePower = TARGET_Y - beforeTargetY;
				_target.y = TARGET_Y;
			}
			
			if (_movePower < 1 && _movePower > -1)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			// Reaching either limit also ends the fling, because the clamp above leaves _target.y
			// exactly on it.
			if (_target.y <= -_btnsH)
			{
				_target.y = -_btnsH;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}else if(_target.y >= TARGET_Y)
			{
				_target.y = TARGET_Y;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			_paperEdge.setMove(_target.y - beforeTargetY);
			
			_beforeTargetY = _target.y;
		}

		override public void finalize()
		{
			// Handlers are cleared first so that no frame or touch callback runs on the released
			// fields.
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			

			// Rows were attached as "unit" + i, so the same names detach them.
			for(int i = 0, len = _btnArr.Length;i < len;i++)
			{
				UnitAlertBattleResult unit = _btnArr[i];
				unit.finalize();
				_target.DetachMovie("unit" + i);
				unit = null;
			}
			_btnArr = null;
			_target = null;
			
			_targetNavi.DetachLWFObject("navi");
			_targetNavi = null;

			_paperEdge.finalize();
			_paperEdge = null;
			_scrollMaskSet = null;
			_btnBase = null;
			
			_btnClose.finalize();
			_btnClose = null;
			_btnDetail.ClearEH(SubButton.PRESS);
			_btnDetail.finalize();
			_btnDetail = null;
			_btnOK.ClearEH(SubButton.PRESS);
			_btnOK.finalize();
			_btnOK = null;
			base.finalize();
		}
	}
}
