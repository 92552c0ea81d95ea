/*
 * Runs the home-base screen as a state machine polled once per frame: Update refreshes the user
 * data and runs the current state method, and each state reads ViewEngine event queues or
 * completion flags and calls SwitchTo to pick the next state. Server requests are started in one
 * state, which clears a completion flag and sets an interaction-block tag; the request callback
 * sets the flag, and a matching wait state removes the same tag, refreshes the view and moves on.
 * A new building is placed by PlaceTemporaryObject (reached from the shop or the present box),
 * confirmed through the floating OK/cancel callbacks and floatingPressOK in StateWait, then passed
 * to the resource-usage state, which ends in ConstructBuilding or CancelConstruct. Leaving the
 * screen goes through StateDone, which tears down the UI and the BuildingEngine and sets Done. The
 * caller then reads nextState and the public id fields to decide what to start next.
 */
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using QuaviNex;
using LWF.UnityRenderer;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Susanoo.Tutorial;
using Jalsato.Service.Susanoo.UserData;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;
using UnionNotification = Jalsato.Service.Susanoo.UserData.Player.UnionNotification;
using Event = Jalsato.Service.Susanoo.Tutorial.Event;

namespace Jalsato.Service.Susanoo {
    /// <summary>
    /// Holds the state of the home-base screen and the methods that the state machine runs. Most
    /// private fields are flags or values that one state sets and a later state reads, so the order
    /// in which states run matters more than the order of the methods below.
    /// </summary>
    public class Building {
        /// <summary>
        /// Tells the owner which scene to start after Done becomes true. Each value is set just
        /// before a SwitchTo(StateDone), together with the id fields it needs, such as
        /// ReplayBattleId for REPLAY or VisitPlayerId for VISIT.
        /// </summary>
        public  enum NextStateID {
            NPC_BATTLE,
            PVP_BATTLE,
            REPLAY,
            VISIT,
            NPC_MULTIPLAY_BATTLE,
            TUTORIAL_BATTLE
        }
        /// <summary>
        /// The answer to the remove-shield popup. ShowRemoveShieldPopup resets it to Wait, the
        /// popup's buttons set OK or Cancel, and StateWaitRemoveShieldQuestionForBattleLog does
        /// nothing while it stays Wait.
        /// </summary>
        public enum RemoveShieldQuestion
        {
            Wait,
            OK,
            Cancel,
        }
        /// <summary>
        /// UI names used with AddUI, TryPopEvent and RemoveUI. A name must match in all three
        /// calls, or the view's events are never read and the view is never removed.
        /// </summary>
        private const string ALERT_BATTLE_RESULT_UI_NAME = "alertBattleResult";
        private const string OPTION_MENU_UI_NAME = "optionMain";
        private const string COMMON_INFORMATION_UI_NAME = "Common.Information";
        /// <summary>
        /// The number of ranks shown above the player when the ranking jumps to the player's own
        /// rank. For rank 120, the first row requested is 120 - 50 - 1 = 69; any result below zero
        /// is raised to 0.
        /// </summary>
        private const int PLAYER_RANK_RANGE_FROM = 50;
        /// <summary>
        /// The same offset for the union ranking's self-centered view; it is applied in
        /// StateUnionRanking in the same way as the player offset.
        /// </summary>
        private const int UNION_RANK_RANGE_FROM = 50;
        /// <summary>
        /// Tag that blocks input while a revenge request is pending. BlockInteractionRevenge and
        /// UnlockInteractionRevenge must use the same tag, so that the unlock removes exactly the
        /// block set in TryRevenge.
        /// </summary>
        private const string BLOCK_REVENGE_TAG = "BlockInteractionREVENGE";

        /// <summary>
        /// Guards enemyState and BattleTargetPlayerMap, which the revenge response callback writes
        /// and StateRevenge and TargetCanInvasion read.
        /// </summary>
        private object lockObj = new object();
        
        //共通
        private int temporaryMapObjectId = -1;
        /// <summary>
        /// The open tap interaction for a map object. While it is non-null, StateWait updates it
        /// every tick; every place that cancels it also sets it to null and restores the default
        /// interaction callbacks.
        /// </summary>
        private MapTap mMapTap;
        /// <summary>
        /// The map object picked by Release or LongPress. StateWait turns it into a new MapTap on
        /// its next tick and then clears it, so a tap registered in another state waits until
        /// StateWait runs.
        /// </summary>
        private MapObject activeObj;
        /// <summary>
        /// Non-null while a purchase confirmation runs. SetOkCancelCallback ignores a second OK
        /// press while it is set, and the lord flow clears it when the lord dialog closes.
        /// </summary>
        private ResourceUsage resourceUsage;
        /// <summary>
        /// Created by StateInitUi when treasure boxes remain, and updated by
        /// StateWaitTreasureLottery until it reports IsDone.
        /// </summary>
        private Lottery treasureLottery;
        /// <summary>
        /// Named "Building" and started in initState with StateStart; every state method below is
        /// run through it.
        /// </summary>
        private StateMachine mStateMachine;
        /// <summary>
        /// Set by the battle-log window's close callback; StateBattleLog polls it to return to
        /// StateInitUi.
        /// </summary>
        private bool windowBaseClose;
        /// <summary>
        /// Created lazily by StateBattleMap and set back to null once it is done, so the next
        /// battle map starts fresh.
        /// </summary>
        private BattleMap battleMap;
        /// <summary>
        /// Set only by AfterTreatment, after the UI and engine are torn down; exposed through Done.
        /// </summary>
        private bool done;
        /// <summary>
        /// Public so the owner can read it after Done; it is meaningful only once StateDone has
        /// been reached.
        /// </summary>
        public NextStateID nextState;
        /// <summary>
        /// Battle to replay; it comes from index 1 of a REPLAY_BattleLogEvent attachment.
        /// </summary>
        public ulong ReplayBattleId;
        /// <summary>
        /// Opponent of a revenge battle, taken from the battle log; TryRevenge sends it with
        /// BattleId.
        /// </summary>
        public ulong BattleTargetPlayerId;
        public ulong BattleId;
        /// <summary>
        /// The raw JSON of a successful revenge response. It becomes BattleInfo.initData and is
        /// cleared when the target cannot be invaded.
        /// </summary>
        private String BattleTargetPlayerMap;
        /// <summary>
        /// Set to true only on the revenge path in StateRevenge.
        /// </summary>
        public bool IsRevenge;
        /// <summary>
        /// Player to visit when nextState is VISIT; it is set by the battle log, friends, ranking,
        /// union detail or map tap paths.
        /// </summary>
        public ulong VisitPlayerId;
        /// <summary>
        /// Copied from the battle map's IsDoneByLobby and passed to the transition in StateDone.
        /// </summary>
        private bool isTransitionEffectCenter;
        /// <summary>
        /// Controller of the invite campaign view, stored when its AddUI callback runs;
        /// StateInviteCampaign reads and writes its code text.
        /// </summary>
        private Ui.InviteCampaign inviteCampaign;
        /// <summary>
        /// Set by the web view's inquiry handler. StateHelp closes the help view on the next tick
        /// and sets showInquiry for the tick after that.
        /// </summary>
        private bool shouldCloseHelp;
        /// <summary>
        /// Makes StateHelp open the inquiry view and start the inquiry queries.
        /// </summary>
        private bool showInquiry;
        /// <summary>
        /// Position of the fence built last. ConstructBuilding compares it with the newly built
        /// fence to continue a straight line of fences.
        /// </summary>
        Vector3 lastPosition;
		/// <summary>
		/// Created by InitializeAndUpdateUnionChat and destroyed by FinishUnionChat whenever the
		/// home UI is left or rebuilt.
		/// </summary>
		private UnionChatEngine _unionChatEngine;
        /// <summary>
        /// Battle settings passed on to the next scene. The battle map, the multiplayer lobby and
        /// the revenge path fill it in before StateDone.
        /// </summary>
        public Battle.Info BattleInfo
        {
            get;
            set;
        }
        /// <summary>
        /// Called once per frame by the owner. It updates the shared user data first so the state
        /// run next sees current values.
        /// </summary>
        public void Update ()
        {
            if (AnimalMain.Instance.UserData != null)
            {
                AnimalMain.Instance.UserData.Update();
            }
            execState();
        }
        
        /// <summary>
        /// Builds the map and the user data before the state machine starts, because StateStart
        /// checks the BuildingEngine created by InitPlayerField.
        /// </summary>
        public Building(string json){
            InitPlayerField(json);
            initState();
        }

        /// <summary>
        /// Set from the multiplayer lobby before leaving for an NPC multiplayer battle.
        /// </summary>
        public uint SelectedStageId
        {
            get;
            private set;
        }

        /// <summary>
        /// The current map tap, or null when no object menu is open.
        /// </summary>
        public MapTap MapTap
        {
            get
            {
                return mMapTap;
            }
        }

        /// <summary>
        /// Public way to close an open object menu. It restores the default tap, long-press and
        /// drag callbacks, and does nothing when no tap is open.
        /// </summary>
        public void CancelMapTap()
        {
            if (mMapTap != null)
            {
                mMapTap.Cancel();
                mMapTap = null;
                Interaction.Instance.SetCallbacks(Release, LongPress, null, CheckDragMap, null, null);
            }
        }

        /// <summary>
        /// Loads the user data from the JSON only if none is loaded yet, then builds a new
        /// BuildingEngine from the same JSON and links the two. Units are deployed before the
        /// engine's Init is called.
        /// </summary>
        private void InitPlayerField(string json)
        {
            if (AnimalMain.Instance.UserData == null)
            {
                AnimalMain.Instance.UserData = Data.Load(json);
            }
            buildingEngine = new BuildingEngine(json, false);
            AnimalMain.Instance.UserData.SetBuildingEngine(buildingEngine);
            AnimalMain.Instance.UserData.DeployUnits();
            buildingEngine.Init();
            // Default interaction: a tap goes to Release, a long press to LongPress, and map drags
            // are always allowed by CheckDragMap. Placement mode replaces these, and the cancel
            // paths put them back.
            Interaction.Instance.SetCallbacks(Release, LongPress, null, CheckDragMap, null, null);
            // When the plugin reports that an object finished restoring, the object id arrives as
            // a string and the object's devastated flag is cleared. Convert.ToInt32 throws
            // FormatException for text that is not a number; an unknown id is ignored.
            SusanooPlugin.RegisterKeyValueDelegate(SusanooPlugin.Key.ObjectFinishedRestoration, delegate(SusanooPlugin.Key key, string objIdString)
            {
                int objId = System.Convert.ToInt32(objIdString);
                MapObject restoredObj = AnimalMain.Instance.UserData.FindById(objId);
                if (restoredObj != null)
                {
                    restoredObj.SetDevastated(false);
                }
            });
            // The tutorial engine and the interaction singleton get references to this screen and
            // its engine so they can drive it.
            TutorialEngine.Instance.BuildingEngine = buildingEngine;
            TutorialEngine.Instance.Building = this;
            Interaction.Instance.Building = this;
        }

        /// <summary>
        /// Blocks input under the "Help" tag while the inquiry data is queried; StateStartInquiry
        /// removes the same tag once both queries finish.
        /// </summary>
        private void BlockInteraction()
        {
            ViewEngine.GetInstance().BlockInteraction("Help");
        }

        private void UnlockInteraction()
        {
            ViewEngine.GetInstance().UnlockInteraction("Help");
        }

        /// <summary>
        /// The machine starts in StateStart, which waits for the balance query and for all field
        /// objects to be ready.
        /// </summary>
        private void initState()
        {
            mStateMachine = new StateMachine("Building");
            mStateMachine.Spawn(StateStart);
        }

        /// <summary>
        /// Runs the current state method once; states change only through SwitchTo, YieldTo or Exit
        /// calls inside those methods.
        /// </summary>
        private void execState()
        {
            mStateMachine.Exec();
        }

        //Multiplay
        private MultiplayLobby multiplayLobby;
        /// <summary>
        /// Lobby parameters, filled either from a union notice YES event or from a chat lobby
        /// invitation; StateMultiplayLobby reads them when it creates the lobby.
        /// </summary>
        private ulong multiplayLobbyId;
        private uint multiplayStageId;
        private string multiplayHost;

        //Notice
        private bool isGetNoticeRespDone;

        //Present
        private bool isGetAllPresentConfDone;
        /// <summary>
        /// The popup answer for taking all presents, read after isGetAllPresentConfDone is set.
        /// </summary>
        private bool shouldGetAllPresents;
        /// <summary>
        /// Set by the present-list callbacks; StateWaitGetPresentResp waits for it and clears it.
        /// </summary>
        private bool isGetPresentResponseDone;

        //Shop
        private CrystalHistory crystalHistory;

        //Revenge
        private Jalsato.Service.Susanoo.UserData.Data.EnemyState enemyState;
        /// <summary>
        /// Timeout handle returned by RequestRevengeBattle; StateRevenge checks it each tick when
        /// the realtime connection is in use.
        /// </summary>
        long revengeTimeoutSchedule;
        
        //Item
        private Information itemInformation;
        //Delete
        private bool isSellRuneConfirmationDone;
        /// <summary>
        /// The answer to the sell confirmation, read by StateWaitRuneSell once
        /// isSellRuneConfirmationDone is set.
        /// </summary>
        private bool shouldSellRune;
        /// <summary>
        /// Says whether the sell was started from the rune list, so that a cancel returns to the
        /// list rather than the rune detail.
        /// </summary>
        private bool isFromRuneList;
        /// <summary>
        /// Total sell price of the selected runes, put into the confirmation text.
        /// </summary>
        private int runePriceSumForSell;
        /// <summary>
        /// The runes chosen for sale, stored when the confirmation popup finishes and used by both
        /// sell states.
        /// </summary>
        private ListEx<Ui.RuneData> runeDataList;
        //Serial Code
        private Ui.SerialCodeInput serialCodeInput;
        /// <summary>
        /// Says which serial code field the open keyboard edits.
        /// </summary>
        private bool isTxt1Input;
        /// <summary>
        /// The open on-screen keyboard. The invite-campaign and serial-code states poll its done
        /// flag and then clear it.
        /// </summary>
        private TouchScreenKeyboard _keyboard;

        //Purchase
        private uint selectedFieldObjectId;
        /// <summary>
        /// True when the object being placed comes from the present box rather than a purchase. It
        /// selects the present OK/cancel callbacks and makes ConstructBuilding receive the present
        /// instead of buying.
        /// </summary>
        private bool isPresent;
        /// <summary>
        /// Present being placed; ConstructBuilding passes it to ReceiveFieldPresent and then resets
        /// it to 0.
        /// </summary>
        private uint presentId;
        /// <summary>
        /// The crystal shop opened from inside the general shop while it shows the treasure
        /// showcase.
        /// </summary>
        private CrystalShop _crystalShop;
        private bool _inRuneCaseConfirmation;
        /// <summary>
        /// Set when the lord shop should open first; StateShop applies it once the shop controller
        /// exists.
        /// </summary>
        private bool _shouldShowLordShopImmediately;
        /// <summary>
        /// Difference between the grabbed point and the placed object's position. Tap sets it and
        /// DraggingMapObject adds it.
        /// </summary>
        private Vector3 draggingOffset;
        /// <summary>
        /// The crystal spending flow started by a crystal-priced purchase; StateShop updates it
        /// until it is done.
        /// </summary>
        private CrystalConsumptionAndPurchase _crystalConsumptionAndPurchase;
        /// <summary>
        /// Set by the confirmation callback so that the next buy event goes through the normal
        /// purchase path.
        /// </summary>
        private bool _isCrystalConsumptionConfirmed;

		// base state,变量
        private BuildingEngine buildingEngine;
        /// <summary>
        /// The main UI controller, set in StateInitUi's ChangeUI callback. The resource and badge
        /// handlers call it, so it must be set before those events arrive.
        /// </summary>
        private Ui.Ui uiView;

        //Map
        private Vector3 startPos;
        private bool isMapLoaded;
        //Start
        private int _gameLibResponse = 0;
        //Tap
        private bool isLongPress = false;
        //Union Chat
        /// <summary>
        /// Initializes the and update union chat.
        /// @fn private void InitializeAndUpdateUnionChat()
        /// </summary>
        private void InitializeAndUpdateUnionChat()
        {
            // Union chat is neither created nor updated during the tutorial. It is created only
            // once the main UI exists; the first call only initializes it, and later calls update
            // it.
            if (TutorialEngine.Instance.IsBusy)
            {
                return;
            }
            if (_unionChatEngine == null)
            {
                if (uiView != null)
                {
                    _unionChatEngine = new UnionChatEngine(this);
                    _unionChatEngine.Initialize();
                }
            }
            else
            {
                _unionChatEngine.Update();
            }
        }
        /// <summary>
        /// Finishs the union chat.
        /// @fn private void FinishUnionChat()
        /// </summary>
        private void FinishUnionChat()
        {
            // Ends the union chat and clears the reference so the next
            // InitializeAndUpdateUnionChat builds a new one.
            if (_unionChatEngine != null)
            {
                _unionChatEngine.Finish();
                _unionChatEngine = null;
            }
        }
        /// <summary>
        /// Finishs the place new.
        /// @fn private void FinishPlaceNew()
        /// </summary>
        private void FinishPlaceNew()
        {
            // Leaves placement mode: the default callbacks come back, the floating OK/cancel
            // buttons are cleared, and any object picked during placement is dropped.
            Interaction.Instance.SetCallbacks(Release, LongPress, null, CheckDragMap, null, null);
            buildingEngine.ClearCallbacksForFloatingOkCancel();
            activeObj = null;
        }

        /// <summary>
        /// Turns the temporary object into a real one at its current grid cell. A present is
        /// received for free; otherwise the object is added as a purchase, and on failure the
        /// temporary object is removed and the method returns. After a fence is built, the next
        /// fence is placed automatically while more can be added.
        /// </summary>
        private void ConstructBuilding()
        {
            FinishPlaceNew();
            // The position must be read before any new temporary object is placed, because
            // temporaryMapObjectId changes when the fence chaining places one.
            Vector3 position = buildingEngine.GetPosition(temporaryMapObjectId);
            Grid grid = Grid.ToGrid(position);
            if (isPresent)
            {
                AnimalMain.Instance.UserData.ReceiveFieldPresent(temporaryMapObjectId, presentId, grid);
                presentId = 0;
            }
            else
            {
                // Any error other than NoError undoes the placement, so no sound, view change or
                // effect is played for a failed build.
                Data.Error error = AnimalMain.Instance.UserData.AddFieldObject(temporaryMapObjectId, selectedFieldObjectId, grid);
                if (error != Data.Error.NoError)
                {
                    ErrorEngine.LogError("Failed to construct building. " + error);
                    buildingEngine.RemoveObject(temporaryMapObjectId);
                    InitTemporaryMapObjectId();
                    return;
                }
                SoundUtil.PlayObjectMovedSound(MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(selectedFieldObjectId));
            }
            // The object leaves the cursor view state, and the territory overlay is shown again.
            buildingEngine.SetViewState(temporaryMapObjectId, SusanooPlugin.ViewState.Normal);
            buildingEngine.ShowTerritory();
            buildingEngine.mapEffectPlayer.Play(9, MapEffectForUI.Mode.EndDestroy, selectedFieldObjectId, (float)grid.x, (float)grid.y, -1);
            // Fence chaining. If the previous fence is one cell away, the next fence continues in
            // the same direction; for a fence built at (6,5) after one at (5,5), the next goes to
            // (7,5). Otherwise it goes one cell to the right, and PlaceTemporaryObject then looks
            // for the closest free cell.
            if (MasterFieldObject.IsTypeFence(selectedFieldObjectId) && AnimalMain.Instance.UserData.CanAddBuilding(selectedFieldObjectId))
            {
                Vector3 nextPosition = buildingEngine.GetPosition(temporaryMapObjectId);
                if (lastPosition == nextPosition + Vector3.right || lastPosition == nextPosition + Vector3.left
                    || lastPosition == nextPosition + Vector3.down || lastPosition == nextPosition + Vector3.up)
                {
                    nextPosition += nextPosition - lastPosition;
                }
                else
                {
                    nextPosition += Vector3.right;
                }
                PlaceTemporaryObject(nextPosition);
            }
            else
            {
                // Without chaining, placement ends and the id returns to -1, which StateInitUi
                // takes to mean "no placement in progress".
                InitTemporaryMapObjectId();
            }
            // Recorded after the chaining step so the next fence is compared with the one just
            // built.
            lastPosition = position;
        }

        /// <summary>
        /// Leaves placement mode, deletes the temporary object from the map and marks that no
        /// placement is in progress.
        /// </summary>
        private void CancelConstruct()
        {
            FinishPlaceNew();
            buildingEngine.RemoveObject(temporaryMapObjectId);
            InitTemporaryMapObjectId();
        }

        //Ask Quit Dialog
        private bool askQuitDialogCanceled;

        //Inquiry
        private bool gglQueryXuidDone = false;
        /// <summary>
        /// Both flags must be true before StateStartInquiry builds the form; each query's success
        /// and failure callbacks set its flag.
        /// </summary>
        private bool gglQueryUnfinishedOrderDone = false;

        /// <summary>
        /// The xuid sent with the inquiry. On failure a value is built from the user id instead, so
        /// it is always set by the time both flags are true.
        /// </summary>
        private QuaviNex.Xuid gglXuid;
        /// <summary>
        /// The unfinished payment order, or null when there is none or the query failed; the form
        /// then sends empty receipt fields.
        /// </summary>
        private QuaviNex.Order gglUnfinishedOrder;
        private string gglErrorMessage = null;
        /// <summary>
        /// Tick counter used by StateStartInquiry: it is held at 30 while the queries run and then
        /// counted down with the web view shown.
        /// </summary>
        private int wait = 0;

        //Shop
        private Ui.Shop _shop;
        /// <summary>
        /// The crystal shop opened directly from the main UI, separate from _crystalShop inside the
        /// general shop.
        /// </summary>
        private CrystalShop crystalShop;


        //Union News
        private bool isGetUnionNoticeRespDone;

        //floating ok
        private bool floatingPressOK = false;

        //Friends
        private bool isFriendRespDone;
        /// <summary>
        /// Null when the friend request succeeded; otherwise the error text that
        /// StateWaitFriendsResp shows after the list.
        /// </summary>
        private string friendRespError;
        /// <summary>
        /// Set when the invitation code response arrives; StateWaitIncentive waits for it.
        /// </summary>
        private bool isInvitationCodeRespDone;
        /// <summary>
        /// Set by the union-invite callback from the friend list; StateWaitInviteFriendUnion waits
        /// for it.
        /// </summary>
        private bool isFriendUnionInvitationDone;

        //Mission
        private Mission missionStateMachine;

        //Ranking
        private bool isRankDataRespDone;
        /// <summary>
        /// Only reset in StateWaitRankDataResp.
        /// </summary>
        private bool isPreRankDataRespDone;
        /// <summary>
        /// The player ranking tab sets both flags to false when it is built, and its two requests
        /// set one each; StateWaitRankingResp continues only when both are true.
        /// </summary>
        private bool isGetPlayerLeagueDone;
        private bool isGetPlayerRankingDone;

        //Battle Log
        private Building.RemoveShieldQuestion removeShieldQuestion;

        //Delete         
        private bool shouldContinueToSellRune;
        private bool isConfirmationContinueToSellRune;

        //Serial Code
        private bool isSerialCodeRespDone;

        //Union
        private Union unionState;
        /// <summary>
        /// Union shown by StateWaitUnionDetail; it is compared with the player's union to choose
        /// the my-union or other-union display.
        /// </summary>
        private ulong targetUnionId;
        /// <summary>
        /// State to return to when the union detail closes without a visit and the window base is
        /// still open.
        /// </summary>
        private Action changeStateByUnionDetailClose;
        /// <summary>
        /// Set by the union-invite callback from the ranking; StateWaitUnionInviteResp waits for
        /// it.
        /// </summary>
        private bool isUnionInvitationDone;

        //Union News
        private bool isUnionNoticeRequestDone;

        //Union Ranking
        private bool isUnionRankDataRespDone;
        /// <summary>
        /// The union ranking tab's two request flags; StateWaitUnionRankingResp needs both to be
        /// true.
        /// </summary>
        private bool isGetUnionLeagueDone;
        private bool isGetUnionRankingDone;

