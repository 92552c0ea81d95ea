/*
 * Shows crystal purchase and present totals with their limits, plus a vertically swipeable list of
 * dated log rows in which only rows near the visible band have movies. _target.y is the scroll
 * offset that every method shares. Rows leaving the band move from _details1 into the pool
 * _details0, and updateDetailsOnScroll fills the gaps above and below from the pool or with newly
 * attached movies. Touch handling runs in phases on _btn and mc: PRESS starts a drag, ENTER_FRAME
 * follows the finger, RELEASE or ROLL_OUT ends it, and a decaying glide may follow before
 * _setSwipe returns to waiting for a press.
 */
namespace Jalsato.Service.Susanoo.Ui {
using LWF;
using UnityEngine;

/**
 * 石購入ログ.
 */
internal class CrystalPurchaseLog : ViewBase {
    public struct CrystalNum{
        public int purchase;
        public int purchaseLimit;
        public int present;
        public int presentLimit;
    }

    public struct Log{
        public int year;
        public int month;
        public int day;
        public string purpose;
        public int purchase;
        public int present;
    }

    private Movie _target;
    private Movie _scrollMaskSet;
    private NumDigit8 _crystalPurchase;
    private NumDigit8 _crystalPurchaseLimit;
    private NumDigit8 _crystalPresent;
    private NumDigit8 _crystalPresentLimit;
    private Button _btn;
    private PaperEdgeRow _paperEdge;
    private SubButton _btnInfoStart;
    private SubButton _btnReloadStart;
    /// <summary>
    /// _details0 holds pooled rows that are out of range but still attached to _target, ready for
    /// reuse. _details1 holds the rows in use, kept in ascending id order.
    /// </summary>
    private readonly ListEx<DetailCrystalPurchaseLog> _details0 = new ListEx<DetailCrystalPurchaseLog>();
    private readonly ListEx<DetailCrystalPurchaseLog> _details1 = new ListEx<DetailCrystalPurchaseLog>();
    private readonly float LOG_HEIGHT = 56;
    /// <summary>
    /// Row pitch is LOG_HEIGHT + LOG_DISTANCE, and LOG_UP_SPAN offsets the first row. Both of these
    /// fields keep their default of 0 as the class stands, so the pitch is 56.
    /// </summary>
    private float LOG_DISTANCE;
    private float LOG_UP_SPAN;
    /// <summary>
    /// The scroll band in _target's parent coordinates: the content top may not move below 104, and
    /// the content bottom may not rise above 325.
    /// </summary>
    private readonly float ROOL_AREA_UP_Y = 104;
    private readonly float ROOL_AREA_BOTTOM_Y = 325;
    private float _asLogAreaHeight;
    private float _firstX;
    private float _firstY;
    private float _beforeY;
    private float _movePower;
    private bool _isMustSwipe;
    private bool _anyPressed;
    private bool _isTablet;

    /// <summary>
    /// _t0 is the press time and stays nonzero until the drag passes its start threshold. _t1 and
    /// the (_pX0,_pY0), (_pX1,_pY1) pairs hold the last two pointer samples, whose difference sets
    /// the glide speed on release.
    /// </summary>
    private ListEx<Log> _logs;
    private int _attachId;
    private float _t0;
    private float _t1;
    private float _pX0;
    private float _pY0;
    private float _pX1;
    private float _pY1;

    public CrystalPurchaseLog(Movie mc, float width, float height, bool isTablet) : base(mc) {
        this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
        this._target = this._scrollMaskSet.SearchMovieInstance("target");
        this._btn = ButtonSearcher.search(this.mc.SearchMovieInstance("scroll_pane_btn_movie"), "scroll_pane_btn");
        this._paperEdge = new PaperEdgeRow(this._scrollMaskSet.SearchMovieInstance("paperEdge"),
                                           new ListEx<float>() { 183.4f, 183.4f, 183.4f, 183.4f },
                                           new ListEx<float>() { 183.4f, 183.4f, 183.4f, 183.4f },
                                           733.0f);
        _isTablet = isTablet;
        _btnInfoStart = new SubButton(this.mc.SearchMovieInstance("btnInfo"));       // 説明ボタン
        _btnReloadStart = new SubButton(this.mc.SearchMovieInstance("btnReload"));   // 更新ボタン
        _crystalPurchase = new NumDigit8(this.mc.SearchMovieInstance("crystalPurchase"));
        _crystalPurchaseLimit = new NumDigit8(this.mc.SearchMovieInstance("crystalPurchaseLimit"));
        _crystalPresent = new NumDigit8(this.mc.SearchMovieInstance("crystalPresent"));
        _crystalPresentLimit = new NumDigit8(this.mc.SearchMovieInstance("crystalPresentLimit"));
        setX(getMcPoint().x);
        setY(getMcPoint().y);
    }

