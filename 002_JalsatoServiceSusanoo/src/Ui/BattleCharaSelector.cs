/*
 * Shows the battle's unit buttons as a horizontal strip and turns touches on it into selection
 * events. init attaches one BtnChara per lord, then one per soldier entry, inside the _target
 * movie. When the buttons are wider than the screen, the strip can also be dragged and flung.
 * Touch handling runs in a cycle: _setSwipe arms PRESS, and _startSwipe records the press point
 * and, on a swipeable strip, samples the touch every frame. Release or roll-out calls _endSwipe,
 * which settles tap versus drag, may call _onSelect to dispatch ON_SELECTED or USE_SKILL, and then
 * re-arms either at once or after the _lastMoveSwipe glide. Index-based public methods change
 * button state, and _nowBtnChara is shared between the touch code and putChara/getNowSolderData.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    public class BattleCharaSelector : ViewBase
    {
        // 定数を定義
        // 武将かどうかで分岐しないようにした
        private float TARGET_X = 8f;
        private string LINKAGE_BTNCHARA = "_battleCharaSelector_btnChara";
        /// <summary>
        /// Horizontal spacing between button centres; button i sits at 100 * i + 50, so button 3 is
        /// at 350.
        /// </summary>
        private float BTN_DISTANCE = 100f;

        // 変数定義
        private LWF.Movie _btnMc;
        private LWF.Button _btn;
        private LWF.Movie _target;
        /// <summary>
        /// Button order is the order of Add calls in init: lords first, then soldiers. The int
        /// button numbers taken by the public methods index this list.
        /// </summary>
        private ListEx<BtnChara> _btnCharaArr;
        /// <summary>
        /// The button under the current touch. _checkBtnPushing can swap it for _beforeBtnChara or
        /// clear it.
        /// </summary>
        private BtnChara _nowBtnChara;
        /// <summary>
        /// The button last passed to _onSelect; _checkBtnPushing falls back to it when the touch
        /// leaves _nowBtnChara.
        /// </summary>
        private BtnChara _beforeBtnChara;
        /// <summary>
        /// Touch point at press time; _checkBtnPush hit-tests against it.
        /// </summary>
        private float _firstX;
        private float _firstY;
        /// <summary>
        /// Last touch x already applied to _target.x by _checkSwipe.
        /// </summary>
        private float _beforeX;
        /// <summary>
        /// Farthest leftward scroll of _target, used as the lower clamp -_btnsW.
        /// </summary>
        private float _btnsW;
        private bool _isMustSwipe;
        /// <summary>
        /// Set once a held touch selects a button; _checkSwipe then stops moving the strip for the
        /// rest of that touch.
        /// </summary>
        private bool _anyPressed;
        /// <summary>
        /// Scroll speed; _endSwipe sets it from the last two samples and _lastMoveSwipe decays it.
        /// </summary>
        private float _movePower;
        private float _width;
        private float _mcScale = 1f;
        private bool _isTablet;
        /// <summary>
        /// Lord buttons keyed by FieldObjectId, so btnHideSkillWait can find them by id.
        /// Dictionary.Add throws if two lords share an id.
        /// </summary>
        private Dictionary<uint, BtnChara> lordBtnArr;
        private bool _isCutInActive;

        private bool hideSkillWaitEffect;
        // 武将ボタンごとにスキル名を非表示にしたかどうか記録するimage番号リスト
        private HashSet<uint> hideSkillWaitTargetFieldObjectId;

        public BattleCharaSelector(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            // Tablets draw the strip 1.5 times larger. Layout then works in unscaled units, so a
            // width of 1200 becomes _width 800.
            if (isTablet)
            {
                _mcScale = 1.5f;
            }

            _width = width / _mcScale;

            // mc各種初期化
            this.mc.scaleX = this.mc.scaleY = _mcScale;

            _btnMc = this.mc.SearchMovieInstance("btnMc");
            _btn = ButtonSearcher.search(_btnMc, "btn");
            _target = this.mc["target"];
            // Places the strip 120 scaled units above the bottom edge.
            this.mc.y = height - 120f * _mcScale;
            _isTablet = isTablet;

            // Stretches the touch area over the full width; init narrows it again when the buttons
            // do not fill the width.
            _btnMc.scaleX = this._width / this._btn.width;

            // 部隊ボタン画像を表示するフレームの設定
            mc.lwf.FreezeAllowed = true;

            // The LWF may freeze, so visual changes below are followed by an Unfreeze call.
            hideSkillWaitTargetFieldObjectId = new HashSet<uint>();
        }

        public void init
        (
            ListEx<SoldierData> soldierDataArr,
            ListEx<SoldierData> lordDataArr,
            string unionFlagName
        )
        {
            // Resets the scroll to its rightmost position before the buttons are laid out.
            this._target.x = TARGET_X;
            this._btnCharaArr = new ListEx<BtnChara>();
            lordBtnArr = new Dictionary<uint, BtnChara>();

            int lordDataArrLength = lordDataArr.Length;

            // 武将データ分ボタンを表示
            for (int lordI = 0; lordI < lordDataArrLength; lordI++)
            {
                var lordData = lordDataArr[lordI];
                var btnChara = this._target.AttachMovie(LINKAGE_BTNCHARA, "btnChara" + lordI, -1, false, null, (LWF.Movie btnMC) =>
                {
                    var o = new BtnChara(btnMC);

                    o.init(lordData, true, "free_1");
                    var x = this.BTN_DISTANCE * lordI + this.BTN_DISTANCE / 2;
                    o.setX(x);
                    o.setEnable(true);

                    // Adding here fixes this button's index: lords take indices 0 to
                    // lordDataArrLength - 1.
                    this._btnCharaArr.Add(o);

                    lordBtnArr.Add(o.FieldObjectId, o);
                }, null, null, null, null);
            }

            var soldierDataArrLength = soldierDataArr.Length;

            // 兵数データ分ボタンを表示
            for (int soldierI = 0; soldierI < soldierDataArrLength; soldierI++)
            {
                var soldierData = soldierDataArr[soldierI];
                // Soldier buttons continue after the lords; with 2 lords, soldier 0 becomes button
                // 2, named "btnChara2".
                var btnNum = lordDataArrLength + soldierI;
                var btnChara = this._target.AttachMovie(LINKAGE_BTNCHARA, "btnChara" + btnNum, -1, false, null, (LWF.Movie btnMC) =>
                {
                    var o = new BtnChara(btnMC);

                    // A soldier named "unionGate" uses the caller's flag frame; every other button
                    // uses "free_1".
                    if (soldierData.getName() != "unionGate")
                    {
                        o.init(soldierData, false, "free_1");
                    }
                    else
                    {
                        o.init(soldierData, false, unionFlagName);
                    }

                    var btnNum2 = lordDataArrLength + soldierI;
                    var x = this.BTN_DISTANCE * btnNum2 + this.BTN_DISTANCE / 2;
                    o.setX(x);
                    o.setEnable(true);

                    this._btnCharaArr.Add(o);
                }, null, null, null, null);
            }

            // ボタンが左端と右端に来た時止まるようにする。その座標
            if (this.BTN_DISTANCE * this._btnCharaArr.Length > this._width)
            {
                // Example: 10 buttons need 1000 against a width of 800, so _btnsW = 1000 - 800 + 8
                // = 208, and _target.x may range from -208 to 8.
                this._btnsW = this.BTN_DISTANCE * this._btnCharaArr.Length - this._width + this.TARGET_X;
                this._isMustSwipe = true;
            }
            else
            {
                this._isMustSwipe = false;
                // Strip fits, so the touch area shrinks to cover only the buttons; 5 buttons give
                // 500 units.
                this._btnMc.scaleX = (this.BTN_DISTANCE * this._btnCharaArr.Length) / this._btn.width;
            }

            // Arms the first PRESS handler; no touch input is handled before init runs.
            this._setSwipe();
        }

        // 攻撃アニメーション中かどうかのフラグ
        public bool IsCutInActive
        {
            get
            {
                return _isCutInActive;
            }
            set
            {
                _isCutInActive = value;
            }
        }

        public bool IsDisableByActiveSkill { get; private set; }

        public void HideByActiveSkill()
        {
            // The flag is set before the buttons are hidden and cleared only after they are shown
            // again.
            IsDisableByActiveSkill = true;
            HideAllCharaButtons();
        }

        public void ShowByActiveSkill()
        {
            ShowAllCharaButtons();
            IsDisableByActiveSkill = false;
        }

        public void Unfreeze()
        {
            mc.lwf.Unfreeze();
        }

        private void HideAllCharaButtons()
        {
            foreach (var option in this._btnCharaArr)
            {
                option.setVisible(false);
            }
        }

        private void ShowAllCharaButtons()
        {
            foreach (var option in this._btnCharaArr)
            {
                option.setVisible(true);
            }
        }

        // 数値上限に達しているときはボタン表示を押せなくする
        public void btnSetDisable(int btnNum)
        {
            if (this._btnCharaArr == null || _btnCharaArr.Length <= btnNum || btnNum < 0)
            {
                return;
            }

            // Acts only on an enabled button, so repeated calls do not redraw.
            if (this._btnCharaArr[btnNum].getIsEnable())
            {
                this._btnCharaArr[btnNum].setDisable();
                mc.lwf.Unfreeze(15);
            }
        }

        public void btnSkillWait()
        {
            if (_nowBtnChara != null)
            {
                _nowBtnChara.ShowSkillWait();
                _nowBtnChara.HideSkillEffect();
                mc.lwf.Unfreeze(15);
            }
        }

        /// <summary>
        /// Only queues the id; the queued lord buttons change when btnHideSkillWait runs.
        /// </summary>
        public void HideSkillWaitEffect(uint fieldObjectId)
        {
            this.hideSkillWaitEffect = true;
            this.hideSkillWaitTargetFieldObjectId.Add(fieldObjectId);
        }

        public void btnHideSkillWait()
        {
            if (this.hideSkillWaitEffect == false)
            {
                return;
            }

            foreach (var fieldObjectId in hideSkillWaitTargetFieldObjectId)
            {
                // Ids with no lord button, including soldier ones, are skipped, yet they are still
                // cleared below.
                if (lordBtnArr.ContainsKey(fieldObjectId) == true)
                {
                    lordBtnArr[fieldObjectId].HideSkillWait();
                    lordBtnArr[fieldObjectId].ShowSkillEffect();
                }
            }

            this.hideSkillWaitTargetFieldObjectId.Clear();

            this.hideSkillWaitEffect = false;
            mc.lwf.Unfreeze(15);
        }

        public void btnSkillFinish(int btnNum)
        {
            if (this._btnCharaArr == null || _btnCharaArr.Length <= btnNum || btnNum < 0)
            {
                return;
            }

            // 必殺技を放った後、もう一度呼ばれるとTextureが作られないケースへの対応
            if (this._btnCharaArr[btnNum].isSkillFinish)
            {
                return;
            }

            this._btnCharaArr[btnNum].ShowSkillFinish();
            mc.lwf.Unfreeze(15);
        }

        // ボタン上に死亡モーションを表示し、ボタンを押せなくする
        public void Dead(int btnNum)
        {
            if (this._btnCharaArr == null || _btnCharaArr.Length <= btnNum || btnNum < 0)
            {
                return;
            }

            // Disables first, hides the skill button and unfreezes, then starts the death
            // animation on the button.
            this.btnSetDisable(btnNum);
            this._btnCharaArr[btnNum].HideSkillBtn();
            mc.lwf.Unfreeze(15);
            this._btnCharaArr[btnNum].Dead();
        }

        public bool IsEnableButton(int btnNum)
        {
            if (this._btnCharaArr == null || _btnCharaArr.Length <= btnNum || btnNum < 0)
            {
                return false;
            }

            return this._btnCharaArr[btnNum].getIsEnable();
        }

        // ボタン上に死亡モーションが表示されているかどうか
        public bool IsDead(int btnNum)
        {
            if (this._btnCharaArr == null || _btnCharaArr.Length <= btnNum || btnNum < 0)
            {
                return false;
            }

            return this._btnCharaArr[btnNum].IsDead();
        }

        // 数値が減った時にボタン表示を元に戻す
        public void btnSetEnable(int btnNum)
        {
            if (this._btnCharaArr == null || _btnCharaArr.Length <= btnNum || btnNum < 0)
            {
                return;
            }

            // 死亡した武将はボタンを押せない
            if (!this._btnCharaArr[btnNum].IsDead() && !this._btnCharaArr[btnNum].getIsEnable())
            {
                this._btnCharaArr[btnNum].setBackEnable();
            }
        }

        public void btnSkillGaugeSetNum(int btnNum, float currentGaugeNum, float maxGaugeNum)
        {
            var arrLength = this._btnCharaArr.Length;

            // Only the entry whose index equals btnNum is updated; an out-of-range btnNum changes
            // nothing.
            for (int i = 0; i < arrLength; i++)
            {
                if (i == btnNum)
                {
                    var o = this._btnCharaArr[i];
                    o.setSkillGauge(currentGaugeNum, maxGaugeNum);
                }
            }
        }

        // _btnのイベントハンドラに関する再定義。バグが多かったので少し変更。
        private void _setSwipe(bool shouldStartSwipeImmeidately = false)
        {
            // Each call starts from a clean state: the press lock is cleared and the old frame,
            // press, release and roll-out handlers are removed. This also ends a running
            // _lastMoveSwipe.
            this._anyPressed = false;

            this.mc.ClearEH(LwfEvent.ENTER_FRAME);
            this._btn.ClearEH(LwfButtonEvent.PRESS);
            this._btn.ClearEH(LwfButtonEvent.RELEASE);
            this._btn.ClearEH(LwfButtonEvent.ROLL_OUT);

            // Used when a press lands during a glide: the new swipe starts at once instead of
            // waiting for another press.
            if (shouldStartSwipeImmeidately && !IsCutInActive)
            {
                _startSwipe();
            }
            else
            {
                this._btn.AddEH(LwfButtonEvent.PRESS, () =>
                {
                    this._startSwipe();
                });
            }
        }

        private float _t0, _t1;
        private float _pX0, _pY0, _pX1, _pY1;

        private void _startSwipe()
        {
            // Refreshes touchX/touchY before they are read below.
            initTouchScale();

            // 攻撃アニメーション中のタッチを無効化
            if (IsCutInActive)
            {
                return;
            }

            // Removes PRESS so one touch cannot start a second swipe; _setSwipe adds it back.
            this._btn.ClearEH(LwfButtonEvent.PRESS);

            this._firstX = this.touchX;
            this._firstY = this.touchY;

            // A nonzero _t0 means tap versus drag is still undecided. _t1, _pX0/_pX1 and _pY0/_pY1
            // hold the time and the previous and latest touch samples.
            _t0 = _t1 = Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;

            this._beforeX = this._firstX;
            // Scroll position at press, the base that _checkSwipe measures _movePower from.
            _beforeTargetX = this._target.x;

            this._btn.AddEH(LwfButtonEvent.RELEASE, () =>
            {
                this._endSwipe();
            });
            this._btn.AddEH(LwfButtonEvent.ROLL_OUT, () =>
            {
                this._endSwipe();
            });

            // ボタンが左端と右端に来た時止まる時、
            if (this._isMustSwipe)
            {
                // The per-frame sampler exists only on a swipeable strip. On a fixed strip no
                // samples are taken, and _endSwipe decides from the release point alone.
                this.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    // ボタン画像フレームを表示する処理に1つでも存在すればボタン描画を更新してくれるらしい
                    mc.lwf.Unfreeze();

                    var x = this.touchX;
                    var y = this.touchY;
                    var t = Time.time;

                    // 最初は移動方向が定まってないので動かさない
                    if (_t0 != 0)
                    {
                        // While undecided, checks on every frame without recording a sample.
                        this._checkSwipe();
                        return;
                    }

                    // 座標が変わったか、300msec経つまでは待つ
                    if (_pX1 == x && _pY1 == y && t - _t1 <= 0.3f)
                    {
                        // A new sample is taken only when the touch moves or 0.3 seconds pass.
                        // _pX1 - _pX0 then reflects real movement, which _endSwipe uses as fling
                        // speed.
                        return;
                    }

                    // 移動前の座標を保存
                    _t1 = t;
                    _pX0 = _pX1;
                    _pX1 = x;
                    _pY0 = _pY1;
                    _pY1 = y;
                    this._checkSwipe();
                });
            }
        }

        // タッチされている場所のボタンがnowBtnCharaに格納される
        private void _checkBtnPush()
        {
            // Returns after the first button whose bounds contain the press point, whether or not
            // that button is accepted.
            var arrLength = this._btnCharaArr.Length;

            for (var i = 0; i < arrLength; i++)
            {
                var option = this._btnCharaArr[i];
                var sizeObj = option.getBtnSize();
                var minX = sizeObj.getMinX() + this._target.x;
                var maxX = sizeObj.getMaxX() + this._target.x;
                // Button bounds are local to the strip, so they are shifted by the scroll offset
                // and the strip's unscaled y before comparing with the touch.
                var minY = sizeObj.getMinY() + this.mc.y / _mcScale;
                var maxY = sizeObj.getMaxY() + this.mc.y / _mcScale;

                // 以下MatrixTest(直線状にならんだ四角形と1点）
                // ならまだ左右0の可能性があるandtap時左右0を受け付けないようになっているのでyesになることはない
                // xとyがymとbmの間にある時yes
                if
                (
                    this._firstX >= minX &&
                    this._firstX <= maxX &&
                    this._firstY >= minY &&
                    this._firstY <= maxY
                )
                {
                    // A button with a zero count is still accepted when its skill can be used.
                    if (!option.getIsZero() || option.getIsEnableSkill())
                    {
                        // The tutorial can block selecting button i. In that case nothing is
                        // selected and no tap is reported.
                        if (!TutorialEngine.Instance.ShouldSkip(Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit, i))
                        {
                            this._nowBtnChara = option;
                            TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.SelectUnit, i);
                            this._anyPressed = true;
                            OnTap();
                        }
                    }
                    break;
                }
            }
        }

        // _checkSwipeの中で使用される変数
        private float _beforeTargetX;

        /// <summary>
        /// Decides tap versus drag while _t0 is nonzero, then scrolls the strip by the touch's x
        /// movement and clamps it.
        /// </summary>
        private void _checkSwipe()
        {
            var x = this.touchX;
            var y = this.touchY;

            // 最初にタップされた時
            if (_t0 != 0)
            {
                var d = new Vector2(x - _firstX, y - _firstY);
                // Held in place: after 0.3 seconds the hold counts as a press on the button under
                // it; before that, nothing happens yet.
                if (d.magnitude < ScreenParameters.DragStartThreshold)
                {
                    // Swipe判定時間が切れた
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
                    // Moved past the drag threshold: this is a drag, and no button is pressed.
                    _t0 = 0;
                }
            }

            if (this._anyPressed)
            {
                // Once a button is pressed, the delta below is zero and the strip stays put for
                // the rest of the touch.
                x = this._beforeX;
            }

            // Dragging right raises x, so _beforeX - x is negative and _target.x grows, moving the
            // buttons with the finger.
            this._target.x -= this._isMustSwipe ? this._beforeX - x : 0;

            if (this._target.x < -this._btnsW)
            {
                this._target.x = -this._btnsW;
            }
            else if (this._target.x > TARGET_X)
            {
                this._target.x = TARGET_X;
            }

            // Total displacement since press; _endSwipe overwrites it with the last-sample speed.
            this._movePower = this._target.x - _beforeTargetX;
            this._beforeX = x;
            this._checkBtnPushing();
        }

        // タッチされている時、タッチされているボタンがないと、nowBtnCharaをかすりでタッチされられた場合にはもともとタッチされていたボタンに変える
        private void _checkBtnPushing()
        {
            if (this._nowBtnChara == null)
            {
                return;
            }

            var sizeObj = this._nowBtnChara.getBtnSize();
            var minX = sizeObj.getMinX() + this._target.x;
            var maxX = sizeObj.getMaxX() + this._target.x;
            var minY = sizeObj.getMinY() + this.mc.y / _mcScale;
            var maxY = sizeObj.getMaxY() + this.mc.y / _mcScale;

            // タッチ処理が終了した時(座標が確定した時)タッチされているボタンなし or 無→残という処理
            if (this._pX1 < minX || this._pX1 > maxX || this._pY1 < minY || this._pY1 > maxY)
            {
                if (this._beforeBtnChara != null && !this._beforeBtnChara.getIsZero())
                {
                    this._nowBtnChara = _beforeBtnChara;
                }
                else
                {
                    this._nowBtnChara = null;
                }
            }
        }

        private void _endSwipe()
        {
            var x = this.touchX;
            var y = this.touchY;

            // Released before tap versus drag was decided: a short release counts as a tap on the
            // press point.
            if (_t0 != 0)
            {
                var d = new Vector2(x - this._firstX, y - this._firstY);
                if (d.magnitude < ScreenParameters.DragStartThreshold)
                {
                    this._checkBtnPush();
                    this._checkBtnPushing();
                }
                _t0 = 0;
            }

            this.ClearEH(LwfEvent.ENTER_FRAME);
            this._btn.ClearEH(LwfButtonEvent.RELEASE);
            this._btn.ClearEH(LwfButtonEvent.ROLL_OUT);

            // ボタンが左端と右端に来た時止まる時
            if (this._isMustSwipe)
            {
                // The finger must end within 1 unit of its press x for the release to select.
                var changeX = this._firstX - x;

                // 1つだけ指でタッチして離した場合
                if (changeX < 1f && changeX > -1f)
                {
                    if (this._nowBtnChara != null && this._nowBtnChara.getIsEnable())
                    {
                        this._onSelect();
                    }
                }

                // Fling speed from the last two samples; under 1 unit there is no glide.
                this._movePower = this._pX1 - this._pX0;

                if (this._movePower < 1f && this._movePower > -1f)
                {
                    this._setSwipe();
                }
                // 離す最後の瞬間に移動する時
                else
                {
                    // A new press during the glide calls _setSwipe(true), which removes the glide
                    // handler and starts the new swipe at once.
                    this._btn.AddEH(LwfButtonEvent.PRESS, () =>
                    {
                        this._setSwipe(true);
                    });

                    this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
                    {
                        this._lastMoveSwipe();
                    });
                }
            }
            // 1つだけ指でタッチして離した場合
            else
            {
                if (this._nowBtnChara != null && this._nowBtnChara.getIsEnable())
                {
                    this._onSelect();
                }

                this._setSwipe();
            }
        }

        // 動いている時マスではなくアマるというアニメーション
        private void _lastMoveSwipe()
        {
            // Speed decays by 0.8 per frame; starting at 10, it falls below 1 after 11 frames (10
            // * 0.8^11 ≈ 0.86), and the glide stops.
            this._movePower *= 0.8f;
            this._target.x += this._movePower;

            if (this._target.x < -this._btnsW)
            {
                this._target.x = -this._btnsW;
            }
            else if (this._target.x > TARGET_X)
            {
                this._target.x = TARGET_X;
            }

            if (this._movePower < 1f && this._movePower > -1f)
            {
                this.ClearEH(LwfEvent.ENTER_FRAME);
                this._setSwipe();
            }

            if (this._target.x < -this._btnsW)
            {
                this._target.x = -this._btnsW;
                this.ClearEH(LwfEvent.ENTER_FRAME);
                this._setSwipe();
            }
            else if (this._target.x > TARGET_X)
            {
                this._target.x = TARGET_X;
                this.ClearEH(LwfEvent.ENTER_FRAME);
                this._setSwipe();
            }
            _beforeTargetX = this._target.x;
        }

        private void _onSelect()
        {
            //選択を廃止したのでbtnの選択をすべて消し、これからタッチされるボタンのみを選択できます。
            var arrLength = this._btnCharaArr.Length;
            // Re-enables every button first, so only the button chosen now can end up disabled as
            // the current selection.
            for (var i = 0; i < arrLength; i++)
            {
                this._btnCharaArr[i].setEnable(true);
            }

            // A button without a usable skill becomes the placement selection; one with a ready
            // skill that is not waiting requests skill use instead.
            if (!this._nowBtnChara.getIsEnableSkill())
            {
                this._nowBtnChara.setEnable(false);
                DispatchE(BattleCharaSelectorEvent.ON_SELECTED);
            }
            else if (!this._nowBtnChara.isSkillWait)
            {
                DispatchE(BattleCharaSelectorEvent.USE_SKILL);
            }

            // Remembered even when no event fires, for _checkBtnPushing's fallback.
            this._beforeBtnChara = this._nowBtnChara;
        }

        public void UsedSkill(int buttonNumber)
        {
            var uc = this._btnCharaArr[buttonNumber];
            uc.endSkill();
        }

        // 選択している武将（兵？）のデータ、データにはname,descriptionArr, entercountArr,dieを渡している？
        public SoldierData getNowSolderData()
        {
            if (this._nowBtnChara != null)
            {
                return this._nowBtnChara.getSoldierData();
            }
            return null;
        }

        // ユニット配置が可能かどうかの判定
        public bool canPutNowSoldier()
        {
            // Placement needs a selected button with at least one unit left.
            if (this._nowBtnChara != null && this._nowBtnChara.getSoldierData().getNum() > 0)
            {
                return true;
            }
            return false;
        }

        // numberが減った武将boxを元に戻す
        public void cancelChara(string charaName)
        {
            foreach (var chara in this._btnCharaArr)
            {
                // Only the first button with a matching soldier name gets its count back.
                if (chara.getSoldierData().getName() == charaName)
                {
                    chara.plusCharaNum();
                    break;
                }
            }
        }

        public void putChara()
        {
            if (this._nowBtnChara != null)
            {
                this._nowBtnChara.minusCharaNum();
            }

            // Clears the selection once the count hits zero, so canPutNowSoldier returns false
            // until another button is chosen.
            if (this._nowBtnChara != null && this._nowBtnChara.getIsZero())
            {
                this._nowBtnChara = null;
            }
        }

        public override void finalize()
        {
            var arrLength = this._btnCharaArr.Length;
            for (var i = 0; i < arrLength; i++)
            {
                var option = this._btnCharaArr[i];
                option.finalize();
                // Detaches by the same "btnChara" + index names that init gave the buttons.
                this._target.DetachMovie("btnChara" + i);
                option = null;
            }

            this._btnCharaArr = null;
            this._nowBtnChara = null;
            this._beforeBtnChara = null;
            // Removes every touch handler, so no callback runs after the references below are
            // nulled.
            this.ClearEH(LwfEvent.ENTER_FRAME);
            this._btn.ClearEH(LwfButtonEvent.PRESS);
            this._btn.ClearEH(LwfButtonEvent.RELEASE);
            this._btn.ClearEH(LwfButtonEvent.ROLL_OUT);
            this._target = null;
            this._btn = null;
            this._btnMc = null;

            base.finalize();
        }
    }
}
