/*
 * Shows the barrack's soldier production queue as a horizontal strip of unit panels inside a
 * masked movie, with a ribbon that offers finishing the whole queue at once. initialize builds one
 * panel per queue entry, update reconciles the panels with fresh queue data, and the swipe
 * handlers scroll the strip by moving the shared _target movie. A press on the swipe button arms a
 * drag. The drag also hit-tests each panel's minus button, which sends cancel events that repeat
 * while the button is held. Releasing the finger either stops the strip or lets it coast each
 * frame until its speed or a scroll bound stops it.
 */
namespace Jalsato.Service.Susanoo.Ui {
	internal class BarrackMenuMakeScroll : ViewBase {
		private string LINKAGE_UNIT = "_barrackManu__top_unit";

		private LWF.Button _btnSwipe;

		private LWF.Movie _scrollMaskSet;

		private LWF.Movie _target;

		private ListEx<BarrackMenuMakeUnit> _unitArr;

		private PaperEdgeCol _paperEdge;

		private float UNIT_W = 134f;

		private float DISTANCE_W = 10f;

		private float TARGET_X = 553f;

		private float SHOW_AREA_W = 500f;

		/// <summary>
		/// VISIBLE_MAX and VISIBLE_MIN are not read anywhere in this class.
		/// </summary>
		private float VISIBLE_MAX = 21f;

		private float VISIBLE_MIN = 829f;

		private ListEx<BarrackSoldierMakeData> _makingDataArr;

		/// <summary>
		/// Right-hand scroll limit for _target.x, computed by _setIsMustSwipe and only meaningful
		/// while _isMustSwipe is true.
		/// </summary>
		private float _btnsW;

		private float _firstX;

		private float _firstY;

		private float _beforeX;

		private float _beforeTargetX;

		/// <summary>
		/// Horizontal distance _target moved in the last drag frame, then reused as the coasting
		/// speed after release.
		/// </summary>
		private float _movePower;

		private BarrackMenuMakeUnit _nowUnit;

		private bool _isPressUnit;

		private bool _isPressBtnRepeating;

		private int _pressBtnRepeatFrame;

		private int _pressStartFrame;

		private bool _isMustSwipe;

		private bool _isTablet;

		private float _width;

		private float _height;

		/// <summary>
		/// Screen offsets that _isOut adds to button rectangles so they can be compared with touch
		/// coordinates; set in initialize.
		/// </summary>
		private float _pointPlusX;

		private float _pointPlusY;

		private FlagUnit _selectedUnit;

		private string _message;

		private BarrackMenuMakeRibbon _ribbon;

		public BarrackMenuMakeScroll(LWF.Movie mc, float width, float height, bool isTablet) : base(mc) {
			this._isTablet = isTablet;
			this._width = width;
			this._height = height;
			this._scrollMaskSet = this.mc.SearchMovieInstance("makeScrollMaskSet", true);
			this._target = this._scrollMaskSet.SearchMovieInstance("target", true);
			LWF.Movie paperEdgeMc = this._scrollMaskSet.SearchMovieInstance("paperEdge", true);
			// Six edge segments of 265.35 each add up to 6 × 265.35 = 1592.1, the total width
			// passed to PaperEdgeCol, for both edgeWidthsA and edgeWidthsB.
			ListEx<float>
			edgeWidthsA = new ListEx<float>() {
				265.35f,
				265.35f,
				265.35f,
				265.35f,
				265.35f,
				265.35f
			};
			ListEx<float>
			edgeWidthsB = new ListEx<float>() {
				265.35f,
				265.35f,
				265.35f,
				265.35f,
				265.35f,
				265.35f
			};
			this._paperEdge = new PaperEdgeCol(paperEdgeMc, edgeWidthsA, edgeWidthsB, 1592.1f);
			this._btnSwipe = ButtonSearcher.search(this.mc, "makeBtnSwipe");
			this._ribbon = new BarrackMenuMakeRibbon(this.mc.SearchMovieInstance("ribbonMake", true));
		}

		public void initialize(ListEx<BarrackSoldierMakeData> barrackSoldierMakeDataArr, int totalTimeToProduceAllSoldiers, int numCrystalsToProduceAllNow, string message) {
			BarrackMenuMakeScroll self = this;

			// The ribbon's button does nothing while the tutorial says to skip TapShorten.
			// Otherwise it reports that event to the tutorial before asking listeners to finish
			// all production.
			this._ribbon.initialize(
				numCrystalsToProduceAllNow,
				totalTimeToProduceAllSoldiers,
				delegate() {
					if (TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.TapShorten, null)) {
						return;
					}

					TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.TapShorten, null);

					self.DispatchE("ON_PRESS_MAKE_ALL_BARRACKMENU");
				},
				true);

