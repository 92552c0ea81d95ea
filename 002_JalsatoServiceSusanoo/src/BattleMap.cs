/*
 * Drives the battle map screen as a state machine. Each Update runs the current state once, and
 * Done turns true once StateDone exits the machine. StateStart records pending clear effects and
 * opens the map UI. StateBattleMap then refreshes dark lord markers every pass and drains UI
 * events, which branch into the stage detail window, the area unlock checks, the PvP cost and
 * shield confirmations, or the multiplayer lobby. Popups and purchase helpers report back only
 * through callbacks that set fields, so the waiting states poll those fields on later Updates.
 * BattleInfo and IsDoneByLobby expose the result.
 */
using System;
using UnityEngine;

//----------------

namespace Jalsato.Service.Susanoo {
    public class BattleMap {
        /// <summary>
        /// Passed as the duration argument each time BlockInteraction is called: after the map
        /// opens, an area is shown, the view goes back to the map, or a move event arrives.
        /// </summary>
        private const float animationDuration = 1.3f;

        // オブジェクトロック用ダミーオブジェクト
        private object lockObj = new object();

        //-------
        private MultiplayLobby multiplayLobby;

        //-------
        private Jalsato.Ville.StateMachine mStateMachine;

        //-------

        public Battle.Info BattleInfo { get; private set; }

        //-------

        //--初期化の為のstate--
        private bool isShowingMap = true;

        //----
        private uint targetMapId;
        /// <summary>
        /// Set together with targetMapId from a PRE_GO_AREA event and read later by the unlock
        /// states, MarkAsMapAndAreaOpened and CallGoArea. They keep their values until the next
        /// such event.
        /// </summary>
        private uint targetAreaId;
        /// <summary>
        /// Position of the target area on the map as a 1-based number. CallGoArea subtracts one to
        /// index _pointArr.
        /// </summary>
        private int  targetAreaNum;

        //----
        private bool isDisableShieldConfDone = false;
        /// <summary>
        /// Written by the shield popup callbacks. The done flag is cleared when the popup opens and
        /// set by its post callback, and shouldDisableShield records whether OK or Cancel was
        /// chosen.
        /// </summary>
        private bool shouldDisableShield     = false;

        //----
        private bool isDoneByLobby = false;

        //----
        private uint unshownClearEffectMapId;
        /// <summary>
        /// Filled by StateStart from user data. The Id is used there to mark the effect as
        /// displayed, and the Num is later passed to the map UI by StateBattleMap.
        /// </summary>
        private int  unshownClearEffectMapNum;
        /// <summary>
        /// Cleared right after the effect is played, so a later pass through StateBattleMap does
        /// not play it again.
        /// </summary>
        private bool shouldShowMapClearEffect = false;

        //----
        private uint unshownClearEffectAreaId;
        /// <summary>
        /// Same pattern as the map clear fields, for the area clear effect played on the map unit.
        /// </summary>
        private int  unshownClearEffectAreaNum;
        /// <summary>
        /// Cleared after showClearEffect runs once in StateBattleMap.
        /// </summary>
        private bool shouldShowAreaClearEffect = false;

        //----
        private CrystalConsumptionAndPurchase startPvPCrystalConsumptionAndPurchase;

        //----
        private bool isUnlockAreaByOrbConfirmationDone = false;
        /// <summary>
        /// Orb unlock popup result, following the same pattern as the shield flags. Every path that
        /// leaves StateWaitUnlockAreaConfirmationByOrb resets both to false, so the next
        /// confirmation starts clean.
        /// </summary>
        private bool shouldUnlockAreaByOrb             = false;
        //--
        private CrystalConsumptionAndPurchase  areaUnlockCrystalConsumptionAndPurchase;

        //-------
        public BattleMap() {
            initState();
        }

        //-------
        public void Update() {
            // Runs the current state once. States that wait on popups or purchases just return
            // until their fields change, so this has to keep being called until Done is true.
            execState();
        }

        //-------
        public bool Done {
            // Done turns true after StateDone calls Exit. At that point BattleInfo is null if the
            // close event led here, and otherwise holds the settings made by the branch that ended
            // the machine.
            get { return (mStateMachine.Exited); }
        }

        //----
        //-------

        //----------
        private void BlockInteraction() {
            // Blocks input under the "BattleMap" key for animationDuration. Every animated change
            // of the map view in this class calls it right after the change.
            ViewEngine.GetInstance().BlockInteraction("BattleMap", false, animationDuration);
        }

        /////////////////////////////////////////////////////////
        // ステートマシン
        //

        //---
        private void initState() {
            mStateMachine = new Jalsato.Ville.StateMachine("BattleMap");
            mStateMachine.Spawn(this.StateStart);
        }

        //---
        void execState() {
            // Runs whichever state was last set by Spawn or SwitchTo.
            mStateMachine.Exec();
        }

