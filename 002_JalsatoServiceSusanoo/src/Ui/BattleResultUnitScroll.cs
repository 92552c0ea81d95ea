/*
 * Shows the units used in a battle as a horizontal strip under _target that can be dragged and
 * flung when it is wider than the view. init attaches one BattleResultSoldierUnit per lord,
 * soldier and union flag and decides whether swiping is needed. A press on _btnBase starts a drag
 * driven by ENTER_FRAME, and release or roll-out ends it, possibly handing over to a decaying
 * inertia loop. Every path returns through _setSwipe to wait for the next press, and each move
 * clamps _target.x, shifts the paper edge by the same delta and re-hides units out of view.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class BattleResultUnitScroll   : ViewBase
	{
		/// <summary>
		/// _t0 is the press time until the drag starts and 0 after; _pX0 and _pX1 are the two
		/// latest sampled pointer x values, whose difference becomes the fling speed.
		/// </summary>
		float _t0  ;
		float _t1  ;
		float _pX0  ;
		float _pY0  ;
		float _pX1  ;
		float _pY1  ;

		string LINKAGE_UNIT = "_battleResultUnitScroll__unit_unitUseSoldier";

		/// <summary>
		/// Each slot is BTN_W plus DISTANCE, 81 px wide, so slot n sits at x = 81 * n inside
		/// _target.
		/// </summary>
		int DISTANCE = 3;
		int BTN_W = 78;

		int TARGET_X = 34;
		int SHOW_AREA_W = 758;
		/// <summary>
		/// A unit is hidden when its span lies wholly left of VISIBLE_MAX (-62) or starts right of
		/// VISIBLE_MIN (790), after adding _target.x.
		/// </summary>
		int VISIBLE_MAX = -(42+20);
		int VISIBLE_MIN = 778 + 12;

		LWF.Button _btnBase;
		LWF.Movie _scrollMaskSet;
		LWF.Movie _target;
		ListEx<BattleResultSoldierUnit> _unitArr;

		PaperEdgeCol _paperEdge;
		int _btnsW;

		float _firstX;
		float _firstY;
		float _beforeX;
		float _beforeTargetX;
		float _movePower;
		bool _isMustSwipe;
		bool _anyPressed;
		bool _isTablet;
		int _width;
		int _height;

		public BattleResultUnitScroll(LWF.Movie mc	, int width, int height, bool isTablet ) : base(mc)
		{

			_btnBase = ButtonSearcher.search(this.mc, "btnBase");
			_scrollMaskSet = mc.SearchMovieInstance("scrollMaskSet");
			_target = _scrollMaskSet.SearchMovieInstance("target");

			this._paperEdge = new PaperEdgeCol(_scrollMaskSet.SearchMovieInstance("paperEdge"),
				new ListEx<float>(){248,248,248,248,248, 248},
				new ListEx<float>(){248,248,248,248,248, 248},
				248*6);


			// TARGET_X is both the start position and the right-hand limit of the strip; the
			// left-hand limit is -_btnsW.
			_target.x = TARGET_X;

			_isTablet = isTablet;

			_width = width;
			_height = height;
		}

		/// <summary>
		/// 兵士：ロード兵士、旗の配列の順番で表示
		/// </summary>
		/// <param name="lordDataArr"></param>
		/// <param name="soldierDataArr"></param>
		/// <param name="useUnionFlagName"></param>
		public void init(ListEx<SoldierData> lordDataArr, ListEx<SoldierData> soldierDataArr, string useUnionFlagName)
		{
			_unitArr = new ListEx<BattleResultSoldierUnit>();

			var btnIndex = 0;

			//ロード兵士の追加 :1.4.1ではロード兵士1体のみだが、統一感のためにやっておく
			if (lordDataArr != null && lordDataArr.Count >= 1)
			{
				var length = lordDataArr.Length;
				btnIndex = length;
				for (int i = 0; i < length; i++)
				{
					var lordData = lordDataArr[i];
					_target.AttachMovie(LINKAGE_UNIT, "soldierUnit" + (i), -1, false, null, (m) =>
					{
						var unit = new BattleResultSoldierUnit(m);
						unit.init("lord", lordData.getName(), lordData.getLv(), 1);
						unit.setX((BTN_W + DISTANCE) * i);
						_unitArr.Add(unit);
					});
				}
			}

			//使わなかった兵士の追加 ロード兵士の後から追加
			if ( soldierDataArr != null && soldierDataArr.Count >= 1)
			{
				var length = soldierDataArr.Length;
				for (int i = 0; i < length; i++)
				{
					var soldierData = soldierDataArr[i];
					// Entries named unionGate get no unit, but num still follows the source index,
					// so their slot stays empty.
					if (soldierData.getName() != "unionGate") {
						var num = i + btnIndex;
						_target.AttachMovie(LINKAGE_UNIT, "soldierUnit" + (num), -1, false, null, (m) =>
						{
							var unit = new BattleResultSoldierUnit(m);
							unit.init("soldier", soldierData.getName(), soldierData.getLv(), soldierData.getNum());
							unit.setX((BTN_W + DISTANCE) * num);
							_unitArr.Add(unit);
						});
					}
				}
	
				// The full soldier count is added, skipped entries included, so the union flag
				// lands after every soldier slot.
				btnIndex += length;
			}

			if (useUnionFlagName != null && useUnionFlagName != string.Empty)
			{
				var num = btnIndex++;
				_target.AttachMovie(LINKAGE_UNIT, "soldierUnit" + (num), -1, false, null, (m) =>
				{
					var unit = new BattleResultSoldierUnit(m);
					unit.init("union", useUnionFlagName, 0, 0);
					unit.setX((BTN_W + DISTANCE) * num);
					_unitArr.Add(unit);
				});
			}

			//スワイプ可能
			if ((DISTANCE + BTN_W) * btnIndex > SHOW_AREA_W)
			{
				// Example: 10 slots give 810 > 758, so _btnsW = 810 - 758 - 34 + 25 = 43 and
				// _target.x may range from -43 to 34.
				_btnsW = (BTN_W + DISTANCE) * btnIndex - SHOW_AREA_W - TARGET_X + (25);
				_isMustSwipe = true;
			}
			else
			{
				_isMustSwipe = false;
			}
			_setSwipe();
		}
		
		/// <summary>
		/// Must run after every change of _target.x, since it compares each unit's x plus _target.x
		/// with the visible limits.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			var length = _unitArr.Length;
			for (int i = 0; i < length; i ++)
			{
				var showcase = _unitArr[i];
				if (showcase != null)
				{
					var left = showcase.getX() + _target.x;
					var right = showcase.getX() + BTN_W + _target.x;
					
					if (left > VISIBLE_MIN || right < VISIBLE_MAX)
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
		
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			// Clears the frame handler and all three button handlers first, so repeated calls
			// never stack listeners.
			_anyPressed = false;

			mc.ClearEH(LwfEvent.ENTER_FRAME);

			//ドラッグ開始
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// True comes from a press during inertia, so the drag begins at once instead of
			// waiting for another press.
			if(shouldStartSwipeImmeidately){
				_startSwipe();
			}else{
				_btnBase.AddEH(LwfButtonEvent.PRESS, () => 
				{
					_startSwipe();
				});
			}
		}
		

		private void _startSwipe()
		{
			this.initTouchScale();

			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_firstX = touchX;
			_firstY = touchY;

			// A nonzero _t0 keeps the drag from starting; _checkSwipe sets it to 0 once the
			// pointer passes the threshold or 0.3 s pass.
			this._t0 = this._t1 = UnityEngine.Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;

			//スワイプの初期化
			_beforeX = _firstX;
			_beforeTargetX = _target.x;

			//ドラッグ終了
			_btnBase.AddEH(LwfButtonEvent.RELEASE, () => 
			{
				_endSwipe();
			});

			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => 
			{
				_endSwipe();
			});

			if (_isMustSwipe)
			{
				mc.AddEH(LwfEvent.ENTER_FRAME, () => 
				{
					float num = touchX;
					float num2 = touchY;
					float time = UnityEngine.Time.time;

					if (_t0 != 0f)
					{
						this._checkSwipe();
					}
					else if (this._pX1 != num || this._pY1 != num2 || time - this._t1 > 0.3f)
					{
						// After the drag starts, samples shift only when the pointer moved or 0.3
						// s passed, so _pX1 - _pX0 is the last real step.
						this._t1 = time;
						this._pX0 = this._pX1;
						this._pX1 = num;
						this._pY0 = this._pY1;
						this._pY1 = num2;
						this._checkSwipe();
					}
					
				});
			}
		}
		
		private void _checkSwipe()
		{
			if (_btnsW <= 0)
			{
				return;
			}

			float tX = touchX;
			float tY = touchY;

			if (_t0 != 0f)
			{
				var temp = new Vector2(tX - _firstX, tY - _firstY);
				float magnitude = temp.magnitude;

				// Movement under DragStartThreshold is ignored for the first 0.3 s, so a tap does
				// not nudge the strip.
				if (magnitude < ScreenParameters.DragStartThreshold)
				{
					if (UnityEngine.Time.time - _t0 > 0.3f)
					{
						_t0 = 0f;
					}
					else
					{
						return;
					}
				}
				else
				{
					_t0 = 0f;
				}
			}

			// _setSwipe clears _anyPressed; when it is set, the pointer counts as unmoved and the
			// strip stays put.
			if(_anyPressed)
			{
				tX = _beforeX;
			}
			//移動
			this._target.x -= _isMustSwipe ? _beforeX - tX : 0;
			
			//mc端
			if (this._target.x < -_btnsW)
			{
				// After clamping, _beforeTargetX records the clamped value, so the paper edge
				// moves only by the real shift, 0 when pinned.
				this._target.x = -_btnsW;
			}
			else if (this._target.x > TARGET_X)
			{
				this._target.x = TARGET_X;
			}

			var moveX = _target.x - _beforeTargetX;
			
			//1月9日確認 panel_paper
			this._paperEdge.setMove(moveX);
			
			_beforeX = tX;
			_beforeTargetX = _target.x;

			//タップできる要素の更新
			_checkShowcaseVisible();
		}
		
		private void _endSwipe()
		{
			_checkShowcaseVisible();

			float tX = touchX;
			float tY = touchY;

			if (_t0 != 0f)
			{
				var temp = new Vector2(tX - _firstX, tY - _firstY);
				float magnitude = temp.magnitude;

				_t0 = 0f;
			}

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			var moveX = _firstX - tX;
			
		
			//5月20日確認 慣性
			_movePower = _isMustSwipe ? (_pX1 - _pX0) : 0;
			
			// A step under 1 px, or no scroll range, stops the strip and re-arms the press;
			// otherwise inertia runs.
			if (_movePower < 1 && _movePower > -1 || _btnsW <= 0)
			{
				//動かない場合
				_setSwipe();
			}
			else
			{
				//慣性で動く場合
				_btnBase.AddEH(LwfButtonEvent.PRESS, () =>	{
					// A press during inertia calls _setSwipe(true), which clears the inertia frame
					// handler and starts a new drag.
					_setSwipe(true);
				});

				mc.AddEH(LwfEvent.ENTER_FRAME, () =>
				{
					_lastMoveSwipe();					
				});
			}

		}

		/// <summary>
		/// Speed decays by 0.8 before each move; from 10 px the steps are 8, 6.4, 5.12 and so on,
		/// ending on the 11th frame at about 0.86 px.
		/// </summary>
		private void _lastMoveSwipe()
		{
			//5月20日確認 慣性
			_movePower *= 0.8f;
			
			var beforeX = _target.x;
			_target.x += _movePower;
			
			//mc端
			if (_target.x < -_btnsW)
			{
				// At an edge the speed becomes the distance that was left, and the edge checks
				// below end the loop.
				_movePower = _btnsW - Mathf.Abs(beforeX);
				_target.x = -_btnsW;
			}
			else if (_target.x > TARGET_X)
			{
				_movePower = TARGET_X - beforeX;
				_target.x = TARGET_X;
			}
			
			if (_movePower < 1 && _movePower > -1)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			//調整
			if(_target.x <= -_btnsW)
			{
				_target.x = -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(_target.x >= TARGET_X)
			{
				_target.x = TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}

			this._paperEdge.setMove(_target.x - beforeX);

			_beforeTargetX = _target.x;
			_checkShowcaseVisible();
		}
		
		public override void finalize()
		{
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			var length = _unitArr.Length;
			for (int i = 0; i < length; i++)
			{
				var unit = _unitArr[i];
				unit.finalize();
				_target.DetachMovie("soldierUnit" + (i));
				unit = null;
			}
			_unitArr = null;
			
			_target = null;
			
			_btnBase = null;
			_paperEdge = null;
			
			base.finalize();
		}
	}
}
