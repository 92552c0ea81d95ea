/*
 * Union detail screen: a header, edit and exit buttons, and a scrolling list of player rows behind
 * a mask, all driven by touches on one button over the list. A press records its start point.
 * While the list is taller than the visible area, a per-frame handler decides between a row press
 * and a drag, using a 0.3s wait and a drag threshold. Release then opens a player menu for the
 * pressed row, starts a fling that decays each frame, or re-arms the press handler. The scroll
 * offset is clamped, mirrored to a scroll bar and paper edge, and menu choices are re-dispatched
 * with the row's PlayerInfo.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class UnionDetail : ViewBase
  {
    /// <summary>
    /// These are scroll limits for the list. _target.y is clamped so the list top never lies below
    /// 13.65 and its bottom never rises above 370.
    /// </summary>
    private const float ROOL_AREA_UP_Y = 13.65f;
    private const float ROOL_AREA_BOTTOM_Y = 370f;
    /// <summary>
    /// This offset is added to the row button bounds to compare them with touch coordinates in
    /// _checkBtnPush and _checkBtnPushing.
    /// </summary>
    private const float RELATIVE_ROOL_Y = 220f;
    /// <summary>
    /// Row i sits at y = 76 * i, and the list height is 76 per player.
    /// </summary>
    private const float PLAYER_UNIT_HEIGHT = 76f;

    private const string LINKAGE_PLAYER_MENU_LEADER = "_unionDetail__down_playerMenuLeader";
    private const string LINKAGE_PLAYER_MENU_ELDER = "_unionDetail__down_playerMenuElder";
    private const string LINKAGE_PLAYER_MENU_MEMBER = "_unionDetail__down_playerMenuMember";
    private const string LINKAGE_BTN_MC = "_common__btn_btnMc";
    private const float PLAYER_MENU_X = 130;

    private SubButton _btnEdit;
    private SubButton _btnExit;
    private HeaderUnionUnionDetail _headerUnion;
    private LWF.Movie _target;
    private LWF.Movie _scrollMaskSet;
    private LWF.Button _btn;
    private PaperEdgeRow _paperEdge;
    private ScrollBarRow _scrollBar;
    private LWF.Movie _scrollPlayerPos;
    private LWF.Movie _targetFlag;
    /// <summary>
    /// Holds the last y already applied to the list; each frame moves the list by the difference
    /// from it.
    /// </summary>
    private float _beforeY;
    private bool _isMustSwipe;
    private bool _anyPressed;
    private float _movePower;
    private bool _isTablet;
    private float _width;
    private float _height;
    private float _firstX;
    private float _firstY;
    private ListEx<UnitUnionDetail> _unitArr;
    private float _asLogAreaHeight;
    private LWF.Button _btnDeleteMenu;
    private LWF.Movie _btnMenuMc;
    private PlayerMenuUnionDetail _playerMenu;
    private bool _isPressBtn;
    private UnitUnionDetail _nowUnit;
    private int _playerMemberType;
    
    /// <summary>
    /// _t0 is the press time and is reset to 0 once the tap-or-drag decision is made. _pX0/_pY0 and
    /// _pX1/_pY1 are the two latest touch samples, taken at times up to _t1. Their y difference
    /// becomes the fling speed.
    /// </summary>
    private float _t0;
    private float _t1;
    private float _pX0;
    private float _pY0;
    private float _pX1;
    private float _pY1;

    public UnionDetail(LWF.Movie mc, float width, float height, bool isTablet) :
        base(mc)
    {
      _isTablet = isTablet;
      _width = width;
      _height = height;

      _headerUnion = new HeaderUnionUnionDetail(this.mc.SearchMovieInstance("headerUnion", true));

      _btnEdit = new SubButton(this.mc.SearchMovieInstance("btnEdit", true));
      _btnExit = new SubButton(this.mc.SearchMovieInstance("btnExit", true));

      _targetFlag = this.mc.SearchMovieInstance("targetFlag", true);

      _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
      _target = _scrollMaskSet.SearchMovieInstance("target", true);
      // This button covers the list and receives every press, release and roll-out used for
      // scrolling and row taps.
      _btn = ButtonSearcher.search(this.mc.SearchMovieInstance("scroll_pane_btn_movie", true), "scroll_pane_btn");

      this._paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance("paperEdge", true),
        new ListEx<float>() { 228, 228, 228, 228 },
        new ListEx<float>() { 228, 228, 228, 228 },
        912
        );

      this._scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar", true), 365f, 3.35f);

      // Marks the viewer's own position on the scroll bar.
      this._scrollPlayerPos = this.mc.SearchMovieInstance("scrollBar", true).SearchMovieInstance("player_pos", true);
    }

    public void init(MyUnion.UnionInfo unionInfo, MyUnion.PlayerInfo[] playerInfos, int playerMemberType)
    {
      mc.GotoAndStop("normal");
      _playerMemberType = playerMemberType;

      this._btnExit.AddEH(SubButton.PRESS, () => { DispatchE(UnionDetailEvent.PUSH_RESIGN); });
      this._btnExit.init();

      // Only the leader gets a working edit button; for anyone else it is hidden and finalized.
      if (playerMemberType == MyUnion.PlayerInfo.MEMBER_TYPE_LEADER)
      {
        this._btnEdit.AddEH(SubButton.PRESS, () => { DispatchE(UnionDetailEvent.PUSH_EDIT); });
        this._btnEdit.init();
      }
      else
      {
        this._btnEdit.setVisible(false);
        this._btnEdit.finalize();
      }
      this._headerUnion.init(unionInfo);
      this._unitArr = new ListEx<UnitUnionDetail>();

      // The list height and _isMustSwipe are computed before any press can arrive, and _unitArr
      // exists before _addUnits fills it.
      this._initScrollMask(playerInfos);
      this._setPressEvent();
      this._addUnits(playerInfos);

      this._setScrollBar();
    }

    private void _initScrollMask(MyUnion.PlayerInfo[] playerInfos)
    {
      // Example: 6 players give a height of 456, and with _target.y at 0 the bottom is 456 > 370,
      // so swiping is enabled. 4 players give 304, and the list stays fixed.
      float unitNum = playerInfos.Length;
      _asLogAreaHeight = PLAYER_UNIT_HEIGHT * unitNum;

      if (this._getBottomY() > ROOL_AREA_BOTTOM_Y)
      {
        this._isMustSwipe = true;
      }
      else
      {
        this._isMustSwipe = false;
      }
    }

    /// <summary>
    /// Returns to the idle state by clearing the flags and all touch handlers. It then waits for
    /// the next press, or, when a press interrupted a fling, starts that press at once.
    /// </summary>
    private void _setPressEvent(bool shouldStartSwipeImmeidately = false)
    {
      this._anyPressed = false;
      this._isPressBtn = false;

      this.mc.ClearEH(LwfEvent.ENTER_FRAME);

      this._btn.ClearEH(LwfButtonEvent.PRESS);
      this._btn.ClearEH(LwfButtonEvent.RELEASE);
      this._btn.ClearEH(LwfButtonEvent.ROLL_OUT);

      if (shouldStartSwipeImmeidately)
      {
        this._onPressAll();
      }
      else
      {
        this._btn.AddEH(LwfButtonEvent.PRESS, () => { this._onPressAll(); });
      }
    }

    private void _addUnits(MyUnion.PlayerInfo[] playerInfos)
    {
      int length = playerInfos.Length;
      for (int i = 0; i < length; i++)
      {
        MyUnion.PlayerInfo playerInfo = playerInfos[i];
        // The callback builds the row, places it at 76 * i and stores it in slot i of _unitArr.
        _target.AttachMovie("_unionDetail__down__unit_unit", "unit" + i, -1, false, null, (LWF.Movie m) =>
        {
          UnitUnionDetail unit = new UnitUnionDetail(m);

          unit.init(playerInfo);
          unit.setY(PLAYER_UNIT_HEIGHT * i);

          _unitArr[i] = unit;
        }, null);

        if (playerInfo.isMe)
        {
          // Places the viewer's marker in proportion along the bar. With 10 players and the viewer
          // at index 5, y = 370 / 10 * 5 = 185.
          _scrollPlayerPos.y = ROOL_AREA_BOTTOM_Y / playerInfos.Length * i;
        }
      }
    }

    /// <summary>
    /// Both sample points start at the press position and time, so the first fling speed is 0 until
    /// new samples arrive. PRESS is removed so a second press cannot restart the gesture.
    /// </summary>
    private void _onPressAll()
    {
      _nowUnit = null;

      _firstX = touchX;
      _firstY = touchY;

      _t0 = _t1 = Time.time;
      _pX0 = _pX1 = _firstX;
      _pY0 = _pY1 = _firstY;

      _beforeY = _firstY;

      this._setMoveEvent();

      this._btn.ClearEH(LwfButtonEvent.PRESS);
    }

    private void _setMoveEvent()
    {
      this._btn.AddEH(LwfButtonEvent.RELEASE, () => { this._endPress(); });
      this._btn.AddEH(LwfButtonEvent.ROLL_OUT, () => { this._endPress(); });

      // When the list cannot scroll, no per-frame handler is added, and a row tap is decided only
      // on release in _endPress.
      if (this._isMustSwipe)
      {
        this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
        {
          float x = touchX;
          float y = touchY;

          float t = Time.time;
          // While _t0 is nonzero the gesture is undecided, and _updateSwipe runs every frame.
          // Afterwards it runs only when the touch moved or 0.3s have passed since the last
          // sample, and the samples are shifted first.
          if (_t0 != 0)
          {
            this._updateSwipe();
          }
          else if (_pX1 != x || _pY1 != y || t - _t1 > 0.3f)
          {
            _t1 = t;
            _pX0 = _pX1;
            _pX1 = x;
            _pY0 = _pY1;
            _pY1 = y;
            this._updateSwipe();
          }
        });
      }
    }

    private void _updateSwipe()
    {
      float x = touchX;
      float y = touchY;

      // An undecided gesture that stays under the drag threshold for more than 0.3s becomes a row
      // press, checked through _checkBtnPush. One under the threshold and younger just waits, and
      // one beyond the threshold becomes a drag.
      if (_t0 != 0)
      {
        var v = new Vector2(x - _firstX, y - _firstY);
        float distance = v.magnitude;
        if (distance < ScreenParameters.DragStartThreshold)
        {
          if (Time.time - _t0 > 0.3f)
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

      // Once a row is pressed, y is pinned to _beforeY, so the list stops scrolling.
      if (_anyPressed)
      {
        y = _beforeY;
      }

      float movePower = y - _beforeY;

      //y座標の更新
      float top = this._getTopY();
      float bottom = this._getBottomY();
      // Clamp example: with top at 10 and a move of +8, the sum exceeds 13.65, so the move becomes
      // 3.65.
      if (top + movePower > ROOL_AREA_UP_Y)
      {
        movePower = ROOL_AREA_UP_Y - top;
      }
      else if (bottom + movePower < ROOL_AREA_BOTTOM_Y)
      {
        movePower = ROOL_AREA_BOTTOM_Y - bottom;
      }
      _target.y += movePower;
      _beforeY = y;

      this._setScrollBar();
      this._paperEdge.setMove(movePower);

      // Drops the pressed row if the latest sample has left its bounds.
      this._checkBtnPushing();
    }
    
    /// <summary>
    /// Hit-tests the press start point against each row's button rectangle, shifted by
    /// RELATIVE_ROOL_Y and the scroll offset. The first hit becomes _nowUnit and fires OnTap.
    /// </summary>
    private void _checkBtnPush()
    {
      int length = _unitArr.Length;
      for (int i = 0; i < length; i++)
      {
        UnitUnionDetail unit = _unitArr[i];
        SizeData btnSize = unit.getBtnSize();
        float minX = btnSize.getMinX();
        float maxX = btnSize.getMaxX();
        float minY = btnSize.getMinY() + RELATIVE_ROOL_Y + _target.y;
        float maxY = btnSize.getMaxY() + RELATIVE_ROOL_Y + _target.y;

        if (_firstX >= minX && _firstX <= maxX && _firstY >= minY && _firstY <= maxY)
        {
          this._nowUnit = unit;
          this._isPressBtn = true;
          this._anyPressed = true;
          this.OnTap();
          break;
        }
      }
    }

    private void _checkBtnPushing()
    {
      if (_nowUnit == null)
      {
        return;
      }

      SizeData btnSize = _nowUnit.getBtnSize();
      float minX = btnSize.getMinX();
      float maxX = btnSize.getMaxX();
      float minY = btnSize.getMinY() + RELATIVE_ROOL_Y + _target.y;
      float maxY = btnSize.getMaxY() + RELATIVE_ROOL_Y + _target.y;

      // Tests the latest sample (_pX1, _pY1), not the live touch position.
      if (!(_pX1 >= minX && _pX1 <= maxX && _pY1 >= minY && _pY1 <= maxY))
      {
        this._isPressBtn = false;
        this._nowUnit = null;
      }
    }

    private void _endPress()
    {
      float x = touchX;
      float y = touchY;

      // A release while the gesture is still undecided and within the drag threshold counts as a
      // tap, so the rows are hit-tested here.
      if (_t0 != 0)
      {
        var v = new Vector2(x - _firstX, y - _firstY);
        float distance = v.magnitude;
        if (distance < ScreenParameters.DragStartThreshold)
        {
          _checkBtnPush();
          _checkBtnPushing();
        }
        _t0 = 0;
      }

      this._clearOnPressEvent();

      // The menu opens only if a row was selected and the release y lies within 1 unit of the
      // press y.
      float pressMove = _firstY - y;
      bool flag = false;

      if (this._isPressBtn && pressMove < 1 && pressMove > -1)
      {
        flag = true;
        this._onPressBtn();
      }

      if (!flag)
      {
        if (this._isMustSwipe)
        {
          // The fling speed is the y difference of the last two samples. Under 1 in magnitude,
          // touch is simply re-armed. Otherwise the list keeps moving each frame, and a new press
          // ends the fling and starts a gesture at once.
          _movePower = _pY1 - _pY0;
          if (_movePower < 1 && _movePower > -1)
          {
            this._setPressEvent();
          }
          else
          {
            this._btn.AddEH(LwfButtonEvent.PRESS, () => { this._setPressEvent(true); });

            this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
            {
              this._lastMoveSwipe();
            });
          }
        }
        else
        {
          _movePower = 0;
          this._setPressEvent();
        }
      }
    }

    private void _lastMoveSwipe()
    {
      // The fling decays by 20% per frame, so a speed of 10 falls below 1 on the eleventh frame.
      // Reaching a scroll limit also ends it early.
      _movePower *= 0.8f;
      if (_movePower < 1 && _movePower > -1)
      {
        this._setPressEvent();
      }
      else
      {
        float moveY = _movePower;
        //y座標の更新
        float top = this._getTopY();
        float bottom = this._getBottomY();
        if (top + moveY > ROOL_AREA_UP_Y)
        {
          moveY = ROOL_AREA_UP_Y - top;
          this._setPressEvent();
        }
        else if (bottom + moveY < ROOL_AREA_BOTTOM_Y)
        {
          moveY = ROOL_AREA_BOTTOM_Y - bottom;
          this._setPressEvent();
        }
        _target.y += moveY;
        this._setScrollBar();
        this._paperEdge.setMove(moveY);
      }
    }

    private float _getBottomY()
    {
      // Uses the height fixed in _initScrollMask, not the current row count.
      return _target.y + _asLogAreaHeight;
    }

    private float _getTopY()
    {
      return _target.y;
    }

    private void _onPressBtn()
    {
      // Highlights the row and attaches two movies: a catcher button that closes the menu when
      // pressed, and the player menu variant for the viewer's member type.
      this._nowUnit.showFlash();

      this.mc.AttachMovie(LINKAGE_BTN_MC, "btnMc", -1, false, null, (Movie m) =>
      {
        this._createDeleteMenuBtn(m);
      }, null);

      this.mc.AttachMovie(_getLinkagePlayerMenu(_playerMemberType), "playerMenu", -1, false, null, (Movie m) =>
      {
        this._createPlayerMenu(m);
      }, null);
    }

    private void _createDeleteMenuBtn(LWF.Movie mc)
    {
      this._btnMenuMc = mc;
      _btnMenuMc.y = -50.0f;
      this._btnDeleteMenu = ButtonSearcher.search(_btnMenuMc, "scroll_pane_btn");
      // Shifts the catcher by minus half the screen size and scales it by _width and _height over
      // _btn's size, so it spans the area given to the constructor.
      _btnMenuMc.x = -_width / 2f;
      _btnMenuMc.y = -_height / 2f;
      _btnMenuMc.scaleX = _width / _btn.width;
      _btnMenuMc.scaleY = _height / _btn.height;

      this._btnDeleteMenu.AddEH(LwfButtonEvent.PRESS, () =>
          {
            this._hidePlayerMenu();
            this._setPressEvent();
          });
    }

    private void _createPlayerMenu(LWF.Movie mc)
    {
      this._playerMenu = new PlayerMenuUnionDetail(mc);
      // Each handler returns early once _btnDeleteMenu is null, i.e. after the menu has begun
      // closing. Otherwise it closes the menu, re-arms touch and dispatches the event with the
      // selected row's PlayerInfo.
      this._playerMenu.AddEH(
        PlayerMenuUnionDetail.VISIT,
        () =>
        {
          if (_btnDeleteMenu == null)
          {
            return;
          }
          this._hidePlayerMenu();
          this._setPressEvent();
          DispatchEventE(new object[] { UnionDetailEvent.PUSH_PLAYER_VISIT, _nowUnit.getPlayerInfo() });
        }
      );
      this._playerMenu.AddEH(
        PlayerMenuUnionDetail.APPOINT,
        () =>
        {
          if (_btnDeleteMenu == null)
          {
            return;
          }
          this._hidePlayerMenu();
          this._setPressEvent();
          DispatchEventE(new object[] { UnionDetailEvent.PUSH_PLAYER_APPOINT, _nowUnit.getPlayerInfo() });
        }
      );
      this._playerMenu.AddEH(
        PlayerMenuUnionDetail.DEMOTION,
        () =>
        {
          if (_btnDeleteMenu == null)
          {
            return;
          }
          this._hidePlayerMenu();
          this._setPressEvent();
          DispatchEventE(new object[] { UnionDetailEvent.PUSH_PLAYER_DEMOTION, _nowUnit.getPlayerInfo() });
        }
      );
      this._playerMenu.AddEH(
        PlayerMenuUnionDetail.EXCLUDE,
        () =>
        {
          if (_btnDeleteMenu == null)
          {
            return;
          }
          this._hidePlayerMenu();
          this._setPressEvent();
          DispatchEventE(new object[] { UnionDetailEvent.PUSH_PLAYER_EXCLUDE, _nowUnit.getPlayerInfo() });
        }
      );
      this._playerMenu.init(_nowUnit.getName(), _playerMemberType);
      this._playerMenu.setX(PLAYER_MENU_X);
      // The menu sits 150 above the row's on-screen y and is clamped. A row at 300 with _target.y
      // at -100 gives 50. That stays 50 for memberType 0 or 1, but becomes -50 for other types.
      float targetY = (_nowUnit.getY() + _target.y - 150);
      targetY = targetY >= _getPlayerMenuMaxY(_playerMemberType) ? _getPlayerMenuMaxY(_playerMemberType) : targetY;
      targetY = targetY <= _getPlayerMenuMinY() ? _getPlayerMenuMinY() : targetY;
      this._playerMenu.setY(targetY);
    }
    private float _getPlayerMenuMinY()
    {
      return -110;
    }
    /// <summary>
    /// Only the raw values 0 and 1 get higher caps; any other member type is capped at -50.
    /// </summary>
    private float _getPlayerMenuMaxY(float memberType)
    {
      if (memberType == 0)
      {
        return 120;
      }
      else if (memberType == 1)
      {
        return 60;
      }
      else
      {
        return -50;
      }
    }
    private void _setScrollBar()
    {
      //表示がスクロールバー全体に対してどの位置にあるか
      float area = ROOL_AREA_BOTTOM_Y - ROOL_AREA_UP_Y;
      float player = _unitArr.Length * PLAYER_UNIT_HEIGHT;
      float betweenRouleArea = ROOL_AREA_UP_Y;
      float playerY = _target.y;
      _scrollBar.setScroll(area, player, betweenRouleArea, playerY);
    }

    private string _getLinkagePlayerMenu(int memberType)
    {
      switch (memberType)
      {
        case MyUnion.PlayerInfo.MEMBER_TYPE_MEMBER:
          return LINKAGE_PLAYER_MENU_MEMBER;
        case MyUnion.PlayerInfo.MEMBER_TYPE_ELDER:
          return LINKAGE_PLAYER_MENU_ELDER;
        case MyUnion.PlayerInfo.MEMBER_TYPE_LEADER:
          return LINKAGE_PLAYER_MENU_LEADER;
        default:
          // Unknown member types fall back to the elder menu.
          return LINKAGE_PLAYER_MENU_ELDER;
      }
    }

    private void _hidePlayerMenu()
    {
      this._nowUnit.hideFlash();
      // Clears all touch handlers so the callers can re-arm them. The catcher is detached at once,
      // while the menu fades over a tween of duration 5 before it is disposed.
      this._clearOnPressEvent();
      this._btnDeleteMenu.ClearEH(LwfButtonEvent.PRESS);

      this.mc.DetachMovie("btnMc");
      this._btnDeleteMenu = null;
      this._btnMenuMc = null;
      if (this._playerMenu != null)
      {
        this._playerMenu.AddTween().
          Alpha(0).
          Duration(5).
          OnComplete((LWF.Movie m)=>
          {
            this._onHidePlayerMenu();
          }).
          Start();
      }
    }

    private void _onHidePlayerMenu()
    {
      this._playerMenu.ClearEH(PlayerMenuUnionDetail.APPOINT);
      this._playerMenu.ClearEH(PlayerMenuUnionDetail.VISIT);

      this._playerMenu.finalize();
      this.mc.DetachMovie("playerMenu");
      this._playerMenu = null;
    }

    private void _clearOnPressEvent()
    {
      this._btn.ClearEH(LwfButtonEvent.PRESS);
      this._btn.ClearEH(LwfButtonEvent.RELEASE);
      this._btn.ClearEH(LwfButtonEvent.ROLL_OUT);
      this.mc.ClearEH(LwfEvent.ENTER_FRAME);
    }

    public override void finalize()
    {
      // Clears handlers before releasing the parts. Rows, the catcher and the player menu are
      // released only if present, because the menu may be open or still closing.
      this.mc.ClearEH(LwfEvent.ENTER_FRAME);

      this._btn.ClearEH(LwfButtonEvent.PRESS);
      this._btn.ClearEH(LwfButtonEvent.RELEASE);
      this._btn.ClearEH(LwfButtonEvent.ROLL_OUT);

      this._btnEdit.ClearEH(LwfButtonEvent.RELEASE);
      this._btnEdit.ClearEH(LwfButtonEvent.ROLL_OUT);
      this._btnEdit.finalize();
      this._btnEdit = null;

      this._btnExit.ClearEH(LwfButtonEvent.RELEASE);
      this._btnExit.ClearEH(LwfButtonEvent.ROLL_OUT);
      this._btnExit.finalize();
      this._btnExit = null;
      this._headerUnion.finalize();
      this._headerUnion = null;
      this._target = null;
      this._scrollMaskSet.Stop();
      this._scrollMaskSet = null;
      this._btn = null;
      this._paperEdge.finalize();
      this._paperEdge = null;
      this._scrollBar.finalize();
      this._scrollBar = null;
      this._targetFlag.DetachLWFObject("flag");
      this._targetFlag = null;

      int length = _unitArr.Length;
      for (int i = 0; i < length; i++)
      {
        if (_unitArr[i] != null)
        {
          _unitArr[i].finalize();
          _unitArr[i] = null;
        }
      }

      if (this._btnDeleteMenu != null)
      {
        this._btnDeleteMenu.ClearEH(LwfButtonEvent.PRESS);
        this._btnDeleteMenu = null;
      }

      if (this._btnMenuMc != null)
      {
        this._btnMenuMc.Stop();
        this._btnMenuMc = null;
      }

      if (_playerMenu != null)
      {
        this._playerMenu.finalize();
        this._playerMenu = null;
      }
      this._nowUnit = null;

      base.finalize();
    }
  }
}
