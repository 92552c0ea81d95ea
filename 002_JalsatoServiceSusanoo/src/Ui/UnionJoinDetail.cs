/*
 * Shows one union's details with a vertically scrollable member list and handles that list's touch
 * input itself. init or refreshUnionMemberList sizes the scroll range, attaches one row movie per
 * player under _target and arms a press handler on the area button _btn. A press starts a short
 * hold phase. Dragging past the threshold scrolls _target within clamped bounds, a still hold or
 * an in-place release hit-tests the rows, and a release after a drag can start a decaying inertia
 * scroll. Tapping a row opens a player menu over a covering button that closes it, and menu
 * choices and the join button leave as dispatched events.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using UnityEngine;
	using System.Runtime.CompilerServices;

	public class UnionJoinDetail : ViewBase
	{
		/// <summary>
		/// Clamp bounds for the list: _target.y (the list top) may not go above this value, and the
		/// list bottom (_target.y plus the total row height) may not go above ROOL_AREA_BOTTOM_Y.
		/// </summary>
		private float ROOL_AREA_UP_Y = 13.65f ;
		private float ROOL_AREA_BOTTOM_Y = 370f;
		/// <summary>
		/// Offsets added to a row's button bounds so they can be compared with touch coordinates in
		/// _checkBtnPush and _checkBtnPushing.
		/// </summary>
		private float RELATIVE_ROOL_X = 160f;
		private float RELATIVE_ROOL_Y = 220f;
		/// <summary>
		/// Row pitch: row i sits at y = 76 * i, and the content height is 76 times the player
		/// count.
		/// </summary>
		private float PLAYER_UNIT_HEIGHT = 76f;
		private string LINKAGE_PLAYER_MENU_MEMBER = "_unionJoinDetail__down_playerMenuMember";
		private string LINKAGE_BTN_MC = "_common__btn_btnMc";
		private float PLAYER_MENU_X = 130f;

		private SubButton _btnJoin ;
		private HeaderUnionUnionJoinDetail _headerUnion;
		private LWF.Movie _target;
		private LWF.Movie _scrollMaskSet;
		private LWF.Button _btn;
		private PaperEdgeRow _paperEdge;
		private ScrollBarRow _scrollBar;
		private LWF.Movie _targetFlag;
		private float _beforeY;
		/// <summary>
		/// Set by _initScrollMask when the rows are taller than the visible area; while false, no
		/// per-frame drag or inertia handler is installed.
		/// </summary>
		private bool _isMustSwipe = false;

		/// <summary>
		/// True once a press has landed on a row; _updateSwipe then uses a zero delta, so the list
		/// stops scrolling.
		/// </summary>
		private bool _anyPressed = false;
        private float _movePower;
        private bool _isTablet;
        private float _width;
        private float _height;

        private float _firstX;
        private float _firstY;
        /// <summary>
        /// Rows indexed by player position, filled in by the AttachMovie callbacks in _addUnits.
        /// </summary>
        private ListEx<UnitUnionJoinDetail> _unitArr;
        /// <summary>
        /// Total row height, 76 per player, used by _getBottomY.
        /// </summary>
        private float _asLogAreaHeight;

        private LWF.Button _btnDeleteMenu;
        private LWF.Movie _btnMenuMc;
        private PlayerMenuUnionJoinDetail _playerMenu;
        private MyUnion.UnionInfo _unionInfo;
        private bool _isPressBtn = false;

        /// <summary>
        /// _t0 is the press start time and stays non-zero only during the hold phase, before a drag
        /// or long press is decided; _t1 is the time of the last sample.
        /// </summary>
        private float _t0;
        private float _t1;
        /// <summary>
        /// The two latest touch samples: on release, _pY1 - _pY0 becomes the flick speed, and
        /// _pX1/_pY1 is rechecked against the selected row.
        /// </summary>
        private float _pX0;
        private float _pY0;
        private float _pX1;
        private float _pY1;

		public ListEx <int> unionStatusList{get;private set;}
		public int unionMembers{get;private set;}

		/// <summary>
		/// Row currently selected by a press; it is read again when a player menu choice dispatches
		/// its player info.
		/// </summary>
		public UnitUnionJoinDetail _nowUnit;

		/// <summary>
		/// Looks up the child movies by instance name; the list movie _target lives inside
		/// scrollMaskSet.
		/// </summary>
		public UnionJoinDetail(LWF.Movie mc ,float width ,float height, bool isTablet) : base(mc)
		{
			_isTablet = isTablet;
            _width = width;
            _height = height;

            _headerUnion = new HeaderUnionUnionJoinDetail(this.mc.SearchMovieInstance ("headerUnion"));
            _btnJoin = new SubButton(mc.SearchMovieInstance("btnJoin"));
            _targetFlag = mc.SearchMovieInstance("targetFlag");
            _scrollMaskSet = mc.SearchMovieInstance("scrollMaskSet");
            _target = _scrollMaskSet.SearchMovieInstance("target");
            _btn = ButtonSearcher.search(mc.SearchMovieInstance("scroll_pane_btn_movie"), "scroll_pane_btn");
            _paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance ( "paperEdge" ), new ListEx<float>() { 228f, 228f, 228f, 228f }, new ListEx<float>() { 228f, 228f, 228f, 228f }, 912f);
            _scrollBar = new ScrollBarRow(mc.SearchMovieInstance ( "scrollBar" ), 365f, 3.35f);

        }

		/// <summary>
		/// unionInfoをセットし、unionMemberリストを作成、画面に反映する。
		/// </summary>
		/// <param name="unionInfo">Union info.</param>
		/// <param name="playerInfos">Player infos.</param>
		/// <param name="statusList">Status list.</param>
		/// <param name="unionMembers">Union members.</param>
		public void init(MyUnion.UnionInfo unionInfo, MyUnion.PlayerInfo[] playerInfos, ListEx<int> statusList, int unionMembers, bool ableToJoin)
		{
			// When joining is not allowed, the button is disabled and no press handler is added.
			if(ableToJoin)
			{
				_btnJoin.AddEH(SubButton.PRESS, () => DispatchE(UnionJoinDetailEvent.PUSH_JOIN)) ;
				_btnJoin.enable();
			}
			else 
			{
				_btnJoin.disable();
			}

			_unionInfo = unionInfo;
            _headerUnion.init(unionInfo);
            // Order matters here. _unitArr must exist before _addUnits stores rows into it, and
            // _initScrollMask must set the content height before _setScrollBar or any drag reads
            // it.
            _unitArr = new ListEx<UnitUnionJoinDetail>();
            _initScrollMask(playerInfos);
            _setPressEvent(false);
            _addUnits(playerInfos);
            _setScrollBar();			

			this.unionStatusList = statusList;
			this.unionMembers = unionMembers;
			// Each offset is 569 or 320 minus half the view size, floored; for example, a width of
			// 1000 and a height of 640 give 69 and 0.
			this.setMultiResolutionDiff (569 - MathEx.Floor(_width / 2), 320 - MathEx.Floor(_height / 2));
        }

		/// <summary>
		/// initで値を入れてないくせにそれ以前に値を入れてないそれぞれのviewの参照しているオブジェクトのアローチェックして落ちるかたさ対策
		/// </summary>
		public void initDefaultStatus()
		{
			_headerUnion.initDefaultStatus() ;
		}

		/// <summary>
		/// Updates the header, join button and stored status without touching the member rows;
		/// clearing PRESS first keeps a single join handler across repeated refreshes.
		/// </summary>
		public void refreshUnionInfo(MyUnion.UnionInfo unionInfo, ListEx<int> statusList, int unionMembers, bool ableToJoin)
		{
            if (ableToJoin)
            {
                _btnJoin.ClearEH(SubButton.PRESS);
                _btnJoin.AddEH(SubButton.PRESS, () => DispatchE(UnionJoinDetailEvent.PUSH_JOIN));
                _btnJoin.enable();
            }
            else
            {
                _btnJoin.disable();
            }

            _unionInfo = unionInfo;
            _headerUnion.init ( unionInfo );

            this.unionStatusList = statusList;
			this.unionMembers = unionMembers;
			this.setMultiResolutionDiff (569 - MathEx.Floor(_width / 2), 320 - MathEx.Floor(_height / 2));
		}

		/// <summary>
		/// Rebuilds the rows for a new player list and resets the scroll position to the top.
		/// </summary>
		public void refreshUnionMemberList(MyUnion.PlayerInfo[] playerInfos)
		{
            // Each old row is finalized and its "unit" + index movie detached, so the new rows can
            // be attached under the same names.
            if (_unitArr != null)
            {
                int _len = _unitArr.Length;
                for (int _i = 0; _i < _len; _i++)
                {
                    if (_unitArr[_i] != null)
                    {
                        _unitArr[_i].finalize();
                        _unitArr[_i] = null;
                    }
                    _target.DetachMovie("unit" + _i);
                }
            }
            // Moves the paper edge by the same amount the list moves back to y = 0, keeping the
            // two aligned.
            _paperEdge.setMove(-_target.y);
            _target.y = 0;
            _unitArr = new ListEx<UnitUnionJoinDetail>();
            _initScrollMask(playerInfos);
            _setPressEvent(false);
            _addUnits(playerInfos);
            _setScrollBar();
			
			this.setMultiResolutionDiff (569 - MathEx.Floor(_width / 2), 320 - MathEx.Floor(_height / 2));
		}

		public MyUnion.UnionInfo getUnionInfo()
		{
			return _unionInfo;
		}		

        /// <summary>
        /// Lets outside code raise the same event as the join button's press handler.
        /// </summary>
        public void callUnionJoinDetailEvent_PUSH_JOIN()
		{
			this.DispatchE ( UnionJoinDetailEvent.PUSH_JOIN ) ;
		}

		/// <summary>
		/// Uses the current _target.y. With the list at 0, five players give a bottom of 380, which
		/// is past 370, so swiping is needed; four players give 304, so it is not.
		/// </summary>
		private void _initScrollMask(MyUnion.PlayerInfo[] playerInfos)
		{
			float num = ((float)playerInfos.Length);
			_asLogAreaHeight = (PLAYER_UNIT_HEIGHT * num);
			if (_getBottomY() > ROOL_AREA_BOTTOM_Y)
			{
				_isMustSwipe = true;
			}
			else
			{
				_isMustSwipe = false;
			}
		}

        /// <summary>
        /// Returns the list to idle by clearing the flags and the per-frame and button handlers. It
        /// then either waits for the next press or, when passed true from the inertia phase's press
        /// handler, starts a new press at once.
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
				return;
			}

            _btn.AddEH(LwfButtonEvent.PRESS, () => this._onPressAll());
        }

		private void _addUnits(MyUnion.PlayerInfo[] playerInfos)
		{
			int num = playerInfos.Length;
			int i = 0;
			while (i < num)
			{
				var info = playerInfos[i];
				// The callback builds the row, places it at 76 * i and stores it at the same index
				// of _unitArr.
				_target.AttachMovie("_unionJoinDetail__down__unit_unit", "unit" + i, -1, false, null, (LWF.Movie o) => {
					UnitUnionJoinDetail moveObject = new UnitUnionJoinDetail(o);
					moveObject.init(info, PLAYER_UNIT_HEIGHT);
					moveObject.setY(PLAYER_UNIT_HEIGHT * i);
					this._unitArr[i] = moveObject;
				});
				i++;
			}
		}

        /// <summary>
        /// Starts a press by dropping any earlier selection and seeding both samples and both times
        /// with the start point. It removes PRESS so the gesture cannot restart until
        /// _setPressEvent re-arms it.
        /// </summary>
        private void _onPressAll()
        {
            this.initTouchScale();
            _nowUnit = null;
            _firstX = touchX;
            _firstY = touchY;
            _t0 = _t1 = Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeY = _firstY;
            this._setMoveEvent();

            _btn.ClearEH(LwfButtonEvent.PRESS);
        }

        private void _setMoveEvent()
        {
            // Both release and roll-out end the gesture. Per-frame tracking exists only when the
            // list can scroll, so on a short list taps are handled only on release.
            _btn.AddEH(LwfButtonEvent.RELEASE, () => this._endPress());
            _btn.AddEH(LwfButtonEvent.ROLL_OUT, () => this._endPress());
            if (_isMustSwipe)
            {
                mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    float _x = this.touchX;
                    float _y = this.touchY;
                    float _t = Time.time;
                    // During the hold phase every frame goes to _updateSwipe. After it, a new
                    // sample is shifted in only when the touch moved or 0.3 s passed, so _pY1 -
                    // _pY0 is the latest movement between samples.
                    if (_t0 != 0)
                    {
                        this._updateSwipe();
                    }
                    else if (_pX1 != _x || _pY1 != _y || _t - _t1 > 0.3f)
                    {
                        _t1 = _t;
                        _pX0 = _pX1;
                        _pX1 = _x;
                        _pY0 = _pY1;
                        _pY1 = _y;
                        this._updateSwipe();
                    }
                }
                );
            }
        }
        /// <summary>
        /// Settles the hold phase first, then scrolls the list by the vertical change since the
        /// last frame.
        /// </summary>
        private void _updateSwipe()
        {
            float _x = this.touchX;
            float _y = this.touchY;
            if (_t0 != 0)
            {
                Vector2 _vec = new Vector2(_x - _firstX, _y - _firstY);
                float _move = _vec.magnitude;
                // Under the threshold, a hold of over 0.3 s ends the hold phase and hit-tests the
                // start point as a long press; a shorter hold returns without scrolling.
                if (_move < ScreenParameters.DragStartThreshold)
                {
                    if (Time.time - _t0 > 0.3f)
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
            // With a row selected, the delta is forced to zero so the list stays still under the
            // finger.
            if (_anyPressed)
            {
                _y = _beforeY;
            }
            float _num3 = _y - _beforeY;
            float _num4 = _getTopY();
            float _num5 = _getBottomY();
            // Keeps the top at or below ROOL_AREA_UP_Y and the bottom at or above
            // ROOL_AREA_BOTTOM_Y. For example, with _target.y at 10 and a delta of 20, the result
            // 30 exceeds 13.65, so the delta becomes 3.65 and the top lands exactly on 13.65.
            if (_num4 + _num3 > ROOL_AREA_UP_Y)
            {
                _num3 = ROOL_AREA_UP_Y - _num4;
            }
            else if (_num5 + _num3 < ROOL_AREA_BOTTOM_Y)
            {
                _num3 = ROOL_AREA_BOTTOM_Y - _num5;
            }
            _target.y += _num3;
            _beforeY = _y;
            _setScrollBar();
            _paperEdge.setMove(_num3);
            // A drag that carries the latest sample off the selected row cancels the selection.
            _checkBtnPushing();
        }

        /// <summary>
        /// Hit-tests the press start point against each row's button bounds, shifted by the scroll
        /// offset. The first row that contains it becomes the selection, and OnTap runs.
        /// </summary>
        private void _checkBtnPush()
        {
            int _len = _unitArr.Length;
            for (int _i = 0; _i < _len; _i++)
            {
                UnitUnionJoinDetail _obj = _unitArr[_i];
                SizeData _size = _obj.getBtnSize();
                float _minX = _size.getMinX() + RELATIVE_ROOL_X;
                float _maxX = _size.getMaxX() + RELATIVE_ROOL_X;
                float _minY = _size.getMinY() + RELATIVE_ROOL_Y + _target.y;
                float _maxY = _size.getMaxY() + RELATIVE_ROOL_Y + _target.y;
                if (_firstX >= _minX && _firstX <= _maxX && _firstY >= _minY && _firstY <= _maxY)
                {
                    _nowUnit = _obj;
                    _isPressBtn = true;
                    _anyPressed = true;
                	OnTap ();
                    break;
                }
            }
        }
        /// <summary>
        /// Clears the selection when the latest sample, not the current touch, lies outside the
        /// selected row's bounds.
        /// </summary>
        private void _checkBtnPushing()
        {
            if (_nowUnit == null)
            {
                return;
            }
            SizeData _size = _nowUnit.getBtnSize();
            float _minX = _size.getMinX() + RELATIVE_ROOL_X;
            float _maxX = _size.getMaxX() + RELATIVE_ROOL_X;
            float _minY = _size.getMinY() + RELATIVE_ROOL_Y + _target.y;
            float _maxY = _size.getMaxY() + RELATIVE_ROOL_Y + _target.y;
            if (!(_pX1 >= _minX) || !(_pX1 <= _maxX) || !(_pY1 >= _minY) || !(_pY1 <= _maxY))
            {
                _isPressBtn = false;
                _nowUnit = null;
            }
        }
        /// <summary>
        /// Ends a gesture. A release still in the hold phase and within the threshold is hit-tested
        /// here, because no frame handler may have done it yet.
        /// </summary>
        private void _endPress()
        {
            float _x = this.touchX;
            float _y = this.touchY;
            if (_t0 != 0)
            {
                Vector2 _vec = new Vector2(_x - _firstX, _y - _firstY);
                float _move = _vec.magnitude;
                if (_move < ScreenParameters.DragStartThreshold)
                {
                    this._checkBtnPush();
                    this._checkBtnPushing();
                }
                _t0 = 0;
            }
            this._clearOnPressEvent();
            float _num3 = _firstY - _y;
            // Less than 1 unit of vertical travel counts as a tap. A selected row opens the menu,
            // and the press stays disarmed until the menu closes; otherwise the press is re-armed.
            if (_num3 < 1f && _num3 > -1f)
            {
                if (_isPressBtn)
                {
                    this._onPressBtn();
                    return;
                }
                this._setPressEvent(false);
                return;
            }
            else
            {
                // The flick speed is the last sample's vertical movement. Below 1 in size, or on a
                // list that cannot scroll, the gesture simply ends.
                _movePower = this._isMustSwipe ? _pY1 - _pY0 : 0f;
                if (_movePower < 1f && _movePower > -1f || !_isMustSwipe)
                {
                    this._setPressEvent(false);
                    return;
                }
                // During inertia, a new press restarts tracking at once through
                // _setPressEvent(true), which also removes this inertia frame handler.
                _btn.AddEH(LwfButtonEvent.PRESS, () => this._setPressEvent(true));
                mc.AddEH(LwfEvent.ENTER_FRAME, () => this._lastMoveSwipe());
            }
        }
        /// <summary>
        /// Each frame shrinks the speed by 0.8 and moves the list by it. A speed of 10 moves 8,
        /// 6.4, 5.12 and so on for ten frames, then stops when it falls to about 0.86. Reaching
        /// either bound moves the list only up to the bound and ends the inertia.
        /// </summary>
        private void _lastMoveSwipe()
        {
            _movePower *= 0.8f;
            if (_movePower < 1f && _movePower > -1f)
            {
                this._setPressEvent(false);
                return;
            }
            float _num = _movePower;
            float _num2 = _getTopY();
            float _num3 = _getBottomY();
            if (_num2 + _num > ROOL_AREA_UP_Y)
            {
                _num = ROOL_AREA_UP_Y - _num2;
                this._setPressEvent(false);
            }
            else if (_num3 + _num < ROOL_AREA_BOTTOM_Y)
            {
                _num = ROOL_AREA_BOTTOM_Y - _num3;
                this._setPressEvent(false);
            }
            _target.y += _num;
            _setScrollBar();
            _paperEdge.setMove(_num);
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
        /// Highlights the selected row, then attaches the covering button and the player menu; both
        /// are built in the AttachMovie callbacks.
        /// </summary>
        private void _onPressBtn()
        {
            _nowUnit.showFlash ();
            mc.AttachMovie(LINKAGE_BTN_MC, "btnMc", -1, false, null, (LWF.Movie o) => this._createDeleteMenuBtn(o));
            mc.AttachMovie(_getLinkagePlayerMenu(), "playerMenu", -1, false, null, (LWF.Movie o) => this._createPlayerMenu(o));
        }

        private void _createDeleteMenuBtn(LWF.Movie mc)
        {
            _btnMenuMc = mc;
            _btnMenuMc.y = -50;
            _btnDeleteMenu = ButtonSearcher.search(_btnMenuMc, "scroll_pane_btn");
            // Places the button at minus half the view size and scales it by the view size over
            // _btn's size, so it covers the view; pressing it closes the menu and re-arms the
            // list.
            _btnMenuMc.x = -_width / 2;
            _btnMenuMc.y = -_height / 2;
            _btnMenuMc.scaleX = _width / _btn.width;
            _btnMenuMc.scaleY = _height / _btn.height;
            _btnDeleteMenu.AddEH(LwfButtonEvent.PRESS, () =>
            {
                this._hidePlayerMenu();
                this._setPressEvent(false);
            }
            );
        }

        /// <summary>
        /// Each choice closes the menu before dispatching. Neither _hidePlayerMenu nor
        /// _setPressEvent clears _nowUnit, so the appoint, demotion and exclude events can still
        /// send the row's player info.
        /// </summary>
        private void _createPlayerMenu(LWF.Movie mc)
        {
            _playerMenu = new PlayerMenuUnionJoinDetail(mc);
            _playerMenu.AddEH(PlayerMenuUnionJoinDetail.VISIT, () =>
            {
                if (_playerMenu != null)
                {
                    this._hidePlayerMenu();
                    this._setPressEvent(false);
                }
                // Visit is dispatched as PUSH_PLAYER_VISIT_NEW and carries no player data.
                DispatchE(UnionJoinDetailEvent.PUSH_PLAYER_VISIT_NEW);
            });
            _playerMenu.AddEH(PlayerMenuUnionJoinDetail.APPOINT, () =>
            {
                if (_playerMenu != null)
                {
                    this._hidePlayerMenu();
                    this._setPressEvent(false);
                }
                DispatchEventE(new object[] { UnionJoinDetailEvent.PUSH_PLAYER_APPOINT, _nowUnit.getPlayerInfo() });
            });
            _playerMenu.AddEH(PlayerMenuUnionJoinDetail.DEMOTION, () =>
            {
                if (_playerMenu != null)
                {
                    this._hidePlayerMenu();
                    this._setPressEvent(false);
                }
                DispatchEventE(new object[] { UnionJoinDetailEvent.PUSH_PLAYER_DEMOTION, _nowUnit.getPlayerInfo() });
            });
            _playerMenu.AddEH(PlayerMenuUnionJoinDetail.EXCLUDE, () =>
            {
                if (_playerMenu != null)
                {
                    this._hidePlayerMenu();
                    this._setPressEvent(false);
                }
                DispatchEventE(new object[] { UnionJoinDetailEvent.PUSH_PLAYER_EXCLUDE, _nowUnit.getPlayerInfo() });
            });

            // Member type 0 builds the menu with only the visit button.
            _playerMenu.init(_nowUnit.getName(), 0);
            _playerMenu.setX(PLAYER_MENU_X);
            // The menu's y is the row's on-screen y minus 150, clamped to -110..120. A row at 304
            // with _target.y at -100 gives 54; the top row with no scroll gives -150, which is
            // raised to -110.
            float _num = _nowUnit.getY() + _target.y - 150f;
            _num = ((_num >= _getPlayerMenuMaxY()) ? _getPlayerMenuMaxY() : _num);
            _num = ((_num <= _getPlayerMenuMinY()) ? _getPlayerMenuMinY() : _num);
            _playerMenu.setY(_num);
        }
        private float _getPlayerMenuMinY()
        {
            return -110f;
        }
        private float _getPlayerMenuMaxY()
        {
            return 120f;
        }
        private void _setScrollBar()
        {
            // Passes the visible height (370 - 13.65 = 356.35), the content height (rows times
            // 76), the top bound and the current offset.
            float _num = ROOL_AREA_BOTTOM_Y - ROOL_AREA_UP_Y;
            float _num2 = ((float)_unitArr.Length) * PLAYER_UNIT_HEIGHT;
            float _pos = ROOL_AREA_UP_Y;
            float _y = _target.y;
            _scrollBar.setScroll(_num, _num2, _pos, _y);
        }
        private string _getLinkagePlayerMenu()
        {
            return LINKAGE_PLAYER_MENU_MEMBER;
        }

        /// <summary>
        /// Removes the covering button at once, but fades the menu to alpha 0 over duration 5
        /// before _onHidePlayerMenu releases it.
        /// </summary>
        private void _hidePlayerMenu()
        {
            _nowUnit.hideFlash ();
            this._clearOnPressEvent();
            _btnDeleteMenu.ClearEH(LwfButtonEvent.PRESS);
            mc.DetachMovie("btnMc");
            _btnDeleteMenu = null;
            _btnMenuMc = null;
            if (_playerMenu != null)
            {
                _playerMenu.AddTween().Alpha(0).Duration(5)
                .OnComplete(delegate (LWF.Movie __movie)
                {
                    this._onHidePlayerMenu();
                })
                .Start();
            }
        }
        private void _onHidePlayerMenu()
        {
            _playerMenu.ClearEH(PlayerMenuUnionJoinDetail.APPOINT);
            _playerMenu.ClearEH(PlayerMenuUnionJoinDetail.VISIT);
            _playerMenu.finalize();
            mc.DetachMovie("playerMenu");
            _playerMenu = null;
        }
        private void _clearOnPressEvent()
        {
            _btn.ClearEH(LwfButtonEvent.PRESS);
            _btn.ClearEH(LwfButtonEvent.RELEASE);
            _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
            mc.ClearEH(LwfEvent.ENTER_FRAME);
        }

        /// <summary>
        /// Clears every handler, then finalizes the child views, the rows and any open menu pieces
        /// before the base cleanup.
        /// </summary>
        public override void finalize()
        {
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btn.ClearEH(LwfButtonEvent.PRESS);
            _btn.ClearEH(LwfButtonEvent.RELEASE);
            _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
            _btnJoin.ClearEH(LwfButtonEvent.RELEASE);
            _btnJoin.ClearEH(LwfButtonEvent.ROLL_OUT);
            _btnJoin.finalize();
            _btnJoin = null;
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
            int _len = _unitArr.Length;
            for (int _i = 0; _i < _len; _i++)
            {
                if (_unitArr[_i] != null)
                {
                    _unitArr[_i].finalize();
                    _unitArr[_i] = null;
                }
            }
            if (_btnDeleteMenu != null)
            {
                _btnDeleteMenu.ClearEH(LwfButtonEvent.PRESS);
                _btnDeleteMenu = null;
            }
            if (_btnMenuMc != null)
            {
                _btnMenuMc.Stop();
                _btnMenuMc = null;
            }
            if (_playerMenu != null)
            {
                _playerMenu.finalize();
                _playerMenu = null;
            }
            _nowUnit = null;
            base.finalize();
        }
    }
}
