/*
 * Shows battle-log entries as a vertically scrolling list of rows inside an LWF movie. Only rows
 * near the visible band get a row movie; rows that leave the band go into a pool and are reused
 * for rows that enter it. A press on the base button starts a swipe. A touch that stays still is
 * hit-tested against the row buttons and on release either dispatches an event or opens a popup; a
 * fast drag keeps gliding and slows each frame. All methods share the scroll offset `_target.y`,
 * the press flags and `_nowBtn`, and the view expects the constructor, then `init`, then
 * `finalize`.
 */
using UnityEngine;
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui {
	/// <summary>
	/// List view built on ViewBase. Outside listeners get the event names below; internally it owns
	/// the row units, the scroll state and any open popup.
	/// </summary>
	class BattleLog: ViewBase {
		//--------------------------------------------------
		/// constant
		///
		public const string		BACK		= "BACK_BattleLogEvent";
		/// <summary>
		/// REPLAY is sent with the row's battle id, REVENGE with player id then battle id,
		/// VISIT_PLAYER with the player id chosen in the player menu, and SHOW_UNION with no
		/// payload.
		/// </summary>
		public const string		REPLAY		= "REPLAY_BattleLogEvent";
		public const string		REVENGE		= "REVENGE_BattleLogEvent";
		public const string		VISIT_PLAYER= "VISIT_PLAYER_BattleLogEvent";
		public const string		SHOW_UNION	= "SHOW_UNION_BattleLogEvent";

		/// <summary>
		/// Linkage of one row movie, attached into `_target` under the name "unit" plus an index.
		/// </summary>
		private string				LINKAGE_UNIT		= "_battleLog_unit";
		/// <summary>
		/// Each row takes BTN_H + DISTANCE = 233 units, so row i sits at y = 233 * i inside
		/// `_target` (row 3 at 699).
		/// </summary>
		private float				DISTANCE			= 2f;
		private float				BTN_H				= 231f;
		/// <summary>
		/// Resting top position of `_target`. Scrolling keeps `_target.y` between -`_btnsH` and
		/// this value.
		/// </summary>
		private float				TARGET_Y			= 33f;
		/// <summary>
		/// Height of the visible scroll area; content taller than this turns swiping on in
		/// `_update`.
		/// </summary>
		private float				SHOW_AREA_H			= 538f;
		/// <summary>
		/// A row stays attached while its shown y (row y + `_target.y` - TARGET_Y) is strictly
		/// between -213 and 569. At rest (`_target.y` = 33) rows at 0, 233 and 466 qualify and 699
		/// does not, so `init` attaches three rows.
		/// </summary>
		private float				VISIBLE_MAX			= -213f;
		private float				VISIBLE_MIN			= 569f;

		private string				LINKAGE_SOLDIER_SCROLL	= "_battleLog_soldierScroll";
		private string				LINKAGE_BTN_MC			= "_common__btn_btnMc";
		/// <summary>
		/// Popups are centred at WW/2, HH/2 using integer division, which gives 435 and 292.
		/// </summary>
		private int					WW						= 871;
		private int					HH						= 584;

		private string				LINKAGE_PLAYER_MENU	= "_battleLog_playerMenu";
		/// <summary>
		/// The player menu sits at this x, and its y is clamped to the range MIN_Y..MAX_Y in
		/// `_onPressPlayer`.
		/// </summary>
		private int					X_PlayerMenu			= 580;
		private int					MIN_Y					= 28;
		private int					MAX_Y					= 313;

		private string				LINKAGE_MULTI_RESULT= "_battleLog_multiResultWindow";

		//--------------------------------------------------
		/// instance
		private Button				_btnBase;
		private Movie				_scrollMaskSet;
		private Movie				_target;
		/// <summary>
		/// Row whose button the current touch is holding; null when no button is held or the finger
		/// has slid off it.
		/// </summary>
		private UnitBattleLog		_nowBtn			= null;
		private PaperEdgeRow		_paperEdge;
		private ScrollBarRow		_scrollBar;

		/// <summary>
		/// Furthest upward scroll: `_target.y` never goes below -`_btnsH`. `_update` sets it only
		/// when the content overflows.
		/// </summary>
		private float				_btnsH;
		/// <summary>
		/// Touch position when the swipe began. It is used for the button hit test and for the
		/// tap-versus-drag distance and release checks.
		/// </summary>
		private float				_firstX;
		private float				_firstY;
		/// <summary>
		/// Touch y that was last applied to the scroll, so each frame moves the list only by the
		/// new finger movement.
		/// </summary>
		private float				_beforeY;
		/// <summary>
		/// Previous `_target.y`, used to hand the paper edge the per-frame movement after clamping.
		/// </summary>
		private float				_beforeTargetY;
		/// <summary>
		/// Flick speed in units per frame for the glide after release. It comes from the last two
		/// touch samples and shrinks by 0.8 each frame.
		/// </summary>
		private float				_movePower;
		/// <summary>
		/// At most one of these press flags is set per touch, because `_checkBtnPush` stops at the
		/// first hit. `_setSwipe` clears them all.
		/// </summary>
		private bool				_isPressReplay	= false;
		private bool				_isPressRevenge	= false;
		private bool				_isPressMultiResult	= false;
		private bool				_isPressSoldier	= false;
		private bool				_isPressPlayer	= false;
		/// <summary>
		/// True when the rows are taller than the show area. When false, drags and glides never
		/// move `_target`.
		/// </summary>
		private bool				_isMustSwipe		= false;
		private bool				_anyPressed			= false;
		private bool				_isTablet;
		
		private float				_width;
		private float				_height;
		/// <summary>
		/// Offset from a row button's local bounds to touch coordinates: the movie position plus
		/// half the view width and height (floored).
		/// </summary>
		private float				_pointPlusX;
		private float				_pointPlusY;

		private bool				_isAttack;
		/// <summary>
		/// Entries are chained through prev/next in `init`, and the visibility code walks that
		/// chain.
		/// </summary>
		private ListEx<BattleLogData>	_logDataArr;
		/// <summary>
		/// Attached rows currently shown, ordered top to bottom. `_restUnitList` holds hidden rows
		/// kept for reuse.
		/// </summary>
		private ListEx<UnitBattleLog>	_visibleUnitList;
		private ListEx<UnitBattleLog>	_restUnitList;

		private SoldierScrollBattleLog	_soldierScroll;
		private Movie				_btnMcSoldierScroll;
		private Button				_btnSoldierScroll;

		private PlayerMenuBattleLog		_playerMenu;

		private MultiResultWindowBattleLog	_multiResultWindow;
		private Movie						_btnMcMultiResult;
		private Button						_btnMultiResult;

		/// <summary>
		/// `_t0` is the touch-start time while tap-versus-drag is still undecided and is set to 0
		/// once decided. `_t1` is the time of the latest touch sample.
		/// </summary>
		private float				_t0				= 0f;
		private float				_t1				= 0f;
		
		/// <summary>
		/// Previous (0) and latest (1) touch samples. `_pY1` - `_pY0` becomes the flick speed, and
		/// `_pX1`/`_pY1` is the point `_checkBtnPushing` tests.
		/// </summary>
		private float				_pX0			= 0f;
		private float				_pY0			= 0f;
		private float				_pX1			= 0f;
		private float				_pY1			= 0f;

		private string				LINKAGE_NO_LOG		= "_battleLog_noLog";

		//--------------------------------------------------
		/// constructor
		///
		public BattleLog(Movie mc, float width, float height, bool isTablet): base(mc) {
			// Finds the child movies and builds the paper edge and scroll bar with fixed layout
			// figures. It then moves the view to the fixed point from `getMcPoint`.
			this._btnBase		= ButtonSearcher.search(this.mc, "btnBase");
			this._scrollMaskSet	= this.mc.SearchMovieInstance("scrollMaskSet");
			this._target		= this._scrollMaskSet.SearchMovieInstance("target");
			this._paperEdge		= new PaperEdgeRow(
				this._scrollMaskSet.SearchMovieInstance("paperEdge"),
				new ListEx<float>(){177.35f, 155.35f, 177.35f, 155.35f, 177.35f},
				new ListEx<float>(){177.35f, 155.35f, 177.35f, 155.35f, 177.35f},
				842.75f
			);
			this._scrollBar		= new ScrollBarRow(
				this.mc.SearchMovieInstance("scrollBar"),
				520.45f,
				10f
			);

			this._width		= width;
			this._height	= height;
			this._isTablet	= isTablet;

			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}

		/// <summary>
		/// Fixed position the constructor gives the view: (-437, -267).
		/// </summary>
		public LWF.Point getMcPoint() {
			return new LWF.Point(-437f, -267f);
		}

		//--------------------------------------------------
		/// method
		///
		public void init(bool isAttack, ListEx<BattleLogData> logDataArr) {
			// With no entries, only the "noLog" movie is attached. No lists are made and no press
			// handler is added, so the view stays inert.
			if(logDataArr == null || logDataArr.Length < 1) {
				this.mc.AttachMovie(this.LINKAGE_NO_LOG, "noLog");
				return;
			}
			this._visibleUnitList	= new ListEx<UnitBattleLog>();
			this._restUnitList		= new ListEx<UnitBattleLog>();

			this._isAttack		= isAttack;
			this._logDataArr	= logDataArr;
			var length			= this._logDataArr.Length;
			for(var i = 0; i < length; i++) {
				var lData	= this._logDataArr[i];
				// Links each entry to its neighbours. The first gets a null prev and the last a
				// null next, which ends the walks in `_checkShowcaseVisible`.
				if(i - 1 >= 0) {
					lData.prev	= this._logDataArr[i - 1];
				}else{
					this._logDataArr[i].prev	= null;
				}
				if(i + 1 < this._logDataArr.Length) {
					this._logDataArr[i].next	= this._logDataArr[i + 1];
				} else {
					this._logDataArr[i].next	= null;
				}

				// Row position from its index, e.g. index 2 → 466. The band test below uses this
				// raw y because `_target` is still at rest.
				lData.y		= (this.BTN_H + this.DISTANCE) * i;
				if(this.VISIBLE_MAX < lData.y && lData.y < this.VISIBLE_MIN) {
					// Each row inside the starting band gets a movie named "unit" plus its index
					// and goes into `_visibleUnitList` in index order.
					this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + i, null, (LWF.Movie inst) => {
						var unit	= new UnitBattleLog(inst);
						unit.init(i, isAttack, lData);
						unit.setY(lData.y);
						this._visibleUnitList.Add(unit);
					});
				}
			}

			// Floor keeps the offset whole, e.g. x 100 and width 1137 → 100 + 568 = 668.
			this._pointPlusX	= this.mc.x + Mathf.Floor(this._width / 2);
			this._pointPlusY	= this.mc.y + Mathf.Floor(this._height / 2);

			// `_update` must run before `_setSwipe` so `_isMustSwipe` and `_btnsH` are known when
			// the first press arrives.
			this._update();
			this._setSwipe(false);
		}

		private void _update() {
			// For 5 entries, 1165 + 15 > 538, so `_btnsH` = 1165 - 538 - 33 + 25 = 619 and
			// `_target.y` ranges over [-619, 33]. For 2 entries, 466 + 15 ≤ 538 and swiping is
			// off.
			if((this.BTN_H + this.DISTANCE) * this._logDataArr.Length + 15f > this.SHOW_AREA_H) {
				this._btnsH			= (this.BTN_H + this.DISTANCE) * this._logDataArr.Length - this.SHOW_AREA_H - this.TARGET_Y + 25f;//余白
				this._isMustSwipe	= true;
			} else {
				this._isMustSwipe	= false;
			}
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * this._logDataArr.Length, this.TARGET_Y, this._target.y);
		}

		/// <summary>
		/// Returns to idle by clearing every press flag and every touch and frame handler, then
		/// waits for a press. The true path is used when a press lands during a glide: that press
		/// is already underway, so the swipe starts at once instead of waiting for the next one.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false) {
			this._anyPressed	= false;
			this._isPressReplay	= false;
			this._isPressRevenge= false;
			this._isPressSoldier= false;
			this._isPressPlayer	= false;
			this._isPressMultiResult = false;

			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			if (shouldStartSwipeImmeidately) {
				_startSwipe();
			} else {
				this._btnBase.AddEH(LwfButtonEvent.PRESS, ()=>{
					_startSwipe();
				});
			}
		}

		/// <summary>
		/// Keeps rows attached only near the visible band, in four steps. It hides and pools rows
		/// that left the band, re-seeds one row if none remain, extends upward through prev, and
		/// extends downward through next. It ends with `_update` so the scroll bar follows.
		/// </summary>
		private void _checkShowcaseVisible() {
			UnitBattleLog unit = null;
			var count	= this._visibleUnitList.Length;
			// Walks backward so RemoveAt does not shift the indexes still to be checked.
			while(count > 0) {
				count--;
				unit		= this._visibleUnitList[count];
				var listY	= unit.getY() + this._target.y - this.TARGET_Y;
				if(listY < this.VISIBLE_MAX || this.VISIBLE_MIN < listY) {
					unit.setVisible(false);
					this._visibleUnitList.RemoveAt(count);
					this._restUnitList.Add(unit);
				}
			}
			// After a big jump every row may be gone, so a binary search over the y-sorted entries
			// finds one inside the band. A row at or above -213 sends the search to later rows.
			if(this._visibleUnitList.Length == 0) {
				var min		= 0;
				var max		= this._logDataArr.Length;
				var center	= 0;
				while(min <= max) {
					center	= MathEx.Floor((float)((min + max) / 2));
					var listY	= this._logDataArr[center].y + this._target.y - this.TARGET_Y;
					if(this.VISIBLE_MAX < listY && listY < this.VISIBLE_MIN) {
						break;
					} else if(listY <= this.VISIBLE_MAX) {
						min		= center + 1;
					} else {
						max		= center - 1;
					}
				}
				// No entry lies in the band, so nothing is attached and the method returns early.
				if(min > max) {
					return;
				}

				// The last pooled row is reused first; a new movie is attached only when the pool
				// is empty.
				if(this._restUnitList.Length > 0) {
					var last	= this._restUnitList.Length - 1;
					unit		= this._restUnitList[last];
					this._restUnitList.RemoveAt(last);
				}else{
					// New movies are named by the count of rows attached so far, so each new name
					// follows the ones already created.
					var index	= this._visibleUnitList.Length + this._restUnitList.Length;
					this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + index, null, (LWF.Movie inst) => {
						unit	= new UnitBattleLog(inst);
					});
				}
				var	lData	= this._logDataArr[center];
				unit.init(center, this._isAttack, lData);
				unit.setY(lData.y);
				unit.setVisible(true);
				this._visibleUnitList.Insert(0, unit);
			}

			// Adds rows above the first shown one while their shown y is still below -213 … that
			// is, above -213 in value. Reused rows keep their own id and take the new entry's
			// data.
			var data	= this._visibleUnitList[0].data.prev;
			while(data != null) {
				var listY	= data.y + this._target.y -this.TARGET_Y;
				if(listY > this.VISIBLE_MAX) {
					if(this._restUnitList.Length > 0) {
						var last	= this._restUnitList.Length - 1;
						unit		= this._restUnitList[last];
						this._restUnitList.RemoveAt(last);
						unit.init(unit.getID(), this._isAttack, data);
					}else{
						var index	= this._visibleUnitList.Length + this._restUnitList.Length;
						this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + index, null, (LWF.Movie inst) => {
							unit	= new UnitBattleLog(inst);
							unit.init(index, this._isAttack, data);
						});
					}
					unit.setY(data.y);
					unit.setVisible(true);
					this._visibleUnitList.Insert(0, unit);
					data	= data.prev;
				}else{
					break;
				}
			}

			// Same walk downward from the last shown row, appending while the shown y stays under
			// 569.
			data		= this._visibleUnitList[this._visibleUnitList.Length - 1].data.next;
			while(data != null) {
				var listY	= data.y + this._target.y - this.TARGET_Y;
				if(listY < this.VISIBLE_MIN) {
					if (this._restUnitList.Length > 0) {
						var last	= this._restUnitList.Length - 1;
						unit		= this._restUnitList[last];
						this._restUnitList.RemoveAt(last);
						unit.init(unit.getID(), this._isAttack, data);
					}else{
						var index	= this._visibleUnitList.Length + this._restUnitList.Length;
						this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + index, null, (LWF.Movie inst) => {
							unit	= new UnitBattleLog(inst);
							unit.init(index, this._isAttack, data);
						});
					}
					unit.setY(data.y);
					unit.setVisible(true);
					this._visibleUnitList.Add(unit);
					data	= data.next;
				}else{
					break;
				}
			}
			this._update();
		}

		/// <summary>
		/// Records where and when the touch began, then arms RELEASE and ROLL_OUT to end it. The
		/// per-frame handler is added only when the list can scroll, so on a short list taps are
		/// resolved only at release.
		/// </summary>
		private void _startSwipe() {
			this.initTouchScale();
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._nowBtn			= null;
			this._firstX			= this.touchX;
			this._firstY			= this.touchY;
			this._t0				= this._t1 = Time.time;
			this._pX0				= this._pX1 = this._firstX;
			this._pY0				= this._pY1 = this._firstY;
			this._beforeY			= this._firstY;
			this._beforeTargetY		= this._target.y;

			this._btnBase.AddEH(LwfButtonEvent.RELEASE, ()=>{
				this._endSwipe();
			});
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, ()=>{
				this._endSwipe();
			});

			// While `_t0` is set, `_checkSwipe` runs every frame to settle tap versus drag. After
			// that, a new sample is taken only when the finger moved or 0.3 s passed, shifting the
			// latest sample into the previous slot.
			if(this._isMustSwipe) {
				this.mc.AddEH(LwfEvent.ENTER_FRAME, ()=>{
					float posX	= this.touchX;
					float posY	= this.touchY;
					var t		= Time.time;
					// The sample shift keeps `_pY1` - `_pY0` equal to the most recent movement,
					// which `_endSwipe` uses as flick speed.
					if(this._t0 != 0f) {
						this._checkSwipe();
					} else if(this._pX1 != posX || this._pY1 != posY || t - this._t1 > 0.3f) {
						this._t1	= t;
						this._pX0	= this._pX1;
						this._pX1	= posX;
						this._pY0	= this._pY1;
						this._pY1	= posY;
						this._checkSwipe();
					}
				});
			}
		}

		/// <summary>
		/// Tests the start point against each shown row's buttons in this order: replay, revenge
		/// (defended logs only), multi-result, soldier, then the player area. The first hit records
		/// the row, sets its flag, marks `_anyPressed`, calls OnTap and ends the search.
		/// </summary>
		private void _checkBtnPush() {
			var count	= this._visibleUnitList.Length;
			for(var i = 0; i < count; i++) {
				var unit	= this._visibleUnitList[i];
				if(unit.getIsEnableReplay()) {
					var sizeData= unit.getSizeBtnReplay();
					var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
					var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
					var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
					var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
					if(this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY) {
						this._nowBtn		= unit;
						this._nowBtn.pressReplay();
						this._isPressReplay	= true;
						this._anyPressed	= true;
						this.OnTap();
						break;
					}
				}
				// Revenge is offered only when the log is not the attack side and the row has a
				// revenge button.
				if(!this._isAttack && unit.getSizeBtnRevenge() != null) {
					var sizeData= unit.getSizeBtnRevenge();
					var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
					var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
					var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
					var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
					if(this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY) {
						this._nowBtn		= unit;
						this._nowBtn.pressRevenge();
						this._isPressRevenge= true;
						this._anyPressed	= true;
						this.OnTap();
						break;
					}
				}
				if(unit.getSizeBtnMultiResult() != null) {
					var sizeData= unit.getSizeBtnMultiResult();
					var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
					var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
					var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
					var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
					if(this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY) {
						this._nowBtn		= unit;
						this._nowBtn.pressMultiResult();
						this._isPressMultiResult	= true;
						this._anyPressed	= true;
						this.OnTap();
						break;
					}
				}
				if(unit.getSizeBtnSoldier() != null) {
					var sizeData= unit.getSizeBtnSoldier();
					var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
					var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
					var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
					var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
					if(this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY) {
						this._nowBtn		= unit;
						this._nowBtn.pressSoldier();
						this._isPressSoldier= true;
						this._anyPressed	= true;
						this.OnTap();
						break;
					}
				}
				// The player area is tested last, so a hit on any other button in the row takes
				// priority.
				if(!this._isPressReplay && !this._isPressRevenge && !this._isPressSoldier) {
					var sizeData= unit.getSizeBtnPlayer();
					var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
					var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
					var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
					var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
					if(this._firstX >= minX && this._firstX <= maxX && this._firstY >= minY && this._firstY <= maxY) {
						this._nowBtn		= unit;
						this._isPressPlayer	= true;
						this._anyPressed	= true;
						this.OnTap();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Per-frame swipe step: it settles tap versus drag, scrolls by the finger's vertical
		/// movement, clamps, then updates the paper edge, scroll bar, row pool and held button.
		/// </summary>
		private void _checkSwipe() {
			var posX	= this.touchX;
			var posY	= this.touchY;
			// Still inside the drag threshold: after 0.3 s the touch becomes a press and the hit
			// test runs, while before that nothing scrolls yet. Passing the threshold makes it a
			// drag, and no button is pressed.
			if(this._t0 != 0f) {
				var diffV	= new Vector2(posX - this._firstX, posY - this._firstY);
				var swipe	= diffV.magnitude;
				if(swipe < ScreenParameters.DragStartThreshold) {
					if(Time.time - this._t0 > 0.3f) {
						this._t0	= 0f;
						this._checkBtnPush();
					} else {
						return;
					}
				} else {
					this._t0	= 0f;
				}
			}
			// While a button is held, the y is pinned to the last one so the list does not move
			// under the finger.
			if(this._anyPressed) {
				posY	= this._beforeY;
			}
			// Moves `_target` by the finger delta, e.g. `_beforeY` 300 and touch 280 lower
			// `_target.y` by 20. The result is clamped to [-`_btnsH`, 33].
			this._target.y	-= this._isMustSwipe ? this._beforeY - posY : 0f;
			if(this._target.y < -this._btnsH) {
				this._target.y	= -this._btnsH;
			} else if(this._target.y > this.TARGET_Y) {
				this._target.y	= this.TARGET_Y;
			}
			// The paper edge gets the movement after clamping, so it stops when the list hits an
			// end.
			float	tY	= this._target.y - this._beforeTargetY;
			this._paperEdge.setMove(tY);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * (float)this._logDataArr.Length, this.TARGET_Y, this._target.y);
			this._beforeY		= posY;
			this._beforeTargetY	= this._target.y;
			this._checkShowcaseVisible();
			this._checkBtnPushing();
		}

		/// <summary>
		/// Cancels the held button once the latest touch sample leaves its bounds. It restores the
		/// button's look, clears the flag and drops `_nowBtn`; the player area has no pressed look,
		/// so only its flag is cleared.
		/// </summary>
		private void _checkBtnPushing() {
			if(this._nowBtn == null) {
				return;
			}
			if(this._isPressReplay) {
				var sizeData= this._nowBtn.getSizeBtnReplay();
				var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
				var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
				var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
				var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
				if(this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY) {
					this._isPressReplay = false;
					this._nowBtn.releaseReplay();
					this._nowBtn		= null;
				}
			} else if(this._isPressRevenge) {
				var sizeData= this._nowBtn.getSizeBtnRevenge();
				var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
				var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
				var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
				var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
				if(this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY) {
					this._isPressRevenge= false;
					this._nowBtn.releaseRevenge();
					this._nowBtn		= null;
				}
			} else if(this._isPressMultiResult) {
				var sizeData= this._nowBtn.getSizeBtnMultiResult();
				var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
				var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
				var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
				var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
				if(this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY) {
					this._isPressMultiResult= false;
					this._nowBtn.releaseMultiResult();
					this._nowBtn		= null;
				}
			}else if(this._isPressSoldier) {
				var sizeData= this._nowBtn.getSizeBtnSoldier();
				var minX	= sizeData.getMinX() + this._target.x + this._pointPlusX;
				var maxX	= sizeData.getMaxX() + this._target.x + this._pointPlusX;
				var minY	= sizeData.getMinY() + this._target.y + this._pointPlusY;
				var maxY	= sizeData.getMaxY() + this._target.y + this._pointPlusY;
				if(this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY) {
					this._isPressSoldier= false;
					this._nowBtn.releaseSoldier();
					this._nowBtn		= null;
				}
			}else if(this._isPressPlayer) {
				var sizeData= this._nowBtn.getSizeBtnPlayer();
				var minX	= sizeData.getMinX() + this._target.x +  this._pointPlusX;
				var maxX	= sizeData.getMaxX() + this._target.x +  this._pointPlusX;
				var minY	= sizeData.getMinY() + this._target.y +  this._pointPlusY;
				var maxY	= sizeData.getMaxY() + this._target.y +  this._pointPlusY;
				if(this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY) {
					this._isPressPlayer	= false;
					this._nowBtn		= null;
				}
			}
		}

		/// <summary>
		/// Ends a touch. It finishes an undecided quick tap, removes the swipe handlers, and either
		/// acts on the held button or starts or skips a glide.
		/// </summary>
		private void _endSwipe() {
			var posX	= this.touchX;
			var posY	= this.touchY;
			// A release inside the drag threshold before the 0.3 s hold is a quick tap, so the hit
			// test runs here at the release point.
			if(this._t0 != 0f) {
				var diffV	= new Vector2(posX - this._firstX, posY - this._firstY);
				var swipe	= diffV.magnitude;
				if(swipe < ScreenParameters.DragStartThreshold) {
					this._checkBtnPush();
					this._checkBtnPushing();
				}
				this._t0	= 0f;
			}

			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// A held button fires only if the release y is within 1 unit of the start y; otherwise
			// its pressed look is removed.
			var	d		= this._firstY - posY;
			var pressed	= false;
			if(this._isPressReplay) {
				if(d < 1f && d > -1f) {
					pressed	= true;
					this._onPressReplay();
				} else {
					this._nowBtn.releaseReplay();
				}
			}else if(this._isPressRevenge) {
				if(d < 1f && d > -1f) {
					pressed	= true;
					this._onPressRevenge();
				} else {
					this._nowBtn.releaseRevenge();
				}
			}else if(this._isPressMultiResult) {
				if(d < 1f && d > -1f) {
					pressed	= true;
					this._onPressMultiResult();
				} else {
					this._nowBtn.releaseMultiResult();
				}
			} else if(this._isPressSoldier) {
				if(d < 1f && d > -1f) {
					pressed	= true;
					this._onPressSoldier();
				} else {
					this._nowBtn.releaseSoldier();
				}
			} else if(this._isPressPlayer) {
				if(d < 1f && d > -1f) {
					pressed	= true;
					this._onPressPlayer();
				}
			}

			// No button fired: the last sample delta becomes the glide speed. A speed below 1 in
			// size, no scroll range, or a short list goes straight back to idle.
			if(!pressed) {
				this._movePower	= this._isMustSwipe ? this._pY1 - this._pY0 : 0f;
				if(this._movePower < 1.0f && this._movePower > -1.0f || this._btnsH <= 0f || !this._isMustSwipe) {
					this._setSwipe(false);
				} else {
					// During the glide, a new press stops it through `_setSwipe(true)`, which
					// clears the frame handler and starts a fresh swipe.
					this._btnBase.AddEH(LwfButtonEvent.PRESS, ()=>{
						this._setSwipe(true);
					});
					this.mc.AddEH(LwfEvent.ENTER_FRAME, ()=>{
						this._lastMoveSwipe();
					});
				}
			} else {
				this._setSwipe(false);
			}
		}

		/// <summary>
		/// One glide frame: speed times 0.8, then move. A flick of 20 moves 16, 12.8, … and its
		/// 14th frame moves about 0.88, which is under 1, so the glide stops.
		/// </summary>
		private void _lastMoveSwipe() {
			this._movePower		*= 0.8f;
			var tY				= this._target.y;
			this._target.y		+= this._movePower;
			// Passing the bottom limit pins `_target` there, and the speed becomes the remaining
			// distance so the stop checks below end the glide.
			if(Mathf.Abs(this._target.y) > this._btnsH) {
				this._movePower	= this._btnsH - Mathf.Abs(tY);
				this._target.y	= -this._btnsH;
			} else if(this._target.y > this.TARGET_Y) {
				this._movePower	= this.TARGET_Y - tY;
				this._target.y	= this.TARGET_Y;
			}
			// Each stop path clears the frame handler and returns to idle; `_setSwipe` also clears
			// it.
			if(this._movePower < 1f && this._movePower > -1f) {
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			if(this._target.y <= -this._btnsH) {
				this._target.y	= -this._btnsH;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			} else if(this._target.y >= this.TARGET_Y) {
				this._target.y	= this.TARGET_Y;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe(false);
			}
			this._paperEdge.setMove(this._target.y - tY);
			this._scrollBar.setScroll(this.SHOW_AREA_H, (this.BTN_H + this.DISTANCE) * (float)this._logDataArr.Length, this.TARGET_Y, this._target.y);
			this._beforeTargetY	= this._target.y;
			this._checkShowcaseVisible();
		}

		/// <summary>
		/// Restores the button's look and opens the multi-result window with the entries that the
		/// global user data returns for this row's battle id.
		/// </summary>
		private void _onPressMultiResult() {
			this._nowBtn.releaseMultiResult();

			this.showMultiResultWindow(AnimalMain.Instance.UserData.GetMultiBattleLogData(this._nowBtn.getBattleId()));
		}

		/// <summary>
		/// Opens a full-screen catcher button that closes the window on press, then the window
		/// itself. Its info event opens the soldier detail for the chosen player in this battle.
		/// </summary>
		public void showMultiResultWindow(ListEx<MultiBattleLogData> userDataArr) {
			this.mc.AttachMovie(this.LINKAGE_BTN_MC, "btnMcMR", null, (LWF.Movie inst) => {
				this._btnMcMultiResult	= inst;
				this._btnMultiResult	= ButtonSearcher.search(this._btnMcMultiResult, "btn");
				this._btnMcMultiResult.x		= -this._pointPlusX;
				this._btnMcMultiResult.y		= -this._pointPlusY;
				// Scales the catcher to the view size, e.g. width 1136 over a 100-wide button
				// gives scaleX 11.36. The -`_pointPlus` position moves it to the view's top-left.
				this._btnMcMultiResult.scaleX	= this._width / this._btnMultiResult.width;
				this._btnMcMultiResult.scaleY	= this._height / this._btnMultiResult.height;
				this._btnMultiResult.AddEH(LwfButtonEvent.PRESS, ()=>{
					this._hideMultiResultWindow();
				});
			});
			this.mc.AttachMovie(this.LINKAGE_MULTI_RESULT, "multiResult", null, (LWF.Movie inst) => {
				this._multiResultWindow	= new MultiResultWindowBattleLog(inst);
				// The chosen player's id is read from LWF.Movie.args[1] and paired with the held
				// row's battle id.
				this._multiResultWindow.AddEH(MultiResultWindowBattleLog.ON_INFO, ()=>{
					ListEx<BattleLogUnitData> lordDataArr, soldierDataArr, unionDataArr;
					AnimalMain.Instance.UserData.GetBattleUnitData(
						(ulong)LWF.Movie.args[1],
						this._nowBtn.getBattleId(),
						out lordDataArr,
						out soldierDataArr,
						out unionDataArr
					);
					this.showMultiResultSoldierDetail(lordDataArr, soldierDataArr, unionDataArr);
				});
				this._multiResultWindow.AddEH(MultiResultWindowBattleLog.CLOSE, ()=>{
					this._hideMultiResultWindow();
				});
				this._multiResultWindow.init(userDataArr);
				this._multiResultWindow.setX(this.WW / 2);
				this._multiResultWindow.setY(this.HH / 2);

				// Starts the window small and faint, then tweens alpha and scale to 1 with
				// Back.Out easing.
				this._multiResultWindow.setScaleX (BLACK_FRONT_ALPHA);
				this._multiResultWindow.setScaleY (BLACK_FRONT_ALPHA);
				this._multiResultWindow.setAlpha  (0.1f);
				this._multiResultWindow.AddTween()
					.Alpha(1)
					.ScaleX(1)
					.ScaleY(1)
					.Duration(3 * 2)
					.Delay(1)
					.SetEasing(Tween.Easing.Back.Out)
					.Start();
			});
		}

		/// <summary>
		/// Removes the catcher at once and fades the window out. Swiping is re-armed only when the
		/// fade completes.
		/// </summary>
		private void _hideMultiResultWindow() {
			this._btnMultiResult.ClearEH(LwfButtonEvent.PRESS);
			this._multiResultWindow.ClearEH(MultiResultWindowBattleLog.CLOSE);

			this.mc.DetachMovie("btnMcMR");
			this._btnMultiResult		= null;
			this._btnMcMultiResult		= null;

			// Without an open window, no fade runs, so `_onHideMultiResult` is not reached from
			// here.
			if(this._multiResultWindow != null) {
				this._multiResultWindow.AddTween()
					.Alpha(0)
					.Duration(5)
					.OnComplete((LWF.Movie _) => {
						this._onHideMultiResult();
					})
					.Start();
			}
		}

		/// <summary>
		/// Runs after the fade: it drops the window's handlers, finalizes and detaches it, then
		/// returns to idle.
		/// </summary>
		private void _onHideMultiResult() {
			this._multiResultWindow.ClearEH(MultiResultWindowBattleLog.CLOSE);
			this._multiResultWindow.ClearEH(MultiResultWindowBattleLog.ON_INFO);
			this._multiResultWindow.finalize();

			this.mc.DetachMovie("multiResult");
			this._multiResultWindow	= null;
			this._setSwipe(false);
		}

		/// <summary>
		/// Opens the soldier scroll for units chosen in the multi-result window, including lord
		/// units, behind its own catcher named "btnMcSS".
		/// </summary>
		public void showMultiResultSoldierDetail(ListEx<BattleLogUnitData> lordDataArr, ListEx<BattleLogUnitData> soldierDataArr, ListEx<BattleLogUnitData> unionDataArr) {
			this.mc.AttachMovie(this.LINKAGE_BTN_MC, "btnMcSS", null, (LWF.Movie inst) => {
				this._btnMcSoldierScroll	= inst;
				this._btnSoldierScroll	= ButtonSearcher.search(this._btnMcSoldierScroll, "btn");
				this._btnMcSoldierScroll.x		= -this._pointPlusX;
				this._btnMcSoldierScroll.y		= -this._pointPlusY;
				this._btnMcSoldierScroll.scaleX	= this._width / this._btnSoldierScroll.width;
				this._btnMcSoldierScroll.scaleY	= this._height / this._btnSoldierScroll.height;
				this._btnSoldierScroll.AddEH(LwfButtonEvent.PRESS, ()=>{
					this._hideSoldierScroll();
				});
			});

			this.mc.AttachMovie(this.LINKAGE_SOLDIER_SCROLL, "soldierScroll", null, (LWF.Movie inst) => {
				this._soldierScroll	= new SoldierScrollBattleLog(inst);
				this._soldierScroll.init(soldierDataArr, unionDataArr, lordDataArr);
				this._soldierScroll.setX(this.WW / 2);
				this._soldierScroll.setY(this.HH / 2);
			});
		}

		/// <summary>
		/// Restores the replay button's look before telling listeners to replay this battle.
		/// </summary>
		private void _onPressReplay() {
			this._nowBtn.releaseReplay();
			this.DispatchEventE(BattleLog.REPLAY, this._nowBtn.getBattleId());
		}

		/// <summary>
		/// Restores the revenge button's look before sending the opponent's player id and the
		/// battle id.
		/// </summary>
		private void _onPressRevenge() {
			this._nowBtn.releaseRevenge();
			this.DispatchEventE(BattleLog.REVENGE, this._nowBtn.getPlayerId(), this._nowBtn.getBattleId());
		}

		/// <summary>
		/// Opens the soldier scroll with this row's own soldier and union units.
		/// </summary>
		private void _onPressSoldier() {
			this._nowBtn.releaseSoldier();
			var soldierDataArr	= this._nowBtn.getSoldierDataArr();
			var unionDataArr	= this._nowBtn.getUnionDataArr();

			this.mc.AttachMovie(this.LINKAGE_BTN_MC, "btnMcSS", null, (LWF.Movie inst) => {
				this._btnMcSoldierScroll	= inst;
				this._btnSoldierScroll	= ButtonSearcher.search(this._btnMcSoldierScroll, "btn");
				this._btnMcSoldierScroll.x		= -this._pointPlusX;
				this._btnMcSoldierScroll.y		= -this._pointPlusY;
				this._btnMcSoldierScroll.scaleX	= this._width / this._btnSoldierScroll.width;
				this._btnMcSoldierScroll.scaleY	= this._height / this._btnSoldierScroll.height;
				this._btnSoldierScroll.AddEH(LwfButtonEvent.PRESS, ()=>{
					this._hideSoldierScroll();
				});
			});

			this.mc.AttachMovie(this.LINKAGE_SOLDIER_SCROLL, "soldierScroll", null, (LWF.Movie inst) => {
				this._soldierScroll	= new SoldierScrollBattleLog(inst);
				// A row press has no lord units, so an empty list is passed in their place.
				this._soldierScroll.init(soldierDataArr, unionDataArr, new ListEx<BattleLogUnitData>());
				this._soldierScroll.setX(this.WW / 2);
				this._soldierScroll.setY(this.HH / 2);
			});
		}
		
		/// <summary>
		/// Removes the catcher and fades the soldier scroll out. `_onHideSoldierScroll` finalizes
		/// it and re-arms swiping.
		/// </summary>
		private void _hideSoldierScroll() {
			this._btnSoldierScroll.ClearEH(LwfButtonEvent.PRESS);

			this.mc.DetachMovie("btnMcSS");
			this._btnSoldierScroll	= null;
			this._btnMcSoldierScroll	= null;

			if(this._soldierScroll != null) {
				this._soldierScroll.AddTween()
					.Alpha(0)
					.Duration(5)
					.OnComplete((LWF.Movie _) => {
						this._onHideSoldierScroll();
					})
					.Start();
			}
		}

		/// <summary>
		/// Runs after the fade: it finalizes and detaches the scroll, then returns to idle.
		/// </summary>
		private void _onHideSoldierScroll() {
			this._soldierScroll.finalize();

			this.mc.DetachMovie("soldierScroll");
			this._soldierScroll	= null;
			this._setSwipe(false);
		}

		/// <summary>
		/// Rows with IsMulti open no menu. Other rows flash and open the player menu behind a
		/// catcher whose press hides the menu.
		/// </summary>
		private void _onPressPlayer() {
			if(this._nowBtn.IsMulti) {
				return;
			}
			this._nowBtn.showFlash();

			// The catcher reuses the "btnMcSS" name and soldier-scroll fields, so it and the
			// soldier scroll are not opened together.
			this.mc.AttachMovie(this.LINKAGE_BTN_MC, "btnMcSS", null, (LWF.Movie inst) => {
				this._btnMcSoldierScroll	= inst;
				this._btnSoldierScroll	= ButtonSearcher.search(this._btnMcSoldierScroll, "btn");
				this._btnMcSoldierScroll.x		= -this._pointPlusX;
				this._btnMcSoldierScroll.y		= -this._pointPlusY;
				this._btnMcSoldierScroll.scaleX	= this._width / this._btnSoldierScroll.width;
				this._btnMcSoldierScroll.scaleY	= this._height / this._btnSoldierScroll.height;
				this._btnSoldierScroll.AddEH(LwfButtonEvent.PRESS, ()=>{
					this._hidePlayerMenu();
				});
			});

			// VISIT takes the player id from LWF.Movie.args[1] and forwards it as VISIT_PLAYER.
			this.mc.AttachMovie(this.LINKAGE_PLAYER_MENU, "playerMenu", null, (LWF.Movie inst) => {
				this._playerMenu	= new PlayerMenuBattleLog(inst);
				this._playerMenu.AddEH(PlayerMenuBattleLog.VISIT, ()=>{
					this._visitPlayerMap((ulong)LWF.Movie.args[1]);
				});
				this._playerMenu.init(this._nowBtn.getPlayerId(), this._nowBtn.getName(), this._nowBtn.getUnionName());
				this._playerMenu.setX(this.X_PlayerMenu);
				// Menu y is the row's shown y, clamped to [28, 313]. A row at 699 with `_target.y`
				// -400 gives 299, while at 33 it gives 732 → 313.
				var pY	= this._nowBtn.getY() + this._target.y;
				pY		= pY <= this.MIN_Y ? this.MIN_Y : pY;
				pY		= pY >= this.MAX_Y ? this.MAX_Y : pY;
				this._playerMenu.setY(pY);
			});
		}

		/// <summary>
		/// Forwards the chosen player id to listeners.
		/// </summary>
		private void _visitPlayerMap(ulong playerId) {
			this.DispatchEventE(BattleLog.VISIT_PLAYER, playerId);
		}

		/// <summary>
		/// Sends SHOW_UNION with no data.
		/// </summary>
		private void _showUnionDetail() {
			this.DispatchE(BattleLog.SHOW_UNION);
		}

		/// <summary>
		/// Stops the row flash, removes the catcher and fades the menu before it is torn down.
		/// </summary>
		private void _hidePlayerMenu() {
			this._nowBtn.hideFlash();

			this._btnSoldierScroll.ClearEH(LwfButtonEvent.PRESS);

			this.mc.DetachMovie("btnMcSS");
			this._btnSoldierScroll	= null;
			this._btnMcSoldierScroll	= null;

			if(this._playerMenu != null) {
				this._playerMenu.AddTween()
					.Alpha(0)
					.Duration(5)
					.OnComplete((LWF.Movie _) => {
						this._onHidePlayerMenu();
					})
					.Start();
			}
		}

		/// <summary>
		/// Runs after the fade: it clears the menu's handlers, finalizes and detaches it, then
		/// returns to idle.
		/// </summary>
		private void _onHidePlayerMenu() {
			this._playerMenu.ClearEH(PlayerMenuBattleLog.UNION);
			this._playerMenu.ClearEH(PlayerMenuBattleLog.VISIT);
			this._playerMenu.finalize();

			this.mc.DetachMovie("playerMenu");
			this._playerMenu	= null;
			this._setSwipe(false);
		}

		/// <summary>
		/// Tears the view down. It drops every touch and frame handler, finalizes shown rows,
		/// releases helpers, then closes any popup still open without a fade. The base finalize
		/// runs last.
		/// </summary>
		public override void finalize() {
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			// The list is null when `init` took the no-log path, so the count falls back to 0.
			var count	= this._visibleUnitList != null ? this._visibleUnitList.Length : 0;
			for(var i = 0; i < count; i++) {
				var unit	= this._visibleUnitList[i];
				unit.finalize();
				this._target.DetachMovie("unit" + unit.getID());
				unit	= null;
			}
			this._visibleUnitList	= null;
			this._restUnitList		= null;
			this._target			= null;
			this._nowBtn			= null;
			this._btnBase			= null;
			this._paperEdge.finalize();
			this._paperEdge			= null;
			this._scrollMaskSet		= null;
			this._scrollBar.finalize();
			this._scrollBar			= null;

			// Any popup or its catcher still open is detached directly here.
			if(this._btnMcSoldierScroll != null) {
				this._btnSoldierScroll.ClearEH(LwfButtonEvent.PRESS);
				this.mc.DetachMovie("btnMcSS");
				this._btnSoldierScroll	= null;
				this._btnMcSoldierScroll	= null;
			}
			if(this._soldierScroll != null) {
				this._soldierScroll.finalize();
				this.mc.DetachMovie("soldierScroll");
				this._soldierScroll		= null;
			}

			if(this._multiResultWindow != null) {
				this._multiResultWindow.ClearEH(MultiResultWindowBattleLog.CLOSE);
				this._multiResultWindow.ClearEH(MultiResultWindowBattleLog.ON_INFO);
				this._multiResultWindow.finalize();

				this.mc.DetachMovie("multiResult");
				this._multiResultWindow	= null;
			}

			if(this._playerMenu != null) {
				this._playerMenu.ClearEH(PlayerMenuBattleLog.UNION);
				this._playerMenu.ClearEH(PlayerMenuBattleLog.VISIT);
				this._playerMenu.finalize();
				
				this.mc.DetachMovie("playerMenu");
				this._playerMenu	= null;
			}

			// The base view is finalized only after every child movie this class attached has been
			// detached.
			base.finalize();
		}
	}
}
