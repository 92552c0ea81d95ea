/*
 * Builds a vertically scrolling list of notice entries inside an LWF movie and turns touches on
 * one background button into scrolling, fling inertia and taps on entries. init attaches one unit
 * movie per NoticeData under a target clip, stacks them by a running height, sizes the scroll
 * range and arms the swipe handlers; RefreshNotices tears the units down and runs init again. A
 * press goes through _startSwipe, a per-frame _checkSwipe that decides between drag and tap, and
 * _endSwipe, which either dispatches a NoticeEvent for the tapped entry or hands off to
 * _lastMoveSwipe for decaying inertia. The press flags, _nowBtn, the touch samples and the
 * target's y are shared by these handlers, and _setSwipe puts them back to the idle state.
 */
using System;
using System.Collections.Generic;
using LWF;
using UnityEngine;
using Jalsato.Service.Susanoo.UserData;

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Event names passed as the first element of the object array given to DispatchEventE; the
    /// elements after the name differ per event and are listed at the _onPress methods below.
    /// </summary>
    internal class NoticeEvent {
        public const string SHOW_INFO = "SHOW_INFO_NoticeEvent";
        public const string ON_BANNER = "ON_BANNER_NoticeEvent";
        public const string YES = "YES_NoticeEvent";
        public const string NO = "NO_NoticeEvent";
    }

    /// <summary>
    /// Construct, then call init before any touch arrives; after finalize every reference field is
    /// null, so the instance can't be used again.
    /// </summary>
    internal class Notice : ViewBase {
        //
        // buttons
        //
        LWF.Button _btnBase;
        //
        // movieClip
        //
        Movie _scrollMaskSet;
        /// <summary>
        /// Holds every unit movie; scrolling works only by changing this clip's y, which is clamped
        /// between -_btnsH and TARGET_Y.
        /// </summary>
        Movie _target;
        /// <summary>
        /// Units in the order their attach callbacks ran; rebuilt by init and torn down by
        /// RefreshNotices and finalize.
        /// </summary>
        ListEx<UnitNotice> _btnArr;
        /// <summary>
        /// Entry whose info, banner, yes or no area is under the current press; null when the press
        /// hit nothing or slid off that area.
        /// </summary>
        UnitNotice _nowBtn;

        // 余白
        PaperEdgeRow _paperEdge;

        // スクロールバー
        ScrollBarRow _scrollBar;

        //
        // カスタムパラメータ
        //
        readonly ListEx<string> LINKAGE_UNIT_TEXT_ARR = new ListEx<string>(new List<string>(new string[]{"_notice_unitText_s","_notice_unitText_m", "_notice_unitText_l"}));
        /// <summary>
        /// Size 1, 2 and 3 pick small, medium and large from this list and from BTN_H_BANNER_ARR
        /// through the index Size - 1.
        /// </summary>
        readonly ListEx<string> LINKAGE_UNIT_BANNER_ARR = new ListEx<string>(new List<string>(new string[]{ "_notice_unitBanner_s", "_notice_unitBanner_m", "_notice_unitBanner_l" }));
        readonly string LINKAGE_UNIT_ICON = "_notice_unitIcon";
        readonly string LINKAGE_UNIT_YES_NO = "_notice_unitYesNo";
        readonly string LINKAGE_NONOTICE = "_notice_noNotice";
        /// <summary>
        /// Inner banner linkages for jalsatoWebAd entries, chosen by HeightType rather than by
        /// Size.
        /// </summary>
        const string DEFAULT_BANNER_L = "noticeBanner_l.default";
        const string DEFAULT_BANNER_M = "noticeBanner_m.default";
        const string DEFAULT_BANNER_S = "noticeBanner_s.default";
        /// <summary>
        /// Gap added after each unit's height when stacking.
        /// </summary>
        readonly int DISTANCE = 3;
        /// <summary>
        /// Heights for text sizes 1 to 3; a size-2 text unit advances the stack by 165 + DISTANCE =
        /// 168.
        /// </summary>
        readonly ListEx<int> BTN_H_TEXT_ARR = new ListEx<int>(new List<int>(new int[]{ 137, 165, 220 }));
        readonly ListEx<int> BTN_H_BANNER_ARR = new ListEx<int>(new List<int>(new int[]{ 165, 241, 416 }));
        readonly int BTN_H_ICON = 165;
        /// <summary>
        /// Resting y of _target, reset by RefreshNotices, and the upper clamp while scrolling.
        /// </summary>
        readonly int TARGET_Y = 37;
        readonly int SHOW_AREA_H = 528;  // 555 - 27
        /// <summary>
        /// How far _target.y may go below zero; set only when the content overflows the visible
        /// area.
        /// </summary>
        int _btnsH;
        /// <summary>
        /// Sum of all unit heights plus gaps, which is also the y at which the next unit is placed.
        /// </summary>
        int _btnAllHeight;
        readonly int VISIBLE_MAX = -432;
        readonly int VISIBLE_MIN = 578;

        float _firstX;
        float _firstY;
        float _beforeY;
        float _beforeTargetY;
        float _movePower;
        /// <summary>
        /// The four press flags below are set by _checkBtnPush; it stops at its first hit, so at
        /// most one is set per press.
        /// </summary>
        bool _isPressInfo;
        bool _isPressBanner;
        bool _isPressYes;
        bool _isPressNo;
        /// <summary>
        /// True when the content plus a 15 margin is taller than SHOW_AREA_H; while false, drags
        /// and flings never move the list.
        /// </summary>
        bool _isMustSwipe;
        /// <summary>
        /// While set, _checkSwipe keeps the list still so a held entry doesn't scroll away under
        /// the finger.
        /// </summary>
        bool _anyPressed; // reset tap other btn.
        bool _isTablet;
        float _width;
        float _height;
        /// <summary>
        /// Offset from unit coordinates to touch coordinates, set in init from the clip position
        /// plus half of the width and height given to the constructor.
        /// </summary>
        float _pointPlusX;
        float _pointPlusY;
        // 加速度計測用
        float _t0;
        /// <summary>
        /// Time of the latest touch sample taken by the frame handler.
        /// </summary>
        float _t1;
        /// <summary>
        /// _pX0 and _pY0 hold the previous sample and _pX1 and _pY1 the latest; _endSwipe uses _pY1
        /// - _pY0 as the fling speed.
        /// </summary>
        float _pX0;
        float _pY0;
        float _pX1;
        float _pY1;

        /// <summary>
        /// Finds the base button, the scroll mask, the target and the paper edge clips by instance
        /// name, builds the edge row from two equal lists of four y values and places the view at
        /// getMcPoint.
        /// </summary>
        public Notice(Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _btnBase = ButtonSearcher.search(this.mc, "btnBase");
            _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
            _target = _scrollMaskSet.SearchMovieInstance("target", true);
            var paperEdge = _scrollMaskSet.SearchMovieInstance("paperEdge", true);
            var yArr = new ListEx<float>();   // 上から 1 2 3 (4)
            yArr.Add(177.35f);
            yArr.Add(155.35f);
            yArr.Add(177.35f);
            yArr.Add(155.35f);
            var yArr1 = yArr;
            yArr = new ListEx<float>();       // 上から 1 2 3 (4)
            yArr.Add(177.35f);
            yArr.Add(155.35f);
            yArr.Add(177.35f);
            yArr.Add(155.35f);
            var yArr2 = yArr;
            _paperEdge = new PaperEdgeRow(paperEdge, yArr1, yArr2, 665.4f);
            _scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar", true), 519f, 10);
            _width = width;
            _height = height;
            _isTablet = isTablet;
            // The position comes from the fixed point in getMcPoint; width and height are kept
            // only for the touch offset computed in init.
            base.setX(getMcPoint().x);
            base.setY(getMcPoint().y);
        }
        public LWF.Point getMcPoint() {
            return new LWF.Point(-435f, -265f);
        }
        /// <summary>
        /// Resets the height total and the unit list without detaching anything, so it belongs on a
        /// fresh view or after the teardown in RefreshNotices. An entry whose Type matches none of
        /// the cases attaches nothing and adds no height.
        /// </summary>
        public void init(ListEx<NoticeData> noticeDataArr, bool shouldWaitForResponse)
        {
            _btnAllHeight = 0;
            _btnArr = new ListEx<UnitNotice>();
            int allCount = noticeDataArr.Length;
            for (int i = 0; i < allCount; i++) {
                var pData = noticeDataArr[i];
                var type = pData.Type;
                switch (type) {
                // text
                case "text": {
                    // Size 1 to 3 maps to index 0 to 2, so the same value picks both the linkage
                    // and its height.
                    var nm = LINKAGE_UNIT_TEXT_ARR[pData.Size - 1];
                    int height_t = BTN_H_TEXT_ARR[pData.Size - 1];
                    // RefreshNotices and finalize detach by "unit" plus the unit's getID, so this
                    // instance name and what getID returns have to agree.
                    _target.AttachMovie(nm, "unit" + i, -1, false, null, (LWF.Movie a) => {
                        var nb = new UnitNotice(a);
                        nb.initText(
                            i,                  // 登録番号
                            pData.Type,         // type
                            pData.Title,        // タイトル
                            pData.Comment,      // コメント
                            pData.NumYear,      // numYear
                            pData.NumMonth,     // numMonth
                            pData.NumDay,       // numDay
                            pData.IsNew,        // isNew
                            pData.HasDetail,    // 詳細情報があるかどうか
                            pData.UrlString     // 詳細情報用URLString
                        );
                        // The unit is placed at the running total, then the total grows; two
                        // size-1 text units land at 0 and 140, leaving the total at 280.
                        nb.setY(_btnAllHeight);
                        _btnAllHeight += height_t + DISTANCE;
                        _btnArr.Add(nb);
                    });}
                    break;
                // icon
                case "icon": {
                    var nm = LINKAGE_UNIT_ICON;
                    int height_i = BTN_H_ICON;
                    _target.AttachMovie(nm, "unit" + i, -1, false, null, (LWF.Movie a) => {
                        var nb = new UnitNotice(a);
                        nb.initIcon(
                            i,                  // 登録番号
                            pData.Type,         // type
                            pData.Title,        // タイトル
                            pData.Comment,      // コメント
                            pData.NumYear,      // numYear
                            pData.NumMonth,     // numMonth
                            pData.NumDay,       // numDay
                            pData.IsNew,        // isNew
                            pData.Linkage,      // linkage名
                            pData.HasDetail,    // 詳細情報があるかどうか
                            pData.UrlString     // 詳細情報用URLString
                        );
                        nb.setY(_btnAllHeight);
                        _btnAllHeight += height_i + DISTANCE;
                        _btnArr.Add(nb);
                    });}
                    break;
                // banner
                case "banner": {
                    // Banner units pick movie and height by Size exactly as text units do, only
                    // from the banner lists.
                    var nm = LINKAGE_UNIT_BANNER_ARR[pData.Size - 1];
                    int height_b = BTN_H_BANNER_ARR[pData.Size - 1];
                    _target.AttachMovie(nm, "unit" + i, -1, false, null, (LWF.Movie a) => {
                        var nb = new UnitNotice(a);
                        nb.initBanner(
                            i,                  // 登録番号
                            pData.Type,         // type
                            pData.NumYear,      // numYear
                            pData.NumMonth,     // numMonth
                            pData.NumDay,       // numDay
                            pData.IsNew,        // isNew
                            pData.Linkage,      // linkage名
                            pData.HasDetail,    // 詳細情報があるかどうか
                            pData.UrlString     // 詳細情報用URLString
                        );
                        nb.setY(_btnAllHeight);
                        _btnAllHeight += height_b + DISTANCE;
                        _btnArr.Add(nb);
                    });}
                    break;
                // yes/no
                case "yesNo": {
                    // はい/いいえダイアログ
                    var nm = LINKAGE_UNIT_YES_NO;
                    // The yes/no unit takes the same height as an icon unit.
                    int height_y = BTN_H_ICON;
                    _target.AttachMovie(nm, "unit" + i, -1, false, null, (LWF.Movie a) => {
                        var nb = new UnitNotice(a);
                        // Only this type passes NoticeId, LobbyId, StageId and MultiplayHost to
                        // its unit; the YES and NO events later send them back out.
                        nb.initYesNo(
                            pData.NoticeId,       // 登録番号(受信管理用)
                            i,                  // 登録番号
                            pData.Type,         // type
                            pData.Title,        // タイトル
                            pData.Comment,      // コメント
                            pData.NumYear,      // numYear
                            pData.NumMonth,     // numMonth
                            pData.NumDay,       // numDay
                            pData.IsNew,        // isNew
                            pData.LobbyId,      // ロビーID
                            pData.StageId,      // ステージID
                            pData.MultiplayHost // メッセージを送ってきたユーザーのmultiplayId
                        );
                        nb.setY(_btnAllHeight);
                        _btnAllHeight += height_y + DISTANCE;
                        _btnArr.Add(nb);
                    });
                    }
                    break;
                // webAdBanner
                case "jalsatoWebAd": {
                    // The outer unit movie and its height come from Size, as for plain banners.
                    var nm = LINKAGE_UNIT_BANNER_ARR[pData.Size - 1];
                    int height_g = BTN_H_BANNER_ARR[pData.Size - 1];
                    // A HeightType other than Small, Medium or Large keeps the small default
                    // banner.
                    string bannerLinkage = DEFAULT_BANNER_S;
                    switch (pData.HeightType) {
                    case Jalsato.Service.Susanoo.UserData.Player.Notification.Height.Small:
                        bannerLinkage = DEFAULT_BANNER_S;
                        break;
                    case Jalsato.Service.Susanoo.UserData.Player.Notification.Height.Medium:
                        bannerLinkage = DEFAULT_BANNER_M;
                        break;
                    case Jalsato.Service.Susanoo.UserData.Player.Notification.Height.Large:
                        bannerLinkage = DEFAULT_BANNER_L;
                        break;
                    }
                    _target.AttachMovie(nm, "unit" + i, -1, false, null, (LWF.Movie a) => {
                        var nb = new UnitNotice(a);
                        nb.initJalsatoWebAdd(
                            i,                  // 登録番号
                            pData.Type,         // type
                            pData.NumYear,      // numYear
                            pData.NumMonth,     // numMonth
                            pData.NumDay,       // numDay
                            pData.IsNew,        // isNew
                            bannerLinkage,      // linkage名(heightType を参照して決めました。)
                            pData.HasDetail,    // 詳細情報があるかどうか
                            pData.UrlString,    // 詳細情報用URLString
                            pData.ImageUrl      // 画像のURL
                        );
                        nb.setY(_btnAllHeight);
                        _btnAllHeight += height_g + DISTANCE;
                        _btnArr.Add(nb);
                    });
                }
                    break;
                }
            }
            // With no entries the scroll bar is hidden and the range stays zero, so _isMustSwipe
            // comes out false below.
            if (allCount == 0 ) {
                _scrollBar.setVisible (false);
                // While a response is awaited an empty list shows nothing; RefreshNotices passes
                // false, so an empty refresh shows the no-notice placeholder.
                if (shouldWaitForResponse == false) {
                    mc.AttachMovie(LINKAGE_NONOTICE, "no", -1, false, null, null, null, null, null);
                }
            }else {
                // Sizes the scroll bar for the full content height with the target resting at the
                // top.
                _scrollBar.setScroll(SHOW_AREA_H, _btnAllHeight, TARGET_Y, TARGET_Y);
            }
            // Touch points are compared against unit bounds shifted by this offset plus the
            // target's position.
            _pointPlusX = mc.x + MathEx.Floor(_width * 0.5f);
            _pointPlusY = mc.y + MathEx.Floor(_height * 0.5f);

            // Four size-2 text units total 672; 672 + 15 > 528, so _btnsH = 672 - 528 - 37 + 15 =
            // 122 and _target.y may range from -122 to 37. Three total 504, 519 fits, and swiping
            // stays off.
            if (_btnAllHeight + 15 > SHOW_AREA_H) {
                _btnsH = _btnAllHeight - SHOW_AREA_H - TARGET_Y + 15;
                _isMustSwipe = true;
            }else {
                _isMustSwipe = false;
            }
            // Arms the idle PRESS handler; nothing reacts to touch before this runs.
            _setSwipe();
            return;
        }

        /// <summary>
        /// Handlers are cleared first so no frame or button callback reaches units while they are
        /// being detached.
        /// </summary>
        public void RefreshNotices(ListEx<NoticeData> noticeDataArr)
        {
            this.mc.ClearEH(LwfEvent.ENTER_FRAME);
            this._btnBase.ClearEH(LwfButtonEvent.PRESS);
            this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
            this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            for (int allCount = this._btnArr.Length, i = 0; i < allCount; i++) {
                var Unit = this._btnArr[i];
                Unit.finalize();
                this._target.DetachMovie("unit" + Unit.getID());
                Unit = null;
            }
            this._btnArr = null;
            this.mc.DetachMovie("no");
            // init never touches _target.y, so the scroll position goes back to the top here
            // before rebuilding.
            this._target.y = (float)(TARGET_Y);
            // Passing false means an empty refresh shows the no-notice placeholder.
            this.init(noticeDataArr, false);
        }

        /// <summary>
        /// Returns to idle: clears every press flag and all frame and button handlers before adding
        /// any, so calling it twice in one frame, as _lastMoveSwipe can, still leaves a single
        /// PRESS handler. With true it starts a swipe at once, for the press that interrupts a
        /// fling.
        /// </summary>
        void _setSwipe(bool shouldStartSwipeImmeidately = false)
        {
            _anyPressed = false;
            _isPressInfo = false;
            _isPressBanner = false;
            _isPressNo = false;
            _isPressYes = false;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            if (shouldStartSwipeImmeidately) {
                _startSwipe ();
            } else {
                _btnBase.AddEH (LwfButtonEvent.PRESS, () => {
                    _startSwipe ();
                });
            }
        }

        /// <summary>
        /// Records the first touch and resets the motion history; PRESS is cleared so a second
        /// press can't restart the gesture, and RELEASE or ROLL_OUT both end it.
        /// </summary>
        void _startSwipe()
        {
            // ボタンタッチ時
            initTouchScale();
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _nowBtn = null;
            _firstX = touchX;
            _firstY = touchY;
            // A nonzero _t0 opens the decision window in _checkSwipe; both samples start equal, so
            // a release with no movement yields a fling speed of zero.
            _t0 = _t1 = UnityEngine.Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeY = _firstY;
            _beforeTargetY = _target.y;

            _btnBase.AddEH(LwfButtonEvent.RELEASE, () =>
            {
                _endSwipe();
            });
            _btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () =>
            {
                _endSwipe();
            });
            // Without overflow no frame handler is added, and the press is judged only in
            // _endSwipe.
            if (_isMustSwipe) {
                mc.AddEH(LwfEvent.ENTER_FRAME, () => {
                    float touchX0, touchY0;
                    touchX0 = touchX;
                    touchY0 = touchY;
                    float time0 = UnityEngine.Time.time;
                    // While the window is open, _checkSwipe runs every frame and returns early
                    // without scrolling until the finger passes DragStartThreshold or 0.3 s pass.
                    if (_t0 != 0.0f) {
                        _checkSwipe();
                        return;
                    }
                    // After that a sample is taken only when the touch moved or 0.3 s passed since
                    // the last one; the latest moves to previous, so the pair spans the last real
                    // movement.
                    if (_pX1 != touchX0 || _pY1 != touchY0 || time0  - _t1 > 0.3f) {
                        _t1 = time0;
                        _pX0 = _pX1;
                        _pX1 = touchX0;
                        _pY0 = _pY1;
                        _pY1 = touchY0;
                        _checkSwipe();
                    }
                });
            }
        }

        /// <summary>
        /// Hit-tests the first touch point against each unit in order, checking its info area, then
        /// banner, yes and no, each bound shifted into touch space by the target's position and the
        /// offset. The first hit sets _nowBtn and one press flag, calls OnTap and stops the search.
        /// </summary>
        void _checkBtnPush()
        {
            // ボタンを押せるか
            for (int allCount = _btnArr.Length, i = 0; i < allCount; i++) {
                var tBtn = _btnArr[i];
                // button for notice data
                var tArr = tBtn.getBtnInfoSize();
                float tMinX = tArr.getMinX () + _target.x + _pointPlusX;
                float tMaxX = tArr.getMaxX () + _target.x + _pointPlusX;
                float tMinY = tArr.getMinY () + _target.y + _pointPlusY;
                float tMaxY = tArr.getMaxY () + _target.y + _pointPlusY;
                if (_firstX >= tMinX && _firstX <= tMaxX && _firstY >= tMinY && _firstY <= tMaxY) {
                    _nowBtn = tBtn;
                    // A hit on an entry without detail keeps _nowBtn but sets no flag, so its
                    // release does nothing; the search still stops here.
                    if (!_nowBtn.getHasDetail()) {
                        break;
                    }
                    _nowBtn.pressInfo ();
                    _isPressInfo = true;
                    _anyPressed = true;
                    OnTap ();
                    break;
                }
                // banner
                var bannerSize = tBtn.getBannerSize();
                // Null bounds mean the unit has no such area, and the check moves on to the next
                // one.
                if (bannerSize != null) {
                    tMinX = bannerSize.getMinX() + _target.x + _pointPlusX;
                    tMaxX = bannerSize.getMaxX() + _target.x + _pointPlusX;
                    tMinY = bannerSize.getMinY() + _target.y + _pointPlusY;
                    tMaxY = bannerSize.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= tMinX && _firstX <= tMaxX && _firstY >= tMinY && _firstY <= tMaxY) {
                        _nowBtn = tBtn;
                        _isPressBanner = true;
                        _anyPressed = true;
                        OnTap ();
                        break;
                    }
                }
                // yesBtn
                tArr = tBtn.getBtnYesSize();
                if (tArr != null) {
                    tMinX = tArr.getMinX() + _target.x + _pointPlusX;
                    tMaxX = tArr.getMaxX() + _target.x + _pointPlusX;
                    tMinY = tArr.getMinY() + _target.y + _pointPlusY;
                    tMaxY = tArr.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= tMinX && _firstX <= tMaxX && _firstY >= tMinY && _firstY <= tMaxY) {
                        _nowBtn = tBtn;
                        _isPressYes = true;
                        _anyPressed = true;
                        OnTap ();
                        break;
                    }
                }
                // tNoBtn
                tArr = tBtn.getBtnNoSize();
                if (tArr != null) {
                    tMinX = tArr.getMinX() + _target.x + _pointPlusX;
                    tMaxX = tArr.getMaxX() + _target.x + _pointPlusX;
                    tMinY = tArr.getMinY() + _target.y + _pointPlusY;
                    tMaxY = tArr.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= tMinX && _firstX <= tMaxX && _firstY >= tMinY && _firstY <= tMaxY) {
                        _nowBtn = tBtn;
                        _isPressNo = true;
                        _anyPressed = true;
                        OnTap ();
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Decides between tap and drag, then scrolls. Under the threshold within 0.3 s it returns
        /// and the list stays put; after 0.3 s without that much movement the window closes and the
        /// first touch is hit-tested as a held press; passing the threshold closes it with no
        /// press, leaving a pure drag.
        /// </summary>
        void _checkSwipe()
        {
            // 300ms以内に120dp以上動くか、300ms最初のタッチ地点から120dp以上動けばスワイプ状態になる
            float touchX0, touchY0;
            touchX0 = touchX;
            touchY0 = touchY;
            if (_t0 != 0.0f) {
                Vector2 vector = new Vector2 ((touchX0 - _firstX), (touchY0 - _firstY));
                float vec = vector.magnitude;

                if (vec < ScreenParameters.DragStartThreshold ) {
                    // 120dp以下だった場合
                    if (UnityEngine.Time.time - _t0 > 0.3f) {
                        // 300ms以上経過していたら、無効化する。
                        _t0 = 0.0f;
                        // ボタンを押せるかチェックします。
                        _checkBtnPush ();
                    } else {
                        return ;
                    }
                }else {
                    // 第一指移動判定。
                    _t0 = 0.0f;
                }
            }
            // Making the current y equal the previous one gives a zero delta, so the list stays
            // still while an entry is held.
            if (_anyPressed) {
                touchY0 = _beforeY;	// 他のボタン押しているならバウンスを無効化する
            }
            // The target follows the finger: moving down by 10 raises y by 10. With _btnsH at 122,
            // a y of -130 is clamped to -122.
            _target.y -= _isMustSwipe ? _beforeY - touchY0 : 0;
            if (_target.y < -_btnsH) {
                _target.y = (float)(-_btnsH);
            }else if (_target.y > TARGET_Y) {
                _target.y = (float)(TARGET_Y);
            }
            // Only the clamped movement reaches the paper edge, so a list pinned at an end moves
            // no edge.
            float movePower = _target.y - _beforeTargetY;
            _paperEdge.setMove(movePower);
            _scrollBar.setScroll(SHOW_AREA_H, _btnAllHeight, TARGET_Y, _target.y);
            _beforeY = touchY0;
            _beforeTargetY = _target.y;
            // The held entry has moved with the list, so it is checked against its new bounds.
            _checkBtnPushing ();
        }

        /// <summary>
        /// Drops the held entry once the latest sample lies outside its area at the current scroll
        /// position, so sliding off cancels the press; only the info area also has its pressed look
        /// released here.
        /// </summary>
        void _checkBtnPushing()
        {
            if (_nowBtn == null) {
                return;
            }
            if (_isPressInfo) {
                var tSize = _nowBtn.getBtnInfoSize();
                float tMinX = tSize.getMinX() + _target.x + _pointPlusX;
                float tMaxX = tSize.getMaxX() + _target.x + _pointPlusX;
                float tMinY = tSize.getMinY() + _target.y + _pointPlusY;
                float tMaxY = tSize.getMaxY() + _target.y + _pointPlusY;
                if (_pX1 < tMinX || _pX1 > tMaxX || _pY1 < tMinY || _pY1 > tMaxY) {
                    _isPressInfo = false;
                    _nowBtn.releaseInfo();
                    _nowBtn = null;
                }
            }else if (_isPressBanner) {
                var tSize = _nowBtn.getBannerSize();
                float tMinX = tSize.getMinX() + _target.x + _pointPlusX;
                float tMaxX = tSize.getMaxX() + _target.x + _pointPlusX;
                float tMinY = tSize.getMinY() + _target.y + _pointPlusY;
                float tMaxY = tSize.getMaxY() + _target.y + _pointPlusY;
                if (_pX1 < tMinX || _pX1 > tMaxX || _pY1 < tMinY || _pY1 > tMaxY) {
                    _isPressBanner = false;
                    _nowBtn = null;
                }
            }else if (_isPressYes) {
                var tSizeYes = _nowBtn.getBtnYesSize();
                float tMinX = tSizeYes.getMinX() + _target.x + _pointPlusX;
                float tMaxX = tSizeYes.getMaxX() + _target.x + _pointPlusX;
                float tMinY = tSizeYes.getMinY() + _target.y + _pointPlusY;
                float tMaxY = tSizeYes.getMaxY() + _target.y + _pointPlusY;
                if (_pX1 < tMinX || _pX1 > tMaxX || _pY1 < tMinY || _pY1 > tMaxY) {
                    _isPressYes = false;
                    _nowBtn = null;
                }
            }else if (_isPressNo) {
                var tSizeYes = _nowBtn.getBtnNoSize();
                float tMinX = tSizeYes.getMinX() + _target.x + _pointPlusX;
                float tMaxX = tSizeYes.getMaxX() + _target.x + _pointPlusX;
                float tMinY = tSizeYes.getMinY() + _target.y + _pointPlusY;
                float tMaxY = tSizeYes.getMaxY() + _target.y + _pointPlusY;

                if (_pX1 < tMinX || _pX1 > tMaxX || _pY1 < tMinY || _pY1 > tMaxY) {
                    _isPressNo = false;
                    _nowBtn = null;
                }
            }
        }
        /// <summary>
        /// If the decision window is still open and the finger stayed under the threshold, the
        /// release counts as a quick tap: the first touch is hit-tested, then checked against the
        /// latest sample. All gesture handlers are cleared afterwards.
        /// </summary>
        void _endSwipe()
        {
            // end press buttonBase.
            float touchX0, touchY0;
            touchX0 = touchX;
            touchY0 = touchY;
            if (_t0 != 0.0f) {
                Vector2 vector = new Vector2 ((touchX0 - _firstX), (touchY0 - _firstY));
                float vec = vector.magnitude;

                if (vec < ScreenParameters.DragStartThreshold) {
                    _checkBtnPush ();
                    _checkBtnPushing ();
                }
                _t0 = 0.0f;
            }
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            // A press fires only when the release y is within 1 of the first touch y; otherwise
            // the info, yes and no areas have their pressed look reverted.
            float distance = (_firstY - touchY0);
            bool isDialog = false;

            if (_isPressInfo) {
                if (distance < 1.0f && distance > - 1.0f) {
                    _onPressInfo ();
                }else {
                    _nowBtn.releaseInfo();
                }
            }else if (_isPressBanner) {
                if (distance < 1.0f && distance > - 1.0f) {
                    // Banner, yes and no skip the inertia step. A banner tap re-arms through
                    // _onPressBanner, but after yes or no no PRESS handler is added until
                    // _setSwipe runs again, for example through RefreshNotices.
                    isDialog = true;
                    _onPressBanner ();
                }
            }else if (_isPressYes) {
                if (distance < 1.0f && distance > - 1.0f) {
                    isDialog = true;
                    _onPressYes ();
                }else {
                    _nowBtn.releaseYes();
                }
            }else if (_isPressNo) {
                if (distance < 1.0f && distance > - 1.0f) {
                    isDialog = true;
                    _onPressNo ();
                }else {
                    _nowBtn.releaseNo();
                }
            }
            if (isDialog == false) {
                // スワイプ処理。 慣性
                _movePower = _isMustSwipe ? _pY1 - _pY0 : 0;
                // Small speeds, or nothing to scroll, go straight back to idle; otherwise a new
                // PRESS both stops the glide and starts a new swipe, since _setSwipe(true) clears
                // the frame handler before calling _startSwipe.
                if ((_movePower < 1.0f && _movePower > - 1.0f) || (_btnsH <= 0 || _isMustSwipe == false)) {
                    _setSwipe();
                }else {
                    _btnBase.AddEH(LwfButtonEvent.PRESS, () => {
                        _setSwipe(true);
                    });
                    mc.AddEH(LwfEvent.ENTER_FRAME, () => {
                        _lastMoveSwipe ();
                    });
                }
            }
        }


        /// <summary>
        /// Each frame the speed decays by 0.8 and is added to _target.y. From 20 it moves 16, 12.8
        /// and so on, and drops under 1 on the 14th frame after about 76.5 in total, unless a clamp
        /// stops it first.
        /// </summary>
        void _lastMoveSwipe()
        {
            // スワイプ処理。 慣性終了
            // 各速度の計算
            _movePower *= 0.8f;
            // 一応計算して、移動量を取っておく
            float t_beforeTargetY = _target.y;
            // 移動
            _target.y += _movePower;

            // Below 1 the glide stops, but the move just made still counts toward the clamp and
            // the edge update below.
            if (_movePower < 1.0f && _movePower > - 1.0f) {
                // 停止判定
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }
            // 端まで移動したら止めて通常の監視状態に変更する。
            if (_target.y < -_btnsH) {
                _target.y = (float)(-_btnsH);
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }else if (_target.y > TARGET_Y) {
                _target.y = (float)(TARGET_Y);
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }
            // The edge gets the clamped movement, as in _checkSwipe.
            float t_movePower = _target.y - (float)t_beforeTargetY;
            _paperEdge.setMove(t_movePower);
            _scrollBar.setScroll(SHOW_AREA_H, _btnAllHeight, TARGET_Y, _target.y);
        }
        /// <summary>
        /// Payload: event name, then the URL of the tapped entry.
        /// </summary>
        void _onPressInfo()
        {
            // マウスを離した瞬間
            _nowBtn.releaseInfo();
            DispatchEventE(new object[] { NoticeEvent.SHOW_INFO, _nowBtn.getUrlString() });
        }
        /// <summary>
        /// Payload adds whether the entry is a jalsatoWebAd, so a listener can tell those from
        /// plain banners; the list then returns to idle.
        /// </summary>
        void _onPressBanner()
        {
            // マウスを離した瞬間
            DispatchEventE(new object[] { NoticeEvent.ON_BANNER, _nowBtn.getUrlString(), _nowBtn.isJalsatoWebAd() });
            _setSwipe();
        }
        /// <summary>
        /// Payload: event name, then the notice id, lobby id, stage id and host that the unit
        /// received from initYesNo. The list is not re-armed here.
        /// </summary>
        void _onPressYes()
        {
            _nowBtn.releaseYes();
            DispatchEventE(new object[] {
                NoticeEvent.YES,
                _nowBtn.getNoticeId(),    // 受信管理用のid
                _nowBtn.getLobbyId(),
                _nowBtn.getStageId(),
                _nowBtn.getMultiplayHost()
            });
        }
        /// <summary>
        /// Payload carries only the name, the notice id and the lobby id.
        /// </summary>
        void _onPressNo(){
            // マウスを離した瞬間
            _nowBtn.releaseNo();
            DispatchEventE(new object[] {
                NoticeEvent.NO,
                _nowBtn.getNoticeId(),
                _nowBtn.getLobbyId()
            });
        }

        /// <summary>
        /// Clears handlers before tearing down units, in the same order as RefreshNotices, then
        /// releases the paper edge, the scroll bar and the base. _btnArr is read without a null
        /// check, so init must have run first.
        /// </summary>
        override public void finalize()
        {
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            for (int allCount = _btnArr.Length, i = 0; i < allCount; i++) {
                var Unit = _btnArr[i];
                Unit.finalize();
                _target.DetachMovie("unit" + Unit.getID());
                Unit = null;
            }
            _btnArr = null;
            _target = null;
            _scrollMaskSet = null;
            _nowBtn = null;
            _btnBase = null;
            _paperEdge.finalize();
            _scrollBar.finalize();
            _paperEdge = null;
            _scrollBar = null;
            base.finalize();
        }
    }

    /// <summary>
    /// Plain holder filled only by the constructor. Type must match one of the case strings in
    /// Notice.init exactly. Size must be 1 to 3 for text, banner and jalsatoWebAd.
    /// </summary>
    public class NoticeData
    {
        ulong noticeId;
        string type;
        /// <summary>
        /// Ignored for icon and yesNo entries; text, banner and jalsatoWebAd entries use it as Size
        /// - 1.
        /// </summary>
        int size;
        string title; 		// タイトル
        string comment; 		// 情報
        bool isNew;
        int numYear;// 登録年
        int numMonth; // 登録月
        int numDay;// 登録日
        /// <summary>
        /// Read by icon and banner entries; jalsatoWebAd picks its own inner linkage from
        /// heightType.
        /// </summary>
        string linkage;
        /// <summary>
        /// Read only for jalsatoWebAd entries.
        /// </summary>
        string imageUrl;
        bool hasDetail;
        /// <summary>
        /// Read only for jalsatoWebAd entries, to pick the small, medium or large default banner.
        /// </summary>
        Jalsato.Service.Susanoo.UserData.Player.Notification.Height heightType;
        /// <summary>
        /// Sent out by the SHOW_INFO and ON_BANNER events; empty unless given.
        /// </summary>
        string urlString;
        /// <summary>
        /// lobbyId, stageId and multiplayHost are read only for yesNo entries and default to 0, 0
        /// and empty.
        /// </summary>
        ulong lobbyId;
        uint stageId;
        string multiplayHost;

        /// <summary>
        /// Stores every argument as given with no checks; nothing can change it afterwards.
        /// </summary>
        public NoticeData(ulong noticeId, string type, int size, string title, string comment, bool isNew, int numYear, int numMonth, int numDay, string linkage, string imageUrl,
                          bool hasDetail, Jalsato.Service.Susanoo.UserData.Player.Notification.Height heightType, string urlString = "", ulong lobbyId = 0, uint stageId = 0, string multiplayHost = "") {
            this.noticeId = noticeId;
            this.type = type;
            this.size = size;
            this.title = title; 		// タイトル
            this.comment = comment; 		// 情報
            this.isNew = isNew;
            this.numYear = numYear;// 登録年
            this.numMonth = numMonth; // 登録月
            this.numDay = numDay;// 登録日
            this.linkage = linkage;
            this.imageUrl = imageUrl;
            this.hasDetail = hasDetail;
            this.heightType = heightType;
            this.urlString = urlString;
            this.lobbyId = lobbyId;
            this.stageId = stageId;
            this.multiplayHost = multiplayHost;
        }

        /// <summary>
        /// Read-only accessors; each returns the field set by the constructor.
        /// </summary>
        public ulong NoticeId {
            get {
                return noticeId;
            }
        }

        public string Type {
            get {
                return type;
            }
        }

        public int Size {
            get {
                return size;
            }
        }

        public string Title {
            get {
                return title;
            }
        }

        public string Comment {
            get {
                return comment;
            }
        }

        public bool IsNew {
            get {
                return isNew;
            }
        }

        public int NumYear {
            get {
                return numYear;
            }
        }

        public int NumMonth {
            get {
                return numMonth;
            }
        }

        public int NumDay {
            get {
                return numDay;
            }
        }

        public string Linkage {
            get {
                return linkage;
            }
        }

        public string ImageUrl {
            get {
                return imageUrl;
            }
        }

        public bool HasDetail {
            get {
                return hasDetail;
            }
        }

        public Jalsato.Service.Susanoo.UserData.Player.Notification.Height HeightType {
            get {
                return heightType;
            }
        }

        public string UrlString {
            get {
                return urlString;
            }
        }

        public ulong LobbyId {
            get {
                return lobbyId;
            }
        }

        public uint StageId {
            get {
                return stageId;
            }
        }

        public string MultiplayHost {
            get {
                return multiplayHost;
            }
        }
   }
}
