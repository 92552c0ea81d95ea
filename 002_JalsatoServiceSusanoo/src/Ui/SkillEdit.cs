/*
 * Runs a skill editing screen: header widgets plus a vertically scrolling list with one row per
 * SkillEffectData, attached under the target movie. Touch input comes through the btnBase button:
 * PRESS starts a swipe, and RELEASE or ROLL_OUT ends it. While the list is taller than the visible
 * area, an ENTER_FRAME handler tracks the finger. A short press on a row button dispatches
 * PRESS_SKILLEFFECT_BTN, a drag scrolls the list, and a fast release keeps scrolling with decaying
 * inertia. Call the constructor, then init, then finalize.
 */
using Jalsato;
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
	internal class SkillEdit : ViewBase {

		private LWF.Movie _iconTarget;
		private LWF.Movie _nameMc;

		private ButtonPrice _btnReset;

		private SubButton _btnInfoLord;
		private SubButton _btnInfoSkill;
		private NumDigit3 _numLv;
		
		private GaugeSkillEdit _gaugeSkillPoint;
		
		private LWF.Button _btnBase;

		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _target;
		private ListEx<UnitScrollSkillEdit> _btnArr;
		private UnitScrollSkillEdit _nowUnit;
		private BtnUnitSkillEdit _nowBtn;
		private LWF.Movie _nowTarget;
		private PaperEdgeRow _paperEdge;
		private float _btnsH;
		/// <summary>
		/// Start point of the touch; press hit-tests use this point, not the current one.
		/// </summary>
		private float _firstX;
		private float _firstY;
		private float _beforeY;
		private float _beforeTargetY;
		/// <summary>
		/// Last scroll step; on release it becomes the last sampled finger speed and then decays
		/// for inertia.
		/// </summary>
		private float _movePower;
		private bool _isPressBtn;
		/// <summary>
		/// True when the rows plus a 15 margin exceed SHOW_AREA_H; only then are frames tracked and
		/// inertia allowed.
		/// </summary>
		private bool _isMustSwipe;
		/// <summary>
		/// Set once a row button is pressed during this touch; it pins the scroll so the list stops
		/// following the finger.
		/// </summary>
		private bool _anyPressed;

		private bool _isTablet;
		private float _width;
		private float _height;
		/// <summary>
		/// Offsets from local to touch coordinates: the mc position plus half the screen size,
		/// floored.
		/// </summary>
		private float _pointPlusX;
		private float _pointPlusY;

		/// <summary>
		/// A non-zero _t0 means the touch is not yet classed as a tap, hold or drag; the _pX/_pY
		/// pairs hold the last two finger samples, which give the release speed.
		/// </summary>
		private float _t0 = 0f;
		private float _t1 = 0f;
		private float _pX0 = 0f;
		private float _pY0 = 0f;
		private float _pX1 = 0f;
		private float _pY1 = 0f;

		private string LINKAGE_UNIT = "_skillEdit__sita_skillUnit";
		private float DISTANCE = 6f;
		private float BTN_H = 105f;
		private float TARGET_Y = 227f;
		private float SHOW_AREA_H = 334f;
		/// <summary>
		/// A row is hidden once its top lies below VISIBLE_MIN or its bottom above VISIBLE_MAX.
		/// </summary>
		private float VISIBLE_MAX = 105f;
		private float VISIBLE_MIN = 548f;
		
		/// <summary>
		/// Looks up the children by instance name and moves the view to getMcPoint; width and
		/// height later feed _pointPlusX and _pointPlusY.
		/// </summary>
		public SkillEdit(LWF.Movie mc, float width, float height, bool isTablet) : base(mc) {
			this._btnReset = new ButtonPrice(mc.SearchMovieInstance("btnResetSkillEdit", true));
			this._btnInfoLord = new SubButton(mc.SearchMovieInstance("btnInfoLordSkillEdit", true));
			this._btnInfoSkill = new SubButton(mc.SearchMovieInstance("btnInfoSkillSkillEdit", true));
			this._numLv = new NumDigit3(mc.SearchMovieInstance("numLv", true));
			this._gaugeSkillPoint = new GaugeSkillEdit(mc.SearchMovieInstance("gaugeSkillPoint", true));
			this._iconTarget = mc.SearchMovieInstance("iconTarget", true);
			this._nameMc = mc.SearchMovieInstance("nameMc", true);
			this._btnBase = ButtonSearcher.search(mc, "btnBase");
			this._scrollMaskSet = mc.SearchMovieInstance("scrollMaskSet", true);
			this._target = this._scrollMaskSet.SearchMovieInstance("target", true);
			this._paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance("paperEdge", true), new ListEx<float>() {177.35f, 155.35f, 177.35f, 155.35f}, new ListEx<float>() {177.35f, 155.35f, 177.35f, 155.35f}, 665.40f);
			
			this._width = width;
			this._height = height;
			this._isTablet = isTablet;
			
			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}
		
		public LWF.Point getMcPoint() {
			return new LWF.Point(-438, -256);
		}

		public void init (SkillData skillData) {
			var me = this;
			this._nameMc.GotoAndStop(skillData.LordName);
			this.setTxt("txtSkillName", skillData.SkillName);
			this._attachLWF(_iconTarget, "icon_big." + skillData.LordName, "icon");
			this._numLv.setNum(skillData.NumLv);
			this._gaugeSkillPoint.setGauge(skillData.NumNowSkillPoint, skillData.NumMaxSkillPoint);
			this._btnReset.setPrice(skillData.TypeResetPrice, skillData.NumResetPrice, skillData.IsEnoughReset);
			// Handlers are cleared before adding, so calling init again does not stack them.
			this._btnReset.ClearEH(SubButton.PRESS);
			this._btnReset.AddEH(SubButton.PRESS, () => { me._pressReset(); });
			this._btnReset.init();
			if(skillData.NumResetPrice == 0) this._btnReset.disable();
			this._btnInfoLord.ClearEH(SubButton.PRESS);
			this._btnInfoLord.AddEH(SubButton.PRESS, () => { me._pressInfoLord(); });
			this._btnInfoLord.init();
			this._btnInfoSkill.ClearEH(SubButton.PRESS);
			this._btnInfoSkill.AddEH(SubButton.PRESS, () => { me._pressInfoSkill(); });
			this._btnInfoSkill.init();

			this._btnArr = new ListEx<UnitScrollSkillEdit>();
			var unitCount = skillData.SkillEffectDataArr.Length;
			{ var i=0; for (var e=unitCount; i<e; i++) { var seData=skillData.SkillEffectDataArr[i];
				{ var p = this;
				// Row i is attached as "unit" + i at y = 111 * i (BTN_H + DISTANCE); finalize
				// detaches it by that name.
				_target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, (LWF.Movie nextMoveiClip) => {
						UnitScrollSkillEdit btnUnitSkillEdit = new UnitScrollSkillEdit(nextMoveiClip);
						btnUnitSkillEdit.init(seData.NumLv, seData.IsDisable, seData.IsNew, seData.EffectDataArr);
						btnUnitSkillEdit.setY((p.BTN_H + p.DISTANCE) * i);
						p._btnArr.Add(btnUnitSkillEdit);
				});
			} }}
			
			this._pointPlusX = mc.x + MathEx.Floor(this._width / 2);
			this._pointPlusY = mc.y + MathEx.Floor(this._height / 2);
			// Example: 6 rows give 681 > 334, so _btnsH = 666 - 334 - 227 + 15 = 120 and _target.y
			// ranges from -120 to 227. With 3 rows the test passes at 348, but _btnsH is -213, so
			// inertia is skipped.
			if((DISTANCE + BTN_H) * unitCount + 15 > SHOW_AREA_H) {
				this._btnsH = (BTN_H + DISTANCE) * unitCount - SHOW_AREA_H - TARGET_Y + 15;
				this._isMustSwipe = true;
			}else{
				this._isMustSwipe = false;
			}
			// Row NewNum - 2 starts at TARGET_Y: NewNum 5 picks row 3, so _target.y = -333 + 227 =
			// -106.
			var newUnitI = skillData.NewNum - 2 > 0 ? skillData.NewNum - 2 : 0;
			this._target.y = -(BTN_H + DISTANCE) * newUnitI + TARGET_Y;
			this._setSwipe();
		}

		private void _pressReset() {
			this.DispatchE(SkillEditEvent.PRESS_RESET);
		}
		
		private void _pressInfoLord() {
			this.DispatchE(SkillEditEvent.PRESS_INFO_LORD);
		}
		
		private void _pressInfoSkill() {
			this.DispatchE(SkillEditEvent.PRESS_INFO_SKILL);
		}
		
		/// <summary>
		/// Resets the per-touch state and all touch handlers, then waits for the next PRESS. When
		/// called from a press during inertia, it starts a swipe at once, so the moving list is
		/// caught.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false) {
			var me = this;
			
			this._anyPressed = false;
			this._isPressBtn = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			if(shouldStartSwipeImmeidately){
				me._startSwipe();
			}else{
				this._btnBase.AddEH(LwfButtonEvent.PRESS, () => {
					me._startSwipe();
				});
			}
		}
		
		/// <summary>
		/// Example: with _target.y at 227, row 4 at y 444 has its top at 671 &gt; 548 and is
		/// hidden; row 0 spans 227 to 332 and is shown.
		/// </summary>
		private void _checkShowcaseVisible() {
			var unitCount = this._btnArr.Length;
			{ var i=0; for (var e=unitCount; i<e; i++) { var btnUnitSkillEdit=this._btnArr[i];
				if(btnUnitSkillEdit != null) {
					var myMinY = btnUnitSkillEdit.getY() + this._target.y;
					var myMaxY = btnUnitSkillEdit.getY() + BTN_H + this._target.y;
					if(myMinY > VISIBLE_MIN || myMaxY < VISIBLE_MAX) {
						btnUnitSkillEdit.setVisible(false);
					}else{
						btnUnitSkillEdit.setVisible(true);
					}
				}
			} }
		}
		
		private void _startSwipe() {
			var me = this;
			this.initTouchScale();
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._nowBtn = null;
			this._firstX = this.touchX;
			this._firstY = this.touchY;
			this._t0 = (float)Time.time;
			this._t0 = this._t1 = (float)Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;
			this._beforeY = this._firstY;
			this._beforeTargetY = this._target.y;
			this._movePower = 0;
			this._btnBase.AddEH(LwfButtonEvent.RELEASE, () => {
				me._endSwipe();
			});
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => {
				me._endSwipe();
			});
			// Without per-frame tracking a short list never scrolls, and taps are resolved only in
			// _endSwipe.
			if(this._isMustSwipe) {
				this.mc.AddEH(LwfEvent.ENTER_FRAME, () => {
					var x = this.touchX;
					var y = this.touchY;
					var t = (float)Time.time;
					if(this._t0 != 0) {
						this._checkSwipe();
					} else if (this._pX1 != x || this._pY1 != y || t - this._t1 > 0.3f) {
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
		
		/**
		 * Swipeしていない且つ、製作物ボタン押下しているかチェック
		 */
		private void _checkBtnPush() {
			// Bounds are the button size shifted by every parent offset into touch coordinates,
			// and tArr must run parallel to bArr. The first hit in a row is pressed, and
			// _anyPressed then pins scrolling.
			var unitCount = this._btnArr.Length;
			{ var i=0; for (var e=unitCount; i<e; i++) { var btnUnitSkillEdit=this._btnArr[i];
				var bArr = btnUnitSkillEdit.getBtnArr();
				var tArr = btnUnitSkillEdit.getTargetArr();
				if(bArr != null && !btnUnitSkillEdit.getIsDisable()) {
					var btnCount = bArr.Length;
					{ var k=0; for (var j=btnCount; k<j; k++) { var btn=bArr[k];
						var t = tArr[k];
						var size = btn.getSize();
						var minX = size.getMinX() + this._target.x + this._pointPlusX + btnUnitSkillEdit.getX() + t.x;
						var maxX = size.getMaxX() + this._target.x + this._pointPlusX + btnUnitSkillEdit.getX() + t.x;
						var minY = size.getMinY() + this._target.y + this._pointPlusY + btnUnitSkillEdit.getY() + t.y;
						var maxY = size.getMaxY() + this._target.y + this._pointPlusY + btnUnitSkillEdit.getY() + t.y;
						if(this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY) {
							this._nowBtn = btn;
							this._nowBtn.press();
							this._isPressBtn = true;
							this._nowUnit = btnUnitSkillEdit;
							this._nowTarget = t;
							this._anyPressed = true;
							this.OnTap();
							break;
						}
					} }
				}
			} }
		}
		
		/**
		 * Swipeしているかチェック
		 */
		private void _checkSwipe() {
			var x = this.touchX;
			var y = this.touchY;
			// Under DragStartThreshold and held over 0.3 s counts as a hold and hit-tests the
			// buttons. Under it but shorter returns without scrolling. Past it counts as a drag
			// and presses nothing.
			if(this._t0 != 0) {
				var v = new Vector2(x - this._firstX, y - this._firstY);
				var dir = v.magnitude;
				if(dir < ScreenParameters.DragStartThreshold) {
					if((float)Time.time - this._t0 > 0.3f) {
						this._t0 = 0;
						this._checkBtnPush();
					} else {
						return;
					}
				} else {
					this._t0 = 0;
				}
			}
			// Pinning y to _beforeY makes the scroll step zero while a button is held.
			if(this._anyPressed == true) y = this._beforeY;
			// Follows the finger's move since the last frame: _beforeY 400 and y 390 lower
			// _target.y by 10.
			this._target.y -= this._isMustSwipe ? this._beforeY - y : 0;
			if(this._target.y < -this._btnsH) {
				this._target.y = -this._btnsH;
			}else if(this._target.y > TARGET_Y) {
				this._target.y = TARGET_Y;
			}
			var move = this._target.y - this._beforeTargetY;
			this._paperEdge.setMove(move);
			this._movePower = move;
			this._beforeY = y;
			this._beforeTargetY = this._target.y;
			this._checkShowcaseVisible();
			this._checkBtnPushing();
		}
		
		/**
		 * 製作物ボタンを押下し続けているか
		 */
		private void _checkBtnPushing() {
			// Releases the held button once the latest sampled point leaves its bounds, recomputed
			// with the current scroll.
			if(this._nowBtn == null) return;
			if(this._isPressBtn) {
				var size = this._nowBtn.getSize();
				var minX = size.getMinX() + this._target.x + this._pointPlusX + this._nowUnit.getX() + this._nowTarget.x;
				var maxX = size.getMaxX() + this._target.x + this._pointPlusX + this._nowUnit.getX() + this._nowTarget.x;
				var minY = size.getMinY() + this._target.y + this._pointPlusY + this._nowUnit.getY() + this._nowTarget.y;
				var maxY = size.getMaxY() + this._target.y + this._pointPlusY + this._nowUnit.getY() + this._nowTarget.y;
				if(this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY) {
					this._isPressBtn = false;
					this._nowBtn.release();
					this._nowBtn = null;
				}
			}
		}
		
		private void _endSwipe() {
			var me = this;
			this._checkShowcaseVisible();
			var x = this.touchX;
			var y = this.touchY;
			// A touch still unclassified at release is a quick tap, so the buttons are hit-tested
			// now.
			if(this._t0 != 0) {
				var v = new Vector2(x - this._firstX, y - this._firstY);
				var dir = v.magnitude;
				if(dir < ScreenParameters.DragStartThreshold) {
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				this._t0 = 0;
			}
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			var tmpY = this._firstY - y;
			var isTapping = false;
			// A tap needs a pressed button and less than 1 unit of vertical travel from the start
			// point.
			if(this._isPressBtn && tmpY < 1 && tmpY > -1) {
				isTapping = true;
				this._onPress();
				this._setSwipe();
			}
			if(!isTapping) {
				if(this._isPressBtn) this._nowBtn.release();
				// A quick tap leaves both samples at the start point, so its speed is 0.
				this._movePower = this._isMustSwipe ? this._pY1 - this._pY0 : 0;
				// A small speed, no scroll range or a short list ends the gesture. Otherwise
				// inertia runs each frame, and a new PRESS catches the list.
				if(this._movePower < 1 && this._movePower > -1 || this._btnsH <= 0 || !this._isMustSwipe) {
					this._setSwipe();
				}else{
					this._btnBase.AddEH(LwfButtonEvent.PRESS, () => {
						this._setSwipe(true);
					});
					this.mc.AddEH(LwfEvent.ENTER_FRAME, () => {
						me._lastMoveSwipe();
					});
				}
			}
		}
		
		/**
		 * まだSwipeの勢いが残っている時の処理
		 */
		private void _lastMoveSwipe() {
			// Speed decays by 0.8 per frame, so 20 falls below 1 after 14 frames. Reaching either
			// bound clamps the list and stops the inertia at once.
			this._movePower *= 0.8f;
			var y = this._target.y;
			this._target.y += this._movePower;
			if(this._movePower < 1 && this._movePower > -1) {
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			if(this._target.y < -this._btnsH) {
				this._target.y = -this._btnsH;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}else if(this._target.y > TARGET_Y) {
				this._target.y = TARGET_Y;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			this._paperEdge.setMove(this._target.y - y);
			this._checkShowcaseVisible();
		}
		
		/**
		 * スキルポイント押下
		 */
		private void _onPress() {
			// The pressed button's data must be an EffectData, or the cast throws.
			this._nowBtn.release();
			DispatchEventE(SkillEditEvent.PRESS_SKILLEFFECT_BTN, ((EffectData)this._nowBtn.getData()).SkillEffectId);
		}
		
		public override void finalize() {
			// Handlers are cleared first so no touch or frame callback runs on the fields nulled
			// below; init must have run, since _btnArr is read.
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			var unitCount = this._btnArr.Length;
			{ var i=0; for (var e=unitCount; i<e; i++) { var btnUnitSkillEdit=this._btnArr[i];
				btnUnitSkillEdit.finalize();
				_target.DetachMovie("unit" + i);
				btnUnitSkillEdit = null;
			} }
			
			this._btnArr = null;
			this._target = null;
			this._nowBtn = null;
			this._nowTarget = null;
			this._nowUnit = null;
			this._btnBase = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._scrollMaskSet.Stop();
			this._scrollMaskSet = null;
			
			this._btnReset.ClearEH(SubButton.PRESS);
			this._btnReset.finalize();
			this._btnReset = null;
			
			this._btnInfoLord.ClearEH(SubButton.PRESS);
			this._btnInfoLord.finalize();
			this._btnInfoLord = null;
			
			this._btnInfoSkill.ClearEH(SubButton.PRESS);
			this._btnInfoSkill.finalize();
			this._btnInfoSkill = null;
			
			this._numLv.finalize();
			this._numLv = null;
			
			this._gaugeSkillPoint.finalize();
			this._gaugeSkillPoint = null;
			
			this._iconTarget.DetachLWFObject("icon");
			this._iconTarget = null;
			
			this._nameMc.Stop();
			this._nameMc = null;
			
			base.finalize();
		}
	}
}
