/*
 * Shows a horizontally scrollable row of reserved soldier units, each with a minus button. It also
 * shows a ribbon for reserving all of them at once, or a fallback message when nothing is
 * reserved. initialize builds the row from reservation data, and update later brings the row in
 * line with fresh data by removing, inserting or refreshing units, or by rebuilding the whole row.
 * Touch handling runs as a small state machine: _setSwipe arms a press handler, _startSwipe
 * registers release, roll-out and per-frame handlers, and _endSwipe removes them and either
 * re-arms the press handler or hands over to per-frame inertia in _lastMoveSwipe. While a drag
 * runs, holding a minus button repeatedly dispatches a cancel event for that soldier.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BarrackMenuReverseScroll : ViewBase
    {
        private string LINKAGE_UNIT = "_barrackManu__bottom_unit";

        /// <summary>
        /// Units sit UNIT_W + DISTANCE_W = 144 apart, so unit i is placed at x = 144 * i inside
        /// _targetUnit.
        /// </summary>
        private float UNIT_W = 134f;

        private float DISTANCE_W = 10f;

        /// <summary>
        /// Rightmost scroll position of _targetUnit, and the value it snaps back to whenever the
        /// row is laid out again.
        /// </summary>
        private float TARGET_X = 299f;

        private float SHOW_AREA_W = 550f;

        private float VISIBLE_MAX = 21f;

        private float VISIBLE_MIN = 829f;

        private LWF.Button _btnSwipe;

        private LWF.Movie _scrollMaskSet;

        private LWF.Movie _targetUnit;

        private ListEx<BarrackMenuReverseUnit> _unitArr;

        private PaperEdgeCol _paperEdge;

        private ListEx<BarrackSoldierMakeData> _reservingDataArr;

        /// <summary>
        /// The lowest allowed _targetUnit.x is -_btnsW; it is recomputed only when more than three
        /// units are counted.
        /// </summary>
        private float _btnsW;

        private float _firstX;

        private float _firstY;

        private float _beforeX;

        private float _beforeTargetX;

        /// <summary>
        /// Distance _targetUnit moved in the last drag frame; it seeds the inertia in
        /// _lastMoveSwipe.
        /// </summary>
        private float _movePower;

        private BarrackMenuReverseUnit _nowUnit;

        private bool _isPressBtn;

        private bool _isPressBtnRepeating;

        /// <summary>
        /// Frame from which the next cancel repeat is counted; it can be set ahead of the current
        /// frame.
        /// </summary>
        private int _pressBtnRepeatFrame;

        private int _pressStartFrame;

        private bool _isMustSwipe;

        private float _width;

        private float _height;

        private bool _isTablet;

        /// <summary>
        /// Offset that maps unit-local button rects into touch coordinates; initialize sets it from
        /// mc's position and the given width and height.
        /// </summary>
        private float _pointPlusX;

        private float _pointPlusY;

        private string _message;

        private BarrackMenuReverseRibbon _ribbon;

        public BarrackMenuReverseScroll(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            this._isTablet = isTablet;
            this._width = width;
            this._height = height;
            this._scrollMaskSet = this.mc.SearchMovieInstance("reverseScrollMaskSet", true);
            this._targetUnit = this._scrollMaskSet.SearchMovieInstance("target", true);
            // The six entries of 265.35 add up to the 1592.1 passed as the last argument.
            this._paperEdge = new PaperEdgeCol(this._scrollMaskSet.SearchMovieInstance("paperEdge", true), new ListEx<float>
            {
                265.35f,
                265.35f,
                265.35f,
                265.35f,
                265.35f,
                265.35f
            }, new ListEx<float>
            {
                265.35f,
                265.35f,
                265.35f,
                265.35f,
                265.35f,
                265.35f
            }, 1592.1f);
            this._btnSwipe = ButtonSearcher.search(this.mc, "reverseBtnSwipe");
            this._ribbon = new BarrackMenuReverseRibbon(this.mc.SearchMovieInstance("ribbonReverse", true));
        }

        public void initialize(ListEx<BarrackSoldierMakeData> reservingDataArr, int numCrystalsToProduceAllReservedNow, string message)
        {
            // Pressing the ribbon dispatches the reserve-all event to listeners.
            this._ribbon.initialize(numCrystalsToProduceAllReservedNow, delegate ()
            {
                this.DispatchE("ON_PRESS_MAKE_RESERVE_ALL_BARRACKMENU");
            }, true);
            this._message = message;
            // With reservations the bottom text is cleared; with none the ribbon is hidden and the
            // message is shown instead.
            if (reservingDataArr.Length > 0)
            {
                this.setTxt("txtBottom", string.Empty);
            }
            else
            {
                this._ribbon.setVisible(false);
                this.setTxt("txtBottom", message);
            }
            this._reservingDataArr = reservingDataArr;
            this._unitArr = new ListEx<BarrackMenuReverseUnit>();
            var len = reservingDataArr.Length;
            for (var i = 0; i < len; i++)
            {
                var data = reservingDataArr[i];
                // Each unit is built in the AttachMovie callback under its data name, and that
                // name is later used to detach the movie.
                this._targetUnit.AttachMovie(this.LINKAGE_UNIT, data.name, -1, false, null, delegate (LWF.Movie a)
                {
                    var barrackMenuReverseUnit = new BarrackMenuReverseUnit(a);
                    barrackMenuReverseUnit.initialize(data.name, data.numMake);
                    barrackMenuReverseUnit.setX((this.UNIT_W + this.DISTANCE_W) * (float)i);
                    this._unitArr.Add(barrackMenuReverseUnit);
                }, null, null, null, null);
            }
            // The swipe limit is taken from the data count here, not from _unitArr's length.
            this._setIsMustSwipe(len);
            // Example: mc at x 0 with a width of 1136 gives 0 + 568 - 460 = 108.
            this._pointPlusX = this.mc.x + MathEx.Floor(this._width / 2f) - 460f;
            this._pointPlusY = this.mc.y + MathEx.Floor(this._height / 2f) + 160f;
            this._setSwipe();
        }

        /// <summary>
        /// Chooses one of three paths by comparing the incoming count with the current unit count,
        /// then refreshes the ribbon, the message and the price.
        /// </summary>
        public void update(ListEx<BarrackSoldierMakeData> barrackSoldierReserveDataArr, int numCrystal, bool isProducingStuck)
        {
            var num = barrackSoldierReserveDataArr.Length;
            var flag = false;
            // Fewer entries than units: the first unit whose name no longer matches at its index
            // is removed, only one per call, and the rest are laid out again from TARGET_X.
            if (num < this._unitArr.Length)
            {
                num = this._unitArr.Length;
                for (var i = 0; i < num; i++)
                {
                    if (barrackSoldierReserveDataArr.Length <= i || this._unitArr[i].name != barrackSoldierReserveDataArr[i].name)
                    {
                        this._removeUnit(i);
                        this._updateUnitPos();
                        break;
                    }
                }
            }
            else
            {
                // More entries than units: each index where the unit is missing or has a different
                // name gets a new unit, inserted at that index by _addUnitList.
                if (num > this._unitArr.Length)
                {
                    for (var j = 0; j < num; j++)
                    {
                        var x = barrackSoldierReserveDataArr[j];
                        if (this._unitArr.Length <= j || this._unitArr[j].name != x.name)
                        {
                            this._createUnit(j, x);
                        }
                    }
                }
                else
                {
                    // Same count: units that match by name only take the new make count, and any
                    // name mismatch flags a full rebuild.
                    for (var k = 0; k < num; k++)
                    {
                        var data = barrackSoldierReserveDataArr[k];
                        if (k < this._unitArr.Length && this._unitArr[k].name == data.name)
                        {
                            this._unitArr[k].setMakeNum(data.numMake);
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                }
            }
            if (flag)
            {
                // The paper edge moves by the same distance the row jumps back to TARGET_X, so the
                // two stay in step; every unit movie is then detached and recreated from the data
                // in order.
                this._paperEdge.setMove(this._targetUnit.x - this.TARGET_X);
                this._targetUnit.x = this.TARGET_X;
                for (var j = 0; j < this._unitArr.Length; j++)
                {
                    this._targetUnit.DetachMovie(this._unitArr[j].name);
                }
                this._unitArr.Clear();
                for (var i = 0; i < num; i++)
                {
                    var data = barrackSoldierReserveDataArr[i];
                    this._targetUnit.AttachMovie(this.LINKAGE_UNIT, data.name, -1, false, null, delegate (LWF.Movie a)
                    {
                        var barrackMenuReverseUnit = new BarrackMenuReverseUnit(a);
                        barrackMenuReverseUnit.initialize(data.name, data.numMake);
                        barrackMenuReverseUnit.setX((this.UNIT_W + this.DISTANCE_W) * (float)i);
                        this._unitArr.Add(barrackMenuReverseUnit);
                    }, null, null, null, null);
                }
                this._setIsMustSwipe(num);
                this._setSwipe();
            }
            // The ribbon shows only when reservations exist, and the message is shown whenever the
            // ribbon is hidden.
            this._setRibbonVisible(barrackSoldierReserveDataArr.Length != 0);
            this._ribbon.setNumPrice(numCrystal, true);
        }

        /// <summary>
        /// Places every unit back at its slot, snaps the row to TARGET_X, then refreshes the swipe
        /// limit and re-arms the press handler.
        /// </summary>
        private void _updateUnitPos()
        {
            var num = this._unitArr.Length;
            for (var i = 0; i < num; i++)
            {
                this._unitArr[i].setX((this.UNIT_W + this.DISTANCE_W) * (float)i);
            }
            this._targetUnit.x = this.TARGET_X;
            this._setIsMustSwipe(num);
            this._setSwipe();
        }

        private void _removeUnit(int index)
        {
            // The name is read first because the unit is finalized and dropped from the list
            // before its movie is detached by that name.
            var name = this._unitArr[index].name;
            this._unitArr[index].finalize();
            this._unitArr.RemoveAt(index);
            this._targetUnit.DetachMovie(name);
        }

        private void _createUnit(int index, BarrackSoldierMakeData data)
        {
            this._targetUnit.AttachMovie(this.LINKAGE_UNIT, data.name, -1, false, null, delegate (LWF.Movie a)
            {
                var barrackMenuReverseUnit = new BarrackMenuReverseUnit(a);
                barrackMenuReverseUnit.initialize(data.name, data.numMake);
                barrackMenuReverseUnit.setX((this.UNIT_W + this.DISTANCE_W) * (float)index);
                this._addUnitList(index, barrackMenuReverseUnit);
            }, null, null, null, null);
        }

        /// <summary>
        /// Builds a new list with unit at index, shifting units from index onward one slot right
        /// and repositioning them. Example: with three units and index 1, old unit 1 moves to x 288
        /// and old unit 2 to x 432.
        /// </summary>
        private void _addUnitList(int index, BarrackMenuReverseUnit unit)
        {
            var listEx = new ListEx<BarrackMenuReverseUnit>();
            var num = this._unitArr.Length + 1;
            for (var i = 0; i < num; i++)
            {
                if (i < index)
                {
                    listEx.Add(this._unitArr[i]);
                }
                else
                {
                    if (i == index)
                    {
                        listEx.Add(unit);
                    }
                    else
                    {
                        if (i > this._unitArr.Length)
                        {
                            return;
                        }
                        this._unitArr[i - 1].setX((this.UNIT_W + this.DISTANCE_W) * (float)i);
                        listEx.Add(this._unitArr[i - 1]);
                    }
                }
            }
            this._unitArr = listEx;
            this._setIsMustSwipe(num);
            this._setSwipe();
        }

        public int getPressingFrameCount()
        {
            // Frames since the current minus-button press began, using the frame stored in
            // _checkBtnPush.
            return UnityEngine.Time.frameCount - this._pressStartFrame;
        }

        private void _setIsMustSwipe(int len)
        {
            // The row scrolls only when it holds more than three units.
            if (len > 3)
            {
                // Example: seven units give 144 * 7 - 10 - 550 - 299 = 149, so x ranges from -149
                // to 299; five units give -139, so x ranges from 139 to 299. For three or fewer
                // units _btnsW keeps its previous value, but _isMustSwipe is false.
                this._btnsW = (this.UNIT_W + this.DISTANCE_W) * (float)len - this.DISTANCE_W - this.SHOW_AREA_W - this.TARGET_X;
                this._isMustSwipe = true;
            }
            else
            {
                this._isMustSwipe = false;
            }
        }

        /// <summary>
        /// Removes the first unit with a matching id, then closes the gap by placing the remaining
        /// units at 144 * i without moving _targetUnit.
        /// </summary>
        public void removeUnit(int id)
        {
            var num = this._unitArr.Length;
            for (var i = 0; i < num; i++)
            {
                if (this._unitArr[i].id == id)
                {
                    this._targetUnit.DetachMovie(this._unitArr[i].name);
                    this._unitArr[i].finalize();
                    this._unitArr.RemoveAt(i);
                    break;
                }
            }
            num = this._unitArr.Length;
            for (var i = 0; i < num; i++)
            {
                this._unitArr[i].setX((this.UNIT_W + this.DISTANCE_W) * (float)i);
            }
            this._setIsMustSwipe(num);
        }

        public void addUnit(BarrackSoldierMakeData data)
        {
            // The new unit takes the slot after the last reserved entry, and its data is appended
            // to the reservation list.
            var index = this._reservingDataArr.Length;
            this._reservingDataArr.Add(data);
            this._targetUnit.AttachMovie(this.LINKAGE_UNIT, data.name, -1, false, null, delegate (LWF.Movie a)
            {
                var barrackMenuReverseUnit = new BarrackMenuReverseUnit(a);
                barrackMenuReverseUnit.initialize(data.name, data.numMake);
                barrackMenuReverseUnit.setX((this.UNIT_W + this.DISTANCE_W) * (float)index);
                this._unitArr.Add(barrackMenuReverseUnit);
            }, null, null, null, null);
            var num = this._unitArr.Length;
            this._setIsMustSwipe(num);
        }

        /// <summary>
        /// Only the first unit with this name is updated.
        /// </summary>
        public void updateUnit(string name, int makeNum)
        {
            var num = this._unitArr.Length;
            for (var i = 0; i < num; i++)
            {
                if (this._unitArr[i].name == name)
                {
                    this._unitArr[i].setMakeNum(makeNum);
                    break;
                }
            }
        }

        /// <summary>
        /// The ribbon and the bottom message are shown alternately.
        /// </summary>
        public void setRibbonVisible(bool value)
        {
            this._ribbon.setVisible(value);
            if (!value)
            {
                this.setTxt("txtBottom", this._message);
            }
            else
            {
                this.setTxt("txtBottom", string.Empty);
            }
        }

        private void _onPressReserveAll()
        {
            this.DispatchE("ON_PRESS_MAKE_RESERVE_ALL_BARRACKMENU");
        }

        public void setPriceReserveAll(int numPrice)
        {
            if (this._ribbon != null)
            {
                this._ribbon.setNumPrice(numPrice, true);
            }
        }

        private void _setMessageVisible(bool visible)
        {
            if (visible)
            {
                this.setTxt("txtBottom", this._message);
            }
            else
            {
                this.setTxt("txtBottom", string.Empty);
            }
        }

        private void _setRibbonVisible(bool value)
        {
            this._ribbon.setVisible(value);
            this._setMessageVisible(!value);
        }

        private void sendCancelEvent()
        {
            OnTap();
            // OnTap runs first, then the cancel event for _nowUnit's soldier name is dispatched;
            // names outside these eight dispatch nothing. _nowUnit must be set before this is
            // called.
            switch (this._nowUnit.name)
            {
                case "soldier_fighter":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_FIGHTER");
                    break;
                case "soldier_elf":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELF");
                    break;
                case "soldier_cat":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_CAT");
                    break;
                case "soldier_ogre":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_OGRE");
                    break;
                case "soldier_element":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_ELEMENT");
                    break;
                case "soldier_harpy":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_HARPY");
                    break;
                case "soldier_knight":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_KNIGHT");
                    break;
                case "soldier_dragon":
                    this.DispatchE("ON_PRESS_CANCEL_RESERVE_BARRACKMENU_DRAGON");
                    break;
            }
        }

        private void _setSwipe()
        {
            this._isPressBtn = false;
            // PRESS handlers are cleared before one is added, so repeated calls still leave a
            // single handler.
            this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
            this._btnSwipe.AddEH(LwfButtonEvent.PRESS, delegate ()
            {
                this._startSwipe();
            });
        }

        private void _startSwipe()
        {
            this.initTouchScale();
            // Clearing PRESS keeps a second press from starting another drag until _setSwipe runs
            // again.
            this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
            this._nowUnit = null;
            this._firstX = this.touchX;
            this._firstY = this.touchY;
            this._beforeX = this._firstX;
            // The drag starts from the current touch and row position with zero motion, so the
            // first frame moves the row only by the finger's change.
            this._beforeTargetX = this._targetUnit.x;
            this._movePower = 0f;
            // A press that lands on a minus button starts the hold and sends the first cancel
            // right away.
            this._checkBtnPush();
            this._btnSwipe.AddEH(LwfButtonEvent.RELEASE, delegate ()
            {
                this._endSwipe();
            });
            this._btnSwipe.AddEH(LwfButtonEvent.ROLL_OUT, delegate ()
            {
                this._endSwipe();
            });
            this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate ()
            {
                this._checkSwipe();
            });
        }

        /// <summary>
        /// Picks the first unit whose minus-button rect contains the touch, skipping units that
        /// return no rect.
        /// </summary>
        private void _checkBtnPush()
        {
            var num = this._unitArr.Length;
            for (var i = 0; i < num; i++)
            {
                var barrackMenuReverseUnit = this._unitArr[i];
                var btnSize = barrackMenuReverseUnit.getBtnSize();
                if (btnSize == null)
                {
                    continue;
                }
                if (!this._isOut(btnSize))
                {
                    this._nowUnit = barrackMenuReverseUnit;
                    barrackMenuReverseUnit.press();
                    this._isPressBtn = true;
                    this._isPressBtnRepeating = false;
                    // The repeat base and the press start both take the current frame.
                    this._pressBtnRepeatFrame = (this._pressStartFrame = UnityEngine.Time.frameCount);
                    this.sendCancelEvent();
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the row by the finger's horizontal change since the last frame, clamped between
        /// -_btnsW and TARGET_X, and passes the movement actually made to the paper edge. Example:
        /// a finger going from x 300 to 280 moves the row 20 to the left unless it hits a bound.
        /// </summary>
        private void _checkSwipe()
        {
            if (this._isMustSwipe)
            {
                var num = touchX;
                this._targetUnit.x -= this._beforeX - num;
                if (this._targetUnit.x < -this._btnsW)
                {
                    this._targetUnit.x = -this._btnsW;
                }
                else if (this._targetUnit.x > this.TARGET_X)
                {
                    this._targetUnit.x = this.TARGET_X;
                }
                this._movePower = this._targetUnit.x - this._beforeTargetX;
                this._paperEdge.setMove(this._movePower);
                this._beforeX = num;
                this._beforeTargetX = this._targetUnit.x;
            }
            // This runs even when the row cannot scroll, so held buttons still repeat.
            this._checkBtnPushing();
        }

        private bool _isOut(SizeData size)
        {
            var num = touchX;
            var num2 = touchY;
            // The button rect is unit-local; adding the row's position and the _pointPlus offsets
            // brings it into touch space. The result is true when the touch lies outside it on any
            // side.
            var num3 = size.getMinX() + this._targetUnit.x + this._pointPlusX;
            var num4 = size.getMaxX() + this._targetUnit.x + this._pointPlusX;
            var num5 = size.getMinY() + this._targetUnit.y + this._pointPlusY;
            var num6 = size.getMaxY() + this._targetUnit.y + this._pointPlusY;
            return num < num3 || num > num4 || num2 < num5 || num2 > num6;
        }

        private void _checkBtnPushing()
        {
            if (this._nowUnit == null)
            {
                return;
            }
            if (!this._isPressBtn)
            {
                return;
            }
            var btnSize = this._nowUnit.getBtnSize();
            if (btnSize == null)
            {
                return;
            }
            // Dragging off the button ends the hold for the rest of this drag, and it does not
            // resume if the finger returns.
            if (this._isOut(btnSize))
            {
                this._isPressBtn = false;
                this._nowUnit.release();
            }
            else
            {
                var frameCount = UnityEngine.Time.frameCount;
                if (this._isPressBtnRepeating)
                {
                    if (frameCount - this._pressBtnRepeatFrame > BarrackMenu.ButtonRepeatIntervalFrame)
                    {
                        this._pressBtnRepeatFrame = frameCount;
                        this.sendCancelEvent();
                    }
                }
                else
                {
                    if (frameCount - this._pressBtnRepeatFrame > BarrackMenu.ButtonStartRepeatingFrame)
                    {
                        this._isPressBtnRepeating = true;
                        this._pressBtnRepeatFrame = frameCount + BarrackMenu.ButtonRepeatIntervalFrame;
                        this.sendCancelEvent();
                    }
                }
            }
        }

        private void _endSwipe()
        {
            this.mc.ClearEH(LwfEvent.ENTER_FRAME);
            this._btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
            this._btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);
            // The press animation is released here if the button is still held. Otherwise it was
            // already released when the finger left the button, or the drag never started on a
            // button.
            if (this._isPressBtn)
            {
                this._nowUnit.release();
            }
            // Inertia runs only when the last frame moved the row at least one unit and the row
            // can scroll; otherwise the press handler is re-armed at once.
            if ((this._movePower < 1f && this._movePower > -1f) || this._btnsW <= 0f || !this._isMustSwipe)
            {
                this._setSwipe();
            }
            else
            {
                this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate ()
                {
                    this._lastMoveSwipe();
                });
            }
        }

        private void _lastMoveSwipe()
        {
            // Each frame scales _movePower by BLACK_FRONT_ALPHA and moves the row by the result,
            // stopping and re-arming on low speed or when a bound is reached.
            this._movePower *= BLACK_FRONT_ALPHA;
            var x = this._targetUnit.x;
            this._targetUnit.x += this._movePower;
            // This stop can coincide with a clamp below, so _setSwipe may run twice in one frame;
            // that is harmless because it clears PRESS first.
            if (this._movePower < 1f && this._movePower > -1f)
            {
                this.mc.ClearEH(LwfEvent.ENTER_FRAME);
                this._setSwipe();
            }
            if (this._targetUnit.x < -this._btnsW)
            {
                this._targetUnit.x = -this._btnsW;
                this.mc.ClearEH(LwfEvent.ENTER_FRAME);
                this._setSwipe();
            }
            else
            {
                if (this._targetUnit.x > this.TARGET_X)
                {
                    this._targetUnit.x = this.TARGET_X;
                    this.mc.ClearEH(LwfEvent.ENTER_FRAME);
                    this._setSwipe();
                }
            }
            // The paper edge receives only the movement that remains after clamping.
            this._paperEdge.setMove(this._targetUnit.x - x);
        }

        public override void finalize()
        {
            // Handlers are cleared before units are detached, so no frame or button callback
            // reaches a detached unit.
            this.mc.ClearEH(LwfEvent.ENTER_FRAME);
            this._btnSwipe.ClearEH(LwfButtonEvent.PRESS);
            this._btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
            this._btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);
            var num = this._unitArr.Length;
            for (var i = 0; i < num; i++)
            {
                var barrackMenuReverseUnit = this._unitArr[i];
                barrackMenuReverseUnit.finalize();
                this._targetUnit.DetachMovie(barrackMenuReverseUnit.name);
                barrackMenuReverseUnit = null;
            }
            this._unitArr = null;
            this._paperEdge.finalize();
            this._paperEdge = null;
            this._btnSwipe = null;
            this._nowUnit = null;
            this._reservingDataArr = null;
            this._targetUnit = null;
            base.finalize();
        }
    }
}