			this._message = message;
			// The top message is filled only when the queue has entries, and is blanked when the
			// queue is empty.
			this._setMessageVisible(barrackSoldierMakeDataArr.Length > 0);
			this._selectedUnit = null;
			this._makingDataArr = barrackSoldierMakeDataArr;
			this._unitArr = new ListEx<BarrackMenuMakeUnit>();

			int count = this._makingDataArr.Length;

			for (int i = 0; i < count; i++) {
				BarrackSoldierMakeData data = this._makingDataArr[i];
				// Each panel is attached under the entry's name, which later lookups, detaches and
				// name comparisons rely on. Only the first entry gets a running gauge and the
				// effect.
				this._target.AttachMovie(
					this.LINKAGE_UNIT,
					data.name,
					-1,
					false,
					null,
					delegate(LWF.Movie unitMc) {
						BarrackMenuMakeUnit unit = new BarrackMenuMakeUnit(unitMc);

						if (i == 0) {
							unit.initialize(data.name, data.numMake, 10, 10f);
							unit.setEffect(true);
						} else {
							unit.initialize(data.name, data.numMake);
						}

						unit.setX(self._getUnitX(i));
						self._unitArr.Add(unit);
					},
					null,
					null,
					null,
					null);
			}

			// Example: with a width of 1136, _pointPlusX = mc.x + 568 − 430 = mc.x + 138.
			this._pointPlusX = this.mc.x + MathEx.Floor(this._width / 2f) - 430f;
			this._pointPlusY = this.mc.y + MathEx.Floor(this._height / 2f) - 295f;
			this._setIsMustSwipe(count);
			this._setSwipe();
		}

		/// <summary>
		/// Panels step leftward by UNIT_W + DISTANCE_W = 144: index 0 sits at −144, index 2 at
		/// −432.
		/// </summary>
		private float _getUnitX(int unitId) {
			return -(this.UNIT_W + this.DISTANCE_W) * (unitId + 1);
		}

		/// <summary>
		/// With more than three panels the strip can scroll, and _btnsW becomes the far bound. For
		/// 5 panels that is 144 × 5 − 10 − 500 + 553 = 763, so _target.x is clamped to 553..763.
		/// With three or fewer panels, dragging leaves _target where it is.
		/// </summary>
		private void _setIsMustSwipe(int len) {
			if (len > 3) {
				this._btnsW = (this.UNIT_W + this.DISTANCE_W) * len - this.DISTANCE_W - this.SHOW_AREA_W + this.TARGET_X;
				this._isMustSwipe = true;
			} else {
				this._isMustSwipe = false;
			}
		}

		/// <summary>
		/// Reconciles panels with the new queue by comparing names position by position. With fewer
		/// entries than panels, only the first mismatching panel is removed per call. With more
		/// entries, a panel is created at each index whose name differs or is missing. With equal
		/// counts, counts and gauges are refreshed in place, and any name mismatch triggers a full
		/// rebuild.
		/// </summary>
		public void update(ListEx<BarrackSoldierMakeData> barrackSoldierMakeDataArr, int totalTime, int numCrystal, float makingRestTime,
							 int makingTotalTime) {
			int count = barrackSoldierMakeDataArr.Length;
			bool needsRebuild = false;

			if (count < this._unitArr.Length) {
				count = this._unitArr.Length;

				for (int i = 0; i < count; i++) {
					if (barrackSoldierMakeDataArr.Length <= i || this._unitArr[i].getName() != barrackSoldierMakeDataArr[i].name) {
						this._removeUnit(i);
						this._updateUnitPos();

						break;
					}
				}
			} else if (count > this._unitArr.Length) {
				for (int i = 0; i < count; i++) {
					BarrackSoldierMakeData data = barrackSoldierMakeDataArr[i];

					if (this._unitArr.Length <= i || this._unitArr[i].getName() != data.name) {
						this._createUnit(i, data, makingRestTime, makingTotalTime);
					}
				}
			} else {
				for (int i = 0; i < count; i++) {
					BarrackSoldierMakeData data = barrackSoldierMakeDataArr[i];

					if (i < this._unitArr.Length && this._unitArr[i].getName() == data.name) {
						this._unitArr[i].setMakeNum(data.numMake);

						int gaugeMaxTime = 0;

						// Only the head of the queue shows the effect and a running gauge. Other
						// panels get maxTime 0, which hides their gauge and time.
						if (i == 0) {
							this._unitArr[i].setEffect(true);
							gaugeMaxTime = makingTotalTime;
						}

						this._unitArr[i].setGauge(gaugeMaxTime, makingRestTime);
					} else {
						needsRebuild = true;
					}
				}
			}

			// The rebuild detaches every panel, recreates all of them from the new data, and
			// scrolls back to TARGET_X.
			if (needsRebuild) {
				for (int i = 0; i < this._unitArr.Length; i++) {
					this._target.DetachMovie(this._unitArr[i].getName());
				}

				this._unitArr.Clear();

				for (int i = 0; i < count; i++) {
					BarrackSoldierMakeData data = barrackSoldierMakeDataArr[i];

					this._target.AttachMovie(
						this.LINKAGE_UNIT,
						data.name,
						-1,
						false,
						null,
						delegate(LWF.Movie unitMc) {
							BarrackMenuMakeUnit unit = new BarrackMenuMakeUnit(unitMc);

							if (i == 0) {
								unit.initialize(data.name, data.numMake, makingTotalTime, makingRestTime);
							} else {
								unit.initialize(data.name, data.numMake);
							}

							unit.setX(this._getUnitX(i));
							this._unitArr.Add(unit);
						},
						null,
						null,
						null,
						null);
				}

				this._target.x = this.TARGET_X;
				this._setIsMustSwipe(count);
				this._setSwipe();
			}

			// The ribbon is shown when the queue has entries; _setRibbonVisible blanks the top
			// message whenever it shows the ribbon.
			this._setRibbonVisible(barrackSoldierMakeDataArr.Length != 0);
			this._ribbon.setNumPrice(numCrystal);
			this._ribbon.setTotalTime(totalTime);
		}

		/// <summary>
		/// After a removal, the remaining panels are re-laid out from index 0, the scroll is reset,
		/// and the swipe state is re-armed.
		/// </summary>
		private void _updateUnitPos() {
			int count = this._unitArr.Length;

			for (int i = 0; i < count; i++) {
				this._unitArr[i].setX(this._getUnitX(i));
			}

			this._target.x = this.TARGET_X;
			this._setIsMustSwipe(count);
			this._setSwipe();
		}

		private void _removeUnit(int index) {
			string name = this._unitArr[index].getName();
			this._unitArr[index].finalize();
			this._unitArr.RemoveAt(index);
			this._target.DetachMovie(name);
		}

		/// <summary>
		/// The panel is positioned at index and spliced into _unitArr inside the attach callback,
		/// so _unitArr only grows once the movie exists.
		/// </summary>
		private void _createUnit(int index, BarrackSoldierMakeData data, float makingRestTime, int makingTotalTime) {
			BarrackMenuMakeScroll self = this;

			this._target.AttachMovie(
				this.LINKAGE_UNIT,
				data.name,
				-1,
				false,
				null,
				delegate(LWF.Movie unitMc) {
					BarrackMenuMakeUnit unit = new BarrackMenuMakeUnit(unitMc);

					if (index == 0) {
						unit.initialize(data.name, data.numMake, makingTotalTime, makingRestTime);
					} else {
						unit.initialize(data.name, data.numMake);
					}

					unit.setX(self._getUnitX(index));

					self._addUnitList(index, unit);
				},
				null,
				null,
				null,
				null);
		}

		/// <summary>
		/// Builds a new list with the new unit inserted at index. Every older unit at or after
		/// index shifts one slot right and moves to the x of its new slot.
		/// </summary>
		private void _addUnitList(int index, BarrackMenuMakeUnit unit) {
			ListEx<BarrackMenuMakeUnit> newArr = new ListEx<BarrackMenuMakeUnit>();
			int newLength = this._unitArr.Length + 1;

			for (int i = 0; i < newLength; i++) {
				if (i < index) {
					newArr.Add(this._unitArr[i]);
				} else if (i == index) {
					newArr.Add(unit);
				} else if (i > this._unitArr.Length) {
					return;
				} else {
					this._unitArr[i - 1].setX(this._getUnitX(i));
					newArr.Add(this._unitArr[i - 1]);
				}
			}

			this._unitArr = newArr;
			this._setIsMustSwipe(newLength);
			this._setSwipe();
		}

		public void updateUnit(string name, int makeNum, int maxTime, int restTime) {
			int count = this._unitArr.Length;

			for (int i = 0; i < count; i++) {
				if (this._unitArr[i].getName() == name) {
					this._unitArr[i].setMakeNum(makeNum);

					break;
				}
			}
		}

		/// <summary>
		/// Counts frames since a minus button was first pressed during the current drag.
		/// </summary>
		public int getPressingFrameCount() {
			return UnityEngine.Time.frameCount - this._pressStartFrame;
		}

		public void setTotalTime(int time) {
			this._ribbon.setTotalTime(time);
		}

		public void setCrystal(int num) {
			this._ribbon.setNumPrice(num);
		}

		private void _setMessageVisible(bool visible) {
			if (visible) {
				this.setTxt("txtTop", this._message);
			} else {
				this.setTxt("txtTop", string.Empty);
			}
		}

		private void _setRibbonVisible(bool value) {
			this._ribbon.setVisible(value);
			this._setMessageVisible(!value);
		}

		/// <summary>
		/// OnTap runs first, then a cancel event is dispatched for the pressed panel's soldier
		/// name. A name outside these eight cases dispatches nothing. Callers must have set
		/// _nowUnit.
		/// </summary>
		private void sendCancelEvent() {
			this.OnTap();

			switch (this._nowUnit.getName()) {
				case "soldier_fighter":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_FIGHTER");
					break;
				case "soldier_elf":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_ELF");
					break;
				case "soldier_cat":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_CAT");
					break;
				case "soldier_ogre":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_OGRE");
					break;
				case "soldier_element":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_ELEMENT");
					break;
				case "soldier_harpy":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_HARPY");
					break;
				case "soldier_knight":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_KNIGHT");
					break;
				case "soldier_dragon":
					this.DispatchE("ON_PRESS_CANCEL_MAKE_BARRACKMENU_DRAGON");
					break;
			}
		}

		/// <summary>
		/// Returns to the idle state. The PRESS handler is cleared before being re-added so that
		/// only one start handler is ever attached.
		/// </summary>
		private void _setSwipe() {
			BarrackMenuMakeScroll self = this;
			this._isPressUnit = false;
			this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			this._btnSwipe.AddEH(LwfButtonEvent.PRESS, delegate() { self._startSwipe(); });
		}

		/// <summary>
		/// Removing the PRESS handler keeps a second press from restarting the drag while one is
		/// running. Touch origin and strip position are recorded so _checkSwipe can apply per-frame
		/// deltas.
		/// </summary>
		private void _startSwipe() {
			this.initTouchScale();
			this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			this._nowUnit = null;
			this._firstX = this.touchX;
			this._firstY = this.touchY;
			this._beforeX = this._firstX;
			this._beforeTargetX = this._target.x;
			this._movePower = 0f;
			this._checkBtnPush();

			BarrackMenuMakeScroll self = this;
			this._btnSwipe.AddEH(LwfButtonEvent.RELEASE, delegate() { self._endSwipe(); });
			this._btnSwipe.AddEH(LwfButtonEvent.ROLL_OUT, delegate() { self._endSwipe(); });
			this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate() { self._checkSwipe(); });
		}

		/// <summary>
		/// Ignored while the tutorial is busy. Otherwise the first panel whose minus button lies
		/// under the touch is pressed, and one cancel event is sent at once.
		/// </summary>
		private void _checkBtnPush() {
			if (TutorialEngine.Instance.IsBusy) {
				return;
			}

			int count = this._unitArr.Length;

			for (int i = 0; i < count; i++) {
				BarrackMenuMakeUnit unit = this._unitArr[i];
				SizeData size = unit.getBtnSize();

				if (this._isOut(size)) {
					continue;
				}

				this._nowUnit = unit;
				unit.press();
				this._isPressUnit = true;
				this._isPressBtnRepeating = false;
				this._pressBtnRepeatFrame = this._pressStartFrame = UnityEngine.Time.frameCount;
				this.sendCancelEvent();

				break;
			}
		}

		/// <summary>
		/// The strip follows the finger by the touch delta since the last frame and is clamped to
		/// TARGET_X.._btnsW. The actual clamped move feeds _movePower and the paper edge.
		/// </summary>
		private void _checkSwipe() {
			if (this._isMustSwipe) {
				float currentX = this.touchX;
				this._target.x -= this._beforeX - currentX;

				if (this._target.x < this.TARGET_X) {
					this._target.x = this.TARGET_X;
				} else if (this._target.x > this._btnsW) {
					this._target.x = this._btnsW;
				}

				this._movePower = this._target.x - this._beforeTargetX;
				this._paperEdge.setMove(this._movePower);
				this._beforeX = currentX;
				this._beforeTargetX = this._target.x;
			}

			this._checkBtnPushing();
		}

		private void _checkBtnPushing() {
			if (TutorialEngine.Instance.IsBusy) {
				return;
			}

			if (this._nowUnit == null) {
				return;
			}

			if (!this._isPressUnit) {
				return;
			}

			SizeData size = this._nowUnit.getBtnSize();

			if (this._isOut(size)) {
				this._nowUnit.release();
				this._isPressUnit = false;
			} else {
				int frame = UnityEngine.Time.frameCount;

				if (this._isPressBtnRepeating) {
					if (frame - this._pressBtnRepeatFrame > BarrackMenu.ButtonRepeatIntervalFrame) {
						this._pressBtnRepeatFrame = frame;
						this.sendCancelEvent();
					}
				} else {
					if (frame - this._pressBtnRepeatFrame > BarrackMenu.ButtonStartRepeatingFrame) {
						this._isPressBtnRepeating = true;
						this._pressBtnRepeatFrame = frame + BarrackMenu.ButtonRepeatIntervalFrame;
						this.sendCancelEvent();
					}
				}
			}
		}

		/// <summary>
		/// A button rectangle is in panel-parent coordinates, so the strip position and screen
		/// offsets are added before comparing with the touch.
		/// </summary>
		private bool _isOut(SizeData size) {
			float x = this.touchX;
			float y = this.touchY;
			float minX = size.getMinX() + this._target.x + this._pointPlusX;
			float maxX = size.getMaxX() + this._target.x + this._pointPlusX;
			float minY = size.getMinY() + this._target.y + this._pointPlusY;
			float maxY = size.getMaxY() + this._target.y + this._pointPlusY;

			return x < minX || x > maxX || y < minY || y > maxY;
		}

		private void _endSwipe() {
			BarrackMenuMakeScroll self = this;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			this._btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);

			// The button is released here if it is still pressed when the finger lifts.
			if (this._isPressUnit) {
				this._nowUnit.release();
			}

			// A last move under 1 pixel, or a strip that cannot scroll, ends the gesture
			// immediately. Otherwise coasting starts each frame.
			if ((this._movePower < 1f && this._movePower > -1F) || (this._btnsW <= 0f || !this._isMustSwipe)) {
				this._setSwipe();

				return;
			}

			this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate() { self._lastMoveSwipe(); });
		}

		/// <summary>
		/// Each frame the speed is scaled by BLACK_FRONT_ALPHA and applied to the strip. Coasting
		/// stops once the speed is under 1 pixel or the strip hits a bound, which also clamps it.
		/// </summary>
		private void _lastMoveSwipe() {
			this._movePower *= BLACK_FRONT_ALPHA;

			float startX = this._target.x;
			this._target.x += this._movePower;

			if (this._movePower < 1f && this._movePower > -1f) {
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}

			if (this._target.x < this.TARGET_X) {
				this._target.x = this.TARGET_X;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			} else if (this._target.x > this._btnsW) {
				this._target.x = this._btnsW;
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}

			// The paper edge receives the real displacement this frame, including any clamping.
			this._paperEdge.setMove(this._target.x - startX);
		}

		/// <summary>
		/// All frame and button handlers are removed first so no callback touches the cleared
		/// fields.
		/// </summary>
		public override void finalize() {
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			this._btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			this._btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);

			int count = this._unitArr.Length;

			for (int i = 0; i < count; i++) {
				BarrackMenuMakeUnit unit = this._unitArr[i];
				unit.finalize();
				this._target.DetachMovie(unit.getName());
				unit = null;
			}

			this._unitArr = null;
			this._paperEdge.finalize();
			this._paperEdge = null;
			this._btnSwipe = null;
			this._target = null;

			base.finalize();
		}
	}
}
