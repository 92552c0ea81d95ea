/*
 * Shows a union's header and a vertically scrolling list of member rows, and passes user actions
 * on as named events through DispatchE and DispatchEventE. init and refreshMemberList run the same
 * chain: _initScrollMask sizes the list, _setPressEvent arms the full-area button, _addUnits
 * attaches one row movie per member, and _setScrollBar syncs the bar. A press goes to _onPressAll,
 * then _setMoveEvent and the per-frame _updateSwipe, which tells a hold on a row apart from a drag
 * using a distance threshold and a 0.3-second timer. _endPress then opens a role-dependent player
 * menu, starts inertial scrolling in _lastMoveSwipe, or re-arms the press handler. The smaller
 * classes hold the event names, draw a rank-change marker and fill the union header.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    public class MyUnion : ViewBase
    {
        private SubButton _btnEdit;
        private SubButton _btnExit;
        private HeaderUnionMyUnion _headerUnion;

        /// <summary>
        /// Movie that holds the row movies; its y is the scroll offset that every bound and hit
        /// test adds in.
        /// </summary>
        private Movie _target;
        private Movie _scrollMaskSet;
        /// <summary>
        /// Full-area button whose PRESS, RELEASE and ROLL_OUT handlers drive the whole scroll and
        /// tap cycle; they are cleared and re-added on each cycle.
        /// </summary>
        private LWF.Button _btn;
        private PaperEdgeRow _paperEdge;
        private ScrollBarRow _scrollBar;
        /// <summary>
        /// Marker on the scroll bar that _addUnits moves to the viewer's own row position.
        /// </summary>
        private Movie _scrollPlayerPos;
        private Movie _targetFlag;

        /// <summary>
        /// Touch y already applied to the list; each _updateSwipe moves the list by the difference
        /// from it.
        /// </summary>
        private float _beforeY;

        /// <summary>
        /// Set by _initScrollMask; when false, _setMoveEvent adds no per-frame handler and
        /// _endPress starts no inertia.
        /// </summary>
        private bool _isMustSwipe;
        /// <summary>
        /// Set when a hold lands on a row; while it stays true, _updateSwipe pins pY to _beforeY,
        /// so the list cannot move for the rest of that press.
        /// </summary>
        private bool _anyPressed;
        /// <summary>
        /// Inertia step in y per frame, taken from the last sampled motion and multiplied by 0.8 on
        /// each frame.
        /// </summary>
        private float _movePower;

        private bool _isTablet;
        private float _width;
        private float _height;

        /// <summary>
        /// Touch point at the start of the press; hit tests and the tap or drag decision measure
        /// from it.
        /// </summary>
        private float _firstX;
        private float _firstY;

        /// <summary>
        /// Row views indexed by position, filled by the attach callbacks in _addUnits.
        /// </summary>
        private ListEx<UnitMyUnion> _unitArr;
        /// <summary>
        /// Total list height, member count times PLAYER_UNIT_HEIGHT; _getBottomY adds it to
        /// _target.y.
        /// </summary>
        private float _asLogAreaHeight;

        /// <summary>
        /// Overlay button that exists only while a player menu is open; _pressedEvent treats null
        /// as the menu being closed.
        /// </summary>
        private LWF.Button _btnDeleteMenu;
        private Movie _btnMenuMc;

        private PlayerMenuMyUnion _playerMenu;
        /// <summary>
        /// Scroll limits: the list top may not go below ROOL_AREA_UP_Y and the list bottom may not
        /// go above ROOL_AREA_BOTTOM_Y.
        /// </summary>
        private float ROOL_AREA_UP_Y = 13.65f;
        private float ROOL_AREA_BOTTOM_Y = 370f;
        /// <summary>
        /// Offsets added to a row's button bounds to compare them with touch coordinates.
        /// </summary>
        private float RELATIVE_ROOL_X = 160f;
        private float RELATIVE_ROOL_Y = 220f;
        private float PLAYER_UNIT_HEIGHT = 76f;
        /// <summary>
        /// Set after a menu action is dispatched; _pressedEvent ignores further actions until
        /// refreshMemberList clears it.
        /// </summary>
        private bool _isDispatchEvent;

        private string LINKAGE_PLAYER_MENU_LEADER = "_myUnion__down_playerMenuLeader";
        private string LINKAGE_PLAYER_MENU_ELDER = "_myUnion__down_playerMenuElder";
        private string LINKAGE_PLAYER_MENU_MEMBER = "_myUnion__down_playerMenuMember";
        private string LINKAGE_PLAYER_MENU_DEFAULT = "_myUnion__down_playerMenuDefault";
        private string LINKAGE_PLAYER_MENU_ELDER_TO_MEMBER = "_myUnion__down_playerMenuElderToMember";
        private string LINKAGE_PLAYER_MENU_LEADER_TO_ELDER = "_myUnion__down_playerMenuLeaderToElder";
        private string LINKAGE_PLAYER_MENU_LEADER_TO_MEMBER = "_myUnion__down_playerMenuLeaderToMember";
        private string  LINKAGE_BTN_MC = "_common__btn_btnMc";
        private float PLAYER_MENU_X = 130f;

        private UnionCreate unionCreateObj;
        private UnionCreateFlagSelect unionCreateFlagSelectObj;
        
        /// <summary>
        /// True only when the held row belongs to another player, so that _endPress opens the menu;
        /// it is cleared together with _nowUnit.
        /// </summary>
        private bool _isPressBtn;
        public UnitMyUnion _nowUnit;
        /// <summary>
        /// The viewer's own role, compared with the target row's role to choose the menu and its y
        /// limit.
        /// </summary>
        private int _playerMemberType;

        public MyUnion(Movie mc, float width, float height, bool isTablet)
            : base(mc)
        {
            _isTablet = isTablet;
            _width = width;
            _height = height;
            _headerUnion = new HeaderUnionMyUnion(this.mc.SearchMovieInstance("headerUnion"));
            _btnEdit = new SubButton(this.mc.SearchMovieInstance("btnEdit"));
            _btnExit = new SubButton(this.mc.SearchMovieInstance("btnExit"));
            _targetFlag = this.mc.SearchMovieInstance("targetFlag");

            _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
            _target = _scrollMaskSet.SearchMovieInstance("target");
            _btn = ButtonSearcher.search(this.mc.SearchMovieInstance("scroll_pane_btn_movie"),"scroll_pane_btn");
            // Four equal 228 widths summing to the 912 passed as the last argument.
            _paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance("paperEdge"), new ListEx<float>() { 228f, 228f, 228f, 228f }, new ListEx<float>() { 228f, 228f, 228f, 228f }, 912f);
            _scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar"), 365f, 3.35f);
            _scrollPlayerPos = this.mc.SearchMovieInstance("scrollBar").SearchMovieInstance("player_pos");
        }

        public class UnionInfo
        {
            public ulong id { get; private set; }
            public uint flagId { get; private set; }
            public string flagName { get; private set; }
            public string name { get; private set; }
            public int trophy { get; private set; }
            public int trophyMin { get; private set; }
            public string join { get; private set; }
            public string talk { get; private set; }
            public string style { get; private set; }
            public string explanation { get; private set; }

            /// <summary>
            /// Takes trophyMin before trophy, the reverse of the property order, so callers must
            /// pass them in this order.
            /// </summary>
            public UnionInfo(ulong id, uint flagId, string flagName,
                string name, int trophyMin, int trophy, string join,
                string talk, string style, string explanation)
            {
                this.id = id;
                this.flagId = flagId;
                this.flagName = flagName;
                this.name = name;
                this.trophy = trophy;
                this.trophyMin = trophyMin;
                this.join = join;
                this.talk = talk;
                this.style = style;
                this.explanation = explanation;
            }
        }
        /// <summary>
        /// Per-member data; rank and memberType can be changed after construction, while the other
        /// properties are set only here.
        /// </summary>
        public class PlayerInfo
        {
            public ulong id
            {
                get;
                private set;
            }

            public int rank
            {
                get;
                set;
            }

            public string leagueName
            {
                get;
                private set;
            }

            /// <summary>
            /// ユニオン内での立場を表す敵情数です。
            ///    0 -> 見習い
            ///    1 -> 長老
            ///    2 -> リーダー
            ///　
            /// </summary>
            public int memberType
            {
                get;
                set;
            }

            public string name
            {
                get;
                private set;
            }

            public bool isMe
            {
                get;
                private set;
            }

            public int trophy
            {
                get;
                private set;
            }
            /// <summary>
            /// MyUnion compares memberType with these to pick the edit button state, the menu
            /// linkage and the menu's y limit.
            /// </summary>
            public const int MEMBER_TYPE_LEADER = 2;
            public const int MEMBER_TYPE_ELDER = 1;
            public const int MEMBER_TYPE_MEMBER = 0;

            public PlayerInfo(ulong id, int rank, string leagueName, int memberType, string name, bool isMe, int trophy)
            {
                this.id = id;
                this.rank = rank;
                this.leagueName = leagueName;
                this.memberType = memberType;
                this.name = name;
                this.isMe = isMe;
                this.trophy = trophy;
            }
        }

        public int PlayerMemberType 
        { 
            get { return _playerMemberType; } 
            set { _playerMemberType = value; } 
        }
        
        /// <summary>
        /// Order matters: _unitArr must exist before _addUnits fills it, and _setScrollBar reads
        /// _unitArr.Length, so it runs after the rows are added.
        /// </summary>
        public void init(UnionInfo unionInfo, PlayerInfo[] playerInfos, int playerMemberType)
        {
                        
            mc.GotoAndStop("normal");
            _playerMemberType = playerMemberType;
            _btnEdit.AddEH(SubButton.PRESS, () => DispatchE(MyUnionEvent.PUSH_EDIT));
            _btnExit.AddEH(SubButton.PRESS, () => DispatchE(MyUnionEvent.PUSH_RESIGN));
            _btnEdit.init();
            _btnExit.init();
            // Only a leader keeps the edit button; for any other role it is disabled and hidden,
            // although its PRESS handler stays registered.
            if(playerMemberType != PlayerInfo.MEMBER_TYPE_LEADER)
            {
                _btnEdit.disable();
                _btnEdit.setVisible(false);
            }
            _headerUnion.init(unionInfo);

            _unitArr = new ListEx<UnitMyUnion>();

            _initScrollMask(playerInfos);
            _setPressEvent();
            _addUnits(playerInfos);
            _setScrollBar();
            // Offsets come from half the view size, e.g. width 1000 and height 600 give 569 - 500
            // = 69 and 320 - 300 = 20.
            setMultiResolutionDiff(569 - MathEx.Floor(_width / 2f), 320 - MathEx.Floor(_height / 2f));
        }

        /// <summary>
        /// Redraws only the header; the member list and scroll position stay as they are.
        /// </summary>
        public void refreshUnionInfo(UnionInfo unionInfo)
        {
            _headerUnion.init(unionInfo);
        }

        public void refreshMemberList(PlayerInfo[] playerInfos)
        {
            // Re-enables menu actions, which _pressedEvent blocks after one dispatch.
            _isDispatchEvent = false;
            
            // Runs over the old row count before _unitArr is replaced; the names match the "unit"
            // + i names used in _addUnits.
            for (int i = 0, max = _unitArr.Length; i < max; i++)
            {
                Movie unitMc = _target.GetAttachedMovie("unit" + i);
                if(unitMc != null) {
                    _target.DetachMovie("unit"+i);
                }
            }
            _unitArr = null;
            _unitArr = new ListEx<UnitMyUnion>();
            
            _initScrollMask(playerInfos);
            _setPressEvent();
            _addUnits(playerInfos);
            _setScrollBar();
        }
        
        /// <summary>
        /// Changes only the stored role and the edit button; rows and any open menu are left as
        /// they are.
        /// </summary>
        public void refreshPlayerMemberRoleToElder()
        {
            PlayerMemberType = PlayerInfo.MEMBER_TYPE_ELDER;
            _btnEdit.disable();
            _btnEdit.setVisible(false);
        }
        
        #region 新規 - { UnionCreate

        public UnionCreate getUnionCreateObj()
        {
            return unionCreateObj;
        }

        /// <summary>
        /// Re-dispatches three events from the create view under the same names, so listeners on
        /// this view receive them.
        /// </summary>
        public void setUnionCreateObj(ref UnionCreate unionCreateObj)
        {
            this.unionCreateObj = unionCreateObj;
            this.unionCreateObj.AddEH(MyUnionEvent.PUSH_TXT_UNION_NAME, () => DispatchE(MyUnionEvent.PUSH_TXT_UNION_NAME));
            this.unionCreateObj.AddEH(MyUnionEvent.PUSH_TXT_DESCRIPTION, () => DispatchE(MyUnionEvent.PUSH_TXT_DESCRIPTION));
            this.unionCreateObj.AddEH(MyUnionEvent.PUSH_COMPLETE, () => DispatchE(MyUnionEvent.PUSH_COMPLETE));
        }
        #endregion

        #region 新規 - { UnionCreateFlagSelect

        public UnionCreateFlagSelect getUnionCreateFlagSelectObj()
        {
            return unionCreateFlagSelectObj;
        }

        /// <summary>
        /// Stored only; no handlers are wired here, and flag choices reach listeners through the
        /// two call_ methods below.
        /// </summary>
        public void setUnionCreateFlagSelectObj(ref UnionCreateFlagSelect unionCreateFlagSelectObj)
        {
            this.unionCreateFlagSelectObj = unionCreateFlagSelectObj;
        }

        public void call_FLAG_SELECT()
        {
            DispatchE(MyUnionEvent.FLAG_SELECT);
        }
        public void call_UNPURCHASED_FLAG_SELECT()
        {
            DispatchE(MyUnionEvent.UNPURCHASED_FLAG_SELECT);
        }
        #endregion

        
        /// <summary>
        /// Reading playerInfos.Length throws on a null array, so callers must pass an array,
        /// possibly empty.
        /// </summary>
        private void _initScrollMask(PlayerInfo[] playerInfos)
        {
            float playerInfoNum = playerInfos.Length;
            _asLogAreaHeight = PLAYER_UNIT_HEIGHT * playerInfoNum;
            // Compared as if _target.y were 0, since refreshMemberList does not reset it. At y
            // 0, 4 members (304) fit, while 5 members (380) need swiping.
            if (_asLogAreaHeight > ROOL_AREA_BOTTOM_Y) {
                _isMustSwipe = true;
            } else {
                _isMustSwipe = false;
            }
        }

        /// <summary>
        /// Resets the tap state and removes the frame handler, which ends a drag or an inertia run,
        /// then clears the button handlers so re-arming adds no duplicates. With true, the current
        /// touch starts a new press at once; the inertia branch of _endPress uses this so that
        /// touching a moving list stops it and starts a new press.
        /// </summary>
        private void _setPressEvent(bool shouldStartSwipeImmeidately = false)
        {
            _anyPressed = false;
            _isPressBtn = false;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btn.ClearEH(LwfButtonEvent.PRESS);
            _btn.ClearEH(LwfButtonEvent.RELEASE);
            _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
            if (shouldStartSwipeImmeidately)
            {
                _onPressAll();
            }
            else
            {
                _btn.AddEH(LwfButtonEvent.PRESS, _onPressAll);
            }
        }

        /// <summary>
        /// Each row is placed at PLAYER_UNIT_HEIGHT times its index, e.g. the third row (i = 2) at
        /// y 152.
        /// </summary>
        private void _addUnits(PlayerInfo[] playerInfos)
        {
            int max = playerInfos.Length;
            for (int i = 0; i < max; i++)
            {
                var playerInfo = playerInfos[i];
                _target.AttachMovie("_myUnion__down__unit_unit", "unit" + i, -1, false, null, (Movie mc) =>
                {
                    var unit = new UnitMyUnion(mc);
                    unit.init(playerInfo, PLAYER_UNIT_HEIGHT);
                    unit.setY(PLAYER_UNIT_HEIGHT * i);
                    _unitArr[i] = unit;
                });
                // The marker sits proportionally along ROOL_AREA_BOTTOM_Y, e.g. own index 2 of 5
                // members gives 370 / 5 * 2 = 148; the float constant keeps the division
                // fractional.
                if(playerInfo.isMe) _scrollPlayerPos.y = ROOL_AREA_BOTTOM_Y/playerInfos.Length * i;
            }
        }

        /// <summary>
        /// Setting _t0 to the current time marks the press as undecided between a tap and a drag;
        /// _updateSwipe and _endPress set it to 0 once decided. Both samples start at the touch
        /// point, so a press without movement yields zero inertia.
        /// </summary>
        private void _onPressAll()
        {
            initTouchScale();
            _nowUnit = null;
            _firstX = touchX;
            _firstY = touchY;
            _t0 = _t1 = Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeY = _firstY;
            _setMoveEvent();
            // Removing PRESS stops a second press from restarting the cycle until a later
            // _setPressEvent re-arms it.
            _btn.ClearEH(LwfButtonEvent.PRESS);
        }

        /// <summary>
        /// Release and roll-out both end the press through _endPress. Without swiping, no frame
        /// handler runs, and the tap is judged only at release.
        /// </summary>
        private void _setMoveEvent()
        {
            _btn.AddEH(LwfButtonEvent.RELEASE, _endPress);
            _btn.AddEH(LwfButtonEvent.ROLL_OUT, _endPress);
            if (_isMustSwipe)
            {
                mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    float pX = touchX;
                    float pY = touchY;
                    float now = Time.time;
                    // While undecided, _updateSwipe runs every frame so the 0.3-second hold can be
                    // timed.
                    if (_t0 != 0f)
                    {
                        _updateSwipe();
                    }
                    else if (_pX1 != pX || _pY1 != pY || now - _t1 > 0.3f)
                    {
                        _t1 = now;
                        _pX0 = _pX1;
                        _pX1 = pX;
                        _pY0 = _pY1;
                        _pY1 = pY;
                        _updateSwipe();
                    }
                });
            }
        }

        /// <summary>
        /// _t0 is the press start time, or 0 once decided; _t1 is the time of the latest sample.
        /// _pX0/_pY0 hold the previous sample and _pX1/_pY1 the latest.
        /// </summary>
        float _t0, _t1;
        float _pX0, _pY0, _pX1, _pY1;
        private void _updateSwipe()
        {

            float pX = touchX;
            float pY = touchY;
            // Undecided press: a touch still within the drag threshold after 0.3 seconds becomes a
            // hold and is hit-tested against the rows; before 0.3 seconds nothing moves. Beyond
            // the threshold it becomes a drag.
            if (_t0 != 0f)
            {
                float distance = new Vector2(pX - _firstX, pY - _firstY).magnitude;
                if (distance < ScreenParameters.DragStartThreshold)
                {
                    if (Time.time - _t0 > 0.3f)
                    {
                        _t0 = 0f;
                        _checkBtnPush();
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
            // A hold on a row keeps the list still, since moveY becomes 0.
            if (_anyPressed) pY = _beforeY;

            float moveY = pY - _beforeY;
            float topY = _getTopY();
            float bottomY = _getBottomY();
            // Clamps the move at either end; e.g. with _target.y 0, a move of +20 would put the
            // top at 20 > 13.65, so moveY becomes 13.65. With 6 rows (456 high) at y -80, a move
            // of -10 would put the bottom at 366 < 370, so moveY becomes -6.
            if (topY + moveY > ROOL_AREA_UP_Y)
            {
                moveY = ROOL_AREA_UP_Y - topY;
            }
            else if (bottomY + moveY < ROOL_AREA_BOTTOM_Y)
            {
                moveY = ROOL_AREA_BOTTOM_Y - bottomY;
            }
            
            _target.y += moveY;
            // Stores the raw touch y, not the clamped position, so movement lost at a limit is not
            // made up later in the drag.
            _beforeY = pY;
            _setScrollBar();
            _paperEdge.setMove(moveY);
            // Drops the held row if the latest sample has left its bounds, which cancels the menu
            // for this press.
            _checkBtnPushing();
        }

        /// <summary>
        /// Hit-tests the press start point against each row's button bounds, shifted by the
        /// RELATIVE offsets and the current scroll; the first match wins. The viewer's own row is
        /// selected but does not set _isPressBtn.
        /// </summary>
        private void _checkBtnPush()
        {
            int max = _unitArr.Length;
            for (int i = 0; i < max; i++)
            {
                var unit = _unitArr[i];
                var size = unit.getBtnSize();
                float minX = size.getMinX() + RELATIVE_ROOL_X;
                float maxX = size.getMaxX() + RELATIVE_ROOL_X;
                float minY = size.getMinY() + RELATIVE_ROOL_Y + _target.y;
                float maxY = size.getMaxY() + RELATIVE_ROOL_Y + _target.y;
                if (_firstX >= minX && _firstX <= maxX && _firstY >= minY && _firstY <= maxY)
                {
                    _nowUnit = unit;
                    _isPressBtn = _nowUnit.getIsMe() ? false : true;
                    _anyPressed = true;
                    OnTap();
                    break;
                }
            }
        }
        
        /// <summary>
        /// Uses the latest sample, not the live touch. Without swiping the samples stay at the
        /// start point, so a row found at release stays selected.
        /// </summary>
        private void _checkBtnPushing()
        {
            if (_nowUnit == null) return;
            var size = _nowUnit.getBtnSize();
            float minX = size.getMinX() + RELATIVE_ROOL_X;
            float maxX = size.getMaxX() + RELATIVE_ROOL_X;
            float minY = size.getMinY() + RELATIVE_ROOL_Y + _target.y;
            float maxY = size.getMaxY() + RELATIVE_ROOL_Y + _target.y;
            if (!(_pX1 >= minX && _pX1 <= maxX && _pY1 >= minY && _pY1 <= maxY))
            {
                _isPressBtn = false;
                _nowUnit = null;
            }
        }

        private void _endPress()
        {
            float pX = touchX;
            float pY = touchY;
            // A press released while still undecided and within the threshold is a quick tap,
            // hit-tested here without the 0.3-second hold.
            if (_t0 != 0f)
            {
                float distance = new Vector2(pX - _firstX, pY - _firstY).magnitude;
                if (distance < ScreenParameters.DragStartThreshold)
                {
                    _checkBtnPush();
                    _checkBtnPushing();
                }
                _t0 = 0f;
            }
            // All list handlers are removed here; each branch below must re-arm them or hand
            // control to the menu or inertia.
            _clearOnPressEvent();
            // Vertical travel from the start within ±1 counts as no movement; only then can a tap
            // open the menu. With more travel, a selected row is ignored.
            float ovvPY = _firstY - pY;
            if (ovvPY < 1 && ovvPY > -1)
            {
                if (_isPressBtn) _onPressBtn();
                else _setPressEvent();
            }
            else
            {
                // The last sampled motion becomes the fling speed, e.g. samples at y 200 then 212
                // give 12. A speed within ±1 simply re-arms.
                _movePower = (_isMustSwipe) ? _pY1 - _pY0 : 0;
                if ((_movePower < 1 && _movePower > -1) || !_isMustSwipe)
                {
                    _setPressEvent();
                }
                else
                {
                    _btn.AddEH(LwfButtonEvent.PRESS, () => _setPressEvent(true));
                    mc.AddEH(LwfEvent.ENTER_FRAME, _lastMoveSwipe);
                }
            }
        }

        /// <summary>
        /// Decays the speed by 0.8 each frame: starting at 12, the list moves 9.6, 7.68 and so on
        /// for 11 frames and stops when the speed falls below 1. Reaching a limit re-arms the press
        /// handler, but the clamped move is still applied in the same call.
        /// </summary>
        private void _lastMoveSwipe()
        {
            _movePower *= 0.8f;
            if (_movePower < 1 && _movePower > -1)
            {
                _setPressEvent();
                return;
            }
            float moveY = _movePower;
            float topY = _getTopY();
            float bottomY = _getBottomY();
            if (topY + moveY > ROOL_AREA_UP_Y)
            {
                moveY = ROOL_AREA_UP_Y - topY;
                _setPressEvent();
            }
            else if (bottomY + moveY < ROOL_AREA_BOTTOM_Y)
            {
                moveY = ROOL_AREA_BOTTOM_Y - bottomY;
                _setPressEvent();
            }
            _target.y += moveY;
            _setScrollBar();
            _paperEdge.setMove(moveY);
        }

        private float _getBottomY()
        {
            return _target.y + _asLogAreaHeight;
        }

        private float _getTopY()
        {
            return _target.y;
        }

        /// <summary>
        /// _isPressBtn is true only while _nowUnit is set. The list button stays disarmed while the
        /// menu is open, so the overlay button is the only way to close it.
        /// </summary>
        private void _onPressBtn()
        {
            _nowUnit.showFlash();
            mc.AttachMovie(LINKAGE_BTN_MC, "btnMc", -1, false, null, (Movie mc) => _createDeleteMenuBtn(mc));
            mc.AttachMovie(_getLinkagePlayerMenu(_playerMemberType), "playerMenu", -1, false, null, (Movie mc) => _createPlayerMenu(mc));
        }

        /// <summary>
        /// Places the overlay at minus half the view size and scales it by the view size over the
        /// list button's size; e.g. a 100-wide button in a 1000-wide view gets scaleX 10. Pressing
        /// it closes the menu and re-arms the list.
        /// </summary>
        private void _createDeleteMenuBtn(Movie mc)
        {

            _btnMenuMc = mc;
            _btnMenuMc.y = -50;

            _btnDeleteMenu = ButtonSearcher.search(_btnMenuMc, "scroll_pane_btn");
            _btnMenuMc.x = -_width / 2;
            _btnMenuMc.y = -_height / 2;
            _btnMenuMc.scaleX = _width / _btn.width;
            _btnMenuMc.scaleY = _height / _btn.height;
            _btnDeleteMenu.AddEH(LwfButtonEvent.PRESS, () =>
            {
                _hidePlayerMenu();
                _setPressEvent();
            });
        }
        /// <summary>
        /// The menu's y is the row's y plus the scroll offset minus 150, clamped between
        /// _getPlayerMenuMinY and the role's maximum. For example, a leader viewing a row at y 228
        /// with _target.y 0 gets 78, clamped to -50.
        /// </summary>
        private void _createPlayerMenu(Movie mc)
        {
            _playerMenu = new PlayerMenuMyUnion(mc);
            _playerMenu.AddEH(PlayerMenuMyUnion.VISIT, () => _pressedEvent(MyUnionEvent.PUSH_PLAYER_VISIT));
            _playerMenu.AddEH(PlayerMenuMyUnion.APPOINT_TO_LEADER, () => _pressedEvent(MyUnionEvent.PUSH_PLAYER_APPOINT_TO_LEADER));
            _playerMenu.AddEH(PlayerMenuMyUnion.APPOINT_TO_ELDER, () => _pressedEvent(MyUnionEvent.PUSH_PLAYER_APPOINT_TO_ELDER));
            _playerMenu.AddEH(PlayerMenuMyUnion.DEMOTION, () => _pressedEvent(MyUnionEvent.PUSH_PLAYER_DEMOTION));
            _playerMenu.AddEH(PlayerMenuMyUnion.EXCLUDE, () => _pressedEvent(MyUnionEvent.PUSH_PLAYER_EXCLUDE));
            _playerMenu.init(_nowUnit.getName(), _playerMemberType, _nowUnit.getMemberType());
            _playerMenu.setX(PLAYER_MENU_X);
            float playerMenuY = _nowUnit.getY() + _target.y - 150f;
            playerMenuY = playerMenuY >= _getPlayerMenuMaxY(_playerMemberType) ? _getPlayerMenuMaxY(_playerMemberType) : playerMenuY;
            playerMenuY = playerMenuY <= _getPlayerMenuMinY() ? _getPlayerMenuMinY() : playerMenuY;
            _playerMenu.setY(playerMenuY);
        }
        private void _pressedEvent(string eventName)
        {
            // Ignores presses after one dispatch, or after the overlay was removed by closing the
            // menu.
            if(_isDispatchEvent || _btnDeleteMenu == null) return;
            
            if (_playerMenu != null)
            {
                _hidePlayerMenu();
                _setPressEvent();
            }

            _isDispatchEvent = true;
            // _nowUnit is still set here, because closing the menu clears the highlight but not
            // the reference.
            DispatchEventE(eventName, _nowUnit.getPlayerInfo());
        }

        private float _getPlayerMenuMinY() { return -110f; }

        /// <summary>
        /// The int role is widened to float. A member gets 120 and an elder 60; any other value,
        /// including leader, gets -50.
        /// </summary>
        private float _getPlayerMenuMaxY(float memberType)
        {
            if (memberType == (float)PlayerInfo.MEMBER_TYPE_MEMBER)
            {
                return 120f;
            }
            else if (memberType == (float)PlayerInfo.MEMBER_TYPE_ELDER)
            {
                return 60f;
            }
            else
            {
                return -50f;
            }
        }
        
        /// <summary>
        /// Passes a motion range of 370 - 13.65 = 356.35 and the full list height. An empty list
        /// sends 1 and 1, so the bar never receives a zero height.
        /// </summary>
        private void _setScrollBar()
        {
            float rangeOfMotion = ROOL_AREA_BOTTOM_Y - ROOL_AREA_UP_Y;
            float allHeight = _unitArr.Length * PLAYER_UNIT_HEIGHT;
            float rangeOfMotionTop = ROOL_AREA_UP_Y;
            float movieProgress = _target.y;
            if (allHeight > 0) _scrollBar.setScroll(rangeOfMotion, allHeight, rangeOfMotionTop, movieProgress);
            else _scrollBar.setScroll(1f, 1f, rangeOfMotionTop, movieProgress);
        }

        /// <summary>
        /// Only leader-to-elder, leader-to-member and elder-to-member get their own menus; every
        /// other pairing uses the default linkage.
        /// </summary>
        private string _getLinkagePlayerMenu(int memberType)
        {
            int myMemberType = memberType;
            int targetMemberType = _nowUnit.getMemberType();
            
            if (myMemberType == (int)PlayerInfo.MEMBER_TYPE_LEADER && targetMemberType == (int)PlayerInfo.MEMBER_TYPE_ELDER)
            {
                return LINKAGE_PLAYER_MENU_LEADER_TO_ELDER;
            }
            else if (myMemberType == (int)PlayerInfo.MEMBER_TYPE_LEADER && targetMemberType == (int)PlayerInfo.MEMBER_TYPE_MEMBER)
            {
                return LINKAGE_PLAYER_MENU_LEADER_TO_MEMBER;
            }
            else if (myMemberType == (int)PlayerInfo.MEMBER_TYPE_ELDER && targetMemberType == (int)PlayerInfo.MEMBER_TYPE_MEMBER)
            {
                return LINKAGE_PLAYER_MENU_ELDER_TO_MEMBER;
            }
            else
            {
                return LINKAGE_PLAYER_MENU_DEFAULT;
            }
        }

        /// <summary>
        /// Removes the overlay at once but fades the menu out before _onHidePlayerMenu detaches it.
        /// List handlers are cleared, so callers re-arm with _setPressEvent.
        /// </summary>
        private void _hidePlayerMenu()
        {
            _nowUnit.hideFlash();
            _clearOnPressEvent();
            _btnDeleteMenu.ClearEH(LwfButtonEvent.PRESS);
            mc.DetachMovie("btnMc");
            _btnDeleteMenu = null;
            _btnMenuMc = null;
            if (_playerMenu != null) _playerMenu.AddTween().Alpha(0f).Duration(5).OnComplete((Movie mc) => _onHidePlayerMenu()).Start();
        }
        /// <summary>
        /// Runs when the fade ends; it clears three of the five menu handlers before finalizing and
        /// detaching the menu.
        /// </summary>
        private void _onHidePlayerMenu()
        {
            _playerMenu.ClearEH(PlayerMenuMyUnion.APPOINT_TO_LEADER);
            _playerMenu.ClearEH(PlayerMenuMyUnion.APPOINT_TO_ELDER);
            _playerMenu.ClearEH(PlayerMenuMyUnion.VISIT);
            _playerMenu.finalize();
            mc.DetachMovie("playerMenu");
            _playerMenu = null;
        }
        /// <summary>
        /// Same removal as in _setPressEvent but without re-arming, leaving the list unresponsive
        /// until something re-arms it.
        /// </summary>
        private void _clearOnPressEvent() {
            _btn.ClearEH(LwfButtonEvent.PRESS);
            _btn.ClearEH(LwfButtonEvent.RELEASE);
            _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
            mc.ClearEH(LwfEvent.ENTER_FRAME);
        }


        /// <summary>
        /// The frame handler is removed first, so no swipe or inertia callback runs on the fields
        /// nulled below. An open menu is finalized directly, without the fade.
        /// </summary>
        public override void finalize()
        {
            mc.ClearEH(LwfEvent.ENTER_FRAME);

            _btn.ClearEH(LwfButtonEvent.PRESS);            
            _btn.ClearEH(LwfButtonEvent.RELEASE);            
            _btn.ClearEH(LwfButtonEvent.ROLL_OUT);           
            
            _btnEdit.ClearEH(LwfButtonEvent.RELEASE);
            _btnEdit.ClearEH(LwfButtonEvent.ROLL_OUT);
            _btnEdit.finalize();
            _btnEdit = null;
            _btnExit.ClearEH(LwfButtonEvent.RELEASE);
            _btnExit.ClearEH(LwfButtonEvent.ROLL_OUT);
            _btnExit.finalize();
            _btnExit = null;
            
            _headerUnion.finalize();
            _headerUnion = null;
            
            _target = null;
            _scrollMaskSet.Stop();
            _scrollMaskSet = null;
            _btn = null;
            _paperEdge.finalize();
            _paperEdge = null;
            _scrollBar.finalize();
            _scrollBar = null;
            _targetFlag.DetachLWFObject("flag");
            _targetFlag = null;

            for (int i = 0, max = _unitArr.Length; i < max; i++)
            {
                if (_unitArr[i] != null)
                {
                    _unitArr[i].finalize();
                    _unitArr[i] = null;
                }
            }

            if (_btnDeleteMenu != null)
            {
                _btnDeleteMenu.ClearEH(LwfButtonEvent.PRESS);
                _btnDeleteMenu = null;
            }
            if (_btnMenuMc != null) _btnMenuMc.Stop();
            _btnMenuMc = null;

            if (_playerMenu != null)
            {
                _playerMenu.finalize();
                _playerMenu = null;
            }

            _nowUnit = null;
            base.finalize();
        }
    }

    


    /// <summary>
    /// Event names that MyUnion dispatches; the create-view names are also used as the keys it
    /// listens for on UnionCreate.
    /// </summary>
    class MyUnionEvent
    {
        public const string PUSH_EDIT = "EDIT_UNION";
        public const string PUSH_RESIGN = "RESIGN_FROM_UNION";
        
        public const string PUSH_COMPLETE = "COMPLETE_UNION_CREATE";
        public const string PUSH_FLAG_SELECT = "FLAG_SELECT_UNION_CREATE";
        
        public const string PUSH_TXT_UNION_NAME = "PUSH_TXT_UNION_NAME_UNION_CREATE";
        public const string PUSH_TXT_DESCRIPTION = "PUSH_TXT_DESCRIPTION_UNION_CREATE";
        
        public const string FLAG_SELECT = "FLAG_SELECT_UNION_CREATE_FLAG_SELECT";
        public const string UNPURCHASED_FLAG_SELECT = "UNPURCHASED_FLAG_SELECT_UNION_CREATE_FLAG_SELECT";
        
        public const string PUSH_PLAYER_VISIT = "PLAYER_VISIT";
        public const string PUSH_PLAYER_APPOINT_TO_LEADER = "PLAYER_APPOINT_TO_LEADER";
        public const string PUSH_PLAYER_APPOINT_TO_ELDER = "PLAYER_APPOINT_TO_ELDER";
        public const string PUSH_PLAYER_DEMOTION = "PLAYER_DEMOTION";
        public const string PUSH_PLAYER_EXCLUDE = "PLAYER_EXCLUDE";
    }
    
    
    /// <summary>
    /// Shows a change as exactly one of three text fields, or none when isNew shows the new marker
    /// instead.
    /// </summary>
    class DifferenceViewMyUnion : ViewBase
    {
        Movie _newMc;
        
        string TXT_equal = "txtEqual";
        string TXT_down = "txtDown";
        string TXT_up = "txtUp";
        public DifferenceViewMyUnion(Movie mc)
            : base(mc)
        {
            _newMc = this.mc.SearchMovieInstance("newMc");
        }
        
        /// <summary>
        /// For example, 3 sets txtUp to "▲3", -2 sets txtDown to "▼2" by negating, and 0 sets
        /// txtEqual to "=".
        /// </summary>
        public void setDifference(int dNum, bool isNew = false)
        {
            _newMc.Visible = isNew;
            if(!isNew)
            {
                if(dNum > 0)
                {
                    setTxt(TXT_equal, string.Empty);
                    setTxt(TXT_down, string.Empty);
                    setTxt(TXT_up, "▲" + dNum);
                }
                else if(dNum == 0)
                {
                    setTxt(TXT_equal, "=");
                    setTxt(TXT_down, string.Empty);
                    setTxt(TXT_up, string.Empty);
                }
                else
                {
                    int newDNum = -dNum;
                    setTxt(TXT_equal, string.Empty);
                    setTxt(TXT_down, "▼" + newDNum);
                    setTxt(TXT_up, string.Empty);
                }
            }
            else
            {
                setTxt(TXT_equal, string.Empty);
                setTxt(TXT_down, string.Empty);
                setTxt(TXT_up, string.Empty);
            }
        }
        public override void finalize()
        {
            _newMc = null;
        }
    }
    
    /// <summary>
    /// Fills the header texts, trophy numbers and flag icon from a UnionInfo.
    /// </summary>
    class HeaderUnionMyUnion : ViewBase
    {
        Movie _targetFlag;
        Movie _trophyMin;
        NumDigit8 _numUnionTrophy;
        NumDigit8 _numUnionMinTrophy;
        public HeaderUnionMyUnion(Movie mc)
            : base(mc)
        {
            _numUnionTrophy = new NumDigit8(this.mc.SearchMovieInstance("numUnionTrophy"));
            _numUnionMinTrophy = new NumDigit8(this.mc.SearchMovieInstance("numUnionMinTrophy"));
            _targetFlag = this.mc.SearchMovieInstance("targetFlag");
            _trophyMin = this.mc.SearchMovieInstance("imgsTrophyMin");
        }
        public void init(MyUnion.UnionInfo unionInfo)
        {
            _setUnionInfo(unionInfo);
            // Attaches the flag movie whose name is "flag_l." followed by flagName, under the
            // instance name "icon".
            _attachLWF(_targetFlag, "flag_l." + unionInfo.flagName, "icon");
        }

        private void _setUnionInfo(MyUnion.UnionInfo unionInfo)
        {
            setTxt("txtUnionId", "" + unionInfo.id);
            setTxt("txtUnionName", unionInfo.name);
            setTxt("txtUnionExplanation", unionInfo.explanation);
            setTxt("txtUnionStyle", unionInfo.style);
            setTxt("txtUnionTalk", unionInfo.talk);
            setTxt("txtUnionJoin", unionInfo.join);
            _numUnionTrophy.setNum(unionInfo.trophy);
            // A minimum of 0 hides the minimum icon and number and shows a fixed text instead;
            // otherwise the number is shown and that text is emptied.
            if (unionInfo.trophyMin == 0)
            {
                _trophyMin.Visible = false;
                _numUnionMinTrophy.setVisible(false);
                setTxt("txtJoinMin", "指定なし");
            }
            else
            {
                _trophyMin.Visible = true;
                _numUnionMinTrophy.setVisible(true);
                _numUnionMinTrophy.setNum(unionInfo.trophyMin);
                setTxt("txtJoinMin", "");
            }
            _setFixTxt();
        }
        /// <summary>
        /// Fixed labels are rewritten each time the header is filled.
        /// </summary>
        private void _setFixTxt()
        {
            setTxt("fixTxtJoin", "参加条件：");
            setTxt("fixTxtTalk", "会話：");
            setTxt("fixTxtStyle", "スタイル：");
            setTxt("fixTxtRanking", "ランキングポイント：");
        }
        public override void finalize()
        {
            _targetFlag.Stop();
            _targetFlag = null;
            _trophyMin = null;
            _numUnionTrophy.finalize();
            _numUnionTrophy = null;
            _numUnionMinTrophy.finalize();
            _numUnionMinTrophy = null;
            base.finalize();
        }

    }
    

}
