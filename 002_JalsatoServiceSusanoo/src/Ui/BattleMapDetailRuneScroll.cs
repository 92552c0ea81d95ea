/*
 * A horizontally swipeable strip of rune units shown behind a mask. init attaches one unit per
 * rune at a fixed pitch, and a press on the base button starts a swipe session driven by
 * per-frame, release and roll-out handlers. A touch that stays still for 0.3 s, or ends within the
 * drag threshold, is hit-tested against obtained units. Releasing on a pressed unit without
 * horizontal movement dispatches SHOW_INFO. After a flick the strip coasts with decaying speed.
 * Handlers are cleared and re-added at each phase change, so only one phase's handlers are ever
 * attached.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleMapDetailRuneScroll : ViewBase
    {
        private string LINKAGE_RUNEUNIT = "_battleMapDetailRuneScroll_runeUnit";

        /// <summary>
        /// Gap between units. Together with BTN_W it gives a pitch of 139 per unit.
        /// </summary>
        private const float DISTANCE = 20f;

        private const float BTN_W = 119f;

        /// <summary>
        /// Resting and rightmost scroll position of the target clip. Scrolling is clamped to the
        /// range [-_btnsW, TARGET_X].
        /// </summary>
        private const float TARGET_X = 37f;

        private const float SHOW_AREA_W = 785;

        private const float VISIBLE_MAX = -100f;

        private const float VISIBLE_MIN = 820f;

        private LWF.Button _btnBase;
        private LWF.Movie _scrollMaskSet;
        private LWF.Movie _target;
        private ListEx<BattleMapDetailRuneUnit> _btnArr;
        public BattleMapDetailRuneUnit _nowBtn;

        private PaperEdgeCol _paperEdge;

        private ScrollBarCol _scrollBar;

        public static string PRESS_RUNE = "PRESS_BATTLE_MAP_DETAIL_RUNE_SCROLL";

        private BattleMapDetailRuneUnit _runeUnit;

        public ListEx<RuneData> runeList;

        public static string SHOW_INFO = "SHOW_INFO_BATTLEMAPDETAIL_RUNE_SCROLL";

        /// <summary>
        /// How far the strip may scroll left. It stays 0 when no swipe is needed, which makes
        /// _checkSwipe return at once.
        /// </summary>
        private float _btnsW;

        private float _firstX;

        private float _firstY;

        private float _beforeX;

        private float _beforeTargetX;

        private float _movePower;

        /// <summary>
        /// Nonzero while a press is still undecided between a tap and a drag. It is set to 0 once
        /// that is decided.
        /// </summary>
        private float _t0;

        private float _t1;

        /// <summary>
        /// _pX0/_pY0 and _pX1/_pY1 are the two most recent touch samples. Their x difference
        /// becomes the flick speed in _endSwipe.
        /// </summary>
        private float _pX0;

        private float _pY0;

        private float _pX1;

        private float _pY1;

        /// <summary>
        /// Offset that converts touch coordinates into strip space for hit-testing.
        /// </summary>
        private float _pointPlusX;

        private float _pointPlusY;

        private bool _isPressUnit;

        private bool _isMustSwipe;

        /// <summary>
        /// Set once a unit is hit. While it is set, _checkSwipe freezes the strip by treating the
        /// finger as not moving.
        /// </summary>
        private bool _anyPressed;

        private bool _isTablet;

        private float _width;

        private float _height;

        public BattleMapDetailRuneScroll(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _btnBase = ButtonSearcher.search(this.mc, "btnBase");
            _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
            _target = _scrollMaskSet.SearchMovieInstance("target");
            _paperEdge = new PaperEdgeCol(_scrollMaskSet.SearchMovieInstance("paperEdge"), new ListEx<float>{ 265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f}, new ListEx<float>{ 265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f}, 1592.1f);
            _scrollBar = new ScrollBarCol(this.mc.SearchMovieInstance("scrollBar"), 781.75f, 10f);
            _isTablet = isTablet;
            _width = width;
            _height = height;
        }

        public void init(ListEx<StageRuneData> runeDataArr, float xx, float yy)
        {
            _isPressUnit = false;
            _btnArr = new ListEx<BattleMapDetailRuneUnit>();
            int len = runeDataArr.Length;
            int id = 0;

            for(int i = 0; i < len; i++)
            {
                var data = runeDataArr[i];
                // data is declared inside the loop, so each callback captures its own element. The
                // id counter positions units in callback order.
                _target.AttachMovie(LINKAGE_RUNEUNIT, "unit" + i, -1, false, null, delegate(Movie movie)
                {
                    var btn = new BattleMapDetailRuneUnit(movie);
                    btn.init(data.RuneData, data.IsObtained);
                    // Example: the third unit placed gets x = 139 * 2 = 278.
                    btn.setX((BTN_W + DISTANCE) * id);
                    _btnArr.Add(btn);
                    id++;
                });
            }

            // Uses _btnArr.Length, so this code relies on each attach callback having run by this
            // point.
            _pointPlusX = mc.x + MathEx.Floor(_width / 2) + xx;
            _pointPlusY = mc.y + MathEx.Floor(_height / 2) + yy;

            // Example with 6 units: 139 * 7 + 37 = 1010 > 785, so swiping is needed, and _btnsW =
            // 834 - 20 - 785 = 29, letting target.x range over [-29, 37].
            if((DISTANCE + BTN_W) * (_btnArr.Length + 1) + TARGET_X > SHOW_AREA_W)
            {
                _btnsW = (BTN_W + DISTANCE) * _btnArr.Length - DISTANCE - SHOW_AREA_W;
                _isMustSwipe = true;
            }
            else
            {
                _isMustSwipe = false;
            }

            if(_isMustSwipe)
            {
                _scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE) * _btnArr.Length, TARGET_X, TARGET_X);
            }
            _setSwipe();
        }

        /// <summary>
        /// Hides units outside the mask. VISIBLE_MIN acts as the right cutoff for a unit's left
        /// edge, and VISIBLE_MAX acts as the left cutoff for its right edge. Example: at target.x
        /// 37, a unit at x 834 has its left edge at 871 &gt; 820, so it is hidden.
        /// </summary>
        private void _checkShowcaseVisible()
        {
            for(int i = 0, len = _btnArr.Length; i < len; i++)
            {
                var btn = _btnArr[i];

                if(btn != null)
                {
                    float via = btn.getX() + _target.x;
                    float viz = btn.getX() + BTN_W + _target.x;

                    if(via > VISIBLE_MIN || viz < VISIBLE_MAX)
                    {
                        btn.setVisible(false);
                    }
                    else
                    {
                        btn.setVisible(true);
                    }
                }
            }
        }

        /// <summary>
        /// Only reached while _isPressUnit is true, which _checkBtnPush sets together with _nowBtn.
        /// </summary>
        private void _onInfo()
        {
            _nowBtn.onReleaseInfo();
            runeList = new ListEx<RuneData>();
            int len = _btnArr.Length;
            int id = 1;

            for(int i = 0; i < len; i++)
            {
                // Renumbers the obtained runes from 1 in strip order by writing the ids into the
                // shared RuneData objects themselves.
                if(_btnArr[i].getIsObtained())
                {
                    _btnArr[i].getRuneData().setId(id);
                    runeList.Add(_btnArr[i].getRuneData());
                    id++;
                }
            }
            DispatchEventE(SHOW_INFO, _nowBtn.getRuneData(), runeList);
        }

        /// <summary>
        /// Returns to idle. Clearing ENTER_FRAME also stops any coasting. Passing true starts
        /// tracking at once, because that call comes from a press that has already happened.
        /// </summary>
        private void _setSwipe(bool shouldStartSwipeImmeidately = false)
        {
            _anyPressed = false;
            _isPressUnit = false;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            if (shouldStartSwipeImmeidately)
            {
                _startSwipe();
            }
            else
            {
                _btnBase.AddEH(LwfButtonEvent.PRESS, delegate
                {
                    _startSwipe();
                });
            }
        }

        private void _startSwipe()
        {
            initTouchScale();
            // Removes PRESS so that a second press cannot restart the session midway.
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _nowBtn = null;
            _firstX = touchX;
            _firstY = touchY;
            _t0 = _t1 = Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeX = _firstX;
            _beforeTargetX = _target.x;
            _btnBase.AddEH(LwfButtonEvent.RELEASE, delegate
            {
                _endSwipe();
            });
            _btnBase.AddEH(LwfButtonEvent.ROLL_OUT, delegate
            {
                _endSwipe();
            });
            // Without scroll room no frame handler is added, so long-press detection and sampling
            // happen only at release.
            if(_isMustSwipe)
            {
                mc.AddEH(LwfEvent.ENTER_FRAME, delegate
                {
                    var tmpX = touchX;
                    var tmpY = touchY;
                    var tt = Time.time;

                    // While the tap is undecided, only _checkSwipe runs. After that, a new sample
                    // is taken when the touch moves or 0.3 s pass, and the older sample shifts
                    // into _pX0/_pY0.
                    if(_t0 != 0)
                    {
                        _checkSwipe();
                    }
                    else if(_pX1 != tmpX || _pY1 != tmpY || tt - _t1 > 0.3f)
                    {
                        _t1 = tt;
                        _pX0 = _pX1;
                        _pX1 = tmpX;
                        _pY0 = _pY1;
                        _pY1 = tmpY;
                        _checkSwipe();
                    }
                });
            }
        }

        /// <summary>
        /// Hit-tests the latest sample, not the live touch, after converting it to strip space.
        /// Only obtained units can be hit, and the first hit wins.
        /// </summary>
        private void _checkBtnPush()
        {
            for(int i = 0, btnAmount = _btnArr.Length; i < btnAmount; i++)
            {
                BattleMapDetailRuneUnit unit = _btnArr[i];
                if(unit.getIsObtained())
                {
                    SizeData size = unit.getBtnInfoSize();

                    if(size.isContain(_pX1 - _target.x - _pointPlusX, _pY1 - _target.y - _pointPlusY))
                    {
                        _nowBtn = unit;
                        _isPressUnit = true;
                        _nowBtn.onPressInfo();
                        _anyPressed = true;
                        OnTap();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the press when the first touch point, mapped through the current strip position,
        /// falls outside the pressed unit's box.
        /// </summary>
        private void _checkBtnPushing()
        {
            if(_nowBtn == null) return;
            if(!_isPressUnit) return;
            SizeData size = _nowBtn.getBtnInfoSize();
            float minX = size.getMinX() + _target.x + _pointPlusX;
            float maxX = size.getMaxX() + _target.x + _pointPlusX;
            float minY = size.getMinY() + _target.y + _pointPlusY;
            float maxY = size.getMaxY() + _target.y + _pointPlusY;

            if(_firstX < minX || _firstX > maxX || _firstY < minY || _firstY > maxY)
            {
                _isPressUnit = false;
                _nowBtn.onReleaseInfo();
            }
        }

        private void _checkSwipe()
        {
            // 全部入ってくるときはこの処理が入らないようにした
            if(_btnsW <= 0)
            {
                return;
            }
            var tmpX = touchX;
            var tmpY = touchY;
            // click判定
            if(_t0 != 0)
            {
                // Below the threshold, a press held for 0.3 s is decided as a hold and hit-tested.
                // A shorter press returns without scrolling. Moving past the threshold decides a
                // drag.
                var vec = new Vector2(tmpX - _firstX, tmpY - _firstY);
                var ld = vec.magnitude;

                if(ld < ScreenParameters.DragStartThreshold) // ドラッグとみなすしきい値
                {
                    if((Time.time - _t0) > 0.3f)
                    {
                        _t0 = 0;
                        _checkBtnPush();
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
            if(_anyPressed) tmpX = _beforeX;
            // The strip follows the finger delta since the last frame. Example with 6 units: from
            // 37, a 50-unit move left gives -13, and a further 50 would reach -63 but is clamped
            // to -29.
            _target.x -= _isMustSwipe ? (_beforeX - tmpX) : 0;
            if(_target.x < -_btnsW)
            {
                _target.x = -_btnsW;
            }
            else if(_target.x > TARGET_X)
            {
                _target.x = TARGET_X;
            }
            // The movement is measured after clamping, so the paper edge never moves past the
            // ends.
            var moveLen = _target.x - _beforeTargetX;
            _paperEdge.setMove(moveLen);
            _scrollBar.setScroll(SHOW_AREA_W, (BTN_W + DISTANCE) * _btnArr.Length, TARGET_X, _target.x);
            _beforeX = tmpX;
            _beforeTargetX = _target.x;
            _checkShowcaseVisible();
            _checkBtnPushing();
        }

        private void _endSwipe()
        {
            _checkShowcaseVisible();
            var tmpX = touchX;
            var tmpY = touchY;
            // click判定
            if(_t0 != 0)
            {
                var vec = new Vector2(tmpX - _firstX, tmpY - _firstY);
                float ld = vec.magnitude;

                // A quick tap that never reached the hold timeout is hit-tested here, on release.
                if(ld < ScreenParameters.DragStartThreshold)
                {
                    _checkBtnPush();
                    _checkBtnPushing();
                }
                _t0 = 0;
            }
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            bool flgFinger = false;
            float xLen = _firstX - tmpX;

            // Info opens only when the finger ended within 1 unit horizontally of where it
            // started.
            if(_isPressUnit && xLen < 1 && xLen > -1)
            {
                flgFinger = true;
                _onInfo();
            }
            if(_nowBtn != null && _isPressUnit && !flgFinger && xLen < 1 && xLen > -1)
            {
                _onInfo();
            }
            if(_nowBtn != null)
            {
                _nowBtn.onReleaseInfo();
            }
            if(!flgFinger)
            {
                // The flick speed is the change in x between the last two samples, measured per
                // sample rather than per second.
                _movePower = _isMustSwipe ? _pX1 - _pX0 : 0;

                if((_movePower < 1 && _movePower > -1) || (_btnsW <= 0) || !_isMustSwipe)
                {
                    _setSwipe();
                }
                else
                {
                    // While the strip coasts, a new press interrupts it and starts a fresh swipe
                    // straight away.
                    _btnBase.AddEH(LwfButtonEvent.PRESS, delegate
                    {
                        _setSwipe(true);
                    });
                    mc.AddEH(LwfEvent.ENTER_FRAME, delegate
                    {
                        _lastMoveSwipe();
                    });
                }
            }
        }

        // スワイプを終わった後の処理
        private void _lastMoveSwipe()
        {
            // The speed decays by 0.8 each frame, and the step that drops below 1 is still
            // applied. Example: starting speed 10 moves about 36.6 units over 11 frames.
            _movePower *= 0.8f;
            float startX = _target.x;
            _target.x += _movePower;

            if(_movePower < 1 && _movePower > -1)
            {
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }

            if(_target.x < -_btnsW)
            {
                _target.x = -_btnsW;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }
            else if(_target.x > TARGET_X)
            {
                _target.x = TARGET_X;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }
            _paperEdge.setMove(_target.x - startX);
            _checkShowcaseVisible();
        }

        public override void finalize()
        {
            // Handlers are cleared first so that no callback runs against the nulled fields. Units
            // are detached by the same "unit" + i names that init used.
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            for(int i = 0, len = _btnArr.Length; i < len; i++)
            {
                BattleMapDetailRuneUnit obj = _btnArr[i];
                obj.finalize();
                _target.DetachMovie("unit" + i);
                obj = null;
            }
            _btnArr = null;
            _target = null;
            _nowBtn = null;
            _btnBase = null;
            _paperEdge = null;
            base.finalize();
        }
    }
}
