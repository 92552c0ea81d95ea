/*
 * Shows one mission's detail panel: its name, reward icons and counts, and a vertically scrolled
 * list of condition rows. initialize fills in the rewards, links the conditions into a prev/next
 * chain with fixed y positions, and attaches row movies only for rows inside the visible window.
 * Dragging on _btnBase moves the _target container; each move clamps it, updates the paper edge
 * and scroll bar, and calls _checkShowcaseVisible. That method parks rows leaving the window in
 * _restUnitList and reuses them for rows entering it. Releasing with speed starts a per-frame
 * inertia loop that decays until it stops or reaches a bound.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
	class MissionDetail : ViewBase {
		
		#region static
		
		/// <summary>
		/// LWF linkage attached for each condition row; rows are named "unit" plus a running count
		/// so finalize can detach them by index.
		/// </summary>
		string LINKAGE_UNIT	= "_missionDetail_unit";
		
		/// <summary>
		/// TARGET_Y is the top scroll bound of _target. A row's on-screen y is its list y plus
		/// _target.y minus TARGET_Y. SHOW_AREA_H is the visible list height, and the row pitch is
		/// UNIT_H + DISTANCE.
		/// </summary>
		float TARGET_Y			= 75;
		float SHOW_AREA_H		= 404;
		float UNIT_H			= 98;
		
		/// <summary>
		/// A row counts as in view only when its on-screen y is strictly between VISIBLE_MAX and
		/// VISIBLE_MIN, so VISIBLE_MAX (-200) is the upper edge of that window and VISIBLE_MIN
		/// (600) the lower edge.
		/// </summary>
		float VISIBLE_MAX = -200;
		float VISIBLE_MIN = 600;
		
		#endregion
		
		#region 引数保存
		
		private bool _isTablet;
		private float _width;
		private float _height;
		
		#endregion
		
		#region コンストラクタ
		
		/// <summary>
		/// Looks up each child movie once and keeps the references; all reward widgets and the flag
		/// start hidden so nothing shows before initialize supplies data.
		/// </summary>
		public MissionDetail(LWF.Movie mc, float width, float height, bool isTablet) : base(mc) {
			_isTablet	= isTablet;
			_width		= width;
			_height		= height;
			
			_btnBase		= ButtonSearcher.search(this.mc, "btnBase");
			_scrollMaskSet	= this.mc.SearchMovieInstance("scrollMaskSet", true);
			_target			= _scrollMaskSet.SearchMovieInstance("target", true);
			_paperEdge		= new PaperEdgeRow(
				_scrollMaskSet.SearchMovieInstance("paperEdge", true),
				new ListEx<float>{228f, 228f, 228f, 228f},
				new ListEx<float>{228f, 228f, 228f, 228f},
				912
			);
			_scrollBar		= new ScrollBarRow(
				this.mc.SearchMovieInstance("scrollBar", true),
				375,
				10
			);
	
			_materia		= this.mc.SearchMovieInstance("materia", true);
			_orb			= this.mc.SearchMovieInstance("orb", true);
			_crystal		= this.mc.SearchMovieInstance("crystal", true);
			
			_numMateria		= new NumDigit8(_materia.SearchMovieInstance("num", true));
			_numOrb			= new NumDigit8(_orb.SearchMovieInstance("num", true));
			_numCrystal		= new NumDigit8(_crystal.SearchMovieInstance("num", true));
			
			_rune1			= this.mc.SearchMovieInstance("rune1", true);
			_rune2			= this.mc.SearchMovieInstance("rune2", true);
			
			_targetRune1	= _rune1.SearchMovieInstance("target", true);
			_targetRune2	= _rune2.SearchMovieInstance("target", true);
			
			_btnRuneInfo1	= new SubButton(_rune1.SearchMovieInstance("btnInfo", true));
			_btnRuneInfo2	= new SubButton(_rune2.SearchMovieInstance("btnInfo", true));
			
			_numRune1		= new NumDigit3(_rune1.SearchMovieInstance("num", true));
			_numRune2		= new NumDigit3(_rune2.SearchMovieInstance("num", true));
			
			setMissionName(string.Empty);

			_materia.SetVisible(false);
			_orb.SetVisible(false);
			_crystal.SetVisible(false);
			_numMateria.setVisible(false);
			_numOrb.setVisible(false);
			_numCrystal.setVisible(false);
			_rune1.SetVisible(false);
			_rune2.SetVisible(false);
			_targetRune1.SetVisible(false);
			_targetRune2.SetVisible(false);
			_btnRuneInfo1.setVisible(false);
			_btnRuneInfo2.setVisible(false);
			_numRune1.setVisible(false);
			_numRune2.setVisible(false);

			//報酬称号関連
			_flag		= this.mc.SearchMovieInstance("flag", true);
			_flag.Visible = false;
			_targetFlag	= _flag.SearchMovieInstance("target", true);
		}
		
		#endregion
		
		#region entities
		
		public void initialize(MissionDetailInfo detail) {
			// Everything is shown first so the setters below only need to hide what has no data.
			_materia.SetVisible(true);
			_orb.SetVisible(true);
			_crystal.SetVisible(true);
			_numMateria.setVisible(true);
			_numOrb.setVisible(true);
			_numCrystal.setVisible(true);
			_rune1.SetVisible(true);
			_rune2.SetVisible(true);
			_targetRune1.SetVisible(true);
			_targetRune2.SetVisible(true);
			_btnRuneInfo1.setVisible(true);
			_btnRuneInfo2.setVisible(true);
			_numRune1.setVisible(true);
			_numRune2.setVisible(true);
			
			MissionDetail self	= this;
			this._dataList		= detail.conditionList;
			
			// Both lists start empty on each initialize; _visibleUnitList stays ordered top to
			// bottom, which the prev/next walks in _checkShowcaseVisible depend on.
			_visibleUnitList	= new ListEx<MissionDetailUnit>();
			_restUnitList		= new ListEx<MissionDetailUnit>();
			
			_data				= detail;
			
			setMissionName(detail.missionName);
			setRune1(detail.rewardInfo.rune1);
			setRune2(detail.rewardInfo.rune2);
			setFlag(detail.rewardInfo.rewardFlagNameLwf);
			setRewardMateria(detail.rewardInfo.rewardMateria);
			setRewardOrb(detail.rewardInfo.rewardOrb);
			setRewardCrystal(detail.rewardInfo.rewardCrystal);
			
			// Runs after all the setters because it stacks only the items they left visible.
			_updateRewardPosition();

			_btnRuneInfo1.init();
			// The boolean payload tells listeners which rune was pressed: true for the first,
			// false for the second.
			_btnRuneInfo1.AddEH(SubButton.PRESS, ()=>{
				self.DispatchEventE(MissionDetailEvent.PRESS_RUNE_INFO, true);
			});
			_btnRuneInfo2.init();
			_btnRuneInfo2.AddEH(SubButton.PRESS, ()=>{
				self.DispatchEventE(MissionDetailEvent.PRESS_RUNE_INFO, false);
			});
			
			// Builds a doubly linked chain over the conditions so _checkShowcaseVisible can grow
			// the visible run from either end, and gives row i the fixed y (UNIT_H + DISTANCE) *
			// i.
			for(int j = _dataList.Length, i = 0; i < j; i++) {
				MissionConditions data = _dataList[i];
				if(i - 1 >= 0) {
					data.prev = _dataList[i - 1];
				}
				else {
					_dataList[i].prev	= null;
				}
				if(i + 1 < _dataList.Length) {
					_dataList[i].next	= _dataList[i + 1];
				}
				else {
					_dataList[i].next	= null;
				}
				
				float y = (UNIT_H + DISTANCE) * i;
				data.y = (UNIT_H + DISTANCE) * i;
				// Only rows inside the window at the starting scroll get a movie here, tested
				// without the _target offset; the rest are created or recycled later while
				// scrolling.
				if(VISIBLE_MAX < y && y < VISIBLE_MIN) {
					Action<LWF.Movie> initFunction = delegate(LWF.Movie movie) {
						MissionDetailUnit unit = new MissionDetailUnit(movie);
						unit.initialize(data);
						unit.setY(data.y);
						self._visibleUnitList.Add(unit);
					};
					
					// The name uses the visible count, which grows only inside initFunction, so
					// names stay distinct only if AttachMovie runs the callback before returning.
					_target.AttachMovie(LINKAGE_UNIT, "unit" + _visibleUnitList.Length, -1, false, null, initFunction);
				}
			}
			// Sets the scroll range and scroll bar before the swipe handlers are armed.
			_update();
			_setSwipe();

			_pointPlusX = this.mc.x + Mathf.FloorToInt(_width / 2) - 420;
			_pointPlusY = this.mc.y + Mathf.FloorToInt(_height / 2) - 294;
		}

		public void setMissionName(string value) {
			this.setTxt("missionName", value);
		}
		
		/// <summary>
		/// A null rune hides its block. Otherwise the previous rune movie is detached under the
		/// same instance name before the new one is attached, so repeated calls replace it rather
		/// than stack a second one.
		/// </summary>
		public void setRune1(MissionRuneData rune) {
			if (rune == null) {
				this._rune1.Visible = false;
				return;
			}

			this._rune1.SetText("txtName", rune.name);
			this._targetRune1.DetachLWFObject("reward_rune1");
			this._numRune1.setNum(rune.number);
			this._attachLWF(this._targetRune1, "rune_m."+rune.lwfName, "reward_rune1", null, false);
			
		}

		public void setRune2(MissionRuneData rune) {
			if (rune == null) {
				this._rune2.Visible = false;
				return;
			}

			this._rune2.SetText("txtName", rune.name);
			this._targetRune2.DetachLWFObject("reward_rune2");
			this._numRune2.setNum(rune.number);
			this._attachLWF(this._targetRune2, "rune_m."+rune.lwfName, "reward_rune2", null, false);
			
		}
		
		
		/// <summary>
		/// Follows the same replace pattern as the runes, using the "flag_l." prefix; a null name
		/// hides the flag block.
		/// </summary>
		public void setFlag(string flagName) {
			if (flagName == null) {
				this._flag.Visible = false;
				return;
			}
			this._flag.Visible = true;
			this._targetFlag.DetachLWFObject("reward_flag");
			this._attachLWF(this._targetFlag, "flag_l."+flagName, "reward_flag", null, false);
			
		}
		
		/// <summary>
		/// Zero or negative amounts hide the icon and leave the old number untouched.
		/// </summary>
		public void setRewardMateria(int value) {
			if(value > 0) {
				this._materia.Visible = true;
				this._numMateria.setNum(value);
			}
			else {
				this._materia.Visible = false;
			}
		}
		
		public void setRewardOrb(int value) {
			if(value > 0) {
				this._orb.Visible = true;
				this._numOrb.setNum(value);
			}
			else {
				this._orb.Visible = false;
			}
		}
		
		public void setRewardCrystal(int value) {
			if(value > 0) {
				this._crystal.Visible = true;
				this._numCrystal.setNum(value);
			}
			else {
				this._crystal.Visible = false;
			}
		}
		
		/// <summary>
		/// Stacks the visible reward items downward from y = -123.5 in a fixed order, advancing 35
		/// after a currency and 135 after a rune or the flag. Example: with only the orb hidden,
		/// materia lands at -123.5, crystal at -88.5, rune1 at -53.5, rune2 at 81.5 and the flag at
		/// 216.5.
		/// </summary>
		private void _updateRewardPosition() {
			float y			= -123.5f;
			ListEx<LWF.Movie> trArr	= new ListEx<LWF.Movie>{_materia, _orb, _crystal, _rune1, _rune2, _flag};
			ListEx<float> yPlusArr	= new ListEx<float>{35, 35, 35, 135, 135, 135};
			for(int i = 0; i < 6; i++) {
				if(trArr[i].Visible == true) {
					trArr[i].y = y;
					y += yPlusArr[i];
				}
			}
		}
		
		private void _checkShowcaseVisible() {
			// Walks backward so RemoveAt does not skip entries; rows that left the window are
			// hidden and parked in _restUnitList.
			int j = _visibleUnitList.Length;
			while(j > 0) {
				j--;
				MissionDetailUnit unit = _visibleUnitList[j];
				float y = unit.getY() + _target.y - TARGET_Y;
				if(y < VISIBLE_MAX || VISIBLE_MIN < y) {
					unit.setVisible(false);
					_visibleUnitList.RemoveAt(j);
					_restUnitList.Add(unit);
				}
			}
			// When every row left at once, as in a fast fling, there is no end to grow from. A
			// binary search over _dataList, whose y values rise with index, finds some row inside
			// the window; a row with y <= VISIBLE_MAX lies above it, so the search moves on to
			// later rows.
			if(_visibleUnitList.Length == 0) {
				int first = 0;
				int last = _dataList.Length;
				int nowPoint = 0;
				
				while(first <= last) {
					nowPoint = Mathf.FloorToInt((first + last) / 2);
					float y = _dataList[nowPoint].y + _target.y - TARGET_Y;
					if(VISIBLE_MAX < y && y < VISIBLE_MIN) {
						break;
					}
					if(y <= VISIBLE_MAX) {
						first = nowPoint + 1;
					}
					else {
						last = nowPoint - 1;
					}
				}
				
				// first > last means the search ended without finding a row in view, so nothing is
				// shown.
				if(first > last) {
					return;
				}
				else {
					MissionDetailUnit unit = null;
					// Pooled units are taken from the end of the rest list. A new movie is
					// attached only when the pool is empty, and it is named with the total count
					// so the names stay in the 0..n-1 range finalize detaches.
					if(_restUnitList.Length > 0) {
						int index = _restUnitList.Length - 1;
						unit = _restUnitList[index];
						_restUnitList.RemoveAt(index);
					}
					else {
						int nowSum = _visibleUnitList.Length + _restUnitList.Length;
						
						_target.AttachMovie(LINKAGE_UNIT, "unit" + nowSum, -1, false, null, delegate(LWF.Movie movie) {
							unit = new MissionDetailUnit(movie);
						});
					}
					// Relies on AttachMovie having already run its callback, so unit is set by
					// this point.
					unit.initialize(_dataList[nowPoint]);
					unit.setY(_dataList[nowPoint].y);
					unit.setVisible(true);
					_visibleUnitList.Insert(0, unit);
				}
			}
			
			// Prepends rows above the first visible one, following prev links, while they are
			// still below the window's top edge.
			MissionDetailUnit pastUnit = null;
			MissionConditions prev = _visibleUnitList[0].data.prev;
			while(prev != null) {
				float y = prev.y + _target.y - TARGET_Y;
				if(VISIBLE_MAX < y) {
					if(_restUnitList.Length > 0) {
						int index = _restUnitList.Length - 1;
						pastUnit = _restUnitList[index];
						_restUnitList.RemoveAt(index);
					}
					else {
						int nowSum = _visibleUnitList.Length + _restUnitList.Length;
						_target.AttachMovie(LINKAGE_UNIT, "unit" + nowSum, -1, false, null, delegate(LWF.Movie movie) {
							
							pastUnit = new MissionDetailUnit(movie);
							
						});
					}
					pastUnit.initialize(prev);
					pastUnit.setY(prev.y);
					pastUnit.setVisible(true);
					_visibleUnitList.Insert(0, pastUnit);
					prev = prev.prev;
				}
				else{
					break;
				}
			}
			
			// Appends rows below the last visible one, following next links, while they are still
			// above the window's bottom edge.
			MissionDetailUnit backUnit = null;
			MissionConditions next;
			next = _visibleUnitList[_visibleUnitList.Length - 1].data.next;
			while(next != null) {
				float y = next.y + _target.y - TARGET_Y;
				if(VISIBLE_MIN > y) {
					if(_restUnitList.Length > 0) {
						int index = _restUnitList.Length - 1;
						backUnit = _restUnitList[index];
						_restUnitList.RemoveAt(index);
					}
					else {
						Jalsato.Ville.ErrorEngine.LogError("Error ??");
						int nowSum = _visibleUnitList.Length + _restUnitList.Length;
						_target.AttachMovie(LINKAGE_UNIT, "unit" + nowSum, -1, false, null, delegate(LWF.Movie movie) {
							backUnit = new MissionDetailUnit(movie);
						});
					}
					backUnit.initialize(next);
					backUnit.setY(next.y);
					backUnit.setVisible(true);
					_visibleUnitList.Add(backUnit);
					next = next.next;
				}
				else {
					break;
				}
			}
			_update();
		}
		
		/// <summary>
		/// Content height is the pitch times the row count. A list taller than SHOW_AREA_H - 15
		/// must scroll, and _btnsH becomes the lowest allowed _target.y as a positive distance.
		/// Example: content 1000 gives _btnsH = 1000 - 404 - 75 + 15 = 536, so _target.y ranges
		/// from -536 to 75. When no scrolling is needed, _btnsH keeps its previous value.
		/// </summary>
		private void _update() {
			if((UNIT_H + DISTANCE) * _dataList.Length + 15 > SHOW_AREA_H) {
				this._btnsH = (UNIT_H + DISTANCE) * this._dataList.Length - SHOW_AREA_H - TARGET_Y + 15;
				this._isMustSwipe = true;
			}
			else {
				this._isMustSwipe = false;
			}
			_scrollBar.setScroll(SHOW_AREA_H, (UNIT_H + DISTANCE) * _dataList.Length, TARGET_Y, _target.y);
		}

		#region private SwipeManager
		/// <summary>
		/// Extra spacing added to UNIT_H to form the row pitch.
		/// </summary>
		private float DISTANCE;

		private float _btnsH;

		private float _firstX;
		private float _firstY;
		private float _beforeY;
		private float _beforeTargetY;
		private float _movePower;
		private bool _isPressBtn;
		private bool _isMustSwipe;
		/// <summary>
		/// When true, _checkSwipe treats the finger as not moving, which freezes the list.
		/// </summary>
		private bool _anyPressed;
		
		private float _pointPlusX;
		private float _pointPlusY;
		/// <summary>
		/// Resets the gesture by dropping the frame and button handlers. It then either waits for a
		/// press or, when a press interrupted an inertia scroll, starts a drag at once.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false) {
			MissionDetail self = this;
			_anyPressed = false;
			_isPressBtn = false;
			
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			if(shouldStartSwipeImmeidately) {
				self._startSwipe();
			}
			else {
				_btnBase.AddEH(LwfButtonEvent.PRESS, () => {
						self._startSwipe();
				});
			}
		}
		
		/// <summary>
		/// Records the start point and time of a drag. _t0 acts as a tap guard, which _checkSwipe
		/// clears once the finger travels far enough or 0.3 s pass.
		/// </summary>
		private void _startSwipe() {
			initTouchScale();
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			_firstX = this.touchX;
			_firstY = this.touchY;
			this._t0 = this._t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			this._beforeY		= _firstY;
			this._beforeTargetY	= _target.y;
			MissionDetail self = this;
			
			_btnBase.AddEH(LwfButtonEvent.RELEASE, () => {
				self._endSwipe();
			});
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => {
				self._endSwipe();
			});
			
			// Per-frame tracking runs only when the list can scroll; otherwise a release just
			// re-arms the gesture.
			if(_isMustSwipe) {
				mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					self._checkSwipe();
					float nowX = this.touchX;
					float nowY = this.touchY;
					float nowT = Time.time;
					if(_t0 != 0) {
						self._checkSwipe();
					}
					else if(_pX1 != nowX || _pY1 != nowY || nowT - _t1 > 0.3f) {
						_t1 = nowT;
						_pX0 = _pX1;
						_pX1 = nowX;
						_pY0 = _pY1;
						_pY1 = nowY;
						self._checkSwipe();
					}
				});
			}
		}

		private float _t0;
		private float _t1;
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;
		/// <summary>
		/// While the tap guard is set, movement under ScreenParameters.DragStartThreshold within
		/// 0.3 s is ignored, so a tap does not nudge the list.
		/// </summary>
		private void _checkSwipe() {
			var nowX	= this.touchX;
			var nowY	= this.touchY;
			if(_t0 != 0) {
				var vec		= new Vector2(nowX - _firstX, nowY - _firstY);
				var moveDis	= vec.magnitude;
				if(moveDis < ScreenParameters.DragStartThreshold) {
					if(Time.time - this._t0 <= 0.3f) {
						return;
					}
					else {
						_t0 = 0;
					}
				}
				else {
					_t0 = 0;
				}
			}
			if(_anyPressed) {
				nowY = _beforeY;
			}

			// The list follows the finger by its y change since the last frame and is then clamped
			// to the range [-_btnsH, TARGET_Y].
			_target.y -= (_isMustSwipe) ? (_beforeY - nowY) : 0;

			if(_target.y < -_btnsH) {
				_target.y = -_btnsH;
			}
			else if(_target.y > TARGET_Y) {
				_target.y = TARGET_Y;
			}
			// Only the movement left after clamping is passed to the paper edge.
			float moveY = _target.y - _beforeTargetY;
			_paperEdge.setMove(moveY);
			_scrollBar.setScroll(SHOW_AREA_H, (UNIT_H + DISTANCE) * _dataList.Length, TARGET_Y, _target.y);

			_beforeY	= nowY;
			_beforeTargetY = _target.y;
			
			_checkShowcaseVisible();
			
		}
		
		/// <summary>
		/// Takes the last sample delta as the fling speed. Under 1 in either direction, or with no
		/// scroll range, the gesture re-arms; otherwise inertia runs every frame and a new press
		/// restarts a drag immediately.
		/// </summary>
		private void _endSwipe() {
			MissionDetail self = this;
			if(this._t0 != 0) {
				self._t0 = 0;
			}

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			_movePower = _isMustSwipe ? (_pY1 - _pY0) : 0;
			if(_movePower < 1f && _movePower > -1f || (_btnsH <= 0 || !_isMustSwipe)) {
				_setSwipe();
			}
			else {
				_btnBase.AddEH(LwfButtonEvent.PRESS, () => {
					self._setSwipe(true);
				});
				mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					self._lastMoveSwipe();
				});
			}

		}
		
		/// <summary>
		/// Each frame the speed shrinks to 80 %; starting at 20 it drops below 1 after 14 frames
		/// (20 × 0.8^14 ≈ 0.88). Reaching either bound clamps _target.y and ends the loop.
		/// </summary>
		private void _lastMoveSwipe() {
			
			_movePower *= 0.8f;
			float targetY = _target.y;
			float before = _target.y;
			_target.y += _movePower;
			
			if(_target.y < -_btnsH) {
				this._movePower = this._btnsH - Mathf.Abs(before);

				_target.y = -this._btnsH;
			}else if(_target.y > this.TARGET_Y) {
				this._movePower = this.TARGET_Y - before;

				_target.y = this.TARGET_Y;
			}
			
			if(this._movePower < 1 && _movePower > -1) {
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			if(this._target.y <= -this._btnsH) {
				this._target.y = -this._btnsH;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(this._target.y >= this.TARGET_Y) {
				this._target.y = this.TARGET_Y;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			// Passes this frame's actual movement, measured after clamping.
			_paperEdge.setMove(_target.y - targetY);
			_scrollBar.setScroll(SHOW_AREA_H, (UNIT_H + DISTANCE) * _dataList.Length, TARGET_Y, _target.y);
			_beforeTargetY = _target.y;
			_checkShowcaseVisible();
		}

		private void _setScrollBar() {
			_scrollBar.setScroll(SHOW_AREA_H, (UNIT_H + DISTANCE) * _dataList.Length, TARGET_Y, _target.y);
		}
		#endregion
		
		/// <summary>
		/// Detaches rows by the "unit" + index names used when attaching them, for indices up to
		/// the visible plus pooled count. It then clears the handlers and finalizes the owned
		/// widgets before the base.
		/// </summary>
		public override void finalize() {
			int num = _visibleUnitList.Length + _restUnitList.Length;
			for(int i = 0; i < num; i++) {
				_target.DetachMovie("unit" + i);
			}
			num = _dataList.Length;
			for (int j = 0; j < num; j++){
				_dataList[j] = null;
			}
			
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			_btnBase = null;
			
			_scrollMaskSet = null;
			
			_target = null;
			
			_paperEdge.finalize();
			_paperEdge = null;
			
			_scrollBar.finalize();
			_scrollBar = null;
			
			_materia = null;
			_orb = null;
			_crystal = null;
			
			_numMateria.finalize();
			_numMateria = null;
			_numOrb.finalize();
			_numOrb = null;
			_numCrystal.finalize();
			_numCrystal = null;
			
			_rune1 = null;
			_rune2 = null;
			
			_numRune1.finalize();
			_numRune2.finalize();
			_numRune1 = null;
			_numRune2 = null;
			
			_targetRune1 = null;
			_targetRune2 = null;
			
			_btnRuneInfo1.finalize();
			_btnRuneInfo1 = null;
			_btnRuneInfo2.finalize();
			_btnRuneInfo2 = null;
			
			base.finalize();

		}
		
		#endregion
		
		#region フィールド

		private LWF.Button _btnBase;

		private LWF.Movie _scrollMaskSet;
		
		private LWF.Movie _target;

		private NumDigit3 _numRune1;
		private NumDigit3 _numRune2;
		
		private PaperEdgeRow _paperEdge;
		private ScrollBarRow _scrollBar;
		
		private LWF.Movie _materia;
		private LWF.Movie _orb;
		private LWF.Movie _crystal;
		
		private NumDigit8 _numMateria;
		private NumDigit8 _numOrb;
		private NumDigit8 _numCrystal;
		
		private LWF.Movie _rune1;
		private LWF.Movie _rune2;
		
		private LWF.Movie _targetRune1;
		private LWF.Movie _targetRune2;
		
		private SubButton _btnRuneInfo1;
		private SubButton _btnRuneInfo2;

		private LWF.Movie _flag;

		private LWF.Movie _targetFlag;

		private MissionDetailInfo _data;
		private ListEx<MissionConditions> _dataList;
		private ListEx<MissionDetailUnit> _visibleUnitList;
		private ListEx<MissionDetailUnit> _restUnitList;
		
		#endregion
	}
}