    public Point getMcPoint() {
        return new Point(-438.0f, -256.0f);
    }

    public void init(CrystalPurchaseLog.CrystalNum crystalNum, ListEx<Log> logs) {
        var self = this;
        // Detaches rows left from any earlier init and restarts the name counter before the new
        // logs are laid out.
        _removeAll();
        _logs = logs;
        _initScrollMask(_logs);
        _add(_logs);
        _crystalPurchase.setNum(crystalNum.purchase);
        _crystalPurchaseLimit.setNum(crystalNum.purchaseLimit);
        _crystalPresent.setNum(crystalNum.present);
        _crystalPresentLimit.setNum(crystalNum.presentLimit);
        // Clearing before adding keeps repeated init calls from stacking handlers on the info and
        // reload buttons.
        _btnInfoStart.ClearEH(SubButton.PRESS);
        _btnInfoStart.AddEH(SubButton.PRESS, ()=>{
            DispatchE(CrystalPurchaseLogEvent.START_INFO);
        });
        _btnInfoStart.init();
        _btnReloadStart.ClearEH(SubButton.PRESS);
        _btnReloadStart.AddEH(SubButton.PRESS, ()=>{
            DispatchE(CrystalPurchaseLogEvent.START_RELOAD);
        });
        _btnReloadStart.init();
    }

    private void _removeAll() {
        int i;
        // Pooled rows stay attached to _target until here, so both lists are detached by instance
        // name.
        for ( i = 0; i < _details0.Length; i++ ) {
            _target.DetachMovie(_details0[i].mc.name);
        }
        _details0.Clear();
        for ( i = 0; i < _details1.Length; i++ ) {
            _target.DetachMovie(_details1[i].mc.name);
        }
        _details1.Clear();
        // Restarting the counter reuses names from log0 on, which cannot clash because every
        // earlier row was just detached.
        _attachId = 0;
    }

    private bool isDetailVisible(DetailCrystalPurchaseLog detail) {
        return isDetailVisible(detail.getY());
    }

    private bool isDetailVisible(float y) {
        float length = LOG_HEIGHT + LOG_DISTANCE;
        float mcY = _target.y;  
        float top = y + mcY;
        float bottom = y + length + mcY;
        // A row counts as visible unless it lies more than one row beyond either edge of the band.
        // With _target.y 0 and pitch 56, the row at y 336 (top 336 <= 325 + 56) is kept, but the
        // row at y 392 is not, so rows 0 to 6 are attached.
        return !(bottom < ROOL_AREA_UP_Y - length || ROOL_AREA_BOTTOM_Y + length < top);
    }

    private void updateDetailsOnScroll() {
        // Rows still in range stay in _details1 in their existing order. The others go to the pool
        // without being detached.
        var temp = _details1.ToArray();
        _details1.Clear();
        for ( int i = 0; i < temp.Length; i++ ) {
            if ( isDetailVisible(temp[i]) ) {
                _details1.Add(temp[i]);
            } else {
                _details0.Add(temp[i]);
            }
        }
        // 一つもAttachしていなかったらAttachから始める
        if ( _details1.Length == 0 ) {
            _removeAll();
            _add(_logs);
            return;
        }
        // 先頭から
        for ( int i = _details1[0].id - 1; i >= 0; i-- ) {
            addDetail(i, true);
        }
        // 末尾から
        for ( int i = _details1[_details1.Length - 1].id + 1; i < _logs.Length; i++ ) {
            addDetail(i, false);
        }
    }