        //Battle Log
        private void StateAlertBattleResult()
        {
            // The engine keeps updating while the result alert is open. OK goes back to
            // StateInitUi, which checks the remaining startup dialogs; DETAIL opens the defense
            // log with the new-log count as its badge.
            if (buildingEngine != null)
            {
                buildingEngine.Update();
            }
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent(ALERT_BATTLE_RESULT_UI_NAME, out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "OK_AlertBattleResultEvent":
                        ViewEngine.GetInstance().RemoveUI(ALERT_BATTLE_RESULT_UI_NAME);
                        mStateMachine.SwitchTo(StateInitUi);
                        break;
                    case "DETAIL_AlertBattleResultEvent":
                        ViewEngine.GetInstance().RemoveUI(ALERT_BATTLE_RESULT_UI_NAME);
                        ShowBattleLog(false, AnimalMain.Instance.UserData.GetBattleLogNewNum());
                        mStateMachine.SwitchTo(StateBattleLog);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the invasion result and disables the main UI buttons. Both handlers enable them
        /// again, so either button leaves the main UI usable.
        /// </summary>
        private void ShowAlertBattleResult(Ui.AlertBattleResultData result)
        {
            ViewEngine.GetInstance().AddUI(ALERT_BATTLE_RESULT_UI_NAME, delegate(object view)
            {
                ViewEngine.GetInstance().GetUIController<Ui.Ui>("Ui").disableBtns();
                Ui.AlertBattleResult viewController = view as Ui.AlertBattleResult;
                viewController.init(result.invadedData, result.playerResultTrophy);

                viewController.AddEH("OK_AlertBattleResultEvent", delegate()
                {
                    ViewEngine.GetInstance().GetUIController<Ui.Ui>("Ui").enableBtns();
                });

                viewController.AddEH("DETAIL_AlertBattleResultEvent", delegate()
                {
                    ViewEngine.GetInstance().GetUIController<Ui.Ui>("Ui").enableBtns();
                });
            });
        }

        /// <summary>
        /// Handles the battle-log window's events. Attachment index 0 holds the event name and
        /// later indexes hold ids, which is why each case checks the array length before casting.
        /// </summary>
        private void StateBattleLog()
        {
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "REPLAY_BattleLogEvent":
                        object[] replayAttach = outEvent.AttachedData;
                        // A replay needs the battle id at index 1; shorter attachments are
                        // ignored.
                        if (replayAttach != null && replayAttach.Length >= 2)
                        {
                            ReplayBattleId = (ulong)replayAttach[1];
                            nextState = NextStateID.REPLAY;
                            mStateMachine.SwitchTo(StateDone);
                        }
                        break;
                    case "REVENGE_BattleLogEvent":
                        // A revenge is refused while more runes are held than the capacity allows;
                        // the log window closes and the rune-limit dialog opens instead.
                        if (AnimalMain.Instance.UserData.HasMoreRuneThanCapacity())
                        {
                            ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                            MoveToRuneLimitState();
                            return;
                        }
                        if (AnimalMain.Instance.UserData.HasAnyUnitToBattle())
                        {
                            object[] revengeAttach = outEvent.AttachedData;
                            // The target player id is at index 1 and the battle id at index 2, so
                            // at least three items are required.
                            if (revengeAttach != null && revengeAttach.Length >= 3)
                            {
                                BattleTargetPlayerId = (ulong)revengeAttach[1];
                                BattleId = (ulong)revengeAttach[2];

                                // A player under a shield must first agree to drop it; the revenge
                                // starts only after the popup answers OK.
                                if (AnimalMain.Instance.UserData.IsShielded())
                                {
                                    ShowRemoveShieldPopup();
                                    mStateMachine.SwitchTo(StateWaitRemoveShieldQuestionForBattleLog);
                                    return;
                                }
                                // Starts the request and polls its result in StateRevenge.
                                TryRevenge();
                                mStateMachine.SwitchTo(StateRevenge);
                            }
                        }
                        else
                        {
                            Toast.SharedInstance().PopupMessage(MasterText.GetText(50000005u), Color.red);
                        }
                        break;
                    case "SHOW_UNION_BattleLogEvent":
                        // Closes the log and returns to the home UI.
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        mStateMachine.SwitchTo(StateInitUi);
                        break;
                    case "VISIT_PLAYER_BattleLogEvent":
                        object[] visitAttach = outEvent.AttachedData;
                        if (visitAttach != null && visitAttach.Length >= 2)
                        {
                            ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                            nextState = NextStateID.VISIT;
                            VisitPlayerId = (ulong)visitAttach[1];
                            mStateMachine.SwitchTo(StateDone);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Set by the window's close callback in ShowBattleLog; checked after the event queue
            // is drained.
            if (windowBaseClose)
            {
                mStateMachine.SwitchTo(StateInitUi);
            }
        }

        /// <summary>
        /// Opens the battle-log window with two tabs, starting on the defense tab unless
        /// isAttackLog is set. Opening the defense log marks it as seen and refreshes the
        /// notification counts.
        /// </summary>
        public void ShowBattleLog(bool isAttackLog, int defenseBadgeNum)
        {
            windowBaseClose = false;
            String initTabName = "battleLog_attack";

            if (!isAttackLog)
            {
                initTabName = "battleLog_defense";
                AnimalMain.Instance.UserData.OpenedBattleLog();
                AnimalMain.Instance.UserData.UpdateNumberOfNotification();
            }

            // Tab parameters are keyed by tab name; each Func runs when its tab's view is built
            // and also sets the replay mode that a later replay reads.
            Dictionary<string, ViewEngine.TabParams> tabsParamDic = new Dictionary<string, ViewEngine.TabParams>();
            var defenseLogParams = new ViewEngine.TabParams();
            defenseLogParams.LwfFileName = "battleLog";
            defenseLogParams.Func = delegate(object view)
            {
                Ui.BattleLog viewController = view as Ui.BattleLog;
                viewController.init(false, AnimalMain.Instance.UserData.GetBattleLogData(false));
                AnimalMain.Instance.UserData.replayMode = Jalsato.Service.Susanoo.UserData.Data.ReplayMode.DEFENSE;
            };
            defenseLogParams.badgeNum = defenseBadgeNum;
            // The fields are first set for the defense tab and added under "battleLog_defense".
            tabsParamDic.Add("battleLog_defense", defenseLogParams);

            // The same variable is then set for the attack tab, with a badge of 0, and added under
            // "battleLog_attack".
            defenseLogParams.LwfFileName = "battleLog";
            defenseLogParams.Func = delegate(object view)
            {
                Ui.BattleLog viewController = view as Ui.BattleLog;
                viewController.init(true, AnimalMain.Instance.UserData.GetBattleLogData(true));
                AnimalMain.Instance.UserData.replayMode = Jalsato.Service.Susanoo.UserData.Data.ReplayMode.OFFENSE;
            };
            defenseLogParams.badgeNum = 0;
            tabsParamDic.Add("battleLog_attack", defenseLogParams);

            // The close callback sets windowBaseClose, which StateBattleLog turns into a return to
            // StateInitUi.
            ViewEngine.GetInstance().AddWindowUITabs(tabsParamDic, initTabName, delegate()
            {
                windowBaseClose = true;
                ViewEngine.GetInstance().RemoveUI("windowBase");
            }, null, false, true);
        }

        //Battle Map
        private void StateBattleMap()
        {
            // The battle map is created on first entry and updated every tick. When it is done, a
            // null BattleInfo means the player backed out; otherwise its battle info and
            // transition flag are kept and the screen is left.
            if (battleMap == null)
            {
                battleMap = new BattleMap();
            }
            battleMap.Update();
            if (battleMap.Done)
            {
                if (battleMap.BattleInfo == null)
                {
                    mStateMachine.SwitchTo(StateInitUi);
                }
                else
                {
                    BattleInfo = battleMap.BattleInfo;
                    isTransitionEffectCenter = battleMap.IsDoneByLobby();
                    mStateMachine.SwitchTo(StateDone);
                }
                battleMap = null;
            }
        }
        
        //Credit
        private void StateCredit()
        {
            EventInfo outEvent;
            // Both close and escape remove the credit view and return to the option menu.
            while (ViewEngine.GetInstance().TryPopEvent(COMMON_INFORMATION_UI_NAME, out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "ClosePress":
                    case "EscapePress":
                        ViewEngine.GetInstance().RemoveView(COMMON_INFORMATION_UI_NAME);
                        mStateMachine.SwitchTo(StateOption);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the shared information view on the credit page under the CDN root.
        /// </summary>
        public void ShowCredit()
        {
            var data = new Hashtable();
            data["open_url"] = AnimalMain.Instance.CDNRoot + "htdocs/credit/";
            ViewEngine.GetInstance().AddView(COMMON_INFORMATION_UI_NAME, data);
        }

        //Lord Release Dialog
        private void StateDisplayPurchasedLord()
        {
            EventInfo outEvent;
            // CLOSE drops the finished lord purchase and returns to the home UI; GO_SHOP is
            // consumed with no action.
            while (ViewEngine.GetInstance().TryPopEvent("LordReleaseDialog", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_LordReleaseDialogEvent":
                        ViewEngine.GetInstance().RemoveUI("LordReleaseDialog");
                        resourceUsage = null;
                        mStateMachine.SwitchTo(StateInitUi);
                        break;
                    case "GO_SHOP_LordReleaseDialogEvent":
                        break;
                    default:
                        break;
                }
            }
        }

        //Done
        public bool Done
        {
            // True once AfterTreatment has finished; the owner polls it to replace this screen.
            get
            {
                return done;
            }
        }
        
        /// <summary>
        /// Start is called on every tick this state runs. The machine exits once the transition
        /// reports loading, and AfterTreatment is the callback given to the transition.
        /// </summary>
        private void StateDone()
        {
            Ui.Transition.GetInstance().Start(AfterTreatment, isTransitionEffectCenter);
            if (Ui.Transition.GetInstance().IsNowLoading())
            {
                mStateMachine.Exit();
            }
        }

        /// <summary>
        /// Tears down everything this screen created: the union chat, four UI layers, the
        /// interaction callbacks and the BuildingEngine. It sets done last, so Done turns true only
        /// after cleanup.
        /// </summary>
        private void AfterTreatment()
        {
			FinishUnionChat();
            ViewEngine.GetInstance().RemoveUI("Ui");
            ViewEngine.GetInstance().RemoveUI("buildingMenu");
            ViewEngine.GetInstance().RemoveUI("battleMap");
            ViewEngine.GetInstance().RemoveUI("windowBase");
            Interaction.Instance.ClearCallbacks();
            if (buildingEngine != null)
            {
                buildingEngine.Destroy();
                buildingEngine = null;
            }
            done = true;
        }

        //Facebook
        private void StateFacebook()
        {
            // Polls the user data's login state. Initialization is requested once; on Initialized,
            // the button is set to connected, the machine returns to the option menu and login
            // starts. The login callback corrects the button and shows the error on failure.
            Data data = AnimalMain.Instance.UserData;
            Data.FacebookState state = data.GetFacebookState();
            switch (state)
            {
                case Data.FacebookState.NotInitialized:
                    data.FacebookInit(null);
                    break;
                case Data.FacebookState.Initializing:
                    break;
                case Data.FacebookState.Initialized:
                    ChangeFacebookButtonState(true);
                    mStateMachine.SwitchTo(StateOption);
                    data.FacebookLogin(delegate(bool success, string error)
                    {
                        ChangeFacebookButtonState(success);
                        if (!success)
                        {
                            Toast.SharedInstance().PopupMessage(error, Color.red);
                            if (ViewEngine.GetInstance().GetUIController<Ui.OptionMain>(OPTION_MENU_UI_NAME) != null)
                            {
                                mStateMachine.SwitchTo(StateOption);
                            }
                        }
                    });
                    break;
                case Data.FacebookState.LoggingIn:
                    break;
                case Data.FacebookState.LoggedIn:
                    mStateMachine.SwitchTo(StateOption);
                    break;
            }
        }

        //Friends
        private void StateFriends()
        {
            // Friend-list events. Closing also stops the friend icon downloads; the visit, union
            // detail and union invite cases need an id at index 1 of the attachment.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        StopFacebookIconDownloads();
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "INVITE_FRIEND_LIST":
                        DisplayInviteCampaign();
                        mStateMachine.SwitchTo(StateInviteCampaign);
                        break;
                    case "VISIT_PLAYER_RankingEvent":
                        object[] visitAttach = outEvent.AttachedData;
                        if (visitAttach != null && visitAttach.Length >= 2)
                        {
                            nextState = NextStateID.VISIT;
                            VisitPlayerId = (ulong)visitAttach[1];
                            StopFacebookIconDownloads();
                            mStateMachine.SwitchTo(StateDone);
                        }
                        break;
                    case "SHOW_UNION_RankingEvent":
                        object[] unionAttach = outEvent.AttachedData;
                        if (unionAttach != null && unionAttach.Length >= 2)
                        {
                            targetUnionId = (ulong)unionAttach[1];
                            changeStateByUnionDetailClose = StateFriends;
                            mStateMachine.SwitchTo(StateWaitUnionDetail);
                        }
                        break;
                    case "UNION_INVITE_RankingEvent":
                        object[] uInviteAttach = outEvent.AttachedData;

                        if (uInviteAttach != null && uInviteAttach.Length >= 2)
                        {
                            ulong uInviteTargetId = (ulong)uInviteAttach[1];
                            isFriendUnionInvitationDone = false;
                            ViewEngine.GetInstance().BlockInteraction("UnionInvite");

                            AnimalMain.Instance.UserData.InviteToUnion(uInviteTargetId, delegate(bool isSuccess, string resultTxt)
                            {
                                Color color = isSuccess ? Color.white : Color.red;
                                Toast.SharedInstance().PopupMessage(resultTxt, color);
                                isFriendUnionInvitationDone = true;
                            });
                            mStateMachine.SwitchTo(StateWaitInviteFriendUnion);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Reads the player's invitation code and banner and opens the invite view; the controller
        /// is stored for StateInviteCampaign when the view is built.
        /// </summary>
        private void DisplayInviteCampaign()
        {
            String invitationCode, bannerName;
            AnimalMain.Instance.UserData.GetInvitationCampaignData(out invitationCode, out bannerName);
            ViewEngine.GetInstance().AddUI("inviteCampaign", delegate(object view)
            {
                inviteCampaign = view as Ui.InviteCampaign;
                inviteCampaign.init(invitationCode, bannerName);
            });
        }
        /// <summary>
        /// Drops the downloaded textures and the pending image downloads.
        /// </summary>
        private void StopFacebookIconDownloads()
        {
            ResourceCache.SharedInstance().ClearAllTextureReplacements();
            ImgDownloader.SharedInstance().ClearQueue();
        }

        //Common Information
        private void StateHelp()
        {
            // The inquiry opens in two steps: the help view is closed on one tick, and the inquiry
            // view is opened on the next. Opening it blocks input under "Help" and starts the two
            // payment queries that StateStartInquiry waits for.
            if (showInquiry)
            {
                showInquiry = false;
                Hashtable eventDataInquiry = new Hashtable();
                eventDataInquiry["open_url"] = "about:blank";
                ViewEngine.GetInstance().AddView(COMMON_INFORMATION_UI_NAME, eventDataInquiry);
                BlockInteraction();
                QueryDataForInquiryForm();
                mStateMachine.SwitchTo(StateStartInquiry);
            }
            if (shouldCloseHelp)
            {
                shouldCloseHelp = false;
                ViewEngine.GetInstance().RemoveView(COMMON_INFORMATION_UI_NAME);
                showInquiry = true;
            }
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent(COMMON_INFORMATION_UI_NAME, out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "ClosePress":
                    case "EscapePress":
                        ViewEngine.GetInstance().RemoveView(COMMON_INFORMATION_UI_NAME);
                        mStateMachine.SwitchTo(StateOption);
                        break;
                }
            }
        }

        public void ShowHelp()
        {
            var data = new Hashtable();
            data["open_url"] = AnimalMain.Instance.CDNRoot + "htdocs/help/";
            // The help page can call four handlers. Three open external pages with
            // Application.OpenURL; ShowInquiry only sets a flag, so the view change happens in
            // StateHelp rather than inside the web view callback.
            LwfCommonInformation.WebViewInitializer webViewInitializer = delegate(WebView webView)
            {
                webView.AddHandler("system.ShowTenmega", delegate(Hashtable h)
                {
                    Application.OpenURL("http://www.game.example/");
                });
                webView.AddHandler("system.ShowFacebook", delegate(Hashtable h)
                {
                    Application.OpenURL("https://www.facebook.com/examplegame");
                });
                webView.AddHandler("system.ShowTwitter", delegate(Hashtable h)
                {
                    Application.OpenURL("https://twitter.com/examplegame");
                });
                webView.AddHandler("system.ShowInquiry", delegate(Hashtable h)
                {
                    shouldCloseHelp = true;
                });
            };

            // The initializer is passed with the page address and runs when the web view is
            // created.
            data["init_webview"] = webViewInitializer;
            ViewEngine.GetInstance().AddView(COMMON_INFORMATION_UI_NAME, data);
        }

        //initUI
        private void StateInitUi()
        {
            // Rebuilds the main UI and then picks the next state by a fixed priority: login bonus,
            // treasure boxes, lord release, announcements, review request, invasion result, union
            // league result, and finally the normal StateWait. Each dialog's wait state returns
            // here, so pending dialogs appear one after another.
            SusanooSoundEngine.GetInstance().Play(5);
			FinishUnionChat();
            // The ChangeUI callback runs when the "Ui" view is built; "ASK_QUIT" is the event name
            // given to ChangeUI alongside it.
            ViewEngine.GetInstance().ChangeUI("Ui", delegate(object view)
            {
                uiView = view as Ui.Ui;
                Data uiData = AnimalMain.Instance.UserData;
                uiView.init(uiData.GetHomeData());
                // Each handler is removed before it is added, so running StateInitUi many times
                // never subscribes the same handler twice.
                uiData.Materia.changeEvent -= OnMateriaChange;
                uiData.Materia.changeEvent += OnMateriaChange;
                uiData.Orb.changeEvent -= OnOrbChange;
                uiData.Orb.changeEvent += OnOrbChange;
                uiData.Crystal.changeEvent -= OnCrystalChange;
                uiData.Crystal.changeEvent += OnCrystalChange;
                // These are plain assignments, so each one replaces any earlier handler.
                uiData.budgeNumberChange = OnBudgeNumUpdate;
                uiData.shopNewNumberChange = OnShopBudgeNumUpdate;
                uiData.changeAlchemistHandler = OnAlchemistChange;
                // The screen transition ends only once the new UI is built.
                Ui.Transition.GetInstance().End();
            }, "ASK_QUIT");
            // The floating OK/cancel callbacks are set again in case a placement is still open,
            // using the present variant when the object came from the present box.
            if (buildingEngine != null)
            {
                if (isPresent)
                {
                    SetPresentOkCancelCallBack();
                }
                else
                {
                    SetOkCancelCallback();
                }
            }
            // An open tap rechecks its target; otherwise the default callbacks are restored, but
            // only when no temporary object is being placed, so a placement keeps its drag
            // callbacks.
            if (mMapTap != null)
            {
                mMapTap.ReCheckTarget();
            }
            else
            {
                if (temporaryMapObjectId < 0)
                {
                    Interaction.Instance.SetCallbacks(Release, LongPress, null, CheckDragMap, null, null);
                }
            }

            // Each condition below must become false once its dialog has been handled; one that
            // stays true would show its dialog again every time the machine comes back here.
            if (AnimalMain.Instance.UserData.IsLoginBonusTarget())
            {
                DisplayLoginBonus();
                mStateMachine.SwitchTo(StateWaitLoginBonus);
            }
            else if (AnimalMain.Instance.UserData.GetRemainTreasureBox() > 0)
            {
                // One lottery object handles the treasure boxes; StateWaitTreasureLottery returns
                // here when it is done.
                treasureLottery = new Lottery();
                mStateMachine.SwitchTo(StateWaitTreasureLottery);
            }
            else
            {
                string lordName, lordType = null;

                if (AnimalMain.Instance.UserData.ShouldShowLordDialog(out lordName, out lordType))
                {
                    DisplayLordRelease(lordName, lordType);
                    mStateMachine.SwitchTo(StateWaitLordRelease);
                }
                else
                {
                    string url;
                    // One announcement is popped here; StateWaitAnnouncement shows the rest in the
                    // same view.
                    if (AnimalMain.Instance.UserData.TryPopAnnouncement(out url))
                    {
                        DisplayAnnouncement(url);
                        mStateMachine.SwitchTo(StateWaitAnnouncement);
                    }
                    else
                    {
                        string msg = null;
                        if (AnimalMain.Instance.UserData.ShouldShowReviewDialog(out msg))
                        {
                            DisplayReviewDialog(msg);
                            mStateMachine.SwitchTo(StateWaitReviewIncentive);
                        }
                        else
                        {
                            Ui.AlertBattleResultData result;
                            // An invasion result is shown before the union league result; if both
                            // are pending, the union result follows after the alert returns here.
                            if (AnimalMain.Instance.UserData.IsInvaded(out result))
                            {
                                ShowAlertBattleResult(result);
                                mStateMachine.SwitchTo(StateAlertBattleResult);
                            }
                            else if (AnimalMain.Instance.UserData.ShouldShowUnionChangeResult())
                            {
                                DisplayUnionRankingDecision();
                                mStateMachine.SwitchTo(StateWaitUnionLeagueDecision);
                            }
                            else
                            {
                                // No dialog is pending, so tutorial tips may open and the
                                // building-started event is sent.
                                TutorialTip();
                                TutorialEngine.Instance.Event (Event.BuildingStarted, null);
                                mStateMachine.SwitchTo(StateWait);
                            }
                        }
                    }
                }
            }
        }

        //event
        private void OnShopBudgeNumUpdate(int all)
        {
            // Sets the shop badge from the stored count; the argument is not used.
            uiView.setShopBadge(AnimalMain.Instance.UserData.GetShopNewNum());
        }
        /// <summary>
        /// Passes the per-menu badge counts to the main UI; the total is not used.
        /// </summary>
        private void OnBudgeNumUpdate(int all, int item, int option, int friend, int mission, int info, int ranking, int battleLog)
        {
            uiView.setExpansionBadges(item , option, friend, mission, info, ranking, battleLog);
        }
        /// <summary>
        /// Convert.ToInt32 throws OverflowException when the increase or the limit is beyond the
        /// int range.
        /// </summary>
        private void OnMateriaChange(Materia materia, long increase, long limit)
        {
            uiView.AddMateria(System.Convert.ToInt32(increase), System.Convert.ToInt32(limit));
        }

        private void OnOrbChange(Orb orb, long increase, long limit)
        {
            uiView.AddOrb(System.Convert.ToInt32(increase), System.Convert.ToInt32(limit));
        }

        /// <summary>
        /// Shows the crystal balance itself rather than adding the increase; the value is converted
        /// to int in the same way.
        /// </summary>
        private void OnCrystalChange(Crystal crystal, long increase, long limit)
        {
            uiView.SetCrystal(System.Convert.ToInt32(crystal.Value));  
        }

        /// <summary>
        /// Shows the idle and total counts on the main UI.
        /// </summary>
        private void OnAlchemistChange(int idle, int total)
        {
            uiView.SetAlchemist(idle, total);
        }

        //State purchase
        private void SetOkCancelCallback()
        {
            // The OK action clears the floating buttons first. It is then ignored while a purchase
            // is already running or when the tutorial skips it; otherwise it builds the resource
            // usage that matches the object type and sets floatingPressOK, which StateWait turns
            // into StateUseResourcesForPurchasedBuilding.
            buildingEngine.SetCallbacksForFloatingOkCancel(() =>
            {
                buildingEngine.ClearCallbacksForFloatingOkCancel();
                if (resourceUsage != null)
                {
                    return;
                }
                if (TutorialEngine.Instance.ShouldSkip(Event.PressOk))
                {
                    return;
                }
                TutorialEngine.Instance.Event(Event.PressOk);
                floatingPressOK = true;
                // Traps and decorations have their own purchase types; every other object type is
                // bought as a new construction.
                MasterFieldObject.ObjectType type = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(selectedFieldObjectId).Type;
                if (type == MasterFieldObject.ObjectType.TRAP)
                {
                    resourceUsage = new ResourceUsage(selectedFieldObjectId, ResourceUsage.ResourceUsageType.PurchaseTrap);
                }
                else if (type == MasterFieldObject.ObjectType.DECORATION_OBJECT)
                {
                    resourceUsage = new ResourceUsage(selectedFieldObjectId, ResourceUsage.ResourceUsageType.PurchaseDecoration);
                }
                else
                {
                    resourceUsage = new ResourceUsage(selectedFieldObjectId, ResourceUsage.ResourceUsageType.NewConstruction);
                }
            }, delegate()
            {
                // Cancel removes the temporary object unless the tutorial skips the press.
                if (TutorialEngine.Instance.ShouldSkip(Event.PressCancel))
                {
                    return;
                }
                TutorialEngine.Instance.Event(Event.PressCancel);
                CancelConstruct();
            });
        }

        /// <summary>
        /// OK and cancel for a placed present. When the present is not a decoration, OK cancels the
        /// placement; either way floatingPressOK is set, and StateWait's present branch then calls
        /// ConstructBuilding and returns to StateInitUi.
        /// </summary>
        private void SetPresentOkCancelCallBack()
        {
            buildingEngine.SetCallbacksForFloatingOkCancel(() =>
            {
                buildingEngine.ClearCallbacksForFloatingOkCancel();
                MasterFieldObject.ObjectType type = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(selectedFieldObjectId).Type;
                if (type !=  MasterFieldObject.ObjectType.DECORATION_OBJECT)
                {
                    CancelConstruct();
                }
                floatingPressOK = true;
            }, delegate()
            {
                CancelConstruct();
            });
        }

        //League Up Down
        private bool CheckLeagueUpDown()
        {
            // Returns true and opens the league change window when the player's league changed;
            // StateWait then waits for that window to close before showing the ranking.
            Ui.LeagueUpDownData uLeagueUpDownData;
            if (AnimalMain.Instance.UserData.HasChangedLeague(out uLeagueUpDownData))
            {
                Dictionary<string, ViewEngine.TabParams> tabsParamDic = new Dictionary<string, ViewEngine.TabParams>();
                var tabParams = new ViewEngine.TabParams();
                tabParams.LwfFileName = "leagueUpDown";
                tabParams.Func = delegate(object view)
                {
                    Ui.LeagueUpDown viewController = view as Ui.LeagueUpDown;
                    viewController.init(uLeagueUpDownData);
                };
                tabsParamDic.Add("leagueUpDown", tabParams);
                ViewEngine.GetInstance().AddWindowUITabs(tabsParamDic, "leagueUpDown", null, null, false, true);
                return true;
            }
            return false;
        }
        
        //Announcement
        private void DisplayAnnouncement(string url)
        {
            // Opens the announcement address in the shared information view.
            Hashtable eventData = new Hashtable();
            eventData["open_url"] = url;
            ViewEngine.GetInstance().AddView(COMMON_INFORMATION_UI_NAME, eventData);
        }
        
        //LoginBonus
        private void DisplayLoginBonus()
        {
            // The seven-day variant is used when IsLoginDuration7 is true. Each variant is added
            // under its own UI name, and StateWaitLoginBonus reads events from both names.
            if (AnimalMain.Instance.UserData.IsLoginDuration7())
            {
                DisplayLoginBonusSevenInternal("loginBonusSeven");
            }
            else
            {
                DisplayLoginBonusInternal("loginBonus");
            }
        }
        
        /// <summary>
        /// Builds the seven-day login bonus view from the reward data, the current balances and the
        /// unescaped description text.
        /// </summary>
        private void DisplayLoginBonusSevenInternal(string targetName)
        {
            ViewEngine.GetInstance().AddUI(targetName, delegate(object view)
            {
                Ui.LoginBonusSeven instance = (Ui.LoginBonusSeven)view;
                Ui.LoginBonus.BonusData[] bonuses;
                int loginStars;
                int loginDay;
                AnimalMain.Instance.UserData.GetLoginRewardData(out bonuses, out loginStars, out loginDay);

                int materiaCnt;
                int orbCnt;
                int crystalCnt;
                int alchemistCnt;
                int fieldSizeCnt;
                AnimalMain.Instance.UserData.GetBalance(out materiaCnt, out orbCnt, out crystalCnt, out alchemistCnt, out fieldSizeCnt);
                
                string description = MasterText.UnescapeText(AnimalMain.Instance.UserData.GetLoginBonusDescription());
                
                instance.init(bonuses, loginStars, loginDay, materiaCnt, crystalCnt, orbCnt, description);
               
            });
        }

        /// <summary>
        /// Same data as the seven-day variant, but cast to the regular login bonus view.
        /// </summary>
        private void DisplayLoginBonusInternal(string targetName)
        {
            ViewEngine.GetInstance().AddUI(targetName, delegate(object view)
            {
                Ui.LoginBonus instance = (Ui.LoginBonus)view;
                Ui.LoginBonus.BonusData[] bonuses;
                int loginStars;
                int loginDay;
                AnimalMain.Instance.UserData.GetLoginRewardData(out bonuses, out loginStars, out loginDay);

                int materiaCnt;
                int orbCnt;
                int crystalCnt;
                int alchemistCnt;
                int fieldSizeCnt;
                AnimalMain.Instance.UserData.GetBalance(out materiaCnt, out orbCnt, out crystalCnt, out alchemistCnt, out fieldSizeCnt);

                string description = MasterText.UnescapeText(AnimalMain.Instance.UserData.GetLoginBonusDescription());

                instance.init(bonuses, loginStars, loginDay, materiaCnt, crystalCnt, orbCnt, description);

            });
        }

        //LordRelease
        private void DisplayLordRelease(string showLordName, string showLordType)
        {
            // Opens the lord release view with the given name and type and plays a sound when it
            // is built.
            ViewEngine.GetInstance().AddUI("LordRelease", delegate(object view)
            {
                Ui.LordRelease instance = (Ui.LordRelease)view;
                instance.init(showLordName, showLordType);
                SusanooSoundEngine.GetInstance().Play(16218002u);
            });
        }

        //ReviewDialog
        private void DisplayReviewDialog(string msg)
        {
            // Shows the review request text; StateWaitReviewIncentive handles the answer.
            ViewEngine.GetInstance().AddUI("smallDialog", delegate(object view)
            {
                Ui.SmallDialog instance = (Ui.SmallDialog)view;
                instance.init(msg);
            });
        }

        //UnionRankingDecision
        private void DisplayUnionRankingDecision()
        {
            // The union result data is loaded asynchronously, and the window opens in the
            // callback; StateWaitUnionLeagueDecision reads its events.
            AnimalMain.Instance.UserData.GetUnionChangeDecision(delegate(string unionName, string unionIconName, ListEx<Ui.UnionLeagueDecision.UnionDecisionData> unionDecisionList)
            {
                Dictionary<string, ViewEngine.TabParams> tabsParamDic = new Dictionary<string, ViewEngine.TabParams>();
                
                var tabParams = new ViewEngine.TabParams();
                tabParams.LwfFileName = "unionLeagueDecision";
                tabParams.Func = delegate(object view)
                {
                    Ui.UnionLeagueDecision viewController = view as Ui.UnionLeagueDecision;
                    viewController.init(unionName, unionIconName, unionDecisionList);
                };
                tabsParamDic.Add("unionLeagueDecision", tabParams);

                ViewEngine.GetInstance().AddWindowUITabs(tabsParamDic, "unionLeagueDecision", null, null, false, false);
            });
        }

        //TutorialTip
        private void TutorialTip()
        {
            // Builds a chain of tip dialogs. Each later action passes the earlier one to
            // OpenTipDialog as its second argument, and only the last action built is invoked
            // here. For a player with a used rune, no blacksmith, palace level 3, field 10002 not
            // cleared and no end tip opened, the palace-level tip opens with the repair tip action
            // passed along.
            Action onClose = null;
            Data player = AnimalMain.Instance.UserData;
            // The repair tip is the innermost link, so it is the one handed down by any later tip.
            if (player.AnyRuneUsed() && !player.HasBlacksmith())
            {
                onClose = () => player.Tutorial.OpenTipDialog(UserData.Tutorial.Dialog.RepairRune, null);
            }
            // Field 10002 cleared without the palace-level tip already opened selects the NPC tip;
            // the palace-level branch is considered only when this is false.
            if (player.IsFieldCleared(10002) && !player.Tutorial.HasOpenedTipDialog(UserData.Tutorial.Dialog.EndTrainSupportByPalaceLevel))
            {
                var prevAction = onClose;
                onClose = () => player.Tutorial.OpenTipDialog(UserData.Tutorial.Dialog.EndTrainSupportByNpc, prevAction);
            }
            else if (player.Palace.field_object_level == 3)
            {
                // At palace level 3, the train-soldier tip follows once either end tip has been
                // opened; otherwise the palace-level end tip is shown.
                var prevAction = onClose;
                if (player.Tutorial.HasOpenedTipDialog(UserData.Tutorial.Dialog.EndTrainSupportByPalaceLevel) || player.Tutorial.HasOpenedTipDialog(UserData.Tutorial.Dialog.EndTrainSupportByNpc))
                {
                    onClose = () => player.Tutorial.OpenTipDialog(UserData.Tutorial.Dialog.TrainSoldier, prevAction);
                }
                else if (!player.Tutorial.HasOpenedTipDialog(UserData.Tutorial.Dialog.EndTrainSupportByNpc))
                {
                    onClose = () => player.Tutorial.OpenTipDialog(UserData.Tutorial.Dialog.EndTrainSupportByPalaceLevel, prevAction);
                }
            }
            // Nothing opens when no condition matched.
            if (onClose != null)
            {
                onClose();
            }
        }

        //Inquiry
        private void StateInquiry()
        {
            // Closing the inquiry view returns to the option menu.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent(COMMON_INFORMATION_UI_NAME, out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "ClosePress":
                    case "EscapePress":
                        ViewEngine.GetInstance().RemoveView(COMMON_INFORMATION_UI_NAME);
                        mStateMachine.SwitchTo(StateOption);
                        break;
                }
            }
        }

        //InviteCampaign
        private void StateInviteCampaign()
        {
            // Keyboard input arrives asynchronously: when the keyboard reports done, its trimmed
            // text becomes the code, and the keyboard is released.
            if (_keyboard != null && _keyboard.done)
            {
                inviteCampaign.SetInviteCodeTxt(_keyboard.text.Trim());
                _keyboard = null;
            }
            EventInfo outEvent;
            // Invite campaign events. Sending is ignored for an empty code; otherwise input is
            // blocked under "InvitationCode" and StateWaitIncentive waits for the response.
            while (ViewEngine.GetInstance().TryPopEvent("inviteCampaign", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_InviteCampaignEvent":
                        ViewEngine.GetInstance().RemoveView("inviteCampaign");
                        mStateMachine.SwitchTo(StateFriends);
                        break;
                    case "INPUT_InviteCampaignEvent":
                        String code = inviteCampaign.GetInviteCodeTxt();
                        if (!code.Equals(String.Empty))
                        {
                            isInvitationCodeRespDone = false;
                            SendInviteCode(code);
                            ViewEngine.GetInstance().BlockInteraction("InvitationCode");
                            mStateMachine.SwitchTo(StateWaitIncentive);
                        }
                        break;
                    case "COPY_InviteCampaignEvent":
                        // Copies the player's own code and confirms it with a toast.
                        AnimalMain.Instance.UserData.CopyToClipboard(GetPlayerInvitationCode());
                        Toast.SharedInstance().PopupMessage(MasterText.GetText(130000004), Color.white);
                        break;
                    case "TXT_INPUT_InviteCampaignEvent":
                        // Opens the keyboard seeded with the current code; the result is read at
                        // the top of the next ticks.
                        _keyboard = TouchScreenKeyboard.Open(inviteCampaign.GetInviteCodeTxt(), TouchScreenKeyboardType.Default, false, false);
                        break;
                    case "FACEBOOK_InviteCampaignEvent":
                        // Each share button checks whether its service can be used and shows the
                        // same unavailable message when it cannot.
                        if (AnimalMain.Instance.UserData.CanShareFacebook())
                        {
                            AnimalMain.Instance.UserData.ShareFacebook(GetSocialMediaMsg());
                        }
                        else
                        {
                            Toast.SharedInstance().PopupMessage(GetSocialMediaUnavailableMsg(), Color.red);
                        }
                        break;
                    case "GOOGLE_InviteCampaignEvent":
                        if (AnimalMain.Instance.UserData.CanShareGooglePlus())
                        {
                            AnimalMain.Instance.UserData.ShareGooglePlus(GetSocialMediaMsg());
                        }
                        else
                        {
                            Toast.SharedInstance().PopupMessage(GetSocialMediaUnavailableMsg(), Color.red);
                        }
                        break;
                    case "LINE_InviteCampaignEvent":
                        if (AnimalMain.Instance.UserData.CanShareLine())
                        {
                            AnimalMain.Instance.UserData.ShareLine(GetSocialMediaMsg());
                        }
                        else
                        {
                            Toast.SharedInstance().PopupMessage(GetSocialMediaUnavailableMsg(), Color.red);
                        }
                        break;
                    case "TWITTER_InviteCampaignEvent":
                        if (AnimalMain.Instance.UserData.CanShareTwitter())
                        {
                            AnimalMain.Instance.UserData.ShareTwitter(GetSocialMediaMsg());
                        }
                        else
                        {
                            Toast.SharedInstance().PopupMessage(GetSocialMediaUnavailableMsg(), Color.red);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The callback only raises isInvitationCodeRespDone; the result itself is read later
        /// through GetInvitationCodeResult.
        /// </summary>
        private void SendInviteCode(string code)
        {
            AnimalMain.Instance.UserData.SendInvitationCode(code, delegate()
            {
                isInvitationCodeRespDone = true;
            });
        }
        /// <summary>
        /// Puts the player's invitation code into the share text in place of "#{Code}".
        /// </summary>
        private string GetSocialMediaMsg()
        {
            return MasterText.GetText(11000020).Replace("#{Code}", GetPlayerInvitationCode());
        }
        private string GetSocialMediaUnavailableMsg()
        {
            return MasterText.GetText(11000021);
        }
        /// <summary>
        /// Reads the campaign data again and returns only the code part.
        /// </summary>
        private string GetPlayerInvitationCode()
        {
            string invitationCode;
            string bannerName;
            AnimalMain.Instance.UserData.GetInvitationCampaignData(out invitationCode, out bannerName);
            return invitationCode;
        }

        //LordList
        private void StateLordDetailFromLordList()
        {
            // Updates the lord information view. Closing it returns to StateWait; going back
            // reopens the item window on the lord tab.
            itemInformation.Update();
            if (itemInformation.IsDone)
            {
                if (itemInformation.TappedClose)
                {
                    mStateMachine.SwitchTo(StateWait);
                }
                else
                {
                    ViewEngine.GetInstance().RemoveUI("windowBase");
                    DisplayRuneList("lordSelectScroll");
                    mStateMachine.SwitchTo(StateLordList);
                }
            }
        }

        /// <summary>
        /// Lord tab events. Each info event maps to a fixed lord master id, and a non-zero id opens
        /// the information view for that lord.
        /// </summary>
        private void StateLordList()
        {
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                // Reset for each event so that events other than the info events leave it at 0 and
                // open nothing.
                uint lordMasterId = 0;
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveUI("windowBase");
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "TAB_PRESS_WindowBaseEvent":
                        object[] tabAttach = outEvent.AttachedData;
                        // Index 0 repeats the event name and index 1 is the tab pressed; the rune
                        // tab hands control to StateRuneList.
                        if (tabAttach != null && tabAttach.Length > 0 && ((String)tabAttach[0]).Equals("TAB_PRESS_WindowBaseEvent"))
                        {
                            String tabName = (String)tabAttach[1];
                            if (tabName.Equals("runeList"))
                            {
                                mStateMachine.SwitchTo(StateRuneList);
                            }
                        }
                        break;
                    case "ON_PRESS_INFO_LORD_ALON":
                        lordMasterId = 608000;
                        break;
                    case "ON_PRESS_INFO_LORD_DAVIN":
                        lordMasterId = 607000;
                        break;
                    case "ON_PRESS_INFO_LORD_DIDI":
                        lordMasterId = 606000;
                        break;
                    case "ON_PRESS_INFO_LORD_FENNEL":
                        lordMasterId = 600000;
                        break;
                    case "ON_PRESS_INFO_LORD_FORD":
                        lordMasterId = 609000;
                        break;
                    case "ON_PRESS_INFO_LORD_FRAGA":
                        lordMasterId = 602000;
                        break;
                    case "ON_PRESS_INFO_LORD_KYZER":
                        lordMasterId = 605000;
                        break;
                    case "ON_PRESS_INFO_LORD_LEMLUS":
                        lordMasterId = 601000;
                        break;
                    case "ON_PRESS_INFO_LORD_LUKO":
                        lordMasterId = 604000;
                        break;
                    case "ON_PRESS_INFO_LORD_MERRILL":
                        lordMasterId = 612000;
                        break;
                    case "ON_PRESS_INFO_LORD_MIGHORN":
                        lordMasterId = 613000;
                        break;
                    case "ON_PRESS_INFO_LORD_NELFY":
                        lordMasterId = 603000;
                        break;
                    case "ON_PRESS_INFO_LORD_RYUKI":
                        lordMasterId = 611000;
                        break;
                    case "ON_PRESS_INFO_LORD_RYZAC":
                        lordMasterId = 610000;
                        break;
                    case "ON_PRESS_INFO_LORD_TSUBAKI":
                        lordMasterId = 614000;
                        break;
                    default:
                        break;
                }
                // The break ends the event loop, so no further window events are read in this tick
                // once the window has been removed.
                if (lordMasterId != 0)
                {
                    ViewEngine.GetInstance().RemoveUI("windowBase");
                    itemInformation = new Information();
                    // The lord master id is passed as the only item of the start arguments; both
                    // callbacks are empty.
                    itemInformation.SetStartViewing(Information.StartViewing.LordInformation,() =>{}, () =>{}, new object[]{ lordMasterId });
                    mStateMachine.SwitchTo(StateLordDetailFromLordList);
                    break;
                }
            }
        }

        //MultiplayLobby
        private void StateMultiplayLobby()
        {
            // The lobby is created on first entry from the stored lobby id, stage and host. When
            // it exits, a closed lobby returns to StateWait; otherwise the screen leaves for a
            // multiplayer battle on the lobby's stage.
            if (multiplayLobby == null)
            {
                multiplayLobby = new MultiplayLobby(multiplayLobbyId, multiplayStageId, multiplayHost, true);
            }
            multiplayLobby.Update();
            if (multiplayLobby.Exited)
            {
                if (multiplayLobby.IsClosed)
                {
                    mStateMachine.SwitchTo(StateWait);
                }
                else
                {
                    // A BattleInfo that is already set is kept, and the lobby's is used only when
                    // none exists.
                    if (BattleInfo == null)
                    {
                        BattleInfo = multiplayLobby.BattleInfo;
                    }
                    nextState = NextStateID.NPC_MULTIPLAY_BATTLE;
                    SelectedStageId = multiplayLobby.MultiplayStageId;
                    mStateMachine.SwitchTo(StateDone);
                }
                // Cleared after it exits, so a later lobby starts fresh.
                multiplayLobby = null;
            }
        }

        //Present, Notice
        private void StateNews()
        {
            // Notice tab events. Switching tabs uses cached data when present; otherwise input is
            // blocked under the tab's tag and the matching wait state waits for the fetch. Closing
            // also clears the cached tab data and the banner downloads.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        ClearInfoTabsCacheData();
                        ClearBannerImgDownloads();
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "TAB_PRESS_WindowBaseEvent":
                        object[] tabAttach = outEvent.AttachedData;
                        if (tabAttach != null && tabAttach.Length > 0 && ((String)tabAttach[0]).Equals("TAB_PRESS_WindowBaseEvent"))
                        {
                            String tabName = (String)tabAttach[1];

                            if(tabName.Equals("presentBox"))
                            {
                                if(AnimalMain.Instance.UserData.HasPresentDataCache())
                                {
                                    mStateMachine.SwitchTo(StatePresentBox);
                                }
                                else
                                {
                                    isGetAllPresentConfDone = false;
                                    ViewEngine.GetInstance().BlockInteraction("Present");
                                    mStateMachine.SwitchTo(StateWaitGetPresentResp);
                                }
                            }
                            else if(tabName.Equals("unionNotice"))
                            {
                                if (AnimalMain.Instance.UserData.HasUnionNoticeDataCache())
                                {
                                    mStateMachine.SwitchTo(StateUnionNews);
                                }
                                else
                                {
                                    isGetUnionNoticeRespDone = false;
                                    ViewEngine.GetInstance().BlockInteraction("UnionNotice");
                                    mStateMachine.SwitchTo(StateWaitGetUnionNews);
                                }
                            }
                            // Banner downloads are dropped on every tab press.
                            ClearBannerImgDownloads();
                        }
                        break;
                    case "SHOW_INFO_NoticeEvent":
                        object[] infoAttach = outEvent.AttachedData;
                        // Shows the notice detail page, whose address is at index 1, in the shared
                        // information view.
                        if (infoAttach != null && infoAttach.Length >= 2
                            && ((String)infoAttach[0]).Equals("SHOW_INFO_NoticeEvent"))
                        {
                            var eventData = new Hashtable();
                            eventData["open_url"] = (string)infoAttach[1];
                            ViewEngine.GetInstance().AddView(COMMON_INFORMATION_UI_NAME, eventData);
                        }
                        break;
                    case "ON_BANNER_NoticeEvent":
                        object[] bannerAttach = outEvent.AttachedData;
                        if (bannerAttach != null && bannerAttach.Length >= 3
                            && ((String)bannerAttach[0]).Equals("ON_BANNER_NoticeEvent"))
                        {
                            // Index 1 is the banner address and index 2 says whether it opens
                            // outside the app or in the information view.
                            bool isExternal = (bool)bannerAttach[2];
                            string url = (string)bannerAttach[1];
                            if (isExternal)
                            {
                                Application.OpenURL(url);
                            }
                            else
                            {
                                var eventData = new Hashtable();
                                eventData["open_url"] = url;
                                ViewEngine.GetInstance().AddView(COMMON_INFORMATION_UI_NAME, eventData);
                            }
                        }
                        break;
                    case "YES_NoticeEvent":
                        object[] yesAttach = outEvent.AttachedData;
                        // Accepting a lobby notice needs five items: the notice id, the lobby id,
                        // the stage id and the host. The notice is removed from the cache and the
                        // list is redrawn before the lobby opens.
                        if (yesAttach != null && yesAttach.Length >= 5
                            && ((String)yesAttach[0]).Equals("YES_NoticeEvent"))
                        {
                            ulong noticeId = (ulong)yesAttach[1];
                            AnimalMain.Instance.UserData.RemoveNoticeDataFromCache(noticeId);
                            RefreshNotice();
                            multiplayLobbyId = (ulong)yesAttach[2];
                            multiplayStageId = (uint)yesAttach[3];
                            multiplayHost = (string)yesAttach[4];
                            ClearBannerImgDownloads();
                            mStateMachine.SwitchTo(StateMultiplayLobby);
                        }
                        break;
                    case "NO_NoticeEvent":
                        object[] noAttach = outEvent.AttachedData;
                        if (noAttach != null && noAttach.Length >= 2
                            && ((String)noAttach[0]).Equals("NO_NoticeEvent"))
                        {
                            // Declining removes the notice from the cache and redraws the list
                            // without leaving the window.
                            ulong noticeId = (ulong)noAttach[1];
                            AnimalMain.Instance.UserData.RemoveNoticeDataFromCache(noticeId);
                            RefreshNotice();
                        }
                        break;
                    default:
                        break;
                }
            }
            // The information view opened above has its own queue; closing it removes only that
            // view and keeps StateNews running.
            EventInfo outCommonInfoEvent;
            while (ViewEngine.GetInstance().TryPopEvent(COMMON_INFORMATION_UI_NAME, out outCommonInfoEvent))
            {
                switch (outCommonInfoEvent.Name)
                {
                    case "ClosePress":
                    case "EscapePress":
                        ViewEngine.GetInstance().RemoveView(COMMON_INFORMATION_UI_NAME);
                        break;
                }
            }
        }

        /// <summary>
        /// Redraws the notice list from the cache when the window and its notice view both exist; a
        /// missing cache is only logged.
        /// </summary>
        private void RefreshNotice()
        {
            Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
            if (uiController == null)
            {
                return;
            }
            Ui.Notice noticeUiController = uiController.View<Ui.Notice>();
            if (noticeUiController == null)
            {
                return;
            }
            if (AnimalMain.Instance.UserData.HasNoticeDataCache())
            {
                ListEx<Ui.NoticeData> noticeList = AnimalMain.Instance.UserData.GetNoticeListFromCache();
                noticeUiController.RefreshNotices(noticeList);
            }
            else
            {
                ErrorEngine.LogWarning("NoticeDataCache is somehow null");
            }
        }
        /// <summary>
        /// Drops the texture replacements and pending downloads used by the banners.
        /// </summary>
        private void ClearBannerImgDownloads()
        {
            ResourceCache.SharedInstance().ClearAllTextureReplacements();
            ImgDownloader.SharedInstance().ClearQueue();
        }

        //Option
        private void StateOption()
        {
            // Option menu events. The settings toggles change Settings directly and keep the menu
            // open; the sub-menus open their views and switch to their own states.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent(OPTION_MENU_UI_NAME, out outEvent))
            {
                switch (outEvent.Name)
                {
                    // The main UI buttons are enabled again before the menu is finalized and
                    // removed.
                    case "CLOSE_OptionMainEvent":
                        ViewEngine.GetInstance().GetUIController<Ui.Ui>("Ui").enableBtns();
                        Ui.OptionMain optionUI = ViewEngine.GetInstance().GetUIController<Ui.OptionMain>(OPTION_MENU_UI_NAME);
                        optionUI.finalize();
                        ViewEngine.GetInstance().RemoveUI(OPTION_MENU_UI_NAME);
                        mStateMachine.SwitchTo(StateWait);
                        // Returns at once, so events still queued for the removed menu are not
                        // read.
                        return;
                    case "ON_SE_OptionMainEvent":
                        Settings.SharedInstance().AllowSE = true;
                        break;
                    case "OFF_SE_OptionMainEvent":
                        Settings.SharedInstance().AllowSE = false;
                        break;
                    case "ON_BGM_OptionMainEvent":
                        Settings.SharedInstance().AllowBGM = true;
                        break;
                    case "OFF_BGM_OptionMainEvent":
                        Settings.SharedInstance().AllowBGM = false;
                        break;
                    case "ON_NOTICE_OptionMainEvent":
                        Settings.SharedInstance().AllowNotice = true;
                        break;
                    case "OFF_NOTICE_OptionMainEvent":
                        Settings.SharedInstance().AllowNotice = false;
                        break;
                    case "ON_REC_OptionMainEvent":
                        Settings.SharedInstance().AllowRec = true;
                        break;
                    case "OFF_REC_OptionMainEvent":
                        Settings.SharedInstance().AllowRec = false;
                        break;
                    case "REC_DETAIL_OptionMainEvent":
                        // The recording view starts from the current microphone and camera
                        // settings.
                        ViewEngine.GetInstance().AddUI("optionRec", delegate(object view)
                        {
                            Ui.OptionRec instance = (Ui.OptionRec)view;
                            instance.init(Settings.SharedInstance().AllowRecMic, Settings.SharedInstance().AllowRecCam);
                        });
                        mStateMachine.SwitchTo(StateOptionRec);
                        break;
                    case "HELP_OptionMainEvent":
                        ShowHelp();
                        mStateMachine.SwitchTo(StateHelp);
                        break;
                    case "HISTORY_OptionMainEvent":
                        mStateMachine.SwitchTo(StatePurchasedHistroy);
                        break;
                    case "CREDIT_OptionMainEvent":
                        ShowCredit();
                        mStateMachine.SwitchTo(StateCredit);
                        break;
                    case "SERIAL_CODE_OptionMainEvent":
                        ViewEngine.GetInstance().AddUI("serialCodeInput", delegate(object view)
                        {
                            serialCodeInput = view as Ui.SerialCodeInput;
                            serialCodeInput.init();
                        });
                        mStateMachine.SwitchTo(StateSerialCode);
                        break;
                    case "FACEBOOK_OptionMainEvent":
                        // A logged-in account is logged out at once; otherwise StateFacebook runs
                        // the init and login steps.
                        if (AnimalMain.Instance.UserData.GetFacebookState() == Data.FacebookState.LoggedIn)
                        {
                            AnimalMain.Instance.UserData.FacebookLogout();
                            ChangeFacebookButtonState(false);
                        }
                        else
                        {
                            mStateMachine.SwitchTo(StateFacebook);
                        }
                        break;
                    // These three buttons only show a plain popup with a fixed text.
                    case "LINE_OptionMainEvent":
                        ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.M, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, "tap LINE");
                        break;
                    case "GOOGLE_OptionMainEvent":
                        ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.M, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, "tap GOOGLE+");
                        break;
                    case "TWITTER_OptionMainEvent":
                        ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.M, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, "tap TWITTER");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the option menu and disables the main UI buttons; the CLOSE handling in
        /// StateOption enables them again.
        /// </summary>
        public void ShowOptionMenu()
        {
            ViewEngine.GetInstance().AddUI(OPTION_MENU_UI_NAME, delegate(object view)
            {
                ViewEngine.GetInstance().GetUIController<Ui.Ui>("Ui").disableBtns();
                Ui.OptionMain instance = (Ui.OptionMain)view;
                String playerName = AnimalMain.Instance.UserData.GetPlayerName();
                String playerId = AnimalMain.Instance.UserData.GetPlayerId().ToString();
                // The view gets the sound, BGM and notice settings, three fixed true flags, the
                // social login state, the recording support flags, the player name and the player
                // id as text.
                instance.init(Settings.SharedInstance().AllowSE, Settings.SharedInstance().AllowBGM, Settings.SharedInstance().AllowNotice, true, true, true,
                    AnimalMain.Instance.UserData.GetFacebookState() == Data.FacebookState.LoggedIn,
                    Settings.SharedInstance().AllowRec, RecordingWrapper.Instance.IsRecordingSupported(), RecordingWrapper.Instance.IsFaceCamSupported(),
                    playerName, playerId);

            }, "CLOSE_OptionMainEvent");
        }

        /// <summary>
        /// Updates the social button only while the option menu is open.
        /// </summary>
        private void ChangeFacebookButtonState(bool isConnected)
        {
            Ui.OptionMain uiController = ViewEngine.GetInstance().GetUIController<Ui.OptionMain>(OPTION_MENU_UI_NAME);
            if (uiController != null)
            {
                uiController.ChangeFacebookButton(isConnected);
            }
        }

        //OptionRec
        private void StateOptionRec()
        {
            // Recording sub-menu: each toggle writes one Settings flag, and closing returns to the
            // option menu.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("optionRec", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_OptionRecEvent":
                        ViewEngine.GetInstance().RemoveUI("optionRec");
                        mStateMachine.SwitchTo(StateOption);
                        break;
                    case "ON_CAMERA_OptionRecEvent":
                        Settings.SharedInstance().AllowRecCam = true;
                        break;
                    case "OFF_CAMERA_OptionRecEvent":
                        Settings.SharedInstance().AllowRecCam = false;
                        break;
                    case "ON_MIC_OptionRecEvent":
                        Settings.SharedInstance().AllowRecMic = true;
                        break;
                    case "OFF_MIC_OptionRecEvent":
                        Settings.SharedInstance().AllowRecMic = false;
                        break;
                    default:
                        break;
                }
            }
        }

        //Present
        private void StatePresentBox()
        {
            // Present box events. Closing clears the cached tab data. A decoration present is
            // placed on the map like a bought object; any other present is received at once. Tab
            // presses switch to the notice or union notice states, or to their wait states when no
            // cache exists.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                object[] attach;
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        ClearInfoTabsCacheData();
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "GET_ALL_PresentBoxEvent":
                        ShowGetAllPresentConf (MasterText.GetText (11000032));
                        mStateMachine.SwitchTo (StateWaitGetAllConfirmation);
                        break;
                    case "GET_PRESENT_PresentBoxEvent":
                        attach = outEvent.AttachedData;
                        if (attach != null && attach.Length > 0 && ((String)attach[0]).Equals("GET_PRESENT_PresentBoxEvent"))
                        {
                            PresentData targetPresentData = (PresentData)attach [1];
                            // Decoration presents enter placement mode. Any open tap is cancelled,
                            // and any running placement is cancelled so that only one temporary
                            // object exists; then the object is placed at the screen center.
                            if (targetPresentData.ItemType.Equals ("decoration")) {
                                isPresent = true;
                                presentId = targetPresentData.PresentId;
                                selectedFieldObjectId = AnimalMain.Instance.UserData.GetMasterItemId (targetPresentData.PresentId);
                                if (mMapTap != null) {
                                    mMapTap.Cancel ();
                                    mMapTap = null;
                                    Interaction.Instance.SetCallbacks (Release, LongPress, null, CheckDragMap, null, null);
                                }
                                if (temporaryMapObjectId >= 0) {
                                    CancelConstruct ();
                                }
                                PlaceTemporaryObject (GetInitialPosition ());
                                ViewEngine.GetInstance ().RemoveUI ("windowBase");
                                mStateMachine.SwitchTo (StateInitUi);
                                return;
                            }
                            List<string> resultMessages;
                            // On failure every message is shown and the list is redrawn from the
                            // cache; on success only the entry being received is removed.
                            if (!AnimalMain.Instance.UserData.ReceivePresent(targetPresentData.PresentId, out resultMessages))
                            {
                                foreach (string msg in resultMessages)
                                {
                                    Toast.SharedInstance().PopupMessage(msg, Color.red);
                                }
                                ListEx<PresentData> presentList = AnimalMain.Instance.UserData.GetPresentListFromCache();
                                RefreshPresentBoxItems(presentList);
                            }
                            else
                            {
                                // The window or present view may already be gone, which ends the
                                // handling of this tick.
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.PresentBox presentBoxController = uiController.View<Ui.PresentBox>();
                                if (presentBoxController == null)
                                {
                                    return;
                                }
                                presentBoxController.removeNowPresent();
                            }
                        }
                        break;
                    case "RELOAD_PresentBoxEvent":
                        // Starts a fresh fetch and blocks input under "Present" until
                        // StateWaitGetPresentResp sees the response.
                        isGetAllPresentConfDone = false;
                        AnimalMain.Instance.UserData.GetPresentList(delegate()
                        {
                            isGetPresentResponseDone = true;
                        });
                        ViewEngine.GetInstance().BlockInteraction("Present");
                        mStateMachine.SwitchTo(StateWaitGetPresentResp);
                        break;
                    case "TAB_PRESS_WindowBaseEvent":
                        attach = outEvent.AttachedData;
                        if (attach != null && attach.Length > 0 && ((String)attach[0]).Equals("TAB_PRESS_WindowBaseEvent"))
                        {
                            String tabName = (String)attach[1];

                            // Tab presses to the notice or union notice tab use their cache or
                            // fetch and wait, as in StateNews.
                            if(tabName.Equals("notice"))
                            {
                                if(AnimalMain.Instance.UserData.HasNoticeDataCache())
                                {
                                    mStateMachine.SwitchTo(StateNews);
                                }
                                else
                                {
                                    isGetNoticeRespDone = false;
                                    ViewEngine.GetInstance().BlockInteraction("Notice");
                                    mStateMachine.SwitchTo(StateWaitGetNewsResp);
                                }
                            }
                            else if(tabName.Equals("unionNotice"))
                            {
                                if (AnimalMain.Instance.UserData.HasUnionNoticeDataCache())
                                {
                                    mStateMachine.SwitchTo(StateUnionNews);
                                }
                                else
                                {
                                    isGetUnionNoticeRespDone = false;
                                    ViewEngine.GetInstance().BlockInteraction("UnionNotice");
                                    mStateMachine.SwitchTo(StateWaitGetUnionNews);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the take-all confirmation. The first delegate marks the popup finished, the second
        /// sets shouldGetAllPresents and the third clears it; StateWaitGetAllConfirmation acts once
        /// the finished flag is set.
        /// </summary>
        private void ShowGetAllPresentConf(string msg)
        {
            isGetAllPresentConfDone = false;
            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, msg, String.Empty, String.Empty, String.Empty, 0, 0, 0, 0, 0, 0, null, null,
                delegate ()
                {
                    isGetAllPresentConfDone = true;
                },
                delegate ()
                {
                    shouldGetAllPresents = true;
                },
                delegate ()
                {
                    shouldGetAllPresents = false;
                });
        }
        //PurchasedHistroy
        private void StatePurchasedHistroy()
        {
            // Creates the purchase history once and moves on at once, so the history is not
            // created again on later ticks.
            crystalHistory = new CrystalHistory();
            mStateMachine.SwitchTo(StateWaitPurchasedHistroy);
        }

        //Ranking
        private void StateRanking()
        {
            // Player ranking events. Each ranking request blocks input under "Ranking" and waits
            // in StateWaitRankDataResp. The request callback redraws the ranking only if the
            // window and its ranking view still exist.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "SHOW_INFO_RankingEvent":
                        // Opens the league detail on top of the ranking window; its callbacks are
                        // empty.
                        ViewEngine.GetInstance().AddWindowUI2("playerLeagueDetail", delegate(object view) {
                            Ui.PlayerLeagueDetail instance = (Ui.PlayerLeagueDetail)view;

                            instance.init();
                        }, () =>{}, () =>{}, true);
                        break;
                    case "VISIT_PLAYER_RankingEvent":
                        object[] visitAttach = outEvent.AttachedData;
                        if (visitAttach != null && visitAttach.Length >= 2)
                        {
                            ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                            nextState = NextStateID.VISIT;
                            VisitPlayerId = (ulong)visitAttach[1];
                            mStateMachine.SwitchTo(StateDone);
                        }
                        break;
                    case "SHOW_RANKING_LEAGUE_RankingEvent":
                        object[] rankAttach = outEvent.AttachedData;
                        if (rankAttach != null && rankAttach.Length >= 2)
                        {
                            // The league id at index 1 selects the league to list from its first
                            // entry.
                            uint leagueId = (uint)rankAttach[1];
                            AnimalMain.Instance.UserData.GetRankingList(leagueId, 0, delegate(Jalsato.Service.Susanoo.Ui.RankRefreshData rankRefreshData)
                            {
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                                if (rankingController == null)
                                {
                                    return;
                                }
                                rankingController.RefreshRankData(rankRefreshData.RankDataArr, rankRefreshData.NumAllRankin, rankRefreshData.NumNowRank, rankRefreshData.IsSelfRankin, rankRefreshData.IsShowSelfRank, rankRefreshData.SelfRankArrNum);
                                isRankDataRespDone = true;
                            });
                            ViewEngine.GetInstance().BlockInteraction("Ranking");
                            mStateMachine.SwitchTo(StateWaitRankDataResp);
                        }
                        break;
                    case "SHOW_OTHER_RANK_RankingEvent":
                        object[] otherRankAttach = outEvent.AttachedData;
                        if (otherRankAttach != null && otherRankAttach.Length >= 2)
                        {
                            // Page numbers start at 1 while the request takes an index from 0, so
                            // page 3 asks for index 2.
                            int pageNum = (int)otherRankAttach[1];
                            AnimalMain.Instance.UserData.GetRankingPagingList(pageNum - 1, delegate(Jalsato.Service.Susanoo.Ui.RankRefreshData rankRefreshData)
                            {
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                                if (rankingController == null)
                                {
                                    return;
                                }
                                rankingController.RefreshRankData(rankRefreshData.RankDataArr, rankRefreshData.NumAllRankin, rankRefreshData.NumNowRank, rankRefreshData.IsSelfRankin, rankRefreshData.IsShowSelfRank, rankRefreshData.SelfRankArrNum);
                                isRankDataRespDone = true;
                            });
                            ViewEngine.GetInstance().BlockInteraction("Ranking");
                            mStateMachine.SwitchTo(StateWaitRankDataResp);
                        }
                        break;
                    case "SHOW_SELF_RANK_RankingEvent":
                        object[] selfRankAttach = outEvent.AttachedData;
                        if (selfRankAttach != null && selfRankAttach.Length >= 3)
                        {
                            uint leagueId = (uint)selfRankAttach[1];
                            int rank = (int)selfRankAttach[2];
                            // The range starts PLAYER_RANK_RANGE_FROM ranks above the player. Rank
                            // 80 gives 80 - 50 - 1 = 29; rank 30 gives -21, which is raised to 0.
                            int fromRank = rank - PLAYER_RANK_RANGE_FROM - 1;//-1 to preserve translation from pageNum to dataNum
                            fromRank = fromRank < 0 ? 0 : fromRank;

                            leagueId = (uint)selfRankAttach[1];
                            AnimalMain.Instance.UserData.GetSelfCenteredRankingList(fromRank, delegate(Jalsato.Service.Susanoo.Ui.RankRefreshData rankRefreshData)
                            {
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                                if (rankingController == null)
                                {
                                    return;
                                }
                                rankingController.RefreshRankData(rankRefreshData.RankDataArr, rankRefreshData.NumAllRankin, rankRefreshData.NumNowRank, rankRefreshData.IsSelfRankin, rankRefreshData.IsShowSelfRank, rankRefreshData.SelfRankArrNum);
                                isRankDataRespDone = true;
                            });
                            ViewEngine.GetInstance().BlockInteraction("Ranking");
                            mStateMachine.SwitchTo(StateWaitRankDataResp);
                        }
                        break;
                    case "SHOW_UNION_RankingEvent":
                        object[] unionAttach = outEvent.AttachedData;
                        if (unionAttach != null && unionAttach.Length >= 2)
                        {
                            // The union detail returns to this state when it closes without a
                            // visit.
                            targetUnionId = (ulong)unionAttach[1];
                            changeStateByUnionDetailClose = StateRanking;
                            mStateMachine.SwitchTo(StateWaitUnionDetail);
                        }
                        break;
                    case "UNION_INVITE_RankingEvent":
                        object[] uInviteAttach = outEvent.AttachedData;

                        if (uInviteAttach != null && uInviteAttach.Length >= 2)
                        {
                            ulong uInviteTargetId = (ulong)uInviteAttach[1];
                            // The invite result is shown as a toast, white on success and red
                            // otherwise, and input stays blocked until the callback sets the flag.
                            isUnionInvitationDone = false;
                            ViewEngine.GetInstance().BlockInteraction("UnionInvite");

                            AnimalMain.Instance.UserData.InviteToUnion(uInviteTargetId, delegate(bool isSuccess, string resultTxt)
                            {
                                Color color = isSuccess ? Color.white : Color.red;
                                Toast.SharedInstance().PopupMessage(resultTxt, color);
                                isUnionInvitationDone = true;
                            });
                            mStateMachine.SwitchTo(StateWaitUnionInviteResp);
                        }
                        break;
                    case "TAB_PRESS_WindowBaseEvent":
                        object[] tabAttach = outEvent.AttachedData;
                        if (tabAttach != null && tabAttach.Length > 0 && ((String)tabAttach[0]).Equals("TAB_PRESS_WindowBaseEvent"))
                        {
                            String tabName = (String)tabAttach[1];

                            // Switching to the union tab waits for both union ranking requests
                            // made when that tab is built.
                            if (tabName.Equals("rankingUnion"))
                            {
                                ViewEngine.GetInstance().BlockInteraction("UnionRanking");
                                mStateMachine.SwitchTo(StateWaitUnionRankingResp);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        //Revenge
        private void StateRevenge()
        {
            // With the realtime connection in use, the pending request is checked for timeout on
            // every tick.
            if(SusanooConstants.USE_RTS_CONNECTION && revengeTimeoutSchedule != 0)
            {
                Rts.SharedInstance().RtsMain.CheckTimeout(revengeTimeoutSchedule, true, false);
            }
            // The response callback may change enemyState at any time, so it is read under the
            // lock. The state waits while it stays Wait, then either starts a revenge battle or
            // returns to the battle log.
            lock (lockObj)
            {
                if (enemyState != Data.EnemyState.Wait)
                {
                    // A target that cannot be invaded clears the stored map, removes the revenge
                    // block and yields back to the battle log.
                    if (!TargetCanInvasion())
                    {
                        BattleTargetPlayerMap = null;
                        UnlockInteractionRevenge();
                        mStateMachine.YieldTo(StateBattleLog);
                        return;
                    }

                    // The revenge battle is set up as an offensive PVP battle in normal play with
                    // revenge mode set.
                    nextState = NextStateID.PVP_BATTLE;
                    IsRevenge = true;
                    BattleInfo = new Battle.Info();
                    BattleInfo.SetModes(Battle.Info.BattleMode.PVP_BATTLE, Battle.Info.PlayMode.NORMAL,
                                                    Battle.Info.AttackMode.OFFENSE, Battle.Info.RevengeMode.REVENGE);
                    // The whole JSON response is passed as the battle's initial data.
                    BattleInfo.initData = BattleTargetPlayerMap;
                    UnlockInteractionRevenge();
                    mStateMachine.SwitchTo(StateDone);
                }
            }
        }
        
        /**
         * TryRevenge is non-blocking, if you want to check the results,
         * check enemyState afterwards
         */
        private void TryRevenge()
        {
            // Input stays blocked until StateRevenge has a result.
            BlockInteractionRevenge();
            
            // Wait must be set before the request is sent, so StateRevenge cannot act on an old
            // result.
            lock (lockObj)
            {
                enemyState = Data.EnemyState.Wait;
            }

            // The callback maps the response to an enemy state. A "code" field other than 0
            // selects Online, HaveShield, UnionMember or Unknown and returns; with code 0 or no
            // code, status 1 means Ready and the JSON is kept as the target's map.
            AnimalMain.Instance.UserData.RequestRevengeBattle(
                Rts.SharedInstance().RtsMain, BattleTargetPlayerId, BattleId, out revengeTimeoutSchedule, delegate(String json)
                {
                    lock (lockObj)
                    {
                        // Parsed and applied under the same lock that the state readers use.
                        JsonData jsonObj = JsonMapper.ToObject(json);
                        if (jsonObj["code"] != null)
                        {
                            uint errorCode = (uint)jsonObj["code"];
                            switch (errorCode)
                            {
                                // Code 0 leaves the switch and goes on to the status check.
                                case 0:
                                    break;
                                // Codes 101 and 102 both map to Online.
                                case 101:
                                case 102:
                                    enemyState = Data.EnemyState.Online;
                                    return;
                                case 103:
                                    enemyState = Data.EnemyState.HaveShield;
                                    return;
                                case 104:
                                    enemyState = Data.EnemyState.UnionMember;
                                    return;
                                default:
                                    enemyState = Data.EnemyState.Unknown;
                                    return;
                            }
                        }

                        // Any status other than 1 is treated as Unknown.
                        if ((int)jsonObj["status"] == 1)
                        {
                            BattleTargetPlayerMap = json;
                            enemyState = Data.EnemyState.Ready;
                        }
                        else
                        {
                            enemyState = Data.EnemyState.Unknown;
                        }
                    }
                });
        }

        /// <summary>
        /// Returns true only for Ready. Each refusing state shows its own red toast; Wait matches
        /// no case and returns false without a toast, and StateRevenge does not call this while the
        /// state is Wait.
        /// </summary>
        private bool TargetCanInvasion()
        {
            bool resultFlg = false;
            String resultTxt = String.Empty;
            lock (lockObj)
            {
                switch (enemyState)
                {
                    case Data.EnemyState.Ready:
                        resultFlg = true;
                        break;
                    case Data.EnemyState.HaveShield:
                        resultTxt = MasterText.GetText(50000004);
                        Toast.SharedInstance().PopupMessage(resultTxt, Color.red);
                        resultFlg = false;
                        break;
                    case Data.EnemyState.Online:
                        resultTxt = MasterText.GetText(50000003);
                        Toast.SharedInstance().PopupMessage(resultTxt, Color.red);
                        resultFlg = false;
                        break;
                    case Data.EnemyState.UnionMember:
                        resultTxt = MasterText.GetText(50000011);
                        Toast.SharedInstance().PopupMessage(resultTxt, Color.red);
                        resultFlg = false;
                        break;
                    case Data.EnemyState.Unknown:
                        resultTxt = MasterText.GetText(50000012);
                        Toast.SharedInstance().PopupMessage(resultTxt, Color.red);
                        resultFlg = false;
                        break;
                }
            }
            return resultFlg;
        }
        
        //Block
        private void BlockInteractionRevenge()
        {
            // Adds the revenge block tag to the view engine.
            ViewEngine.GetInstance().BlockInteraction(BLOCK_REVENGE_TAG);
        }

        /// <summary>
        /// Removes the revenge block tag from the view engine.
        /// </summary>
        private void UnlockInteractionRevenge()
        {
            ViewEngine.GetInstance().UnlockInteraction(BLOCK_REVENGE_TAG);
        }
	
		//Item
        private void StateRuneDetail()
        {
            // Updates the rune information view. Closing removes the window and returns to
            // StateWait; going back reopens the item window on the rune tab.
            itemInformation.Update();
            if (itemInformation.IsDone)
            {
                if (itemInformation.TappedClose)
                {
                    ViewEngine.GetInstance().RemoveUI("windowBase");
                    mStateMachine.SwitchTo(StateWait);
                }
                else
                {
                    ViewEngine.GetInstance().RemoveUI("windowBase");
                    DisplayRuneList("runeList");
                    mStateMachine.SwitchTo(StateRuneList);
                }
            }
        }

        /// <summary>
        /// Rune tab events. Attachment index 0 repeats the event name and index 1 holds the
        /// payload.
        /// </summary>
        private void StateRuneList()
        {
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                object[] attach = outEvent.AttachedData;
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveUI("windowBase");
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "TAB_PRESS_WindowBaseEvent":
                        if (attach != null && attach.Length > 0 && ((String)attach[0]).Equals("TAB_PRESS_WindowBaseEvent"))
                        {
                            String tabName = (String)attach[1];

                            if (tabName.Equals("lordSelectScroll"))
                            {
                                mStateMachine.SwitchTo(StateLordList);
                                return;
                            }
                        }
                        break;
                    case "SELL_RUNELIST":
                        // Selling needs exactly two attachment items and at least one rune. The
                        // prices are summed, for example 100 + 250 + 50 = 400 for three runes, and
                        // the sum replaces "#{Amount}" in the confirmation.
                        if (attach != null && attach.Length == 2 && ((String)attach[0]).Equals("SELL_RUNELIST"))
                        {
                            ListEx<Ui.RuneData> RuneList = (ListEx<Ui.RuneData>)attach[1];
                            if (RuneList.Length > 0)
                            {
                                runePriceSumForSell = 0;
                                foreach (Ui.RuneData rd in RuneList)
                                {
                                    runePriceSumForSell += rd.getRune().SellPrice;
                                }
                                String sellMsg = MasterText.GetText(11000011).Replace("#{Amount}", runePriceSumForSell.ToString());

                                ShowSellRuneConfirmation(sellMsg, RuneList, true);
                                mStateMachine.SwitchTo(StateWaitRuneSell);
                            }
                        }
                        break;
                    case "SHOW_INFO_RUNELIST":
                        if (attach != null && attach.Length > 0 && ((String)attach[0]).Equals("SHOW_INFO_RUNELIST"))
                        {
                            // Opens the rune information for the chosen rune after removing the
                            // list window.
                            Ui.RuneData targetRune = (Ui.RuneData)attach[1];
                            if (targetRune != null)
                            {
                                ViewEngine.GetInstance().RemoveUI("windowBase");
                                itemInformation = new Information();
                                itemInformation.SetStartViewing(Information.StartViewing.RuneInformation, () => { }, () => { }, new object[]{targetRune.getRune()});
                                mStateMachine.SwitchTo(StateRuneDetail);
                            }
                        }
                        break;
                    case "PRESS_STAR_RUNELIST":
                        if (attach != null && attach.Length > 0 && ((String)attach[0]).Equals("PRESS_STAR_RUNELIST"))
                        {
                            Ui.RuneData targetRune = (Ui.RuneData)attach[1];
                            if (targetRune != null)
                            {
                                // Flips the favorite flag in the user data, then redraws that
                                // rune's star if the list view is still open.
                                AnimalMain.Instance.UserData.SetFavoriteRune(targetRune, !targetRune.getIsFavorite());
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.RuneList runeList = uiController.View<Ui.RuneList>();
                                if (runeList == null)
                                {
                                    return;
                                }
                                runeList.setStar(targetRune);
                            }
                        }
                        break;
                    // The plus button opens the shop limited to rune cases.
                    case "PLUS_RUNELIST":
                        mStateMachine.SwitchTo(StateStartShopForRuneCase);
                        ViewEngine.GetInstance().RemoveUI("windowBase");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the sell confirmation. The finished delegate stores the runes and where the sell
        /// began; the other two record the answer that StateWaitRuneSell reads.
        /// </summary>
        private void ShowSellRuneConfirmation(string msg, ListEx<Ui.RuneData> runeList, bool isRuneList)
        {
            isSellRuneConfirmationDone = false;
            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, msg, String.Empty, String.Empty, String.Empty, 0, 0, 0, 0, 0, 0, null, null,
                delegate ()
                {
                    isSellRuneConfirmationDone = true;
                    runeDataList = runeList;
                    isFromRuneList = isRuneList;
                }, delegate ()
                {
                    shouldSellRune = true;
                },delegate ()
                {
                    shouldSellRune = false;
                });
        }
        
        private void StateSerialCode()
        {
            // Keyboard text goes to whichever field opened it, chosen by isTxt1Input.
            if (_keyboard != null && _keyboard.done)
            {
                if (isTxt1Input)
                {
                    serialCodeInput.setInputTxt1(_keyboard.text);
                }
                else
                {
                    serialCodeInput.setInputTxt2(_keyboard.text);
                }
                _keyboard = null;
            }
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("serialCodeInput", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_SerialCodeInputEvent":
                        ViewEngine.GetInstance().RemoveUI("serialCodeInput");
                        mStateMachine.SwitchTo(StateOption);
                        break;
                    // Sends both fields, blocks input under "SerialCode" and waits for the
                    // response.
                    case "SEND_SerialCodeInputEvent":
                        isSerialCodeRespDone = false;
                        SendSerialCode(serialCodeInput.getInputTxt1(), serialCodeInput.getInputTxt2());
                        ViewEngine.GetInstance().BlockInteraction("SerialCode");
                        mStateMachine.SwitchTo(StateWaitSerialCodeResp);
                        break;
                    case "PUSH_TXT_INPUT1_SERIAL_CODE_INPUT_EVENT":
                        isTxt1Input = true;
                        _keyboard = TouchScreenKeyboard.Open(serialCodeInput.getInputTxt1(), TouchScreenKeyboardType.Default, false, false);
                        break;
                    case "PUSH_TXT_INPUT2_SERIAL_CODE_INPUT_EVENT":
                        isTxt1Input = false;
                        _keyboard = TouchScreenKeyboard.Open(serialCodeInput.getInputTxt2(), TouchScreenKeyboardType.Default, false, false);
                        break;
                    default:
                        break;
                }
            }
        }
        
        /// <summary>
        /// The callback only raises isSerialCodeRespDone; the result is read through
        /// GetSerialCodeResult.
        /// </summary>
        private void SendSerialCode(string preffix, string code)
        {
            AnimalMain.Instance.UserData.SendSerialCode(preffix, code, delegate()
            {
                isSerialCodeRespDone = true;
            });
        }
        
        /// <summary>
        /// Only one of the complete or failed views is open; each queue is drained, and either
        /// view's OK or close returns to the option menu.
        /// </summary>
        private void StateSerialCodeResult()
        {
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("serialCodeComplete", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "OK_SerialCodeCompleteEvent":
                    case "CLOSE_SerialCodeCompleteEvent":
                        ViewEngine.GetInstance().RemoveUI("serialCodeComplete");
                        mStateMachine.SwitchTo(StateOption);
                        break;
                    default:
                        break;
                }
            }
            while (ViewEngine.GetInstance().TryPopEvent("serialCodeFailed", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "OK_SerialCodeFailedEvent":
                    case "CLOSE_SerialCodeFailedEvent":
                        ViewEngine.GetInstance().RemoveUI("serialCodeFailed");
                        mStateMachine.SwitchTo(StateOption);
                        break;
                    default:
                        break;
                }
            }
        }
        
        //Shop
        private void StateShop()
        {
            // Waits until ChangeUI has built the shop and stored it in _shop.
            if (_shop == null)
            {
                return;
            }
            // The lord shop is opened once, on the first tick after the shop exists.
            if (_shouldShowLordShopImmediately)
            {
                _shop.changeToLordShop();
                _shouldShowLordShopImmediately = false;
            }
            // Shop updates pause while this flag is set.
            if (_inRuneCaseConfirmation)
            {
                return;
            }
            // The crystal spending flow is updated on every tick the shop runs.
            UpdateCrystalConsumptionAndPurchase();
            // While the crystal shop is open, it takes the tick. When it finishes, the showcase
            // flag is cleared, and the home UI returns unless the crystal shop reported a back
            // press.
            if (_crystalShop != null)
            {
                _crystalShop.Update();
                if (_crystalShop.Done)
                {
                    _shop.isTreasureShowcase = false;
                    if (!_crystalShop.IsBack)
                    {
                        mStateMachine.SwitchTo(StateInitUi);
                    }
                    _crystalShop = null;
                }
            }
            else
            {
                // The showcase creates the crystal shop on the next tick.
                if (_shop.isTreasureShowcase)
                {
                    if (_crystalShop == null)
                    {
                        _crystalShop = new CrystalShop(_shop);
                    }
                }
                else
                {
                    // Reset on each tick so a purchase only uses the id of the item bought in that
                    // event.
                    selectedFieldObjectId = 0;
                    EventInfo outEvent;
                    while (ViewEngine.GetInstance().TryPopEvent("Shop", out outEvent))
                    {
                        switch (outEvent.Name)
                        {
                            // Ignored here.
                            case "BACK_SHOP":
                                break;
                            case "BUY_SHOP":
                                // A purchase always starts a normal placement, not a present.
                                isPresent = false;
                                Ui.Shop uiShop = ViewEngine.GetInstance().GetUIController<Ui.Shop>("Shop");
                                Ui.ItemData itemData = uiShop.getBuyItemData();

                                // A crystal-priced item first opens the spending confirmation and
                                // stops this tick; the normal purchase path runs when the
                                // confirmed buy comes back.
                                if(HandleBuyEventWithCrystal(uiShop, itemData))
                                {
                                    return;
                                }

                                // Field objects either start the lord purchase flow or enter
                                // placement mode; everything else is a rune case or a shield.
                                selectedFieldObjectId = itemData.getId();
                                if (MasterFieldObject.IsFieldObject(selectedFieldObjectId))
                                {
                                    // A lord is bought through ResourceUsage with the
                                    // purchase-lord type, and StateUseResourcesForPurchasedLord
                                    // shows it afterwards.
                                    if (itemData.IsLord())
                                    {
                                        resourceUsage = new ResourceUsage(selectedFieldObjectId, ResourceUsage.ResourceUsageType.PurchaseLord, true);
                                        mStateMachine.SwitchTo(StateUseResourcesForPurchasedLord);
                                    }
                                    else
                                    {
                                        // Any open tap and any earlier temporary object are
                                        // cancelled first, so only the new object is being placed.
                                        if (mMapTap != null)
                                        {
                                            mMapTap.Cancel();
                                            mMapTap = null;
                                            Interaction.Instance.SetCallbacks(Release, LongPress, null, CheckDragMap, null, null);
                                        }
                                        if (temporaryMapObjectId >= 0)
                                        {
                                            CancelConstruct();
                                        }
                                        // The new object is placed near the screen center, and
                                        // StateInitUi sets the floating OK/cancel callbacks for
                                        // it.
                                        PlaceTemporaryObject(GetInitialPosition());
                                        mStateMachine.SwitchTo(StateInitUi);
                                    }
                                }
                                else
                                {
                                    // A rune case is bought only when CanPurchaseRuneCase reports
                                    // NoError. The old and new limits are read before the
                                    // purchase, and the popup shows both values.
                                    if (itemData.IsRuneCase())
                                    {
                                        int amountToBePurhased;
                                        Data.Error error = AnimalMain.Instance.UserData.CanPurchaseRuneCase(out amountToBePurhased);
                                        if (error == Data.Error.NoError)
                                        {
                                            int beforeCount = AnimalMain.Instance.UserData.GetRuneLimitNum(false);
                                            int afterCount = AnimalMain.Instance.UserData.GetRuneLimitNum(true);
                                            AnimalMain.Instance.UserData.PurchaseRuneCase();
                                            string purchaseConfirmed = MasterText.GetText(11000037).Replace("#{Amount1}", beforeCount.ToString()).Replace("#{Amount2}", afterCount.ToString());
                                            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, purchaseConfirmed);
                                        }
                                        mStateMachine.SwitchTo(StateInitUi);
                                    }
                                    else if (itemData.IsShield())
                                    {
                                        // A shield is bought only on NoError. A too-recent
                                        // purchase shows no popup; any other error shows a failure
                                        // popup.
                                        uint leftSeconds;
                                        Data.Error error = AnimalMain.Instance.UserData.CanPurchaseShield(selectedFieldObjectId, out leftSeconds);
                                        if (error == Data.Error.NoError)
                                        {
                                            uint shieldMasterId = MasterFieldObject.GetNameById(selectedFieldObjectId);
                                            string shieldName = MasterText.GetText(shieldMasterId);

                                            AnimalMain.Instance.UserData.PurchaseShield(selectedFieldObjectId);
                                            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, shieldName + MasterText.GetText(160000000));
                                        }
                                        else if (error != Data.Error.NotEnoughTimePassedSinceLastPurchase)
                                        {
                                            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, MasterText.GetText(160000001));
                                        }
                                        mStateMachine.SwitchTo(StateInitUi);
                                        
                                    }
                                }
                                break;
                            // Any other shop event, including close, returns to the home UI.
                            default:
                                    mStateMachine.SwitchTo(StateInitUi);
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Casts a ray from the center of the main camera's view and converts the hit point to a
        /// grid cell; with no hit, the cell (22,22) is used.
        /// </summary>
        private Vector3 GetInitialPosition()
        {
            Camera cam = Camera.main;
            Ray ray = cam.ScreenPointToRay(new Vector2(cam.pixelWidth/2f, cam.pixelHeight/2f));
            RaycastHit hit = new RaycastHit();
            GridPosition gpos = new GridPosition(22,22);
            if (Physics.Raycast(ray, out hit)) {
                GridPosition.GridPositionFromHitPoint(hit.point, out gpos);
            }
            return new Vector3(gpos.x, gpos.y, 0.0f);
        }
        /// <summary>
        /// Places a temporary object for selectedFieldObjectId and enters placement mode. During
        /// the tutorial, the tutorial's target position replaces the requested one.
        /// </summary>
        private void PlaceTemporaryObject(Vector3 position)
        {
            if (TutorialEngine.Instance.IsBusy)
            {
                position = TutorialEngine.Instance.TargetFieldPosition;
            }
            MasterFieldObject.Element element = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(selectedFieldObjectId);
            // The position is moved to the closest cell where the object's size fits. If none
            // exists, the method returns without placing anything and temporaryMapObjectId is left
            // unchanged.
            if (!buildingEngine.FindClosestAvailablePosition(element.Size, ref position))
            {
                ErrorEngine.LogWarning("no position to place");
                return;
            }
            // The engine returns the id of the new temporary object, which later calls use to
            // move, build or remove it.
            temporaryMapObjectId = buildingEngine.AddStaticObject(selectedFieldObjectId, (int) position.x, (int) position.y);
            TutorialEngine.Instance.CurrentFieldObjectId = temporaryMapObjectId;
            buildingEngine.SetViewState(temporaryMapObjectId, SusanooPlugin.ViewState.CursorWithButton);
            // Placement mode drops the tap and long-press callbacks and routes object drags, map
            // drags and taps to the three methods below.
            Interaction.Instance.SetCallbacks(null, null, DraggingMapObject, DraggingMap, null, Tap);
        }
        private void DraggingMapObject(Vector3 position)
        {
            if (TutorialEngine.Instance.IsBusy)
            {
                return;
            }
            // The grab offset from Tap is kept so the object does not jump. With an offset of
            // (0.5,-0.2), a drag to (12,12) moves the object to (12.5,11.8).
            Vector3 targetPosition = position + draggingOffset;
            buildingEngine.MoveObjectToPos(temporaryMapObjectId, targetPosition.x, targetPosition.y);
        }
        /// <summary>
        /// Returns true only when the point is not on the temporary object, and false whenever the
        /// tutorial is busy.
        /// </summary>
        private bool DraggingMap(Vector3 position)
        {
            if (TutorialEngine.Instance.IsBusy)
            {
                return false;
            }
            return buildingEngine.GetIdByPosition(ref position) != temporaryMapObjectId;
        }
        /// <summary>
        /// Records the offset between the object and the touch point. An object at (10,10) touched
        /// at (9.5,10.2) gives (0.5,-0.2).
        /// </summary>
        private void Tap(Vector3 position)
        {
            if (TutorialEngine.Instance.IsBusy)
            {
                return;
            }
            Vector3 targetPosition = buildingEngine.GetPosition(temporaryMapObjectId);
            draggingOffset = targetPosition - position;
        }
        /// <summary>
        /// -1 means that no temporary object is placed; StateInitUi and the shop checks rely on
        /// this value.
        /// </summary>
        private void InitTemporaryMapObjectId()
        {
            temporaryMapObjectId = -1;
        }
        //purchase
        private void UpdateCrystalConsumptionAndPurchase()
        {
            // The flow is updated on each call and released when it reports Done.
            if (_crystalConsumptionAndPurchase != null)
            {
                _crystalConsumptionAndPurchase.Update();
                if (_crystalConsumptionAndPurchase.Done)
                {
                    _crystalConsumptionAndPurchase = null;
                }
            }
        }
        /// <summary>
        /// Returns true when the buy event was taken over by the crystal confirmation. A crystal
        /// item opens it on the first press; the confirm callback sets
        /// _isCrystalConsumptionConfirmed and calls shop._onBuy(). The next call sees the flag,
        /// resets it and returns false, so the normal purchase runs.
        /// </summary>
        private bool HandleBuyEventWithCrystal(Ui.Shop shop, Ui.ItemData item)
        {
            if(item.getType() == "crystal" && !_isCrystalConsumptionConfirmed)
            {
                long balance = AnimalMain.Instance.UserData.GetPlayerCrystal();
                // The shortfall is the price minus the balance, or 0. A price of 300 with a
                // balance of 120 gives 180.
                long lack = (item.getPrice() > balance) ? item.getPrice() - balance : 0;

                String purchase = MasterText.GetText(140001000).Replace("#{Name}", item.getName()).Replace("#{Count}", item.getPrice().ToString());
                String lackText = MasterText.GetText(140001001).Replace("#{Count}", lack.ToString());

                _crystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
                _crystalConsumptionAndPurchase.Init(item.getPrice(), lack, (_) => {
                        // The balance read above is used here, not a new one read when the
                        // callback runs.
                        if (item.getPrice() <= balance)
                        {
                            _isCrystalConsumptionConfirmed = true;
                            shop._onBuy();
                        }
                        else
                        {
                            //要求ゼムを購入するとより足りない時だけこのポップアップが出ます
                            string noCrystalPurchase = MasterText.GetText(140001002).Replace("#{Count}", (item.getPrice() - balance).ToString());
                            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, noCrystalPurchase);
                            if(_crystalConsumptionAndPurchase.IsCrystalShopStarted){mStateMachine.SwitchTo(StateInitUi);}
                        }
                    },
                    purchase,
                    lackText,
                    null,
                    (_) => { if(_crystalConsumptionAndPurchase.IsCrystalShopStarted){mStateMachine.SwitchTo(StateInitUi);} },
                    null,
                    shop
                );
                // Cleared once the flow is set up, so only a confirmation that comes later sets it
                // again.
                _isCrystalConsumptionConfirmed = false;
                return true;
            }
            // Cleared on every other path, so a confirmation is used by exactly one purchase.
            _isCrystalConsumptionConfirmed = false;
            return false;
        }
        /// <summary>
        /// When the crystal shop is done, the shop UI is removed and the screen returns to
        /// StateWait.
        /// </summary>
        private void StateShopForCrystal()
        {
            crystalShop.Update();
            if (crystalShop.Done)
            {
                ViewEngine.GetInstance().RemoveUI("Shop");
                mStateMachine.SwitchTo(StateWait);
            }
        }
        
        /// <summary>
        /// Result of the invitation code. Either the complete or the failed view closes back to the
        /// invite campaign.
        /// </summary>
        private void StateShowIncentiveResult()
        {
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("serialCodeComplete", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "OK_SerialCodeCompleteEvent":
                    case "CLOSE_SerialCodeCompleteEvent":
                        ViewEngine.GetInstance().RemoveUI("serialCodeComplete");
                        mStateMachine.SwitchTo(StateInviteCampaign);
                        break;
                    default:
                        break;
                }
            }
            while (ViewEngine.GetInstance().TryPopEvent("serialCodeFailed", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "OK_SerialCodeFailedEvent":
                    case "CLOSE_SerialCodeFailedEvent":
                        ViewEngine.GetInstance().RemoveUI("serialCodeFailed");
                        mStateMachine.SwitchTo(StateInviteCampaign);
                        break;
                    default:
                        break;
                }
            }
        }

        //Start
        private void StateStart()
        {
            // Three phases: 0 requests the balance query, 1 waits until the query phase is 0, and
            // 2 waits until every field object is initialized. The counter returns to 0 on exit,
            // so a later entry starts the query again.
            if (_gameLibResponse == 0)
            {
                AnimalMain.Instance.UserData.GGLQueryBalance();
                _gameLibResponse = 1;
            }
            else if (_gameLibResponse == 1)
            {
                if (AnimalMain.Instance.UserData.GetGGLQueryBalancePhase() == 0)
                {
                    _gameLibResponse = 2;
                }
            }
            else
            {
                if (buildingEngine != null && buildingEngine.WasInitializedAllFieldObjects())
                {
                    mStateMachine.SwitchTo(StateWaitMapCreation);
                    _gameLibResponse = 0;
                }
            }
        }

        //Map
        private void Release(Vector3 positionInGrid)
        {
            // A tap when the tutorial allows it. The tapped balloon's object wins over the map
            // cell; a negative id means nothing tappable. A found object closes the expansion menu
            // and becomes activeObj for StateWait.
            if (TutorialEngine.Instance.ShouldSkip(Event.MapTap))
            {
                return;
            }
            // A release always ends any long press.
            isLongPress = false;
            if (AnimalMain.Instance.UserData == null)	//この辺のnull判定
            {
                return;
            }
            if (AnimalMain.Instance.UserData.IsMapNull())
            {
                return;
            }
            int targetId;
            if (!MeshBalloon.GetMapObjectIdOfTappedBalloon(out targetId))
            {
                targetId = buildingEngine.GetTappableIdByPosition(ref positionInGrid);
            }
            if (targetId < 0)
            {
                return;
            }
            // Ids without a matching object are ignored.
            MapObject targetObj = AnimalMain.Instance.UserData.FindById(targetId);
            if (targetObj != null)
            {
                if(uiView != null)
                {
                    uiView.closeExpansionMenu();
                }
                activeObj = targetObj;
            }
        }
        
        /// <summary>
        /// Like Release, but the press position is stored as startPos and isLongPress is set, so
        /// the next MapTap starts in long-press mode.
        /// </summary>
        private void LongPress(Vector3 positionInGrid)
        {
            if (TutorialEngine.Instance.IsBusy)
            {
                return;
            }
            int targetId;
            if (!MeshBalloon.GetMapObjectIdOfTappedBalloon(out targetId))
            {
                targetId = buildingEngine.GetTappableIdByPosition(ref positionInGrid);
            }
            if (targetId < 0)
            {
                return;
            }
            isLongPress = true;
            MapObject targetObj = AnimalMain.Instance.UserData.FindById(targetId);
            if (targetObj != null)
            {
                startPos = positionInGrid;
                activeObj = targetObj;
            }
        }

        /// <summary>
        /// Map drags are always allowed in the default interaction.
        /// </summary>
        private bool CheckDragMap(Vector3 positionDrag)
        {
            return true;
        }
        
        /// <summary>
        /// Handed to each new MapTap so that touching the map closes the main UI's expansion menu.
        /// </summary>
        private void OnMapTouch()
        {
            if(uiView != null)
            {
                uiView.closeExpansionMenu();
            }
        }

        //Start Ask Quit Dialog
        private void StateStartAskQuitDialog()
        {
            // Shows the quit confirmation once and moves on at once, so the popup is not opened
            // again on the next tick.
            askQuitDialogCanceled = false;
            // OK quits the application at once; cancel sets the flag that StateWaitAskQuitDialog
            // reads.
            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, MasterText.GetText(110000010), String.Empty, String.Empty, String.Empty, 0, 0, 0, 0, 0, 0, null, null,
                null, delegate()
                {
                    Application.Quit();
                }, delegate()
                {
                    askQuitDialogCanceled = true;
                }, null, false);
            mStateMachine.SwitchTo(StateWaitAskQuitDialog);
        }

        //Start Inquiry
        private void StateStartInquiry()
        {
            // Until both queries report, the countdown is held at 30 and nothing else happens.
            if (!gglQueryXuidDone || !gglQueryUnfinishedOrderDone)
            {
                wait = 30;
                return;
            }
            // The block set by StateHelp is removed once both queries have reported.
            UnlockInteraction();
            // For the next 30 ticks, the web view is shown and enabled before the form is
            // submitted.
            if (wait > 0)
            {
                WebViewEngine.Instance.SetVisibility(true);
                WebViewEngine.Instance.SetEnabled(true);
                --wait;
                return;
            }
            // The form is injected into the information view; while that view is not available,
            // the state stays here and tries again on the next tick.
            if (gglErrorMessage == null)
            {
                LwfCommonInformation commonInformation
                    = ViewEngine.GetInstance().GetCommonInformation();
                if (commonInformation != null)
                {
                    String jsCommand
                    = GetFormJavascript("YOUR_APP_ID", gglXuid, gglUnfinishedOrder);
                    commonInformation.EvaluateJs(jsCommand);
                    mStateMachine.SwitchTo(StateInquiry);
                }
            }
            else
            {
                // Any error message shows a generic failure popup and returns to the option menu.
                string message = MasterText.GetText(60000001);
                ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, message);
                mStateMachine.SwitchTo(StateOption);
            }
        }

        /// <summary>
        /// Starts both payment queries and clears their flags first. Each callback sets its result
        /// and its flag, and a failure is still reported as done, so StateStartInquiry always
        /// continues.
        /// </summary>
        private void QueryDataForInquiryForm()
        {
            gglQueryXuidDone = false;
            gglQueryUnfinishedOrderDone = false;
            Action<QuaviNex.Xuid> onSucceeded0 = (xuid) =>
            {
                gglXuid = xuid;
                gglQueryXuidDone = true;
            };
            // When the xuid query fails, the error is logged and a xuid is built from the user id
            // instead.
            Action<int, string> onFailed0 = (code, message) =>
            {
                ErrorEngine.LogError ("GGL : QueryXuid Failure (" + code + " " + message + ")");
                gglXuid = new QuaviNex.Xuid(AnimalMain.Instance.UserId.ToString(), "YOUR_X_APP_ID");
                gglQueryXuidDone = true;
            };
            QuaviNex.Payment.queryXuid(onSucceeded0, onFailed0);
            Action<QuaviNex.Order> onSucceeded1 = (order) =>
            {
                gglUnfinishedOrder = order;
                gglQueryUnfinishedOrderDone = true;
            };
            // Every failure leaves the order null; code 17000 is the one not logged.
            Action<int, string> onFailed1 = (code, message) =>
            {
                if (code == 17000)
                {
                    // null order
                    gglUnfinishedOrder = null;
                }
                else
                {
                    ErrorEngine.LogError ("GGL : QueryUnfinishedOrder : (" + code + " " + message + ")");
                    gglUnfinishedOrder = null;
                }
                gglQueryUnfinishedOrderDone = true;
            };
            QuaviNex.Payment.queryUnfinishedOrder(onSucceeded1, onFailed1);
        }
        /// <summary>
        /// Makes a value safe inside a single-quoted JavaScript string. Backslashes are doubled
        /// first so the escapes added later are not doubled; a value of a'b becomes a\'b. Null
        /// becomes an empty string.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
        /// <summary>
        /// Builds a script that creates a hidden POST form with six fields (app id, xuid app id,
        /// xuid, receipt, signature and purchase id), submits it and removes it. Every value is
        /// escaped for single quotes.
        /// </summary>
        private string GetFormJavascript(
            string applicationId,
            QuaviNex.Xuid xuid,
            QuaviNex.Order order)
        {
            string appId  = EscapeJsString(applicationId);
            string xAppId = EscapeJsString(xuid.getXAppId());
            string xUid   = EscapeJsString(xuid.getXuid());
            // With no order, the three order fields are sent empty.
            string receipt      = order == null ? string.Empty : EscapeJsString(order.getReceipt());
            string signature    = order == null ? string.Empty : EscapeJsString(order.getSignature());
            string purchaseId   = order == null ? string.Empty : EscapeJsString(order.getPurchaseId());
            string result
                = "function inquiry_form() {" +
                "var form = document.createElement('form'); " +
                "form.method = 'post'; " +
                "form.action = 'https://help.game.example/?action=inquiry_form'; " +
                "parameter = document.createElement('input'); " +
                "parameter.type = 'hidden'; " +
                "parameter.name = 'app_id'; " +
                "parameter.value  = '" + appId + "'; " +
                "form.appendChild(parameter); " +
                "parameter = document.createElement('input'); " +
                "parameter.type = 'hidden'; " +
                "parameter.name = 'x_app_id'; " +
                "parameter.value = '" + xAppId + "'; " +
                "form.appendChild(parameter); " +
                "parameter = document.createElement('input'); " +
                "parameter.type = 'hidden'; " +
                "parameter.name = 'x_uid'; " +
                "parameter.value = '" + xUid + "'; " +
                "form.appendChild(parameter); " +
                "parameter = document.createElement('input'); " +
                "parameter.type = 'hidden'; " +
                "parameter.name = 'receipt'; " +
                "parameter.value = '" + receipt + "'; " +
                "form.appendChild(parameter); " +
                "parameter = document.createElement('input'); " +
                "parameter.type = 'hidden'; " +
                "parameter.name = 'signature'; " +
                "parameter.value = '" + signature + "'; " +
                "form.appendChild(parameter); " +
                "parameter = document.createElement('input'); " +
                "parameter.type = 'hidden'; " +
                "parameter.name = 'purchase_id'; " +
                "parameter.value = '" + purchaseId + "'; " +
                "form.appendChild(parameter); " +
                "document.body.appendChild(form); " +
                "form.submit(); " +
                "document.body.removeChild(form); } " +
                "inquiry_form();";
            return result;
        }

        //Start Shop
        private void StateStartShop()
        {
            // Opens the full shop. _shop is cleared first so StateShop waits for the new
            // controller, and the balance query is refreshed.
            _shop = null;
            AnimalMain.Instance.UserData.GGLQueryBalance();
            ViewEngine.GetInstance().ChangeUI("Shop", delegate(object view)
            {
                Ui.Shop instance = (Ui.Shop)view;
                instance.init(AnimalMain.Instance.UserData.GetShopData(), AnimalMain.Instance.UserData.GetShopPlayerData());
                _shop = instance;
            }, "CLOSE_SHOP");
            mStateMachine.SwitchTo(StateShop);
        }
        /// <summary>
        /// Opens the shop limited to the alchemist item, without a balance query.
        /// </summary>
        private void StateStartShopForAlchemy()
        {
            _shop = null;
            ViewEngine.GetInstance().ChangeUI("Shop", delegate(object view)
            {
                Ui.Shop instance = (Ui.Shop)view;
                instance.initAlchemistOnly(AnimalMain.Instance.UserData.GetShopData(), AnimalMain.Instance.UserData.GetShopPlayerData());
                _shop = instance;
            }, "CLOSE_SHOP");
            mStateMachine.SwitchTo(StateShop);
        }

        /// <summary>
        /// The crystal shop runs on its own without a shop controller.
        /// </summary>
        private void StateStartShopForCrystal()
        {
            crystalShop = new CrystalShop(null);
            mStateMachine.SwitchTo(StateShopForCrystal);
        }

        /// <summary>
        /// Opens the full shop and asks StateShop to switch to the lord shop once the controller
        /// exists.
        /// </summary>
        private void StateStartShopForLord()
        {
            _shop = null;
            AnimalMain.Instance.UserData.GGLQueryBalance();
            ViewEngine.GetInstance().ChangeUI("Shop", delegate(object view)
            {
                Ui.Shop instance = (Ui.Shop)view;
                instance.init(AnimalMain.Instance.UserData.GetShopData(), AnimalMain.Instance.UserData.GetShopPlayerData());
                _shouldShowLordShopImmediately = true;
                _shop = instance;
            }, "CLOSE_SHOP");
            mStateMachine.SwitchTo(StateShop);
        }

        /// <summary>
        /// Opens the shop limited to rune cases.
        /// </summary>
        private void StateStartShopForRuneCase()
        {
            _shop = null;
            ViewEngine.GetInstance().ChangeUI("Shop", delegate(object view)
            {
                Ui.Shop instance = (Ui.Shop)view;
                instance.initRuneCaseOnly(AnimalMain.Instance.UserData.GetShopData(), AnimalMain.Instance.UserData.GetShopPlayerData());
                _shop = instance;
            }, "CLOSE_SHOP");
            mStateMachine.SwitchTo(StateShop);
        }

        /// <summary>
        /// Opens the shop limited to shields.
        /// </summary>
        private void StateStartShopForShield()
        {
            _shop = null;
            ViewEngine.GetInstance().ChangeUI("Shop", delegate(object view)
            {
                Ui.Shop instance = (Ui.Shop)view;
                instance.initShieldOnly(AnimalMain.Instance.UserData.GetShopData(), AnimalMain.Instance.UserData.GetShopPlayerData());
                _shop = instance;
            }, "CLOSE_SHOP");
            mStateMachine.SwitchTo(StateShop);
        }

        //UnionNews
        private void StateUnionNews() {
            // Union notice events. Tab presses use the cached data or fetch and wait; YES and NO
            // pass the attachment to DataApiCall with the answer.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        ClearInfoTabsCacheData();
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "TAB_PRESS_WindowBaseEvent":
                        object[] tabAttach = outEvent.AttachedData;
                        if (tabAttach != null && tabAttach.Length > 0 && ((String)tabAttach[0]).Equals("TAB_PRESS_WindowBaseEvent"))
                        {
                            String tabName = (String)tabAttach[1];

                            // Same cache-or-fetch handling for the two other tabs as in StateNews.
                            if(tabName.Equals("presentBox"))
                            {
                                if(AnimalMain.Instance.UserData.HasPresentDataCache())
                                {
                                    mStateMachine.SwitchTo(StatePresentBox);
                                }
                                else
                                {
                                    isGetAllPresentConfDone = false;
                                    ViewEngine.GetInstance().BlockInteraction("Present");
                                    mStateMachine.SwitchTo(StateWaitGetPresentResp);
                                }
                            }
                            else if(tabName.Equals("notice"))
                            {
                                if(AnimalMain.Instance.UserData.HasNoticeDataCache())
                                {
                                    mStateMachine.SwitchTo(StateNews);
                                }
                                else
                                {
                                    isGetNoticeRespDone = false;
                                    ViewEngine.GetInstance().BlockInteraction("Notice");
                                    mStateMachine.SwitchTo(StateWaitGetNewsResp);
                                }
                            }
                        }
                        break;

                    case "YES_UnionNoticeEvent":
                        object[] yesAttach = outEvent.AttachedData;
                        // Index 0 repeats the event name; DataApiCall checks the length before
                        // reading the rest.
                        if (((String)yesAttach[0]).Equals("YES_UnionNoticeEvent"))
                        {
                            DataApiCall(yesAttach, true);
                        }
                        break;
                    case "NO_UnionNoticeEvent":
                    object[] noAttach = outEvent.AttachedData;
                        if (((String)noAttach[0]).Equals("NO_UnionNoticeEvent"))
                        {
                            DataApiCall(noAttach, false);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Answers a union notice. Index 1 is the notice id and index 2 its type, so at least three
        /// items are needed. An invitation blocks input only when the player has not joined a
        /// union; a join request always blocks. Any other type throws InvalidOperationException.
        /// </summary>
        private void DataApiCall(object[] eventData, bool approve)
        {
            if (eventData != null && eventData.Length >= 3)
            {
                isUnionNoticeRequestDone = false;
                // Convert.ToUInt64 accepts any numeric boxed type here, unlike a direct cast.
                ulong noticeId = System.Convert.ToUInt64(eventData[1]);
                UnionNotification.Type type = (UnionNotification.Type)eventData[2];

                switch (type)
                {
                    case UnionNotification.Type.UnionInvite:
                        if (!AnimalMain.Instance.UserData.PlayerHasJoinedUnion())
                        {
                            ViewEngine.GetInstance().BlockInteraction("UnionNoticeRequest");
                        }
                        ApproveJoinInvitation(noticeId, approve);
                        break;
                    case UnionNotification.Type.UnionJoinRequest:
                        ViewEngine.GetInstance().BlockInteraction("UnionNoticeRequest");
                        ApproveJoinRequest(noticeId, approve);
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected UnionNotification.Type : " + type);
                }
                // StateWaitUnionNewsRequestResult unlocks "UnionNoticeRequest" and redraws once
                // the callback sets the flag.
                mStateMachine.SwitchTo(StateWaitUnionNewsRequestResult);
            }
        }
        /// <summary>
        /// Sends the approval or refusal of a join request. The callback shows the result, redraws
        /// the union notices from the cache and sets isUnionNoticeRequestDone.
        /// </summary>
        private void ApproveJoinRequest(ulong noticeId, bool approve)
        {
            AnimalMain.Instance.UserData.ApproveJoinRequest(noticeId, approve, delegate(bool isSuccess, String resultTxt)
            {
                ToastResult(isSuccess, resultTxt);
                RefreshUnionNoticeItems(AnimalMain.Instance.UserData.GetUnionNoticeListFromCache());
                isUnionNoticeRequestDone = true;
            });
        }
        /// <summary>
        /// Same as ApproveJoinRequest, for an invitation the player received.
        /// </summary>
        private void ApproveJoinInvitation(ulong noticeId, bool approve)
        {
            AnimalMain.Instance.UserData.ApproveJoinInvitation(noticeId, approve, delegate(bool isSuccess, String resultTxt)
            {
                ToastResult(isSuccess, resultTxt);
                RefreshUnionNoticeItems(AnimalMain.Instance.UserData.GetUnionNoticeListFromCache());
                isUnionNoticeRequestDone = true;
            });
        }
        /// <summary>
        /// Shows a white toast on success and a red one otherwise.
        /// </summary>
        private void ToastResult(bool isSuccess, string resultTxt)
        {
            UnityEngine.Color color = isSuccess ? UnityEngine.Color.white : UnityEngine.Color.red;
            Toast.SharedInstance().PopupMessage(resultTxt, color);
        }

        //UnionRanking
        private void StateUnionRanking()
        {
            // Union ranking events, handled like the player ranking but with the union requests.
            // Each request blocks input under "UnionRanking" and waits in
            // StateWaitUnionRankDataResp.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "SHOW_INFO_RankingEvent":
                        ViewEngine.GetInstance().AddWindowUI2("unionLeagueDetail", delegate(object view)
                        {
                            Ui.UnionLeagueDetail instance = (Ui.UnionLeagueDetail)view;
                            instance.init();
                        }, () => { }, () => { }, true);
                        break;
                    case "SHOW_RANKING_LEAGUE_RankingEvent":
                        object[] rankAttach = outEvent.AttachedData;
                        if (rankAttach != null && rankAttach.Length >= 2)
                        {
                            uint leagueId = (uint)rankAttach[1];
                            AnimalMain.Instance.UserData.GetUnionRankingList(leagueId, 0, delegate(Jalsato.Service.Susanoo.Ui.UnionRankRefreshData unionRankRefreshData)
                            {
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                                if (rankingController == null)
                                {
                                    return;
                                }
                                rankingController.RefreshUnionRankData(unionRankRefreshData.IsAggregate, unionRankRefreshData.RankUnionDataArr, unionRankRefreshData.NumUpLine, unionRankRefreshData.NumDownLine, unionRankRefreshData.NumAllRankin, unionRankRefreshData.NumNowRank, unionRankRefreshData.IsSelfRankin, unionRankRefreshData.IsShowSelfRank, unionRankRefreshData.SelfRankArrNum);
                                isUnionRankDataRespDone = true;
                            });
                            ViewEngine.GetInstance().BlockInteraction("UnionRanking");
                            mStateMachine.SwitchTo(StateWaitUnionRankDataResp);
                        }
                        break;
                    case "SHOW_OTHER_RANK_RankingEvent":
                        object[] otherRankAttach = outEvent.AttachedData;
                        if (otherRankAttach != null && otherRankAttach.Length >= 2)
                        {
                            int pageNum = (int)otherRankAttach[1];
                            AnimalMain.Instance.UserData.GetUnionRankingPagingList(pageNum - 1, delegate(Jalsato.Service.Susanoo.Ui.UnionRankRefreshData unionRankRefreshData)
                            {
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                                if (rankingController == null)
                                {
                                    return;
                                }
                                rankingController.RefreshUnionRankData(unionRankRefreshData.IsAggregate, unionRankRefreshData.RankUnionDataArr, unionRankRefreshData.NumUpLine, unionRankRefreshData.NumDownLine, unionRankRefreshData.NumAllRankin, unionRankRefreshData.NumNowRank, unionRankRefreshData.IsSelfRankin, unionRankRefreshData.IsShowSelfRank, unionRankRefreshData.SelfRankArrNum);
                                isUnionRankDataRespDone = true;
                            });
                            ViewEngine.GetInstance().BlockInteraction("UnionRanking");
                            mStateMachine.SwitchTo(StateWaitUnionRankDataResp);
                        }
                        break;
                    case "SHOW_SELF_RANK_RankingEvent":
                        object[] selfRankAttach = outEvent.AttachedData;
                        if (selfRankAttach != null && selfRankAttach.Length >= 3)
                        {
                            uint leagueId = (uint)selfRankAttach[1];
                            int rank = (int)selfRankAttach[2];
                            // Rank 70 gives a first row of 70 - 50 - 1 = 19; results below zero
                            // become 0.
                            int fromRank = rank - UNION_RANK_RANGE_FROM - 1;//-1 to preserve translation from pageNum to dataNum
                            fromRank = fromRank < 0 ? 0 : fromRank;
                            
                            leagueId = (uint)selfRankAttach[1];
                            AnimalMain.Instance.UserData.GetSelfCenteredUnionRankingList(fromRank, delegate(Jalsato.Service.Susanoo.Ui.UnionRankRefreshData unionRankRefreshData)
                            {
                                Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                                if (uiController == null)
                                {
                                    return;
                                }
                                Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                                if (rankingController == null)
                                {
                                    return;
                                }
                                rankingController.RefreshUnionRankData(unionRankRefreshData.IsAggregate, unionRankRefreshData.RankUnionDataArr, unionRankRefreshData.NumUpLine, unionRankRefreshData.NumDownLine, unionRankRefreshData.NumAllRankin, unionRankRefreshData.NumNowRank, unionRankRefreshData.IsSelfRankin, unionRankRefreshData.IsShowSelfRank, unionRankRefreshData.SelfRankArrNum);
                                isUnionRankDataRespDone = true;
                            });
                            ViewEngine.GetInstance().BlockInteraction("UnionRanking");
                            mStateMachine.SwitchTo(StateWaitUnionRankDataResp);
                        }
                        break;
                    case "SHOW_UNION_RankingEvent":
                        object[] unionAttach = outEvent.AttachedData;
                        if (unionAttach != null && unionAttach.Length >= 2)
                        {
                            targetUnionId = (ulong)unionAttach[1];
                            changeStateByUnionDetailClose = StateUnionRanking;
                            mStateMachine.SwitchTo(StateWaitUnionDetail);
                        }
                        break;
                    case "TAB_PRESS_WindowBaseEvent":
                        object[] tabAttach = outEvent.AttachedData;
                        if (tabAttach != null && tabAttach.Length > 0 && ((String)tabAttach[0]).Equals("TAB_PRESS_WindowBaseEvent"))
                        {
                            String tabName = (String)tabAttach[1];

                            // Switching back to the player tab waits for both player ranking
                            // requests made when that tab is built.
                            if (tabName.Equals("rankingPlayer"))
                            {
                                isGetPlayerRankingDone = false;
                                ViewEngine.GetInstance().BlockInteraction("Ranking");
                                mStateMachine.SwitchTo(StateWaitRankingResp);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        //UseResources
        private void StateUseResourcesForPurchasedBuilding()
        {
            // Runs the purchase confirmation until it is done or cancelled. A completed purchase
            // builds the object; anything else removes the temporary object. The home UI is
            // rebuilt in both cases.
            resourceUsage.Update();
            if (resourceUsage.IsDone || resourceUsage.IsCanceled)
            {
                floatingPressOK = false;
                if (resourceUsage.PurchaseCompletion)
                {
                    ConstructBuilding();
                }
                else
                {
                    CancelConstruct();
                }
                resourceUsage = null;
                mStateMachine.SwitchTo(StateInitUi);
            }
        }
        
        /// <summary>
        /// Runs the lord purchase. A cancelled purchase returns to the home UI; a finished one
        /// shows the lord release dialog with its name and type.
        /// </summary>
        private void StateUseResourcesForPurchasedLord()
        {
            resourceUsage.Update();
            // The result is checked only once IsDone is true, and a cancel is read from IsCanceled
            // at that point.
            if (resourceUsage.IsDone)
            {
                if (resourceUsage.IsCanceled)
                {
                    resourceUsage = null;
                    mStateMachine.SwitchTo(StateInitUi);
                    return;
                }
                MasterFieldObject.Element masterFildObjectElement = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(selectedFieldObjectId);
                String lordName = masterFildObjectElement.NameLwf;
                String lordType = String.Empty;
                // The specific type maps 1 to "wizard", 2 to "warrior" and 3 to "guardian"; any
                // other value leaves the type empty.
                switch (masterFildObjectElement.TypeSpecific)
                {
                case 2:
                    lordType = "warrior";
                    break;
                case 3:
                    lordType = "guardian";
                    break;
                case 1:
                    lordType = "wizard";
                    break;
                default:
                    break;
                }

                ViewEngine.GetInstance().AddUI("LordReleaseDialog", delegate(object view)
                {
                    Ui.LordReleaseDialog instance = (Ui.LordReleaseDialog)view;
                    instance.init(lordName, lordType, true, false);
                    SusanooSoundEngine.GetInstance().Play(16218002u);
                    SusanooSoundEngine.GetInstance().Play(438002u);
                });
                mStateMachine.SwitchTo(StateDisplayPurchasedLord);
            }
        }

        //Wait
        private void StateWait()
        {
            // The idle home state. Each tick it sends the tutorial event, runs the union chat and
            // updates the engine before anything else. A pending tutorial battle leaves the screen
            // at once.
            TutorialEngine.Instance.Event (Event.BuildingStarted);
			// Only this state keeps the union chat running; the other states end it before
			// leaving.
			InitializeAndUpdateUnionChat();
            if (buildingEngine != null)
            {
                buildingEngine.Update();
            }
            // When the tutorial asks for a battle, the screen leaves before any UI event is read.
            if (AnimalMain.Instance.UserData.Tutorial.ShouldGoBattle) {
                nextState = NextStateID.TUTORIAL_BATTLE;
                mStateMachine.SwitchTo (StateDone);
                return;
            }
            EventInfo outEvent;
            // Main UI events. Cases that return stop the tick, so later events, the map tap and
            // the placement OK wait for the next tick; cases that break keep reading the queue.
            while (ViewEngine.GetInstance().TryPopEvent("Ui", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "ASK_QUIT":
                        mStateMachine.SwitchTo(StateStartAskQuitDialog);
                        break;
                    // Opening or closing the expansion menu cancels any open map tap and restores
                    // the default callbacks.
                    case "EXPANSION_OPEN":
                        if (mMapTap != null)
                        {
                            mMapTap.Cancel();
                            mMapTap = null;
                            Interaction.Instance.SetCallbacks(Release, LongPress, null, CheckDragMap, null, null);
                        }
                        return;
                    case "EXPANSION_CLOSE":
                        if (mMapTap != null)
                        {
                            mMapTap.Cancel();
                            mMapTap = null;
                            Interaction.Instance.SetCallbacks(Release, LongPress, null, CheckDragMap, null, null);
                        }
                        return;
                    case "SHOW_WINDOW_BATTLE":
                        // The battle map is refused when runes are over capacity or no unit can
                        // fight; otherwise the union chat and any map tap are ended first.
                        if (AnimalMain.Instance.UserData.HasMoreRuneThanCapacity())
                        {
                            MoveToRuneLimitState();
                        }
                        else
                        {
                            if (AnimalMain.Instance.UserData.HasAnyUnitToBattle())
                            {
								FinishUnionChat();
                                if (mMapTap != null)
                                {
                                    mMapTap.Cancel();
                                    mMapTap = null;
                                }
                                mStateMachine.SwitchTo(StateBattleMap);
                            }
                            else
                            {
                                Toast.SharedInstance().PopupMessage(MasterText.GetText(50000005u), Color.red);
                            }
                            return;
                        }
                        break;
                    // A chat lobby invitation is in attachment index 1 and the array must have
                    // exactly two items. The lobby opens only if its stage is unlocked for the
                    // player.
                    case "SHOW_WINDOW_MULTIPLAY_LOBBY":
                        if (AnimalMain.Instance.UserData.HasAnyUnitToBattle())
                        {
                            object[] attach = outEvent.AttachedData;
                            // The lobby parameters are stored before the unlock check, and
                            // StateMultiplayLobby reads them.
                            if (attach != null && attach.Length == 2)
                            {
                                Data.ChatData.LobbyInvitation invitation = attach[1] as Data.ChatData.LobbyInvitation;
                                multiplayLobbyId = invitation.lobby_id;
                                multiplayStageId = invitation.master_world_field_id;
                                multiplayHost = invitation.host;
                                if (AnimalMain.Instance.UserData.IsFieldUnlocked(multiplayStageId))
                                {
                                    FinishUnionChat();
                                    if (mMapTap != null)
                                    {
                                        mMapTap.Cancel();
                                        mMapTap = null;
                                    }
                                    mStateMachine.SwitchTo(StateMultiplayLobby);
                                }
                                else
                                {
                                    String message = MasterText.GetText(11100008u);
                                    Toast.SharedInstance().PopupMessage(message, Color.red);
                                }
                            }
                        }
                        else
                        {
                            Toast.SharedInstance().PopupMessage(MasterText.GetText(50000005u), Color.red);
                        }
                        return;
                    // The shop hides the building menu rather than cancelling the tap, and sends
                    // the tutorial's shop event.
                    case "SHOW_WINDOW_SHOP":
                        FinishUnionChat();
                        if (mMapTap != null)
                        {
                            mMapTap.HideBuildingMenu();
                        }
                        TutorialEngine.Instance.Event(Event.StartShop);
                        mStateMachine.SwitchTo(StateStartShop);
                        return;
                    case "SHOW_WINDOW_BUILDER":
                        FinishUnionChat();
                        if (mMapTap != null)
                        {
                            mMapTap.HideBuildingMenu();
                        }
                        mStateMachine.SwitchTo(StateStartShopForAlchemy);
                        break;
                    case "SHOW_WINDOW_SHIELD":
                        FinishUnionChat();
                        if (mMapTap != null)
                        {
                            mMapTap.HideBuildingMenu();
                        }
                        mStateMachine.SwitchTo(StateStartShopForShield);
                        break;
                    case "SHOW_WINDOW_GEM":
                        FinishUnionChat();
                        mStateMachine.SwitchTo(StateStartShopForCrystal);
                        break;
                    case "SHOW_WINDOW_OPTION":
                        ShowOptionMenu();
                        mStateMachine.SwitchTo(StateOption);
                        break;
                    // Fetches the friend list without using the cache and blocks input under
                    // "Friends" until StateWaitFriendsResp sees the reply.
                    case "SHOW_WINDOW_FRIEND":
                        ViewEngine.GetInstance().BlockInteraction("Friends");
                        isFriendRespDone = false;
                        bool isReceheFriend = false;
                        AnimalMain.Instance.UserData.FacebookGetFriends(isReceheFriend, delegate(bool success, string error)
                        {
                            isFriendRespDone = true;
                            friendRespError = success ? null : error;
                        });
                        mStateMachine.SwitchTo(StateWaitFriendsResp);
                        break;
                    // Opens the information window with the current badge counts and waits for the
                    // notice list; the tab build marks the notice data as done when it is cached.
                    case "SHOW_WINDOW_INFO":
                        int noticeBadge, presentBadge, unionNoticeBadge;
                        AnimalMain.Instance.UserData.GetNewBadgeNumForTab(out noticeBadge, out presentBadge, out unionNoticeBadge);
                        DisplayInfo(noticeBadge, presentBadge, unionNoticeBadge);
                        ViewEngine.GetInstance().BlockInteraction("Notice");
                        mStateMachine.SwitchTo(StateWaitGetNewsResp);
                        break;
                    case "SHOW_WINDOW_MISSION":
                        missionStateMachine = new Mission();
                        mStateMachine.SwitchTo(StateWaitMission);
                        break;
                    // A league change is shown first; the ranking opens after that window closes.
                    case "SHOW_WINDOW_RANKING":
                        if (CheckLeagueUpDown())
                        {
                            mStateMachine.SwitchTo(StateWaitLeagueUpDown);
                        }
                        else
                        {
                            DisplayRanking();
                            ViewEngine.GetInstance().BlockInteraction("Ranking");
                            mStateMachine.SwitchTo(StateWaitRankingResp);
                        }
                        return;
                    case "SHOW_WINDOW_BATTLELOG":
                        ShowBattleLog(false, AnimalMain.Instance.UserData.GetBattleLogNewNum());
                        mStateMachine.SwitchTo(StateBattleLog);
                        return;
                    case "SHOW_WINDOW_ITEM":
                        DisplayRuneList();
                        mStateMachine.SwitchTo(StateRuneList);
                        break;
                    default:
                        break;
                }
            }
            // A picked object becomes a new map tap unless the tutorial skips it; startPos and
            // isLongPress come from the last LongPress and Release calls.
            if (activeObj != null && !TutorialEngine.Instance.ShouldSkip (Event.MapTap, activeObj.id)) {
                TutorialEngine.Instance.Event (Event.MapTap, activeObj.id);
                mMapTap = new MapTap (buildingEngine, startPos, OnMapTouch, isLongPress);
                mMapTap.SetActiveObject (activeObj);
                activeObj = null;
            }
            // When the tap finishes, the default callbacks return, and a tap that picked a player
            // starts a visit.
            if (mMapTap != null) {
                mMapTap.Update ();
                if (mMapTap.IsDone) {
                    Interaction.Instance.SetCallbacks (Release, LongPress, null, CheckDragMap, null, null);
                    if (mMapTap.hasTargetPlayerId ()) {
                        StartVisit (mMapTap.targetPlayerId);
                    }
                    mMapTap = null;
                }
            }
            // A confirmed present is built at once; a confirmed purchase yields to the resource
            // state, which builds or cancels it.
            if (floatingPressOK)
            {
                if (isPresent)
                {
                    ConstructBuilding();
                    floatingPressOK = false;
                    mStateMachine.SwitchTo(StateInitUi);
                }
                else
                {
                    mStateMachine.YieldTo(StateUseResourcesForPurchasedBuilding);
                }
            }
            else
            {
                floatingPressOK = false;
            }
        }

        /// <summary>
        /// Public way to leave for another player's base; it sets the visit target and starts the
        /// exit transition.
        /// </summary>
        public void StartVisit(ulong playerId)
        {
            nextState = NextStateID.VISIT;
            VisitPlayerId = playerId;
            mStateMachine.SwitchTo(StateDone);
        }

        /// <summary>
        /// Opens a plain window; when it closes, any open map tap rechecks its target.
        /// </summary>
        private void ShowWindow(string name)
        {
            ViewEngine.GetInstance().AddWindowUI(name, delegate(object view)
            {
            }, delegate()
            {
                if (mMapTap != null)
                {
                    mMapTap.ReCheckTarget();
                }
            });
        }

        /// <summary>
        /// Opens the item window with a rune tab and a lord tab, starting on activeTabName.
        /// Building either tab marks its items as read and refreshes the notification counts.
        /// </summary>
        private void DisplayRuneList(string activeTabName = "runeList")
        {
            Dictionary<string, ViewEngine.TabParams> tabsParamDic = new Dictionary<string, ViewEngine.TabParams>();
            
            var tabParams = new ViewEngine.TabParams();
            int runeBadgeNum;
            int lordBadgeNum;
            // The badge counts are read before the tabs are built, because building them marks the
            // items as read.
            AnimalMain.Instance.UserData.GetNewBadgeNumForItemsTab(out runeBadgeNum, out lordBadgeNum);

            tabParams.LwfFileName = "runeList";
            tabParams.Func =  delegate(object view)
            {
                //ルーンは獲得した瞬間通知し、リストを開くと既読にする
                ListEx<Ui.RuneData> runeData = AnimalMain.Instance.UserData.GetRuneData();
                AnimalMain.Instance.UserData.MarkAllRuneAsRead();
                AnimalMain.Instance.UserData.UpdateNumberOfNotification();

                int runeCapaCnt = runeData.Length;
                int runeAllCapaCnt = AnimalMain.Instance.UserData.GetRuneLimitNum(false);
                Ui.RuneList instance = (Ui.RuneList)view;
                instance.init(runeData, runeCapaCnt, runeAllCapaCnt);
            };
            tabParams.badgeNum = runeBadgeNum;
            tabsParamDic.Add("runeList", tabParams);

            // The fields are then set for the lord tab and added under "lordSelectScroll".
            tabParams.LwfFileName = "lordSelectScroll";
            tabParams.Func =  delegate(object view)
            {
                //ロードは獲得した瞬間と既読が同時 どちらもリストを開くと発生
                ListEx<Ui.LordSelectData> lordInfo = AnimalMain.Instance.UserData.GetLordsInfo(null);
                AnimalMain.Instance.UserData.MarkAllLordAsRead();
                AnimalMain.Instance.UserData.UpdateNumberOfNotification();

                Ui.LordSelectScroll instance = (Ui.LordSelectScroll)view;
                instance.init(lordInfo, false, true);
            };
            tabParams.badgeNum = lordBadgeNum;
            tabsParamDic.Add("lordSelectScroll", tabParams);
			
            ViewEngine.GetInstance().AddWindowUITabs(tabsParamDic, activeTabName, null, null, false, true);
        }

        /// <summary>
        /// Opens the detail of one of the player's runes with the rest of the list. It returns
        /// false without opening anything when the rune lookup fails.
        /// </summary>
        public bool DisplayRuneDetail(ulong playerRuneId, Action backButtonAction = null)
        {
            ListEx<Ui.RuneData> runeList;
            Ui.RuneData runeOnDisplay = null;
            Data.Error result = AnimalMain.Instance.UserData.GetPlayerRune(playerRuneId, out runeList, out runeOnDisplay);
            if (result != Data.Error.NoError)
            {
                return false;
            }
            ViewEngine.GetInstance().AddWindowUI("runeDetail", delegate(object view)
            {
                Ui.RuneDetail instance = (Ui.RuneDetail)view;
                instance.init(runeOnDisplay, runeList, false);
            }, null, backButtonAction, true);
            return true;
        }

        /// <summary>
        /// Refreshes the information window's tab badges in the order notice, present, union notice
        /// and union ranking; the union ranking badge is always 0 here. Nothing happens when the
        /// window is closed.
        /// </summary>
        public void RefreshInfoBadge()
        {
            Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
            if (uiController == null)
            {
                return;
            }

            int noticeBadge, presentBadge, unionNoticeBadge;
            int unionRankingBadgeNum = 0;
            AnimalMain.Instance.UserData.GetNewBadgeNumForTab(out noticeBadge, out presentBadge, out unionNoticeBadge);

            List<int> infoTabBadgeNum = new List<int>();
            infoTabBadgeNum.Add(noticeBadge);
            infoTabBadgeNum.Add(presentBadge);
            infoTabBadgeNum.Add(unionNoticeBadge);
            infoTabBadgeNum.Add(unionRankingBadgeNum);

            uiController.setTabNewNum(infoTabBadgeNum);
        }

        /// <summary>
        /// Opens the information window on the notice tab. Each tab uses its cached list when
        /// present; otherwise it shows an empty list with a warning and fetches, and the fetch
        /// callback marks the data as opened, updates the counts and refreshes the badges.
        /// </summary>
        public void DisplayInfo(int noticeBadge, int presentBadge, int unionNoticeBadge)
        {
            Dictionary<string, ViewEngine.TabParams> infoTabsParamDic = new Dictionary<string, ViewEngine.TabParams>();
            var infoTabParams = new ViewEngine.TabParams();

            // Cleared before the window opens; StateWaitGetNewsResp waits until the notice tab's
            // cache or fetch sets it.
            isGetNoticeRespDone = false;
            infoTabParams.LwfFileName = "notice";
            infoTabParams.Func = delegate(object view)
            {
                Ui.Notice instance = (Ui.Notice)view;

                ListEx<Ui.NoticeData> noticeList;
                bool displayWarning;

                // With cached notices, the flag is set at once, so the wait state continues on its
                // next tick.
                if(AnimalMain.Instance.UserData.HasNoticeDataCache())
                {
                    noticeList = AnimalMain.Instance.UserData.GetNoticeListFromCache();
                    isGetNoticeRespDone = true;
                    displayWarning = false;
            }
                else
                {
                    noticeList = new ListEx<Ui.NoticeData>();
                    displayWarning = true;
                    isGetNoticeRespDone = false;
                    //リクエスト先と開いた時間を記録
                    AnimalMain.Instance.UserData.GetNoticeList(delegate()
                    {
                        isGetNoticeRespDone = true;
                        AnimalMain.Instance.UserData.OpenedNotification();
                        AnimalMain.Instance.UserData.UpdateNumberOfNotification();
                        RefreshInfoBadge();
                    });
                }

                instance.init(noticeList, displayWarning);
            };
            infoTabParams.badgeNum = noticeBadge;
            infoTabsParamDic.Add("notice", infoTabParams);

            // The fields are then set for the present tab and added under "presentBox".
            infoTabParams.LwfFileName = "presentBox";
            infoTabParams.Func = delegate(object view)
            {
                Ui.PresentBox instance = (Ui.PresentBox)view;

                ListEx<PresentData> presentList;
                bool displayWarning;

                if (AnimalMain.Instance.UserData.HasPresentDataCache())
                {
                    presentList = AnimalMain.Instance.UserData.GetPresentListFromCache();
                    displayWarning = false;
                }
                else
                {
                    presentList = new ListEx<PresentData>();
                    displayWarning = true;
                    // The present callback sets isGetPresentResponseDone, which
                    // StateWaitGetPresentResp reads.
                    AnimalMain.Instance.UserData.GetPresentList(delegate()
                    {
                        isGetPresentResponseDone = true;
                        AnimalMain.Instance.UserData.OpenedPresent();
                        AnimalMain.Instance.UserData.UpdateNumberOfNotification();
                        RefreshInfoBadge();
                    });
                }

                instance.init(presentList, displayWarning);
            };
            infoTabParams.badgeNum = presentBadge;
            infoTabsParamDic.Add("presentBox", infoTabParams);

            // The fields are then set for the union notice tab and added under "unionNotice".
            infoTabParams.LwfFileName = "unionNotice";
            infoTabParams.Func = delegate(object view)
            {
                Ui.UnionNotice instance = (Ui.UnionNotice)view;

                ListEx<Ui.UnionNoticeData> unionNoticeList;
                bool displayWarning;

                if (AnimalMain.Instance.UserData.HasUnionNoticeDataCache())
                {
                    unionNoticeList = AnimalMain.Instance.UserData.GetUnionNoticeListFromCache();
                    displayWarning = false;
                }
                else
                {
                    unionNoticeList = new ListEx<Ui.UnionNoticeData>();
                    displayWarning = true;
                    AnimalMain.Instance.UserData.GetUnionNoticeList(delegate()
                    {
                        isGetUnionNoticeRespDone = true;
                        AnimalMain.Instance.UserData.OpenedUnionNotification();
                        AnimalMain.Instance.UserData.UpdateNumberOfNotification();
                        RefreshInfoBadge();
                    });
                }

                instance.init(unionNoticeList, displayWarning);
            };
            infoTabParams.badgeNum = unionNoticeBadge;
            infoTabsParamDic.Add("unionNotice", infoTabParams);

			ViewEngine.GetInstance().AddWindowUITabs(infoTabsParamDic, "notice", null, null, false, true);
        }

        /// <summary>
        /// Opens the ranking window on activeTab. Building the player tab starts the league and
        /// ranking requests, whose flags StateWaitRankingResp needs; building the union tab does
        /// the same for StateWaitUnionRankingResp.
        /// </summary>
        public void DisplayRanking(string activeTab = "rankingPlayer")
        {
            Dictionary<string, ViewEngine.TabParams> rankingTabsParamDic = new Dictionary<string, ViewEngine.TabParams>();
            var rankingTabParams = new ViewEngine.TabParams();

            rankingTabParams.LwfFileName = "ranking";
            rankingTabParams.Func = delegate(object view)
            {
                // Both flags are cleared when the tab is built, so the wait state sees only the
                // results of these requests.
                isGetPlayerLeagueDone = false;
                isGetPlayerRankingDone = false;

                Ui.Ranking ranking = (Ui.Ranking)view;
                int leagueIndex;
                ListEx<Ui.LeagueData> leaguelist;
                bool leftScroll;
                bool rightScroll;
                // The view is filled first from the stored league data, then refreshed when the
                // two requests return.
                bool alreadyInitialized = AnimalMain.Instance.UserData.GetRankingData(out leaguelist, out leagueIndex, out leftScroll, out rightScroll);

                ranking.init(leaguelist, leagueIndex, leftScroll, rightScroll);

                AnimalMain.Instance.UserData.GetMyLeague(delegate(MyLeagueData myLeague)
                {
                    Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                    if (uiController == null)
                    {
                        return;
                    }
                    Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                    if (rankingController == null)
                    {
                        return;
                    }
                    if (myLeague != null)
                    {
                        rankingController.SelfRankNum = myLeague.RankNum;
                    }
                    isGetPlayerLeagueDone = true;
                });
                // The list for the player's current league is requested from its first entry.
                uint leagueId = AnimalMain.Instance.UserData.GetCurrentLeague();
                AnimalMain.Instance.UserData.GetRankingList(leagueId, 0, delegate(Jalsato.Service.Susanoo.Ui.RankRefreshData rankRefreshData)
                {
                    Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                    if (uiController == null)
                    {
                        return;
                    }
                    Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                    if (rankingController == null)
                    {
                        return;
                    }
                    // The callback checks that the window still has a ranking view, then refreshes
                    // the view captured when the tab was built.
                    ranking.RefreshRankData(rankRefreshData.RankDataArr, rankRefreshData.NumAllRankin, rankRefreshData.NumNowRank, rankRefreshData.IsSelfRankin, rankRefreshData.IsShowSelfRank, rankRefreshData.SelfRankArrNum);
                    isGetPlayerRankingDone = true;
                });
            };
            rankingTabsParamDic.Add("rankingPlayer", rankingTabParams);

            rankingTabParams.LwfFileName = "ranking";
            // The fields are then set for the union tab and added under "rankingUnion".
            rankingTabParams.Func = delegate(object view)
            {
                isGetUnionLeagueDone = false;
                isGetUnionRankingDone = false;

                Ui.Ranking unionRanking = (Ui.Ranking)view;
                int leagueIndex;
                ListEx<Ui.UnionLeagueData> unionLeagueList;
                Ui.TopUnionLeagueData topUnionLeagueData;
                bool isUnionInitialized;
                bool alreadyInitialized = AnimalMain.Instance.UserData.GetUnionRankingData(out unionLeagueList, out topUnionLeagueData, out leagueIndex, out isUnionInitialized);

                unionRanking.initUnion(unionLeagueList, topUnionLeagueData, leagueIndex, isUnionInitialized);

                AnimalMain.Instance.UserData.GetMyUnionLeague(delegate(MyUnionLeagueData myUnionLeague)
                {
                    Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                    if (uiController == null)
                    {
                        return;
                    }
                    Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                    if (rankingController == null)
                    {
                        return;
                    }
                    if (myUnionLeague != null)
                    {
                        rankingController.SelfUnionRankNum = myUnionLeague.RankNum;
                    }
                    isGetUnionLeagueDone = true;
                });
                // The union list is requested with the league index cast to a league id.
                AnimalMain.Instance.UserData.GetUnionRankingList((uint)leagueIndex, 0, delegate(Jalsato.Service.Susanoo.Ui.UnionRankRefreshData unionRankRefreshData)
                {
                    Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                    if (uiController == null)
                    {
                        return;
                    }
                    Ui.Ranking rankingController = uiController.View<Ui.Ranking>();
                    if (rankingController == null)
                    {
                        return;
                    }
                    unionRanking.RefreshUnionRankData(unionRankRefreshData.IsAggregate, unionRankRefreshData.RankUnionDataArr, unionRankRefreshData.NumUpLine, unionRankRefreshData.NumDownLine, unionRankRefreshData.NumAllRankin, unionRankRefreshData.NumNowRank, unionRankRefreshData.IsSelfRankin, unionRankRefreshData.IsShowSelfRank, unionRankRefreshData.SelfRankArrNum);
                    isGetUnionRankingDone = true;
                });
            };
            rankingTabsParamDic.Add("rankingUnion", rankingTabParams);

            ViewEngine.GetInstance().AddWindowUITabs(rankingTabsParamDic, activeTab, null, null, false, true);
        }

        /// <summary>
        /// Redraws the present box with the given list and no warning; nothing happens when the
        /// window or the view is gone.
        /// </summary>
        public void RefreshPresentBoxItems(ListEx<PresentData> presentList)
        {
            Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
            if (uiController == null)
            {
                return;
            }
            Ui.PresentBox presentBoxController = uiController.View<Ui.PresentBox>();
            if (presentBoxController == null)
            {
                return;
            }
            presentBoxController.init(presentList, false);
        }

        /// <summary>
        /// Redraws the notice list with no warning when the window and the notice view are open.
        /// </summary>
        public void RefreshNoticeItems(ListEx<Ui.NoticeData> noticeList)
        {
            Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
            if (uiController == null)
            {
                return;
            }
            Ui.Notice noticeController = uiController.View<Ui.Notice>();
            if (noticeController == null)
            {
                return;
            }
            noticeController.init(noticeList, false);
        }

        /// <summary>
        /// Redraws the union notice list with no warning when the window and the view are open.
        /// </summary>
        public void RefreshUnionNoticeItems(ListEx<Ui.UnionNoticeData> unionNoticeList)
        {
            Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
            if (uiController == null)
            {
                return;
            }
            Ui.UnionNotice uController = uiController.View<Ui.UnionNotice>();
            if (uController == null)
            {
                return;
            }
            uController.init(unionNoticeList, false);
        }

        /// <summary>
        /// Clears all three tab caches so the next opening of the information window fetches fresh
        /// data.
        /// </summary>
        private void ClearInfoTabsCacheData()
        {
            AnimalMain.Instance.UserData.ClearPresentDataCache();
            AnimalMain.Instance.UserData.ClearNoticeDataCache();
            AnimalMain.Instance.UserData.ClearUnionNoticeDataCache();
        }


        /// <summary>
        /// Opens the friend list from the cached friends and banner. Union invites are offered only
        /// to a player whose role is Leader or Elder.
        /// </summary>
        private void DisplayFriends()
        {
            ListEx<Ui.FriendListUserData> friendsData;
            string bannerName;
            AnimalMain.Instance.UserData.GetFriendListFromCache(out friendsData, out bannerName);

            ViewEngine.GetInstance().AddWindowUI("friendList", delegate(object view)
            {
                Ui.FriendList friendList = (Ui.FriendList)view;
                ServerAPI.Union.Member.Role userUnionRole = AnimalMain.Instance.UserData.GetPlayerUnionRole();
                ulong unionId = AnimalMain.Instance.UserData.GetPlayerUnionId();
                
                bool canInviteToUnion = false;
                if(userUnionRole == Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Leader
                    || userUnionRole == Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Elder)
                {
                    canInviteToUnion = true;
                }

                friendList.init(friendsData, bannerName, unionId, canInviteToUnion);
            });
        }

        /// <summary>
        /// Chooses the rune-limit text by whether the rune capacity can still be expanded, opens
        /// the dialog and waits in StateWaitRuneLimit.
        /// </summary>
        private void MoveToRuneLimitState()
        {
            bool runeResidentialExpansionExists;
            string msg;
            if (AnimalMain.Instance.UserData.CanExpandRuneCapacity())
            {
                msg = MasterText.GetText(120000007);
                runeResidentialExpansionExists = true;
            }
            else
            {
                msg = MasterText.GetText(120000008);
                runeResidentialExpansionExists = false;
            }
            ShowRuneLimit(runeResidentialExpansionExists, msg);
            mStateMachine.SwitchTo(StateWaitRuneLimit);
        }

        //Announcement
        private void StateWaitAnnouncement()
        {
            // When an announcement closes, the next pending one loads in the same view; the view
            // closes and the home UI returns only when none are left.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent(COMMON_INFORMATION_UI_NAME, out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "ClosePress":
                    case "EscapePress":
                        String nextUrl;
                        if (AnimalMain.Instance.UserData.TryPopAnnouncement(out nextUrl))
                        {
                            ViewEngine.GetInstance().GetCommonInformation().LoadNextUrl(nextUrl);
                        }
                        else
                        {
                            ViewEngine.GetInstance().RemoveView(COMMON_INFORMATION_UI_NAME);
                            mStateMachine.SwitchTo(StateInitUi);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Cancel goes back to StateWait; OK quits inside the popup callback, so no state change is
        /// needed for it.
        /// </summary>
        private void StateWaitAskQuitDialog()
        {
            if (askQuitDialogCanceled)
            {
                mStateMachine.SwitchTo(StateWait);
            }
        }

        /// <summary>
        /// When the friend reply arrives, the block is removed and the list is shown even if the
        /// fetch failed; an error is then shown in a popup over it.
        /// </summary>
        private void StateWaitFriendsResp()
        {
            if (isFriendRespDone)
            {
                isFriendRespDone = false;
                ViewEngine.GetInstance().UnlockInteraction("Friends");
                // The list comes from the cache, which holds whatever the fetch left there.
                DisplayFriends();
                if (friendRespError != null)
                {
                    ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK, friendRespError);
                }
                mStateMachine.SwitchTo(StateFriends);
            }
        }
        
        /// <summary>
        /// Runs after the take-all popup. The state stays here until the window and the present
        /// view both exist. Taking all shows a failure toast when the result is false and every
        /// result message; declining resets the take-all button.
        /// </summary>
        private void StateWaitGetAllConfirmation()
        {
            if (isGetAllPresentConfDone)
            {
                // A missing window ends the tick without leaving the state.
                Ui.WindowBase uiBaseController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                if (uiBaseController == null)
                {
                    return;
                }
                Ui.PresentBox presentBoxController = uiBaseController.View<Ui.PresentBox>();
                if (presentBoxController == null)
                {
                    return;
                }
                if (shouldGetAllPresents)
                {
                    List<string> resultMessages;
                    bool result;
                    ListEx<PresentData> presentList = AnimalMain.Instance.UserData.ReceiveAllPresent(out resultMessages, out result);
                    if (!result)
                    {
                        Toast.SharedInstance().PopupMessage(MasterText.GetText(16000004u), Color.red);
                    }
                    foreach (string msg in resultMessages)
                    {
                        Toast.SharedInstance().PopupMessage(msg, Color.red);
                    }
                    // Presents left after taking all are passed to the view so it knows some could
                    // not be taken; the list is then redrawn.
                    bool hasPresentForItem = false;
                    if(presentList.Count > 0)
                    {
                        hasPresentForItem = true;
                    }
                    presentBoxController.removeAllPresent(hasPresentForItem);
                    RefreshPresentBoxItems(presentList);
                }
                else
                {
                    presentBoxController.initAllGetButton();
                }
                mStateMachine.SwitchTo(StatePresentBox);
            }
        }
        
        //Present, Notice
        private void StateWaitGetNewsResp()
        {
            // Once the notices arrive, the block is removed, the list is redrawn from the cache
            // and StateNews takes over.
            if (isGetNoticeRespDone)
            {
                isGetNoticeRespDone = false;
                ViewEngine.GetInstance().UnlockInteraction("Notice");
                RefreshNoticeItems(AnimalMain.Instance.UserData.GetNoticeListFromCache());
                mStateMachine.SwitchTo(StateNews);
            }
        }
        
        //Present
        private void StateWaitGetPresentResp()
        {
            // Once the presents arrive, the block is removed, the box is redrawn from the cache
            // and StatePresentBox takes over.
            if (isGetPresentResponseDone)
            {
                isGetPresentResponseDone = false;
                ViewEngine.GetInstance().UnlockInteraction("Present");
                RefreshPresentBoxItems(AnimalMain.Instance.UserData.GetPresentListFromCache());
                mStateMachine.SwitchTo(StatePresentBox);
            }
        }

        //Notice
        private void StateWaitGetUnionNews()
        {

            // Once the union notices arrive, the block is removed, the list is redrawn and
            // StateUnionNews takes over.
            if (isGetUnionNoticeRespDone)
            {
                isGetUnionNoticeRespDone = false;
                ViewEngine.GetInstance().UnlockInteraction("UnionNotice");
                RefreshUnionNoticeItems(AnimalMain.Instance.UserData.GetUnionNoticeListFromCache());
                mStateMachine.SwitchTo(StateUnionNews);
            }
        }

        //InviteCampaign
        private void StateWaitIncentive()
        {
            // Shows the invitation code result, using the complete view on success and the failed
            // view otherwise, and waits in StateShowIncentiveResult.
            if (isInvitationCodeRespDone)
            {
                isInvitationCodeRespDone = false;
                ViewEngine.GetInstance().UnlockInteraction("InvitationCode");

                Ui.SerialCodeData resultData;
                if (AnimalMain.Instance.UserData.GetInvitationCodeResult(out resultData))
                {
                    ShowSerialCodeComplete(resultData);
                }
                else
                {
                    ShowSerialCodeFailed(resultData);
                }
                mStateMachine.SwitchTo(StateShowIncentiveResult);
            }
        }

        /// <summary>
        /// Once the friend-list union invite returns, the block is removed and the screen goes back
        /// to the friend list.
        /// </summary>
        private void StateWaitInviteFriendUnion()
        {
            if(isFriendUnionInvitationDone)
            {
                isFriendUnionInvitationDone = false;
                ViewEngine.GetInstance().UnlockInteraction("UnionInvite");
                mStateMachine.SwitchTo(StateFriends);
            }
        }
        
        //LeagueUpDown
        private void StateWaitLeagueUpDown() {
            // Closing the league change window opens the ranking and waits for its two player
            // requests.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "OK_LEAGUE_UP_DOWN":
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveUI("windowBase");
                        DisplayRanking();
                        ViewEngine.GetInstance().BlockInteraction("Ranking");
                        mStateMachine.SwitchTo(StateWaitRankingResp);
                        break;
                }
            }
        }
        
        //LoginBonus
        private void StateWaitLoginBonus()
        {
            // Both login bonus views are read because either one may be open. The check event
            // passes today's reward details to the view; OK removes the view, clears the campaign
            // login data and returns to the home UI chain.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("loginBonusSeven", out outEvent))
            {
                switch (outEvent.Name)
                {
                    // A view that is already gone ends the tick.
                    case "ON_CHECK_LoginBonusEvent":
                        string masterCampaignUrl;
                        int oldLoginDay, loginDay;
                        AnimalMain.Instance.UserData.GetTodayLoginRewardInfo(out masterCampaignUrl, out oldLoginDay, out loginDay);
                        Ui.LoginBonusSeven instance2 = ViewEngine.GetInstance().GetUIController<Ui.LoginBonusSeven>("loginBonusSeven");
                        if(instance2 == null)
                        {
                            return;
                        }
                        instance2.onCompleteCheckBonus(masterCampaignUrl, oldLoginDay, loginDay);
                        break;
                    case "OK_LoginBonusEvent":
                        ViewEngine.GetInstance().RemoveUI("loginBonusSeven");
                        AnimalMain.Instance.UserData.ClearPlayerCampaignLoginData();
                        mStateMachine.SwitchTo(StateInitUi);

                        break;
                    default:
                        break;
                }
            }
            // The same handling for the regular login bonus view.
            while (ViewEngine.GetInstance().TryPopEvent("loginBonus", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "ON_CHECK_LoginBonusEvent":
                        string masterCampaignUrl;
                        int oldLoginDay, loginDay;
                        AnimalMain.Instance.UserData.GetTodayLoginRewardInfo(out masterCampaignUrl, out oldLoginDay, out loginDay);
                        Ui.LoginBonus instance = ViewEngine.GetInstance().GetUIController<Ui.LoginBonus>("loginBonus");
                        if(instance == null)
                        {
                            return;
                        }
                        instance.onCompleteCheckBonus(masterCampaignUrl, oldLoginDay, loginDay);
                        break;
                    case "OK_LoginBonusEvent":
                        ViewEngine.GetInstance().RemoveUI("loginBonus");
                        AnimalMain.Instance.UserData.ClearPlayerCampaignLoginData();
                        mStateMachine.SwitchTo(StateInitUi);

                        break;
                    default:
                        break;
                }
            }
        }
        
        //LordRelease
        private void StateWaitLordRelease()
        {
            // Closing the lord release returns to the home UI chain; the shop button opens the
            // shop on the lord page.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("LordRelease", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_LordReleaseEvent":
                        ViewEngine.GetInstance().RemoveUI("LordRelease");
                        mStateMachine.SwitchTo(StateInitUi);
                        break;
                    // The shop event name is matched exactly as it is spelled here.
                    case "GO_SHOP_LordReleasegEvent":
                        ViewEngine.GetInstance().RemoveUI("LordRelease");
                        mStateMachine.SwitchTo(StateStartShopForLord);
                        break;
                    default:
                        break;
                }
            }
        }
        
        //MapCreation
        private void StateWaitMapCreation()
        {
            // Runs one engine update and then builds the home UI; while no engine exists, the
            // state waits.
            if (buildingEngine != null)
            {
                buildingEngine.Update();
                mStateMachine.SwitchTo(StateInitUi);
            }
        }
        
        //Mission
        private void StateWaitMission()
        {
            // Runs the mission flow until it is done and then returns to StateWait.
            missionStateMachine.Update();
            if (missionStateMachine.IsDone)
            {
                mStateMachine.SwitchTo(StateWait);
            }
        }

        //PurchasedHistroy
        void StateWaitPurchasedHistroy()
        {
            // Runs the purchase history until it is done and then returns to the option menu.
            crystalHistory.Update();
            if (crystalHistory.Done)
            {
                mStateMachine.SwitchTo(StateOption);
            }
        }

        //Ranking
        private void StateWaitRankDataResp()
        {

            // Only reset here.
            if (isPreRankDataRespDone)
            {
                isPreRankDataRespDone = false;
            }

            // Once a ranking request returns, the block is removed and StateRanking takes over. A
            // close event is still honored while waiting.
            if (isRankDataRespDone)
            {
                isRankDataRespDone = false;
                ViewEngine.GetInstance().UnlockInteraction("Ranking");
                mStateMachine.SwitchTo(StateRanking);
            }
            // Closing the window while waiting leaves for StateWait.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        mStateMachine.SwitchTo(StateWait);
                        break;
                }
            }
        }

        /// <summary>
        /// Waits for both player ranking flags, then removes the block and returns to StateRanking;
        /// closing the window while waiting leaves for StateWait.
        /// </summary>
        private void StateWaitRankingResp()
        {
            if (isGetPlayerLeagueDone && isGetPlayerRankingDone)
            {
                isGetPlayerLeagueDone = false;
                isGetPlayerRankingDone = false;
                ViewEngine.GetInstance().UnlockInteraction("Ranking");
                mStateMachine.SwitchTo(StateRanking);
            }
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        mStateMachine.SwitchTo(StateWait);
                        break;
                }
            }
        }
        
        //RemoveShieldQuestion
        private void StateWaitRemoveShieldQuestionForBattleLog()
        {
            // OK starts the revenge request and polls it; cancel returns to the battle log; Wait
            // keeps polling.
            switch (removeShieldQuestion)
            {
                case Building.RemoveShieldQuestion.OK:
                    TryRevenge();
                    mStateMachine.SwitchTo(StateRevenge);
                    break;
                case Building.RemoveShieldQuestion.Cancel:
                    mStateMachine.SwitchTo(StateBattleLog);
                    break;
            }
        }
        
        /// <summary>
        /// Resets the answer to Wait, then shows the popup. Its OK and cancel delegates set the
        /// answer that the wait state reads.
        /// </summary>
        private void ShowRemoveShieldPopup()
        {
            removeShieldQuestion = Building.RemoveShieldQuestion.Wait;
            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, MasterText.GetText(50000002), String.Empty, String.Empty, String.Empty, 0, 0, 0, 0, 0, 0, null, null,
                null, delegate()
                {
                    removeShieldQuestion = Building.RemoveShieldQuestion.OK;
                }, delegate()
                {
                    removeShieldQuestion = Building.RemoveShieldQuestion.Cancel;
                }, null, false);
        }

        //ReviewIncentive
        private void StateWaitReviewIncentive()
        {
            // Both decline events close the dialog and return to the home UI chain; YES also opens
            // the app store page through the user data.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("smallDialog", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "CLOSE_SmallDialogEvent":
                    case "NO_SmallDialogEvent":
                        ViewEngine.GetInstance().RemoveUI("smallDialog");
                        mStateMachine.SwitchTo(StateInitUi);
                        break;
                    case "YES_SmallDialogEvent":
                        ViewEngine.GetInstance().RemoveUI("smallDialog");
                        AnimalMain.Instance.UserData.GoToAppStore();
                        mStateMachine.SwitchTo(StateInitUi);
                        break;
                }
            }
        }

