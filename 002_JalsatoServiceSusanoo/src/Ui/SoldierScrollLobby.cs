/*
 * Builds a sideways-scrolling two-row strip of unit buttons for a player's lords, soldiers and
 * union units, and lets the user drag or flick it. init attaches one movie per entry into _target,
 * decides whether the strip is wider than the visible area, then plays the "show" animation. Its
 * ON_SHOW event calls _onShow, which arms touch handling through _setSwipe. A press on _btnBase
 * runs _startSwipe, an ENTER_FRAME handler moves _target with the finger through _checkSwipe, and
 * release or roll-out calls _endSwipe, which may hand over to the slowing glide in _lastMoveSwipe.
 * Every move clamps _target.x between -_btnsW and TARGET_X, passes the applied shift to _paperEdge
 * and rechecks which buttons are on screen.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    class SoldierScrollLobby : ViewBase
    {
        /// <summary>
        /// Full-area hit button whose PRESS, RELEASE and ROLL_OUT events drive the swipe states;
        /// _setSwipe clears all three before re-arming.
        /// </summary>
        private LWF.Button _btnBase;
        private LWF.Movie _scrollMaskSet;
        /// <summary>
        /// Container inside the scroll mask that holds every unit movie; scrolling works only by
        /// changing its x.
        /// </summary>
        private LWF.Movie _target;

        private string LINKAGE_UNIT = "_lobby__soldierScroll_unitUseSoldier";

        /// <summary>
        /// Units in the order their load callbacks ran; its Length drives the width check in init,
        /// and the visibility pass and finalize loop over it.
        /// </summary>
        private ListEx<UnitSoldierScrollLobby> _btnArr;

        /// <summary>
        /// The grid's column step is BTN_W + DISTANCE_X = 79 and its row step is BTN_H + DISTANCE_Y
        /// = 102.
        /// </summary>
        private int DISTANCE_X = 2;

        private int BTN_W = 77;

        private int DISTANCE_Y = 7;

        private int BTN_H = 95;

        private UnitSoldierScrollLobby _nowBtn;
        private PaperEdgeCol _paperEdge;

        /// <summary>
        /// Rightmost allowed _target.x and the resting position; the leftmost allowed value is
        /// -_btnsW.
        /// </summary>
        private float TARGET_X = -159;

        /// <summary>
        /// How far left _target may travel; set only when _isMustSwipe is true, and _checkSwipe
        /// does nothing while it is zero or negative.
        /// </summary>
        private float _btnsW;

        private float SHOW_AREA_W = 380;

        /// <summary>
        /// VISIBLE_MAX (-273) is the left bound and VISIBLE_MIN (195) the right bound of the band
        /// where a button counts as on screen, measured as button x plus _target.x.
        /// </summary>
        private float VISIBLE_MAX = -273;

        private float VISIBLE_MIN = 195;

        /// <summary>
        /// Touch point at the start of a press, used to measure whether the drag threshold has been
        /// passed.
        /// </summary>
        private float _firstX;

        private float _firstY;

        /// <summary>
        /// Touch x and _target.x from the previous update; each frame's move is measured against
        /// them.
        /// </summary>
        private float _beforeX;

        private float _beforeTargetX;

        /// <summary>
        /// Flick speed taken from the last sampled x step; _lastMoveSwipe multiplies it by 0.8
        /// every frame.
        /// </summary>
        private float _movePower;

        /// <summary>
        /// True when the strip is wider than the show area; without it neither the per-frame drag
        /// nor the flick is installed.
        /// </summary>
        private bool _isMustSwipe;

        /// <summary>
        /// When set, _checkSwipe pins x to _beforeX so that frame moves nothing; _setSwipe resets
        /// it to false.
        /// </summary>
        private bool _anyPressed;

        private ulong playerId;

        public ulong PlayerId
        {
            get
            {
                return playerId;
            }
        }

        /// <summary>
        /// _t0 holds the press time while the drag is still undecided and becomes 0 once dragging
        /// begins; _t1 is the time of the last sample.
        /// </summary>
        private float _t0;

        private float _t1;

        /// <summary>
        /// Previous and latest sampled touch positions; _endSwipe takes _pX1 - _pX0 as the flick
        /// speed.
        /// </summary>
        private float _pX0;

        private float _pY0;

        private float _pX1;

        private float _pY1;

        /// <summary>
        /// Event name fired by the show animation and handled once in _onShow.
        /// </summary>
        private string ON_SHOW = "onShowSoldierScrollLobby";

        public SoldierScrollLobby(LWF.Movie mc) : base(mc)
        {

            _btnBase = ButtonSearcher.search(this.mc, "btnBase");
            _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
            _target = _scrollMaskSet.SearchMovieInstance("target", true);
            var self = this;
            var paperEdgeMc = _scrollMaskSet.SearchMovieInstance("paperEdge", true);
            // The two edge tables and the total length are handed unchanged to PaperEdgeCol, which
            // the swipe code later feeds with scroll deltas.
            var edgeArr1 = new ListEx<float> {208f, 227.35f, 208f, 227.35f, 208f, 227.35f};
            var edgeArr2 = new ListEx<float> {227.35f, 208f, 227.35f, 208f, 227.35f, 208f};
            var edgeLength = 1306.05f;
            self._paperEdge = new PaperEdgeCol(paperEdgeMc, edgeArr1, edgeArr2, edgeLength);
        }

        /// <summary>
        /// Lords, soldiers and unions share one position sequence: lords take 0 to lordCount - 1,
        /// soldiers follow them and unions follow both. Each position p goes to column p / 2 and
        /// row p % 2. Example: with 3 lords, soldier index 2 has position 5, so x = 79 * 2 = 158
        /// and y = 102.
        /// </summary>
        public void init(ulong playerId, ListEx<LobbySoldierData> lordDataArr,
                               ListEx<LobbySoldierData> soldierDataArr, ListEx<LobbySoldierData> unionDataArr)
        {
            var self = this;
            this.playerId = playerId;
            _btnArr = new ListEx<UnitSoldierScrollLobby>();
            int lordCount = lordDataArr.Length;
            int lordIndex = 0;
            while (lordIndex < lordCount)
            {
                var lData = lordDataArr[lordIndex];
                var lordTarget = _target;
                // The per-iteration copy makes each callback see this unit's position rather than
                // the later value of lordIndex.
                var lordPos = lordIndex;
                Action<LWF.Movie> onLordLoad = delegate (LWF.Movie unitMc)
                {
                    UnitSoldierScrollLobby unit = new UnitSoldierScrollLobby(unitMc);
                    unit.init("lord", lData.Name, lData.LvNum, lData.UseNum);
                    // lordPos / 2 is already integer division, so each even position shares a
                    // column with the odd position after it.
                    unit.setX((BTN_W + DISTANCE_X) * MathEx.Floor(lordPos / 2));
                    unit.setY((BTN_H + DISTANCE_Y) * (lordPos % 2));
                    _btnArr.Add(unit);
                };

                lordTarget.AttachMovie(LINKAGE_UNIT, "unit" + lordIndex, -1, false, null, onLordLoad, null, null, null, null);
                lordIndex++;
            }

            int soldierCount = soldierDataArr.Length;
            int soldierIndex = 0;
            for ( ; soldierIndex < soldierCount; soldierIndex++)
            {
                var sData = soldierDataArr[soldierIndex];
                // After the lord loop lordIndex equals lordCount, so soldier positions start right
                // after the last lord.
                var soldierPos = soldierIndex + lordIndex;
                var soldierTarget = _target;
                Action<LWF.Movie> onSoldierLoad = delegate (LWF.Movie unitMc)
                {
                    UnitSoldierScrollLobby unit = new UnitSoldierScrollLobby(unitMc);
                    unit.init("soldier", sData.Name, sData.LvNum, sData.UseNum);
                    unit.setX((BTN_W + DISTANCE_X) * MathEx.Floor(soldierPos / 2));
                    unit.setY((BTN_H + DISTANCE_Y) * (soldierPos % 2));
                    _btnArr.Add(unit);
                    // Soldiers whose shouldVisible is false start hidden, and
                    // _checkShowcaseVisible never shows them again.
                    if (unit.shouldVisible == false)
                    {
                        unit.setVisible(false);
                    }

                };

                soldierTarget.AttachMovie(LINKAGE_UNIT, "unit" + soldierPos, -1, false, null, onSoldierLoad, null, null, null, null);
            }

            int unionCount = unionDataArr.Length;
            for (int unionIndex = 0; unionIndex < unionCount; unionIndex++)
            {
                var uData = unionDataArr[unionIndex];
                // soldierIndex is declared outside its loop, so here it still holds soldierCount.
                var unionPos = lordIndex + unionIndex + soldierIndex;
                LWF.Movie unionTarget = _target;
                Action<LWF.Movie> onUnionLoad = delegate (LWF.Movie unitMc)
                {
                    UnitSoldierScrollLobby unit = new UnitSoldierScrollLobby(unitMc);
                    unit.init("union", uData.Name, uData.LvNum, uData.UseNum);
                    unit.setX((BTN_W + DISTANCE_X) * MathEx.Floor(unionPos / 2));
                    unit.setY((BTN_H + DISTANCE_Y) * (unionPos % 2));
                    _btnArr.Add(unit);
                };

                unionTarget.AttachMovie(LINKAGE_UNIT, "unit" + unionPos, -1, false, null, onUnionLoad, null, null, null, null);
            }

            // Counts the units already added to _btnArr by the load callbacks; the strip scrolls
            // only when the columns plus 30 exceed SHOW_AREA_W. Example: 10 units make 5 columns,
            // 79 * 5 + 30 = 425 > 380, so _btnsW = 395 - 380 + 159 + 50 = 224.
            if ((DISTANCE_X + BTN_W) * MathEx.Ceil(_btnArr.Length / 2f) + 30 > SHOW_AREA_W)
            {
                _btnsW = (BTN_W + DISTANCE_X) * MathEx.Ceil(_btnArr.Length / 2f) - SHOW_AREA_W - TARGET_X + 50;
                _isMustSwipe = true;
            }
            else
            {
                _isMustSwipe = false;
            }

            // The handler is registered before GotoAndPlay starts the animation that fires it.
            lwfSetEventHandler(ON_SHOW, delegate(LWF.Movie movie, LWF.Button button)
            {
                self._onShow();
            });

            mc.GotoAndPlay("show");
        }

        /// <summary>
        /// Runs once: clears its own handler, halts the show animation and waits for the press that
        /// starts a swipe.
        /// </summary>
        private void _onShow()
        {
            lwfClearEventHandler(ON_SHOW);
            mc.Stop();
            _setSwipe(false);
        }

        /// <summary>
        /// Hides a button when its left edge plus _target.x passes VISIBLE_MIN or its right edge
        /// falls below VISIBLE_MAX. Buttons inside the band are shown only if shouldVisible allows.
        /// Example: x 316 with _target.x -159 gives left 157 and right 234, so it is shown.
        /// </summary>
        private void _checkShowcaseVisible()
        {
            int count = _btnArr.Length;
            for (int i = 0; i < count; i++)
            {
                UnitSoldierScrollLobby btn = _btnArr[i];
                if (btn != null)
                {
                    float left = btn.getX() + _target.x;
                    float right = btn.getX() + BTN_W + _target.x;
                    if (left > VISIBLE_MIN || right < VISIBLE_MAX)
                    {
                        btn.setVisible(false);
                    }
                    else
                    {
                        if (btn.shouldVisible)
                        {
                            btn.setVisible(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the idle state by dropping all frame and button handlers. With true it starts
        /// a swipe at once, which _endSwipe uses when a press interrupts a glide; otherwise it
        /// waits for the next PRESS.
        /// </summary>
        private void _setSwipe(bool shouldStartSwipeImmeidately = false)
        {
            var self = this;
            _anyPressed = false;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            if (shouldStartSwipeImmeidately)
            {
                self._startSwipe();
            }
            else
            {
                _btnBase.AddEH(LwfButtonEvent.PRESS, delegate
                {
                    self._startSwipe();
                });
            }
        }

        /// <summary>
        /// Records the press point and time as the first sample, swaps waiting for PRESS for
        /// waiting for RELEASE or ROLL_OUT, and installs per-frame tracking only if the strip can
        /// scroll.
        /// </summary>
        private void _startSwipe()
        {
            initTouchScale();
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _nowBtn = null;
            _firstX = touchX;
            _firstY = touchY;
            _t0 = _t1 = UnityEngine.Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeX = _firstX;
            _beforeTargetX = _target.x;
            var self = this;
            _btnBase.AddEH(LwfButtonEvent.RELEASE, delegate
            {
                self._endSwipe();
            });
            _btnBase.AddEH(LwfButtonEvent.ROLL_OUT, delegate
            {
                self._endSwipe();
            });
            if (_isMustSwipe)
            {
                mc.AddEH(LwfEvent.ENTER_FRAME, delegate
                {
                    float x = touchX;
                    float y = touchY;
                    float now = UnityEngine.Time.time;
                    // While _t0 is non-zero every frame goes to _checkSwipe. After that a sample
                    // is taken only when the touch moved or 0.3 s passed, so holding still that
                    // long makes the last step zero and cancels the flick.
                    if (_t0 != 0)
                    {
                        self._checkSwipe();
                    }
                    else if (_pX1 != x || _pY1 != y || now - _t1 > 0.3f)
                    {
                        _t1 = now;
                        _pX0 = _pX1;
                        _pX1 = x;
                        _pY0 = _pY1;
                        _pY1 = y;
                        self._checkSwipe();
                    }
                    
                });
            }
        }

        /// <summary>
        /// A press turns into a drag once the touch moves at least
        /// ScreenParameters.DragStartThreshold from its start or 0.3 s pass; until then the strip
        /// stays put. After that _target follows the x change since the last frame and is clamped.
        /// </summary>
        private void _checkSwipe()
        {
            if (_btnsW <= 0)
            {
                return;
            }
            float x = touchX;
            float y = touchY;
            if (_t0 != 0)
            {
                UnityEngine.Vector2 delta = new UnityEngine.Vector2(x - _firstX, y - _firstY);
                float distance = delta.magnitude;
                if (distance < ScreenParameters.DragStartThreshold)
                {
                    if (UnityEngine.Time.time - _t0 > 0.3f)
                    {
                        _t0 = 0;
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
            if (_anyPressed)
            {
                x = _beforeX;
            }

            // Example: the touch moved from 300 to 280, so _target.x drops by 20 and the strip
            // moves left.
            _target.x -= _isMustSwipe ? _beforeX - x : 0;
            if (_target.x < -_btnsW)
            {
                _target.x = -_btnsW;
            }
            else if (_target.x > TARGET_X)
            {
                _target.x = TARGET_X;
            }

            // Uses the clamped change, so a frame that starts at a bound and pushes past it gives
            // the paper edge 0.
            float moveX = _target.x - _beforeTargetX;
            _paperEdge.setMove(moveX);
            _beforeX = x;
            _beforeTargetX = _target.x;
            _checkShowcaseVisible();
        }

        /// <summary>
        /// The last sampled step becomes the flick speed. A speed under 1 in either direction, or a
        /// strip that cannot scroll, goes straight back to idle; otherwise a new PRESS can catch
        /// the strip while ENTER_FRAME runs the glide.
        /// </summary>
        private void _endSwipe()
        {
            var self = this;
            _checkShowcaseVisible();
            if (_t0 != 0)
            {
                _t0 = 0;
            }

            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            _movePower = _isMustSwipe ? _pX1 - _pX0 : 0;
            if ((_movePower < 1 && _movePower > -1) || _btnsW <= 0 || _isMustSwipe == false)
            {
                _setSwipe(false);
            }
            else
            {
                _btnBase.AddEH(LwfButtonEvent.PRESS, delegate
                {
                    _setSwipe(true);
                });
                mc.AddEH(LwfEvent.ENTER_FRAME, delegate
                {
                    self._lastMoveSwipe();
                });
            }
        }

        /// <summary>
        /// Each frame multiplies the speed by 0.8 and moves the strip by it, stopping once the
        /// speed is inside (-1, 1) or a bound is hit. Example: a speed of 10 moves for 11 frames,
        /// the last by about 0.86.
        /// </summary>
        private void _lastMoveSwipe()
        {
            _movePower *= 0.8f;
            float prevX = _target.x;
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

            float moveX = _target.x - prevX;
            _paperEdge.setMove(moveX);
            _checkShowcaseVisible();
        }

        /// <summary>
        /// Handlers go first so no frame or button callback runs after the fields are nulled; units
        /// are detached by their creation names "unit" + i.
        /// </summary>
        public override void finalize()
        {
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            int count = _btnArr.Length;
            for (int i = 0; i < count; i++)
            {
                var btn = _btnArr[i];
                btn.finalize();
                _target.DetachMovie("unit" + i);
                btn = null;
            }

            _btnArr = null;
            _target = null;
            _nowBtn = null;
            _btnBase = null;
            _paperEdge.finalize();
            _paperEdge = null;
            _scrollMaskSet = null;
            base.finalize();
        }
    }
}
