/*
 * Lays out soldier level-up units in a two-row grid inside a horizontally scrollable container. It
 * turns touches on a background button into a drag, a decaying fling, or a tap on a unit's price
 * button. init places the units and decides whether the content is wider than the visible area.
 * _setSwipe arms the press, _startSwipe records the touch and adds per-frame sampling, _checkSwipe
 * moves and clamps the container, and _endSwipe either dispatches a price event or hands over to
 * _lastMoveSwipe. These handlers share touch samples, timestamps and press flags held in fields.
 */
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
    class SoldierLevelupScroll : ViewBase
    {
        public SoldierLevelupScroll(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _btnBase = ButtonSearcher.search(this.mc, "btnBase");
            _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
            _target = _scrollMaskSet.SearchMovieInstance("target");

            // The paper-edge effect is driven by the container's per-frame movement, which comes
            // from _checkSwipe and _lastMoveSwipe.
            this._paperEdge = new PaperEdgeCol(
                _scrollMaskSet.SearchMovieInstance("paperEdge"),
                new ListEx<float> { 250, 250, 250, 250, 250, 250 }, // cell open time
                new ListEx<float> { 250, 250, 250, 250, 250, 250 },//     close time
                1500);//                                             speed
            _isTablet = isTablet;
            _width = width;
            _height = height;
        }

        string LINKAGE_UNIT = "_soldierLevelupScroll_unit";
        float DISTANCE_X = 1.5f;
        int DISTANCE_Y = -2;
        int BTN_W = 196;
        int BTN_H = 151;
        /// <summary>
        /// Right-hand limit for _target.x. The left-hand limit is -_btnsW.
        /// </summary>
        float TARGET_X = 33;

        /// <summary>
        /// Width of the visible area. Content wider than this needs swiping.
        /// </summary>
        float SHOW_AREA_W = 812;
        /// <summary>
        /// A unit is hidden when its right edge lies left of VISIBLE_MAX or its left edge lies
        /// right of VISIBLE_MIN, both measured in the coordinates of the container's parent.
        /// </summary>
        float VISIBLE_MAX = -180;
        float VISIBLE_MIN = 840;

        public void init(ListEx<SoldierLevelupData> soldierLevelupDataArr, float xx, float yy)
        {
            _btnArr = new ListEx<SoldierLevelupScrollUnit>();
            int len = soldierLevelupDataArr.Length;
            for (int i = 0; i < len; i++)
            {
                var dat = soldierLevelupDataArr[i];
                // Each unit is created in the attach callback, which captures i and dat for each
                // iteration. Units fill columns two at a time, so i = 3 goes to column 1, row 1,
                // at x = 197.5 and y = 149.
                _target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, (Movie a) =>
                {
                    SoldierLevelupScrollUnit unit = new SoldierLevelupScrollUnit(a);
                    unit.init(dat);
                    unit.setX((BTN_W + DISTANCE_X) * MathEx.Floor(i / 2));
                    unit.setY((BTN_H + DISTANCE_Y) * (i % 2));
                    _btnArr.Add(unit);
                });
            }

            // Offsets that convert unit-local bounds into touch coordinates: the movie position,
            // plus half the given size, plus the caller's xx and yy.
            _pointPlusX = mc.x + MathEx.Floor(_width / 2) + xx;
            _pointPlusY = mc.y + MathEx.Floor(_height / 2) + yy;
            // _btnArr.Length counts the units the attach callbacks have added so far. With 10
            // units there are 5 columns, and 5 × 197.5 = 987.5 exceeds 812, so _btnsW = 987.5 -
            // 812 - 33 + 1.5 = 144. The container can then move between -144 and 33. With 8 units
            // the width is 790, which fits, so no swiping is set up.
            int btnColCount = MathEx.Ceil(_btnArr.Length / 2f);
            if ((DISTANCE_X + BTN_W) * btnColCount > SHOW_AREA_W)
            {
                _btnsW = (BTN_W + DISTANCE_X) * btnColCount - SHOW_AREA_W - TARGET_X + DISTANCE_X;
                _isMustSwipe = true;
            }
            else
            {
                _isMustSwipe = false;
            }

            _setSwipe(false);
        }

        public void updateData(ListEx<SoldierLevelupData> soldierLevelupDataArr)
        {
            // Matches units by name, so every unit sharing a data entry's name is updated, and
            // entries with no matching unit are ignored.
            int soldierPartyCount = soldierLevelupDataArr.Length;
            int soldierTrainingCount = _btnArr.Length;

            for (int i = 0; i < soldierPartyCount; i++)
            {
                var dat = soldierLevelupDataArr[i];
                for (int j = 0; j < soldierTrainingCount; j++)
                {
                    var btn = _btnArr[j];
                    if (btn.getName() == dat.Name)
                    {
                        btn.updateData(dat);
                    }
                }
            }
        }

        /// <summary>
        /// Covers every unit except the named one, so only that unit stays pressable; _checkBtnPush
        /// skips covered units.
        /// </summary>
        public void setBtnDisableSheet(string nowLvUpSoldierName)
        {
            int len = _btnArr.Length;
            for (int i = 0; i < len; i++)
            {
                var btn = _btnArr[i];
                if (btn.getName() != nowLvUpSoldierName)
                {
                    btn.setDisableSheet(true);
                }
            }
        }

        public void removeBtnDisableSheet()
        {
            int len = _btnArr.Length;
            for (int i = 0; i < len; i++)
            {
                var btn = _btnArr[i];
                btn.setDisableSheet(false);
            }
        }

        void _onPressPrice()
        {
            // The event strings match SoldierLevelupScrollEvent. A name with no case dispatches
            // nothing.
            switch (_nowBtn.getName())
            {
                case "soldier_fighter":         DispatchE("ON_PRESS_TRAINING_SOLDIER_FIGHTER"); break;
                case "soldier_elf":             DispatchE("ON_PRESS_TRAINING_SOLDIER_ELF"); break;
                case "soldier_cat":             DispatchE("ON_PRESS_TRAINING_SOLDIER_CAT"); break;
                case "soldier_ogre":            DispatchE("ON_PRESS_TRAINING_SOLDIER_OGRE"); break;
                case "soldier_element":         DispatchE("ON_PRESS_TRAINING_SOLDIER_ELEMENT"); break;
                case "soldier_harpy":           DispatchE("ON_PRESS_TRAINING_SOLDIER_HARPY"); break;
                case "soldier_knight":          DispatchE("ON_PRESS_TRAINING_SOLDIER_KNIGHT"); break;
                case "soldier_dragon":          DispatchE("ON_PRESS_TRAINING_SOLDIER_DRAGON"); break;
            }
        }

        void _checkShowcaseVisible()
        {
            int len = _btnArr.Length;
            for (int i = 0; i < len; i++)
            {
                var btn = _btnArr[i];
                if (btn == null) { continue; }
                float btnX = btn.getX() + _target.x;
                float btnXW = (btn.getX() + BTN_W) + _target.x;
                // For example, with _target.x at 33, a unit at x = 987.5 starts at 1020.5, which
                // is past 840, so it is hidden.
                if (btnX > VISIBLE_MIN  || btnXW < VISIBLE_MAX)
                {
                    btn.setVisible(false);
                }
                else
                {
                    btn.setVisible(true);
                }
            }
        }

        /// <summary>
        /// Returns to the idle state: clears the flags and all handlers, then either waits for the
        /// next press or, when a press interrupts a fling, starts a new drag at once.
        /// </summary>
        void _setSwipe(bool shouldStartSwipeImmeidately = false)
        {
            _anyPressed = false;
            _isPressPrice = false;
            this.mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            if (shouldStartSwipeImmeidately)
            {
                _startSwipe();
            }
            else
            {
                _btnBase.AddEH(LwfButtonEvent.PRESS, () =>
                {
                    this._startSwipe();
                });
            }
        }

        void _startSwipe()
        {
            this.initTouchScale();
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            this._nowBtn = null;
            // _t0 stays non-zero while the gesture is still undecided between a hold and a drag.
            // Both sample pairs start at the first touch, so the fling speed is zero until a new
            // sample is taken.
            _t0 = _t1 = UnityEngine.Time.time;
            _pX0 = _pX1 = _firstX = touchX;
            _pY0 = _pY1 = _firstY = touchY;
            _beforeX = this._firstX;
            _beforeTargetX = _target.x;
            _movePower = 0;

            _btnBase.AddEH(LwfButtonEvent.RELEASE, () =>
            {
                this._endSwipe();
            });

            // When the content fits, no per-frame handler is added, and the gesture is judged only
            // at release in _endSwipe.
            if (_isMustSwipe)
            {
                mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    float x = touchX, y = touchY, t = UnityEngine.Time.time;
                    // Until the gesture is decided, _checkSwipe runs every frame. After that, a
                    // new sample is taken only when the touch moves or 0.3 s pass, and the latest
                    // point shifts into _pX0 and _pY0 so that _endSwipe can read the last
                    // movement.
                    if (_t0 != 0)
                    {
                        this._checkSwipe();
                    }
                    else
                    {
                        if (_pX1 != x || _pY1 != y || t - _t1 > 0.3f)
                        {
                            _t1 = t;
                            _pX0 = _pX1;
                            _pX1 = x;
                            _pY0 = _pY1;
                            _pY1 = y;
                            this._checkSwipe();
                        }
                    }
                });
            }
        }

        void _checkBtnPush()
        {
            int len = _btnArr.Length;
            for (int i = 0; i < len; i++)
            {
                var btn = _btnArr[i];
                if (btn.hasDisableSheet() == false)
                {
                    var sizeBtnPrice = btn.getSizeBtnPrice();
                    // Bounds of the price button in touch coordinates: its local bounds plus the
                    // container offset plus _pointPlus. Only the first uncovered unit containing
                    // the starting touch is taken.
                    float cl = sizeBtnPrice.getMinX() + _target.x + _pointPlusX;
                    float cr = sizeBtnPrice.getMaxX() + _target.x + _pointPlusX;
                    float ct = sizeBtnPrice.getMinY() + _target.y + _pointPlusY;
                    float cb = sizeBtnPrice.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= cl && _firstX <= cr && _firstY >= ct && _firstY <= cb)
                    {
                        this._nowBtn = btn;
                        _isPressPrice = true;
                        _anyPressed = true;
                        this.OnTap();
                        break;
                    }
                }
            }
        }

        void _checkSwipe()
        {
            // _btnsW stays 0 when the content fits, so nothing moves.
            if (_btnsW <= 0) { return; }
            float x = touchX, y = touchY;

            if (_t0 != 0)
            {
                float checkW = UnityEngine.Vector2.Distance(new UnityEngine.Vector2(x, y), new UnityEngine.Vector2(_firstX, _firstY));
                // A touch held within the drag threshold for more than 0.3 s becomes a press on a
                // price button. Leaving the threshold earlier makes the gesture a drag, and no
                // button is checked.
                if (checkW < ScreenParameters.DragStartThreshold)
                {
                    if (UnityEngine.Time.time - _t0 > 0.3f)
                    {
                        _t0 = 0;
                        this._checkBtnPush();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    _t0 = 0;
                }
            }
            // Once a press is found, x is pinned to the previous position, so the container stops
            // following the finger.
            if (_anyPressed) { x = _beforeX; }

            // Moves the container by the finger's movement since the last call, then clamps it
            // between -_btnsW and TARGET_X. _movePower keeps the clamped per-frame change.
            _target.x -= (_isMustSwipe) ? _beforeX - x : 0;
            if (_target.x < -_btnsW)
            {
                _target.x = -_btnsW;
            }
            else if (_target.x > TARGET_X)
            {
                _target.x = TARGET_X;
            }
            _movePower = _target.x - _beforeTargetX;
            _paperEdge.setMove(_movePower);
            _beforeX = x;
            _beforeTargetX = _target.x;

            _checkShowcaseVisible();
            this._checkBtnPushing();
        }

        void _checkBtnPushing()
        {
            if (_nowBtn == null || _isPressPrice == false)
            {
                return;
            }
            if (_isPressPrice == true)
            {
                var sizeBtnPrice = _nowBtn.getSizeBtnPrice();
                float cl = sizeBtnPrice.getMinX() + _target.x + _pointPlusX;
                float cr = sizeBtnPrice.getMaxX() + _target.x + _pointPlusX;
                float ct = sizeBtnPrice.getMinY() + _target.y + _pointPlusY;
                float cb = sizeBtnPrice.getMaxY() + _target.y + _pointPlusY;

                // Uses the last sampled point, so the press is cancelled once the finger has been
                // seen outside the button.
                if (_pX1 < cl || _pX1 > cr || _pY1 < ct || _pY1 > cb) {
                    _isPressPrice = false;
                }
            }
        }

        void _endSwipe()
        {
            _checkShowcaseVisible();
            float x = touchX, y = touchY;

            // A release within the threshold before the hold was decided counts as a tap, so the
            // button check runs here instead.
            if (_t0 != 0)
            {
                float checkW = UnityEngine.Vector2.Distance(new UnityEngine.Vector2(x, y), new UnityEngine.Vector2(_firstX, _firstY));
                if (checkW < ScreenParameters.DragStartThreshold)
                {
                    this._checkBtnPush();
                    this._checkBtnPushing();
                }
                _t0 = 0;
            }
            this.mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);

            float distanceX = _firstX - x;
            bool pressedPascheFlag = false;

            // The price event fires only if the press survived and the release is within 1 unit
            // horizontally of the first touch.
            if (_isPressPrice == true && distanceX < 1 && distanceX > -1)
            {
                pressedPascheFlag = true;
                _onPressPrice();
                _setSwipe(false);
            }

            if (!pressedPascheFlag)
            {

                // Fling speed is the last sampled movement, _pX1 - _pX0. If it is smaller than 1
                // either way, or there is nothing to scroll, the view just rearms.
                _movePower = (_isMustSwipe) ? _pX1 - _pX0 : 0;
                if (_movePower < 1 && _movePower > -1 || _btnsW <= 0 || !_isMustSwipe)
                {
                    _setSwipe(false);
                }
                else
                {
                    // While the content is coasting, a new press restarts a drag immediately
                    // through _setSwipe(true).
                    _btnBase.AddEH(LwfButtonEvent.PRESS, () =>
                    {
                        this._setSwipe(true);
                    });
                    this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                    {
                        _lastMoveSwipe();
                    });
                }   
            }
        }

        void _lastMoveSwipe()
        {
            // Speed decays by a factor of 0.8 per frame. Starting from 10, it drops below 1 on the
            // eleventh frame (about 0.86), and that frame's step is still applied before stopping.
            // Reaching either limit also stops the fling.
            _movePower *= 0.8f;
            float bk = _target.x;
            _target.x += _movePower;
            if (_movePower < 1 && _movePower > -1)
            {
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe(false);
            }
            if (_target.x < -_btnsW)
            {
                _target.x = -_btnsW;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe(false);
            }
            else if (_target.x > TARGET_X)
            {
                _target.x = TARGET_X;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe(false);
            }

            // Passes the actual change after clamping, not _movePower.
            _paperEdge.setMove(_target.x - bk);
            _checkShowcaseVisible();
        }

        public override void finalize()
        {
            mc.ClearEH(LwfEvent.ENTER_FRAME);

            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            int len = _btnArr.Length;
            for (int i = 0; i < len; i++)
            {
                var btn = _btnArr[i];
                btn.finalize();
                // Detaches each unit by the name "unit" + i, so _btnArr must stay in the order the
                // units were attached in init.
                _target.DetachMovie("unit" + i);
                btn = null;
            }
            _btnArr = null;
            _target = null;
            _nowBtn = null;
            _btnBase = null;
            _paperEdge = null;
            base.finalize();
        }

        LWF.Button _btnBase;
        ListEx<SoldierLevelupScrollUnit> _btnArr;
		Movie _scrollMaskSet;
		/// <summary>
		/// Container holding the units; its x is the scroll position.
		/// </summary>
		Movie _target;
		SoldierLevelupScrollUnit _nowBtn;//選択結果
		PaperEdgeCol _paperEdge;
		//スクロール範囲
		float _btnsW;
		//移動用
		float _firstX, _firstY;
		/// <summary>
		/// Finger x and container x at the previous _checkSwipe, used to work out per-frame
		/// changes.
		/// </summary>
		float _beforeX, _beforeTargetX;
		float _movePower;
		 
		float _pointPlusX, _pointPlusY;

		//慣性by機種
		float _t0, _t1;
		/// <summary>
		/// Previous and latest touch samples; their x difference is the fling speed.
		/// </summary>
		float _pX0, _pY0, _pX1, _pY1;
		/// <summary>
		/// True while a price-button press is pending; cleared when the finger leaves the button.
		/// </summary>
		bool _isPressPrice;
		bool _isMustSwipe;
		/// <summary>
		/// Set once a press is found; it freezes scrolling for the rest of the gesture.
		/// </summary>
		bool _anyPressed;
		//構成要素
		bool _isTablet;
		float _width;
		float _height;
        int conditionMasterId = 11000000;

    }
}