        //RuneLimit
        private void StateWaitRuneLimit()
        {
            // The dialog is closed for every event read, before the switch. Close and OK return to
            // StateWait, and the list button opens the item window.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent(RUNE_LIMIT_UI_NAME, out outEvent))
            {
                // Closing before the switch means even an event that matches no case removes the
                // dialog.
                CloseRuneLimit();
                switch (outEvent.Name)
                {
                    case "CLOSE_RuneLimitDialogEvent":
                        mStateMachine.SwitchTo(StateWait);
                        break;
                    case "GO_RUNE_LIST_RuneLimitDialogEvent":
                        DisplayRuneList();
                        mStateMachine.SwitchTo(StateRuneList);
                        break;
					case "OK_RuneLimitDialogEvent":
                        mStateMachine.SwitchTo(StateWait);
						break;
                    default:
                        break;
                }
            }
        }


        
        /// <summary>
        /// Name used to add, read and close the rune-limit dialog.
        /// </summary>
        public static String RUNE_LIMIT_UI_NAME = "runeLimitDialog";
        /// <summary>
        /// Opens the rune-limit dialog, telling it whether expansion is possible and which message
        /// to show.
        /// </summary>
        public void ShowRuneLimit(bool canExpand, string message)
        {
            ViewEngine.GetInstance().AddUI(RUNE_LIMIT_UI_NAME, delegate(object view)
            {
                Ui.RuneLimitDialog instance = (Ui.RuneLimitDialog)view;
                instance.init(canExpand, message);
            });
        }

