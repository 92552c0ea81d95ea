/*
 * Shows a horizontal row of stage buttons on an LWF movie and turns raw touch input into drags,
 * flicks and taps. init attaches one unit movie per stage to a shared target movie, left to right,
 * and works out how far the target may scroll; _setSwipe then arms a full-screen button whose
 * press starts a gesture. Each gesture runs _startSwipe, then _checkSwipe on frames while the
 * finger is down, then _endSwipe on release or roll-out, which either raises GO_STAGE or SHOW_INFO
 * for a tap or hands off to _lastMoveSwipe for decaying inertia. The scroll offset lives in
 * _target.x, clamped between -_btnsW and TARGET_X, and buttons beyond a margin around the screen
 * are hidden.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    //--------------------------------------------------
    //	StageViewBattleMap
    //	基本 ステージ選択画面
    //--------------------------------------------------
    public class StageViewBattleMap : ViewBase {

        //リンケージ
        private string LINKAGE_UNIT1 = "_battleMap__stageView_stageUnit1";
        /// <summary>
        /// Stage units alternate between these two linkages, with even indexes taking the first.
        /// </summary>
        private string LINKAGE_UNIT2 = "_battleMap__stageView_stageUnit2";

        //マップ
        private LWF.Movie _btnMc;
        /// <summary>
        /// Full-screen button inside _btnMc; all touch handling hangs off its PRESS, RELEASE and
        /// ROLL_OUT events.
        /// </summary>
        private LWF.Button _btnBase;

        //配置用ムービー
        private LWF.Movie _target;

        //ボタン
        private ListEx<StageUnitBattleMap> _btnArr;
        /// <summary>
        /// The stage or info button under the touch, picked in _checkBtnPush; reset to null at the
        /// start of each gesture.
        /// </summary>
        private StageUnitBattleMap _nowBtn;

        //横感覚
        private int BTN_W = 305;
        /// <summary>
        /// Never assigned in this class, so it stays 0 and stages sit 305 apart.
        /// </summary>
        private int DISTANCE_X;

        //移動制限
        private float SHOW_AREA_W;//表示可能エリア幅
        private float _btnsW;//ボタンの総横幅
        private float TARGET_X = 7;//移動ターゲットの初期X座標
        /// <summary>
        /// In _checkShowcaseVisible this is the left limit for a button's right edge, and
        /// VISIBLE_MIN the right limit for its left edge.
        /// </summary>
        private float VISIBLE_MAX = -370;//表示可能なX座標最小値
        private float VISIBLE_MIN;//表示可能なX座標最大値

        //座標
        private float _firstX;//タッチ開始座標
        private float _firstY;//タッチ開始座標
        private float _beforeX;//しばらく前のタッチ座標
        private float _beforeTargetX;//しばらく前のターゲット座標

        //移動パワー
        private float _movePower;

        //ボタン押しているステータス
        private bool _isPressBtn;
        private bool _isPressInfo;
        private bool _isMustSwipe;

        //詳細ボタン、ステージボタンどちらかを押した
        private bool _anyPressed;

        //タブレット
        private bool _isTablet;
        private float _addY;

        //座標
        private float _width;
        private float _height;

        //時間
        private float _t0;
        /// <summary>
        /// _t0 is the touch start time and drops to 0 once the gesture is judged a drag or hold;
        /// _t1 and _pX0/_pX1, _pY0/_pY1 hold the last two touch samples, whose X difference gives
        /// the flick speed.
        /// </summary>
        private float _t1;
        private float _pX0;
        private float _pY0;
        private float _pX1;
        private float _pY1;

        /************************************************
        //	公開static
        ************************************************/
        public static string GO_STAGE = "GO_STAGE_StageViewBattleMap";
        public static string SHOW_INFO = "SHOW_INFO_StageViewBattleMap";

        /************************************************
        //	公開メソッド
        ************************************************/
        public StageViewBattleMap(LWF.Movie mc, float width, float height, bool isTablet):base(mc) {
            _btnMc = this.mc.SearchMovieInstance("btnMc", true);
            _btnBase = ButtonSearcher.search(_btnMc, "btn");
            _target = this.mc.SearchMovieInstance("target",true);
            _isTablet = isTablet;

            _width = width;
            _height = height;
            // Stretches the touch surface to cover the whole screen.
            _btnMc.scaleX = _width / _btnBase.width;
            _btnMc.scaleY = _height / _btnBase.height;

            SHOW_AREA_W = width;
            VISIBLE_MIN = width + 50;

            // Centres a 640-high layout: for height 768 the offset is (768 - 640) / 2 = 64,
            // subtracted from touch Y in every hit test.
            _addY = (_height - 640) / 2;
        }

        //初期化
        public void init(ListEx<StageData> stageDataArr) {
            _btnArr = new ListEx<StageUnitBattleMap>();
            int max = stageDataArr.Length;
            for (int i = 0; i < max; i++) {
                StageData stageData = (StageData)stageDataArr[i];
                string linkage = i % 2 == 0 ? LINKAGE_UNIT1 : LINKAGE_UNIT2;
                // Each unit is attached as xunit plus its index, the same names finalize detaches.
                _target.AttachMovie(linkage,
                    "xunit" + i,
                    -1,
                    false,
                    (_) => { },
                    (m) => {
                        StageUnitBattleMap stage = new StageUnitBattleMap(m);
                        stage.init(stageData.StageId,stageData.StageNum,
                            stageData.StageName,stageData.IsYet,stageData.IsNew,
                            stageData.IsClear,stageData.IsDarkLord,stageData.IsLastStage,
                            stageData.DamageNum,stageData.DamageLv,(int)stageData.MateriaNum,
                            (int)stageData.OrbNum,stageData.NumGetRune,
                            stageData.NumAllRune,stageData.DarkLordName);
                        // Placed at (BTN_W + DISTANCE_X) * i along the target, e.g. 305 * 3 = 915
                        // for the fourth stage.
                        stage.show((BTN_W + DISTANCE_X) * i, _width,stageData.IsLastStage);
                        _btnArr.Add(stage);
                    },
                    (_) => { },
                    (_) => { },
                    (_) => { },
                    (_) => { }
                );
            }

            int btnMax = _btnArr.Length;
            // Scrolling is needed only when the row is wider than the screen. With 10 stages on a
            // 1136 screen, 3050 - 1136 = 1914, so _btnsW = 1914 - 7 + 0 = 1907 and _target.x
            // ranges from -1907 to 7.
            if ((((DISTANCE_X + BTN_W) * btnMax) - SHOW_AREA_W) > 0) {
                _btnsW = ((BTN_W + DISTANCE_X) * btnMax) - SHOW_AREA_W - TARGET_X + DISTANCE_X;
                _isMustSwipe = true;
            } else {
                // _btnsW is not set on this path, so it keeps its earlier value, 0 on a new view,
                // and _checkSwipe returns at once.
                _isMustSwipe = false;
            }
            _setSwipe();
        }

        //new表示開放
        public void setNew(int stageNum,bool isNew) {
            StageUnitBattleMap btn = (StageUnitBattleMap)_btnArr[stageNum - 1];
            btn.setNew(isNew);
        }

        //回復制限時間
        public void restoreTimeCount(int stageNum, int nowHPNum, int maxHPNum,int restoreTime) {
            StageUnitBattleMap btn = (StageUnitBattleMap)_btnArr[stageNum - 1];
            btn.restoreTimeCount(nowHPNum,maxHPNum,restoreTime);
        }

        //スタミナ回復時間を消す処理
        public void hideRestoreTime(int stageNum) {
            StageUnitBattleMap btn = (StageUnitBattleMap)_btnArr[stageNum - 1];
            btn.hideRestoreView();
        }

        //ステージクリアのエフェクト表示
        public void showEffectStageClear(int stageNum) {
            StageUnitBattleMap btn = (StageUnitBattleMap)_btnArr[stageNum - 1];
            btn.showEffectStageClear();
        }

        // ========================================
        // private
        // ========================================

        //ステージ選択時
        private void _onPressBtn() {
            // Notifies the tutorial engine before dispatching GO_STAGE with the pressed unit's
            // stage id.
            TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.NpcStage, null);
            OnTap();
            DispatchEventE(new object[] { GO_STAGE, _nowBtn.getStageId() });
        }

        //ステージ詳細情報
        private void _onPressInfo() {
            OnTap();
            DispatchEventE(new object[] { SHOW_INFO, _nowBtn.getStageId() });
        }

        //表示しているボタンを判定する処理
        private void _checkShowcaseVisible() {
            int max = _btnArr.Length;
            for (int i = 0; i < max; i++) {
                StageUnitBattleMap btn = (StageUnitBattleMap)_btnArr[i];
                if (btn != null) { 
                    // Edges are measured after adding _target.x; with width 1136, _target.x -600
                    // and a button at 1830, the left edge 1230 exceeds 1186, so it is hidden.
                    float leftX = btn.getX() + _target.x;
                    float rightX = btn.getX() + BTN_W + _target.x;
                    if(leftX > VISIBLE_MIN || rightX < VISIBLE_MAX) {
                        btn.setVisible(false);
                    } else {
                        btn.setVisible(true);
                    }
                }
            }
        }

        //ボタンの処理を開始する処理
        private void _setSwipe(bool shouldStartSwipeImmeidately = false) {
            // Resets the per-gesture flags and removes every touch and frame handler, so none from
            // the previous gesture or inertia run survives.
            _anyPressed = false;
            _isPressBtn = false;
            _isPressInfo = false;

            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            // true is used when a press interrupts inertia, so that touch starts a swipe at once
            // instead of waiting for another press.
            if (shouldStartSwipeImmeidately)
            {
                _startSwipe();
            }
            else
            {
                _btnBase.AddEH(LwfButtonEvent.PRESS, () =>
                {
                    _startSwipe();
                });
            }
        }

        //スワイブ始まる部分
        private void _startSwipe() {
            initTouchScale();

            // PRESS is removed so another press cannot restart the gesture while this one is
            // active.
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _nowBtn = null;

            _firstX = touchX;
            _firstY = touchY;
            // A non-zero _t0 means the touch is still undecided between tap, hold and drag.
            _t0 = _t1 = Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeX = _firstX;
            _beforeTargetX = _target.x;

            _btnBase.AddEH(LwfButtonEvent.RELEASE, () => {
                _endSwipe();
            });

            _btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () => {
                _endSwipe();
            });

            // Frame tracking runs only when the row can scroll; otherwise taps are decided
            // entirely in _endSwipe.
            if (_isMustSwipe) {
                mc.AddEH(LwfEvent.ENTER_FRAME, () => {
                    float nowX = touchX;
                    float nowY = touchY;
                    var nowT = Time.time;
                    // While undecided, _checkSwipe runs every frame; afterwards a new sample is
                    // taken only when the touch moved or 0.3 seconds passed, shifting the previous
                    // sample into _pX0/_pY0.
                    if (_t0 != 0) {
                        _checkSwipe();
                    } else  if(_pX1 != nowX || _pY1 != nowY || nowT - _t1 > 0.3f) {
                        _t1 = nowT;
                        _pX0 = _pX1;
                        _pX1 = nowX;
                        _pY0 = _pY1;
                        _pY1 = nowY;
                        _checkSwipe();
                    }
                });
            }
        }

        //押したボタンの判定
        private void _checkBtnPush() {
            int max = _btnArr.Length;
            for (int i = 0; i < max; i++) {
                StageUnitBattleMap btn = (StageUnitBattleMap)_btnArr[i];
                SizeData sizeInfo = btn.getSizeBtnInfo();
                // The touch start is converted to unit coordinates by removing the target offset
                // and _addY.
                if (sizeInfo.isContain(_firstX - _target.x, _firstY - _target.y - _addY)) {
                    _nowBtn = btn;
                    // The info area is tested first and wins; a stage area counts only for stages
                    // not marked yet, and the first match ends the search.
                    _isPressInfo = true;
                    _nowBtn.pressInfo();
                    _anyPressed = true;
                    break;
                } else if(!btn.getIsYet()){
                    SizeData sizeStage = btn.getSizeBtn();
                    if (sizeStage.isContain(_firstX - _target.x, _firstY - _target.y - _addY)) {
                        _nowBtn = btn;
                        _isPressBtn = true;
                        _anyPressed = true;
                        break;
                    }
                }
            }
        }

        //スワイプ処理開始
        private void _checkSwipe() {
            // Nothing to scroll, so drag, hold and press tracking are all skipped.
            if(_btnsW <= 0) {
                return;
            }

            float nowX = touchX;
            float nowY = touchY;

            if (_t0 != 0) {
                Vector2 v = new Vector2(nowX - _firstX, nowY - _firstY);
                float magnitude = v.magnitude;

                // if we have not exceeded the dragging threshold
                if (magnitude < ScreenParameters.DragStartThreshold) {
                    // Staying inside the threshold for over 0.3 seconds counts as a hold and picks
                    // the button so it shows press feedback; earlier frames return and wait.
                    if (Time.time - _t0 > 0.3f) {
                        _t0 = 0;
                        _checkBtnPush();
                    } else {
                        return;
                    }
                } else {
                    // Crossing the threshold first makes it a drag, and no button is picked.
                    _t0 = 0;
                }
            }

            if (_anyPressed) {
                // With a button pressed the delta below becomes 0, so the row does not move under
                // the finger.
                nowX = _beforeX;
            }

            // Moving the finger from 400 to 380 subtracts 20 from _target.x, shifting the row 20
            // left.
            _target.x -= _isMustSwipe ? (_beforeX - nowX) : 0;

            if (_target.x < -_btnsW) {
                _target.x = -_btnsW;
            } else if (_target.x > TARGET_X) {
                _target.x = TARGET_X;
            }

            _beforeX = nowX;
            _beforeTargetX = _target.x;
            _checkShowcaseVisible();
            _checkBtnPushing();
        }

        //ボタンを押しているときの判定
        private void _checkBtnPushing() {
            // Uses the last sampled touch (_pX1, _pY1), not the live one; leaving the info area
            // also calls releaseInfo, while leaving the stage area just drops the press.
            if (_nowBtn != null && (_isPressInfo || _isPressBtn)) { 

                if (_isPressInfo) {
                    SizeData sizeInfo = _nowBtn.getSizeBtnInfo();
                    if (sizeInfo.isOut(_pX1 - _target.x, _pY1 - _target.y - _addY)) {
                        _isPressInfo = false;
                        _nowBtn.releaseInfo();
                    }
                }

                if (_isPressBtn) {
                    SizeData sizeStage = _nowBtn.getSizeBtn();
                    if (sizeStage.isOut(_pX1 - _target.x, _pY1 - _target.y - _addY)) {
                        _isPressBtn = false;
                    }
                }
            }
        }

        //タッチ終了部分
        private void _endSwipe() {
            _checkShowcaseVisible();

            float nowX = touchX;
            float nowY = touchY;

            // A release that is still undecided and within the threshold is a quick tap, so the
            // button is picked and checked here.
            if (_t0 != 0) {
                Vector2 v = new Vector2(nowX - _firstX, nowY - _firstY);
                float magnitude = v.magnitude;

                // if we have not exceeded the dragging threshold
                if (magnitude < ScreenParameters.DragStartThreshold) {
                    _checkBtnPush();
                    _checkBtnPushing();
                }

                _t0 = 0;
            }

            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            // A tap fires only when the release X is within 1 of the start X: start 200 and
            // release 200.5 give sub -0.5, which counts.
            float sub = _firstX - nowX;
            bool isPress = false;
            if (_isPressInfo) {
                if (sub < 1 && sub > -1) {
                    isPress = true;
                    _onPressInfo();
                    _setSwipe();
                }
            } else if (_isPressBtn) {
                if (sub < 1 && sub > -1) {
                    isPress = true;
                    _onPressBtn();
                    _setSwipe();
                }
            }

            if (!isPress) {
                // Flick speed is the last sample delta; under 1 either way, or with nothing to
                // scroll, input is simply rearmed.
                _movePower = _isMustSwipe ? _pX1 - _pX0 : 0;
                if (_movePower < 1 && _movePower > -1 || _btnsW <= 0 || !_isMustSwipe) {
                    _setSwipe();
                } else {
                    // During inertia a new press restarts the gesture at once, and each frame
                    // moves the row through _lastMoveSwipe.
                    _btnBase.AddEH(LwfButtonEvent.PRESS, () => {
                        _setSwipe(true);
                    });
                    mc.AddEH(LwfEvent.ENTER_FRAME, () => {
                        _lastMoveSwipe();
                    });
                }
            }
        }

        //最後のモーション
        private void _lastMoveSwipe() {
            // Speed decays by 0.8 each frame: 20 becomes 16, then 12.8, and falls under 1 after 14
            // frames, ending the motion.
            _movePower *= 0.8f;
            _target.x += _movePower;
            if (_movePower < 1 && _movePower > -1) {
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }

            // Reaching either end of the range also stops the motion and rearms touch input.
            if (_target.x < -_btnsW) {
                _target.x = -_btnsW;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            } else if (_target.x > TARGET_X) {
                _target.x = TARGET_X;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }
            _checkShowcaseVisible();
        }

        //破棄
        override public void finalize() {
            // Handlers are cleared before the units are finalized and their xunit movies detached
            // under the names given in init.
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

            int max = _btnArr.Length;
            for (int i = 0; i < max; i++) {
                StageUnitBattleMap btn = (StageUnitBattleMap)_btnArr[i];
                btn.finalize();
                _target.DetachMovie("xunit" + i);
                btn = null;
            }
            _btnArr = null;
            _target = null;

            _nowBtn = null;

            _btnBase = null;
            base.finalize();
        }
    }
}
