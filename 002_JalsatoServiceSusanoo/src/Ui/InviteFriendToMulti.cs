/*
 * Builds a multiplayer friend-invite screen: an invite button plus a vertically scrolling list of
 * friends whose rows can be checked, and dispatches the checked PlayerIds when the button is
 * pressed. The outer view builds the list from its own movie, and its init wires the button press
 * to read the list's checked ids at that moment. The list creates at most nine row movies and
 * recycles rows that leave the view through a pool. Each recycled row is rebound with its data and
 * with the check state held in a per-index bool list. Touch handling runs press, per-frame drag,
 * release, then an optional decaying fling, and short presses resolve into row check toggles.
 */
using System;
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Groups two name constants for an invite campaign input; instances carry no state.
    /// </summary>
    internal class InputInviteCampaignEvent
    {
        public const string TXT_INPUT = "TXT_INPUT_InviteCampaignEvent";
        public const string INPUT = "INPUT_InviteCampaignEvent";

        public InputInviteCampaignEvent()
        {
        }
    }
}

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Screen view that owns the invite button and the scroll list, both found under the same
    /// movie.
    /// </summary>
    internal class InviteFriendToMulti : ViewBase
    {
        private float _height;

        private bool _isTablet;

        private SubButton _btnInvite;

        private ScrollListInviteFriendToMulti _scroll;

        private string _searchId;

        private float _width;

        /// <summary>
        /// The list gets the same size and tablet flag; it uses the size for its resolution offset.
        /// </summary>
        public InviteFriendToMulti(Movie mc, float width, float height, bool isTablet)
            : base(mc)
        {
            _btnInvite = new SubButton(mc.SearchMovieInstance("btnInviteInviteFriendToMulti", true));
            _scroll = new ScrollListInviteFriendToMulti(mc, width, height, isTablet);
            _isTablet = isTablet;
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Must run after construction and before the button can be pressed, because the press
        /// handler reads the list's check state.
        /// </summary>
        public void init(ListEx<FriendListUserData> userDataArr)
        {
            InviteFriendToMulti self = this;
            _searchId = string.Empty;
            // The payload is built at press time, so it reflects the rows checked then; the event
            // name equals InviteFriendToMultiEvent.PUSH_INVITE.
            _btnInvite.AddEH(SubButton.PRESS, () =>
            {
                self.DispatchEventE("INVITE_INVITE_FRIEND_TO_MULTI", _scroll.GetCheckedListIds());
            });
            _btnInvite.init();
            _btnInvite.setTxt("招待");
            _scroll.init(userDataArr);
        }

        /// <summary>
        /// Tears down the button and list before the base view.
        /// </summary>
        public override void finalize()
        {
            _btnInvite.finalize();
            _btnInvite = null;
            _scroll.finalize();
            _scroll = null;
            base.finalize();
        }
    }
}

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Holds the event name that InviteFriendToMulti dispatches on an invite press.
    /// </summary>
    internal class InviteFriendToMultiEvent
    {
        public const string PUSH_INVITE = "INVITE_INVITE_FRIEND_TO_MULTI";

        public InviteFriendToMultiEvent()
        {
        }
    }
}

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Scrollable, checkable friend list that keeps a few row movies and repositions them as the
    /// content container moves.
    /// </summary>
    internal class ScrollListInviteFriendToMulti : ViewBase
    {
        private float _width;

        private float _height;

        private bool _isTablet;

        private Movie _scrollMaskSet;

        private Movie _target;

        private PaperEdgeRow _paperEdge;

        private ScrollBarRow _scrollBar;

        private Button _btnBase;

        private ListEx<FriendListUserData> _userDataArr;

        private ScrollUnitInviteFriendToMulti _nowUnit;

        /// <summary>
        /// Rows currently shown; _restUnitList holds hidden rows ready for reuse.
        /// </summary>
        private ListEx<ScrollUnitInviteFriendToMulti> _visibleUnitList;

        private ListEx<ScrollUnitInviteFriendToMulti> _restUnitList;

        /// <summary>
        /// Check state per data index, kept outside the rows so it survives recycling.
        /// </summary>
        private ListEx<bool> _checkList;

        /// <summary>
        /// Maximum scroll distance below TARGET_Y; the container y is clamped to the range from
        /// -_btnsH to TARGET_Y.
        /// </summary>
        private float _btnsH;

        /// <summary>
        /// Total content height, passed to the scroll bar.
        /// </summary>
        private float _allBtnH;

        private float _firstX;

        private float _firstY;

        /// <summary>
        /// Touch y at the previous drag step, used for the per-frame drag delta.
        /// </summary>
        private float _beforeY;

        /// <summary>
        /// Container y after the previous move, used to give the paper edge only the applied delta.
        /// </summary>
        private float _beforeTargetY;

        /// <summary>
        /// Fling speed per frame, decayed by 0.8 each frame.
        /// </summary>
        private float _movePower;

        private bool _isPressBtn;

        /// <summary>
        /// True when content is taller than SHOW_AREA_H; only then do drags and flings move the
        /// container.
        /// </summary>
        private bool _isMustSwipe;

        private bool _anyPressed;

        /// <summary>
        /// Number of rows created and number of slots checked from the top index.
        /// </summary>
        private float VISIBLE_NUM = 9f;

        /// <summary>
        /// A row whose y plus the container y falls outside the range from VISIBLE_MIN to
        /// VISIBLE_MAX is hidden and pooled.
        /// </summary>
        private float VISIBLE_MAX = 580f;

        private float VISIBLE_MIN = -50f;

        private float TARGET_Y = 16.65f;

        private float SHOW_AREA_H = 462f;

        /// <summary>
        /// Vertical pitch between rows.
        /// </summary>
        private int UNIT_SIZE = 77;

        /// <summary>
        /// Subtracted with the container position from touch coordinates to bring them into the
        /// space of a row button's rectangle.
        /// </summary>
        private float _pointPlusX = 140f;

        private float _pointPlusY = 63f;

        private string LINKAGE_UNIT = "_inviteFriendToMulti__up__unit_unit";

        /// <summary>
        /// _t0 is the press time and is zeroed once the press is resolved as a tap, long press or
        /// drag; _t1 is the time of the latest sample.
        /// </summary>
        private float _t0;

        private float _t1;

        /// <summary>
        /// _pX0/_pY0 is the previous sample and _pX1/_pY1 the latest; their y difference is the
        /// fling speed.
        /// </summary>
        private float _pX0;

        private float _pY0;

        private float _pX1;

        private float _pY1;

        /// <summary>
        /// The paper edge gets two lists of four 228 values and 912, which equals 4 × 228.
        /// </summary>
        public ScrollListInviteFriendToMulti(Movie mc, float width, float height, bool isTablet)
            : base(mc)
        {
            _scrollMaskSet = mc.SearchMovieInstance("scrollMaskSet", true);
            _target = _scrollMaskSet.SearchMovieInstance("target", true);
            ScrollListInviteFriendToMulti self = this;
            Movie movie = _scrollMaskSet.SearchMovieInstance("paperEdge", true);
            ListEx<float> list = new ListEx<float>();
            list.Add(228f);
            list.Add(228f);
            list.Add(228f);
            list.Add(228f);
            ListEx<float> paperHeight = list;
            list = new ListEx<float>();
            list.Add(228f);
            list.Add(228f);
            list.Add(228f);
            list.Add(228f);
            self._paperEdge = new PaperEdgeRow(movie, paperHeight, list, 912f);
            _scrollBar = new ScrollBarRow(mc.SearchMovieInstance("scrollBar", true), 390f, 10f);
            _btnBase = ButtonSearcher.search(mc, "btnBase");
            _width = width;
            _height = height;
            _isTablet = isTablet;
        }

        public void init(ListEx<FriendListUserData> userDataArr)
        {
            showUnion(userDataArr);
        }

        /// <summary>
        /// Rebuilds the rows for a data list: disposes the visible rows, resets the container to
        /// the top, creates up to nine rows and sets the scroll limits. With a pitch of 77, rows 0
        /// to 7 sit at y 10 to 549, inside 580, so only row 8 (y 626) starts hidden in the pool.
        /// </summary>
        public void showUnion(ListEx<FriendListUserData> userDataArr)
        {
            float unitHeight;
            _userDataArr = userDataArr;
            _removeVisibleUnitList();
            _target.y = TARGET_Y;
            ScrollListInviteFriendToMulti self = this;
            _visibleUnitList = new ListEx<ScrollUnitInviteFriendToMulti>();
            _restUnitList = new ListEx<ScrollUnitInviteFriendToMulti>();
            int count = userDataArr.Length;
            for (int index = 0; (float) index < VISIBLE_NUM; ++index)
            {
                if (index >= count)
                    break;

                FriendListUserData userData = userDataArr[index];
                unitHeight = _getHeight(index);
                if ((VISIBLE_MAX > unitHeight) && (unitHeight > VISIBLE_MIN))
                {
                    Movie mc = _target;
                    Action<Movie> action = (child) =>
                    {
                        ScrollUnitInviteFriendToMulti unit = new ScrollUnitInviteFriendToMulti(child);
                        unit.init(userData, index, false);
                        unit.setY(unitHeight);
                        unit.setX(3f);
                        _visibleUnitList.Add(unit);
                        // Fade-in stagger: row 0 starts at once, row 3 after 6, and rows 5 and
                        // later all after 10.
                        int delay = (index <= 5 ? index : 5);
                        unit.setAlpha(0f);
                        unit.AddTween().Alpha(1f).Duration(5).Delay(delay*2).Start();
                    };
                    mc.AttachMovie(LINKAGE_UNIT, "unit" + index, -1, false, null, action);
                }
                else
                {
                    Movie mc = _target;
                    Action<Movie> action = (child) =>
                    {
                        ScrollUnitInviteFriendToMulti unit = new ScrollUnitInviteFriendToMulti(child);
                        unit.init(userData, index, false);
                        unit.setY(unitHeight);
                        unit.setX(3f);
                        unit.setVisible(false);
                        _restUnitList.Add(unit);
                    };
                    mc.AttachMovie(LINKAGE_UNIT, "unit" + index, -1, false, null, action);
                }
            }
            // Content height is the y that a row after the last would have; for example, 10 rows
            // give 10 + 77 × 10 = 780.
            self._onSetUnit(_getHeight(count));
            _checkList = new ListEx<bool>();
            for (int i = 0; i < _userDataArr.Length; ++i)
                _checkList[i] = false;

            // Offsets by (569, 320) minus half the given size; a 1138 × 640 area gives (0, 0).
            setMultiResolutionDiff(569 - MathEx.Floor(_width/2), 320 - MathEx.Floor(_height/2));
        }

        /// <summary>
        /// Row y for a data index: 10 + 77 × index, so index 3 sits at 241.
        /// </summary>
        private int _getHeight(int index)
        {
            return 10 + (UNIT_SIZE * index);
        }

        /// <summary>
        /// For 780 the scroll range is 780 − 462 − 16.65 = 301.35, so the container moves between
        /// 16.65 and −301.35. Content of 462 or less disables dragging and leaves _btnsH unchanged.
        /// </summary>
        private void _onSetUnit(float btnH)
        {
            _allBtnH = btnH;
            if (btnH > SHOW_AREA_H)
            {
                _isMustSwipe = true;
                _btnsH = (btnH - SHOW_AREA_H) - TARGET_Y;
            }
            else
                _isMustSwipe = false;

            _scrollBar.setScroll(SHOW_AREA_H, btnH, TARGET_Y, TARGET_Y);
            _setSwipe(false);
        }

        /// <summary>
        /// Returns at once before the first build; otherwise finalizes each visible row and
        /// detaches the movies unit0, unit1 and so on, one per list position.
        /// </summary>
        private void _removeVisibleUnitList()
        {
            if (_visibleUnitList == null)
                return;

            int length = _visibleUnitList.Length;
            for (int i = 0; i < length; ++i)
            {
                ScrollUnitInviteFriendToMulti unit = _visibleUnitList[i];
                unit.finalize();
                _target.DetachMovie("unit" + i);
                unit = null;
            }
        }

        /// <summary>
        /// Resets press state and removes every frame and button handler. It then either starts a
        /// drag at once or waits for the next press.
        /// </summary>
        private void _setSwipe(bool shouldStartSwipeImmeidately = false)
        {
            ScrollListInviteFriendToMulti self = this;
            _anyPressed = false;
            _isPressBtn = false;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            // True comes from a press during a fling, so that same press starts the new drag.
            if (shouldStartSwipeImmeidately == true)
                self._startSwipe();
            else
                _btnBase.AddEH(LwfButtonEvent.PRESS, () => {
                self._startSwipe();
            });
        }

        /// <summary>
        /// Records the press point and time, then waits for release or roll-out to end the drag.
        /// </summary>
        private void _startSwipe()
        {
            initTouchScale();
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _nowUnit = null;
            _firstX = touchX;
            _firstY = touchY;
            // Both samples start at the press point, so a release with no sampled movement gives
            // zero fling.
            _t0 = (_t1 = UnityEngine.Time.time);
            _pX0 = (_pX1 = _firstX);
            _pY0 = (_pY1 = _firstY);
            _beforeY = _firstY;
            _beforeTargetY = _target.y;
            ScrollListInviteFriendToMulti self = this;
            _btnBase.AddEH(LwfButtonEvent.RELEASE, () =>
            {
                self._endSwipe();
            });
            _btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () =>
            {
                self._endSwipe();
            });
            // Per-frame tracking runs only for scrollable content; otherwise release alone
            // resolves a tap.
            if (_isMustSwipe == true)
            {
                mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    float mouseX = touchX;
                    float mouseY = touchY;
                    float nowTime = UnityEngine.Time.time;
                    // Until the press is resolved, every frame is checked. After that, a sample is
                    // taken only when the pointer moved or 0.3 s passed, so holding still replaces
                    // both samples with the same point and zeroes the fling.
                    if (_t0 != 0f)
                        self._checkSwipe();
                    else if (((_pX1 != mouseX) || (_pY1 != mouseY)) || ((nowTime - _t1) > 0.3f))
                    {
                        _t1 = nowTime;
                        _pX0 = _pX1;
                        _pX1 = mouseX;
                        _pY0 = _pY1;
                        _pY1 = mouseY;
                        self._checkSwipe();
                    }
                });
            }
        }

        /// <summary>
        /// Hit-tests the press point against each visible row's button. If several rows match, the
        /// last one in the list wins.
        /// </summary>
        private void _checkBtnPush()
        {
            int length = _visibleUnitList.Length;
            for (int i = 0; i < length; ++i)
            {
                ScrollUnitInviteFriendToMulti unit = _visibleUnitList[i];
                SizeData size = unit.getBtnSize();
                if (size.isContain((_firstX - _target.x) - _pointPlusX, (_firstY - _target.y) - _pointPlusY))
                {
                    _isPressBtn = true;
                    _nowUnit = unit;
                }
            }
        }

        /// <summary>
        /// Index of the first row near the top. For container y −300 this gives floor((300 − 63 +
        /// 30) / 77) = 3; near the top it is negative and clamps to 0.
        /// </summary>
        private int _getTopIndex()
        {
            int index = MathEx.Floor(((-_target.y - _pointPlusY) + 30f)/UNIT_SIZE);
            return (index >= 0 ? index : 0);
        }

        /// <summary>
        /// First pools rows that left the view, then fills each of the nine slots from the top
        /// index that no visible row occupies and that has data.
        /// </summary>
        private void _checkShowcaseVisible()
        {
            int length = _visibleUnitList.Length;
            _checkVisibleUnitList(length);
            if (_restUnitList.Length == 0)
                return;

            int topIndex = _getTopIndex();
            ListEx<bool> visibleList = _getCheckList(topIndex);
            for (int j = 0; (float)j < VISIBLE_NUM; j++)
            {
                int i = j + topIndex;
                if ((visibleList[j] != true) && (_userDataArr.Length > i))
                    _useRestUnit(i);
            }
        }

        /// <summary>
        /// Marks the slots, relative to topIndex, that a visible row already shows; indices outside
        /// the nine slots are ignored.
        /// </summary>
        private ListEx<bool> _getCheckList(int topIndex)
        {
            ListEx<bool> list = new ListEx<bool>();
            for (int j = 0; (float) j < VISIBLE_NUM; j++)
                list[j] = false;

            for (int i = _visibleUnitList.Length - 1; i >= 0; i -= 1)
            {
                int num = _visibleUnitList[i].getIndex() - topIndex;
                if ((num >= 0) && ((float) num < VISIBLE_NUM))
                    list[num] = true;
            }

            return list;
        }

        /// <summary>
        /// Returns ids in data order, or an empty list when nothing is checked.
        /// </summary>
        public ListEx<ulong> GetCheckedListIds()
        {
            var ret = new ListEx<ulong>();
            for (int j = 0; j < _checkList.Length; j++)
            {
                if (_checkList[j])
                    ret.Add(_userDataArr[j].PlayerId);
            }
            return ret;
        }

        /// <summary>
        /// Walks from the end so RemoveAt doesn't shift rows not yet visited. Hidden rows drop
        /// their icon objects before being pooled.
        /// </summary>
        private void _checkVisibleUnitList(int length)
        {
            do
            {
                --length;
                ScrollUnitInviteFriendToMulti index = _visibleUnitList[length];
                float y = index.getY() + _target.y;
                if (_isUnitOutY(y))
                {
                    index.setVisible(false);
                    index.detachLwfs();
                    _visibleUnitList.RemoveAt(length);
                    _restUnitList.Add(index);
                }
            }
            while (length > 0);
        }

        /// <summary>
        /// Out means strictly beyond a bound, so a row at exactly 580 or −50 still counts as
        /// visible.
        /// </summary>
        private bool _isUnitOutY(float y)
        {
            return ((y > VISIBLE_MAX) || (VISIBLE_MIN > y));
        }

        /// <summary>
        /// Takes the last pooled row, moves it to the data index's y and rebinds it with the stored
        /// check state. It does nothing when the pool is empty.
        /// </summary>
        private void _useRestUnit(int index)
        {
            if (_restUnitList.Count == 0)
                return;

            ScrollUnitInviteFriendToMulti unit = _restUnitList[_restUnitList.Count - 1];
            _restUnitList.RemoveAt(_restUnitList.Count - 1);
            unit.setVisible(true);
            unit.setY(_getHeight(index));
            unit.setData(_userDataArr[index], index, _checkList[index]);
            _visibleUnitList.Add(unit);
        }

        /// <summary>
        /// Cancels a pending row press once the latest sampled point leaves that row's button.
        /// </summary>
        private void _checkBtnPushing()
        {
            if (_nowUnit == null)
                return;

            if (_isPressBtn != false)
            {
                SizeData size = _nowUnit.getBtnSize();
                if (size.isOut((_pX1 - _target.x) - _pointPlusX, (_pY1 - _target.y) - _pointPlusY) != false)
                {
                    _isPressBtn = false;
                    _nowUnit = null;
                }
            }
        }

        /// <summary>
        /// Resolves the press on release or roll-out: a possible tap toggle, then either idle or a
        /// fling.
        /// </summary>
        private void _endSwipe()
        {
            ScrollListInviteFriendToMulti self = this;
            float mouseX = touchX;
            float mouseY = touchY;
            if (_t0 != 0f)
            {
                Vector2 sub = new Vector2(mouseX - _firstX, mouseY - _firstY);
                float magnitude = sub.magnitude;
                // An unresolved release near the press point is treated as a tap at the press
                // point.
                if (magnitude < ScreenParameters.DragStartThreshold)
                {
                    _checkBtnPush();
                    _checkBtnPushing();
                }
                _t0 = 0f;
            }
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            float dif = _firstY - mouseY;
            bool isAlreadySwiped = false;
            // Toggles only if a row press survived and the finger ended within 1 of its start
            // vertically.
            if (((_isPressBtn != false) && (dif < 1f)) && (dif > -1f))
            {
                _onPressBtn();
            }
            if (isAlreadySwiped == false)
            {
                // Fling speed is the last sample step; a step of +20 (finger moving down) keeps
                // the content moving down.
                _movePower = (_isMustSwipe != false) ? (_pY1 - _pY0) : 0f;
                // Returns to idle when the speed is under 1, there is no scroll range, or the
                // content can't scroll.
                if ((((_movePower < 1f) && (_movePower > -1f)) || (_btnsH <= 0f)) || (_isMustSwipe != true))
                    _setSwipe(false);
                else
                {
                    // A press during the fling starts a drag at once; _setSwipe also clears this
                    // fling frame handler.
                    _btnBase.AddEH(LwfButtonEvent.PRESS, () => {
                        _setSwipe(true);
                    });
                    mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                    {
                        self._lastMoveSwipe();
                    });
                }
            }
        }

        private void _checkSwipe()
        {
            float mouseX = touchX;
            float mouseY = touchY;
            if (_t0 != 0f)
            {
                Vector2 sub = new Vector2(mouseX - _firstX, mouseY - _firstY);
                float magnitude = sub.magnitude;
                if (magnitude < ScreenParameters.DragStartThreshold)
                {
                    // A still press under 0.3 s doesn't move the list. Past 0.3 s it becomes a
                    // long press and hit-tests the press point. Moving past the threshold makes it
                    // a drag.
                    if ((UnityEngine.Time.time - _t0) <= 0.3f)
                        return;

                    _t0 = 0f;
                    _checkBtnPush();
                }
                else
                    _t0 = 0f;
            }
            // When _anyPressed is set, y is pinned to the previous value, which gives a zero move.
            if (_anyPressed != false)
                mouseY = _beforeY;

            // The delta is previous y minus current y; moving the finger up by 20 gives 20, which
            // lowers the container by 20.
            _setMoveY((_isMustSwipe != false) ? (_beforeY - mouseY) : 0f);
            _beforeY = mouseY;
            _checkBtnPushing();
        }

        /// <summary>
        /// Moves and clamps the container, then hands the applied delta, not the requested one, to
        /// the paper edge. At a limit the edge therefore stops too.
        /// </summary>
        private void _setMoveY(float moveY)
        {
            _target.y -= moveY;
            if (_target.y < -_btnsH)
                _target.y = -_btnsH;
            else if (_target.y > TARGET_Y)
                _target.y = TARGET_Y;

            moveY = _target.y - _beforeTargetY;
            _paperEdge.setMove(moveY);
            _scrollBar.setScroll(SHOW_AREA_H, _allBtnH, TARGET_Y, _target.y);
            _beforeTargetY = _target.y;
            _checkShowcaseVisible();
        }

        /// <summary>
        /// Each frame keeps 80% of the speed: 20 falls to 16, then 12.8, and so on, dropping under
        /// 1 after 14 frames unless a limit is hit first.
        /// </summary>
        private void _lastMoveSwipe()
        {
            _movePower *= 0.8f;
            _setMoveY(-_movePower);
            if (_isLastMoveEnd() != false)
            {
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe(false);
            }
        }

        /// <summary>
        /// The fling ends when the speed is under 1 or the container reaches either limit.
        /// </summary>
        private bool _isLastMoveEnd()
        {
            if ((_movePower < 1f) && (_movePower > -1f))
                return true;

            if (_target.y <= -_btnsH)
                return true;

            if (_target.y >= TARGET_Y)
                return true;
            
            return false;
        }

        /// <summary>
        /// Toggles the stored check and the row mark only for enabled rows; OnTap runs for disabled
        /// rows as well.
        /// </summary>
        private void _onPressBtn()
        {
            OnTap();
            int index = _nowUnit.getIndex();
            if (_nowUnit.getIsEnable())
            {
                _checkList[index] = !_checkList[index];
                _nowUnit.setCheck(_checkList[index]);
            }
        }

        /// <summary>
        /// Removes the frame and button handlers before nulling the fields they use, then disposes
        /// the visible and pooled rows.
        /// </summary>
        public override void finalize()
        {
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _removeVisibleUnitList();
            _scrollMaskSet = null;
            _target = null;
            _nowUnit = null;
            _paperEdge.finalize();
            _paperEdge = null;
            _scrollBar.finalize();
            _scrollBar = null;
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            _btnBase = null;
            for (int i = 0; i < _userDataArr.Length; ++i)
                _userDataArr[i] = null;

            _userDataArr = null;
            for (int j = 0; j < _restUnitList.Length; j++)
            {
                _restUnitList[j].finalize();
                _restUnitList[j] = null;
            }

            _restUnitList = null;
            base.finalize();
        }
    }
}

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// One list row: icons, names, trophy count, check mark, disabled overlay and a button
    /// rectangle used for hit-tests.
    /// </summary>
    internal class ScrollUnitInviteFriendToMulti : ViewBase
    {
        private Movie _btnMc;

        private Button _btn;

        private Movie _targetUser;

        private Movie _targetLeague;

        private Movie _targetFlag;

        private Movie _targetCheck;

        private NumDigit8 _numTrophy;

        private ulong _id;

        private string _iconNameUser;

        private string _iconNameLeague;

        private string _iconNameFlag;

        private string _userName;

        private int _index;

        private Movie _check;

        private Movie _disableSheet;

        private bool _isCheck;

        private bool _isEnable;

        private string LINKAGE_CHECK = "_inviteFriendToMulti__up__unit_check";

        private string LINKAGE_DISABLE_SHEET = "_inviteFriendToMulti__up__unit_disableSheet";

        public ScrollUnitInviteFriendToMulti(Movie mc)
            : base(mc)
        {
            _btnMc = mc.SearchMovieInstance("btnMc", true);
            _btn = ButtonSearcher.search(_btnMc, "btn");
            _numTrophy = new NumDigit8(mc.SearchMovieInstance("numTrophy", true));
            _targetUser = mc.SearchMovieInstance("targetUserIcon", true);
            _targetLeague = mc.SearchMovieInstance("targetLeagueIcon", true);
            _targetFlag = mc.SearchMovieInstance("targetFlagIcon", true);
            _targetCheck = mc.SearchMovieInstance("targetCheck", true);
        }

        /// <summary>
        /// First binding. The check and disable-sheet callbacks read _isCheck and _isEnable from
        /// fields set before each attach.
        /// </summary>
        public void init(FriendListUserData userData, int index, bool isCheck)
        {
            _id = userData.PlayerId;
            _index = index;
            _setIconName(userData.IconUser, userData.IconLeague, userData.IconFlag);
            ImgDownloader.SharedInstance().DownloadImage("userIcon.default:" + index, userData.IconUser, true);
            _setNameTxt(userData.UserName, userData.UnionName);
            _userName = userData.UserName;
            _setTrophyNum(userData.TrophyNum);
            ScrollUnitInviteFriendToMulti self = this;
            _isCheck = isCheck;
            _targetCheck.AttachMovie(LINKAGE_CHECK, "check", -1, false, null, (child) =>
            {
                self._check = child;
                _check.Visible = self._isCheck;
            });
            _isEnable = userData.Enabled;
            mc.AttachMovie(LINKAGE_DISABLE_SHEET, "disableSheet", -1, false, null, (child) =>
            {
                self._disableSheet = child;
                self._disableSheet.Visible = !self._isEnable;
            });
        }

        /// <summary>
        /// Rebinds a recycled row; it uses _check and _disableSheet, which only init sets.
        /// </summary>
        public void setData(FriendListUserData userData, int index, bool isCheck)
        {
            _id = userData.PlayerId;
            _index = index;
            _setIconName(userData.IconUser, userData.IconLeague, userData.IconFlag);
            ImgDownloader.SharedInstance().DownloadImage("userIcon.default:" + index, userData.IconUser, true);
            _setNameTxt(userData.UserName, userData.UnionName);
            _userName = userData.UserName;
            _setTrophyNum(userData.TrophyNum);
            _isCheck = isCheck;
            _check.Visible = isCheck;
            _isEnable = userData.Enabled;
            _disableSheet.Visible = !_isEnable;
        }

        public int getIndex()
        {
            return _index;
        }

        public bool getIsEnable()
        {
            return _isEnable;
        }

        public void setCheck(bool isCheck)
        {
            _isCheck = isCheck;
            _check.Visible = isCheck;
        }

        /// <summary>
        /// Button rectangle in container space: left is the row x plus the button movie x, and
        /// right adds width × scale. Row x 3, button x 500, width 100 at scale 1 gives 503 to 603.
        /// </summary>
        public SizeData getBtnSize()
        {
            float outX = mc.x + _btnMc.x;
            float brX = (mc.x + _btnMc.x) + (_btn.width*_btnMc.scaleX);
            float inY = mc.y + _btnMc.y;
            float outY = (mc.y + _btnMc.y) + (_btn.height*_btnMc.scaleY);
            SizeData size = new SizeData(outX, brX, inY, outY);
            return size;
        }

        /// <summary>
        /// Uses names built from the current index and icon names, so it must run before a rebind
        /// changes them.
        /// </summary>
        public void detachLwfs()
        {
            _targetUser.DetachLWFObject("userIcon" + _index);
            _targetLeague.DetachLWFObject("iconLeague_m." + _iconNameLeague);
            _targetFlag.DetachLWFObject("flag_s." + _iconNameFlag);
        }

        private void _setIconName(string user, string league, string flag)
        {
            _iconNameUser = user;
            _iconNameLeague = league;
            _iconNameFlag = flag;
            // The user icon is attached under a per-index key that init and setData then request
            // from the downloader.
            _attachLWF(_targetUser, "userIcon.default:" + _index, "userIcon" + _index, null, false);
            _attachLWF(_targetLeague, "iconLeague_m." + league, "iconLeague_m." + league, null, false);
            // The flag icon is attached only when a flag name is given.
            if (flag != null)
                _attachLWF(_targetFlag, "flag_s." + flag, "flag_s." + flag, null, false);
        }

        private void _setNameTxt(string userName, string unionName)
        {
            mc.SetText("txtUserName", userName);
            mc.SetText("txtUnionName", unionName);
        }

        private void _setTrophyNum(int trophyNum)
        {
            _numTrophy.setNum(trophyNum);
        }

        public override void finalize()
        {
            _btnMc = null;
            _btn = null;
            detachLwfs();
            _targetUser = null;
            _targetLeague = null;
            _targetFlag = null;
            _numTrophy.finalize();
            _numTrophy = null;
            // Detaches the disable sheet only when it is present.
            if (mc["disableSheet"] != null)
                mc.DetachMovie("disableSheet");

            base.finalize();
        }
    }
}

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// View that only passes its movie to the base; the size and tablet arguments are not stored.
    /// </summary>
    internal class ItemMain : ViewBase
    {
        public ItemMain(Movie mc, int width, int height, bool isTablet)
            : base(mc)
        {
        }
    }
}