        /// <summary>
        /// Finalizes the dialog's controller before removing its view.
        /// </summary>
        public void CloseRuneLimit()
        {
            Ui.RuneLimitDialog runeLimitDialog = ViewEngine.GetInstance().GetUIController<Ui.RuneLimitDialog>(RUNE_LIMIT_UI_NAME);
            runeLimitDialog.finalize();
            ViewEngine.GetInstance().RemoveUI(RUNE_LIMIT_UI_NAME);
        }


        //Item Delete		
        private void StateWaitRuneSell()
        {
            // Runs once the sell popup has finished. On OK, CanSellRune checks the chosen runes;
            // overflow runes need a second confirmation, and on no error without overflow the
            // runes are sold and the list rebuilt. Each error shows its toast and returns to the
            // list.
            if (isSellRuneConfirmationDone)
            {
                isSellRuneConfirmationDone = false;
                if (shouldSellRune)
                {
                    int floatingRune;
                    int residentRune;
                    // The resident and overflow rune counts are returned through out parameters;
                    // only the overflow count is used.
                    Data.Error error = AnimalMain.Instance.UserData.CanSellRune(runeDataList, out residentRune, out floatingRune);
                    switch (error)
                    {
                        case Data.Error.NoError:
                            // When some runes would overflow, their count replaces "#{Amount}" and
                            // the sale waits for StateWaitRuneSellOverFlow.
                            if (floatingRune > 0)
                            {
                                String tempMsg = MasterText.GetText(23000002u).Replace("#{Amount}", floatingRune.ToString());
                                ShowConfirmWhetherToContinue(tempMsg);
                                mStateMachine.SwitchTo(StateWaitRuneSellOverFlow);
                            }
                            else
                            {
                                AnimalMain.Instance.UserData.SellRune(runeDataList);
                                ViewEngine.GetInstance().RemoveUI("windowBase");
                                DisplayRuneList();
                                mStateMachine.SwitchTo(StateRuneList);
                            }
                            break;

                        // The known errors each show their own red toast; any other error returns
                        // to the list silently.
                        case Data.Error.IllegalState:
                            Toast.SharedInstance().PopupMessage(MasterText.GetText(11000012u), Color.red);
                            mStateMachine.SwitchTo(StateRuneList);
                            break;
                        case Data.Error.FavoriteRune:
                            Toast.SharedInstance().PopupMessage(MasterText.GetText(11000013u), Color.red);
                            mStateMachine.SwitchTo(StateRuneList);
                            break;
                        case Data.Error.RuneAttached:
                            Toast.SharedInstance().PopupMessage(MasterText.GetText(11000014u), Color.red);
                            mStateMachine.SwitchTo(StateRuneList);
                            break;
                        default:
                            mStateMachine.SwitchTo(StateRuneList);
                            break;
                    }
                }
                else
                {//Cancel
                    // A cancel goes back to the place the sell started from.
                    if (isFromRuneList)
                    {
                        ViewEngine.GetInstance().RemoveUI("windowBase");
                        DisplayRuneList();
                        mStateMachine.SwitchTo(StateRuneList);
                    }
                    else
                    {
                        mStateMachine.SwitchTo(StateRuneDetail);
                    }
                }
            }
        }
        
