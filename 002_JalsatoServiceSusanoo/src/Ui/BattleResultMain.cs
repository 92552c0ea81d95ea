
/*
 * Drives the main result screen after a battle. It shows a win or lose animation with particle
 * effects, reward, damage and bonus panels, a unit scroll or multi-user list, and back-home,
 * treasure and share buttons. The constructor lays out and hides parts. The caller must then run
 * init or initMulti; both call initCommon, which uses the result string to pick effects and the
 * animation frame, wires the buttons, and then loads a scroll into targetScroll. When the result
 * animation raises ON_SHOW_RESULT, _onShowResult fades in the panels, scroll and buttons. For
 * wins, a per-frame handler on effectManager attaches a new particle movie every INSTANCE_TIME
 * seconds, and finalize tears down effects, handlers and scrolls.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    using UnityEngine;

    //----------------------------------------------------------------------
    // サークル計略戦リザルト画面のメインUIビュー
    //----------------------------------------------------------------------
    /// <summary>
    /// <para>サークル計略戦リザルト画面のメインビュー</para>
    /// </summary>
    internal class BattleResultMain : ViewBase
    {
        /// <summary>
        /// Linkage names of the effect movies. Each *_BASE name is completed by EffectUpdate with a
        /// digit from 0 to EFFECT_COUNTER_MAX - 1, which produces the numbered names listed below.
        /// </summary>
        private const string LINKAGE_EFFECT_LOSE = "_battleResultMain__effect_effectLose";
        private const string LINKAGE_EFFECT_WIN100_BASE = "_battleResultMain__effect_effectWin100_";
        private const string LINKAGE_EFFECT_WIN75_BASE = "_battleResultMain__effect_effectWin75_";
        private const string LINKAGE_EFFECT_WIN50_BASE = "_battleResultMain__effect_effectWin50_";
        private const string LINKAGE_EFFECT_WIN100_0 = "_battleResultMain__effect_effectWin100_0";
        private const string LINKAGE_EFFECT_WIN75_0 = "_battleResultMain__effect_effectWin75_0";
        private const string LINKAGE_EFFECT_WIN50_0 = "_battleResultMain__effect_effectWin50_0";
        private const string LINKAGE_EFFECT_WIN100_1 = "_battleResultMain__effect_effectWin100_1";
        private const string LINKAGE_EFFECT_WIN75_1 = "_battleResultMain__effect_effectWin75_1";
        private const string LINKAGE_EFFECT_WIN50_1 = "_battleResultMain__effect_effectWin50_1";
        private const string LINKAGE_EFFECT_WIN100_2 = "_battleResultMain__effect_effectWin100_2";
        private const string LINKAGE_EFFECT_WIN75_2 = "_battleResultMain__effect_effectWin75_2";
        private const string LINKAGE_EFFECT_WIN50_2 = "_battleResultMain__effect_effectWin50_2";
        private const string LINKAGE_EFFECT_WIN100_3 = "_battleResultMain__effect_effectWin100_3";
        private const string LINKAGE_EFFECT_WIN75_3 = "_battleResultMain__effect_effectWin75_3";
        private const string LINKAGE_EFFECT_WIN50_3 = "_battleResultMain__effect_effectWin50_3";
        private const string LINKAGE_EFFECT_WIN100_4 = "_battleResultMain__effect_effectWin100_4";
        private const string LINKAGE_EFFECT_WIN75_4 = "_battleResultMain__effect_effectWin75_4";
        private const string LINKAGE_EFFECT_WIN50_4 = "_battleResultMain__effect_effectWin50_4";
        /// <summary>
        /// Names of scene GameObjects that carry an LwfUIEffect component; they are looked up with
        /// GameObject.Find.
        /// </summary>
        private const string GAME_OBJECT_NAME_LOSE = "EF_lose_UI";
        private const string GAME_OBJECT_NAME_WIN_100 = "EF_win_100percent_UI";
        private const string GAME_OBJECT_NAME_WIN_75 = "EF_win_75percent_UI";
        private const string GAME_OBJECT_NAME_WIN_50 = "EF_win_50percent_UI";
        private const string ON_SHOW_RESULT = "onShowResultBattleResult";
        /// <summary>
        /// Number of effect slots, effect0 through effect4. EffectUpdate cycles through them and
        /// EffectDestory loops over them.
        /// </summary>
        private const int EFFECT_COUNTER_MAX = 5;
        /// <summary>
        /// Seconds between periodic effect attachments, measured with Time.time.
        /// </summary>
        private const float INSTANCE_TIME = 1.0f;

        private SubButton _btnBackHome = null;

        private SubButton _btnTreasure = null;

        private SubButton _btnShare = null;

        private LWF.Movie _targetScroll = null;

        private BattleResultRewardView _rewardView = null;

        private BattleResultDamageView _damageView = null;

        private BattleResultBonusView _bonusView = null;

        private LWF.Movie _effectManager = null;

        private LWF.Movie _targetEffect = null;

        private ViewBase _result = null;

        private LWF.Movie _black = null;

        private LWF.Button _btn = null;

        private BattleResultUnitScroll _unitScroll = null;

        private ListEx<SoldierData> _lordDataArr = null;

        private ListEx<SoldierData> _soldierDataArr = null;

        private BattleResultMulti _multiResult = null;

        private int _width = 0;

        private int _height = 0;

        private bool _isTablet = false;

        private float _firstScaleX = 0.0f;

        private float _firstScaleY = 0.0f;

        private bool shouldShowShareButton = false;

        private ListEx<BattleResultMultiUserData> multiDataArr = null;

        /// <summary>
        /// Set only by EffectPostLoad for a win; while it is false, EffectUpdate does nothing.
        /// </summary>
        private bool viewingResult;

        /// <summary>
        /// Base linkage name for the periodic effects; while it is empty, no cycle runs.
        /// </summary>
        private string updateEffectLink = string.Empty;

        /// <summary>
        /// Scene object whose UI effect EffectDestory shuts down; empty means no lookup is done.
        /// </summary>
        private string findGameObjectName = string.Empty;

        /// <summary>
        /// Next slot index to attach, wrapping within 0 to EFFECT_COUNTER_MAX - 1.
        /// </summary>
        private int effectCounter;

        /// <summary>
        /// Time.time of the last periodic attachment, or of EffectPostLoad before the first one.
        /// </summary>
        private float prevInstanceTime;

        //==============================
        // function
        //==============================
        public BattleResultMain(LWF.Movie mc, int width, int height, bool isTablet) : base(mc)
        {
            this._btnBackHome = new SubButton(this.mc.SearchMovieInstance("btnBackHomeBattleResult"));
            this._btnTreasure = new SubButton(this.mc.SearchMovieInstance("btnTreasureBattleResult"));
            this._btnShare = new SubButton(this.mc.SearchMovieInstance("btnShareBattleResult"));
            this._targetScroll = this.mc.SearchMovieInstance("targetScroll");
            this._rewardView = new BattleResultRewardView(this.mc.SearchMovieInstance("rewardView"));
            this._damageView = new BattleResultDamageView(this.mc.SearchMovieInstance("damageView"));
            this._bonusView = new BattleResultBonusView(this.mc.SearchMovieInstance("bonusView"));
            this._result = new ViewBase(this.mc.SearchMovieInstance("result"));
            this._effectManager = this.mc.SearchMovieInstance("effectManager");
            this._targetEffect = this.mc.SearchMovieInstance("targetEffect");
            this._black = this.mc.SearchMovieInstance("black");
            this._btn = ButtonSearcher.search(this._black, "btn");
            this._isTablet = isTablet;

            // Tablets use a halved layout space with the view drawn at double scale; for example
            // 2048 becomes 1024 and is rendered back at 2048.
            if (isTablet) {
                this._width = MathEx.Floor(width * 0.5f);
                this._height = MathEx.Floor(height * 0.5f);
                this.mc.scaleX = this.mc.scaleY = 2.0f;
            } else {
                this._width = width;
                this._height = height;
            }

            // The authored backdrop scale is saved so finalize can restore it.
            this._firstScaleX = this._black.scaleX;
            this._firstScaleY = this._black.scaleY;
            // Centres the view in the leftover space; for example (1024 - 400) / 2 = 312. The
            // offset is doubled on tablets to map the halved layout back to full screen units.
            this.mc.x = (this._width - this._btn.width * this._black.scaleX) / 2.0f;
            this.mc.y = (this._height - this._btn.height * this._black.scaleY) / 2.0f;
            if (this._isTablet) {
                this.mc.x *= 2.0f;
                this.mc.y *= 2.0f;
            }

            // Stretches the backdrop's button area to cover the layout area; for example 1024 /
            // 400 = 2.56.
            float scaleX = this._width / this._btn.width;
            this._black.scaleX = scaleX;
            float scaleY = this._height / this._btn.height;
            this._black.scaleY = scaleY;
            // The backdrop is pulled back by the view offset to start at the top-left corner; on
            // tablets it uses half the offset because it sits inside the view scaled by 2.
            this._black.x = !this._isTablet ? -this.mc.x : -this.mc.x / 2.0f;
            this._black.y = !this._isTablet ? -this.mc.y : -this.mc.y / 2.0f;
            this._black.alpha = 0.0f;

            // Anchors effects at the centre of the layout space, using integer halving; for
            // example a width of 1025 gives 512.
            this._targetEffect.x = (float)(this._width / 2);
            this._targetEffect.y = (float)(this._height / 2);

            // Reward and damage views start hidden. Back-home, treasure and bonus stay visible at
            // alpha 0 so a later tween only has to raise alpha. Share stays hidden until
            // _onShowResult checks shouldShowShareButton.
            this._rewardView.setVisible(false);
            this._damageView.setVisible(false);
            this._btnBackHome.setAlpha(0.0f);
            this._btnShare.setVisible(false);
            this._btnTreasure.setAlpha(0.0f);
            this._bonusView.setAlpha(0.0f);
        }

        /// <summary>
        /// サークル計略戦リザルト初期化処理
        /// </summary>
        /// <param name="result">リザルト文言</param>
        /// <param name="nMateria">魔石数</param>
        /// <param name="nOrb">結晶数</param>
        /// <param name="nCrown">王冠数</param>
        /// <param name="nTreasure">宝物数</param>
        /// <param name="nDamage">ダメージ</param>
        /// <param name="damageLv">ダメージの表示設定</param>
        /// <param name="leagueIconName">個人ボーナスのアイコン名</param>
        /// <param name="getBonus">ボーナスを獲得したかどうか</param>
        /// <param name="bonusMateria">魔石ボーナス</param>
        /// <param name="bonusOrb">結晶ボーナス</param>
        /// <param name="unionLeagueIconName">サークルボーナスのアイコン名</param>
        /// <param name="unionMateriaNum">サークル魔晶石ボーナス数</param>
        /// <param name="unionOrbNum">サークル結晶ボーナス数</param>
        /// <param name="lordDataArr">君主ステータス配列</param>
        /// <param name="soldierDataArr">兵ステータス配列</param>
        /// <param name="useUnionFlagName">使用するサークル旗の名前</param>
        public void init(
            string result,
            int nMateria,
            int nOrb,
            int nCrown,
            int nTreasure,
            int nDamage,
            int damageLv,
            string leagueIconName,
            bool getBonus,
            int bonusMateria,
            int bonusOrb,
            string unionLeagueIconName,
            int unionMateriaNum,
            int unionOrbNum,
            ListEx<SoldierData> lordDataArr,
            ListEx<SoldierData> soldierDataArr,
            string useUnionFlagName,
            bool isPvp,
            bool shouldShowShareButton)
        {
            // Stored so that _onShowResult can decide whether to reveal the share button.
            this.shouldShowShareButton = shouldShowShareButton;
            this.initCommon(result, nMateria, nOrb, nCrown, nTreasure, nDamage, damageLv,
                leagueIconName, getBonus, bonusMateria, bonusOrb, unionLeagueIconName,
                unionMateriaNum, unionOrbNum, isPvp);
            // These fields are read by the scroll callback below. Unlike the replay view, the
            // callback does not reveal anything; the scroll appears only if _onShowResult runs
            // after it has been built, and otherwise it stays hidden.
            this._lordDataArr = lordDataArr;
            this._soldierDataArr = soldierDataArr;
            this._attachLWF(this._targetScroll, "battleResultUnitScroll", "unitScroll", ()=> {
                this._unitScroll = new BattleResultUnitScroll(this._targetScroll["unitScroll"], this._width, this._height, this._isTablet);
                this._unitScroll.init(this._lordDataArr, this._soldierDataArr, useUnionFlagName);
                this._unitScroll.setVisible(false);
            });
        }

        /// <summary>
        /// サークル計略戦リザルト初期化処理
        /// </summary>
        /// <param name="result">リザルト文言</param>
        /// <param name="nMateria">魔石数</param>
        /// <param name="nOrb">結晶数</param>
        /// <param name="nCrown">王冠数</param>
        /// <param name="nTreasure">宝物数</param>
        /// <param name="nDamage">ダメージ</param>
        /// <param name="damageLv">ダメージの表示設定</param>
        /// <param name="leagueIconName">個人ボーナスのアイコン名</param>
        /// <param name="getBonus">ボーナスを獲得したかどうか</param>
        /// <param name="bonusMateria">魔晶石ボーナス</param>
        /// <param name="bonusOrb">結晶ボーナス</param>
        /// <param name="unionLeagueIconName">サークルリーグのアイコン名</param>
        /// <param name="unionMateriaNum">サークル魔晶石ボーナス数</param>
        /// <param name="unionOrbNum">サークル結晶ボーナス数</param>
        /// <param name="userDataArr">ユーザ情報</param>
        public void initMulti(
            string result,
            int nMateria,
            int nOrb,
            int nCrown,
            int nTreasure,
            int nDamage,
            int damageLv,
            string leagueIconName,
            bool getBonus,
            int bonusMateria,
            int bonusOrb,
            string unionLeagueIconName,
            int unionMateriaNum,
            int unionOrbNum,
            bool isPvp,
            ListEx<BattleResultMultiUserData> userDataArr,
            bool shouldShowShareButton)
        {
            this.shouldShowShareButton = shouldShowShareButton;
            // Kept so that showMultiSoldierDetail can look up players when SHOW_INFO fires.
            this.multiDataArr = userDataArr;
            this.initCommon(result, nMateria, nOrb, nCrown, nTreasure, nDamage, damageLv,
                leagueIconName, getBonus, bonusMateria, bonusOrb, unionLeagueIconName,
                unionMateriaNum, unionOrbNum, isPvp);
            // Attaches the multi-user list under the name multiResult, which finalize later
            // detaches; it is left hidden for _onShowResult to reveal.
            this._attachLWF(this._targetScroll, "battleResultMulti", "multiResult", ()=> {
                this._multiResult = new BattleResultMulti(this._targetScroll["multiResult"], this._width, this._height);
                // The player ID must arrive as a boxed ulong in LWF.Movie.args[1], or the unboxing
                // cast throws.
                this._multiResult.AddEH(BattleResultMultiEvent.SHOW_INFO, ()=> {
                    showMultiSoldierDetail((ulong)LWF.Movie.args[1]);
                });
                this._multiResult.init(userDataArr);
                this._multiResult.setVisible(false);
            });
        }

        /// <summary>
        /// サークル計略戦リザルト初期化共通処理
        /// <para>initとinitMultiから呼び出される</para>
        /// </summary>
        /// <param name="result">リザルト文言</param>
        /// <param name="nMateria">魔石数</param>
        /// <param name="nOrb">結晶数</param>
        /// <param name="nCrown">王冠数</param>
        /// <param name="nTreasure">宝物数</param>
        /// <param name="nDamage">ダメージ</param>
        /// <param name="damageLv">ダメージの表示設定</param>
        /// <param name="leagueIconName">個人ボーナスのアイコン名</param>
        /// <param name="getBonus">ボーナスを獲得したかどうか</param>
        /// <param name="bonusMateria">魔石ボーナス</param>
        /// <param name="bonusOrb">結晶ボーナス</param>
        /// <param name="unionLeagueIconName">サークルボーナスのアイコン名</param>
        /// <param name="unionMateriaNum">サークル魔晶石ボーナス数</param>
        /// <param name="unionOrbNum">サークル結晶ボーナス数</param>
        public void initCommon(
            string result,
            int nMateria,
            int nOrb,
            int nCrown,
            int nTreasure,
            int nDamage,
            int damageLv,
            string leagueIconName,
            bool getBonus,
            int bonusMateria,
            int bonusOrb,
            string unionLeagueIconName,
            int unionMateriaNum,
            int unionOrbNum,
            bool isPvp)
        {
            // OnShowResultが呼ばれた時か
            this._result.lwfSetEventHandler(BattleResultMain.ON_SHOW_RESULT, (LWF.Movie m, LWF.Button b)=> {
                // _onShowResult clears this handler as its first step, so the reveal runs once
                // even if the event fires again.
                this._onShowResult(getBonus);
            });

            // Defaults to lose, so a result string outside the four cases plays the lose frame
            // with no effect attached. For such a string the per-frame handler below is still
            // added, but EffectUpdate stays idle because updateEffectLink remains empty.
            string frameName = "lose";
            switch (result)
            {
            case "lose":
                this._targetEffect.AttachMovie(BattleResultMain.LINKAGE_EFFECT_LOSE, "effect0");
                // For a loss, finds the existing lose effect object in the scene and, if its
                // effect is still alive, sets it to stop at its end with a frame offset of 30.
                GameObject loseEffect = GameObject.Find(GAME_OBJECT_NAME_LOSE);
                if (loseEffect != null)
                {
                    LwfUIEffect uiEffect = loseEffect.GetComponent<LwfUIEffect>();
                    if (uiEffect != null && uiEffect.Alive)
                    {
                        uiEffect.endMode = LwfUIEffect.EndFrameMode.Stop;
                        uiEffect.OffsetEndFrame = 30;
                    }
                }
                frameName = "lose";
                break;
            // Each win level attaches its _2 movie at once as slot effect2 and then starts the
            // periodic cycle through EffectPostLoad: win1 uses the 50 set, win2 the 75 set and
            // win3 the 100 set.
            case "win1":
                // 50%パーティクル
                this._targetEffect.AttachMovie(BattleResultMain.LINKAGE_EFFECT_WIN50_2, "effect2");
                EffectPostLoad(LINKAGE_EFFECT_WIN50_BASE, GAME_OBJECT_NAME_WIN_50);
                frameName = "win";
                break;
            case "win2":
                // 75%パーティクル
                this._targetEffect.AttachMovie(BattleResultMain.LINKAGE_EFFECT_WIN75_2, "effect2");
                EffectPostLoad(LINKAGE_EFFECT_WIN75_BASE, GAME_OBJECT_NAME_WIN_75);
                frameName = "win";
                break;
            case "win3":
                // 100%パーティクル
                this._targetEffect.AttachMovie(BattleResultMain.LINKAGE_EFFECT_WIN100_2, "effect2");
                EffectPostLoad(LINKAGE_EFFECT_WIN100_BASE, GAME_OBJECT_NAME_WIN_100);
                frameName = "win";
                break;
            }
            // Jumps the result animation to the lose or win label. The ON_SHOW_RESULT event
            // registered above is what later reveals the panels.
            this._result.mc.GotoAndPlay(frameName);

            // 背面用黒をフェード
            TweenLWF.LWFTween.AddTween(_black).Alpha(BLACK_FRONT_ALPHA).Duration(7).Start();
            this._damageView.init(nDamage, damageLv);
            this._rewardView.init(nMateria, nOrb, nCrown, nTreasure, isPvp);
            this._bonusView.init(leagueIconName, bonusMateria, bonusOrb, unionLeagueIconName, unionMateriaNum, unionOrbNum);

            // Exactly one of the two buttons is wired. With no treasure (zero or negative)
            // back-home works and treasure is disabled and hidden; otherwise the reverse.
            // _onShowResult tweens both buttons' alpha, but the hidden one stays invisible.
            if (nTreasure <= 0) {
                // 宝物を持っていない場合はBackHomeを出す
                this._btnBackHome.AddEH(SubButton.PRESS, ()=> {
                    this._backHome();
                });
                this._btnBackHome.init();
                this._btnTreasure.disable();
                this._btnTreasure.setVisible(false);
            } else {
                // 宝物を持っている場合は宝箱表示画面に遷移する
                this._btnBackHome.disable();
                this._btnBackHome.setVisible(false);
                this._btnTreasure.AddEH(SubButton.PRESS, ()=> {
                    this.DispatchE(BattleResultMainEvent.TREASURE);
                });
                this._btnTreasure.init();
            }

            // Share is always wired, but it is shown only when shouldShowShareButton is true.
            this._btnShare.AddEH(SubButton.PRESS, ()=> {
                this.DispatchE(BattleResultMainEvent.SHARE_MOVIE);
            });
            this._btnShare.init();

            // フレームごとのアップデート（エフェクトが流れるバージョン）
            if (result != "lose") {
                // Only non-lose results get the per-frame handler; finalize removes it with
                // ClearEH.
                _effectManager.AddEH(LwfEvent.ENTER_FRAME, () =>
                {
                    EffectUpdate();
                });
            }
        }

        /// <summary>
        /// エフェクト後読み込み処理
        /// </summary>
        /// <param name="baseLink">エフェクトのリンケージ名(末尾の番号を除く)</param>
        /// <param name="gObjName">UIエフェクトスクリプトを持つゲームオブジェクト名</param>
        private void EffectPostLoad(string baseLink,string gObjName)
        {
            // Resets the cycle so that the first periodic attachment lands INSTANCE_TIME seconds
            // after this call, in slot effect0.
            effectCounter = 0;
            updateEffectLink = baseLink;
            findGameObjectName = gObjName;
            prevInstanceTime = Time.time;
            viewingResult = true;
        }

        /// <summary>
        /// 流れるバージョン
        /// </summary>
        private void EffectUpdate()
        {

            // Runs every frame. Example: after EffectPostLoad at t = 0, the first frame with t ≥
            // 1.0 attaches base+0 as effect0 and advances the counter to 1. After base+4 goes into
            // effect4 the counter wraps to 0, so each slot is reattached every 5 seconds.
            // Time.time follows Unity's time scale.
            if (viewingResult && updateEffectLink != string.Empty)
            {
                var currentTime = Time.time;
                if (currentTime - prevInstanceTime >= INSTANCE_TIME)
                {
                    prevInstanceTime = currentTime;
                    this._targetEffect.AttachMovie(updateEffectLink + effectCounter.ToString(), "effect" + effectCounter.ToString());
                    ++effectCounter;
                    if (effectCounter >= EFFECT_COUNTER_MAX)
                    {
                        effectCounter = 0;
                    }
                }
            }
        }

        /// <summary>
        /// エフェクト削除処理
        /// </summary>
        public void EffectDestory()
        {
            // Detaches every slot from effect0 to effect4 that is present. After each detach it
            // also looks up the named scene object and shuts down its effect. GameObject.Find only
            // returns active objects and DestroyUIEffect deactivates the object, so lookups after
            // the first find nothing.
            if(_targetEffect != null)
            {
                for(int i=0;i<EFFECT_COUNTER_MAX;++i)
                {
                    if (_targetEffect["effect" + i.ToString()] != null)
                    {
                        _targetEffect.DetachMovie("effect" + i.ToString());
                        if (findGameObjectName != string.Empty)
                        {
                            DestroyUIEffect(GameObject.Find(findGameObjectName));
                        }
                    }
                }
                // Nulling _targetEffect makes a second call skip the loop. Clearing the strings
                // and viewingResult keeps EffectUpdate idle even while its handler is still
                // attached.
                _targetEffect = null;
            }
            updateEffectLink = string.Empty;
            findGameObjectName = string.Empty;
            viewingResult = false;
        }

        /// <summary>
        /// ゲームオブジェクトからUIのエフェクトを削除する
        /// </summary>
        /// <param name="game">UIエフェクトを入れているゲームオブジェクト</param>
        private void DestroyUIEffect(GameObject game)
        {
            // Find returns null when no active object matches, hence the guard. The object is
            // deactivated before its effect is destroyed.
            if (game != null)
            {
                game.SetActive(false);
                LwfUIEffect uiEffect = game.GetComponent<LwfUIEffect>();
                if (uiEffect != null && uiEffect.Alive)
                {
                    uiEffect.Destroy();
                }
            }
        }

        /// <summary>
        /// サークル計略戦リザルト表示時の処理
        /// </summary>
        /// <param name="getBonus">ボーナスを獲得したかどうか</param>
        private void _onShowResult(bool getBonus)
        {
            // Clears the handler first so a repeated show event does not run the reveal again.
            this._result.lwfClearEventHandler(BattleResultMain.ON_SHOW_RESULT);
            this._damageView.setVisible(true);
            this._damageView.show();
            // Without a bonus the bonus view keeps the alpha 0 set in the constructor, so it never
            // appears.
            if (getBonus) {
                this._bonusView.AddTween().Alpha(1.0f).Duration(7).Start();
            }
            this._rewardView.setAlpha(0.0f);
            this._rewardView.setVisible(true);
            this._rewardView.AddTween().Alpha(1.0f).Duration(7).Start();

            // The null checks cover whichever scroll was not requested and a scroll whose attach
            // has not finished yet. The scroll fades in at delay 4, between the reward panel (no
            // delay) and the buttons (delay 8).
            if (this._unitScroll != null) {
                this._unitScroll.setAlpha(0.0f);
                this._unitScroll.setVisible(true);
                this._unitScroll.AddTween().Alpha(1.0f).Duration(7).Delay(4).Start();
            }

            if (this._multiResult != null) {
                this._multiResult.setAlpha(0.0f);
                this._multiResult.setVisible(true);
                this._multiResult.AddTween().Alpha(1.0f).Duration(7).Delay(4).Start();
            }

            this._btnBackHome.AddTween().Alpha(1.0f).Duration(7).Delay(8).Start();
            this._btnTreasure.AddTween().Alpha(1.0f).Duration(7).Delay(8).Start();
            if (this.shouldShowShareButton) {
                this._btnShare.setAlpha(0.0f);
                this._btnShare.setVisible(true);
                this._btnShare.AddTween().Alpha(1.0f).Duration(7).Delay(8).Start();
            }
        }

        /// <summary>
        /// ホームに戻るボタン押下時の処理(会話を考慮するため実際の画面遷移はないが一応そう読んでいる)
        /// </summary>
        private void _backHome()
        {
            this.DispatchE(BattleResultMainEvent.BACK_HOME);
        }

        /// <summary>
        /// 対戦相手ユーザ情報のシンボル&通貨ステータスを表示する要求
        /// </summary>
        /// <param name="playerId">表示するプレイヤーID</param>
        private void showMultiSoldierDetail(ulong playerId)
        {
            // Returns quietly until the multi list exists and initMulti has stored user data.
            if (this._multiResult == null || this.multiDataArr == null) {
                return;
            }

            // The first entry with a matching PlayerId is shown; an unknown ID shows nothing. The
            // offsets let the detail be placed in the view's coordinate space.
            foreach (BattleResultMultiUserData userData in this.multiDataArr) {
                if (userData.PlayerId == playerId) {
                    this._multiResult.showSoldierDetail(userData.lordDataArr, userData.soldierDataArr, userData.useUnionFlagName, this._targetScroll.x, this._targetScroll.y, this.mc.x, this.mc.y);
                    break;
                }
            }
        }

        //----------------------------------------------------------------------

        //==============================
        // dispose
        //==============================
        /// <summary>
        /// 終了処理
        /// <para>今クラスで確保したインスタンスのDetachやnull代入を行う。</para>
        /// </summary>
        public override void finalize()
        {
            // Effects are torn down first, which also idles EffectUpdate, before the frame handler
            // is removed and the backdrop scale is restored from the constructor's saved values.
            this.EffectDestory();
            _effectManager.ClearEH(LwfEvent.ENTER_FRAME);
            this._black.scaleX = this._firstScaleX;
            this._black.scaleY = this._firstScaleY;

            // Each scroll exists only if its init callback ran, so it is finalized and detached by
            // instance name only when present.
            if (this._unitScroll != null)
            {
                this._unitScroll.finalize();
                this._targetScroll.DetachLWFObject("unitScroll");
                this._unitScroll = null;
            }
            if (this._multiResult != null)
            {
                this._multiResult.ClearEH(BattleResultMultiEvent.SHOW_INFO);
                this._multiResult.finalize();
                this._targetScroll.DetachLWFObject("multiResult");
                this._multiResult = null;
            }
            this._targetScroll = null;

            // Handlers are cleared before each button is finalized so no closure over this view
            // remains.
            this._btnBackHome.ClearEH(SubButton.PRESS);
            this._btnBackHome.finalize();
            this._btnBackHome = null;

            this._btnShare.ClearEH(SubButton.PRESS);
            this._btnShare.finalize();
            this._btnShare = null;

            this._btnTreasure.ClearEH(SubButton.PRESS);
            this._btnTreasure.finalize();
            this._btnTreasure = null;

            this._btn = null;
            this._black = null;

            this._bonusView.finalize();
            this._bonusView = null;
            this._damageView.finalize();
            this._damageView = null;
            this._lordDataArr = null;

            this._result.finalize();
            this._result = null;
            this._rewardView.finalize();
            this._rewardView = null;
            this._lordDataArr = null;
            this._soldierDataArr = null;

            // The base teardown runs after every child that uses this.mc has been released.
            base.finalize();
        }
    }

    /// <summary>
    /// Event names for listeners of BattleResultMain; the first three are dispatched by its
    /// buttons.
    /// </summary>
    internal class BattleResultMainEvent
    {
        public const string BACK_HOME = "BACK_HOME_BattleResultMain";
        public const string TREASURE = "TREASURE_BattleResultMain";
        public const string SHARE_MOVIE = "SHARE_MOVIE_BattleResultMain";
        public const string SHOW_INFO_MULTI_SOLDIER_DATA = "SHOW_INFO_MULTI_SOLDIER_DATA_BattleResultMain";
    }
}