        //---
        /// <summary>ステートバトルステージメイン</summary>
        void StateBattleMap() {
            // Until the "battleMap" controller can be found, the state returns early and retries
            // on the next Update, leaving queued events in place.
            Jalsato.Service.Susanoo.Ui.BattleMap battleMapObj = ViewEngine.GetInstance().GetUIController<Jalsato.Service.Susanoo.Ui.BattleMap>("battleMap");
            if (battleMapObj == null) { return; }

            // Hide dark lord info if necessary
            if (isShowingMap) {
                // 全部のマップ
                uint mapId = battleMapObj.getNowMapIdFromChild();
                // At map level, every area of the current map that has a dark lord has all of its
                // fields passed on. UpdateDarkLordInfo itself skips fields that are not dark lord
                // fields or that are multiplayer. Because this runs on every pass, the remaining
                // times on the markers are redrawn continuously.
                var areaList = MasterWorldArea.GetAreasByMapIdAndMulti(mapId, MasterWorldArea.AreaMulti.Both);
                foreach (MasterWorldArea.Element e in areaList) {
                    if (e.HasDarkLord()) {
                        // 全部のフィールド
                        // #7560から全部のフィールドをチェック
                        var fieldList = MasterWorldField.GetListByMasterWorldAreaId(e.Id);
                        foreach (MasterWorldField.Element f in fieldList) {
                            // Check to see if it contains darklord
                            UpdateDarkLordInfo(battleMapObj, e, f, isShowingMap);
                        }
                    }
                }
            } else {
                // 全部のフィールド
                uint areaId = battleMapObj.getNowAreaId();
                // At area level, only the fields of the area now open are refreshed, each paired
                // with that one area element.
                MasterWorldArea.Element masterWorldArea = MasterWorldArea.Get(areaId);
                // #7560から全部のフィールドをチェック
                var fieldList = MasterWorldField.GetListByMasterWorldAreaId(areaId);
                foreach (MasterWorldField.Element e in fieldList) {
                    // Check to see if it contains darklord
                    UpdateDarkLordInfo(battleMapObj, masterWorldArea, e, isShowingMap);
                }
            }

            // #7178提案２
            if (battleMapObj.getNowMapNum() == 2) {
                // Called on every pass through this state while the current map number is 2;
                // StateMultiLobby makes the same call when it creates a lobby.
                AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(UserData.Tutorial.Dialog.MultiBattle, null);
            }

            //---
            if (shouldShowMapClearEffect && shouldShowAreaClearEffect) {
                // Each pending effect is played in one pass and its flag is cleared, so it plays
                // only once per instance. StateStart has already marked it as displayed in user
                // data.
                battleMapObj.showMapClear(unshownClearEffectMapNum);
                battleMapObj._mapView._mapUnit.showClearEffect(unshownClearEffectAreaNum);
                shouldShowMapClearEffect  = false;
                shouldShowAreaClearEffect = false;
            } else if (shouldShowMapClearEffect && !shouldShowAreaClearEffect) {
                battleMapObj.showMapClear(unshownClearEffectMapNum);
                shouldShowMapClearEffect = false;
            } else if (!shouldShowMapClearEffect && shouldShowAreaClearEffect) {
                battleMapObj._mapView._mapUnit.showClearEffect(unshownClearEffectAreaNum);
                shouldShowAreaClearEffect = false;
            }

            //-----------
            Jalsato.Ville.EventInfo ee;
            // Drains the whole "battleMap" queue in one call. A case that calls SwitchTo does not
            // stop the loop, so later events in the same batch are still handled here and can call
            // SwitchTo again.
            while (ViewEngine.GetInstance().TryPopEvent("battleMap", out ee)) {
                object[] d = ee.AttachedData;
                switch (ee.Name) {
                // PvP first goes through the cost check in StateWaitStartPvPBattle before any
                // shield confirmation.
                case "GO_PVP_BattleMapEvent":
                    mStateMachine.SwitchTo(this.StateWaitStartPvPBattle);
                    break;
                case "PRE_GO_AREA_BattleMapEvent":
                    // The payload is {event name, map id, area id, area number}, and the first
                    // element must repeat the event name or the event is ignored. The target is
                    // stored for the unlock check, which enters the area itself through
                    // CallGoArea.
                    if (d != null && d.Length == 4 && ((string)d[0]).Equals("PRE_GO_AREA_BattleMapEvent")) {
                        targetMapId   = (uint)d[1];
                        targetAreaId  = (uint)d[2];
                        targetAreaNum = (int)d[3];
                        mStateMachine.SwitchTo(this.StateWaitUnlockAreaConfirmation);
                    }
                    break;
                case "GO_AREA_BattleMapEvent":
                    // The payload has three elements with the event name first; only d[2], the
                    // area id, is read here.
                    if (d != null && d.Length == 3 && ((string)d[0]).Equals("GO_AREA_BattleMapEvent")) {
                        // Switches the dark lord refresh to area level before the area is drawn.
                        isShowingMap = false;
                        uint areaId                       = (uint)d[2];
                        uint fieldId;
                        int  stageNum;
                        // If a field clear effect is pending for this area, it is marked displayed
                        // first, then the area is drawn and the stage clear effect is played at
                        // stageNum. Otherwise the area is just drawn.
                        if (AnimalMain.Instance.UserData.ShouldFieldClearEffectBeShown(areaId, out fieldId, out stageNum)) {
                            AnimalMain.Instance.UserData.DisplayedFieldClearEffect(fieldId);
                            // area内のフィールドデータを取得
                            ShowAreaData(battleMapObj, areaId);
                            battleMapObj._stageView.showEffectStageClear(stageNum);
                        } else {
                            ShowAreaData(battleMapObj, areaId);
                        }
                        // Map-level dark lord markers are hidden because the area view replaces
                        // the map.
                        battleMapObj.hideAllDarklordInfoOnMap();
                        BlockInteraction();
                    }
                    break;
                case "BACK_BattleMapEvent":
                    // Back to map level: markers are refreshed per area again, and the map is
                    // redrawn from fresh world map data at the current map number.
                    isShowingMap = true;
                    // マップ情報を取得
                    Jalsato.Service.Susanoo.Ui.ShowMapData mapData = AnimalMain.Instance.UserData.GetWorldMapInfo();
                    battleMapObj.backMap(mapData.MapDataArr, battleMapObj.getNowMapNum(), mapData.RequiredMateriaForPvP, mapData.HasEnoughMateria);
                    BlockInteraction();
                    break;
                case "MOVING_BattleMapEvent":
                    // Only blocks input; the state does not change.
                    BlockInteraction();
                    break;
                case "GO_STAGE_BattleMapEvent":
                    // The payload is {event name, area id, field id}. A new BattleInfo is built on
                    // each attempt and given the shared RTS main object.
                    if (d != null && d.Length == 3 && ((string)d[0]).Equals("GO_STAGE_BattleMapEvent")) {
                        uint areaId  = (uint)d[1];
                        uint fieldId = (uint)d[2];

                        this.BattleInfo          = new Battle.Info();
                        this.BattleInfo.fieldId = fieldId;
                        this.BattleInfo.rts     = Rts.SharedInstance().RtsMain;

                        // Without a connection, a toast is shown and BattleInfo is cleared. The
                        // break leaves only the switch, so the loop keeps draining events and the
                        // state stays on the map.
                        if (!this.BattleInfo.rts.CheckConnectionStatus()) {
                            Toast.SharedInstance().PopupMessage(MasterText.GetText(111000024), Color.red);
                            this.BattleInfo = null;
                            break;
                        }

                        // Multiplayer areas go through the lobby, which reads BattleInfo.fieldId.
                        // Other areas end the machine at once with an NPC battle.
                        if (MasterWorldArea.Get(areaId).IsMultiPlayArea()) {
                            this.BattleInfo.SetModes(Battle.Info.BattleMode.NPC_MULTIPLAY_BATTLE, Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.NOT_REVENGE);
                            mStateMachine.SwitchTo(this.StateMultiLobby);
                        } else {
                            this.BattleInfo.SetModes(Battle.Info.BattleMode.NPC_BATTLE, Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.NOT_REVENGE);
                            mStateMachine.SwitchTo(this.StateDone);
                        }
                    }
                    break;
                case "SHOW_INFO_BattleMapEvent":
                    // The payload is {event name, area id, stage id}. The field is marked as
                    // opened before its stage info is read, then the detail window opens; its init
                    // callback uses the captured showStageData and the field's unlocked status.
                    if (d != null && d.Length == 3 && ((string)d[0]).Equals("SHOW_INFO_BattleMapEvent")) {
                        uint areaId  = (uint)d[1];
                        uint stageId = (uint)d[2];
                        AnimalMain.Instance.UserData.MarkAsFieldOpened(areaId, stageId);
                        Jalsato.Service.Susanoo.Ui.ShowStageData showStageData = AnimalMain.Instance.UserData.GetWorldStageInfo(areaId, stageId);
                        ViewEngine.GetInstance().AddWindowUI("battleMapDetail",
                                                             (ob) => {
                            Jalsato.Service.Susanoo.Ui.BattleMapDetail bmdt = ob as Jalsato.Service.Susanoo.Ui.BattleMapDetail;
                            bmdt.init(showStageData, AnimalMain.Instance.UserData.IsFieldUnlocked(stageId));
                        });
                        // Event handling moves to the "windowBase" queue in StateBattleMapDetail.
                        mStateMachine.SwitchTo(this.StateBattleMapDetail);
                    }
                    break;
                case "CLOSE_BattleMapEvent":
                    // Closing removes the window base and clears BattleInfo, so the finished
                    // machine carries no battle.
                    ViewEngine.GetInstance().RemoveUI("windowBase");
                    this.BattleInfo = null;
                    mStateMachine.SwitchTo(this.StateDone);
                    break;
                }
            }
        }

