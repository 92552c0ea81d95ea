/*
 * Shows the friend list as a vertical scrolling column of rows inside a mask, and reuses a small
 * pool of row views as they scroll out of sight and back in. init attaches a banner and calls
 * showUnion, which builds up to VISIBLE_NUM rows, measures the total content height and arms a
 * press handler on the transparent base button. A press starts a swipe: the touch is hit-tested
 * against the rows, a per-frame handler drags _target within its clamp range and updates the paper
 * edge and scroll bar, and release either opens the player menu for a tapped row or hands off to a
 * decaying inertia scroll. These phases pass control to each other by clearing and adding PRESS,
 * RELEASE, ROLL_OUT and ENTER_FRAME handlers, and the phase code shares the touch-tracking fields.
 * The player menu dispatches VISIT, UNION or UNION_INVITE with the pressed row's player or union
 * id.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    // スクロールのフレンドリスト画面
    internal class ScrollListFriendList : ViewBase
    {
        // スクロールのマスク
        private Movie _scrollMaskSet;

        // キャラ達の集合体のターゲット
        private Movie _target;

        // バナーのターゲット
        private Movie _targetBanner;

        // キャラ情報
        private ListEx<FriendListUserData> _userDataArr;

        // 現在の押したキャラ
        private ScrollUnitFriendList _nowUnit;

        // 用紙の端
        private PaperEdgeRow _paperEdge;

        // スクロールのバー
        private ScrollBarRow _scrollBar;

        // メニュー
        private MenuFriendList _menu;

        // 透明のボタン
        private Button _btnBase;

        // メニューのボタンMC
        private Movie _btnMenuMc;

        // 削除メニューのボタン
        private Button _btnDeleteMenu;

        // 表示中のキャラ
        private ListEx<ScrollUnitFriendList> _visibleUnitList;

        // 用意するキャラ
        private ListEx<ScrollUnitFriendList> _restUnitList;

        // ボタンの高さ
        private float _btnsH;

        // 全てのボタンの高さ
        private float _allBtnH;

        // スワイプOnの最初の位置
        private float _firstX;
        private float _firstY;

        // スワイプで1フレーム前の位置
        private float _beforeY;

        // スワイプで1フレーム前のターゲット位置
        private float _beforeTargetY;

        // スワイプの慣性の力
        private float _movePower;

        // 押してるボタンがあるか
        private bool _isPressBtn;

        // スワイプが必須か
        private bool _isMustSwipe;

        // セットされた横幅
        private float _width;

        // セットされた縦幅
        private float _height;

        // タブレットか
        private bool _isTablet;

        // 自分のユニオンID
        private ulong _myUnionId;

        // ユニオンに招待できるか
        private bool _canInviteToUnion;

        // タッチ開始時刻
        private float _t0;

        // 最後にタッチ位置を記録した時刻
        private float _t1;

        // 直近2回のタッチ位置
        private float _pX0;
        /// <summary>
        /// _pX0/_pY0 is the touch sample before the latest one and _pX1/_pY1 is the latest.
        /// _endSwipe uses their Y difference as the fling speed.
        /// </summary>
        private float _pY0;
        private float _pX1;
        private float _pY1;

        // 余白（上限）
        private float VISIBLE_NUM = 7f;
        /// <summary>
        /// A row counts as on screen while its Y plus _target.y plus _pointPlusY lies strictly
        /// between VISIBLE_MIN and VISIBLE_MAX.
        /// </summary>
        private float VISIBLE_MAX = 530f;
        private float VISIBLE_MIN = -53f;
        /// <summary>
        /// Rest position of _target at the top of the list, and the upper clamp for scrolling.
        /// </summary>
        private float TARGET_Y = 16.65f;

        // 表示エリアの高さ
        private float SHOW_AREA_H = 370f;

        // プレイヤーメニューのX位置
        private float PLAYER_MENU_X = 130f;

        // １キャラの高さ
        private float UNIT_SIZE = 77f;

        // キャラ認識要のずれ
        private float _pointPlusX = 80f;
        /// <summary>
        /// _pointPlusX and _pointPlusY map between touch coordinates and _target coordinates. Every
        /// hit test and every visibility check adds or subtracts them.
        /// </summary>
        private float _pointPlusY = 61f;

        public ScrollListFriendList(Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
            _target = _scrollMaskSet.SearchMovieInstance("target");
            _targetBanner = this.mc.SearchMovieInstance("targetBanner");
            // Scroll-edge effect, driven each frame by the change in _target.y.
            _paperEdge = new PaperEdgeRow(_scrollMaskSet.SearchMovieInstance("paperEdge"), new ListEx<float>() { 228f, 228f, 228f, 228f }, new ListEx<float>() { 228f, 228f, 228f, 228f }, 912f);

            // Scroll bar, updated with the visible height, the total content height and _target.y.
            _scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar"), 368f, 10f);
            _btnBase = ButtonSearcher.search(this.mc, "btnBase");
            _width = width;
            _height = height;
            _isTablet = isTablet;
        }

        // 認知するユニット
        private string LINKAGE_BTN_MC = "_common__btn_btnMc";

        // 単位ユニット
        private string LINKAGE_UNIT = "_friendList__up__unit_unit";

        // プレイヤーメニュー
        private string LINKAGE_PLAYER_MENU_MEMBER = "_friendList__up__playerMenu_playerMenu";

        // イベント

        // よく見る
        public static string VISIT = "visit_FriendList";

        // ユニオン
        public static string UNION = "union_FriendList";

        // ユニオン招待
        public static string UNION_INVITE = "unionInvite_FriendList";


        /// <summary>
        /// The banner linkage name is built from bannerName. The union id and invite flag are
        /// stored before showUnion because _createPlayerMenu reads them later.
        /// </summary>
        public void init(ListEx<FriendListUserData> userDataArr, string bannerName, ulong myUnionId, bool canInviteToUnion)
        {
            _attachLWF(_targetBanner, "noticeBanner_s.inviteCampaign" + bannerName, "noticeBanner_s.inviteCampaign" + bannerName);
            _myUnionId = myUnionId;
            _canInviteToUnion = canInviteToUnion;
            
            showUnion(userDataArr);
        }

        // ユニオンの人の表示
        public void showUnion(ListEx<FriendListUserData> userDataArr)
        {
            // The data list is kept so recycled rows can be filled by index as the list scrolls.
            _userDataArr = userDataArr;
            
            // Releases the rows from any earlier call before new lists are made; on the first call
            // there is nothing to release.
            _removeVisibleUnitList();
            
            // Each rebuild starts scrolled to the top.
            _target.y = TARGET_Y;
            ScrollListFriendList self = this;
            _visibleUnitList = new ListEx<ScrollUnitFriendList>();
            _restUnitList = new ListEx<ScrollUnitFriendList>();

            int unitNum = userDataArr.Length;
            // At most VISIBLE_NUM (7) rows are ever created. Longer lists are shown by recycling
            // these rows through _restUnitList.
            for (int i = 0; i < VISIBLE_NUM; i++)
            {
                if (i >= unitNum)
                {
                    break;
                }

                FriendListUserData userData = userDataArr[i];
                
                // Row i sits at 10 + 77·i. For the first seven rows that gives 10 to 472, which
                // lies inside the (-53, 530) range.
                float unitHeight = _getHeight(i);

                // 余白内ならば
                if (VISIBLE_MAX > unitHeight && unitHeight > VISIBLE_MIN)
                {
                    // Each row movie is named "unit" + i. _removeVisibleUnitList detaches rows by
                    // these names.
                    _target.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, (movie) =>
                    {
                        ScrollUnitFriendList unit = new ScrollUnitFriendList(movie);
                        unit.init(userData, i);
                        unit.setY(unitHeight);
                        unit.setX(3);
                        _visibleUnitList.Add(unit);

                        // 位置に応じて徐々に上から出す
                        int inAnimeFrame = (i <= 5) ? i : 5;
                        unit.setAlpha(0);
                        // Fades in with a delay of twice the row index, capped at row 5, so the
                        // rows appear one after another from the top with a delay of at most 10.
                        unit.AddTween().Alpha(1).Duration(5).Delay((int) (inAnimeFrame * 2)).Start();
                    });
                }
            }
            
            // The content height is measured for all users, not just the rows created. For
            // example, 5 users give 10 + 77·5 = 395.
            self._onSetUnit(_getHeight(unitNum));
        }

        // 高さ取得
        private float _getHeight(int index)
        {
            // Top Y of row index; _getHeight(count) is also used as the total content height.
            return 10 + UNIT_SIZE * index;
        }

        // キャラが設置された時の処理
        private void _onSetUnit(float btnH)
        {
            _allBtnH = btnH;
            
            // Scrolling is needed only when the content is taller than the 370 visible area. With
            // 395, _btnsH = 395 − 370 − 16.65 = 8.35, so _target.y is clamped to [-8.35, 16.65].
            // With 4 users, 318 fits and no scrolling happens.
            if (btnH > SHOW_AREA_H)
            {
                _isMustSwipe = true;
                _btnsH = btnH - SHOW_AREA_H - TARGET_Y;
            }
            else
            {
                _isMustSwipe = false;
            }
            
            // Scroll bar is reset to the top position.
            _scrollBar.setScroll(SHOW_AREA_H, btnH, TARGET_Y, TARGET_Y);

            // スワイプ開始（最初の１回）
            _setSwipe(false);
        }
        
        // 表示中キャラの取り外し
        private void _removeVisibleUnitList()
        {
            // Null only before the first showUnion.
            if (_visibleUnitList == null)
            {
                return;
            }

            // Both the shown rows and the spare rows are finalized, since every created row lives
            // in exactly one of the two lists.
            int len = _visibleUnitList.Length;
            for (int i = 0; i < len; i++)
            {
                ScrollUnitFriendList unit = _visibleUnitList[i];
                unit.finalize();
                unit = null;
            }
            int restLen = _restUnitList.Length;
            for (int i = 0; i < restLen; i++)
            {
                _restUnitList[i].finalize();
            }
            // Rows are only moved between the two lists and never created again, so together they
            // hold all rows made in showUnion, named unit0 up to unit(len+restLen−1).
            for (int i = 0; i < len + restLen; i++)
            {
                _target.DetachMovie("unit" + i);
            }
        }

        // スワイプの準備
        private void _setSwipe(bool shouldStartSwipeImmeidately = false)
        {
            ScrollListFriendList self = this;
            _isPressBtn = false;

            // true is used when a press interrupts the inertia scroll, so the swipe starts at once
            // instead of waiting for another press. false re-arms the PRESS handler, clearing
            // first so only one is registered.
            if (shouldStartSwipeImmeidately)
            {
                self._startSwipe();
                
            }
            else
            {
                _btnBase.ClearEH(LwfButtonEvent.PRESS);
                _btnBase.AddEH(LwfButtonEvent.PRESS, () =>
                {
                    // スワイプ開始
                    self._startSwipe();
                });
            }
        }

        // スワイプ開始
        private void _startSwipe()
        {
            // マウスの座標取得の仕様
            setMultiResolutionDiff(513 - MathEx.Floor(_width / 2f), 320 - MathEx.Floor(_height / 2f));
            // Both calls come before touchX and touchY are read below, so the first position is
            // taken in the adjusted coordinates.
            initTouchScale();
            
            // 押してるのタッチボード解除
            _btnBase.ClearEH(LwfButtonEvent.PRESS);

            // The press is cleared before the swipe begins so that a second press does not start
            // another swipe over this one.
            _nowUnit = null;

            // The start point seeds both touch samples and _beforeY. A non-zero _t0 marks the "tap
            // or drag not yet decided" phase.
            _firstX = touchX;
            _firstY = touchY;
            _t0 = _t1 = Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeY = _firstY;
            // The drag applies the change in touch Y to _target.y, starting from this value.
            _beforeTargetY = _target.y;

            // ボタンを押したか判定
            _checkBtnPush();

            ScrollListFriendList self = this;
            // Releasing or sliding off the base button both end the swipe.
            _btnBase.AddEH(LwfButtonEvent.RELEASE, () =>
            {
                self._endSwipe();
            });
            // Without a per-frame handler, a list that cannot scroll decides taps only in
            // _endSwipe.
            _btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () =>
            {
                self._endSwipe();
            });

            // スワイプ可能ならば
            if (_isMustSwipe)
            {
                // フレーム毎に、スワイプの操作をするイベント
                mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    // While the tap-or-drag choice is still open, _checkSwipe runs every frame.
                    // After that, a new sample is taken only when the touch has moved or 0.3 s
                    // have passed since the last sample, so the fling speed reflects real
                    // movement.
                    float posX = touchX;
                    float posY = touchY;
                    float time = Time.time;

                    // タップかドラッグかの判定中ならば
                    if (_t0 != 0f)
                    {
                        // スワイプの位置取得
                        self._checkSwipe();
                    }
                    else if (_pX1 != posX || _pY1 != posY || time - _t1 > 0.3f)
                    {
                        // 直近2回のタッチ位置を記録
                        _t1 = time;
                        // The latest sample moves back into the previous slot, so _pY1 − _pY0 is
                        // the most recent change in Y.
                        _pX0 = _pX1;
                        _pX1 = posX;
                        _pY0 = _pY1;
                        _pY1 = posY;

                        // スワイプの位置取得
                        self._checkSwipe();
                    }
                });
            }
        }

        // ボタンを押したか判定
        private void _checkBtnPush()
        {
            // ユニット毎に繰り返し
            int unitNum = _visibleUnitList.Length;
            // The first row whose button area contains the start point wins. The point is turned
            // into _target coordinates by removing the scroll offset and _pointPlusX/_pointPlusY.
            for (int i = 0; i < unitNum; i++)
            {
                ScrollUnitFriendList unit = _visibleUnitList[i];
                SizeData btnSize = unit.getBtnSize();
                // Rows are laid out at x 3 with _target's offset removed, so the test is done in
                // the same space as getBtnSize.
                if (btnSize.isContain(_firstX - _target.x - _pointPlusX, _firstY - _target.y - _pointPlusY))
                {
                    _nowUnit = unit;
                    _isPressBtn = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Called each frame during a drag: first settles tap versus drag, then scrolls, clamps and
        /// updates the effects, the press state and the row recycling.
        /// </summary>
        private void _checkSwipe()
        {
            float posX = touchX;
            float posY = touchY;

            // タップかドラッグかの判定中ならば
            if (_t0 != 0f)
            {
                // Distance of the current touch from the start point.
                Vector2 diff = new Vector2(posX - _firstX, posY - _firstY);
                float distance = diff.magnitude;
                // Inside the drag threshold, holding longer than 0.3 s turns the touch into a long
                // press and redoes the hit test. A shorter hold returns without scrolling, so
                // small jitter does not move the list.
                if (distance < ScreenParameters.DragStartThreshold)
                {
                    // 長押しならばボタン判定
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
                    // Moving past the threshold makes it a drag. The first scroll step then
                    // includes all movement since the start, because _beforeY still holds the
                    // start Y.
                    _t0 = 0f;
                }
            }

            // ユニットのスクロールのマスクターゲットの位置計算
			float moveY = _isMustSwipe ? _beforeY - posY : 0;
            // Content follows the finger. If _beforeY is 300 and touch Y is 280, moveY is 20 and
            // _target.y drops by 20.
            _target.y -= moveY;
            // Clamped between -_btnsH (bottom) and TARGET_Y (top).
            if (_target.y < -_btnsH)
            {
                _target.y = -_btnsH;
            }
            else if (_target.y > TARGET_Y)
            {
                _target.y = TARGET_Y;
            }

            // Per-step change of _target.y drives the paper-edge effect.
            float velocityY = _target.y - _beforeTargetY;
            _paperEdge.setMove(velocityY);
            
            _scrollBar.setScroll(SHOW_AREA_H, _allBtnH, TARGET_Y, _target.y);
            
            // Both previous values are stored only after the clamp, so the next step measures from
            // where the content really is.
            _beforeY = posY;
            _beforeTargetY = _target.y;

            // Dragging off the pressed row cancels its press, and rows that scroll out are
            // recycled.
            _checkBtnPushing();
            
            _checkShowcaseVisible();
            
        }
        
        // どのインデックスが上位置にあるかを取得
        private int _getTopIndex()
        {
            // With _target.y at -200: (200 − 61 + 30) / 77 ≈ 2.19, giving row 2. Negative results
            // are clamped to 0.
            int index = MathEx.Floor((-_target.y - _pointPlusY + 30) / UNIT_SIZE);
            return (index >= 0) ? index : 0;
        }

        // 現在のキャラと表示範囲と比べて、表示範囲外のユニットを使いまわす
        private void _checkShowcaseVisible()
        {
            // Rows that left the visible range are moved to the spare list first, so they can be
            // reused in this same pass.
            _checkVisibleUnitList();

            // 用意中ユニットが無い場合はおわる
            if (_restUnitList.Length == 0)
            {
                return;
            }

            // The seven slots from topIndex downward are checked, and each empty slot that has
            // data behind it gets a spare row.
            int topIndex = _getTopIndex();
            ListEx<bool> checkList = _getCheckList(topIndex);
            for (int i = 0; i < VISIBLE_NUM; i++)
            {
                int index = i + topIndex;
                if (!checkList[i] && _userDataArr.Length > index)
                {
                    // キャラを表示
                    _setRestUnit(index);
                }
            }
        }

        // 上位置から現在の表示中のキャラのリストのインデックスを作る
        private ListEx<bool> _getCheckList(int topIndex)
        {
            // One flag per slot, true when a shown row already holds that data index.
            ListEx<bool> checkList = new ListEx<bool>();
            for (int i = 0; i < VISIBLE_NUM; i++)
            {
                checkList.Add(false);
            }
            int len = _visibleUnitList.Length;
            for (int i = len - 1; i >= 0; i--)
            {
                ScrollUnitFriendList unit = _visibleUnitList[i];
                // Rows whose index lies outside topIndex up to topIndex+6 mark no slot.
                int checkIndex = unit.getIndex() - topIndex;
                if (checkIndex >= 0 && checkIndex < VISIBLE_NUM)
                {
                    // 差し替える候補にリストアップ
                    checkList[checkIndex] = true;
                }

                if (i == 0)
                {
                    break;
                }
            }
            return checkList;
        }

        // 表示中のキャラが表示範囲外かチェックし、表示範囲外だったら用意中のキャラに移動する
        private void _checkVisibleUnitList()
        {
            // Walks backward so RemoveAt(i) does not shift entries that have not been checked yet.
            int len = _visibleUnitList.Length;
            for (int i = len - 1; i >= 0; i--)
            {
                ScrollUnitFriendList unit = _visibleUnitList[i];
                // Screen-side Y of the row. A row at Y 10 with _target.y at -120 gives -49 and
                // stays shown; at -125 it gives -54 and is recycled.
                float posY = unit.getY() + _target.y + _pointPlusY;

                // 表示範囲外ならば
                if (_isUnitOutY(posY))
                {
                    // 表示を無くす
                    unit.setVisible(false);
                    // Icons are detached while the row still holds its old id and icon names,
                    // before init on reuse overwrites them.
                    unit.detachTarget();
                    // 表示中ユニットのリストから消し
                    _visibleUnitList.RemoveAt(i);
                    // 用意中ユニットのリストに加え
                    _restUnitList.Add(unit);
                }

                if (i == 0)
                {
                    break;
                }
            }
        }

        // Y位置が範囲外か
        private bool _isUnitOutY(float y)
        {
            // Both bounds are exclusive on the inside, so a row exactly on either bound still
            // counts as shown.
            return (y > VISIBLE_MAX || VISIBLE_MIN > y);
        }

        // 用意中のキャラを表示
        private void _setRestUnit(int index)
        {
            // A row is taken only from the spare list; no new row movie is ever created here.
            if (_restUnitList.Length == 0)
            {
                return;
            }
            // The row is placed at the index's slot Y and refilled with that index's data, which
            // attaches its icons again.
            ScrollUnitFriendList unit = _restUnitList[0];
            unit.setVisible(true);
            unit.setY(_getHeight(index));
            unit.init(_userDataArr[index], index);
            _restUnitList.RemoveAt(0);
            _visibleUnitList.Add(unit);
        }

        // ボタンを押されているか
        private void _checkBtnPushing()
        {
            // ユニットがない場合
            if (_nowUnit == null)
            {
                return;
            }

            // ボタンを押してる間
            if (_isPressBtn)
            {
                // キャラ全体の位置取得
                SizeData userBtnSize = _nowUnit.getBtnSize();
				// The pressed row's button area is turned into touch coordinates, the reverse of
				// the transform in _checkBtnPush, and compared with the latest sampled touch.
				// Moving outside it cancels the press.
				float minX = userBtnSize.getMinX() + _target.x + _pointPlusX;
				float maxX = userBtnSize.getMaxX() + _target.x + _pointPlusX;
				float minY = userBtnSize.getMinY() + _target.y + _pointPlusY;
				float maxY = userBtnSize.getMaxY() + _target.y + _pointPlusY;
                
                // スワイプの位置が範囲外なら
                if (_pX1 < minX || _pX1 > maxX || _pY1 < minY || _pY1 > maxY)
                {
                    // プレス状態を解除
                    _isPressBtn = false;
                    _nowUnit = null;
                }
            }
        }

        /// <summary>
        /// Ends a touch: settles a pending tap, removes the drag handlers, may open the player
        /// menu, and then either re-arms for a new press or starts the inertia scroll.
        /// </summary>
        private void _endSwipe()
        {
            ScrollListFriendList self = this;
            float posX = touchX;
            float posY = touchY;

            // タップかドラッグかの判定中ならば
            if (_t0 != 0f)
            {
                // Reached when the touch ended before a drag was decided, including every touch on
                // a list that cannot scroll. A release within the threshold is treated as a tap on
                // the row under the start point.
                Vector2 diff = new Vector2(posX - _firstX, posY - _firstY);
                float distance = diff.magnitude;
                if (distance < ScreenParameters.DragStartThreshold)
                {
                    _checkBtnPush();
                    _checkBtnPushing();
                }
                // Ends the tap-or-drag phase for the next touch.
                _t0 = 0f;
            }

            // フレーム毎のイベントとタッチ終了のイベントを解除
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            // Only PRESS handlers are set up again below, so no drag handler survives the release.
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            // Net vertical movement from press to release. The menu opens only when it is under 1
            // unit either way.
            float velocityY = _firstY - posY;

            if (_isPressBtn && velocityY < 1 && velocityY > -1)
            {
                _onPressBtn();
            }

            // Fling speed is the last sampled Y change, and always zero when the list cannot
            // scroll.
            _movePower = _isMustSwipe ? _pY1 - _pY0 : 0f;
            
            // No inertia when the fling is under 1 unit, when there is no scroll range, or when
            // scrolling is off; the list just waits for the next press.
            if ((_movePower < 1 && _movePower > -1) || ((_btnsH <= 0) || !_isMustSwipe))
            {
                // スワイプ開始
                _setSwipe();
            }
            else
            {
                // A press during inertia stops the coasting and starts a new swipe at once.
                _btnBase.AddEH(LwfButtonEvent.PRESS, () =>
                {
                    mc.ClearEH(LwfEvent.ENTER_FRAME);
                    _setSwipe(true);
                });
                
                // Coasting runs each frame until _lastMoveSwipe stops it.
                mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    // スワイプの余震
                    self._lastMoveSwipe();
                });
            }
        }

        // 最後の慣性で動かす
        private void _lastMoveSwipe()
        {
            // Speed decays by 0.8 each frame. Starting at 10, it moves 8, 6.4, 5.12 … and stops on
            // the 11th frame at about 0.86, about 36.6 units in total.
            _movePower *= 0.8f;
            _target.y += _movePower;
            // Stopping re-arms a plain press, which replaces the interrupt handler from _endSwipe
            // because _setSwipe clears PRESS first.
            if (_movePower < 1 && _movePower > -1)
            {
                mc.ClearEH(LwfEvent.ENTER_FRAME);

                // スワイプ開始（最初の１回）
                _setSwipe();
            }

            // Hitting either clamp also stops coasting. If this happens on the same frame as the
            // speed check, _setSwipe runs twice, and each run still leaves a single PRESS handler.
            if (_target.y < -_btnsH)
            {
                _target.y = -_btnsH;

                // フレーム開始停止
                mc.ClearEH(LwfEvent.ENTER_FRAME);

                // スワイプ開始
                _setSwipe();
            }
            else if (_target.y > TARGET_Y)
            {
                _target.y = TARGET_Y;

                // フレーム開始停止
                mc.ClearEH(LwfEvent.ENTER_FRAME);

                // スワイプ開始
                _setSwipe();
            }

            // Effects and recycling are updated the same way as in a drag.
            float velocityY = _target.y - _beforeTargetY;
            _paperEdge.setMove(velocityY);
            
            _scrollBar.setScroll(SHOW_AREA_H, _allBtnH, TARGET_Y, _target.y);

            _beforeTargetY = _target.y;

            _checkShowcaseVisible();
        }

        // ボタンを押した際の処理
        private void _onPressBtn()
        {
            // The row is highlighted, then an overlay button and the player menu movie are
            // attached to this view.
            OnTap();
            
            // フラッシュ開始
            _nowUnit.showFlash();

			// The overlay is named "btnMc" and the menu "playerMenu"; _hideMenu and
			// _onHidePlayerMenu detach them by these names.
			mc.AttachMovie(LINKAGE_BTN_MC, "btnMc", -1, false, null, (m) =>
			{
				_createDeleteMenuBtn(m);
			});
			
			mc.AttachMovie(LINKAGE_PLAYER_MENU_MEMBER, "playerMenu", -1, false, null, (m) =>
			{
				_createPlayerMenu(m);
			});
        }

        // 削除メニューボタンの設置
        private void _createDeleteMenuBtn(Movie mc)
        {
            // The overlay is placed half the stored size up and to the left and scaled by the
            // ratio of the stored size to the base button's size.
            _btnMenuMc = mc;
            _btnMenuMc.y = -50;
            _btnDeleteMenu = ButtonSearcher.search(_btnMenuMc, "btn");

            _btnMenuMc.x = -_width / 2;
            _btnMenuMc.y = -_height / 2;
            _btnMenuMc.scaleX = _width / _btnBase.width;
            _btnMenuMc.scaleY = _height / _btnBase.height;
            
            // Pressing the overlay closes the menu and drops the pending press.
            _btnDeleteMenu.AddEH(LwfButtonEvent.PRESS, () =>
            {
                _hideMenu();

                // 判定取りやめ
                _isPressBtn = false;
            });
        }

        // メニュー削除
        private void _hideMenu()
        {
            // Highlight and overlay are removed at once, while the menu fades out over 5 and only
            // then is finalized and detached.
            _nowUnit.hideFlash();
            _btnDeleteMenu.ClearEH(LwfButtonEvent.PRESS);
            mc.DetachMovie("btnMc");
            _btnDeleteMenu = null;
            _btnMenuMc = null;
            
            ScrollListFriendList self = this;
            if(_menu != null)
            {
                // The null check covers a close requested before the menu movie's attach callback
                // has run.
                _menu.AddTween().Alpha(0).Duration(5).OnComplete((m) =>
                 {
                     self._onHidePlayerMenu();
                 }).Start();
            }
        }
        
        // プレイヤーメニューの削除
        private void _onHidePlayerMenu()
        {
            // All three menu handlers are removed before finalize, undoing _createPlayerMenu.
            _menu.ClearEH(MenuFriendList.VISIT);
            _menu.ClearEH(MenuFriendList.UNION);
            _menu.ClearEH(MenuFriendList.INVITE);
            _menu.finalize();
            mc.DetachMovie("playerMenu");
            _menu = null;
        }


        // プレイヤーメニューの設置
        private void _createPlayerMenu(Movie mc)
        {
            // Menu actions go to _visit, _showUnion and _showUnionInvite, which all read _nowUnit,
            // so the pressed row must still be set.
            _menu = new MenuFriendList(mc);
            _menu.AddEH(MenuFriendList.VISIT, () =>
			{ 
				_visit();
			});
            _menu.AddEH(MenuFriendList.UNION, () =>
            {
                _showUnion();
            });
            _menu.AddEH(MenuFriendList.INVITE, () =>
            {
                _showUnionInvite();
            });
            // A union id above 0 counts as being in a union.
            bool hasUnion = _nowUnit.getUnionId() > 0 ? true : false;

            // 同じユニオンの人は招待できない
            bool canInvite = _canInviteToUnion && _myUnionId != _nowUnit.getUnionId();
            
            // Invite is offered only when allowed and the ids differ. Ids are compared as they
            // are, so when both are 0 invite is also off.
            _menu.init(_nowUnit.getName(), canInvite, hasUnion);
            _menu.setX(PLAYER_MENU_X);

            // メニュー位置
            float posY = _nowUnit.getY() + _target.y - 300;
            // Menu Y is the row's Y on screen minus 300, clamped to [-250, -120]. A row at Y 87
            // with _target.y 16.65 gives -196.35 and stays as is; a row at Y 10 gives -273.35 and
            // is raised to -250.
            posY = posY >= _getPlayerMenuMaxY(0) ? _getPlayerMenuMaxY(0) : posY;
            posY = posY <= _getPlayerMenuMinY() ? _getPlayerMenuMinY() : posY;
            _menu.setY(posY);
        }

        // キャラメニューバーの最小位置
        private float _getPlayerMenuMinY()
        {
            return -250;
        }

        // キャラメニューバーの最大位置
        private float _getPlayerMenuMaxY(float memberType)
        {
            return -120;
        }

        // よく見る
        private void _visit()
        {
            // Visit and invite leave the menu open; only the union action below closes it.
            DispatchEventE(VISIT, _nowUnit.getPlayerId());
        }

        // ユニオン表示
        private void _showUnion()
        {
            // The union event carries the union id, not the player id.
            DispatchEventE(UNION, _nowUnit.getUnionId());
            _hideMenu();
        }

        // ユニオン招待
        private void _showUnionInvite()
        {
            DispatchEventE(UNION_INVITE, _nowUnit.getPlayerId());
        }


        public override void finalize()
        {
            // The frame handler is stopped first so that no drag or coasting step runs on fields
            // being released.
            mc.ClearEH(LwfEvent.ENTER_FRAME);

            _scrollMaskSet = null;

            _targetBanner = null;

            // Rows are released while _target is still set, because detaching them needs it.
            _removeVisibleUnitList();
            _target = null;

            _nowUnit = null;

            _paperEdge.finalize();
            _paperEdge = null;

            _scrollBar.finalize();
            _scrollBar = null;

            if (_menu != null)
            {
                _menu.finalize();
            }
            _menu = null;

            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            _btnBase = null;
			
            _btnMenuMc = null;
            _btnDeleteMenu = null;
            
            // Base cleanup runs last, after every child and handler is gone.
            base.finalize();
        }
    }

    // スクロールのユニット
    internal class ScrollUnitFriendList : ViewBase
    {
        // ボタンのムービー
        private Movie _btnMc;

        // ボタン
        private Button _btn;

        // ユーザーアイコンのターゲット
        private Movie _targetUser;

        // リーグアイコンのターゲット
        private Movie _targetLeague;

        // フラグアイコンのターゲット
        private Movie _targetFlag;

        // 新規ユーザのマーク
        private Movie _newUserTarget;

        // トロフィーの数
        private NumDigit8 _numTrophy;

        // 現在のid
        private int _id;

        // 現在のインデックス
        private int _index;

        // ユーザーアイコンの名称
        private string _iconNameUser;

        // リーグアイコンの名称
        private string _iconNameLeague;

        // フラグアイコンの名称
        private string _iconNameFlag;
        
        // ユーザー名
        private string _userName;
        
        // ユーザーID
        private ulong _playerId;
        
        // ユニオンID
        private ulong _unionId;

        // フラッシュのリンゲージ名
        private string LINKAGE_FLASH = "_friendList__up__unit_flash";

        /// <summary>
        /// Looks up the hit button, the trophy counter and the three icon targets. The same
        /// instance is reused for different users through init.
        /// </summary>
        public ScrollUnitFriendList(Movie mc) : base(mc)
        {
            _btnMc = this.mc.SearchMovieInstance("btnMc");
            _btn = ButtonSearcher.search(_btnMc, "btn");
            _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy"));
            _targetUser = this.mc.SearchMovieInstance("targetUserIcon");
            _targetLeague = this.mc.SearchMovieInstance("targetLeagueIcon");
            _targetFlag = this.mc.SearchMovieInstance("targetFlagIcon");
            _newUserTarget = this.mc.SearchMovieInstance("mcNew");
        }

        // 初期化
        public void init(FriendListUserData userData, int index)
        {
            // _id is stored before _setIconName, because the user icon's linkage and instance
            // names are built from it.
            _playerId = userData.PlayerId;
            _unionId = userData.UnionId;
            _id = userData.Id;
            _index = index;
            // ユーザーアイコンとリーグアイコンとフラグアイコンの名称
            _setIconName(userData.IconUser, userData.IconLeague, userData.IconFlag);

            //アイコンダウンロード
            ImgDownloader.SharedInstance().DownloadImage("userIcon.default:" + _id, userData.IconUser, true);

            // プレイヤー名、ユニオン名を表示
            _setNameTxt(userData.UserName, userData.UnionName);
            _userName = userData.UserName;

            // トロフィーの数
            _setTrophyNum(userData.TrophyNum);

            // 新規ユーザのみマークを表示
            _newUserTarget.Visible = userData.IsNew;
        }
        
        // インデックスの取得
        public int getIndex()
        {
            return _index;
        }

        // 名前の取得
        public string getName()
        {
            return _userName;
        }

        // フラッシュ開始
        public void showFlash()
        {
            ScrollUnitFriendList self = this;
            // Attached under the fixed name "flash", which hideFlash detaches.
            mc.AttachMovie(LINKAGE_FLASH, "flash", -1, false, null);
        }

        // フラッシュ削除
        public void hideFlash()
        {
            // Checking first lets hideFlash be called when no flash is attached.
            if (mc["flash"] != null)
            {
                mc.DetachMovie("flash");
            }
        }
        
        public float getId()
        {
            return _id;
        }

        public ulong getPlayerId()
        {
            return _playerId;
        }

        public ulong getUnionId()
        {
            return _unionId;
        }

        // 透明のボタンの当たり判定領域取得
        public SizeData getBtnSize()
        {
            // Area in _target coordinates: the row's position plus the button movie's offset, with
            // the button's size times its movie's scale. For a row at Y 164 with the button movie
            // at offset 0, minY is 164.
            float minX = mc.x + _btnMc.x;
            float maxX = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
            float minY = mc.y + _btnMc.y;
            float maxY = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;
            SizeData btnSize = new SizeData(minX, maxX, minY, maxY);
            return btnSize;
        }
        
        // 標的とのリンクを外します。
         public void detachTarget()
        {
            // Names are rebuilt from the stored id and icon names, so they must be detached before
            // init stores new ones.
            _targetUser.DetachLWFObject("userIcon" + _id.ToString());
            _targetLeague.DetachLWFObject("iconLeague_m." + _iconNameLeague);
            _targetFlag.DetachLWFObject("flag_s." + _iconNameFlag);
        }

        // アイコンの名称設定
        private void _setIconName(string user, string league, string flag)
        {
            // Names are stored so detachTarget can rebuild the same instance names later.
            _iconNameUser = user;
            _iconNameLeague = league;
            _iconNameFlag = flag;

            // 本物のユーザーアイコン設置
            _attachLWF(_targetUser, "userIcon.default:" + _id.ToString(), "userIcon" + _id.ToString());

            // リーグアイコン設置
            _attachLWF(_targetLeague, "iconLeague_m." + league, "iconLeague_m." + league);

            // フラグが国ならば
            if (flag != null)
            {
                // With a null flag no flag icon is attached, and detachTarget's attempt to detach
                // one then finds no object.
                _attachLWF(_targetFlag, "flag_s." + flag, "flag_s." + flag);
            }
        }

        // プレイヤー名、ユニオン名を表示
        private void _setNameTxt(string userName, string unionName)
        {
            // プレイヤー名
            if (userName != null)
            {
                // Null names are shown as empty text so a recycled row does not keep the previous
                // user's text.
                mc.SetText("txtUserName", userName);
            }
            else
            {
                mc.SetText("txtUserName", "");
            }

            // ユニオン名
            if (unionName != null)
            {
                mc.SetText("txtUnionName", unionName);
            }
            else
            {
                mc.SetText("txtUnionName", "");
            }
        }

        // トロフィーの数
        private void _setTrophyNum(int trophyNum)
        {
            _numTrophy.setNum(trophyNum);
        }

        public override void finalize()
        {
            _btnMc = null;
            _btn = null;
            // detachTarget runs before the targets are cleared, since it needs them to remove the
            // icons.
            detachTarget();
            _targetUser = null;
            _targetLeague = null;
            _targetFlag = null;
            _newUserTarget = null;
            
            _numTrophy.finalize();
            _numTrophy = null;
            base.finalize();
        }
    }
}