        /// <summary>
        /// Confirms selling when runes would overflow. The first delegate marks the popup finished;
        /// the other two set and clear shouldContinueToSellRune.
        /// </summary>
        private void ShowConfirmWhetherToContinue(string msg)
        {
            ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, msg, String.Empty, String.Empty, String.Empty, 0, 0, 0, 0, 0, 0, null, null,
                delegate ()
                {
                    isConfirmationContinueToSellRune = true;
                },
                delegate ()
                {
                    shouldContinueToSellRune = true;
                },
                delegate ()
                {
                    shouldContinueToSellRune = false;
                });
        }

        /// <summary>
        /// Sells only when the player agreed, clears the answer, and rebuilds the list in both
        /// cases.
        /// </summary>
        private void StateWaitRuneSellOverFlow()
        {
            if (isConfirmationContinueToSellRune)
            {
                isConfirmationContinueToSellRune = false;
                if (shouldContinueToSellRune)
                {
                    shouldContinueToSellRune = false;
                    AnimalMain.Instance.UserData.SellRune(runeDataList);
                }
                ViewEngine.GetInstance().RemoveUI("windowBase");
                DisplayRuneList();
                mStateMachine.SwitchTo(StateRuneList);
            }
        }
        
        //SerialCode
        private void StateWaitSerialCodeResp()
        {
            // Once the serial code reply arrives, the block and the input view are removed, the
            // complete or failed view is shown, and StateSerialCodeResult waits for it to close.
            if (isSerialCodeRespDone)
            {
                isSerialCodeRespDone = false;
                ViewEngine.GetInstance().UnlockInteraction("SerialCode");
                ViewEngine.GetInstance().RemoveUI("serialCodeInput");
                Ui.SerialCodeData resultData;
                if (AnimalMain.Instance.UserData.GetSerialCodeResult(out resultData))
                {
                    ShowSerialCodeComplete(resultData);
                }
                else
                {
                    ShowSerialCodeFailed(resultData);
                }
                mStateMachine.SwitchTo(StateSerialCodeResult);
            }
        }
        
