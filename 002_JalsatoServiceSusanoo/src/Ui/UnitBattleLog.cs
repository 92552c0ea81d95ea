/*
 * Builds and drives one row of a battle log list, where each row shows one battle's result. The
 * UnitBattleLog constructor finds the fixed child movies once, and init then fills them from a
 * BattleLogData record. init also attaches the optional buttons: revenge, multi-battle result and
 * soldier. It also attaches one UnitUseSoldierBattleLog per lord, and it registers a per-frame
 * refresh of the elapsed-time display. The owning list does its own hit testing through the
 * getSizeBtn* rectangles and drives button animation through the press/release methods. finalize
 * undoes what init attached. GaugeDamageBattleLog and UnitMultiResultBattleLog are smaller views
 * built the same way: constructor lookup, then init, then finalize.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// View for one battle log row; it wraps the row movie handed to the constructor and is reused
    /// across init calls, because init tears down what a previous init attached.
    /// </summary>
    internal class UnitBattleLog : ViewBase
    {
        /// <summary>
        /// Record passed to the most recent init; it is kept public while the getters below return
        /// copies of selected fields.
        /// </summary>
        public BattleLogData data;

        /// <summary>
        /// Replay button chain: the outer movie is positioned and animated, the inner "btnMc" holds
        /// the button, and the button supplies width and height for hit rectangles.
        /// </summary>
        private LWF.Movie _btnReplayMc;
        private LWF.Movie _btnMcReplay;
        private LWF.Button _btnReplay;

        /// <summary>
        /// Revenge button chain, attached only in defense logs; all three fields stay null
        /// otherwise and are cleared before each init.
        /// </summary>
        private LWF.Movie _btnRevengeMc;
        private LWF.Movie _btnMcRevenge;
        private LWF.Button _btnRevenge;

        /// <summary>
        /// Multi-battle result button chain, attached only for attack logs of multi battles.
        /// </summary>
        private LWF.Movie _btnMultiResultMc;
        private LWF.Movie _btnMcMultiResult;
        private LWF.Button _btnMultiResult;

        /// <summary>
        /// Container that holds the "unit" + index lord movies and the soldier button, so positions
        /// inside it are relative to its own x and y.
        /// </summary>
        private LWF.Movie _targetUnit;
        /// <summary>
        /// Lord entries attached by the latest init, in attach order; the index in this list
        /// matches the "unit" + index instance name used to detach them.
        /// </summary>
        private ListEx<UnitUseSoldierBattleLog> _unitArr;
        private LWF.Movie _btnSoldierMc;
        private LWF.Movie _btnMcSoldier;
        private LWF.Button _btnSoldier;

        private RestTimeView _restTimeView;
        private NumDigit3PlusMinus _numGetTrophy;
        private GaugeDamageBattleLog _gaugeDamage;
        private LWF.Movie _damageView;

        private LWF.Movie _btnMcPlayer;
        private LWF.Button _btnPlayer;

        private LWF.Movie _targetFlash;

        private NumDigit3 _numSoldier;
        private NumDigit3 _numLord;

        private NumDigit8 _numGetMateria;
        private NumDigit8 _numGetOrb;
        private NumDigit8 _numTrophy;

        private LWF.Movie _resourceTitle;
        private LWF.Movie _ribbon;

        private string unionName;
        private LWF.Movie _targetFlag;
        private LWF.Movie _targetLeague;

        private LWF.Movie _bg;

        /// <summary>
        /// Battle time from the log record; Update subtracts it from the server clock each frame.
        /// </summary>
        private long _battleTime;
        private bool _isEnableReplay;
        private int _id;
        private string _playerName;

        private ListEx<BattleLogUnitData> _soldierDataArr;
        private ListEx<BattleLogUnitData> _unionDataArr;
        private ulong battleId;
        private ulong playerId;
        /// <summary>
        /// Copied from data.isMulti in init; it decides, together with isAttack, whether the
        /// multi-result button is attached.
        /// </summary>
        public bool IsMulti { get; private set; } // マルチ対戦かのフラグ

        /// <summary>
        /// Replay button y positions: the attack value is used for single battles, and the defense
        /// value is used for defense logs and for multi-battle attacks that also show the
        /// multi-result button.
        /// </summary>
        int Y_BTN_REPLAY_ATTACK = 121;
        int Y_BTN_REPLAY_DEFENSE = 152;
        string LINKAGE_BTM_REVENGE = "_battleLog__unit_btnRevenge";
        /// <summary>
        /// Shared y for the revenge and multi-result buttons; one row shows at most one of them,
        /// because revenge needs a defense log and multi-result needs an attack log.
        /// </summary>
        int Y_BTN_REVENGE = 86;
        string LINKAGE_BTM_MR = "_battleLog__unit_btnMultiResult";
        string LINKAGE_UNIT_SOLDIER = "_battleLog__unit_unitUseSoldier";
        string LINKAGE_BTN_SOLDIER = "_battleLog__unit_btnSoldier";
        /// <summary>
        /// Horizontal spacing of lord entries; lord i is placed at UNIT_W * i, and the soldier
        /// button sits one step after the last lord.
        /// </summary>
        int UNIT_W = 80;
        string LINKAGE_FLASH = "_battleLog__unit_flash";

        /// <summary>
        /// Looks up every fixed child movie once. The optional buttons and lord entries are not
        /// created here but by init.
        /// </summary>
        public UnitBattleLog(LWF.Movie mc) : base(mc)
        {
            // Each lookup passes true as the second argument of SearchMovieInstance; the fields
            // depend on these children existing in the row movie.
            _btnReplayMc = this.mc.SearchMovieInstance("btnReplayMc", true);
            _btnMcReplay = _btnReplayMc.SearchMovieInstance("btnMc", true);
            _btnReplay = ButtonSearcher.search(_btnMcReplay, "btn");

            _targetUnit = this.mc.SearchMovieInstance("targetUnit", true);

            // RestTimeView gets false as its second constructor argument; the per-frame timeCount
            // calls in init and Update pass true.
            _restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true), false);
            _numGetTrophy = new NumDigit3PlusMinus(this.mc.SearchMovieInstance("numGetTrophy", true));
            _gaugeDamage = new GaugeDamageBattleLog(this.mc.SearchMovieInstance("gaugeDamage", true));
            _damageView = this.mc.SearchMovieInstance("damageView", true);

            _numSoldier = new NumDigit3(this.mc.SearchMovieInstance("numSoldier", true));
            _numLord = new NumDigit3(this.mc.SearchMovieInstance("numLord", true));
            _numGetMateria = new NumDigit8(this.mc.SearchMovieInstance("numGetMateria", true));
            _numGetOrb = new NumDigit8(this.mc.SearchMovieInstance("numGetOrb", true));
            _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy", true));

            _resourceTitle = this.mc.SearchMovieInstance("resourceTitle", true);
            _ribbon = this.mc.SearchMovieInstance("ribbon", true);

            _targetFlag = this.mc.SearchMovieInstance("targetFlag", true);
            _targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
            _bg = this.mc.SearchMovieInstance("bg", true);

            _btnMcPlayer = this.mc.SearchMovieInstance("btnMcPlayer", true);
            _btnPlayer = ButtonSearcher.search(_btnMcPlayer, "btn");

            _targetFlash = this.mc.SearchMovieInstance("targetFlash", true);
        }

        /// <summary>
        /// Fills the row from a log record. The steps run in this order: remove the optional
        /// buttons, flag, league icon and lord entries left by a previous call; pick the attack or
        /// defense layout; set texts, numbers and gauges; attach the lord entries and the soldier
        /// button; and finally register the per-frame time refresh. id is stored only so the owner
        /// can read it back through getID.
        /// </summary>
        public void init(int id, bool isAttack, BattleLogData data)
        {
            this.data = data;

            // Captured by the AttachMovie callbacks so they write the new button and unit movies
            // into this instance's fields.
            var self = this;

            _id = id;
            this.battleId = data.battleId;
            this.playerId = data.playerId;
            _playerName = data.enemyName;
            unionName = data.unionName;
            _isEnableReplay = data.isEnableReplay;

            // リベンジボタン
            if (_btnRevengeMc != null)
            {
                // The next three blocks run only when an earlier init attached the button. Each
                // block nulls the button references, stops the movie and detaches it by its
                // instance name, so a reused row doesn't keep a stale button.
                _btnRevenge = null;

                _btnMcRevenge = null;

                _btnRevengeMc.Stop();

                mc.DetachMovie("btnRevenge");

                _btnRevengeMc = null;
            }

            // 兵力ボタン
            if (_btnSoldierMc != null)
            {
                _btnSoldier = null;

                _btnMcSoldier = null;

                _btnSoldierMc.Stop();

                // The soldier button lives under _targetUnit rather than the row movie, so it is
                // detached from there.
                _targetUnit.DetachMovie("btnSoldier");

                _btnSoldierMc = null;
            }

            // マルチ戦結果ボタン
            if (_btnMultiResultMc != null)
            {
                _btnMultiResult = null;

                _btnMcMultiResult = null;

                _btnMultiResultMc.Stop();

                mc.DetachMovie("btnMultiResult");

                _btnMultiResultMc = null;
            }

            // Flag and league icon are detached only when present, because they are attached only
            // when the record carries a non-empty flag or league string.
            if (_targetFlag["flag"] != null)
            {
                _targetFlag.DetachLWFObject("flag");
            }

            if (_targetLeague["iconLeague"] != null)
            {
                _targetLeague.DetachLWFObject("iconLeague");
            }

            // Finalizes and detaches every lord entry of the previous call by its "unit" + index
            // name. The list itself is replaced with a new one further down in this method.
            if (_unitArr != null)
            {
                for (int i = _unitArr.Length, j = 0; j < i; ++j)
                {
                    var ii = _unitArr[j];

                    ii.finalize();

                    _targetUnit.DetachMovie("unit" + j);

                    ii = null;
                }
            }

            IsMulti = data.isMulti;

            // 攻撃か防衛か
            if (isAttack)
            {
                // Attack layout: a single battle only moves the replay button, while a multi
                // battle lowers it and adds the multi-result button above it.
                _resourceTitle.GotoAndStop("attack");

                if (!data.isMulti)
                {
                    _btnReplayMc.y = Y_BTN_REPLAY_ATTACK;
                }
                else
                {
                    _btnReplayMc.y = Y_BTN_REPLAY_DEFENSE;

                    // The attach callback wires the new movie into the three multi-result fields,
                    // aligns its x with the replay button and places it at Y_BTN_REVENGE in the
                    // "def" frame.
                    mc.AttachMovie(LINKAGE_BTM_MR, "btnMultiResult", -1, false, null, (a) =>
                    {
                        self._btnMultiResultMc = a;

                        self._btnMcMultiResult = self._btnMultiResultMc.SearchMovieInstance("btnMc", true);

                        self._btnMultiResult = ButtonSearcher.search(self._btnMcMultiResult, "btn");

                        // X座標はｒ上げるボタンと合わせて一致させる
                        self._btnMultiResultMc.x = self._btnReplayMc.x;

                        self._btnMultiResultMc.y = self.Y_BTN_REVENGE;

                        self._btnMultiResultMc.GotoAndStop("def");
                    });
                }

            }
            else
            {
                // Defense layout: the replay button is lowered and a revenge button is attached at
                // Y_BTN_REVENGE, aligned with the replay button's x.
                _resourceTitle.GotoAndStop("defense");
                // 防衛時はリベンジボタンを設置する
                mc.AttachMovie(LINKAGE_BTM_REVENGE, "btnRevenge", -1, false, null, (a) =>
                {
                    self._btnRevengeMc = a;

                    self._btnMcRevenge = self._btnRevengeMc.SearchMovieInstance("btnMc", true);

                    self._btnRevenge = ButtonSearcher.search(self._btnMcRevenge, "btn");

                    // X座標はｒ上げるボタンと合わせて一致させる
                    self._btnRevengeMc.x = self._btnReplayMc.x;

                    self._btnRevengeMc.y = self.Y_BTN_REVENGE;
                    
                    self._btnRevengeMc.GotoAndStop("def");
                });

                _btnReplayMc.y = Y_BTN_REPLAY_DEFENSE;
            }
            // リベンジボタンのvisibleを変更
            if (_btnRevengeMc != null)
            {
                // Revenge visibility follows data.isEnableRevenge, and the check is skipped while
                // _btnRevengeMc is null (attack logs).
                _btnRevengeMc.Visible = data.isEnableRevenge;
            }

            // リプレイ表示判断
            _btnReplayMc.Visible = data.isEnableReplay;
            // Replay visibility follows data.isEnableReplay, and the button is reset to its "def"
            // frame on every init.
            _btnReplayMc.GotoAndStop("def");

            // ResultType
            string resultType = data.isWin ? "win" : "lose";
            // Ribbon and background share the frame label "win" or "lose", chosen from data.isWin.
            _ribbon.GotoAndStop(resultType);
            _bg.GotoAndStop(resultType);

            // The league icon is attached as "iconLeague_s." plus the league string, only when
            // that string is neither null nor empty.
            if (data.playerLeague != null && data.playerLeague != string.Empty)
            {
                _attachLWF(_targetLeague, "iconLeague_s." + data.playerLeague, "iconLeague", null, false);
            }

            // The union flag is attached the same way, with the "flag_s." prefix, only when
            // data.unionFlag is non-empty.
            if (data.unionFlag != null && data.unionFlag != string.Empty)
            {
                _attachLWF(_targetFlag, "flag_s." + data.unionFlag, "flag", null, false);
            }

            // The enemy name and union name set here are the same values returned by getName and
            // getUnionName.
            setTxt("txtPlayerName", data.enemyName);
            setTxt("txtUnionName", data.unionName);

            _numTrophy.setNum(data.trophyNum);

            // オーブ/マテリアの取得数
            _numGetOrb.setNum(data.resultOrbNum);
            _numGetMateria.setNum(data.resultMateriaNum);

            // トロフィーの増減
            _numGetTrophy.setNum(data.resultTrophyNum);

            // ダメージゲージ
            _gaugeDamage.init(data.damageNum);
            // data.damageLv is used directly as a frame label of the damage view.
            _damageView.GotoAndStop(data.damageLv);

            _battleTime = data.battleTime;

            // Shows the time since the battle right away as the cast int of
            // ServerTime.Instance.Now minus battleTime; Update repeats the same call every frame.
            _restTimeView.timeCount((int)(ServerTime.Instance.Now - _battleTime), true);

            // 編成隊
            float xx = 0;
            // xx receives the x of the last attached lord entry and feeds the soldier button's
            // position.
            _unitArr = new ListEx<UnitUseSoldierBattleLog>();

            // 編成武将
            _numLord.setNum(0);
            // lordLen stays 0 when there are no lords, which later places the soldier button at x
            // 0.
            int lordLen = 0;
            if (data.lordDataArr != null && data.lordDataArr.Count >= 1)
            {
                lordLen = data.lordDataArr.Length;
                _numLord.setNum(lordLen);

                // 武将ボタン追加
                for (int i = 0; i < lordLen; ++i)
                {
                    var lordData = data.lordDataArr[i];
                    // Attaches one entry per lord as "unit" + i, shows it in "lord" mode, and
                    // places it at UNIT_W * i. With three lords the entries sit at 0, 80 and 160,
                    // and xx ends at 160.
                    _targetUnit.AttachMovie(LINKAGE_UNIT_SOLDIER, "unit" + i, -1, false, null, (a) =>
                    {
                        var u = new UnitUseSoldierBattleLog(a);

                        u.init("lord", lordData.name, lordData.lvNum, lordData.useNum);

                        u.setX(self.UNIT_W * i);

                        xx = u.getX();

                        self._unitArr.Add(u);
                    });
                }
            }

            // 歩兵
            int soldierNum = 0;
            // Soldier count shown: the total useNum of all soldier entries, plus 1 when any union
            // entry exists. For example, union entries present and soldier useNum values of 3 and
            // 5 give 1 + 3 + 5 = 9.
            _numSoldier.setNum(soldierNum);
            if ((data.soldierDataArr != null && data.soldierDataArr.Count >= 1) || (data.unionDataArr != null && data.unionDataArr.Count >= 1))
            {
                // 傭兵隊をカウント
                if (data.unionDataArr != null && data.unionDataArr.Count >= 1)
                {
                    soldierNum += 1;
                }

                // 兵力をカウントする
                if (data.soldierDataArr != null && data.soldierDataArr.Count >= 1)
                {
                    foreach (var soldierData in data.soldierDataArr)
                    {
                        soldierNum += soldierData.useNum;
                    }
                }

                _numSoldier.setNum(soldierNum);

                // The soldier button is attached only for a positive count, so a record whose
                // soldiers all have useNum 0 and no union entries gets no button.
                if (soldierNum > 0)
                {
                    // 傭兵隊ボタン追加
                    _targetUnit.AttachMovie(LINKAGE_BTN_SOLDIER, "btnSoldier", -1, false, null, (a) =>
                    {
                        self._btnSoldierMc = a;

                        self._btnMcSoldier = self._btnSoldierMc.SearchMovieInstance("btnMc", true);

                        self._btnSoldier = ButtonSearcher.search(self._btnMcSoldier, "btn");

                        // With no lords the button starts the row; otherwise it goes one UNIT_W
                        // after the last lord. With three lords that is 160 + 80 = 240.
                        if (lordLen == 0)
                        {
                            self._btnSoldierMc.x = 0;
                        }
                        else
                        {
                            self._btnSoldierMc.x = xx + self.UNIT_W;
                        }

                        self._btnSoldierMc.GotoAndStop("def");
                    });
                }
            }

            // Keeps the record's soldier and union lists so the owner can read them through the
            // getters after a soldier button press.
            _soldierDataArr = data.soldierDataArr;
            _unionDataArr = data.unionDataArr;

            // Refreshes the elapsed time on every frame of the row movie; finalize clears
            // ENTER_FRAME handlers on the same movie.
            mc.AddEH(LwfEvent.ENTER_FRAME, () => Update());
        }

        /**
	     * UI更新処理
	     */
        public void Update()
        {
            // 残し時間のカウント処理
            _restTimeView.timeCount((int)(ServerTime.Instance.Now - _battleTime), true);
        }

        /// <summary>
        /// Returns the id given to the latest init.
        /// </summary>
        public int getID()
        {
            return _id;
        }

        /// <summary>
        /// Returns data.isEnableReplay as stored by init.
        /// </summary>
        public bool getIsEnableReplay()
        {
            return _isEnableReplay;
        }

        /// <summary>
        /// Same list instance as data.soldierDataArr, possibly null; finalize sets the field to
        /// null.
        /// </summary>
        public ListEx<BattleLogUnitData> getSoldierDataArr()
        {
            return _soldierDataArr;
        }

        public ListEx<BattleLogUnitData> getUnionDataArr()
        {
            return _unionDataArr;
        }

        public ulong getBattleId()
        {
            return battleId;
        }

        public ulong getPlayerId()
        {
            return playerId;
        }

        public string getName()
        {
            return _playerName;
        }

        public string getUnionName()
        {
            return unionName;
        }

        /// <summary>
        /// Player button rectangle in the row's parent space: the row origin plus the button
        /// holder's offset, extended by the button size times the holder's scale. With mc.x 10,
        /// holder x 5, width 100 and scaleX 0.5, x spans 15 to 65.
        /// </summary>
        public SizeData getSizeBtnPlayer()
        {
            float minX = mc.x + _btnMcPlayer.x;
            float maxX = mc.x + _btnMcPlayer.x + _btnPlayer.width * _btnMcPlayer.scaleX;
            float minY = mc.y + _btnMcPlayer.y;
            float maxY = mc.y + _btnMcPlayer.y + _btnPlayer.height * _btnMcPlayer.scaleY;
            SizeData sizeData = new SizeData(minX, maxX, minY, maxY);
            return sizeData;
        }

        /// <summary>
        /// Returns null while no multi-result button is attached, so callers must check before hit
        /// testing.
        /// </summary>
        public SizeData getSizeBtnMultiResult()
        {
            if (_btnMultiResultMc == null)
            {
                return null;
            }
            // Adds the outer movie's position on top of the inner holder's offset, because this
            // button sits one level deeper than the player button.
            float minX = mc.x + _btnMcMultiResult.x + _btnMultiResultMc.x;
            float maxX = mc.x + _btnMcMultiResult.x + _btnMultiResult.width * _btnMcMultiResult.scaleX + _btnMultiResultMc.x;
            float minY = mc.y + _btnMcMultiResult.y + _btnMultiResultMc.y;
            float maxY = mc.y + _btnMcMultiResult.y + _btnMultiResult.height * _btnMcMultiResult.scaleY + _btnMultiResultMc.y;
            SizeData sizeData = new SizeData(minX, maxX, minY, maxY);
            return sizeData;
        }

        /// <summary>
        /// Attaches the highlight movie under _targetFlash as "flash"; hideFlash and finalize
        /// detach it by that name.
        /// </summary>
        public void showFlash()
        {
            _targetFlash.AttachMovie(LINKAGE_FLASH, "flash", -1, false, null, null, null, null, null, null);
        }

        public void hideFlash()
        {
            // Detaches only when a "flash" instance exists, so calling hideFlash twice or before
            // showFlash does nothing.
            if (_targetFlash["flash"] != null)
            {
                _targetFlash.DetachMovie("flash");
            }
        }

        /// <summary>
        /// Replay button rectangle, built with the same offset chain as the multi-result button;
        /// the replay chain is created in the constructor, so there is no null check.
        /// </summary>
        public SizeData getSizeBtnReplay()
        {
            float minX = mc.x + _btnMcReplay.x + _btnReplayMc.x;
            float maxX = mc.x + _btnMcReplay.x + _btnReplay.width * _btnMcReplay.scaleX + _btnReplayMc.x;
            float minY = mc.y + _btnMcReplay.y + _btnReplayMc.y;
            float maxY = mc.y + _btnMcReplay.y + _btnReplay.height * _btnMcReplay.scaleY + _btnReplayMc.y;
            SizeData sizeData = new SizeData(minX, maxX, minY, maxY);
            return sizeData;
        }

        /// <summary>
        /// Returns null for rows without a revenge button, which are attack logs.
        /// </summary>
        public SizeData getSizeBtnRevenge()
        {
            if (_btnRevengeMc == null)
            {
                return null;
            }
            float minX = mc.x + _btnMcRevenge.x + _btnRevengeMc.x;
            float maxX = mc.x + _btnMcRevenge.x + _btnRevenge.width * _btnMcRevenge.scaleX + _btnRevengeMc.x;
            float minY = mc.y + _btnMcRevenge.y + _btnRevengeMc.y;
            float maxY = mc.y + _btnMcRevenge.y + _btnRevenge.height * _btnMcRevenge.scaleY + _btnRevengeMc.y;
            SizeData sizeData = new SizeData(minX, maxX, minY, maxY);
            return sizeData;
        }

        /// <summary>
        /// Returns null when no soldier button was attached, either because the count was 0 or
        /// because init has not run yet.
        /// </summary>
        public SizeData getSizeBtnSoldier()
        {
            if (_btnSoldierMc == null)
            {
                return null;
            }

            // Adds _targetUnit's position as well, because the soldier button is attached inside
            // that container and not directly in the row.
            float minX = mc.x + _btnMcSoldier.x + _btnSoldierMc.x + _targetUnit.x;
            float maxX = mc.x + _btnMcSoldier.x + _btnSoldier.width * _btnMcSoldier.scaleX + _btnSoldierMc.x + _targetUnit.x;
            float minY = mc.y + _btnMcSoldier.y + _btnSoldierMc.y + _targetUnit.y;
            float maxY = mc.y + _btnMcSoldier.y + _btnSoldier.height * _btnMcSoldier.scaleY + _btnSoldierMc.y + _targetUnit.y;
            SizeData sizeData = new SizeData(minX, maxX, minY, maxY);
            return sizeData;
        }

        /// <summary>
        /// Press and release only play the "press" or "release" frames; any action taken on release
        /// is left to the caller.
        /// </summary>
        public void pressReplay()
        {
            _btnReplayMc.GotoAndPlay("press");
        }

        public void releaseReplay()
        {
            _btnReplayMc.GotoAndPlay("release");
        }

        /// <summary>
        /// The revenge, multi-result and soldier press/release methods return early when that
        /// button is not attached.
        /// </summary>
        public void pressRevenge()
        {
            if (_btnRevengeMc == null)
            {
                return;
            }
            _btnRevengeMc.GotoAndPlay("press");
        }

        public void releaseRevenge()
        {
            if (_btnRevengeMc == null)
            {
                return;
            }
            _btnRevengeMc.GotoAndPlay("release");
        }

        public void pressMultiResult()
        {
            if (_btnMultiResultMc == null)
            {
                return;
            }
            _btnMultiResultMc.GotoAndPlay("press");
        }

        public void releaseMultiResult()
        {
            if (_btnMultiResultMc == null)
            {
                return;
            }
            _btnMultiResultMc.GotoAndPlay("release");
        }

        public void pressSoldier()
        {
            if (_btnSoldierMc == null)
            {
                return;
            }
            _btnSoldierMc.GotoAndPlay("press");
        }

        public void releaseSoldier()
        {
            if (_btnSoldierMc == null)
            {
                return;
            }
            _btnSoldierMc.GotoAndPlay("release");
        }

        /// <summary>
        /// Tears down in this order: stop the per-frame refresh, release the button chains,
        /// finalize and detach the lord entries, remove the flag, league icon and flash, finalize
        /// the number and gauge views, and then run the base cleanup.
        /// </summary>
        public override void finalize()
        {
            // Removes the ENTER_FRAME handler first, so Update can't run against the fields nulled
            // below.
            mc.ClearEH(LwfEvent.ENTER_FRAME);

            _btnReplay = null;
            _btnMcReplay = null;
            // The replay button belongs to the row movie itself, so it is stopped and released but
            // not detached.
            _btnReplayMc.Stop();
            _btnReplayMc = null;

            //btnRevenge
            if (_btnRevengeMc != null)
            {
                _btnRevenge = null;

                _btnMcRevenge = null;

                _btnRevengeMc.Stop();

                mc.DetachMovie("btnRevenge");

                _btnRevengeMc = null;
            }

            // 兵力ボタン
            if (_btnSoldierMc != null)
            {
                _btnSoldier = null;

                _btnMcSoldier = null;

                _btnSoldierMc.Stop();

                _targetUnit.DetachMovie("btnSoldier");

                _btnSoldierMc = null;
            }

            // マルチ戦結果ボタン
            if (_btnMultiResultMc != null)
            {
                _btnMultiResult = null;

                _btnMcMultiResult = null;

                _btnMultiResultMc.Stop();

                mc.DetachMovie("btnMultiResult");

                _btnMultiResultMc = null;
            }

            // Finalizes each lord entry and detaches it by its "unit" + index name; the loop reads
            // _unitArr, which init sets.
            for (int i = _unitArr.Length, j = 0; j < i; ++j)
            {
                var u = _unitArr[j];

                u.finalize();

                _targetUnit.DetachMovie("unit" + j);

                u = null;
            }
            _unitArr = null;

            _targetUnit = null;

            // Flag and league icon are detached by name without a presence check, unlike the check
            // made in init.
            _targetFlag.DetachLWFObject("flag");
            _targetFlag = null;

            _targetLeague.DetachLWFObject("iconLeague");
            _targetLeague = null;

            _ribbon.Stop();
            _ribbon = null;

            _bg.Stop();
            _bg = null;

            _soldierDataArr = null;
            _unionDataArr = null;

            _numTrophy.finalize();
            _numTrophy = null;

            _numGetOrb.finalize();
            _numGetOrb = null;

            _numGetMateria.finalize();
            _numGetMateria = null;

            _numGetTrophy.finalize();
            _numGetTrophy = null;

            _gaugeDamage.finalize();
            _gaugeDamage = null;

            _damageView.Stop();
            _damageView = null;

            _restTimeView.finalize();
            _restTimeView = null;

            // The flash is detached only if showFlash left one attached.
            if (_targetFlash["flash"] != null)
            {
                _targetFlash.DetachMovie("flash");
            }
            _targetFlash = null;

            // Base cleanup runs last, after all children built on this.mc are released.
            base.finalize();
        }
    }

    /**
     * ダメージゲージ
     */
    internal class GaugeDamageBattleLog : ViewBase
    {
        /// <summary>
        /// Damage gauge shown in a battle log row: a percent number next to a bar.
        /// </summary>
        private NumDigit3 _numPercent;
        private GaugeBarNoTexture _gaugeBar;

        public GaugeDamageBattleLog(LWF.Movie mc) : base(mc)
        {
            _numPercent = new NumDigit3(this.mc.SearchMovieInstance("numPercent", true));
            _gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar", true));
        }

        /// <summary>
        /// Shows damageNum as a number and fills the bar with damageNum out of a fixed maximum of
        /// 100; for example, 45 gives a bar at 45 of 100.
        /// </summary>
        public void init(int damageNum)
        {
            _numPercent.setNum(damageNum);
            _gaugeBar.setParam(damageNum, 100);
        }

        public override void finalize()
        {
            _numPercent.finalize();
            _numPercent = null;

            _gaugeBar.finalize();
            _gaugeBar = null;

            base.finalize();
        }
    }

    /// <summary>
    /// One entry in the lord row, shown in one of three modes by frame label: "lord", "soldier", or
    /// a flag mode for any other type string.
    /// </summary>
    internal class UnitUseSoldierBattleLog : ViewBase
    {
        private NumDigit3 _numLv;
        private NumDigit3 _numUse;

        private LWF.Movie _iconTarget;
        /// <summary>
        /// _flagPoint is not read anywhere in this class.
        /// </summary>
        private LWF.Point _flagPoint = new LWF.Point(25, 21);

        public UnitUseSoldierBattleLog(LWF.Movie mc) : base(mc)
        {
            _numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
            _numUse = new NumDigit3(this.mc.SearchMovieInstance("numUse", true));
            _iconTarget = this.mc.SearchMovieInstance("iconTarget", true);
        }

        /// <summary>
        /// Sets level and use numbers first, then jumps mc to the frame named by type, then
        /// attaches an icon under _iconTarget named "icon", which finalize detaches.
        /// </summary>
        public void init(string type, string name, int lvNum, int useNum)
        {
            _numLv.setNum(lvNum);

            _numUse.setNum(useNum);

            mc.GotoAndStop(type);

            // Lord mode hides the use count and keeps the level, with the icon at the origin of
            // _iconTarget.
            if (type == "lord")
            {
                _attachLWF(_iconTarget, "icon." + name, "icon", null, false);
                _numUse.setVisible(false); // 武将なので非表示
                _iconTarget.x = 0;
                _iconTarget.y = 0;
            } else if (type == "soldier")
            {
                _attachLWF(_iconTarget, "icon." + name, "icon", null, false);
                _iconTarget.x = 0;
                _iconTarget.y = 0;
            }
            else
            {
                // Any type other than "lord" or "soldier" takes name as a flag suffix, hides both
                // numbers, and moves the icon to 29, 26.
                _attachLWF(_iconTarget, "flag_s." + name, "icon", null, false);
                _numLv.setVisible(false);
                _numUse.setVisible(false);
                _iconTarget.x = 29;
                _iconTarget.y = 26;
            }
        }

        /// <summary>
        /// Finalizes both number views and detaches the "icon" attached by init before the base
        /// cleanup.
        /// </summary>
        public override void finalize()
        {
            _numLv.finalize();
            _numLv = null;

            _iconTarget.DetachLWFObject("icon");
            _iconTarget = null;

            _numUse.finalize();
            _numUse = null;

            base.finalize();
        }
    }

    /// <summary>
    /// One participant line in a multi-battle result: a name, a percent value and an info button
    /// that reports the line's id.
    /// </summary>
    internal class UnitMultiResultBattleLog : ViewBase
    {
        private SubButton _btnInfo;
        private NumDigit3 _numPercent;
        private string TXT_nameSelf = "txtNameSelf";
        private string TXT_name = "txtName";

        public UnitMultiResultBattleLog(LWF.Movie mc) : base(mc)
        {
            _btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoBattleLog", true));
            _numPercent = new NumDigit3(this.mc.SearchMovieInstance("numPercent", true));
        }
        /// <summary>
        /// Event name dispatched with this line's id when its info button is pressed.
        /// </summary>
        public static string ON_INFO = "ON_INFO_UnitMultiResultBattleLog";

        int _id;

        /// <summary>
        /// Fills the line and wires the info button. id is sent back in the ON_INFO event.
        /// </summary>
        public void init(int id, string userName, bool isSelf, int percentNum)
        {
            _id = id;

            // Only one of the two name fields gets text: the self field for the local user, the
            // other field for everyone else, and the unused field is emptied.
            if (isSelf)
            {
                setTxt(TXT_name, string.Empty);
                setTxt(TXT_nameSelf, userName);
            }
            else
            {
                setTxt(TXT_name, userName);
                setTxt(TXT_nameSelf, string.Empty);
            }

            _numPercent.setNum(percentNum);

            var self = this;
            // The PRESS handler is added before _btnInfo.init() is called; finalize clears
            // handlers of the same event.
            _btnInfo.AddEH(SubButton.PRESS, () => self._onInfo());
            _btnInfo.init();
        }

        /// <summary>
        /// Re-enables the info button and then dispatches ON_INFO with the stored id, so listeners
        /// can tell which line was pressed.
        /// </summary>
        private void _onInfo()
        {
            _btnInfo.enable();
            DispatchEventE(ON_INFO, _id);
        }

        public override void finalize()
        {
            // Clears the PRESS handlers before finalizing the button, so no press reaches _onInfo
            // once the fields are nulled.
            _btnInfo.ClearEH(SubButton.PRESS);
            _btnInfo.finalize();
            _btnInfo = null;

            _numPercent.finalize();
            _numPercent = null;

            base.finalize();
        }
    }
}
