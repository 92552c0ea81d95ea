
/*
 * Builds the result screen shown after a replay. It lays out a dimmed backdrop, an attacking and a
 * defending side panel, a damage readout and two buttons, then attaches either a single-battle
 * unit scroll or a multi-user result list into the targetScroll slot. The constructor positions
 * and hides every part. The caller must then run init or initMulti; each calls initCommon to fill
 * panels and wire buttons, then loads its scroll through _attachLWF, whose callback builds the
 * scroll and starts the staggered fade-in. Button presses become BACK_HOME or REPLAY events for
 * the owner, and finalize restores the backdrop scale and detaches whichever scroll was attached.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    //----------------------------------------------------------------------
    // サークル計略戦リプレイ用リザルトビュー
    //----------------------------------------------------------------------
    /// <summary>
    /// サークル計略戦リプレイ用リザルトビュー
    /// </summary>
    internal class BattleReplayResult : ViewBase
    {
        //==============================
        // 変数
        //==============================
        private SubButton _btnBackHome = null;

        private SubButton _btnReplay = null;

        private LWF.Movie _targetScroll = null;

        private InfoViewBattleReplayResult _infoDefenseView = null;

        private InfoViewBattleReplayResult _infoAttackView = null;

        private BattleResultDamageView _damageView = null;

        private BattleResultMulti _multiResult = null;

        private LWF.Movie _black = null;

        private LWF.Button _btn = null;

        private BattleResultUnitScroll _unitScroll = null;

        private ListEx<SoldierData> _lordDataArr = null;

        private ListEx<SoldierData> _soldierDataArr = null;

        private int _width = 0;

        private int _height = 0;

        private bool _isTablet = false;

        private float _firstScaleX = 0.0f;

        private float _firstScaleY = 0.0f;

        private ListEx<BattleResultMultiUserData> multiDataArr = null;

        //==============================
        // function
        //==============================
        public BattleReplayResult(LWF.Movie mc, int width, int height, bool isTablet) : base(mc)
        {
            this._btnReplay = new SubButton(this.mc.SearchMovieInstance("btnReplayBattleReplayResult"));
            this._btnBackHome = new SubButton(this.mc.SearchMovieInstance("btnBackHomeBattleReplayResult"));
            this._targetScroll = this.mc.SearchMovieInstance("targetScroll");
            this._infoDefenseView = new InfoViewBattleReplayResult(this.mc.SearchMovieInstance("infoDefenseView"));
            this._infoAttackView = new InfoViewBattleReplayResult(this.mc.SearchMovieInstance("infoAttackView"));
            this._damageView = new BattleResultDamageView(this.mc.SearchMovieInstance("damageView"));
            this._black = this.mc.SearchMovieInstance("black");
            this._btn = ButtonSearcher.search(this._black, "btn");
            this._isTablet = isTablet;

            // On tablets the layout space is half the given size and the whole view is drawn at
            // double scale, so all layout maths below runs in the halved space; for example a
            // width of 2048 gives _width 1024, which at scale 2 covers the full 2048 again.
            if (isTablet) {
                this._width = MathEx.Floor(width * 0.5f);
                this._height = MathEx.Floor(height * 0.5f);
                this.mc.scaleX = this.mc.scaleY = 2.0f;
            } else {
                this._width = width;
                this._height = height;
            }

            // The backdrop's authored scale is saved before it is stretched below so that finalize
            // can put it back.
            this._firstScaleX = this._black.scaleX;
            this._firstScaleY = this._black.scaleY;
            // Centres the view by taking half of the space left over after the backdrop button's
            // scaled size; for example _width 1024 and a button 400 wide at scale 1 gives x =
            // (1024 - 400) / 2 = 312. On tablets the offset is then doubled so the halved layout
            // maps back to full screen units.
            this.mc.x = (this._width - this._btn.width * this._black.scaleX) / 2.0f;
            this.mc.y = (this._height - this._btn.height * this._black.scaleY) / 2.0f;
            if (this._isTablet) {
                this.mc.x *= 2.0f;
                this.mc.y *= 2.0f;
            }

            // Stretches the backdrop so its button area covers the whole _width by _height layout
            // area; for example 1024 / 400 gives a scale of 2.56.
            float scaleX = this._width / this._btn.width;
            this._black.scaleX = scaleX;
            float scaleY = this._height / this._btn.height;
            this._black.scaleY = scaleY;
            // Moves the backdrop back by the view's own offset so it starts at the screen's
            // top-left corner. On tablets the offset is halved because the backdrop sits inside
            // the view scaled by 2, where one local unit spans two screen units.
            this._black.x = !this._isTablet ? -this.mc.x : -this.mc.x / 2.0f;
            this._black.y = !this._isTablet ? -this.mc.y : -this.mc.y / 2.0f;
            // Starts fully transparent; initCommon fades it up to BLACK_FRONT_ALPHA.
            this._black.alpha = 0.0f;

            // Every panel and button stays hidden until _onShowCommon sets it to alpha 0, makes it
            // visible and fades it in.
            this._infoAttackView.setVisible(false);
            this._infoDefenseView.setVisible(false);
            this._damageView.setVisible(false);
            this._btnBackHome.setVisible(false);
            this._btnReplay.setVisible(false);
        }

        /// <summary>
        /// <para>サークル計略戦リプレイ用リザルトビュー初期化処理</para>
        /// リプレイは1vs1のみなので引数が少ない
        /// </summary>
        /// <param name="numMateriaDefenseSide">防衛側の魔石数</param>
        /// <param name="numOrbDefenseSide">防衛側の結晶数</param>
        /// <param name="numCrownDefenseSide">防衛側の王冠数</param>
        /// <param name="numTreasureDefenseSide">防衛側の宝物数</param>
        /// <param name="numMateriaAttackSide">攻撃側の魔石数</param>
        /// <param name="numOrbAttackSide">攻撃側の結晶数</param>
        /// <param name="numCrownAttackSide">攻撃側の王冠数</param>
        /// <param name="numTreasureAttackSide">攻撃側の宝物数</param>
        /// <param name="isAttackSide">表示側が攻撃側かどうか</param>
        /// <param name="nDamage">ダメージ</param>
        /// <param name="damageLv">ダメージの表示設定</param>
        /// <param name="lordDataArr">君主ステータス配列</param>
        /// <param name="soldierDataArr">兵ステータス配列</param>
        /// <param name="useUnionFlagName">使用するサークル旗の名前</param>
        public void init(
            int numMateriaDefenseSide,
            int numOrbDefenseSide,
            int numCrownDefenseSide,
            int numTreasureDefenseSide,
            int numMateriaAttackSide,
            int numOrbAttackSide,
            int numCrownAttackSide,
            int numTreasureAttackSide,
            bool isAttackSide,
            bool isPvp,
            int nDamage,
            int damageLv,
            ListEx<SoldierData> lordDataArr,
            ListEx<SoldierData> soldierDataArr,
            string useUnionFlagName)
        {
            // Kept in fields because the scroll callback below reads them after the attach
            // finishes.
            this._lordDataArr = lordDataArr;
            this._soldierDataArr = soldierDataArr;
            // initCommon runs first so the panels and buttons are filled before the callback calls
            // _onShow and reveals them.
            this.initCommon(
                numMateriaDefenseSide,
                numOrbDefenseSide,
                numCrownDefenseSide,
                numTreasureDefenseSide,
                numMateriaAttackSide,
                numOrbAttackSide,
                numCrownAttackSide,
                numTreasureAttackSide,
                isAttackSide,
                isPvp,
                nDamage,
                damageLv);
            // Loads the battleResultUnitScroll movie into targetScroll under the instance name
            // unitScroll, which the callback reads back and finalize detaches by the same name.
            // _onShow is called only from this callback, so nothing is revealed until the scroll
            // exists.
            this._attachLWF(this._targetScroll, "battleResultUnitScroll", "unitScroll", ()=> {
                this._unitScroll = new BattleResultUnitScroll(this._targetScroll["unitScroll"], this._width, this._height, this._isTablet);
                this._unitScroll.init(this._lordDataArr, this._soldierDataArr, useUnionFlagName);
                // Hidden here so that _onShow can fade it in from zero alpha.
                this._unitScroll.setVisible(false);
                this._onShow();
            });
        }

        /// <summary>
        /// サークル計略戦リプレイ用リザルトビュー初期化処理(複数人同時戦用)
        /// </summary>
        /// <param name="numMateriaDefenseSide">防衛側の魔石数</param>
        /// <param name="numOrbDefenseSide">防衛側の結晶数</param>
        /// <param name="numCrownDefenseSide">防衛側の王冠数</param>
        /// <param name="numTreasureDefenseSide">防衛側の宝物数</param>
        /// <param name="numMateriaAttackSide">攻撃側の魔石数</param>
        /// <param name="numOrbAttackSide">攻撃側の結晶数</param>
        /// <param name="numCrownAttackSide">攻撃側の王冠数</param>
        /// <param name="numTreasureAttackSide">攻撃側の宝物数</param>
        /// <param name="isAttackSide">表示側が攻撃側かどうか</param>
        /// <param name="nDamage">ダメージ</param>
        /// <param name="damageLv">ダメージの表示設定</param>
        /// <param name="userDataArr">ユーザ情報</param>
        public void initMulti(
            int numMateriaDefenseSide,
            int numOrbDefenseSide,
            int numCrownDefenseSide,
            int numTreasureDefenseSide,
            int numMateriaAttackSide,
            int numOrbAttackSide,
            int numCrownAttackSide,
            int numTreasureAttackSide,
            bool isAttackSide,
            bool isPvp,
            int nDamage,
            int damageLv,
            ListEx<BattleResultMultiUserData> userDataArr)
        {
            // Kept so that showMultiSoldierDetail can look up a player's data when the list raises
            // SHOW_INFO.
            this.multiDataArr = userDataArr;
            this.initCommon(
                numMateriaDefenseSide,
                numOrbDefenseSide,
                numCrownDefenseSide,
                numTreasureDefenseSide,
                numMateriaAttackSide,
                numOrbAttackSide,
                numCrownAttackSide,
                numTreasureAttackSide,
                isAttackSide,
                isPvp,
                nDamage,
                damageLv);
            // Same flow as init, but attaches the multi-user list under the name multiResult, and
            // the reveal goes through _onShowMulti.
            this._attachLWF(this._targetScroll, "battleResultMulti", "multiResult", ()=> {
                this._multiResult = new BattleResultMulti(this._targetScroll["multiResult"], this._width, this._height);
                // The SHOW_INFO handler expects the player ID as a ulong in LWF.Movie.args[1]; the
                // cast is unboxing, so any other type stored there throws.
                this._multiResult.AddEH(BattleResultMultiEvent.SHOW_INFO, ()=> {
                    showMultiSoldierDetail((ulong)LWF.Movie.args[1]);
                });
                this._multiResult.init(userDataArr);
                this._multiResult.setVisible(false);
                this._onShowMulti();
            });
        }

        /// <summary>
        /// リプレイ用リザルト初期化共通処理
        /// <para>initとinitMultiから呼び出される</para>
        /// </summary>
        /// <param name="numMateriaDefenseSide">防衛側の魔石数</param>
        /// <param name="numOrbDefenseSide">防衛側の結晶数</param>
        /// <param name="numCrownDefenseSide">防衛側の王冠数</param>
        /// <param name="numTreasureDefenseSide">防衛側の宝物数</param>
        /// <param name="numMateriaAttackSide">攻撃側の魔石数</param>
        /// <param name="numOrbAttackSide">攻撃側の結晶数</param>
        /// <param name="numCrownAttackSide">攻撃側の王冠数</param>
        /// <param name="numTreasureAttackSide">攻撃側の宝物数</param>
        /// <param name="isAttackSide">表示側が攻撃側かどうか</param>
        /// <param name="isPvp">PvPかどうか</param>
        /// <param name="nDamage">ダメージ</param>
        /// <param name="damageLv">ダメージの表示設定</param>
        private void initCommon(
            int numMateriaDefenseSide,
            int numOrbDefenseSide,
            int numCrownDefenseSide,
            int numTreasureDefenseSide,
            int numMateriaAttackSide,
            int numOrbAttackSide,
            int numCrownAttackSide,
            int numTreasureAttackSide,
            bool isAttackSide,
            bool isPvp,
            int nDamage,
            int damageLv)
        {
            // 背面用黒をフェード
            TweenLWF.LWFTween.AddTween(_black).Alpha(BLACK_FRONT_ALPHA).Duration(7).Start();
            // The defence panel is built with isAttack false and shows treasure only when the
            // viewer is not the attacker, while the attack panel shows treasure only when the
            // viewer is the attacker. Crowns appear on both panels only when isPvp is set. For
            // example, with isAttackSide true only the attack panel shows its treasure row.
            this._damageView.init(nDamage, damageLv);
            this._infoDefenseView.init(false, numMateriaDefenseSide, numOrbDefenseSide, numCrownDefenseSide, numTreasureDefenseSide, !isAttackSide, isPvp);
            this._infoAttackView.init(true, numMateriaAttackSide, numOrbAttackSide, numCrownAttackSide, numTreasureAttackSide, isAttackSide, isPvp);
            // Press handlers are added here and removed with ClearEH in finalize.
            this._btnBackHome.AddEH(SubButton.PRESS, ()=> {
                this._backHome();
            });
            this._btnBackHome.init();
            this._btnReplay.AddEH(SubButton.PRESS, ()=> {
                this._replay();
            });
            this._btnReplay.init();
        }

        /// <summary>
        /// 対戦相手ユーザ情報のシンボル&通貨ステータスを表示する要求
        /// </summary>
        /// <param name="playerId">表示するプレイヤーID</param>
        private void showMultiSoldierDetail(ulong playerId)
        {
            // Returns without showing anything if the list has not been built yet or initMulti
            // never ran.
            if (this._multiResult == null || this.multiDataArr == null) {
                return;
            }

            // Linear search by PlayerId: the first match is shown, and an ID with no match shows
            // nothing. The scroll and view offsets are passed along so the detail can be placed in
            // the view's coordinate space.
            foreach (BattleResultMultiUserData userData in this.multiDataArr) {
                if (userData.PlayerId == playerId) {
                    this._multiResult.showSoldierDetail(userData.lordDataArr, userData.soldierDataArr, userData.useUnionFlagName, this._targetScroll.x, this._targetScroll.y, this.mc.x, this.mc.y);
                    break;
                }
            }
        }

        //----------------------------------------------------------------------

        /// <summary>
        /// サークル計略戦リプレイ用リザルト表示処理
        /// </summary>
        private void _onShow()
        {
            // The unit scroll fades in at delay 10, after the side panels (delay 5) and before the
            // two buttons (delays 12 and 14).
            this._onShowCommon();
            this._unitScroll.setAlpha(0.0f);
            this._unitScroll.setVisible(true);
            this._unitScroll.AddTween().Alpha(1.0f).Duration(7).Delay(10).Start();
        }

        /// <summary>
        /// サークル計略戦リプレイ用リザルト表示処理(複数人同時戦用)
        /// </summary>
        private void _onShowMulti()
        {
            // Same timing as _onShow, applied to the multi-user list.
            this._onShowCommon();
            this._multiResult.setAlpha(0.0f);
            this._multiResult.setVisible(true);
            this._multiResult.AddTween().Alpha(1.0f).Duration(7).Delay(10).Start();
        }

        /// <summary>
        /// 表示処理共通部分
        /// </summary>
        private void _onShowCommon()
        {
            // The damage view appears at once. Each other part fades over 7 tween units from zero
            // alpha, with staggered delays: both side panels at 5, back-home at 12 and replay at
            // 14.
            this._damageView.setVisible(true);
            this._damageView.show();
            this._infoAttackView.setAlpha(0.0f);
            this._infoAttackView.setVisible(true);
            this._infoAttackView.AddTween().Alpha(1.0f).Duration(7).Delay(5).Start();
            this._infoDefenseView.setAlpha(0.0f);
            this._infoDefenseView.setVisible(true);
            this._infoDefenseView.AddTween().Alpha(1.0f).Duration(7).Delay(5).Start();
            this._btnBackHome.setAlpha(0.0f);
            this._btnBackHome.setVisible(true);
            this._btnBackHome.AddTween().Alpha(1.0f).Duration(7).Delay(12).Start();
            this._btnReplay.setAlpha(0.0f);
            this._btnReplay.setVisible(true);
            this._btnReplay.AddTween().Alpha(1.0f).Duration(7).Delay(14).Start();
        }

        /// <summary>
        ///ホームに戻るボタン押下時の処理(会話を考慮するため実際の画面遷移はないが一応そう読んでいる)
        /// </summary>
        private void _backHome()
        {
            // Only dispatches the event; the listener decides what happens next.
            this.DispatchE(BattleReplayResultEvent.BACK_HOME);
        }

        /// <summary>
        /// リプレイのリトライボタン押下時の処理
        /// </summary>
        private void _replay()
        {
            this.DispatchE(BattleReplayResultEvent.REPLAY);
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
            // Puts back the scale saved in the constructor, so the backdrop clip returns to its
            // authored size.
            this._black.scaleX = this._firstScaleX;
            this._black.scaleY = this._firstScaleY;

            // Each scroll exists only if the matching init callback has run, hence the null checks
            // before finalizing and detaching by instance name.
            if (this._unitScroll != null) {
                this._unitScroll.finalize();
                this._targetScroll.DetachLWFObject("unitScroll");
                this._unitScroll = null;
            }

            // Handlers are cleared before finalize so that the button no longer holds closures
            // over this view.
            this._btnBackHome.ClearEH(SubButton.PRESS);
            this._btnBackHome.finalize();
            this._btnBackHome = null;

            this._btnReplay.ClearEH(SubButton.PRESS);
            this._btnReplay.finalize();
            this._btnReplay = null;

            if (this._multiResult != null) {
                this._multiResult.ClearEH(BattleResultMultiEvent.SHOW_INFO);
                this._multiResult.finalize();
                this._targetScroll.DetachLWFObject("multiResult");
                this._multiResult = null;
            }
            this._targetScroll = null;

            this._btn = null;
            this._black = null;

            this._infoAttackView.finalize();
            this._infoAttackView = null;
            this._damageView.finalize();
            this._damageView = null;
            this._lordDataArr = null;

            this._infoDefenseView.finalize();
            this._infoDefenseView = null;
            this._lordDataArr = null;
            this._soldierDataArr = null;

            // The base teardown runs last, after every child that uses this.mc is released.
            base.finalize();
        }
    }

    /// <summary>
    /// Event names that BattleReplayResult dispatches; listeners subscribe by these string values.
    /// </summary>
    internal class BattleReplayResultEvent
    {
        public static string BACK_HOME = "BACK_HOME_BattleReplayResultEvent";
        public static string REPLAY = "REPLAY_BattleReplayResultEvent";
    }
}