        //------
        /// <summary>エリア内のステージ情報の表示</summary>
        /// <param name="areaId">エリアID</param>
        void ShowAreaData(Jalsato.Service.Susanoo.Ui.BattleMap battleMapObj, uint areaId) {
            // Fetches the area's display data from user data and passes it to the map UI. The only
            // caller sets isShowingMap to false before calling this.
            Jalsato.Service.Susanoo.Ui.ShowAreaData showAreaData = AnimalMain.Instance.UserData.GetWorldAreaInfo(areaId);
            battleMapObj.showArea(
                showAreaData.AreaId,
                showAreaData.StageDataArr,
                showAreaData.MapNum,
                showAreaData.AreaNum);
        }

        //------
        /// <summary>ダークロード情報の更新</summary>
        /// <param name="battleMapObj">BattleMapクラスのインスタンス</param>
        /// <param name="masterWorldArea">ターゲットエリア</param>
        private void UpdateDarkLordInfo (Jalsato.Service.Susanoo.Ui.BattleMap battleMapObj, MasterWorldArea.Element masterWorldArea, MasterWorldField.Element masterWorldField, bool isShowingMap) {
            // Only single-player dark lord fields get marker updates. Ordinary fields and
            // multiplayer areas or fields return without touching the UI.
            if (!MasterWorldField.IsDarkLordField(masterWorldField.Id) || AnimalMain.Instance.UserData.IsMultiArea(masterWorldArea.Id) || AnimalMain.Instance.UserData.IsMultiField(masterWorldField.Id)) { return; }

            // Only the first entry of the refreshed data is used. An empty list throws an
            // ArgumentException that nothing in this class catches.
            var dataList = AnimalMain.Instance.UserData.GetDarkLordRecoveryRefreshData(masterWorldField.Id);
            // 万が一取得できる情報は0件だった場合
            if (dataList.Count <= 0) { throw new ArgumentException("there is no darklord. field_id : " + masterWorldField.Id); }

            Jalsato.Service.Susanoo.Ui.StageDarkLordData dldt = dataList[0];
            // In map view, a timer is shown at the area's position while time remains and the area
            // is not cleared. In area view, HP and the timer are shown at the field's position
            // while time remains and the field is not cleared. For example, RestTime 0 or a
            // cleared area hides the marker instead.
            if (isShowingMap) {
                if (dldt.RestTime > 0 && !AnimalMain.Instance.UserData.IsAreaCleared(masterWorldArea.Id)) {
                    battleMapObj.updateDarklordInfoOnMap(masterWorldArea.Position, dldt.RestTime);
                } else {
                    battleMapObj.hideDarklordInfoOnMap(masterWorldArea.Position);
                }
            } else {
                if (dldt.RestTime > 0 && !AnimalMain.Instance.UserData.IsFieldCleared(masterWorldField.Id)) {
                    battleMapObj.updateDarklordInfoOnArea(masterWorldField.Position, dldt.Hp, dldt.MaxHp, dldt.RestTime);
                } else {
                    battleMapObj.hideDarklordInfoOnArea(masterWorldField.Position);
                }
            }
        }

