/*
 * Runs one battle session as a state machine driven frame by frame: Update calls execState, and
 * each State method does one step and picks the next one with SwitchTo. A session starts in
 * StateStart and gets its battle init JSON from Info, the RTS client, an HTTP command or a
 * random-opponent search. It then preloads the map, builds a BattleEngine, sets up the battle UIs,
 * waits for a start signal and drives the engine until it finishes. The end path has the server
 * confirm the battle end, shows the result screen and reloads player data. When reward boxes
 * remain it also runs a Lottery, and then StateDone tears everything down and sets Done. Network
 * callbacks write info.initData and the multi-battle start fields, so the code reads and writes
 * them under lockObj; errors in the wait steps go through an error popup into the same reload and
 * teardown.
 */
using Jalsato.Ville;
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville.LitJson;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// 戦闘入口クラス
	/// </summary>
	public partial class Battle
	{
		#region 定数
		/// <summary>
		/// Passed to RtsShelter when the RTS connection is sheltered before a multi battle and
		/// before a result video is shared; StateDeleteRtsShelter passes 0 instead.
		/// </summary>
		private const uint SHELTER_TIME = 300;						// シェルター時間（sec）
		/// <summary>
		/// Turned into a deadline by Rts.GetTimeoutTime when the video-share shelter starts;
		/// StateRtsShelterCheckTimeout throws a SusanooException if Time.realtimeSinceStartup has
		/// passed that deadline before metadata is requested again.
		/// </summary>
		private const long EVERYPLAY_SHELTER_TIME = 480;			// Everyplay用シェルター時間（sec）
		private const float LOAD_WAIT_TIME  = 4.0f;					// ロード待ち時間(sec)
		/// <summary>
		/// Read by StatePauseBeforeBattleResult: the result screen appears this long after the end
		/// is confirmed, or 2 seconds longer when the last destruction rate seen is 100.
		/// </summary>
		private const float pauseInSecond = 1f;						// 敗北時にボタンを有効にするまでの時間
		/// <summary>
		/// Display name of the union gate entry in the character selector. For multi battles
		/// PutSoldier maps this name back to master id 111000, and otherwise to PutUnionUnits. Its
		/// MySoldierData has a null master.
		/// </summary>
		public const string UNION_GATE = "unionGate";				// ユニオンゲート(本来はchara_id=111000が使われているがゲート化しているため、masterのidではないものを利用)
		/// <summary>
		/// Shown as the countdown in the pre-battle UI of single battles; multi and tutorial-1
		/// battles get 0 instead.
		/// </summary>
		private const int WAIT_BATTLE_TIME = 30;					// NPCおよびPvPの戦闘開始の待機時間
		/// <summary>
		/// Pairs BlockInteractionBattleResult with UnlockInteractionBattleResult, so both calls
		/// must pass the same string.
		/// </summary>
		private const string BLOCK_BATTLE_RESULT_TAG = "BlockInteractionBATTLE_RESULT";	// リザルト画面の操作ブロック用タグ
		#endregion

		#region プライベート変数
		/// <summary>
		/// Null in dev mode, when RTS connections are turned off and after StateDisconnectRts;
		/// network steps check it for null and then skip their RTS part.
		/// </summary>
		private RtsClient rts;										// rtsインスタンスを保存しておく
		/// <summary>
		/// Holds initData, which is read and replaced under lockObj because RTS and communication
		/// callbacks write it.
		/// </summary>
		private Info info;											// 戦闘のインフォ
		/// <summary>
		/// Guards info.initData and the multi-battle start fields; callbacks set them, and the
		/// state methods read them.
		/// </summary>
		private object lockObj = new object();						// ロック
		private Jalsato.Ville.StateMachine mStateMachine;				// ステートマシン
		private RtsShelter rtsShelter;								// シェルター中のメッセージを追加
		/// <summary>
		/// Compared with Time.realtimeSinceStartup in StateRtsShelterCheckTimeout; set only when
		/// the video-share shelter is created.
		/// </summary>
		private long shelterTimeout;								// シェルターのタイムアウト時間
		private bool done;											// 処理完了フラグ
		/// <summary>
		/// Passed to Transition.Start in StateDone; set true on the tutorial exit and on the end
		/// path where no unit was placed.
		/// </summary>
		private bool isTransitionEffectCenter;						// トランジションエフェクトを表示するかどうか
		private string errorPopupMessage;							// エラーメッセージ
		/// <summary>
		/// Reset when the popup is shown and set by the popup's close delegate; StateWaitErrorPopup
		/// polls it.
		/// </summary>
		private bool errorPopupChecked;								// エラーメッセージのおしたかどうか
		/// <summary>
		/// When true, StateDone runs AfterTreatment and exits at once instead of starting a screen
		/// transition. The errors for missing init data set it true, and the end-battle error sets
		/// it false.
		/// </summary>
		private bool skipTransition;								// トランジション終了かどうか
		/// <summary>
		/// Set when StateLoadMap catches InvalidOperationException; once set, StateLoadMap no
		/// longer starts the preload, so the machine stays in that state.
		/// </summary>
		private bool error;											// エラー
		/// <summary>
		/// Null until StatePauseBeforeBattleResult first runs; after that it holds the Time.time at
		/// which the result screen may start.
		/// </summary>
		private float? endTime;										// 敗北時リザルト遷移時刻
		/// <summary>
		/// League names: leagueName in StateShowBattleResult defaults to LEAGUE_PRE_SELECTION, and
		/// the default enemy data built in PrepareBattle uses LEAGUE_SELECTION.
		/// </summary>
		private const string LEAGUE_PRE_SELECTION = "preSelection";
		private const string LEAGUE_SELECTION = "selection";
		private const string LEAGUE_HIGH_SELECTION = "highSelection";
		private const string LEAGUE_ELITE = "elite";
		private const string LEAGUE_PRE_MESSIAH = "preMessiah";
		private const string LEAGUE_GRAND_MESSIAH = "grandMessiah";
		private const string UNIONFLAG_PAY_1 = "pay_1";
		private const string UNIONFLAG_FREE_1 = "free_1";
		/// <summary>
		/// Sound id played once the battle is prepared: SetBattleBgmIdFromFieldId sets 2 for
		/// dark-lord fields and 1 for others. Paths that skip StateGetMapData keep the default 1.
		/// </summary>
		private uint battleBgmId = 1;

		private BattleEngine battleEngine;							// 戦闘エンジン
		/// <summary>
		/// Set by the start confirmation popup or the pre-battle UI callback; multi and tutorial-1
		/// battles set it as soon as the UIs are ready. StateWaitBattleStarted polls it.
		/// </summary>
		private bool battleStarted;									// 戦闘開始フラグ
		private bool battleCanceled;								// 戦闘キャンセルフラグ
		/// <summary>
		/// Enemy materia captured during preparation; the reward on the result screen is this value
		/// minus the materia left.
		/// </summary>
		private int totalEnemyMateria;								// 敵マテリアの量
		private int totalEnemyOrb;									// 敵オーブの量
		private BattleParameter parameter;							// 戦闘中のパラメータUI
		private Ui.Battle before;									// 戦闘前UI
		private BattleStart startMessage;							// 開始メッセージどUI
		private BattleAfter after;									// 戦闘中のUI
		private BattleCharaSelector charaSelector;					// キャラ選択UI
		private BattleChat battleChat;								// 戦闘中チャットUI
		/// <summary>
		/// Built from the offense entries of the current user and of player id 1; the lord skill
		/// loop in StateWaitBattle treats a lord's index in this list as its selector button index.
		/// </summary>
		private ListEx<SoldierData> lordList;						// 戦闘中の領主リスト
		private ListEx<SoldierData> soldierList;					// 戦闘中の領主兵リスト
		private JsonData jsonData;									// 戦闘初期化データのJsonオブジェクト
		private uint leagueId;										// リーグの使用する
		private uint unionLeagueId;									// ユニオンリーグのLv.
		private string unionFlagIcon;								// ユニオンフラグのアイコン
		/// <summary>
		/// Set false before ChangeUI and true only at the end of its callback, so
		/// StateWaitBattleStarted can tell when all five battle UIs have been initialized.
		/// </summary>
		private bool prepared;										// 戦闘準備が終わったかどうか
		/// <summary>
		/// True from tutorial-1 preparation until the first chat phrase is sent; that send then
		/// hides the chat main view once.
		/// </summary>
		private bool tutorialChat;									// チュートリアルチャット中かどうか
		/// <summary>
		/// Created by StateRequestMeta; StateWaitMeta polls its response, and StateRtsConnect reads
		/// the host, port and session token from it.
		/// </summary>
		private MetaAll metaAll;									// メタ情報（非同期）
		private RtsConnect rtsConnect;								// RTS初期化（非同期）
		/// <summary>
		/// Deadlines passed to rts.CheckTimeout: the start one is set when an NPC init or random
		/// search is sent, and the end one when the end-battle command is sent.
		/// </summary>
		private long battleStartRtsTimeoutSchedule;					// 戦闘開始RTS命令予想時刻
		private long battleEndRtsTimeoutSchedule;					// 戦闘終了RTS命令予想時刻
		/// <summary>
		/// Inflicted damage taken from the battle result; StateEveryplayModal passes it on as video
		/// metadata.
		/// </summary>
		private int destructionRate;									// 撃破率
		/// <summary>
		/// Created only for multi battles when the result screen opens; it is finished in
		/// AfterTreatment, or earlier when the treasure lottery starts.
		/// </summary>
		private BattleResultChatEngine battleResultChatEngine = null;//戦闘結果マルチメンバーチャットエンジン
		/// <summary>
		/// Last non-null selection seen by StateWaitBattle; while it is null, PutSoldier shows a
		/// toast instead of placing anything.
		/// </summary>
		private MySoldierData selectedUnit = null;					// 選択されたユニット
		/// <summary>
		/// Taken from the user data when the battle starts, before that data is cleared, so Update
		/// can keep refreshing the end-of-battle chat.
		/// </summary>
		private Data.LobbyChat lobbyChat = null;					// ロビーチャット（戦闘終了時データ）
		/// <summary>
		/// Delay received with the RTS start message; StateWaitSyncStartBattle adds it to the
		/// realtime clock to get multiBattleStartTime.
		/// </summary>
		private float multiBattleStartWaitTime;						// マルチバトルスタートするまでの待ち時間
		private float multiBattleStartTime;							// マルチバトルのスタート時刻（リアルタイム）
		private bool multiBattleStartedReceived;					// マルチバトルのスタート時刻を受信したか
		/// <summary>
		/// Last values shown in the UI. StateWaitBattle compares the engine's values with these and
		/// sends only the change to the UI: a drop for materia, orbs and time, a rise for
		/// destruction.
		/// </summary>
		private int currentEnemyMat;								// 敵マテリアの減らす前の値
		private int currentEnemyOrbs;								// 敵オーブの減らす前の値
		private int currentDestructionRate;							// 敵撃破率の減らす前の値
		/// <summary>
		/// Last remaining time sent to the countdown UI; only a smaller value from the engine
		/// replaces it.
		/// </summary>
		private int currentTimeLeft;								// 現在の戦闘閲覧可能残り秒数
		/// <summary>
		/// Set when the player surrenders in a multi battle. It keeps tap handlers cleared after
		/// the chat pointer modes, and it makes StateWaitBattle quit once the end-battle response
		/// arrives.
		/// </summary>
		private bool isSurrender = false;							// 降参したユーザかどうか

		/// <summary>
		/// Filled by GetBattleChatInfo, which adds one entry for each offense player other than the
		/// current user and id 1.
		/// </summary>
		private ListEx<BattleChatUserData> battleChatUsersData;		// マルチ戦チャットの全参加プレイヤーたち(自分も含む)
		private ListEx<uint> battleChatTabCategories;				// マルチ戦チャットのタブカテゴリ
		private ListEx<BattleChatPhraseData> battleChatFirstPhrase;	// マルチ戦チャットで戦闘開始時表示するフレーズ(発言前)
		/// <summary>
		/// Same list object as battleChatUsersData; ReplaceBattleChatIcons relies on its order, so
		/// the icon key of entry i ends in i + 1.
		/// </summary>
		private ListEx<BattleChatUserData> othersInfo;				// マルチ戦チャットに出てくる他プレイヤーたちの情報
		/// <summary>
		/// The profile id callback sets it true whether or not the lookup succeeded, so after a
		/// failed lookup StateWaitFbIcons only waits on the download count check.
		/// </summary>
		private bool isGetFbIdsDone;								// FbIdの取得が終わったかどうか
		/// <summary>
		/// Counts the nonzero profile ids that got a download queued; StateWaitFbIcons waits until
		/// the downloader's completed count reaches it.
		/// </summary>
		private int totalFbIcons;									// Fbアイコンへの変更が必要な総数

		/// <summary>AbyssLotteryインスタンス: 表示終了リザルト分へ表示すべき宝箱があった場合設定され、メインメニューへ戻ビって来た時点で表示開始される</summary>
		private Lottery treasureLottery;
		/// <summary>AbyssLotteryのUIを破棄すべきときtrue</summary>
		private bool isRemoveTreasureLottery = false;
		#endregion

		#region コンストラクタ

		/// <summary>Initializes a new instance of the <see cref="Jalsato.Service.Susanoo.Battle"/> class.</summary>
		/// <param name="battleInfo">戦闘インフォ</param>
		public Battle(Info battleInfo)
		{
			// Stored first because the RTS choice below reads its mode.
			info = battleInfo;
			// RTSオブジェクトの初期化
			if (SusanooConstants.USE_RTS_CONNECTION && !info.IsDevMode()) {
				// A client supplied by the caller, as for replays, takes priority; otherwise the
				// shared main RTS client is used. Dev-mode battles, or disabled RTS, leave rts
				// null.
				if (info.rts == null) {
					rts = Rts.SharedInstance().RtsMain;
				} else {
					//リプレイ時ならご挨拶コマンドを送らないRTS
					rts = info.rts;
				}
			}
			// The first Update after construction runs StateStart.
			initState();
		}
		#endregion

		#region Update
		/// <summary>更新処理</summary>
		public void Update()
		{
			// Runs the current state step for this frame.
			execState();
			// lobbyChat is only set in StateStartBattle for non-tutorial battles, so this null
			// check covers the frames before the battle starts.
			if (info.IsMultiBattle() && lobbyChat != null) {
				//戦闘終了チャットの更新
				lobbyChat.UpdateBattleEndChat();
			}
		}
		#endregion

		#region ステートマシン
	#region 初期化、更新(protected override void initState)
		/// <summary>ステート初期化</summary>
		private void initState()
		{
			// One machine per Battle; StateDone calls Exit on it when the session ends.
			mStateMachine = new Jalsato.Ville.StateMachine("Battle");
			mStateMachine.Spawn(StateStart);
		}
		#endregion

		#region ステート実行(protected override void execState)
		/// <summary>ステート実行</summary>
		private void execState()
		{
			mStateMachine.Exec();
		}
		#endregion

		#region RTSのシェルターを追加
		/// <summary>
		/// Used only on the multi-battle path, after the chat icons are ready. A replay client is
		/// already connected, so replays go straight to the start sync. Otherwise an RtsShelter
		/// over the main client is updated each frame until Done and then cleared, so a later
		/// shelter starts fresh.
		/// </summary>
		private void StateAddRtsShelter()
		{
			if (rts.ClientType == RtsClient.Type.REPLAY) {
				//リプレイ時はこちらにくる前にRTSを接続済みななので何もしない
				mStateMachine.SwitchTo(StateSyncStartBattle);
				return;
			}
			if (rtsShelter == null) {
				rtsShelter = new RtsShelter(SHELTER_TIME, Rts.SharedInstance().RtsMain);
			}
			rtsShelter.Update();
			if (rtsShelter.Done) {
				rtsShelter = null;
				mStateMachine.SwitchTo(StateSyncStartBattle);
			}
		}

		/// <summary>
		/// Video-share path from the result screen: shelters the main client, records the shelter
		/// deadline once and, when the shelter finishes, moves on to disconnecting RTS.
		/// </summary>
		private void StateAddRtsShelterEveryplay()
		{
			if (rtsShelter == null) {
				rtsShelter = new RtsShelter(SHELTER_TIME, Rts.SharedInstance().RtsMain);
				// Set only when the shelter is created, so later frames do not push the deadline
				// back.
				shelterTimeout = Rts.GetTimeoutTime(EVERYPLAY_SHELTER_TIME);
			}
			rtsShelter.Update();
			if (rtsShelter.Done) {
				rtsShelter = null;
				mStateMachine.SwitchTo(StateDisconnectRts);
			}
		}

		#endregion
		#region RTSのシェルターを削除(旧RTSのインスタンスは完全に破棄し,新しいRTSのインスタンスを作成する)

		private void StateDeleteRtsShelter()
		{
			if (rtsShelter == null) {
				// Zero time here, unlike the SHELTER_TIME used before a battle and before sharing.
				rtsShelter = new RtsShelter(0, rts);
			}
			rtsShelter.Update();
			if (rtsShelter.Done) {
				rtsShelter = null;
				mStateMachine.SwitchTo(StateRequestPlayerData);
			}
		}

		/// <summary>
		/// Drops this battle's reference before destroying the shared instance; StateRtsConnect
		/// builds a new connection later from fresh metadata.
		/// </summary>
		private void StateDisconnectRts()
		{
			if (SusanooConstants.USE_RTS_CONNECTION) {
				rts = null;
				Rts.DestroyInstance();
			}
			// Runs even when RTS is turned off, so the share modal still opens.
			mStateMachine.SwitchTo(StateEveryplayModal);
		}
		#endregion

	/// <summary>Gets a value indicating whether this instance is done.</summary>
	/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
	public bool Done
	{
		// Becomes true inside AfterTreatment, which runs either directly from StateDone or as the
		// transition callback.
		get
		{
			return done;
		}
	}
		#region ステート_Done

		/// <summary>
		/// Final state. Recording is stopped and profile icon replacements are cleared first. With
		/// skipTransition the cleanup runs now and the machine exits. Otherwise Transition.Start is
		/// called each frame with AfterTreatment as its callback until the transition reports
		/// loading, and only then does the machine exit.
		/// </summary>
		private void StateDone()
		{
			//録画中のものを停止
			RecordingWrapper.Instance.StopRecording();
			ResetFacebookIconDownloads();

			if (skipTransition) {
				AfterTreatment();
				mStateMachine.Exit();
			} else {
				Transition.GetInstance().Start(AfterTreatment, isTransitionEffectCenter);
				if (Transition.GetInstance().IsNowLoading()) {
					mStateMachine.Exit();
				}
			}
		}

		#endregion

		#region Facebookアイコンのダウンロードをリセット

		/// <summary>
		/// Clears the texture replacements and pending downloads that ReplaceBattleChatIcons queued
		/// for the chat icons.
		/// </summary>
		private void ResetFacebookIconDownloads()
		{
			LWF.UnityRenderer.ResourceCache.SharedInstance().ClearAllTextureReplacements();
			ImgDownloader.SharedInstance().ClearQueue();
		}

		#endregion

		#region 後処理
		/// <summary>
		/// Shared teardown reached from StateDone. It destroys the result effects, finishes the
		/// result chat, removes the lottery UI when flagged and sets done. It then unloads the
		/// battle map, clears input callbacks, marks RTS as not in a battle and destroys the
		/// engine, all within this same call.
		/// </summary>
		private void AfterTreatment()
		{
			BattleResultMain BRM = ViewEngine.GetInstance().GetUIController<BattleResultMain>(Var.View.BATTLE_RESULT_MAIN);

			if (BRM != null) {
				BRM.EffectDestory();
			}

			if (battleResultChatEngine != null) battleResultChatEngine.Finish();

			//リザルト画面に戻る前にアビス宝箱ラッフールICONを取り除かれていない場合は取り除く
			if (isRemoveTreasureLottery) {
				Lottery.RemoveUI();
			}

			done = true;

			MapEngine.UnloadBattleLord();
			Jalsato.Service.Eden.Interaction.Instance.ClearCallbacks();

			// rts may be null for dev or local battles, or after StateDisconnectRts.
			if (rts != null) {
				rts.RunningBattle = false;
			}

			// battleEngine is null if the session ended before the preload finished, or after
			// NextSearch destroyed it.
			if (battleEngine != null) {
				battleEngine.Destroy();
				battleEngine = null;
			}
		}

		#endregion
		#region ステート_ErrorPopup

		/// <summary>
		/// Shows errorPopupMessage once, with a delegate that sets errorPopupChecked when the popup
		/// closes, and hands polling to StateWaitErrorPopup. The flag is reset before the popup
		/// opens, so an earlier popup cannot satisfy the wait.
		/// </summary>
		private void StateErrorPopup()
		{
			errorPopupChecked = false;
			// ポップアップでエラー表示
			ViewEngine ve = ViewEngine.GetInstance();
			LwfPopupWindow.PostPopupDelegator popupDel = () => { errorPopupChecked = true; };
			ve.ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_END, errorPopupMessage, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, popupDel);

			// OKを押されるまで待つ
			mStateMachine.SwitchTo(StateWaitErrorPopup);
		}

		#endregion

		#region ステート_Everyplay用モーダル

		/// <summary>
		/// Sets the destruction rate as video metadata and opens the share modal; the next state
		/// waits for it to close before the shelter deadline is checked.
		/// </summary>
		private void StateEveryplayModal()
		{
			RecordingWrapper.Instance.SetMetaData(destructionRate);
			RecordingWrapper.Instance.OpenPostVideo();
			mStateMachine.SwitchTo(StateEveryplayModalClosed);
		}

		private void StateEveryplayModalClosed()
		{
			if (!RecordingWrapper.Instance.ModalOpened) {
				mStateMachine.SwitchTo(StateRtsShelterCheckTimeout);
			}
		}
		
		#endregion

		#region ステート_初期化

		/// @brief ステート_初期化
		private void StateStart()
		{
			// Marks the client as running a battle; AfterTreatment and StateSendRtsEndBattle set
			// this back to false.
			if (rts != null) {
				rts.RunningBattle = true;
			}

	
			// Locked because callbacks can write initData. Init data already present goes straight
			// to map loading; NPC and multi battles fetch field data; every other mode, PvP
			// included, searches for a random opponent.
			lock(lockObj) {
				// RTSからの情報があれば、それでstart.
				if (info.initData != null) {
					mStateMachine.SwitchTo(StateLoadMap);	
					// 情報がなければ状態による分岐
				} else {
					if (info.IsNpcBattle() ||info.IsMultiBattle()) {
						mStateMachine.SwitchTo(StateGetMapData);
					} else {
						mStateMachine.SwitchTo(StateSearchingTarget);						
					}
				}
			}
			
		}
		
		#endregion

		#region ステート_初期化情報取得

		/// <summary>
		/// Starts fetching init data and moves on without waiting; StateWaitMapData polls
		/// info.initData. Multi battles copy the JSON the RTS client already holds, or show an
		/// error popup when there is none. NPC battles ask over RTS with a timeout deadline or,
		/// without RTS, send an HTTP command. Both write initData from a callback.
		/// </summary>
		private void StateGetMapData()
		{
			if (info.IsMultiBattle()) {
				// No RTS client or no multi JSON: error popup that ends without a transition.
				if (rts == null || rts.MultiBattleJson == null) {
					errorPopupMessage = MasterText.GetText(111000014);
					skipTransition = true;
					mStateMachine.SwitchTo(StateErrorPopup);
					return;
				} else {
					lock (lockObj) {
						info.initData = rts.MultiBattleJson;
					}
				}
			} else if (info.IsNpcBattle()) {
				if (rts != null) {
					// Registered before NpcInit is sent, and written under lockObj because
					// StateWaitMapData reads initData under the same lock.
					rts.OnReceivedNpcInit = delegate(string json) {
						lock (lockObj) {
							info.initData = json;
						}
					};
					// Deadline measured from now; StateWaitMapData checks it through
					// rts.CheckTimeout.
					battleStartRtsTimeoutSchedule = Rts.GetTimeoutTime(0);
					rts.NpcInit(info.fieldId);
				} else {
					// Without RTS, the request carries the field id and the current server time.
					BattleNpcStart npcAll = new BattleNpcStart();
					npcAll.request.client_data.master_world_field_id = info.fieldId;
					npcAll.request.client_data.event_time = ServerTime.Instance.Now;
					npcAll.onReceive = delegate(string json) {
						//受信処理
						info.initData = json;
					};
					SusanooCommunicationEngine.GetInstance().AddCommand(npcAll);
				}
			}
			// Reached by every branch except the multi error, which returned above.
			SetBattleBgmIdFromFieldId(info.fieldId);
			mStateMachine.SwitchTo(StateWaitMapData);
		}

		/// <summary>
		/// Dark-lord fields use BGM 2 and all others use 1. The lookup reads info.fieldId; its only
		/// caller passes that same value.
		/// </summary>
		private void SetBattleBgmIdFromFieldId(uint masterWorldFieldId)
		{
			if (MasterWorldField.IsDarkLordField(info.fieldId)) {
				battleBgmId = 2;
			} else {
				battleBgmId = 1;
			}
		}

		#endregion

		#region ステート_マップロード

		/// <summary>
		/// Waits until the screen transition is in its loading phase before touching the map. It
		/// then collects garbage, starts the battle lord preload with the init data and moves to
		/// StateWaitPreload. If the view manager was already destroyed, InvalidOperationException
		/// sets error, and later frames skip the preload.
		/// </summary>
		private void StateLoadMap()
		{
			if (Transition.GetInstance().IsNowLoading()) {
				try {
					if (!error) {
						MapEngine.GCBeforeBattle();
						lock (lockObj) {
							// Locked because a callback may replace initData.
							MapEngine.PreloadBattleLord (info.initData);
						}
						mStateMachine.SwitchTo (StateWaitPreload);
					}
				} catch (InvalidOperationException) {
					// ロード中に表示マネージャーが破棄されていた場合はロードしない
					error = true;
				}
			}
		}
		
		#endregion

		#region ステート_バトルリザルトの表示を遅らせる

		/// <summary>バトルリザルト表示開始を遅延させる</summary>
		private void StatePauseBeforeBattleResult()
		{
			// The first call sets the deadline: at Time.time 10 it is 11, or 13 when
			// currentDestructionRate is 100. Later calls wait until Time.time passes it, then stop
			// recording and open the results.
			if (endTime == null) {
				endTime = Time.time + pauseInSecond;
				if (currentDestructionRate == 100) {
					// 敵ゲート破壊時のみSEを再生が被りが激しいので無理矢理がんばる
					endTime += 2f;
				}
			} else if (endTime.Value < Time.time) {
				// 表示開始
				RecordingWrapper.Instance.StopRecording();
				mStateMachine.SwitchTo(StateShowBattleResult);
			}
		}
		
		#endregion

		#region ステート_バトル準備

		/// <summary>バトル準備</summary>
		private void StatePrepareBattle()
		{
			// Polls until the engine has initialized every field object. The BGM play and
			// Transition.End come before the tutorial check, so they repeat on every frame in
			// which the tutorial holds back the start.
			if (!battleEngine.WasInitializedAllFieldObjects()) {
				return;
			}
			if (!info.IsTutorialBattle()) {
				SusanooSoundEngine.GetInstance().Play(battleBgmId);
			}
			Transition.GetInstance().End();

			if (TutorialEngine.Instance.ShouldSkip(Tutorial.Event.StartBattle)) return;

			// Reset here because the next-search path leads back into this state for a new
			// opponent, and flags from the previous opponent must not carry over.
			battleCanceled = false;
			battleStarted = false;
			PrepareBattle();
			SetInteractionPrepareBattleMode();
			// Recording starts here; it is stopped by StateSearchingTarget, before the results and
			// in StateDone.
			RecordingWrapper.Instance.StartRecording();

			mStateMachine.SwitchTo(StateWaitBattleStarted);
		}

		/// <summary>バトル準備の呼び出し</summary>
		private void PrepareBattle()
		{
			// データの取得
			lock (lockObj) {
				// jsonData is read by every Init*UI method, by GetBattleChatInfo and by the result
				// screen.
				jsonData = JsonMapper.ToObject (info.initData);
			}
			// Totals and remaining time captured at preparation; the current* copies are the
			// starting values for the deltas in StateWaitBattle.
			totalEnemyMateria = battleEngine.GetCurrentEnemyMateria();
			totalEnemyOrb = battleEngine.GetCurrentEnemyOrbs();
			currentEnemyMat = totalEnemyMateria;
			currentEnemyOrbs = totalEnemyOrb;
			currentDestructionRate = battleEngine.GetCurrentDestructionRate();
			int battleTotalTime = battleEngine.GetTotalTimeInSeconds();
			currentTimeLeft = battleTotalTime;

			// UI変更
			string[] uis;
			// The order matters: the ChangeUI callback gets the instances by index, so index 3 is
			// the chat UI for multi and tutorial-1 battles and the pre-battle UI for all others.
			if (info.IsMultiBattle() || info.IsTutorialBattle1()) {
				// マルチ戦は戦闘前UIを持たない
				uis = new[] { Var.View.BATTLE_CHARA_SELECTOR, Var.View.BATTLE_PARAMETER, Var.View.BATTLE_AFTER, Var.View.BATTLE_CHAT, Var.View.BATTLE_START };
			} else {
				uis = new[] { Var.View.BATTLE_CHARA_SELECTOR, Var.View.BATTLE_PARAMETER, Var.View.BATTLE_AFTER, Var.View.BATTLE, Var.View.BATTLE_START };
			}
			// StateWaitBattleStarted waits on this flag instead of assuming the callback has run
			// by the time ChangeUI returns.
			prepared = false;
			ViewEngine.GetInstance().ChangeUI(uis,
			                                  delegate(object[] instances) {
				
				// 戦闘情報表示UI（parameter）にセットするデータ
				EnemyData defalutEnemyData = new EnemyData (totalEnemyMateria, totalEnemyOrb, "ememy1", LEAGUE_SELECTION);
				
				// 初期化引数から初期化
				JsonData conf = jsonData[Var.BattleInitialize.CONF];
				// The offense entry whose player id equals the current user supplies the union
				// flag icon; if no master entry exists, unionFlagIcon stays unchanged.
				JsonData offense = jsonData[Var.BattleInitialize.PLAYERS][Var.BattleInitialize.OFFENSE];
				// もしユニオンIDを持っていたらユニオンフラグを設定する
				if (offense != null) {
					for (int i = 0; i < offense.Count; i++) {
						if ((ulong)offense[i][Var.BattleInitialize.PLAYER_ID] == AnimalMain.Instance.UserId) {
							MasterUnionFlag.Element unionFlag = MasterUnionFlag.Get ((uint)offense[i][Var.BattleInitialize.UNION_MASTER_FIELD_OBJECT_ID]);
							if (unionFlag != null) {
								unionFlagIcon = unionFlag.NameLwf;
							}
							break;
						}
					}
				}
				
				// キャラ選択UIの初期化
				InitBattleCharaSelectorUI (instances [0] as BattleCharaSelector);
				// 戦闘情報表示UI（parameter）の初期化
				InitBattleParameterUI (instances [1] as BattleParameter, defalutEnemyData);
				// 戦闘終了時UIの初期化
				InitBattleAfterUI (instances [2] as BattleAfter, conf != null ? (int)conf [Var.BattleInitialize.OFFENSE_COST_LIMIT] : 999, battleTotalTime, defalutEnemyData);
				if (info.IsMultiBattle() || info.IsTutorialBattle1()) {
					// マルチ戦のチャットUIの初期化
					InitBattleChatUI (instances [3] as BattleChat);
				} else {
					// 戦闘開始前UIの初期化
					InitBattleBeforeUI (instances [3] as Ui.Battle, conf != null ? (string)conf [Var.BattleInitialize.MODE] : string.Empty);
				}
				// 戦闘開始メッセージUIの初期化
				InitBattleStartUI (instances [4] as BattleStart);
				
				// PrepareBattleが完了した
				prepared = true;
			},
			null,
			-1);
			// チュートリアル用の処理
			if (info.IsTutorialBattle1()) {
				// Makes the first chat phrase sent in tutorial 1 close the chat main view.
				tutorialChat = true;
			}
		}

		#endregion

		#region キャラ選択UIの初期化

		/// <summary>
		/// Builds the lord and soldier lists from the offense entries of the current user and of
		/// player id 1. Lords are added whatever their quantity; soldiers only when their quantity
		/// is above 0; other types are logged and skipped. Each qualifying player with union units
		/// adds one union gate entry.
		/// </summary>
		private void InitBattleCharaSelectorUI(BattleCharaSelector ui)
		{
			charaSelector = ui;
			ulong playerId = AnimalMain.Instance.UserId;
			lordList = new ListEx<SoldierData>();
			soldierList = new ListEx<SoldierData>();
			JsonData offenseJson = jsonData[Var.BattleInitialize.PLAYERS][Var.BattleInitialize.OFFENSE];
			for (int i = 0; i < offenseJson.Count; i++) {
				JsonData player = offenseJson[i];
				// 自分およびID1
				ulong targetPlayerId = (ulong)player[Var.BattleInitialize.PLAYER_ID];
				// Entries of other players are skipped.
				if (targetPlayerId != playerId && targetPlayerId != 1) {
					continue;
				}

				// データの作成
				JsonData unitsJson = player[Var.BattleInitialize.UNIT];
				for (int unitNo = 0; unitNo < unitsJson.Count; unitNo++) {
					JsonData unit = unitsJson[unitNo];
					uint masterFieldObjectId = (uint)unit[Var.BattleInitialize.MASTER_FIELD_OBJECT_ID];
					int level = (int)unit [Var.BattleInitialize.FIELD_OBJECT_LEVEL];
					int quantity = (int)unit [Var.BattleInitialize.QUANTITY];

					// The master field object of each unit decides which list it joins.
					MasterFieldObject.Element field = MasterFieldObject.Get(masterFieldObjectId);
					if (field.IsLord()) {
						lordList.Add(new MySoldierData(field.NameLwf, level, quantity, field));
					} else if (field.IsSoldier()) {
						if (quantity > 0) {
							soldierList.Add(new MySoldierData(field.NameLwf, level, quantity, field));
						}
					} else {
						ErrorEngine.LogWarning("unsupported type " + field.Type);
					}
				}

				// ユニオンユニットの有無
				JsonData unionJson = player[Var.BattleInitialize.UNION_UNIT];
				// Example: an entry with two union units adds one gate entry, with level 1 and
				// quantity 1.
				if (unionJson.Count > 0) {
					soldierList.Add(new MySoldierData(UNION_GATE, 1, 1, null));
				}
			}

			// unionFlagIcon was set in the ChangeUI callback before this call.
			charaSelector.init(soldierList, lordList, unionFlagIcon);
			// スキル使用時の処理
			charaSelector.AddEH(BattleCharaSelectorEvent.USE_SKILL, () => {
				MySoldierData nowSelected = charaSelector.getNowSolderData() as MySoldierData;
				battleEngine.ActivateSkill(nowSelected.master.Id);
			});
		}

		#endregion

		#region 戦闘情報表示UI（parameter）の初期化

		/// <summary>
		/// Shows the player's own materia and orb, with their limits cast to int, next to the enemy
		/// data.
		/// </summary>
		private void InitBattleParameterUI(BattleParameter ui, EnemyData enemyData)
		{
			parameter = ui;
			// 自分のマテリアとオーブ
			Data userData = AnimalMain.Instance.UserData;
			GameData gameData = new GameData ((int)userData.Materia.Value, (int)userData.Materia.Limit, (int)userData.Orb.Value, (int)userData.Orb.Limit);
			parameter.init (gameData, enemyData);
		}

		#endregion

		#region 戦闘終了時UIの初期化

		/// <summary>
		/// Needs at least three star conditions from MasterExchange and throws otherwise; the first
		/// three become the destruction thresholds shown. Win trophies are set, and non-tutorial
		/// battles get a surrender button behind a confirmation popup.
		/// </summary>
		private void InitBattleAfterUI(BattleAfter ui, int offenseCost, int battleTotalTime, EnemyData enemyData)
		{
			after = ui;
			// 破壊率制限の表示
			List<int> damageCondision = MasterExchange.GetStarConditions(true);// trueは一番いいやつ（めも）
			if (damageCondision.Count < 3) {
				throw new InvalidOperationException("not enough damage condition" + damageCondision.Count);
			}

			after.init(offenseCost, battleTotalTime, 0, enemyData, info.IsMultiBattle() || info.IsTutorialBattle1(),
			           info.IsPvpBattle(), damageCondision [0], damageCondision [1], damageCondision [2]);
			after.setTrophyNum(battleEngine.GetTrophiesOnWin());
			if (!info.IsTutorialBattle()) {
				// 降参ボタンを追加
				after.AddEH(BattleAfterEvent.ON_SURRENDER, () => {
					ViewEngine ve = ViewEngine.GetInstance();
					LwfPopupWindow.ButtonDelegator popupDel = () => { /*何もしない*/ };
					ve.ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, MasterText.GetText(50000001u), string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, null, () => {
						// A multi surrender removes the selector, disables the button, clears
						// input and sets isSurrender. The end command goes out only when an RTS
						// client exists, and StateWaitBattle quits once the response arrives.
						// Other modes quit the engine at once.
						if (info.IsMultiBattle()) {
							ViewEngine.GetInstance().RemoveUI(Var.View.BATTLE_CHARA_SELECTOR);
							after.DisableSurrenderButton();
							SetInteractionNull();
							isSurrender = true;
							//リプレイのときは除外
							if (rts != null) {
								battleEngine.SendEndBattleCommand();
							}
						} else {
							battleEngine.QuitBattle();
						}
					}, popupDel);
				});
			}
		}
		#endregion

		#region マルチ戦チャットUIの初期化
		/// <summary>
		/// Reads the chat data from jsonData, so PrepareBattle must have parsed it before the UI
		/// callback runs.
		/// </summary>
		private void InitBattleChatUI(BattleChat ui)
		{
			battleChat = ui;
			InitBattleChat();
		}	
		#endregion
	
		#region 戦闘前UIの初期化

		/// <summary>
		/// Fills the pre-battle data by mode. PvP gets trophies, with the loss shown negative (12
		/// becomes -12), its own league ids from the matching offense entry, and the defender's
		/// name and league. NPC and multi battles get the field name from master data, and
		/// tutorials get nothing; any other mode throws.
		/// </summary>
		private void InitBattleBeforeUI(Ui.Battle ui, string battleMode)
		{
			before = ui;
			BattleBeforeData datas = new BattleBeforeData();
			int needMateria;// 維持に必要なマテリアの量
			bool enableNextMap;
			Data userData = AnimalMain.Instance.UserData;
			// needMateria and enableNextMap come from the user data; enableNextMap is further
			// limited to modes where CanGoToNextField holds.
			userData.CanPurchasePvp(out needMateria, out enableNextMap);
			JsonData offense = jsonData[Var.BattleInitialize.PLAYERS][Var.BattleInitialize.OFFENSE];
			JsonData defense = jsonData[Var.BattleInitialize.PLAYERS][Var.BattleInitialize.DEFENSE];
			string enemyName = string.Empty;
			string leagueName = string.Empty;
			int winTrophy = 0;
			int loseTrophy = 0;
			if (info.IsPvpBattle()) {
				loseTrophy = battleEngine.GetTrophiesOnLose() * -1;
				winTrophy = battleEngine.GetTrophiesOnWin();
				if (offense != null) {
					for (int i = 0; i < offense.Count; i++) {
						if ((ulong)offense[i][Var.BattleInitialize.PLAYER_ID] == AnimalMain.Instance.UserId) {
							// Kept on the instance; StateShowBattleResult looks up the league
							// bonuses with them.
							leagueId = (uint)offense[i][Var.BattleInitialize.PERSONAL_LEAGUE_ID];
							unionLeagueId = (uint)offense[i][Var.BattleInitialize.MASTER_UNION_LEAGUE_ID];
							break;
						}
					}
				}
				if (defense != null) {
					// defense is read as a single object here, while offense is walked as an
					// array.
					enemyName = (string)defense[Var.BattleInitialize.PLAYER_NAME];
					MasterPersonalLeague.Element leagueElement = MasterPersonalLeague.Get((uint)defense[Var.BattleInitialize.PERSONAL_LEAGUE_ID]);
					if (leagueElement != null) {
						leagueName = MasterText.GetText(leagueElement.Name);
					}
				}
			} else if (info.IsNpcBattle() || info.IsMultiBattle()) {
				MasterWorldField.Element fieldElement = MasterWorldField.Get (info.fieldId);
				if (fieldElement != null) {
					enemyName = MasterText.GetText (fieldElement.Name);
				} else {
					ErrorEngine.LogWarning("no master world field for " + info.fieldId);
					enemyName = string.Empty;
				}
			} else if (info.IsTutorialBattle()) {
				//何もせず通り抜ける
			} else {
				throw new InvalidOperationException("Not implemented : " + battleMode);
			}

			datas.enemyName = enemyName;
			datas.leagueName = leagueName;
			datas.loseTrophy = loseTrophy;
			datas.winTrophy = winTrophy;
			// Multi and tutorial-1 battles show no countdown.
			if (info.IsMultiBattle() || info.IsTutorialBattle1()) {
				datas.remainTime = 0;
			} else {
				datas.remainTime = WAIT_BATTLE_TIME;
			}
			datas.enableNextMap = enableNextMap && info.CanGoToNextField();
			datas.needMateriaNum = needMateria;
			datas.isPvp = info.IsPvpBattle();
			datas.isMulti = info.IsMultiBattle() || info.IsTutorialBattle1();
			// StartingBattle is the callback through which this UI starts the battle.
			before.init(datas, StartingBattle);
		}

		#endregion

		#region 戦闘開始メッセージUIの初期化

		/// <summary>
		/// Kept so StateStartBattle can show the start message.
		/// </summary>
		private void InitBattleStartUI(BattleStart ui)
		{
			startMessage = ui;
		}

		#endregion

		#region 戦闘開始メッセージのコールバック

		/// <summary>戦闘開始メッセージ後の戦闘ボタン（画面タップでOn）</summary>
		/// <param name="world">タッチ位置（使わない）</param>
		private void TapForStartingBattle(Vector3 world)
		{
			// 戦闘開始
			ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK_CANCEL, MasterText.GetText(50000000u), string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null, null, () => {
				//戦闘開始
				battleStarted = true;
			});
		}
		/// <summary>戦闘スタート</summary>
		private void StartingBattle()
		{
			// OKを押したので、「戦闘しますよ」ポップアップをキャンセル
			ViewEngine.GetInstance().HidePopup();

			// 戦闘開始
			battleStarted = true;
			battleCanceled = false;
		}

		#endregion
		
		#region ステート_メタ

		/// <summary>
		/// Part of rebuilding RTS after the video-share disconnect; StateWaitMeta polls
		/// metaAll.response.
		/// </summary>
		private void StateRequestMeta()
		{
			// メタ情報取得
			metaAll = new MetaAll(true);
			SusanooCommunicationEngine.GetInstance().AddCommand(metaAll);
			mStateMachine.SwitchTo(StateWaitMeta);
		}
		
		#endregion
		#region ステートリクエスト_PlayerFieldAll
		/// <summary>
		/// 受信したプレイヤーデータのJson
		/// </summary>
		
		public string PlayerJson {
			// Raw JSON from the player data reply, set together with the parsed user data.
			get;private set;
		}

		/// <summary>
		/// Reloads player data at the end of a session, after leaving the result screen or after an
		/// error popup. StateWaitPlayerData waits for UserData to become non-null, which works
		/// because StateStartBattle or the error path cleared it earlier.
		/// </summary>
		private void StateRequestPlayerData()
		{
			//player data
			PlayerFieldAll playerAll = new PlayerFieldAll();
			playerAll.request.SetUseMaster();
			playerAll.onReceive = delegate(string json)
			{
				PlayerJson = json;
				//プレイヤーデータのロード
				AnimalMain.Instance.UserData = Data.Load(json);
			};
			SusanooCommunicationEngine.GetInstance().AddCommand(playerAll);
			mStateMachine.SwitchTo(StateWaitPlayerData);
		}
		
		#endregion
		#region ステート_RTS接続

		private void StateRtsConnect()
		{
			if (SusanooConstants.USE_RTS_CONNECTION) {
				// Uses the host, port and token from the metadata response, so StateWaitMeta must
				// have seen a response first.
				rtsConnect = new RtsConnect(Rts.SharedInstance().RtsMain, metaAll.response.rts.host, metaAll.response.rts.port, metaAll.response.rts.session_token);
			}
			mStateMachine.SwitchTo(StateWaitRtsConnect);
		}
		
		#endregion
		
		#region ステート_シェルターのタイムアウト判定

		/// <summary>
		/// Throws once the deadline recorded when the shelter started has passed; otherwise RTS is
		/// rebuilt, starting with a metadata request.
		/// </summary>
		private void StateRtsShelterCheckTimeout()
		{
			if (Time.realtimeSinceStartup > shelterTimeout) {
				throw new SusanooException(MasterText.GetText(111000023u), true);
			}

			mStateMachine.SwitchTo(StateRequestMeta);
		}

		#endregion

		#region ステート_検索中

		/// <summary>
		/// Clears initData under the lock so that only the new search reply can end the wait, then
		/// requests a random battle, which also yields the start deadline. Recording is stopped
		/// while a new opponent is fetched.
		/// </summary>
		private void StateSearchingTarget()
		{
			lock (lockObj) {
				info.initData = null;
			}
			AnimalMain.Instance.UserData.RequestRandomBattle(rts, out battleStartRtsTimeoutSchedule, json =>
			{
				lock (lockObj) {
					info.initData = json;
				}
			});
			RecordingWrapper.Instance.StopRecording();
			
			mStateMachine.SwitchTo(StateWaitSearchingTarget);
		}
		
		#endregion

		#region ステート_バトルを終了する旨をRSに送信

		/// <summary>
		/// Reached only when units were placed. It sends the end-battle command with a fresh
		/// deadline, marks the client idle and turns on ping commands. Without RTS it goes straight
		/// to waiting, which then skips ahead.
		/// </summary>
		private void StateSendRtsEndBattle()
		{
			if (rts != null) {
				battleEndRtsTimeoutSchedule = Rts.GetTimeoutTime(0);
				battleEngine.SendEndBattleCommand();
				rts.RunningBattle = false;
				rts.ShouldSendPingCommand = true;
			}
			mStateMachine.SwitchTo(StateWaitRtsEndBattle);
		}
		
		#endregion
		
		#region ステート_リザルト表示

		/// <summary>
		/// Maps the destruction rate to a star level through MasterExchange, and the level to a
		/// score and a sound id. Example: level 2 in PvP gives score win2, sound 12 and damageLV 3,
		/// while in a multi battle any level below 3 scores lose. A level outside 0 to 3 throws.
		/// </summary>
		private void StateShowBattleResult()
		{
			BattleResult result = battleEngine.GetResult();
			destructionRate = result.inflictedDamage;
			
			string score = "lose";
			uint seId = 10;
			int destructionLevel = MasterExchange.GetStarConditionFromDestructionRate(destructionRate, true);  // 2個しか設定が無いとして取得（一番上）
			int trophies = MasterExchange.GetOffenseTrophy(destructionRate, result.trophiesToGainOnWin, result.trophiesToGainOnLose);
			// damageLV counts from 1, so level 0 shows as 1.
			int damageLV = destructionLevel + 1;	// 一番下が1で始まる番号

			switch (destructionLevel) {
			case 3:
				score = "win3";
				seId = 13;
				break;
			case 2:
				if (info.IsMultiBattle()) {
					score = "lose";
				} else {
					score = "win2";
				}
				seId = 12;
				break;
			case 1:
				if (info.IsMultiBattle()) {
					score = "lose";
				} else {
					score = "win1";
				}
				seId = 11;
				break;
			case 0:
				break;
			default:
				throw new InvalidOperationException("unsupported # of stars " + destructionLevel);
			}

			// 撃破報酬取得
			bool getBonus = false;
			// Bonuses apply only to PvP wins: a found league gives its materia, orb and name.
			// Union bonuses also need a nonzero union league id.
			int treasureNum = result.numTreasureBoxes;
			int leagueBonusMateria = 0;
			int leagueBonusOrb = 0;
			int unionLeagueBonusMateria = 0;
			int unionLeagueBonusOrb = 0;
			string leagueName = LEAGUE_PRE_SELECTION;
			string unionLeagueName = string.Empty;
			if (info.IsPvpBattle()) {
				MasterPersonalLeague.Element leagueElement = MasterPersonalLeague.Get(leagueId);
				if (leagueElement != null) {
					// For level 0, score still holds lose here.
					if (score != "lose") {
						// 勝った
						getBonus = true;
						leagueBonusMateria = (int)leagueElement.BonusMateria;
						leagueBonusOrb = (int)leagueElement.BonusOrb;
						leagueName = leagueElement.NameLwf;
					}
				} else {
					ErrorEngine.LogWarning("no master league for id " + leagueId);
				}
				if (getBonus && unionLeagueId != 0) {
					// ユニオン関係の報酬
					MasterUnionLeague.Element ulElement = MasterUnionLeague.Get(unionLeagueId);
					if (ulElement != null) {
						unionLeagueBonusMateria = (int)ulElement.BonusMateria;
						unionLeagueBonusOrb = (int)ulElement.BonusOrb;
						unionLeagueName = ulElement.NameLwf;
					} else {
						ErrorEngine.LogWarning("no master union league for id " + unionLeagueId);
					}
				}
			}

			// ジャンルSEを停止
			SusanooSoundEngine.GetInstance().Stop(MasterSound.SoundCategory.ME, true);

			// 結果に応じたSEを鳴らす
			SusanooSoundEngine.GetInstance().Play(seId);

			bool shouldShowShareButton = RecordingWrapper.Instance.IsRecordingSupported() && Settings.SharedInstance().AllowRec;
			// The reward is what the enemy lost: 1000 in total with 400 left gives 600.
			int rewardMateria = totalEnemyMateria - result.remainingMateria;
			int rewardOrb = totalEnemyOrb - result.remainingOrbs;
			// Multi battles list every offense player with that player's destruction rate and
			// units; the union flag is added only when that player committed union units.
			if (info.IsMultiBattle()) {
				// マルチ戦はUIを変える
				ViewEngine.GetInstance().ChangeUI(Var.View.BATTLE_RESULT_MAIN, (object raw) =>
				{
					BattleResultMain brm = raw as BattleResultMain;
					// プレイヤー情報を格納したリストを作る
					ListEx<BattleResultMultiUserData> resultMultiData = new ListEx<BattleResultMultiUserData>();
					JsonData jsonPlayers = jsonData[Var.BattleInitialize.PLAYERS][Var.BattleInitialize.OFFENSE];
					for(int i = 0; i < jsonPlayers.Count; i++) {
						JsonData player = jsonPlayers[i];
						ulong playerId = (ulong)player[Var.BattleInitialize.PLAYER_ID];
						bool me = playerId == AnimalMain.Instance.UserId;
						string name = (string)player[Var.BattleInitialize.PLAYER_NAME];
						uint unionMasterId = (uint)player[Var.BattleInitialize.UNION_MASTER_FIELD_OBJECT_ID];
						string unionFlag = null;
						if(result.unionUnitsCommitted[playerId]) {
							unionFlag = MasterUnionFlag.GetNameLwfById(unionMasterId);
						}
						BattleResultMultiUserData singlePlayerData = new BattleResultMultiUserData(playerId, name, me, result.destructionRate[playerId],
						                                                                           result.usedLords[playerId], result.usedSoldiers[playerId], unionFlag);
						resultMultiData.Add(singlePlayerData);
					}
					// Runs inside the callback, so it replaces the captured reward just before
					// initMulti: 100 percent destruction gives the full totals.
					if(destructionRate == 100) {
						// 撃破率が100なら、当然全部消費する
						rewardMateria = totalEnemyMateria;
						rewardOrb = totalEnemyOrb;
					}
					brm.initMulti (score, rewardMateria, rewardOrb, trophies, treasureNum, destructionRate, damageLV, leagueName, getBonus,
					               leagueBonusMateria, leagueBonusOrb, unionLeagueName, unionLeagueBonusMateria, unionLeagueBonusOrb, info.IsPvpBattle(), resultMultiData, shouldShowShareButton);

					brm.AddEH(Var.View.EVENT_BACK_HOME_BATTLE_RESULT_MAIN, () => {});
				});
				// Uses the lobbyChat saved when the battle started; StateWaitBattleResult updates
				// this engine every frame.
				battleResultChatEngine = new BattleResultChatEngine(lobbyChat);
				battleResultChatEngine.Initialize();
			} else {
				ViewEngine.GetInstance().ChangeUI(Var.View.BATTLE_RESULT_MAIN, (object raw) =>
				{
					BattleResultMain brm = raw as BattleResultMain;
					// Single battles read unit usage for the current user only, and show
					// unionFlagIcon only if union units were committed.
					brm.init (score, rewardMateria, rewardOrb, trophies, treasureNum, destructionRate, damageLV, leagueName, getBonus,
					          leagueBonusMateria, leagueBonusOrb, unionLeagueName, unionLeagueBonusMateria, unionLeagueBonusOrb,
					          result.usedLords[AnimalMain.Instance.UserId],
					          result.usedSoldiers[AnimalMain.Instance.UserId],
					          result.unionUnitsCommitted[AnimalMain.Instance.UserId] ? unionFlagIcon : null,
					          info.IsPvpBattle(), shouldShowShareButton);
					brm.AddEH(Var.View.EVENT_BACK_HOME_BATTLE_RESULT_MAIN, () => {});
				});
			}
			
			mStateMachine.SwitchTo(StateWaitBattleResult);
		}
		
		#endregion
		
		#region ステート_バトル開始

		/// <summary>
		/// For non-tutorial battles it keeps the lobby chat and then clears the user data;
		/// StateWaitPlayerData later waits for the reload to replace it. The pre-battle UI is
		/// removed, the selector is attached to the engine before StartBattle, and input switches
		/// to unit placement.
		/// </summary>
		private void StateStartBattle()
		{
			ViewEngine.GetInstance().HidePopup();

			if (!info.IsTutorialBattle()) {
				lobbyChat = AnimalMain.Instance.UserData.lobbyChat;
				AnimalMain.Instance.UserData = null;
			}

			ViewEngine.GetInstance().RemoveUI(Var.View.BATTLE);
			//RTSにキーを流し込みだす前にキャラセレクトを設定していないと死亡時falseの状態でキーが流れていってしまう
			battleEngine.SetCharaSelectUI(ViewEngine.GetInstance().GetUIController<BattleCharaSelector>(Var.View.BATTLE_CHARA_SELECTOR));
			startMessage.Show();
			after.Show();
			battleEngine.StartBattle();
			SetInteractionPutSoldierMode();
			TutorialEngine.Instance.Event(Tutorial.Event.BattleStarted);
			mStateMachine.SwitchTo(StateWaitBattle);
			// ジャンルSEを再生
			SusanooSoundEngine.GetInstance().Play(15u);
		}
		#endregion
		#region ユニット配置処理

		/// <summary>
		/// Tap handler during battle. CanPlaceOffenseUnit takes the position by ref, so the
		/// placement uses the position it returns. Multi battles send the placement through the
		/// engine with the gate mapped to id 111000; single battles place directly when the
		/// selected unit's count is above 0. Failed taps show a toast, and an invalid spot also
		/// shows the allowed territory.
		/// </summary>
		private void PutSoldier(Vector3 positionInGrid)
		{
			if (TutorialEngine.Instance.ShouldSkip(Tutorial.Event.PlaceUnit, positionInGrid)) return;
			// ビルドモードの場合はやらない
			if (!MapRootObject.Instance.CannotPutSoldier) {
				// 配置処理
				if (selectedUnit != null && battleEngine.CanPlaceOffenseUnit(ref positionInGrid)) {
					// 置こうとしたのが選択キャラなら
					BattleCharaSelector charaS = ViewEngine.GetInstance().GetUIController<BattleCharaSelector>(Var.View.BATTLE_CHARA_SELECTOR);
					// アクティブスキルで無効化中は除外
					if (!charaS.IsDisableByActiveSkill) {
						MySoldierData nowSelected = charaS.getNowSolderData() as MySoldierData;
						if (info.IsMultiBattle()) {
							//マルチ戦ならRTS経由でユニットの配置命令を送る
							if (nowSelected != null && charaS.canPutNowSoldier()) {
								// putChara runs before the placement command is sent.
								charaS.putChara();
								uint actualId = 0;
								if(nowSelected.getName() == UNION_GATE) {
									actualId = 111000;
								} else {
									actualId = nowSelected.master.Id;
								}
								battleEngine.PutUnitForMulti(positionInGrid.x, positionInGrid.y, actualId, nowSelected.getLv(), nowSelected.getName());
							}
						} else {
							// 選択キャラが存在する
							if (nowSelected != null && nowSelected.getNum() > 0) {
								if (nowSelected.getName() == UNION_GATE) {
									// ユニオンユニットの配置
									battleEngine.PutUnionUnits(positionInGrid.x, positionInGrid.y);
								} else {
									// 通常の配置
									battleEngine.PutSoldier(positionInGrid.x, positionInGrid.y, nowSelected.master.Id, nowSelected.getLv());
								}
								((LWF.Object)charaS.mc).lwf.Unfreeze(-1);
							}
						}
					}
				} else if (selectedUnit == null) {
					Toast.SharedInstance().PopupMessage(MasterText.GetText(50000006u), Color.red);
				} else if (!battleEngine.CanPlaceOffenseUnit(ref positionInGrid)) {
					Toast.SharedInstance().PopupMessage(MasterText.GetText(50000007u), Color.red);
					// 置けないところがタップされたので、配置可能領域を示す
					battleEngine.EmergeTerritory();
				}
			}
		}

		/// <summary>カットイン動作中かどうか</summary>
		/// <returns><c>true</c>, if cut in was checked, <c>false</c> otherwise.</returns>
		private bool CheckCutIn()
		{
			// Passed to Interaction as a callback in the placement and pointer modes.
			return MapRootObject.Instance.IsCutInDisplaying;
		}

		#endregion
		#region 操作周りの初期化

		/// <summary>戦闘開始前モードのインタラクション登録</summary>
		private void SetInteractionPrepareBattleMode()
		{
			if (info.IsMultiBattle()) {
				//マルチ戦ではメッセージ受信時に戦闘の開始を行うので
				// ここではインタラクション登録を行わない
				Interaction.Instance.SetCallbacks(null, null, null, null, null, null);
			} else {
				// Single battles start from a tap, which opens a confirmation popup.
				Interaction.Instance.SetCallbacks(this.TapForStartingBattle, null, null, null, null, null);
			}
		}
		/// <summary>ユニット配置モードのインタラクション登録</summary>
		private void SetInteractionPutSoldierMode()
		{
			// The tap and the second callback both place units.
			Interaction.Instance.SetCallbacks(this.PutSoldier, this.PutSoldier, null, null, this.CheckCutIn, null);
		}
		/// <summary>戦闘かめらポインタ表示モードのインタラクション登録</summary>
		private void SetInteractionPutBattlePointerMode()
		{
			Interaction.Instance.SetCallbacks(this.PutBattlePointer, null, null, null, this.CheckCutIn, null);
		}

		/// <summary>インタラクションのコールバックをクリア</summary>
		private void SetInteractionNull()
		{
			Interaction.Instance.SetCallbacks(null, null, null, null, null, null);
		}

		#endregion
		
		#region ステート_戦闘スタートを同期化

		/// <summary>
		/// Clears the received flag and registers the start handler before telling RTS the client
		/// is ready; StateWaitSyncStartBattle then polls. The handler writes under lockObj.
		/// </summary>
		private void StateSyncStartBattle()
		{
			lock (lockObj) {
				multiBattleStartedReceived = false;
			}
			
			rts.OnReceivedMultiBattleStarted = delegate(float waitTime) {
				lock (lockObj) {
					multiBattleStartWaitTime = waitTime;
					multiBattleStartedReceived = true;
				}
			};
			rts.MultiBattleReady();
			
			mStateMachine.SwitchTo(StateWaitSyncStartBattle);
		}
		
		#endregion

		#region ステート_戦闘中

		/// <summary>戦闘中</summary>
		private void StateWaitBattle()
		{
			// The whole step pauses while the RTS client is disconnected.
			if (rts != null && !rts.IsConnected) {
				return;
			}
			battleEngine.Update();
			if (charaSelector != null && charaSelector.IsCutInActive && !SusanooPlugin.IsPaused()) {
				//何らかの原因でカットインがポーズ状態にならなかったらキャラを操作不能にしてはいけない
				charaSelector.IsCutInActive = false;
			}
			if (charaSelector == null) {
				return;
			}
			// Only a non-null selection replaces selectedUnit, so it keeps the last unit chosen.
			MySoldierData candidate = charaSelector.getNowSolderData() as MySoldierData;
			if (candidate != null) {
				// 誰か選択
				selectedUnit = candidate;
				TutorialEngine.Instance.Event(Tutorial.Event.UnitSelected);
			}

			if (parameter == null) {
				// 何かの理由で後から入るつもりのステートの入る戦闘敗北時初期化を待っている等
				return;
			}
			// Example: shown 500, engine 450 sends 50 to the UI and makes 450 the new base;
			// increases are ignored.
			int nowMat = battleEngine.GetCurrentEnemyMateria();
			if (currentEnemyMat > nowMat) {
				int movedMateria = currentEnemyMat - nowMat;
				parameter.moveMateria(movedMateria, movedMateria);
				currentEnemyMat = nowMat;
			}
			int nowOrb = battleEngine.GetCurrentEnemyOrbs();
			if (currentEnemyOrbs > nowOrb) {
				int movedOrb = currentEnemyOrbs - nowOrb;
				parameter.moveOrb(movedOrb, movedOrb);
				currentEnemyOrbs = nowOrb;
			}
			if (after == null) {
				// 何かの理由で後から入るつもりのステートの入る戦闘敗北時初期化を待っている等
				return;
			}
			// マルチ戦はコストが減ることがあるので常にチェック
			if (info.IsMultiBattle() ||info.IsTutorialBattle1()) {
				after.setCharaCost(battleEngine.GetOffenseUnitCost());
			}
			// Destruction is reported only when it rises: 30 to 45 sends 15.
			int destructionRate = battleEngine.GetCurrentDestructionRate();
			if (destructionRate > currentDestructionRate) {
				after.damage(destructionRate - currentDestructionRate);
				currentDestructionRate = destructionRate;
			}
			// The countdown updates only when the time drops.
			int restTime = battleEngine.GetTimeLeft();
			if (currentTimeLeft > restTime) {
				after.countDown(restTime);
				// 残り時間を更新
				currentTimeLeft = restTime;
			}

			// チュートリアル戦闘の終了
			if (info.IsTutorialBattle() && !TutorialEngine.Instance.ShouldSkip(Tutorial.Event.ExitBattle)) {
				// 演出表示中のポップアップを消去
				ViewEngine.GetInstance().HidePopup();
				// インタラクションのコールバックをクリアにしておかないと、撤退時以外のタップに反応して機体が出てしまうため。
				Interaction.Instance.SetCallbacks(null, null, null, null, null, null);
				// The tutorial battle ends without a result screen; it goes straight to StateDone
				// with a centered transition.
				TutorialEngine.Instance.Event(Tutorial.Event.ExitBattle);
				isTransitionEffectCenter = true;
				mStateMachine.SwitchTo(StateDone);
				return;
			}

			//マルチ戦時はOtherPlayerSurrenderFuncからも降参する
			if (info.IsMultiBattle() && isSurrender) {
				// After a multi surrender, the battle quits only once the end-battle response
				// exists.
				if (battleEngine.EndBattleCommandResponse != null) {
					battleEngine.QuitBattle();
				}
			}

			// On finish, tutorials stop here and wait for the tutorial exit above. Otherwise input
			// and surrender are turned off. With placed units the end is confirmed by the server
			// first; with none the command is sent without waiting and the session ends.
			if (battleEngine.IsFinished) {
				TutorialEngine.Instance.Event(Tutorial.Event.BattleEnded);

				//チュートリアル戦闘の終了チェック
				if (info.IsTutorialBattle()) {
					// チュートリアルではここで処理を終える
					return;
				} else {
					ViewEngine.GetInstance().HidePopup();
					Interaction.Instance.SetCallbacks(null, null, null, null, null, null);
					
					after.DisableSurrenderButton();
					
					if (battleEngine.GetPutUnitNumber() > 0) {
						// 置いたキャラがいる
						mStateMachine.SwitchTo(StateSendRtsEndBattle);
					} else {
						//リプレイのときは除外
						if (rts != null) {
							battleEngine.SendEndBattleCommand();
						}
						isTransitionEffectCenter = true;
						mStateMachine.SwitchTo(StateDone);
					}
				}
			}

			// The lord loop below still runs on the frame in which the state switches.
			bool needMenuTestUpdate = false;// 何かGUIを更新する必要があればtrue
			charaSelector.btnHideSkillWait();
			for (int i = 0; i < lordList.Count; i++) {
				MySoldierData nowSelectedUnit = lordList[i] as MySoldierData;
				// UIへ反映
				int getCharge = 0;
				// Tutorial battles use player id 1, matching the unit lists built for id 1.
				ulong playerId = info.IsTutorialBattle() ? 1 : AnimalMain.Instance.UserId;
				int isSkilling = 0;//KVにおけるbool回避のため 0はfalseなので
				// getCharge and isSkilling come back by ref; isSkilling is 1 while a skill runs.
				SusanooPlugin.LordStatus lordStatus = battleEngine.GetLordCharge(playerId, nowSelectedUnit.master.Id, nowSelectedUnit.getLv(), ref getCharge, ref isSkilling);
			
				if (isSkilling == 1) {
					charaSelector.UsedSkill(i);
					charaSelector.btnSkillFinish(i);
				}
				// Freeze disables an enabled button, Dead marks a button dead once and
				// NotInitialized does nothing. Any other status enables the button and redraws the
				// gauge when the charge has changed.
				switch (lordStatus) {
				case SusanooPlugin.LordStatus.Freeze:
					if (charaSelector.IsEnableButton(i)) {
						// 使えるのに凍結なので、使用不可化
						needMenuTestUpdate = true;
						charaSelector.btnSetDisable(i);
					}
					break;
				case SusanooPlugin.LordStatus.Dead:
					if (!charaSelector.IsDead(i)) {
						// 完全使用不可化
						needMenuTestUpdate = true;
						charaSelector.Dead(i);
					}
					break;
				case SusanooPlugin.LordStatus.NotInitialized:
					break;
				default:
					if (isSkilling == 0) {
						if (!charaSelector.IsEnableButton(i)) {
							charaSelector.btnSetEnable(i);
						}

						if (nowSelectedUnit.charge != getCharge) {
							needMenuTestUpdate = true;
							charaSelector.btnSkillGaugeSetNum(i, getCharge, 100);
						}

						// Fires the tutorial event on every frame in which the charge is 100 or
						// more.
						if (getCharge >= 100) {
							TutorialEngine.Instance.Event(Tutorial.Event.ActiveSkillReady);
							needMenuTestUpdate = true;
						}
					} else {
						needMenuTestUpdate = true;
					}
					break;
				}
				// Stored so the next frame redraws the gauge only on a change.
				nowSelectedUnit.charge = getCharge;
			}

			// マルチ戦時のチャットメッセージ関連
			if (info.IsMultiBattle() || info.IsTutorialBattle1()) {
				CheckInteractionForBattleChat();
			}

			// Unfreezes the selector's LWF movie only when something it shows has changed.
			if (needMenuTestUpdate) {
				((LWF.Object)charaSelector.mc).lwf.Unfreeze(6);
			}
		}

		/// <summary>マルチ戦チャットを取得して初期化</summary>
		private void InitBattleChat()
		{
			// Builds the chat data from jsonData and shares the user list as othersInfo. It gives
			// the engine the other players' ids for balloon colors and the surrender handler, then
			// initializes the chat UI.
			List<ulong> otherPlayersId;
			GetBattleChatInfo(out battleChatUsersData, out battleChatTabCategories, out battleChatFirstPhrase, out otherPlayersId);
			// プロフィール更新用
			othersInfo = battleChatUsersData;

			// チャットからの吹き出し用の色情報インデックス
			battleEngine.InitBattleChatColorInfo(otherPlayersId);
			// マルチ戦チャットに登録されているユーザが降参したときの処理
			battleEngine.SetOtherPlayerSurrenderFunc(battleChat.Surrender);
			//mcの初期化を行う
			battleChat.Init(battleChatUsersData, battleChatTabCategories, battleChatFirstPhrase);
		}

		/// <summary>
		/// Drains every pending chat event each frame and acts only on the last non-null one;
		/// earlier events from the same frame are dropped.
		/// </summary>
		private void CheckInteractionForBattleChat()
		{
			EventInfo latestEvent = null;
			EventInfo ev;
			while (ViewEngine.GetInstance().TryPopEvent(Var.View.BATTLE_CHAT, out ev)) {
				if(ev != null) {
					latestEvent = ev;
				}
			}
			if (latestEvent != null) {
				object[] attachedData = latestEvent.AttachedData;
				switch (latestEvent.Name) {
				case Var.View.OPEN_BATTLE_CHAT_EVENT:
					battleChat.ShowMain();
					TutorialEngine.Instance.Event(Tutorial.Event.OpenChat);
					break;
				case Var.View.CONTRIBUTE_BATTLE_CHAT_EVENT:
					// Index 2 of the attached data holds the phrase id and index 1 the tab
					// category, in the positions the chat UI sends them.
					uint messageId = (uint)attachedData[2];
					SendBattleChatMessage(messageId);
					if (tutorialChat) {
						battleChat.HideMain();
						tutorialChat = false;
					}
					break;
				case Var.View.PRESS_TAB_BATTLE_CHAT_EVENT:
					ListEx<BattleChatPhraseData> phrases = GetPhrasesForTab((uint)attachedData [1]);
					battleChat.setBtnContributeTxt(phrases);
					break;
				// Restores the input mode after the pointer toggle: pointer on takes priority,
				// then a surrender clears input, else unit placement returns.
				case Var.View.PRESS_POINTER_BATTLE_CHAT_EVENT:
					//Interactionのモードを切り戻す
					if (battleChat.IsBattlePointerOn) {
						SetInteractionPutBattlePointerMode();
					} else if (isSurrender) {
						SetInteractionNull();
					} else {
						SetInteractionPutSoldierMode();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Returns chat data through out parameters: one entry, with a default icon key and trophy
		/// count, for each offense player other than the current user and id 1. It also returns the
		/// category list and the phrases of the first category.
		/// </summary>
		public void GetBattleChatInfo(
			/* outで情報を返す */
			out ListEx<BattleChatUserData> usersData,
			out ListEx<uint> tabCategories,
			out ListEx<BattleChatPhraseData> phrase,
			out List<ulong> otherPlayersId) {
			// プレイヤー情報を格納したリストを作る
			usersData = new ListEx<BattleChatUserData>();
			otherPlayersId = new List<ulong>();
			JsonData jsonPlayers = jsonData[Var.BattleInitialize.PLAYERS][Var.BattleInitialize.OFFENSE];
			for (int i = 0; i < jsonPlayers.Count; i++) {
				JsonData player = jsonPlayers[i];
				ulong playerId = (ulong)player[Var.BattleInitialize.PLAYER_ID];
				//自分およびID1ならスルー
				if (playerId == AnimalMain.Instance.UserId || playerId == 1) continue;
				BattleChatUserData singlePlayerData = new BattleChatUserData (playerId, (string)player [Var.BattleInitialize.PLAYER_NAME], "userIcon.default", (ushort)player [Var.BattleInitialize.TROPHY]);
				usersData.Add(singlePlayerData);
				otherPlayersId.Add (playerId);
			}
			tabCategories = MasterMultiBattleComment.GetCategoryList();
			phrase = GetPhrasesForTab();
		}

		/// <summary>引数のカテゴリIDが持つtextIdリストに対応するフレーズデータ一覧を返す</summary>
		public ListEx<BattleChatPhraseData> GetPhrasesForTab(uint tabCategoryTextId = 0) {
			// A zero id selects the first category in master data; each text id in the category
			// becomes one phrase with its text.
			ListEx<BattleChatPhraseData> returnPhrases = new ListEx<BattleChatPhraseData>();

			if (tabCategoryTextId == 0) {
				tabCategoryTextId = MasterMultiBattleComment.GetCategoryList()[0];
			}
			List<uint> phrases = MasterMultiBattleComment.GetTextIdListByCategory(tabCategoryTextId);

			foreach (uint phrase in phrases) {
				returnPhrases.Add(new BattleChatPhraseData(phrase, MasterText.GetText(phrase)));
			}

			return returnPhrases;
		}

		/// <summary>指定のフレーズを送信</summary>
		public void SendBattleChatMessage(uint messageId)
		{
			// Tutorial chat speaks as player id 1.
			ulong playerId = info.IsTutorialBattle() ? 1 : AnimalMain.Instance.UserId;
			battleEngine.ShowBattleChatMessage(playerId, messageId);
		}

		/// <summary>カメラ・ポインタのモードで画面をタップした時の位置の情報をRTSに送る</summary>
		private void PutBattlePointer(Vector3 positionInGrid)
		{
			// Sends one pointer at the tapped grid spot, leaves pointer mode, and then restores
			// placement input, or none after a surrender.
			battleEngine.PutBattlePointer(AnimalMain.Instance.UserId, positionInGrid.x, positionInGrid.y);
			battleChat.SetBattlePointerMode(false);
			if (isSurrender) {
				//降参してたらハンドラはnullにする
				SetInteractionNull();
			} else {
				SetInteractionPutSoldierMode();
			}

		}
		#endregion

		#region ステート_リザルト画面の操作待ち

		/// <summary>
		/// Updates the result chat and handles the queued result-screen events. Share starts the
		/// shelter path that disconnects RTS, and the flow later reconnects and returns here. Back
		/// home and treasure block input and reload player data.
		/// </summary>
		private void StateWaitBattleResult()
		{
			if (battleResultChatEngine != null) {
				battleResultChatEngine.Update();
			}

			EventInfo ev;
			while (ViewEngine.GetInstance().TryPopEvent(Var.View.BATTLE_RESULT_MAIN, out ev)) {
				switch (ev.Name) {
				case Var.View.EVENT_SHARE_MOVIE_BATTLE_RESULT_MAIN:
					//Everyplayにビデオを送るときはシェルター経由でrtsを切断する
					mStateMachine.SwitchTo(StateAddRtsShelterEveryplay);
					break;
				case Var.View.EVENT_BACK_HOME_BATTLE_RESULT_MAIN:
				case Var.View.EVENT_TREASURE_BATTLE_RESULT_MAIN:
					//画面遷移までの間の操作をブロックしておく
					BlockInteractionBattleResult();
					// Returns so that no later event overrides this switch; the share case only
					// breaks, so later events of the same frame are still read.
					mStateMachine.SwitchTo(StateRequestPlayerData);
					return;
				}
			}
		}
		
		#endregion

		#region ステート_戦闘が始まるのを待つ
		/// @brief ステート_戦闘が始まるのを待つ
		private void StateWaitBattleStarted()
		{
			//prepareに入ったらすぐ戦闘開始
			if (prepared) {
				// Multi and tutorial-1 battles have no start tap, so they start as soon as the UIs
				// are ready.
				if (info.IsMultiBattle() || info.IsTutorialBattle1()) {
					//マルチ戦・チュートリアル1は画面タップで開始はできないのですぐに戦闘開始
					battleStarted = true;
				}
			}
			
			// The engine keeps updating while the start is awaited.
			battleEngine.Update ();
			
			EventInfo ev;
			while (ViewEngine.GetInstance().TryPopEvent(Var.View.BATTLE, out ev)) {
				//チュートリアル中はイベントを無視する
				if(info.IsTutorialBattle()) {
					continue;
				}
				
				//ホームに戻るボタン
				switch (ev.Name) {
				// Back home: with RTS, a lost connection only shows a toast and the wait goes on;
				// otherwise the end command is sent and the session ends.
				case Var.View.EVENT_BACK_HOME_BATTLE:
					if (rts != null) {
						if (!rts.CheckConnectionStatus()) {
							// 接続が切れていた場合は送信せずに画面にトースト表示をして戦闘キャンセル
							Toast.SharedInstance().PopupMessage(MasterText.GetText(111000024), Color.red);
							break;
						} else {
							battleEngine.SendEndBattleCommand();
						}
					}
					RecordingWrapper.Instance.StopRecording();
					mStateMachine.SwitchTo(StateDone);
					return;
				// 次
				case Var.View.EVENT_NEXT_SEARCH_BATTLE:
					// Next: after the connection check, a transition runs NextSearch to tear down
					// this opponent, and the machine moves on to a new search.
					if (rts != null) {
						if (!rts.CheckConnectionStatus()) {
							// 接続が切れていた場合は送信せずに画面にトースト表示をして戦闘キャンセル
							Toast.SharedInstance().PopupMessage(MasterText.GetText(111000024), Color.red);
							break;
						}
					}
					Transition.GetInstance().Start(NextSearch);
					mStateMachine.YieldTo(StateSearchingTarget);
					return;
				}
			}
			
			// Multi battles that have other players fetch their icons first; all multi battles
			// then shelter RTS and sync the start. Single battles start directly.
			if (battleStarted) {
				if (info.IsMultiBattle()) {
					if (othersInfo.Count > 0) {
						//先に変更可能性があるアイコンを取得しておく
						ReplaceBattleChatIcons();
						mStateMachine.SwitchTo(StateWaitFbIcons);
					} else {
						mStateMachine.SwitchTo(StateAddRtsShelter);
					}
				} else {
					mStateMachine.SwitchTo(StateStartBattle);
				}
			}
		}

		/// <summary>
		/// Asks for the other players' profile ids, resets the downloader's count and queues one
		/// image for each nonzero id under key userIcon.default:N, N being the 1-based index in
		/// othersInfo. Example: three others with ids 0, 5 and 7 queue keys ending :2 and :3 and
		/// set totalFbIcons to 2.
		/// </summary>
		private void ReplaceBattleChatIcons()
		{
			if (othersInfo.Count > 0) {
				// プロフィールアイコンのURLが必要
				List<ulong> playerIds = new List<ulong>();
				foreach (BattleChatUserData data in othersInfo) {
					playerIds.Add(data.PlayerId);
				}
				isGetFbIdsDone = false;
				
				AnimalMain.Instance.UserData.GetPlayersFbIds (playerIds, delegate (bool success, Dictionary<ulong, ulong> othersIds) {
					if (success) {
						totalFbIcons = 0;
						// 要求数と回答を数えることによってダウンロードし終わったか判定するので、初期化しておく
						ImgDownloader.SharedInstance().totalDownloads = 0;
						for (int i = 0; i < othersInfo.Count; ++i) {
							if (!othersIds.ContainsKey (othersInfo [i].PlayerId)) continue;
							ulong fbId = othersIds [othersInfo [i].PlayerId];
							if (fbId != 0) {
								totalFbIcons++;
								string url = "https://graph.facebook.com/#id/picture".Replace ("#id", fbId.ToString ());
								ImgDownloader.SharedInstance().DownloadImage ("userIcon.default" + ":" + (i + 1), url, false);
							}
						}
					}
					isGetFbIdsDone = true;
				});
			}
		}

		#endregion

		#region ステート_次に進む準備

		/// <summary>
		/// Transition callback that tears down the current opponent: input callbacks, the battle
		/// map, the five battle UIs and the engine, before the new search loads a fresh map.
		/// </summary>
		private void NextSearch()
		{
			Interaction.Instance.ClearCallbacks();
			MapEngine.UnloadBattleLord();
			
			ViewEngine.GetInstance().RemoveUI(Var.View.BATTLE_CHARA_SELECTOR,
				Var.View.BATTLE_PARAMETER,
				Var.View.BATTLE,
				Var.View.BATTLE_START,
				Var.View.BATTLE_AFTER);
			
			if (battleEngine != null) {
				battleEngine.Destroy();
				battleEngine = null;
			}
		}
		
		#endregion

		#region ステート_エラーポップアップ
		/// <summary>
		/// UserData is cleared so that StateWaitPlayerData waits for the reload requested after the
		/// shelter step.
		/// </summary>
		private void StateWaitErrorPopup()
		{
			if (errorPopupChecked) {
				// ステートをDeleteRtsShelterに移動して、スキップトランジションで終わる
				AnimalMain.Instance.UserData = null;
				mStateMachine.SwitchTo(StateDeleteRtsShelter);
			}
		}
		#endregion

		#region ステート_FbIcon関係

		/// <summary>
		/// Moves on once the id lookup has finished and the downloader has completed at least
		/// totalFbIcons images.
		/// </summary>
		private void StateWaitFbIcons()
		{
			if (isGetFbIdsDone && ImgDownloader.SharedInstance().totalDownloads >= totalFbIcons) {
				isGetFbIdsDone = false;
				mStateMachine.SwitchTo(StateAddRtsShelter);
			}
		}

		#endregion

		#region ステート_マップデータのチェック
		/// @brief マップデータのチェック
		private void StateWaitMapData() {
			// NPC戦のときのみのタイムアウト処理
			if (rts != null && info.IsNpcBattle() &&
				rts.CheckTimeout(battleStartRtsTimeoutSchedule, false, false)) {
				// An NPC reply over RTS that misses its deadline shows the map data error.
				ErrorEngine.LogWarning("NPC response is too slowly");
				WaitMapDataErrorPopup ();
				return;
			}

			// When data arrives and RTS is in use, a nonzero code or a status other than 1 ends in
			// the error popup; data that came over HTTP is accepted as it is.
			lock(lockObj) {
				if (info.initData != null) {
					// initDataがあった場合、次の処理に入る
					if(rts != null) {
						JsonData response = JsonMapper.ToObject(info.initData);
						//エラーコードが返ってきた場合は エラーとして扱う
						if (response ["code"] != null) {
							uint code = (uint)response["code"];
							if (code != 0) {
								WaitMapDataErrorPopup(response);
								return;
							}
						}
						// ステータスが 1 じゃなかった場合は処理せずに終了する
						if ((int)response [Var.BattleInitialize.STATUS] != 1) {
							WaitMapDataErrorPopup(response);
							return;
						}
					}
					mStateMachine.SwitchTo(StateLoadMap);
				}
			}
		}

		/// <summary>
		/// Sets the map data message and ends without a transition.
		/// </summary>
		private void WaitMapDataErrorPopup(JsonData j = null) {
			// NPCからのマップデータ帰ってこないよポップアップ、もしjsonDataが"status"：0だったらポップアップ
			errorPopupMessage = MasterText.GetText(111000012u);

			// ポップアップのOKボタンを押したらswfの読み込みをやめる
			skipTransition = true;
			mStateMachine.SwitchTo(StateErrorPopup);
		}

		#endregion

		#region ステート_メタ情報の取得待ち

		private void StateWaitMeta()
		{
			// Polls until the metadata response is filled in.
			if (metaAll.response != null) {
				mStateMachine.SwitchTo(StateRtsConnect);
			}
		}
		
		#endregion

		#region ステート_プレイヤーデータロード待ち

		/// <summary>
		/// Waits for the reload to set UserData. With reward boxes left, it finishes the result
		/// chat and starts a Lottery that does not remove its own UI. It flags that UI for removal
		/// in AfterTreatment and waits for the lottery; otherwise it ends. The result-screen input
		/// block is released either way.
		/// </summary>
		private void StateWaitPlayerData()
		{
			if (AnimalMain.Instance.UserData != null) {
				//アビスの宝箱を持っている場合はLotteryを表示する
				if (AnimalMain.Instance.UserData.GetRemainTreasureBox() > 0) {
					//lobby情報取得後とコメント取得後に両方NULLチェックして使われている箇所があるので取り除く
					//(でなければabyss内で他プレイヤーのコメントが吹き出しで表示されたり非表示になったりする)
					if (battleResultChatEngine != null) battleResultChatEngine.Finish();
					treasureLottery = new Lottery();
					//ラフールが章なのを取り除かないようにする
					treasureLottery.SetNotRemoveUIFlag(true);
					//戦闘終了時にLotteryのUIを破棄する
					isRemoveTreasureLottery = true;
					//Lotteryを終了してから戦闘終了まで進む
					mStateMachine.SwitchTo(StateWaitTreasureLottery);
				} else {
					mStateMachine.SwitchTo(StateDone);
				}
				UnlockInteractionBattleResult();
			}
		}

		/// <summary>
		/// Held from leaving the result screen until player data has loaded.
		/// </summary>
		private void BlockInteractionBattleResult()
		{
			ViewEngine.GetInstance().BlockInteraction(BLOCK_BATTLE_RESULT_TAG, true, 0.0f);
		}

		private void UnlockInteractionBattleResult()
		{
			ViewEngine.GetInstance().UnlockInteraction(BLOCK_BATTLE_RESULT_TAG, true);
		}
		
		#endregion

		#region ステート_プリロード待ち

		/// <summary>
		/// Waits for the preload, then builds the engine from the init data under the lock and
		/// shares it with the tutorial engine before preparation.
		/// </summary>
		private void StateWaitPreload()
		{
			if (!MapEngine.IsFinishPreloadBattleLord()) {
				return;
			}
			
			lock (lockObj) {
				battleEngine = new BattleEngine(info.initData, rts, info);
			}
			
			TutorialEngine.Instance.BattleEngine = battleEngine;
			
			// エンジンの初期化が終わったので次に進む.
			mStateMachine.SwitchTo(StatePrepareBattle);
		}
		
		#endregion

		#region ステート_RTSサーバ接続待ち

		/// <summary>
		/// Updates the connect helper until it is done. Status 1 makes the shared main client the
		/// current rts, stores the last login time and returns to the result screen; any other
		/// status destroys the instance and throws. Without RTS it returns at once.
		/// </summary>
		private void StateWaitRtsConnect()
		{
			if (SusanooConstants.USE_RTS_CONNECTION) {
				rtsConnect.Update();
				if (rtsConnect.Done) {
					if (rtsConnect.InitResponse.status == 1) {
						rts = Rts.SharedInstance().RtsMain;
						AnimalMain.Instance.LastLoginTime = rtsConnect.InitResponse.last_login_time;
						// メタ情報とRTS情報がとれたので次に進む
						// ここはサーバへの接続と、接続を正しいと認識させるコネクト用ご挨拶コマンドを含んでいる
						// ただしリプレイはそのご挨拶挿入を排除したものを利用するので状態遷移を変更し、破棄されるように調整
						mStateMachine.SwitchTo(StateWaitBattleResult);
					} else {
						Rts.DestroyInstance();

						throw new SusanooException(MasterText.GetText(111000011u), false);
					}
				}
			} else {
				//何もせずに次に進む
				mStateMachine.SwitchTo(StateWaitBattleResult);
			}
		}
		
		#endregion

		#region ステート_RTSバトル終了応答待ち

		/// <summary>
		/// Without RTS it goes straight to the pause. Single battles show an error when the end
		/// reply misses its deadline, while multi battles wait without that check. A reply with
		/// status 1 moves on to the pause, and any other status shows the end-battle error.
		/// </summary>
		private void StateWaitRtsEndBattle()
		{
			if (rts == null) {
				mStateMachine.SwitchTo(StatePauseBeforeBattleResult);
				return;
			}

			// うまく戦闘を終了できなかった時に時間以内で終了しなかった時の表示
			if (!info.IsMultiBattle() && rts.CheckTimeout(battleEndRtsTimeoutSchedule, false, false)) {
				WaitRtsEndBattleErrorPopup ();
				return;
			}

			lock (lockObj) {
				// 戦闘終了応答のチェック
				if (battleEngine.EndBattleCommandResponse != null) {
					JsonData response = JsonMapper.ToObject(battleEngine.EndBattleCommandResponse);
					if((int)response[Var.BattleInitialize.STATUS] != 1) {
						WaitRtsEndBattleErrorPopup (response);
						return;
					}
					mStateMachine.SwitchTo(StatePauseBeforeBattleResult);
				}
			}
		}

		/// <summary>
		/// Picks the message by mode and keeps the transition, unlike the map and search errors.
		/// </summary>
		private void WaitRtsEndBattleErrorPopup(JsonData j = null) {
			if (info.IsMultiBattle()) {
				// マルチ戦のエラー
				errorPopupMessage = MasterText.GetText(111000017u);
			} else if (info.IsPvpBattle()) {
				// PvP戦
				errorPopupMessage = MasterText.GetText(111000016u);
			} else {
				// NPC戦
				errorPopupMessage = MasterText.GetText(111000015u);
			}
			skipTransition = false;
			mStateMachine.SwitchTo(StateErrorPopup);
		}
		
		#endregion

		#region ステート_ターゲット検索待ち

		/// <summary>
		/// Polls the random search reply.
		/// </summary>
		private void StateWaitSearchingTarget()
		{
			WaitLoadTargetPlayerData2 ();
		}

		/// <summary>
		/// Same checks as StateWaitMapData, applied to the search reply: a timeout, a nonzero code
		/// or a status other than 1 leads to the search error popup, and valid data starts loading.
		/// </summary>
		private void WaitLoadTargetPlayerData2()
		{
			// PvP戦でタイムアウト判定
			if (rts != null && rts.CheckTimeout(battleStartRtsTimeoutSchedule, false, false)) {
				ErrorEngine.LogWarning("PvP response is too slowly");
				WaitSearchingTargetErrorPopup ();
				return;
			}

			lock (lockObj) {
				if (info.initData != null) {
					if(rts != null) {
						JsonData response = JsonMapper.ToObject(info.initData);
						if (response ["code"] != null) {
							uint code = (uint)response["code"];
							if (code != 0) {
								// アラートを消してSearch画面へ戻る
								WaitSearchingTargetErrorPopup(response);
								return;
							}
						}
						// ステータスが 1 じゃなかった場合は処理せずに終了する
						if ((int)response [Var.BattleInitialize.STATUS] != 1) {
							// アラートを消してSearch画面へ戻る
							WaitSearchingTargetErrorPopup(response);
							return;
						}
					}
					mStateMachine.SwitchTo(StateLoadMap);
				}
			}
		}

		/// <summary>
		/// Sets the no-opponent message and ends without a transition.
		/// </summary>
		private void WaitSearchingTargetErrorPopup(JsonData j = null) {
			// PvPのユーザがいないよポップアップ、もしjsonDataが"status"：0だったらポップアップ
			errorPopupMessage = MasterText.GetText(111000013u);

			// ポップアップのOKボタンを押したらswfの読み込みをやめる
			skipTransition = true;
			mStateMachine.SwitchTo(StateErrorPopup);
		}
		#endregion

		#region ステート_開始待ち

		/// @brief ステート_戦闘が始まるのを待つ
		private void StateWaitStartBattle()
		{
			// Starts once the realtime clock reaches the synced start time.
			if (Time.realtimeSinceStartup >= multiBattleStartTime) {
				mStateMachine.SwitchTo(StateStartBattle);
			}
		}
		
		#endregion
		
		#region ステート_シンクロが終わる
		/// @brief ステート_シンクロが終わる
		private void StateWaitSyncStartBattle()
		{
			// Example: a wait time of 2.5 seen at realtime 100 gives a start at 102.5. The clock
			// is read when this state sees the flag, not when the message arrived.
			lock (lockObj) {
				if (multiBattleStartedReceived) {
					multiBattleStartTime = Time.realtimeSinceStartup + multiBattleStartWaitTime;
					mStateMachine.SwitchTo(StateWaitStartBattle);
				}
			}
		}
		
		#endregion

		private void StateWaitTreasureLottery()
		{
			// Updated each frame until it is done, then dropped, and the session ends.
			treasureLottery.Update();
			if (treasureLottery.IsDone) {
				treasureLottery = null;
				//宝箱の獲得が終わったらメインメニューへ戻る
				mStateMachine.SwitchTo(StateDone);
			}
		}
		#endregion
		
		/// <summary>戦闘開始前に渡される情報が詰まったインナークラス</summary>
		public class Info
		{
			/// <summary>戦闘モードを示すdevelopMasterデータのキー</summary>
			public const string BATTLE_ABBYS_GATE = "battle_abyss_gate";
			/// <summary>戦闘モードを示すdevelopMasterデータのキー</summary>
			public const string BATTLE_PVP = "battle_pvp";
			/// <summary>戦闘モードを示すdevelopMasterデータのキー</summary>
			public const string BATTLE_NPC = "battle_npc";
			/// <summary>戦闘モード</summary>
			public BattleMode battleMode;
			/// <summary>プレイ状態のモード</summary>
			public PlayMode playMode;
			/// <summary>攻撃防衛モード</summary>
			public AttackMode attackMode;
			/// <summary>復讐モード</summary>
			public RevengeMode revengeMode;
			/// <summary>ユーザID</summary>
			public ulong playerId;
			/// <summary>戦闘開始時のフィールドID（有効データの塊。NPC始まりマルチ戦ならこうなる。PvPや防衛時は0でOK。旧fight_no）</summary>
			public uint fieldId;
			/// <summary>戦闘開始時のデータ：誰と戦うかの情報データなのでPvPで利用される。Json。</summary>
			public string initData;
			/// <summary>通信用RTSインスタンス</summary>
			public RtsClient rts;

			/// <summary>攻撃防衛モード宣言</summary>
			public enum AttackMode
			{
				/// <summary>攻めモード</summary>
				OFFENSE,
				/// <summary>防ぐ側モード</summary>
				DEFENCE,
			}

			/// <summary>戦闘モード宣言</summary>
			public enum BattleMode
			{
				/// <summary>NPC戦</summary>
				NPC_BATTLE,
				/// <summary>PvP戦</summary>
				PVP_BATTLE,
				/// <summary>マルチ戦</summary>
				NPC_MULTIPLAY_BATTLE,
				/// <summary>チュートリアル1</summary>
				TUTORIAL_BATTLE_1,
				/// <summary>チュートリアル2</summary>
				TUTORIAL_BATTLE_2,
				/// <summary>デバッグPvP戦</summary>
				DEBUG_PVP_BATTLE,
				/// <summary>デバッグNPC戦</summary>
				DEBUG_NPC_BATTLE,
				/// <summary>後方互換用未分類</summary>
				NOT_CLASSIFIED,
			}

			/// <summary>プレイ状態のモード宣言</summary>
			public enum PlayMode
			{
				/// <summary>プレイモード</summary>
				NORMAL,
				/// <summary>リプレイモード</summary>
				REPLAY,
			}

			/// <summary>復讐状態のモード宣言</summary>
			public enum RevengeMode
			{
				/// <summary>通常</summary>
				NOT_REVENGE,
				/// <summary>復讐</summary>
				REVENGE,

			}

			/// <summary>
			/// 設定文字列から BattleMode へ変換する.
			/// 無効な mode が指定されていたら PvP 戦の BattleMode をもとめる.
			/// </summary>
			/// <returns>戦闘モード</returns>
			/// <param name="mode">Mode.</param>
			public static BattleMode GetBattleMode(string mode)
			{
				// Maps the three config keys to modes: battle_npc gives NPC_BATTLE. Any other
				// string logs a warning and falls back to PvP.
				switch (mode) {
				case BATTLE_ABBYS_GATE:
					return BattleMode.NPC_MULTIPLAY_BATTLE;
				case BATTLE_PVP:
					return BattleMode.PVP_BATTLE;
				case BATTLE_NPC:
					return BattleMode.NPC_BATTLE;
				default:
					ErrorEngine.LogWarning("unsupported battle mode " + mode);
					return BattleMode.PVP_BATTLE;
				}
			}

			/// <summary>このモードの対戦モードを設定する</summary>
			public void SetModes(BattleMode battleMode, PlayMode playMode, AttackMode attackMode, RevengeMode revengeMode)
			{
				this.battleMode = battleMode;
				this.playMode = playMode;
				this.attackMode = attackMode;
				this.revengeMode = revengeMode;
			}
			/// <returns>このモードがPvP戦ならtrue</returns>
			public bool IsPvpBattle()
			{
				// Debug PvP counts as PvP, so the PvP branches in Battle also run in dev mode.
				return battleMode == BattleMode.PVP_BATTLE || battleMode == BattleMode.DEBUG_PVP_BATTLE;
			}
			/// <returns>このモードがNPC戦ならtrue</returns>
			public bool IsNpcBattle()
			{
				return battleMode == BattleMode.NPC_BATTLE || battleMode == BattleMode.DEBUG_NPC_BATTLE;
			}
			/// <returns>このモードがネットバトルならtrue</returns>
			public bool IsMultiBattle()
			{
				// Only NPC_MULTIPLAY_BATTLE counts; Battle joins tutorial 1 to the multi UI paths
				// through separate checks.
				return battleMode == BattleMode.NPC_MULTIPLAY_BATTLE;
			}
			/// <returns>このモードがチュートリアル1戦ならtrue</returns>
			public bool IsTutorialBattle1()
			{
				return battleMode == BattleMode.TUTORIAL_BATTLE_1;
			}
			/// <returns>このモードがチュートリアル2戦ならtrue</returns>
			public bool IsTutorialBattle2()
			{
				return battleMode == BattleMode.TUTORIAL_BATTLE_2;
			}

			/// <returns>このモードがチュートリアルならtrue</returns>
			public bool IsTutorialBattle()
			{
				// True for either tutorial.
				return IsTutorialBattle1() || IsTutorialBattle2();
			}

			/// <returns>敗北してもNextに進めるならtrue</returns>
			public bool CanGoToNextField()
			{
				// True only for non-debug PvP that is not a revenge.
				return battleMode == BattleMode.PVP_BATTLE && !IsRevenge();
			}
			/// <returns>このモードがデバッグならtrue</returns>
			public bool IsDevMode()
			{
				// Dev modes make the Battle constructor leave rts null.
				return battleMode == BattleMode.DEBUG_PVP_BATTLE || battleMode == BattleMode.DEBUG_NPC_BATTLE;
			}
			/// <returns>リプレイならtrue</returns>
			public bool IsReplay()
			{
				return playMode == PlayMode.REPLAY;
			}
			/// <returns>攻め込んでいるならtrue（攻めモード）</returns>
			public bool IsOFFENSE()
			{
				return attackMode == AttackMode.OFFENSE;
			}
			/// <returns>復讐モードならtrue</returns>
			public bool IsRevenge()
			{
				return revengeMode == RevengeMode.REVENGE;
			}

			/// <returns>マスタのフィールドID</returns>
			public uint GetFieldId()
			{
				return fieldId;
			}
		}

		/// <summary>戦闘中処理用のインナークラス</summary>
		public class MySoldierData : SoldierData
		{
			/// <summary>
			/// Null for the union gate entry.
			/// </summary>
			public readonly MasterFieldObject.Element master;
			/// <summary>必殺ゲージ</summary>
			public int charge;

			public MySoldierData(string name, int level, int quantity, MasterFieldObject.Element master) : base(name,
			        level, quantity)
			{
				this.master = master;
				// The cost comes from master data only when master exists; the gate keeps whatever
				// cost the base class gives it.
				if (master != null) {
					setCost(master.Value);
				}
			}
		}
	}
}