    private void addDetail(int i, bool prepend) {
        Log log = _logs[i];
        // Each log index has a fixed slot: index i sits at pitch * i + LOG_UP_SPAN, so i = 3 gives
        // 168 with the current pitch of 56.
        var y = (LOG_HEIGHT + LOG_DISTANCE) * i + LOG_UP_SPAN;
        if ( !isDetailVisible(y) ) {
            return;
        }
        // A pooled row is reused first: it is re-initialised with this log and moved to the new
        // slot, so no movie is attached.
        if ( _details0.Length > 0 ) {
            var detail = _details0[0];
            _details0.RemoveAt(0);
            detail.init(i,
                        log.year,
                        log.month,
                        log.day,
                        log.purpose,
                        log.purchase,
                        log.present);
            detail.setY(y);
            if ( prepend ) {
                _details1.Insert(0, detail);
            } else {
                _details1.Add(detail);
            }
        } else {
            // The post-increment gives every newly attached row a distinct instance name until
            // _removeAll resets the counter.
            _target.AttachMovie("_crystalPurchaseLog_crystalPurchaseLog", "log" + _attachId++, -1, false, null, (a)=>{
                var detail = new DetailCrystalPurchaseLog(a);
                detail.init(i,
                            log.year,
                            log.month,
                            log.day,
                            log.purpose,
                            log.purchase,
                            log.present);
                detail.setY(y);
                if ( prepend ) {
                    _details1.Insert(0, detail);
                } else {
                    _details1.Add(detail);
                }
            }, null, null, null);
        }
    }

    /// <summary>
    /// Initial layout: attaches a fresh movie for each log whose slot is in range at the current
    /// offset. Going in index order keeps _details1 sorted.
    /// </summary>
    private void _add(ListEx<Log> logs) {
        var l = logs.Length;
        for ( int i=0; i<l; i++ ) {
            Log log = logs[i];
            var y = (LOG_HEIGHT + LOG_DISTANCE) * i + LOG_UP_SPAN;
            if ( !isDetailVisible(y) ) {
                continue;
            }
            _target.AttachMovie("_crystalPurchaseLog_crystalPurchaseLog", "log" + _attachId++, -1, false, null, (a)=>{
                var detail = new DetailCrystalPurchaseLog(a);
                detail.init(i,
                            log.year,
                            log.month,
                            log.day,
                            log.purpose,
                            log.purchase,
                            log.present);
                detail.setY(y);
                _details1.Add(detail);
            }, null, null, null);
        }
    }

    private void _initScrollMask(ListEx<Log> logs) {
        float l = logs.Length;
        // Scrolling is enabled only if the content bottom falls below 325. With _target.y 0, five
        // rows give 280 + 15 = 295, so no swipe; six rows give 336 + 15 = 351, so swipe.
        _asLogAreaHeight = ( (LOG_DISTANCE + LOG_HEIGHT) * l );
        if ( _getBottomY() > ROOL_AREA_BOTTOM_Y ) {
            _isMustSwipe = true;
        } else {
            _isMustSwipe = false;
        }
        _setSwipe();
    }

    /// <summary>
    /// Returns the touch handling to its idle state by clearing every frame and button handler
    /// before choosing how to start the next drag.
    /// </summary>
    private void _setSwipe(bool shouldStartSwipeImmeidately = false) {
        var self = this;
        _anyPressed = false;
        mc.ClearEH(LwfEvent.ENTER_FRAME);
        _btn.ClearEH(LwfButtonEvent.PRESS);
        _btn.ClearEH(LwfButtonEvent.RELEASE);
        _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
        // The immediate start is used when a press interrupts a glide, so the press becomes a new
        // drag without waiting for another PRESS.
        if ( shouldStartSwipeImmeidately ) {
            self._startSwipe();
        } else {
            _btn.AddEH(LwfButtonEvent.PRESS, ()=>{
                self._startSwipe();
            });
        }
    }

    private void _startSwipe() {
        initTouchScale();
        // When the content fits (_isMustSwipe false), nothing else happens and the PRESS handler
        // stays registered, so the list never moves.
        if ( _isMustSwipe ) {
            _btn.ClearEH(LwfButtonEvent.PRESS);
            _firstX = touchX;
            _firstY = touchY;
            _t0 = _t1 = Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeY = _firstY;
            var self = this;
            _btn.AddEH(LwfButtonEvent.RELEASE, ()=>{
                self._endSwipe();
            });
            _btn.AddEH(LwfButtonEvent.ROLL_OUT, ()=>{
                self._endSwipe();
            });
            // Before the drag starts, _checkSwipe runs every frame to test the dead zone.
            // Afterwards, a sample is taken only when the pointer moved or 0.3 s passed, shifting
            // the newer sample into the older slot.
            mc.AddEH(LwfEvent.ENTER_FRAME, ()=>{
                var currentX = touchX;
                var currentY = touchY;
                var now = Time.time;
                if ( _t0 != 0 ) {
                    self._checkSwipe();
                } else if ( _pX1 != currentX || _pY1 != currentY || (now - _t1) > 0.3f ) {
                    _t1 = now;
                    _pX0 = _pX1;
                    _pX1 = currentX;
                    _pY0 = _pY1;
                    _pY1 = currentY;
                    self._checkSwipe();
                }
            });
        }
    }