        //Serial Code Complete
        private void ShowSerialCodeComplete(Ui.SerialCodeData serialCodeData)
        {
            // Opens the complete view with the result data.
            ViewEngine.GetInstance().AddUI("serialCodeComplete", delegate(object view)
            {
                Ui.SerialCodeComplete instance = (Ui.SerialCodeComplete)view;
                instance.init(serialCodeData);
            });
        }
        
        //Serial Code Failed
        private void ShowSerialCodeFailed(Ui.SerialCodeData serialCodeData)
        {
            // The failed view gets only the result's title and main text.
            ViewEngine.GetInstance().AddUI("serialCodeFailed", delegate(object view)
            {
                Ui.SerialCodeFailed instance = (Ui.SerialCodeFailed)view;
                instance.init(serialCodeData.TxtTitle, serialCodeData.TxtMain);
            });
        }
        
        //Lottery
        private void StateWaitTreasureLottery()
        {
            // Runs the treasure lottery until it is done, drops it and returns to the home UI
            // chain.
            treasureLottery.Update();
            if (treasureLottery.IsDone)
            {
                treasureLottery = null;
                mStateMachine.SwitchTo(StateInitUi);
            }
        }
        
        //Union
        private void StateWaitUnionDetail()
        {
            // The union view is created on the first tick with the target id, as the my-union
            // display when the id is the player's own union. It is updated until done and then
            // dropped, so the next detail starts fresh.
            if (unionState == null)
            {
                bool isMyUnion = (targetUnionId == AnimalMain.Instance.UserData.GetPlayerUnionId()) ? true : false;

                unionState = new Union();
                if (isMyUnion)
                {
                    unionState.Init(Union.DisplayType.SingleDetailMyUnion, targetUnionId);
                }
                else
                {
                    unionState.Init(Union.DisplayType.SingleDetailOtherUnion, targetUnionId);
                }
            }
            
            if (!unionState.Done)
            {
                unionState.Update();
            }
            else
            {
                // A non-zero targetPlayerId means a member was picked to visit; zero returns to
                // the state that opened the detail.
                if (unionState.targetPlayerId != 0)
                {
                    nextState = NextStateID.VISIT;
                    VisitPlayerId = unionState.targetPlayerId;
                    mStateMachine.SwitchTo(StateDone);
                }
                else if (ViewEngine.GetInstance().GetUI("windowBase") == null)
                {
                    // Leaving the union (or a union changed meanwhile) closes the ranking window too.
                    mStateMachine.SwitchTo(StateWait);
                }
                else
                {
                    mStateMachine.SwitchTo(changeStateByUnionDetailClose);
                }
                unionState = null;
            }
        }
        