        //------
        /// <summary>ステートバトルステージ詳細画面表示</summary>
        void StateBattleMapDetail() {
            // Returns until both the window base and its BattleMapDetail view exist, leaving
            // "windowBase" events queued.
            Jalsato.Service.Susanoo.Ui.WindowBase windowBaseObj = ViewEngine.GetInstance().GetUIController<Jalsato.Service.Susanoo.Ui.WindowBase>("windowBase");
            if (windowBaseObj == null) { return; }

            Jalsato.Service.Susanoo.Ui.BattleMapDetail battleMapDetailObj = windowBaseObj.View<Jalsato.Service.Susanoo.Ui.BattleMapDetail>();
            if (battleMapDetailObj == null) { return; }

            // For dark lord stages, HP and remaining time are refreshed on every pass so the open
            // window shows current values. A RestTime of 0 skips the update and leaves the last
            // shown values in place.
            uint stageId = battleMapDetailObj.getStageId();
            // 更新処理を呼ばないとHP情報が古くなります #7555
            if (MasterWorldField.IsDarkLordField(stageId)) {
                var list = AnimalMain.Instance.UserData.GetDarkLordRecoveryRefreshData(stageId);
                Jalsato.Service.Susanoo.Ui.StageDarkLordData dldt = list[0];
                if (dldt.RestTime != 0) {
                    battleMapDetailObj.updateDarkLordInfo(dldt.Hp, dldt.MaxHp, dldt.RestTime);
                }
            }

            Jalsato.Ville.EventInfo ee;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out ee)) {
                object[] eventExtraData = ee.AttachedData;
                switch (ee.Name) {
                case "START_BATTLE_BATTLEMAPDETAIL":
                    // The payload is {event name, area id, field id}. The multiplayer branch
                    // removes the window base and goes to the lobby; the single-player branch ends
                    // the machine without removing it.
                    if (eventExtraData != null && eventExtraData.Length == 3 && ((string)eventExtraData[0]).Equals("START_BATTLE_BATTLEMAPDETAIL")) {
                        uint areaId  = (uint)eventExtraData[1];
                        uint fieldId = (uint)eventExtraData[2];
                        this.BattleInfo          = new Battle.Info();
                        this.BattleInfo.fieldId = fieldId;

                        if (MasterWorldArea.Get(areaId).IsMultiPlayArea()) {
                            this.BattleInfo.SetModes(Battle.Info.BattleMode.NPC_MULTIPLAY_BATTLE, Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.NOT_REVENGE);
                            mStateMachine.SwitchTo(this.StateMultiLobby);
                            ViewEngine.GetInstance().RemoveUI("windowBase");
                        } else {
                            this.BattleInfo.SetModes(Battle.Info.BattleMode.NPC_BATTLE, Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.NOT_REVENGE);
                            mStateMachine.SwitchTo(this.StateDone);
                        }
                    }
                    break;

                case "SHOW_INFO__BATTLEMAPDETAIL":
                    // The payload is {event name, current rune, rune list, area id, stage id}. The
                    // rune detail opens through AddWindowUI2, whose second callback removes the
                    // window base and rebuilds the stage detail, passing true as the unlock
                    // argument instead of checking it again.
                    if (eventExtraData != null && eventExtraData.Length == 5 && ((string)eventExtraData[0]).Equals("SHOW_INFO__BATTLEMAPDETAIL")) {
                        Jalsato.Service.Susanoo.Ui.RuneData currentRuneData = (Jalsato.Service.Susanoo.Ui.RuneData)eventExtraData[1];
                        ListEx<Jalsato.Service.Susanoo.Ui.RuneData> runeDataList = (ListEx<Jalsato.Service.Susanoo.Ui.RuneData>)eventExtraData[2];
                        ViewEngine.GetInstance().AddWindowUI2("runeDetail",
                                                              (ob) => {
                            Jalsato.Service.Susanoo.Ui.RuneDetail rnt = ob as Jalsato.Service.Susanoo.Ui.RuneDetail;
                            rnt.init(currentRuneData, runeDataList, true);
                        }, () => {
                            // These reads use the captured payload array, so the ids are those of
                            // the event that opened the rune detail.
                            uint areaId2  = (uint)eventExtraData[3];
                            uint stageId2 = (uint)eventExtraData[4];
                            ViewEngine.GetInstance().RemoveUI("windowBase");
                            Jalsato.Service.Susanoo.Ui.ShowStageData showStageData = AnimalMain.Instance.UserData.GetWorldStageInfo(areaId2, stageId2);
                            ViewEngine.GetInstance().AddWindowUI("battleMapDetail",
                                                                 (ob) => {
                                Jalsato.Service.Susanoo.Ui.BattleMapDetail bmdt = ob as Jalsato.Service.Susanoo.Ui.BattleMapDetail;
                                bmdt.init(showStageData, true);
                            });
                        });
                    }
                    break;
                case "CLOSE_WINDOWBASE":
                    // This is the only event that returns from the detail state to the map.
                    ViewEngine.GetInstance().RemoveUI("windowBase");
                    mStateMachine.SwitchTo(this.StateBattleMap);
                    break;
                }
            }
        }

        /// PvPの前の確認
        void StateCheckShield() {
            // A shielded player is asked to confirm first. Otherwise the PvP BattleInfo is built
            // and the machine ends at once.
            if (AnimalMain.Instance.UserData.IsShielded()) {
                // Cleared before the popup opens, so the wait state cannot act on the result of an
                // earlier popup.
                this.isDisableShieldConfDone = false;
                var confMessage = MasterText.GetText(11000007);

                ViewEngine.GetInstance().ShowPopup(
                    LwfPopupWindow.WindowType.S,
                    LwfPopupWindow.BackgroundType.NORMAL,
                    LwfPopupWindow.Label.SHOW_OK_CANCEL,
                    confMessage,
                    postPopup: () => {
                    this.isDisableShieldConfDone = true;
                },
                    okPopup : () => {
                    // OK builds the PvP BattleInfo and records the choice. No shield call is made
                    // here; the flag only makes the wait state pick StateDone.
                    CreateBattleInfo();
                    this.shouldDisableShield = true;
                },
                    cancelPopup: () => {
                    // Cancel leaves BattleInfo as it was, and the wait state then returns to the
                    // map.
                    this.shouldDisableShield = false;
                });

                mStateMachine.SwitchTo(this.StateWaitDisableShieldConfirmation);
            } else {
                CreateBattleInfo();
                mStateMachine.SwitchTo(this.StateDone);
            }
            return;
        }

        /// <summary>
        /// Replaces BattleInfo with a fresh PvP instance. No field id is set, unlike in the stage
        /// paths.
        /// </summary>
        void CreateBattleInfo() {
            this.BattleInfo = new Battle.Info();
            this.BattleInfo.SetModes(Battle.Info.BattleMode.PVP_BATTLE, Battle.Info.PlayMode.NORMAL, Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.NOT_REVENGE);
        }

        //---
        void StateDevWaitBattleModeSelection() {
            Jalsato.Ville.EventInfo ee;
            // Closing or escaping the "Common.Information" view ends the machine with BattleInfo
            // unchanged.
            while (ViewEngine.GetInstance().TryPopEvent("Common.Information", out ee)) {
                switch (ee.Name) {
                case "ClosePress":
                case "EscapePress":
                    ViewEngine.GetInstance().RemoveView("Common.Information");
                    mStateMachine.SwitchTo(this.StateDone);
                    break;
                }
            }
            // lockObj is taken only here in this class. The block waits until BattleInfo carries
            // initData and then ends the machine whether the entry succeeded or not.
            lock (lockObj) {
                if (this.BattleInfo != null && this.BattleInfo.initData != null) {
                    // クエストバトル開始 入室通信に失敗していたらチェック
                    Ville.LitJson.JsonData rtJson = Ville.LitJson.JsonMapper.ToObject(this.BattleInfo.initData);
                    // A status of 0, or any code present, means failure. The message id defaults
                    // to 50000012, and the code can pick another: 101 or 102 give 50000003, 103
                    // gives 50000004, and 104 gives 50000011. For example, code 103 toasts text
                    // 50000004 and BattleInfo is cleared.
                    if ((int)rtJson["status"] == 0 || (object)rtJson["code"] != null) {
                        uint code = (uint)rtJson["code"];
                        String toastMsg = MasterText.GetText(50000012);
                        if (code != 0) {
                            switch (code) {
                            case 101:
                            case 102:
                                toastMsg = MasterText.GetText(50000003);
                                break;
                            case 103:
                                toastMsg = MasterText.GetText(50000004);
                                      break;
                            case 104:
                                toastMsg = MasterText.GetText(50000011);
                                break;
                            }
                        }
                        Toast.SharedInstance().PopupMessage(toastMsg, Color.red);
                        this.BattleInfo = null;
                    }

                    // 仮の結果ポップアップを処理する
                    ViewEngine.GetInstance().RemoveView("Common.Information");
                    mStateMachine.SwitchTo(this.StateDone);
                }
            }
        }

        //---
        void StateDone() {
            // Exit makes Done return true.
            mStateMachine.Exit();
        }

        //---
        void StateMultiLobby() {
            // The lobby is created on first entry from BattleInfo.fieldId, so BattleInfo has to be
            // set before switching here, as the GO_STAGE and START_BATTLE paths do.
            if (multiplayLobby == null) {
                this.multiplayLobby = new MultiplayLobby(0, this.BattleInfo.fieldId, string.Empty, false);
                AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(UserData.Tutorial.Dialog.MultiBattle, null);
            }
            multiplayLobby.Update();

            // When the lobby exits, IsDoneForBattle decides between ending with isDoneByLobby set
            // and returning to the map. The lobby is dropped either way, so a later entry creates
            // a new one.
            if (multiplayLobby.Exited) {
                if (multiplayLobby.IsDoneForBattle) {
                    this.isDoneByLobby = true;
                    mStateMachine.SwitchTo(this.StateDone);
                } else {
                    mStateMachine.SwitchTo(this.StateBattleMap);
                }
                multiplayLobby = null;
            }
        }

        //---
        public bool IsDoneByLobby () {
            // True only after the lobby finished for a battle; nothing in this class resets it.
            return this.isDoneByLobby;
        }

        //---
        void StateStart() {
            // Reads the pending map and area clear effects into the fields and marks each pending
            // one as displayed in user data before the map opens. The effects themselves are
            // played later in StateBattleMap.
            this.shouldShowMapClearEffect = AnimalMain.Instance.UserData.ShouldMapClearEffectBeShown(out unshownClearEffectMapId, out unshownClearEffectMapNum);
            this.shouldShowAreaClearEffect = AnimalMain.Instance.UserData.ShouldAreaClearEffectBeShown(out unshownClearEffectAreaId, out unshownClearEffectAreaNum);

            // All four branches open the map the same way and differ only in which effects are
            // marked displayed.
            if (shouldShowMapClearEffect && shouldShowAreaClearEffect) {
                AnimalMain.Instance.UserData.DisplayedMapClearEffect(unshownClearEffectMapId);
                AnimalMain.Instance.UserData.DisplayedAreaClearEffect(unshownClearEffectAreaId);
                DisplayBattleMap();
            } else if (shouldShowMapClearEffect && !shouldShowAreaClearEffect) {
                AnimalMain.Instance.UserData.DisplayedMapClearEffect(unshownClearEffectMapId);
                DisplayBattleMap();
            } else if (!shouldShowMapClearEffect && shouldShowAreaClearEffect) {
                AnimalMain.Instance.UserData.DisplayedAreaClearEffect(unshownClearEffectAreaId);
                DisplayBattleMap();
            } else {
                DisplayBattleMap();
            }
            mStateMachine.SwitchTo(this.StateBattleMap);
        }

        //---
        void DisplayBattleMap () {
            // Plays a sound, then swaps the UI to the map, whose init callback builds it from
            // world map data fetched at that moment.
            SusanooSoundEngine.GetInstance().Play(7);
            ViewEngine.GetInstance().ChangeUI("battleMap",
                                              (ob) => {
                Jalsato.Service.Susanoo.Ui.ShowMapData mapData = AnimalMain.Instance.UserData.GetWorldMapInfo();
                Jalsato.Service.Susanoo.Ui.BattleMap battleMapObj = ob as Jalsato.Service.Susanoo.Ui.BattleMap;
                battleMapObj.init(mapData.MapDataArr, mapData.MapNum, mapData.RequiredMateriaForPvP, mapData.HasEnoughMateria);
            });
            BlockInteraction();
        }

        //---
        void StateWaitDisableShieldConfirmation() {
            // Waits until the popup's post callback has set the done flag. The recorded OK or
            // Cancel choice then picks StateDone or a return to the map.
            if (this.isDisableShieldConfDone) {
                if (this.shouldDisableShield) {
                    mStateMachine.SwitchTo(this.StateDone);
                } else {
                    mStateMachine.SwitchTo(this.StateBattleMap);
                }
            }
        }

        //---
        void StateWaitStartPvPBattle () {
            int  requireCrystal;
            bool purchase;
            // When purchase is true, the PvP start goes ahead directly; otherwise the amount to
            // consume is worked out from requireCrystal.
            AnimalMain.Instance.UserData.CanPurchasePvp(out requireCrystal, out purchase);
            if (purchase) {
                //////PvPするためのチェック
                if (SusanooConstants.USE_RTS_CONNECTION) {
                    if (!Rts.SharedInstance().RtsMain.CheckConnectionStatus()) {
                        Toast.SharedInstance().PopupMessage(MasterText.GetText(111000024), Color.red);
                        mStateMachine.SwitchTo(this.StateBattleMap);
                    }
                } else {
                    Color a = Color.red;
                    Toast.SharedInstance().PopupMessage("Need RTS", a);
                    mStateMachine.SwitchTo(this.StateBattleMap);
                }
                mStateMachine.SwitchTo(this.StateCheckShield);
            } else {
                // The shortfall of requireCrystal over the player's materia is converted to
                // crystal. lackCrystal is the part of that the player's crystals do not cover,
                // floored at zero: a cost of 30 with 10 crystals gives 20, and with 50 crystals
                // gives 0.
                uint consumeCrystal = (uint)Jalsato.Service.Susanoo.UserData.Converter.MateriaToCrystal(requireCrystal - (int)AnimalMain.Instance.UserData.GetPlayerMateria());
                uint lackCrystal    = consumeCrystal > AnimalMain.Instance.UserData.GetPlayerCrystal() ? (uint)(consumeCrystal - AnimalMain.Instance.UserData.GetPlayerCrystal()) : 0;

                // The purchase helper is created once and kept across Updates, stepped until one
                // of its callbacks or its Done flag sends the state back. Each of those paths
                // clears the helper, so the next attempt builds a new one.
                if (this.startPvPCrystalConsumptionAndPurchase == null) {
                    this.startPvPCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
                    this.startPvPCrystalConsumptionAndPurchase.Init(
                        consumeCrystal,
                        lackCrystal,
                        (_) => {
                        if (SusanooConstants.USE_RTS_CONNECTION) {
                            if (!Rts.SharedInstance().RtsMain.CheckConnectionStatus()) {
                                Toast.SharedInstance().PopupMessage(MasterText.GetText(111000024), Color.red);
                                mStateMachine.SwitchTo(this.StateBattleMap);
                            }
                        } else {
                            Color a = Color.red;
                            Toast.SharedInstance().PopupMessage("Need RTS", a);
                            mStateMachine.SwitchTo(this.StateBattleMap);
                        }
                        mStateMachine.SwitchTo(this.StateCheckShield);

                        this.startPvPCrystalConsumptionAndPurchase = null;
                    },
                        MasterText.GetText(120000005),
                        MasterText.GetText(120000006),
                        null,
                        (_1) => {
                        mStateMachine.SwitchTo(this.StateBattleMap);
                        this.startPvPCrystalConsumptionAndPurchase = null;
                    },
                        null,
                        null
                        );
                }
                if (!this.startPvPCrystalConsumptionAndPurchase.Done) {
                    this.startPvPCrystalConsumptionAndPurchase.Update();
                } else {
                    mStateMachine.SwitchTo(this.StateBattleMap);
                    this.startPvPCrystalConsumptionAndPurchase = null;
                }
            }
        }

        //-------
        void StateWaitUnlockAreaConfirmation() {
            MasterWorldArea.AreaUnlockType type;
            long requiredPalaceLevel, requiredOrb;
            // areaUnlocked, type, the required palace level and the orb count all come from one
            // user data query for the stored target area.
            bool areaUnlocked = AnimalMain.Instance.UserData.IsAreaUnlocked(this.targetAreaId, out type, out requiredPalaceLevel, out requiredOrb);
            switch (type) {
            // Areas with no condition, and areas already unlocked under either condition, are
            // marked opened and entered through CallGoArea before returning to the map. A type
            // without a case here leaves the machine in this state.
            case MasterWorldArea.AreaUnlockType.NoCondition:
                this.MarkAsMapAndAreaOpened();
                this.CallGoArea();
                mStateMachine.SwitchTo(this.StateBattleMap);
                break;
            case MasterWorldArea.AreaUnlockType.PalaceLevel:
                if (areaUnlocked) {
                    this.MarkAsMapAndAreaOpened();
                    this.CallGoArea();
                    mStateMachine.SwitchTo(this.StateBattleMap);
                } else {
                    // The #{PalaceLevel} placeholder in the text is replaced with the required
                    // level, and the OK-only dialog is shown while the map stays active.
                    string message = MasterText.GetText(120000001).Replace("#{PalaceLevel}", requiredPalaceLevel.ToString());
                    this.DisplayCannotUnlockDialog(message);
                    mStateMachine.SwitchTo(this.StateBattleMap);
                }
                break;
            case MasterWorldArea.AreaUnlockType.Orb:
                if (areaUnlocked) {
                    this.MarkAsMapAndAreaOpened();
                    this.CallGoArea();
                    mStateMachine.SwitchTo(this.StateBattleMap);
                } else {
                    // The orb count replaces #{Count}, and the player is asked whether to spend
                    // it; the answer is handled in StateWaitUnlockAreaConfirmationByOrb.
                    string message = MasterText.GetText(120000002).Replace("#{Count}", requiredOrb.ToString());
                    this.DisplayUnlockAreaByOrbConfirmation(message);
                    mStateMachine.SwitchTo(this.StateWaitUnlockAreaConfirmationByOrb);
                }
                break;
            }
        }

        //-------
        void MarkAsMapAndAreaOpened() {
            // Marks the map opened, then the area within it, both from the stored target ids.
            AnimalMain.Instance.UserData.MarkAsMapOpened(this.targetMapId);
            AnimalMain.Instance.UserData.MarkAsAreaOpened(this.targetMapId, this.targetAreaId);
        }

        //-------
        void CallGoArea() {
            // ここで呼ぶ以外のところからマップを呼ぶと、マップが削除されるタイミングがかわるため#6253
            Jalsato.Service.Susanoo.Ui.BattleMap battleMapObj = ViewEngine.GetInstance().GetUIController<Jalsato.Service.Susanoo.Ui.BattleMap>("battleMap");
            if (battleMapObj == null) { return; }

            // targetAreaNum is 1-based, so area number 3 invokes _onPress of _pointArr[2].
            battleMapObj._mapView._mapUnit._pointArr[this.targetAreaNum - 1]._onPress();
        }

        //-------
        void DisplayCannotUnlockDialog(string msg) {
            // OK-only popup with no callbacks, so the calling state moves on without waiting for
            // it.
            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S,
                                                          LwfPopupWindow.BackgroundType.NORMAL,
                                                          LwfPopupWindow.Label.SHOW_OK,
                                                          msg
                                                          );
        }

        //-------
        void DisplayUnlockAreaByOrbConfirmation(string msg) {
            // Cleared before the popup is shown, so the wait state holds until this popup's post
            // callback runs.
            this.isUnlockAreaByOrbConfirmationDone = false;

            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S,
                                                          LwfPopupWindow.BackgroundType.NORMAL,
                                                          LwfPopupWindow.Label.SHOW_OK_CANCEL,
                                                          msg,
                                                          postPopup: () => {
                this.isUnlockAreaByOrbConfirmationDone = true;
            },
                                                          okPopup: () => {
                this.shouldUnlockAreaByOrb = true;
            },
                                                          cancelPopup: () => {
                this.shouldUnlockAreaByOrb = false;
            }
                                                          );
        }

        //-------
        void StateWaitUnlockAreaConfirmationByOrb() {
            // Nothing happens until the popup's post callback has run.
            if (this.isUnlockAreaByOrbConfirmationDone) {
                if (this.shouldUnlockAreaByOrb) {
                    MasterWorldArea.AreaUnlockType type;
                    long requiredPalaceLevel, requiredOrb;
                    // The unlock query is repeated to get the current orb requirement. lackCrystal
                    // is the part of it the player's crystals do not cover: 5 required with 2 held
                    // gives 3, and it is 0 when enough are held.
                    bool areaUnlocked = AnimalMain.Instance.UserData.IsAreaUnlocked(this.targetAreaId, out type, out requiredPalaceLevel, out requiredOrb);
                    uint lackCrystal = requiredOrb > AnimalMain.Instance.UserData.GetPlayerCrystal() ? (uint)(requiredOrb - AnimalMain.Instance.UserData.GetPlayerCrystal()) : 0;
                    // A requirement of zero or less unlocks the area at once without the purchase
                    // helper.
                    if (requiredOrb <= 0) {
                        AnimalMain.Instance.UserData.UnlockAreaByOrb(this.targetAreaId);
                        this.CallGoArea();
                        mStateMachine.SwitchTo(this.StateBattleMap);

                        this.isUnlockAreaByOrbConfirmationDone = false;
                        this.shouldUnlockAreaByOrb             = false;
                    } else {
                        // Otherwise the purchase helper is built once, with the orb count as the
                        // amount to consume, and stepped on each pass. Its callbacks and its Done
                        // flag all return to the map and reset the helper and both popup flags.
                        if (this.areaUnlockCrystalConsumptionAndPurchase == null) {
                            this.areaUnlockCrystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
                            this.areaUnlockCrystalConsumptionAndPurchase.Init(
                                (uint)requiredOrb,
                                lackCrystal,
                                (_) => {
                                AnimalMain.Instance.UserData.UnlockAreaByOrb(this.targetAreaId);
                                this.CallGoArea();
                                mStateMachine.SwitchTo(this.StateBattleMap);

                                this.areaUnlockCrystalConsumptionAndPurchase = null;
                                this.isUnlockAreaByOrbConfirmationDone       = false;
                                this.shouldUnlockAreaByOrb = false;
                            },
                                MasterText.GetText(120000003),
                                MasterText.GetText(120000004),
                                null,
                                (_) => {
                                mStateMachine.SwitchTo(this.StateBattleMap);

                                this.areaUnlockCrystalConsumptionAndPurchase = null;
                                this.isUnlockAreaByOrbConfirmationDone       = false;
                                this.shouldUnlockAreaByOrb = false;
                            },
                                null,
                                null
                                );
                        }
                        if (!this.areaUnlockCrystalConsumptionAndPurchase.Done) {
                            this.areaUnlockCrystalConsumptionAndPurchase.Update();
                        } else {
                            mStateMachine.SwitchTo(this.StateBattleMap);
                            this.areaUnlockCrystalConsumptionAndPurchase = null;
                            this.isUnlockAreaByOrbConfirmationDone       = false;
                            this.shouldUnlockAreaByOrb = false;
                        }
                    }
                } else {
                    // Cancel returns to the map and resets both flags.
                    mStateMachine.SwitchTo(this.StateBattleMap);
                    this.isUnlockAreaByOrbConfirmationDone = false;
                    this.shouldUnlockAreaByOrb = false;
                }
            }
        }
    }
}