    private void _checkSwipe() {
        var x = touchX;
        var y = touchY;
        if ( _t0 != 0 ) {
            var delta = new UnityEngine.Vector2(x - _firstX, y - _firstY);
            var dist = delta.magnitude;
            // Dead zone: while the pointer stays within DragStartThreshold of the press point for
            // up to 0.3 s, nothing moves. Crossing either limit clears _t0 and starts the drag.
            // Because _beforeY is still the press point, the first move covers the whole distance
            // travelled so far.
            if ( dist < ScreenParameters.DragStartThreshold ) {
                if ( (Time.time - _t0) > 0.3f ) {
                    _t0 = 0;
                } else {
                    return;
                }
            } else {
                _t0 = 0;
            }
        }
        if ( _anyPressed ) {
            y = _beforeY;
        }
        // The per-frame move is the pointer change, clamped to the band. For example, with the top
        // at 100 and a move of +10, 100 + 10 > 104, so the move becomes 4 and the top stops at
        // 104.
        var velocity = y - _beforeY;
        var top = _getTopY();
        var bottom = _getBottomY();
        if ( top + velocity > ROOL_AREA_UP_Y ) {
            velocity = ROOL_AREA_UP_Y - top;
        } else if ( bottom + velocity < ROOL_AREA_BOTTOM_Y ) {
            velocity = ROOL_AREA_BOTTOM_Y - bottom;
        }
        _target.y += _isMustSwipe ? velocity : 0.0f;
        // The paper edge receives the clamped move, so it stops at the same ends as the content.
        _paperEdge.setMove(velocity);
        updateDetailsOnScroll();
        _beforeY = y;
    }

    private void _endSwipe() {
        var self = this;
        if ( _t0 != 0 ) {
            _t0 = 0;
        }
        mc.ClearEH(LwfEvent.ENTER_FRAME);
        _btn.ClearEH(LwfButtonEvent.RELEASE);
        _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
        // Glide speed is the difference between the last two samples in the y direction; below 1
        // in magnitude, the list simply goes idle.
        _movePower = _isMustSwipe ? _pY1 - _pY0 : 0.0f;
        if ( _movePower < 1 && _movePower > -1 || !_isMustSwipe ) {
            _setSwipe();
        } else {
            // A press during the glide calls _setSwipe(true), which removes the glide handler and
            // starts a new drag at once.
            _btn.AddEH(LwfButtonEvent.PRESS, ()=>{
                _setSwipe(true);
            });
            mc.AddEH(LwfEvent.ENTER_FRAME, ()=>{
                self._lastMoveSwipe();
            });
        }
    }

    private void _lastMoveSwipe() {
        // The speed decays by 0.8 each frame: 20 falls below 1 after 14 frames. The frame that
        // crosses the limit still applies its small move before idling.
        _movePower *= 0.8f;
        if ( _movePower < 1 && _movePower > -1 ) {
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _setSwipe();
        }
        var velocity = _movePower;
        var top = _getTopY();
        var bottom = _getBottomY();
        // Reaching either end clamps the final step to the band and stops the glide at once.
        if ( top + velocity > ROOL_AREA_UP_Y ) {
            velocity = ROOL_AREA_UP_Y - top;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _setSwipe();
        } else if ( bottom + velocity < ROOL_AREA_BOTTOM_Y ) {
            velocity = ROOL_AREA_BOTTOM_Y - bottom;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _setSwipe();
        }
        _target.y += _isMustSwipe ? velocity : 0.0f;
        _paperEdge.setMove(velocity);
        updateDetailsOnScroll();
    }

    private float _getBottomY() {
        // The content bottom is the offset plus the total row height, LOG_UP_SPAN and a fixed 15.
        return _target.y + _asLogAreaHeight + LOG_UP_SPAN + 15;
    }

    private float _getTopY() {
        return _target.y;
    }

    public override void finalize() {
        mc.ClearEH(LwfEvent.ENTER_FRAME);
        _btn.ClearEH(LwfButtonEvent.PRESS);
        _btn.ClearEH(LwfButtonEvent.RELEASE);
        _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
        _btnInfoStart.ClearEH(LwfButtonEvent.PRESS);
        _btnInfoStart.finalize();
        _btnInfoStart = null;
        _btnReloadStart.ClearEH(LwfButtonEvent.PRESS);
        _btnReloadStart.finalize();
        _btnReloadStart = null;
    }
}

}