        /// <summary>
        /// Once the ranking's union invite returns, the block is removed and the screen goes back
        /// to StateRanking.
        /// </summary>
        private void StateWaitUnionInviteResp()
        {
            if (isUnionInvitationDone)
            {
                isUnionInvitationDone = false;
                ViewEngine.GetInstance().UnlockInteraction("UnionInvite");
                mStateMachine.SwitchTo(StateRanking);
            }
        }
        
        //UnionRankingDecision
        private void StateWaitUnionLeagueDecision() {
            // Showing the guide requests the union league bonus and gives it to the decision view
            // if that view is still open; closing the guide opens the union league change window.
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "SHOW_NAVI_UnionLeagueDecisionEvent":
                        AnimalMain.Instance.UserData.GetUnionLeagueBonus(delegate(bool isHighestLeague, Ui.UnionLeagueBonusData bonusData)
                        {
                            Ui.WindowBase uiController = ViewEngine.GetInstance().GetUIController<Ui.WindowBase>("windowBase");
                            if(uiController == null)
                            {
                                return;
                            }
                            Ui.UnionLeagueDecision controller = uiController.View<Ui.UnionLeagueDecision>();
                            if (controller == null)
                            {
                                return;
                            }
                            controller.showNavi(isHighestLeague, bonusData);
                        });
                        break;
                    case "NAVI_CLOSE_UnionLeagueDecisionEvent":
                        ViewEngine.GetInstance().RemoveWindowUI("windowBase");
                        DisplayUnionLeagueUpDown();
                        mStateMachine.SwitchTo(StateWaitUnionLeagueUpDown);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the union league change window with data read from the user data.
        /// </summary>
        private void DisplayUnionLeagueUpDown()
        {
            Dictionary<string, ViewEngine.TabParams> tabsParamDic = new Dictionary<string, ViewEngine.TabParams>();
            var tabParams = new ViewEngine.TabParams();
            Ui.LeagueUpDownData uLeagueUpDownData;
            AnimalMain.Instance.UserData.GetUnionLeagueChangeData(out uLeagueUpDownData);
            
            tabParams.LwfFileName = "leagueUpDownUnion";
            tabParams.Func = delegate(object view)
            {
                Ui.LeagueUpDownUnion instance = (Ui.LeagueUpDownUnion)view;
                instance.init(uLeagueUpDownData);
            };
            tabsParamDic.Add("leagueUpDownUnion", tabParams);
            ViewEngine.GetInstance().AddWindowUITabs(tabsParamDic, "leagueUpDownUnion", null, null, false, true);
        }

        /// <summary>
        /// Closing the union league change window opens the ranking on the union tab and waits for
        /// its two union requests.
        /// </summary>
        private void StateWaitUnionLeagueUpDown() {
            EventInfo outEvent;
            while (ViewEngine.GetInstance().TryPopEvent("windowBase", out outEvent))
            {
                switch (outEvent.Name)
                {
                    case "OK_LEAGUE_UP_DOWN":
                    case "CLOSE_WINDOWBASE":
                        ViewEngine.GetInstance().RemoveUI("windowBase");
                        DisplayRanking("rankingUnion");
                        mStateMachine.SwitchTo(StateWaitUnionRankingResp);
                        break;
                }
            }
        }
        
        //UnionNews
        private void StateWaitUnionNewsRequestResult()
        {
            // Once the notice answer returns, the block is removed, the list is redrawn and
            // StateUnionNews takes over.
            if(isUnionNoticeRequestDone)
            {
                isUnionNoticeRequestDone = false;
                ViewEngine.GetInstance().UnlockInteraction("UnionNoticeRequest");
                RefreshUnionNoticeItems(AnimalMain.Instance.UserData.GetUnionNoticeListFromCache());
                mStateMachine.SwitchTo(StateUnionNews);
            }
        }

        //UnionRanking
        private void StateWaitUnionRankDataResp()
        {
            // Once a union ranking request returns, the block is removed and StateUnionRanking
            // takes over.
            if (isUnionRankDataRespDone)
            {
                isUnionRankDataRespDone = false;
                ViewEngine.GetInstance().UnlockInteraction("UnionRanking");
                mStateMachine.SwitchTo(StateUnionRanking);
            }
        }
        /// <summary>
        /// Waits for both union tab requests, then removes the "UnionRanking" block and returns to
        /// StateUnionRanking.
        /// </summary>
        private void StateWaitUnionRankingResp()
        {
            if (isGetUnionLeagueDone && isGetUnionRankingDone)
            {
                isGetUnionLeagueDone = false;
                isGetUnionRankingDone = false;
                ViewEngine.GetInstance().UnlockInteraction("UnionRanking");
                mStateMachine.SwitchTo(StateUnionRanking);
            }
        }
    }

}
