/*
 * Runs one multiplayer lobby session as a state machine that advances one step each time Update is
 * called, with each state a private method switched to by the one before. A session starts either
 * by joining a known lobby, possibly through a second real-time connection to another host, or by
 * showing a selection dialog and requesting a private or public lobby for the stage. Server
 * requests report back through callbacks that only set completion flags, and the matching wait
 * state polls those flags on later frames before unlocking input and moving on. Once in the lobby,
 * UI events, player-change callbacks and chat feed the lobby view until the player closes, the
 * lobby is dismissed or a battle starts. The owner keeps calling Update until Exited is true, and
 * reads BattleInfo when IsDoneForBattle is set.
 */
using Jalsato.Ville;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.Ui;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	public class MultiplayLobby
	{
		/// <summary>
		/// Kinds of system chat line; CommentStatusChat adds each value to a text id, so the
		/// numbers must stay in step with the text table.
		/// </summary>
		public enum StatusChatType
		{
			Fail	= 0,
			Join	= 1,
			Leave	= 2,
			Ready	= 3,
			Unready	= 4
		};
		
		private uint						multiplayStageId;
		private ulong						multiplayLobbyId;
		private string						multiplayHost;
		/// <summary>
		/// Picks the start path: true joins multiplayLobbyId directly, false shows the lobby
		/// selection dialog; it also decides whether leaving the lobby ends the session or returns
		/// to selection.
		/// </summary>
		private bool						isJoiningLobby;
		private bool						isClosed;
		/// <summary>
		/// Connection used for every lobby call; it is the main client, or the sub client when the
		/// lobby host differs from the main host.
		/// </summary>
		private RtsClient					rts;
		private RtsConnect					rtsConnect;
		private bool						isDoneForBattle;
		private const string				PRIVATE_LOBBY_HEADER = "privateLobby";
		private const string				PUBLIC_LOBBY_HEADER = "publicLobby";
		private StateMachine 				mStateMachine;
		private UnityEngine.TouchScreenKeyboard _keyboard;

		/// <summary>
		/// Completion and result flags written by request callbacks and polled by the matching wait
		/// state, which clears the done flag once it has acted.
		/// </summary>
		private	bool						isMultiFriendRespDone;
		private	bool						isMultiFriendRespSuccess;
		
		private ulong						currentLobbyId;
		private Lobby						lobby;
		private	bool						isLobbyRespDone;
		private	bool						isLobbyRespSuccessful;
		
		/// <summary>
		/// Set when a lobby type is chosen and passed to CheckTimeout each frame while waiting for
		/// lobby data.
		/// </summary>
		private long 						rtsTimeoutTime;
		
		private	bool						isPrivateLobbyRespDone;
		private	bool						isPublicLobbyRespDone;
		
		private	bool						isSendInvitationRespDone;
		
		public	Battle.Info					BattleInfo
		{
			get;
			private set;
		}
		
		public bool IsClosed
		{
			get { return isClosed; }
		}
		
		public bool IsDoneForBattle
		{
			get { return isDoneForBattle; }	
		}
		
		/// <summary>
		/// All arguments default, so a default instance takes the selection path with stage 0; the
		/// state machine is created here, so Update can be called at once.
		/// </summary>
		public MultiplayLobby(ulong lobbyId = 0, uint stageId = 0, string multiplayHost = "", bool isJoiningLobby = false)
		{
			this.multiplayLobbyId   = lobbyId;
			this.multiplayStageId   = stageId;
			this.multiplayHost      = multiplayHost;
			this.isJoiningLobby		= isJoiningLobby;
			
			this.initState();
		}
		
		public uint MultiplayStageId
		{
			get { return this.multiplayStageId; }
		}
		
		/// <summary>
		/// Must be called once per frame; every wait state depends on it to poll its flags.
		/// </summary>
		public void Update()
		{
			this.execState();
		}

		public bool Exited
		{
			get
			{
				return mStateMachine.Exited;
			}
		}
		
		private void initState()
		{
			this.mStateMachine = new StateMachine("MultiplayLobby");
			this.mStateMachine.Spawn(this.StateStart);
		}

		private void execState()
		{
			this.mStateMachine.Exec();
		}

		/// <summary>
		/// Final state: tears down the lobby window, the selection view, lobby membership and chat,
		/// then exits the machine so Exited turns true.
		/// </summary>
		private void StateDone()
		{
			ViewEngine.GetInstance().RemoveUI("windowBase");
			ViewEngine.GetInstance().RemoveView("lobbySelectDialog", false);
			
			AnimalMain.Instance.UserData.ExitLobby(rts, true);
			AnimalMain.Instance.UserData.lobbyChat.ExitLobbyChat(true);
			this.mStateMachine.Exit();
		}
		
		/// <summary>
		/// Handles the friend invitation window; the first element of attached data repeats the
		/// event name and the second holds the selected friend ids.
		/// </summary>
		private void StateInviteFriend()
		{
			EventInfo evInfo;
			while (ViewEngine.GetInstance().TryPopEvent("windowBase2", out evInfo))
			{
				switch (evInfo.Name)
				{
				case "CLOSE_WindowBase2Event":
					ViewEngine.GetInstance().RemoveUI("windowBase2");
					this.StopFacebookIconDownloads();
					this.mStateMachine.SwitchTo(this.StateLobby);
					break;
					
				case "INVITE_INVITE_FRIEND_TO_MULTI":
					object[] obj = evInfo.AttachedData;
					if ((obj != null) && (obj.Length == 2))
					{
						if (((string)obj[0]).Equals("INVITE_INVITE_FRIEND_TO_MULTI"))
						{
							ListEx<ulong> selectedFriends = (ListEx<ulong>)obj[1];
							
							this.isSendInvitationRespDone	= false;
							ViewEngine.GetInstance().BlockInteraction("SendFriendInvitation", true, 0.0f);
							
							Color toastColor;
							string toastMsg;
							// With no friends selected, only a red toast is shown and no
							// invitation is sent, yet the flow still goes through the wait state,
							// which closes the window.
							if (selectedFriends.Count == 0)
							{
								toastColor = Color.red;
								toastMsg = MasterText.GetText(11100003);
							}
							else
							{
								AnimalMain.Instance.UserData.InviteFriendsToMultiplay(rts, selectedFriends);
							
								toastColor = Color.white;
								toastMsg = MasterText.GetText(11100001);
							}
							
							Toast.SharedInstance().PopupMessage(toastMsg, toastColor);
							
							// The done flag is set right after the invite call rather than from a
							// callback, so StateWaitSendInvitationResp finishes on its next run.
							this.isSendInvitationRespDone = true;
							this.mStateMachine.SwitchTo(this.StateWaitSendInvitationResp);
						}
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Clears texture replacements and the image download queue so friend icons stop loading
		/// once the invite window is gone.
		/// </summary>
		private void StopFacebookIconDownloads()
		{
			LWF.UnityRenderer.ResourceCache.SharedInstance().ClearAllTextureReplacements();
			ImgDownloader.SharedInstance().ClearQueue();
		}
		
		/// <summary>
		/// Starts joining multiplayLobbyId; input stays blocked under the "JoinLobby" key until
		/// StateWaitLobbyData unlocks it.
		/// </summary>
		private void StateJoinLobbyPrepare()
		{
			this.isLobbyRespDone		= false;
			this.isLobbyRespSuccessful	= false;
			ViewEngine.GetInstance().BlockInteraction("JoinLobby", true, 0.0f);
			
			AnimalMain.Instance.UserData.JoinLobby(rts, this.multiplayLobbyId, (bool isSuccess, ulong id) => {
				this.isLobbyRespDone		= true;
				this.isLobbyRespSuccessful	= isSuccess;
			});
			
			// Registers the player event handlers so later lobby changes reach this instance's
			// lobby view.
			AnimalMain.Instance.UserData.SetPlayerInfoDelegate(
				AddUser,
				UpdateUser,
				RemoveUser,
				SetReady,
				UnsetReady,
				GoToBattle,
				DismissLobby
			);
			
			this.mStateMachine.SwitchTo(this.StateWaitLobbyData);
		}		
		
		/// <summary>
		/// Main lobby state, run every frame: applies finished keyboard input, checks the
		/// connection, drains window events and finally starts the battle if GoToBattle has set the
		/// flag.
		/// </summary>
		private void StateLobby()
		{
			// The keyboard opened by INPUT_CHAT_LobbyEvent is polled here; once done, its text
			// goes into the chat input and the reference is dropped so it is applied once.
			if (this._keyboard != null && this._keyboard.done == true)
			{
				lobby.setMessageChatInput(this._keyboard.text);
				this._keyboard = null;
			}
			
			// When the connection is lost, the lobby and chat are left without the flag StateDone
			// passes, both windows are removed and the session ends as closed.
			if (rts != null && !rts.CheckConnectionStatus())
			{
				// rts接続エラー
				Toast.SharedInstance().PopupMessage(MasterText.GetText(11100010), Color.red);
				AnimalMain.Instance.UserData.ExitLobby(rts, false);
				AnimalMain.Instance.UserData.lobbyChat.ExitLobbyChat(false);
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("lobbySelectDialog");
				this.isClosed = true;
				this.mStateMachine.SwitchTo(this.StateDone);
				return;
			}

			EventInfo evInfo;
			while (ViewEngine.GetInstance().TryPopEvent("windowBase", out evInfo))
			{
				switch (evInfo.Name)
				{
				case "CLOSE_WINDOWBASE":
					AnimalMain.Instance.UserData.ExitLobby(rts, false);
					AnimalMain.Instance.UserData.lobbyChat.ExitLobbyChat(false);
					ViewEngine.GetInstance().RemoveUI("windowBase");
					this.isClosed = true;
					// Only a sub client is disconnected here; the main connection is left open.
					if (rts != null && rts.ClientType == RtsClient.Type.SUB)
					{
						rts.Disconnect();
					}
					this.mStateMachine.SwitchTo(this.StateDone);
					break;
					
				case "ON_PRESS_BACK_BUTTON":
					AnimalMain.Instance.UserData.ExitLobby(rts, false);
					AnimalMain.Instance.UserData.lobbyChat.ExitLobbyChat(false);
					
					if (rts != null && rts.ClientType == RtsClient.Type.SUB)
					{
						rts.Disconnect();
					}
					
					ViewEngine.GetInstance().RemoveUI("windowBase");
					// A directly joined lobby ends the session; a lobby picked from the dialog
					// returns to selection.
					if (this.isJoiningLobby)
					{
						this.isClosed = true;
						this.mStateMachine.SwitchTo(this.StateDone);
					}
					else
					{
						this.mStateMachine.SwitchTo(this.StateWaitLobbySelection);
					}
					break;
				
				case "SHOW_SOLDIER_DETAIL_LobbyEvent":
					object[] objs = evInfo.AttachedData;
					if ((objs != null) && (objs.Length >= 2))
					{
						if (((string)objs[0]).Equals("SHOW_SOLDIER_DETAIL_LobbyEvent"))
						{
							// The attached data's second element is the user id whose soldier
							// lists are fetched and shown.
							ulong userId = (ulong)(objs[1]);
							
							ListEx<LobbySoldierData> mineBestUnits;
							ListEx<LobbySoldierData> mineEquippedUnits;
							ListEx<LobbySoldierData> mineOtherUnits;
							AnimalMain.Instance.UserData.GetUserSoldierDetail(userId, out mineBestUnits, out mineEquippedUnits, out mineOtherUnits);
							
							lobby.showSoldierDetail(userId, mineBestUnits, mineEquippedUnits, mineOtherUnits);
						}
					}
					break;
					
				case "INPUT_CHAT_LobbyEvent":
					// The keyboard opens with the chat text already entered; its result is picked
					// up at the top of this state.
					this._keyboard = UnityEngine.TouchScreenKeyboard.Open(lobby.getMessageChatInput());
					break;
					
				case "INVITE_FRIEND_LobbyEvent":
					// Needs a Facebook login; the friend fetch is asked for multiplayer friends
					// only, and its callback sets the flags StateWaitGetFriendsResp polls.
					if (AnimalMain.Instance.UserData.IsFacebookLoggedIn())
					{
						ViewEngine.GetInstance().BlockInteraction("MultiplayFriends", true, 0.0f);
						this.isMultiFriendRespDone	= false;
						
						bool isMultiFriendsOnly = true;
						AnimalMain.Instance.UserData.FacebookGetFriends(isMultiFriendsOnly, (bool success, string error) => {
							this.isMultiFriendRespDone	= true;
							this.isMultiFriendRespSuccess = success;
							
							if (!success)
							{
								Toast.SharedInstance().PopupMessage(error, Color.red);
							}
						});
						
						this.mStateMachine.SwitchTo(this.StateWaitGetFriendsResp);
					}
					else
					{
						Color toastColor = Color.red;
						string toastMsg = MasterText.GetText(11100009);
						Toast.SharedInstance().PopupMessage(toastMsg, toastColor);
					}
					break;
				
				case "INVITE_UNION_LobbyEvent":
					// ユニオンログインチェック
					if (AnimalMain.Instance.UserData.PlayerHasJoinedUnion())
					{
						AnimalMain.Instance.UserData.InviteUnionToMultiLobby(rts);
						Color toastColor = Color.white;
						string toastMsg = MasterText.GetText(11100004);
						Toast.SharedInstance().PopupMessage(toastMsg, toastColor);
					}
					else
					{
						Color toastColor = Color.red;
						string toastMsg = MasterText.GetText(11100005);
						Toast.SharedInstance().PopupMessage(toastMsg, toastColor);
					}
					break;
					
				case "READY_LobbyEvent":
					// Returning here leaves the event loop and the battle check for this frame;
					// events not yet popped are handled on a later Update.
					if (AnimalMain.Instance.UserData.IsMyselfReady())
					{
						// Ready
						return;
					}
					AnimalMain.Instance.UserData.ReadyLobby(rts);
					break;
					
				case "LEAVE_LobbyEvent":
					// Leave acts only when the player is already ready and then sends the same
					// ReadyLobby request as the ready button.
					if (!AnimalMain.Instance.UserData.IsMyselfReady())
					{
						// Leave
						return;
					}
					AnimalMain.Instance.UserData.ReadyLobby(rts);
					break;
					
				case "SEND_CHAT_LobbyEvent":
					object[] objs2 = evInfo.AttachedData;
					if ((objs2 != null) && (objs2.Length >= 2))
					{
						if (((string)objs2[0]).Equals("SEND_CHAT_LobbyEvent"))
						{
							string message = (string)(objs2[1]);
							SendChatMessage(message);
						}
					}					
					break;
					
				case "SHOW_INFO_STAGE_LobbyEvent":
					this.DisplayBattleStageDetail();
					this.mStateMachine.SwitchTo(this.StateStageDetail);
					break;
				}
			}
			
			// BattleInfo is built only here, from the stage id and the current connection, before
			// the session ends through StateDone.
			if (IsDoneForBattle)
			{
				this.BattleInfo			= new Battle.Info();
				this.BattleInfo.fieldId = this.multiplayStageId;
				this.BattleInfo.rts		= this.rts;
				this.BattleInfo.SetModes(Battle.Info.BattleMode.NPC_MULTIPLAY_BATTLE,
				                         Battle.Info.PlayMode	.NORMAL,
				                         Battle.Info.AttackMode	.OFFENSE,
				                         Battle.Info.RevengeMode.NOT_REVENGE);
				mStateMachine.SwitchTo(this.StateDone);
				return;
			}
		}
		
		/// <summary>
		/// Passes UpdateLobbyChat as the ongoing update handler and a lambda that adds each message
		/// of the received batch to the lobby view.
		/// </summary>
		private void InitializeChat()
		{
			// LoadInchat
			AnimalMain.Instance.UserData.lobbyChat.GetInitChat(UpdateLobbyChat, (ListEx<LobbyChatData> lobbyChatData) => {
				
				foreach (LobbyChatData data in lobbyChatData)
				{
					this.lobby.addNewMessage(data);
				}
			});
		}
		
		private void SendChatMessage(string message)
		{
			// Null, empty and whitespace-only messages are dropped silently.
			if (message == null || message.Length == 0 ||
			    System.Text.RegularExpressions.Regex.IsMatch(message, @"^\s*$"))
			{
				return;
			}
			
			// The limit is 125 characters: a 125-character message is sent, one of 126 gets a red
			// toast and is not sent.
			if(message.Length > 125)
			{
				Toast.SharedInstance().PopupMessage(MasterText.GetText(91900001), Color.red) ;
				return ;
			}
			
			// 文字列を送る
			AnimalMain.Instance.UserData.lobbyChat.SendChat(message, (bool isSuccess) => {

				if (!isSuccess)
				{
					// Toast失敗エラー
					string toastMsg = MasterText.GetText(92000000);
					Toast.SharedInstance().PopupMessage(toastMsg, Color.red);
				}
			});
			
		}
		
		private void UpdateLobbyChat(ListEx<LobbyChatData> lobbyChatData)
		{
			foreach (LobbyChatData data in lobbyChatData)
			{
				this.lobby.addNewMessage(data);
			}
		}
		
		/// <summary>
		/// Looks up the stage's area from master data, then the stage info for that area and stage,
		/// and opens it in the second window layer.
		/// </summary>
		private void DisplayBattleStageDetail()
		{
			var areaId = MasterWorldField.Get(this.multiplayStageId).GetAreaId();
			ShowStageData showStageData = AnimalMain.Instance.UserData.GetWorldStageInfo(areaId, this.multiplayStageId);
			
			ViewEngine.GetInstance().AddWindowUI2("battleMapDetail", (object viewData) => {
				BattleMapDetail battleMapDetail = viewData as BattleMapDetail;
				battleMapDetail.init(showStageData, false);
			});
		}
		
		private void DisplayMultiplayFriends()
		{
			ListEx<FriendListUserData> friendsData;				
			AnimalMain.Instance.UserData.GetMultiplayFriendListFromCache(out friendsData);
			
			// A null cache result becomes an empty list so the invite view always gets a list.
			if (friendsData == null)
			{
				friendsData = new ListEx<FriendListUserData>();
			}
			
			ViewEngine.GetInstance().AddWindowUI2("inviteFriendToMulti", (object viewData) => {
													
													InviteFriendToMulti multiFriends = viewData as InviteFriendToMulti;
													multiFriends.init(friendsData);
												}
			);
		}
		
		/// <summary>
		/// Builds a connection on the sub client to the lobby's host, reusing the main client's
		/// port and session token; StateWaitRtsConnectSub drives it.
		/// </summary>
		private void StateRtsConnectSub()
		{
			rts			= Rts.SharedInstance().RtsSub;
			rtsConnect	= new RtsConnect(rts, multiplayHost, Rts.SharedInstance().RtsMain.Port, Rts.SharedInstance().RtsMain.SessionToken);
			mStateMachine.SwitchTo(this.StateWaitRtsConnectSub);
		}
		
		/// <summary>
		/// Stage detail window; its rune event carries five items, of which the current rune and
		/// the rune list are used.
		/// </summary>
		private void StateStageDetail()
		{
			EventInfo evInfo;
			while (ViewEngine.GetInstance().TryPopEvent("windowBase2", out evInfo))
			{
				switch (evInfo.Name)
				{
					case "CLOSE_WindowBase2Event":
						ViewEngine.GetInstance().RemoveUI("windowBase2");
						this.mStateMachine.SwitchTo(this.StateLobby);
						break;
						
					case "SHOW_INFO__BATTLEMAPDETAIL":
						object[] objs = evInfo.AttachedData;
						if ((objs != null) && (objs.Length == 5))
						{	
							if (((string)objs[0]).Equals("SHOW_INFO__BATTLEMAPDETAIL"))
							{
								RuneData currentRuneData = (RuneData)(objs[1]);
								ListEx<RuneData> runeDataList = (ListEx<RuneData>)(objs[2]);
								
								ViewEngine.GetInstance().RemoveUI("windowBase2");
								
								ViewEngine.GetInstance().AddWindowUI2("runeDetail", 
																      (object viewData) => {
																		RuneDetail runeDetail = viewData as RuneDetail;
																		runeDetail.init(currentRuneData, runeDataList, true);
																      },
																      () => {
																	     ViewEngine.GetInstance().RemoveUI("windowBase2");
																	     DisplayBattleStageDetail();
																      },
																      null, false
																     );
							}
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// First state: a join on the main client's host reuses the main client, a join on any
		/// other host goes through a sub connection, and no join opens the selection dialog on the
		/// main client.
		/// </summary>
		private void StateStart()
		{
			RtsClient rtsMain = Rts.SharedInstance().RtsMain;

			if (this.isJoiningLobby)
			{
				if (this.multiplayHost == rtsMain.Host)
				{
					rts = rtsMain;
					mStateMachine.SwitchTo(this.StateJoinLobbyPrepare);
				}
				else
				{
					mStateMachine.SwitchTo(this.StateRtsConnectSub);
				}
			}
			else
			{
				rts = rtsMain;
				
				ViewEngine.GetInstance().AddUI("lobbySelectDialog",
				                               (object viewData) =>
				{
											LobbySelectDialog lobbySelectDialog
												= viewData as LobbySelectDialog;
											lobbySelectDialog.init();
											});
				
				this.mStateMachine.SwitchTo(this.StateWaitLobbySelection);
			}
		}
		
		/// <summary>
		/// Waits for the friend fetch; on success opens the invite window, on failure returns to
		/// the lobby, since the callback has already shown the error.
		/// </summary>
		private void StateWaitGetFriendsResp()
		{
			if (this.isMultiFriendRespDone)
			{
				this.isMultiFriendRespDone = false;
				
				ViewEngine.GetInstance().UnlockInteraction("MultiplayFriends", true);
				
				if (this.isMultiFriendRespSuccess)
				{
					DisplayMultiplayFriends();
					this.mStateMachine.SwitchTo(this.StateInviteFriend);
				}
				else
				{
					this.mStateMachine.SwitchTo(this.StateLobby);
				}
			}
		}
		
		/// <summary>
		/// Waits for the join response; the "JoinLobby" lock is released in both branches after the
		/// next state is chosen.
		/// </summary>
		private void StateWaitLobbyData()
		{
			if (this.isLobbyRespDone)
			{
				this.isLobbyRespDone = false;
				if (this.isLobbyRespSuccessful)
				{
					ViewEngine.GetInstance().RemoveUI("windowBase");

					this.DisplayLobby();
					this.mStateMachine.SwitchTo(this.StateLobby);
				}
				else
				{
					Toast.SharedInstance().PopupMessage(MasterText.GetText(11100007), Color.red);
					this.isClosed = true;
					this.mStateMachine.SwitchTo(this.StateDone);
				}
				
				ViewEngine.GetInstance().UnlockInteraction("JoinLobby", true);					
			}
		}
		
		/// <summary>
		/// The timeout reference is reset for each popped event, so it counts from the latest
		/// selection.
		/// </summary>
		private void StateWaitLobbySelection()
		{
			EventInfo evInfo;
			while (ViewEngine.GetInstance().TryPopEvent("lobbySelectDialog", out evInfo))
			{
				rtsTimeoutTime = Rts.GetTimeoutTime(0);
				
				switch (evInfo.Name)
				{
				case "CLOSE_LobbySelectDialogEvent":
					ViewEngine.GetInstance().RemoveUI("lobbySelectDialog");
					this.isClosed = true;
					this.mStateMachine.SwitchTo(this.StateDone);
					break;
					
				case "PRIVATE_LobbySelectDialogEvent":
					RequestLobbyData(true);
					this.mStateMachine.SwitchTo(this.StateWaitPrivateLobbyData);
					break;
					
				case "PUBLIC_LobbySelectDialogEvent":
					RequestLobbyData(false);
					this.mStateMachine.SwitchTo(this.StateWaitPublicLobbyData);
					break;
				}
			}
		}
		
		/// <summary>
		/// Sends the lobby request for the chosen type; the block key "PrivateLobby" or
		/// "PublicLobby" must match the one the wait state unlocks.
		/// </summary>
		private void RequestLobbyData(bool isPrivate)
		{
			uint stageId = MasterWorldField.Get(this.multiplayStageId).Id;
			
			// Both flags are cleared so a response from an earlier request cannot complete this
			// wait.
			isPrivateLobbyRespDone = isPublicLobbyRespDone = false;
			
			string blockName = isPrivate ? "PrivateLobby" : "PublicLobby";
			ViewEngine.GetInstance().BlockInteraction(blockName, true, 0.0f);
			
			AnimalMain.Instance.UserData.SetPlayerInfoDelegate(
				AddUser,
				UpdateUser,
				RemoveUser,
				SetReady,
				UnsetReady,
				GoToBattle,
				DismissLobby
			);
			
			AnimalMain.Instance.UserData.RequestLobby(rts,
			                                          isPrivate, 
			                                          stageId, 
			                                          (bool isSuccess, ulong lobbyId) => {
				// A successful response stores the lobby id and sets only the flag for the
				// requested type; a failed one sets none.
				if (isSuccess)
				{
					this.currentLobbyId = lobbyId;
					
					if (isPrivate)
					{
						isPrivateLobbyRespDone = true;
					}
					else
					{
						isPublicLobbyRespDone = true; 
					}
				}
				else
				{
					// Nothing to do
				}
			});
		}
		
		/// <summary>
		/// Reads cached lobby data, picks the header by lobby type and opens the lobby window; the
		/// lobby field is assigned only in the view callback.
		/// </summary>
		private void DisplayLobby()
		{
			ListEx<LobbyUserData> userDataArr;
			LobbyStage stageData;
			bool isNewStage;
			ListEx<LobbyChatData> chatDataArr;
			
			bool isPrivate;
			
			AnimalMain.Instance.UserData.GetLobbyData(out userDataArr, 
			                                          out stageData, 
			                                          out isNewStage, 
			                                          out isPrivate, 
			                                          out chatDataArr);
			
			string headerName = isPrivate ? PRIVATE_LOBBY_HEADER : PUBLIC_LOBBY_HEADER;
			
			ViewEngine.GetInstance().AddWindowUI( "lobby",
				(object viewData) => 
				{
					lobby = viewData as Lobby;
				
					// The view is initialised before LobbyUiLoaded is signalled and chat is
					// loaded, so incoming messages have a view to go into.
					lobby.init(userDataArr, stageData, isNewStage, chatDataArr);
					
					// Lobbyを読み終わったらこのメソッドを使う
					AnimalMain.Instance.UserData.LobbyUiLoaded();
					
					this.InitializeChat();
				},
				null,
				null,
				true,
				headerName
			);
		}
		
		/// <summary>
		/// Player handlers registered with SetPlayerInfoDelegate; each updates the view and most
		/// also add a system chat line.
		/// </summary>
		private void AddUser(LobbyUserData lobbyUserData)
		{
			lobby.addBlankUser(lobbyUserData);
		}
		
		private void UpdateUser(LobbyUserData lobbyUserData)
		{
			lobby.updateUser(lobbyUserData);
			this.CommentStatusChat(lobbyUserData.PlayerId, StatusChatType.Join);
		}
		
		private void RemoveUser(ulong playerId)
		{
			lobby.removeUser(playerId);
			this.CommentStatusChat(playerId, StatusChatType.Leave);
		}
		
		private void SetReady(ulong playerId)
		{
			lobby.setReady(playerId);
			this.CommentStatusChat(playerId, StatusChatType.Ready);
		}
		
		private void UnsetReady(ulong playerId)
		{
			lobby.setUnReady(playerId);
			this.CommentStatusChat(playerId, StatusChatType.Unready);
			
			// Player自身が出たら
			if (playerId == AnimalMain.Instance.UserData.GetPlayerId())
			{
				lobby.setButtonUnReady(playerId);
			}
		}
		
		private void GoToBattle()
		{
			// This only flags the battle and switches to StateLobby. StateLobby builds BattleInfo
			// when it sees the flag.
			this.isDoneForBattle = true;
			mStateMachine.SwitchTo(this.StateLobby);
		}
		
		/// <summary>
		/// Dismissal follows the same path rule as the back button: a directly joined lobby ends
		/// the session, otherwise selection reopens.
		/// </summary>
		private void DismissLobby()
		{
			// Dismiss時トースト
			Toast.SharedInstance().PopupMessage(MasterText.GetText(11000026), Color.red);
			
			ViewEngine.GetInstance().RemoveUI("windowBase");
			if (this.isJoiningLobby)
			{
				this.isClosed = true;
				this.mStateMachine.SwitchTo(this.StateDone);
			}
			else
			{
				this.mStateMachine.SwitchTo(this.StateWaitLobbySelection);
			}
		}
		
		/// <summary>
		/// Adds a system line only when the player is found; the text id is 92000000 plus the type
		/// value, e.g. Ready (3) gives 92000003, and the player's name is filled into it.
		/// </summary>
		private void CommentStatusChat(ulong playerId, StatusChatType type)
		{
			string screenName;
			bool isMyComment;
			
			bool isExistPlayer = AnimalMain.Instance.UserData.TryGetPlayerNameAndCheckMyself(playerId, 
				                                                            out screenName, 
				                                                            out isMyComment);
			
			if (isExistPlayer)
			{
				string systemCommentSenderName = MasterText.GetText(92000100);
				
				string statusChatMessage = MasterText.GetText(92000000 + (uint)type);
				statusChatMessage = MasterText.ReplacePlayerName(statusChatMessage, screenName);
				
				LobbyChatData data = new LobbyChatData(systemCommentSenderName,
				                                       isMyComment,
				                                       statusChatMessage);
				lobby.addNewMessage(data);
			}
		}
		
		/// <summary>
		/// Each frame checks the timeout first, then opens the lobby once the private response has
		/// arrived.
		/// </summary>
		private void StateWaitPrivateLobbyData()
		{
			rts.CheckTimeout(rtsTimeoutTime);
			
			if (this.isPrivateLobbyRespDone)
			{
				this.isPrivateLobbyRespDone = false;
				ViewEngine.GetInstance().UnlockInteraction("PrivateLobby", true);
				this.DisplayLobby();
				this.mStateMachine.SwitchTo(this.StateLobby);
			}
		}
		
		private void StateWaitPublicLobbyData()
		{
			rts.CheckTimeout(rtsTimeoutTime);
			
			if (this.isPublicLobbyRespDone)
			{
				this.isPublicLobbyRespDone = false;
				ViewEngine.GetInstance().UnlockInteraction("PublicLobby", true);
				this.DisplayLobby();
				this.mStateMachine.SwitchTo(this.StateLobby);
			}
		}
		
		// rtsConnectSubが動くまで待つ	
		private void StateWaitRtsConnectSub()
		{
			// The connection object is advanced only here, once per frame, until Done.
			rtsConnect.Update();
			
			if (rtsConnect.Done == false)
			{
				return;
			}
			
			// Status 1 counts as connected and moves on to the join; any other status shows the
			// error toast, leaves the lobby and disconnects the sub client.
			if (rtsConnect.InitResponse.status == 1)
			{
				mStateMachine.SwitchTo(this.StateJoinLobbyPrepare);
			}
			else
			{
				// rts接続エラー
				Toast.SharedInstance().PopupMessage(MasterText.GetText(11100010), Color.red);
				AnimalMain.Instance.UserData.ExitLobby(rts, false);
				AnimalMain.Instance.UserData.lobbyChat.ExitLobbyChat(false);
				ViewEngine.GetInstance().RemoveUI("windowBase");
				ViewEngine.GetInstance().RemoveUI("lobbySelectDialog");
				this.isClosed = true;
				this.rts.Disconnect();
				this.mStateMachine.SwitchTo(this.StateDone);
			}
		}
		
		/// <summary>
		/// Unlocks input, closes the invite window and stops icon downloads before returning to the
		/// lobby.
		/// </summary>
		private void StateWaitSendInvitationResp()
		{
			if (this.isSendInvitationRespDone)
			{
				this.isSendInvitationRespDone = false;
				
				ViewEngine.GetInstance().UnlockInteraction("SendFriendInvitation", true);
				
				ViewEngine.GetInstance().RemoveUI("windowBase2");
				this.StopFacebookIconDownloads();
				
				this.mStateMachine.SwitchTo(this.StateLobby);
			}
		}

	}
}
