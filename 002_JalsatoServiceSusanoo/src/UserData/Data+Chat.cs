/*
 * Parses union, chat, reinforcement and donation records from server JSON into read-only objects,
 * and runs one chat session on a lobby chat id through LobbyChat. LobbyChat serves two screens,
 * the lobby and the battle-end screen, and works out which one is active from which callbacks are
 * set. A session starts with GetInitChat or GetInitBattleEndChat, which fetch the first page.
 * After that, UpdateLobbyChat or UpdateBattleEndChat poll for newer records, and the ...ChatBefore
 * methods page back. Every response is parsed into ChatData and converted for the active screen,
 * and the shared LobbyChatMeta cursor moves to the newest and oldest records seen, so the next
 * request starts from there.
 */
using System;
using Jalsato.Ville.LitJson;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.UserData {
	public partial class Data {
		public class UnionChatData {

			public uint total_record_count {
				get;
				private set;
			}

			public ulong union_id {
				get;
				private set;
			}

			public bool is_kicked_out {
				get;
				private set;
			}

			public UnionChatData ()
			{
			}

			/// <summary>
			/// Both keys are required. A union_id of 0 marks the player as kicked out, and any
			/// other value as still a member.
			/// </summary>
			public static UnionChatData Load(JsonData unionChatData) {
				UnionChatData chatData = new UnionChatData ();
				chatData.total_record_count = (uint)unionChatData ["total_record_count"];
				chatData.union_id = (ulong)unionChatData ["union_id"];
				chatData.is_kicked_out = chatData.union_id == 0;
				return chatData;
			}
		}

		/// <summary>
		/// One chat record as the server sends it, plus is_own_message, which the caller sets after
		/// Load by comparing player_id with its own id.
		/// </summary>
		public class ChatData {

			public enum Type {
				SystemAnnounce,
				Comment,
				SoldierRequest,
				RaidRequest,
			}

			/// <summary>
			/// Lobby invitation attached to a chat record under the key "lobby"; it exists only
			/// when that key is present.
			/// </summary>
			public class LobbyInvitation {

				public readonly ulong lobby_id;
				public readonly string host;
				public readonly uint master_world_field_id;

				private LobbyInvitation(ulong lobbyId, string host, uint masterWorldFieldId) {
					this.lobby_id = lobbyId;
					this.host = host;
					this.master_world_field_id = masterWorldFieldId;
				}

				/// <summary>
				/// Takes the whole chat record, not the lobby object. It returns null when there is
				/// no "lobby" entry, so callers test the result instead of the key.
				/// </summary>
				public static LobbyInvitation Load (JsonData data) {
					JsonData lobbyInvitationData = data ["lobby"];
					if (lobbyInvitationData == null) {
						return null;
					}
					return new LobbyInvitation (
						(ulong)lobbyInvitationData ["lobby_id"],
						(string)lobbyInvitationData ["host"],
						(uint)lobbyInvitationData ["master_world_field_id"]
					);
				}
			}

			public ulong microtime {
				get;
				private set;
			}

			public Type type {
				get;
				private set;
			}

			public ulong player_id {
				get;
				private set;
			}

			public uint player_league_id {
				get;
				private set;
			}

			public string name {
				get;
				private set;
			}

			public string comment {
				get;
				private set;
			}

			public long ctime {
				get;
				private set;
			}

			public ReinforcementData reinforcement {
				get;
				private set;
			}

			public LobbyInvitation lobbyInvitation {
				get;
				private set;
			}

			public bool is_own_message {
				get;
				set;
			}

			public ChatData ()
			{
			}

			/// <summary>
			/// The required keys are read first. type is cast through int, so a number with no
			/// named Type member still loads as an unnamed enum value.
			/// </summary>
			public static ChatData Load(JsonData chatData) {
				ChatData t = new ChatData ();
				t.microtime = (ulong)chatData ["microtime"];
				t.type = (Data.ChatData.Type)(int)chatData ["type"];
				t.player_id = (ulong)chatData ["player_id"];
				t.player_league_id = (uint)chatData ["player_league_id"];
				t.name = (string)chatData ["name"];
				t.comment = (string)chatData ["comment"];
				t.ctime = (long)chatData ["ctime"];
				// reinforcement is optional. The record's player_id is passed as the fallback for
				// a reinforcement object that carries none.
				if (chatData ["reinforcement"] != null) {
					t.reinforcement = ReinforcementData.Load (chatData ["reinforcement"], t.player_id);
				}
				t.lobbyInvitation = LobbyInvitation.Load (chatData);
				// For an invitation, the field-name placeholder in the comment is replaced with
				// the localised name of the invited field. A field id missing from
				// MasterWorldField therefore fails the whole record with ArgumentException.
				if (t.lobbyInvitation != null) {
					MasterWorldField.Element masterWorldField = MasterWorldField.Get (t.lobbyInvitation.master_world_field_id);
					if (masterWorldField == null) {
						throw new ArgumentException ("invalid is " + t.lobbyInvitation.master_world_field_id);
					}
					t.comment = MasterText.ReplaceFieldName (t.comment, MasterText.GetText (masterWorldField.Name));
				}
				return t;
			}

			/// <summary>
			/// Only valid for records where Load found a lobby invitation; otherwise it throws
			/// instead of returning 0.
			/// </summary>
			public ulong GetLobbyId() {
				if (lobbyInvitation == null) {
					throw new ArgumentException ("Not a lobby invitation message");
				}
				return lobbyInvitation.lobby_id;
			}

			public LobbyChatData ConvertToLobbyChatData() {
				return new LobbyChatData (name, is_own_message, comment);
			}

			/// <summary>
			/// Builds a battle-end row. The league name comes from MasterPersonalLeague, so an
			/// unknown player_league_id throws; the lobby, phase and field ids are left at 0.
			/// </summary>
			public UnionChat.ChatData ConvertToBattleEndChatData() {
				MasterPersonalLeague.Element league = MasterPersonalLeague.Get (player_league_id);
				if (league == null) {
					throw new ArgumentException ("invalid id " + player_league_id);
				}
				return new UnionChat.ChatData (
					GetUniqueId(), 					//UniqueId
					1, 								//ColumnType
					name, 							//UserName
					league.NameLwf, 				//LeagueName
					is_own_message, 				//IsMe
					1,								//InviteRemark
					comment, 						//Comment
					GetTimeInSecond(), 				//Time
					0L, 							//LobbyId
					0, 								//MasterWorldRaidPhaseId
					0,								//MasterWorldFieldId
					true);							//BattleEnd
			}

			/// <summary>
			/// Joins microtime and player_id, e.g. microtime 1500000000123456 and player 42 give
			/// "1500000000123456/42". Two records in the same microsecond still differ when their
			/// senders differ.
			/// </summary>
			private string GetUniqueId(){
				return microtime.ToString () + "/" + player_id.ToString ();
			}

			/// <summary>
			/// Integer division drops the microseconds: 1500000000123456 becomes 1500000000.
			/// </summary>
			private long GetTimeInSecond(){
				return Convert.ToInt64( microtime / 1000000ul );
			}
		}

		public class ReinforcementData {

			public ulong player_id {
				get;
				private set;
			}

			public uint require_count {
				get;
				private set;
			}

			public uint received_count {
				get;
				private set;
			}

			public long serial {
				get;
				private set;
			}

			public bool is_valid {
				get;
				private set;
			}

			public ReinforcementData ()
			{
			}

			/// <summary>
			/// Every key except serial is optional. A missing player_id falls back to the argument
			/// (0 by default), missing counts become 0, and a missing is_valid counts as true;
			/// serial must be present.
			/// </summary>
			public static ReinforcementData Load(JsonData reinforcementData, ulong player_id = 0) {
				return new ReinforcementData {
					player_id = (ulong)(reinforcementData ["player_id"] ?? (JsonData)player_id),
					require_count = (uint)(reinforcementData ["require_count"] ?? (JsonData)0),
					received_count = (uint)(reinforcementData ["received_count"] ?? (JsonData)0),
					serial = (long)reinforcementData ["serial"],
					is_valid = (bool)(reinforcementData ["is_valid"] ?? (JsonData)true)
				};
			}
		}

		public class DonationData {

			public ulong target_player_id {
				get;
				private set;
			}

			public uint quantity {
				get;
				private set;
			}

			public DonationData ()
			{
			}

			/// <summary>
			/// Both keys are optional and default to 0.
			/// </summary>
			public static DonationData Load(JsonData donationData) {
				return new DonationData {
					target_player_id = (ulong)(donationData ["target_player_id"] ?? (JsonData)0),
					quantity = (uint)(donationData ["quantity"] ?? (JsonData)0)
				};
			}
		}

		/// <summary>
		/// Chat session for one lobby chat id. The two private Action fields hold the battle-end
		/// handlers and onReceiveNewChatData holds the lobby handler; GetScene reads them to pick
		/// the screen. lobbyChatMeta holds the chat id and the paging cursor that every fetch uses.
		/// </summary>
		public class LobbyChat {

			/// <summary>
			/// Paging sizes: the first page starts at OFFSET and takes LIMIT records, each poll for
			/// newer records asks for LIMIT_NEW, and each page back asks for LIMIT_OLD.
			/// </summary>
			private const uint OFFSET = 0;
			private const uint LIMIT = 20;
			private const uint LIMIT_NEW = 10;
			private const uint LIMIT_OLD = 20;

			private LobbyChatMeta lobbyChatMeta;
			private Action<ListEx<UnionChat.ChatData>> onReceiveNewChatFunc;
			private Action<ListEx<UnionChat.ChatData>> onReceiveOldChatFunc;

			public OnReceiveNewChatData onReceiveNewChatData;

			/// <summary>
			/// Chat id and cursor. The latest_* pair names the newest record seen and the oldest_*
			/// pair the oldest; they are the base record of the next new and old request.
			/// </summary>
			public class LobbyChatMeta {
				public uint total_record_count {
					get;
					private set;
				}

				public string lobby_id {
					get;
					private set;
				}
					
				public ulong latest_time {
					get;
					set;
				}

				public ulong latest_player_id {
					get;
					set;
				}

				public ulong oldest_time {
					get;
					set;
				}

				public ulong oldest_player_id {
					get;
					set;
				}

				/// <summary>
				/// latest_time starts at 0 and oldest_time at UNION_JOIN_WAITING_ID. The cursor
				/// player ids stay 0 until ProcessChatData sees records.
				/// </summary>
				public static LobbyChatMeta Load(JsonData lobbyChatData){
					return new LobbyChatMeta (){
						total_record_count = (uint)lobbyChatData ["total_record_count"],
						lobby_id = (string)lobbyChatData ["lobby_id"],
						latest_time = 0,
						oldest_time = UNION_JOIN_WAITING_ID
					};
				}

				public string GetLobbyChatId(){
					return this.lobby_id.ToString ();
				}
			}

			public delegate void OnReceiveNewChatData(ListEx<LobbyChatData> lobbyChatData);

			public enum Scene {
				Lobby,
				BattleEnd,
				Unknown,
			}

			public LobbyInfo lobbyInfo {
				get;
				set;
			}
			private long lastUpdate {
				get;
				set;
			}

			public ulong playerId {
				get;
				set;
			}

			/// <summary>
			/// The lobby screen sets only onReceiveNewChatData and the battle-end screen only the
			/// old-chat function. Both set, or neither, gives Unknown, which makes the fetch and
			/// update paths skip their work.
			/// </summary>
			private Scene GetScene() {
				if (onReceiveNewChatData != null && onReceiveOldChatFunc == null) {
					return Scene.Lobby;
				} else if (onReceiveNewChatData == null && onReceiveOldChatFunc != null) {
					return Scene.BattleEnd;
				} else {
					return Scene.Unknown;
				}
			}

			/// <summary>
			/// Needs lobbyInfo. The handler is stored before the request so that GetScene reports
			/// Lobby; if a battle-end old-chat handler is still set, the scene is Unknown and
			/// onReceive is never called. The reply replaces lobbyChatMeta, which resets the cursor
			/// before the first page is processed.
			/// </summary>
			public void GetInitChat(OnReceiveNewChatData onReceiveNewChatData, Action<ListEx<LobbyChatData>> onReceive){
				if (lobbyInfo == null) {
					throw new InvalidOperationException ("not in lobby");
				}
				this.onReceiveNewChatData = onReceiveNewChatData;
				GetInitChatInternal ((string payload) => {
					JsonData jsonData = JsonMapper.ToObject(payload);
					lobbyChatMeta = LobbyChatMeta.Load(jsonData);
					ListEx<LobbyChatData> lobbyChatData = new ListEx<LobbyChatData>();
					if(jsonData["record"] != null){
						ProcessChatData(jsonData["record"], out lobbyChatData);
					}
					onReceive.Invoke(lobbyChatData);
				});

			}

			/// <summary>
			/// Does not load lobbyChatMeta. The request takes its chat id from the meta kept from
			/// the lobby session, so this only works after GetInitChat followed by
			/// ExitLobbyChat(true). The first page goes to onReceiveOldChat, then finishReceiveFunc
			/// runs.
			/// </summary>
			public void GetInitBattleEndChat(Action<ListEx<UnionChat.ChatData>> onReceiveNewChat, Action<ListEx<UnionChat.ChatData>> onReceiveOldChat, Action finishReceiveFunc){
				this.onReceiveNewChatFunc = onReceiveNewChat;
				this.onReceiveOldChatFunc = onReceiveOldChat;
				GetInitChatInternal ((string payload) => {
					JsonData jsonData = JsonMapper.ToObject(payload);
					ListEx<UnionChat.ChatData> battleEndChatData = new ListEx<UnionChat.ChatData>();
					if(jsonData["record"] != null){
						ProcessBattleEndChatData(jsonData["record"], out battleEndChatData);
					}
					onReceiveOldChat.Invoke(battleEndChatData);
					finishReceiveFunc.Invoke();
				});
			}

			/// <summary>
			/// Lobby reads the chat id from lobbyInfo, battle-end reads it from lobbyChatMeta.
			/// Unknown returns without queueing anything, so onReceive is then never called.
			/// </summary>
			private void GetInitChatInternal(Action<string> onReceive){
				LobbyChatRangeGet lobbyChatRangeGet = new LobbyChatRangeGet ();
				switch (GetScene ()) {
				case Scene.Lobby:
					lobbyChatRangeGet.request.lobby_id = this.lobbyInfo.GetLobbyChatId ();
					break;
				case Scene.BattleEnd:
					lobbyChatRangeGet.request.lobby_id = this.lobbyChatMeta.GetLobbyChatId ();
					break;
				case Scene.Unknown:
					return;
				}
				lobbyChatRangeGet.request.offset = OFFSET;
				lobbyChatRangeGet.request.limit = LIMIT;
				lobbyChatRangeGet.onReceive = (string payload) => {
					onReceive(payload);
				};
				SusanooCommunicationEngine.GetInstance ().AddCommand (lobbyChatRangeGet);
			}

			public void SendChat(string comment, Action<bool> onReceive){
				if (lobbyInfo == null) {
					throw new InvalidOperationException ("not in lobby");
				}
				SendChatInternal (comment, onReceive);
			}

			/// <summary>
			/// Unlike SendChat, it needs no lobbyInfo, only the lobbyChatMeta kept from the lobby.
			/// </summary>
			public void SendBattleEndChat(string comment, Action<bool> onReceive){
				SendChatInternal (comment, onReceive);
			}

			/// <summary>
			/// Empty text fails at once without a request. Otherwise the word check runs first, and
			/// only approved text is posted to lobbyChatMeta's chat id; success is reported once
			/// the server answers, without reading the payload.
			/// </summary>
			private void SendChatInternal(string comment, Action<bool> onReceive){
				if (string.IsNullOrEmpty (comment)) {
					onReceive.Invoke (false);
					return;
				}
				Moderation.Instance.ValidateWord (comment, (bool success, string errorMessage) => {
					if (success) {
						LobbyChatAdd lobbyChatAdd = new LobbyChatAdd ();
						lobbyChatAdd.request.lobby_id = this.lobbyChatMeta.GetLobbyChatId ();
						lobbyChatAdd.request.comment = comment;
						lobbyChatAdd.onReceive = (string payload) => {					
							onReceive (true);
						};
						SusanooCommunicationEngine.GetInstance ().AddCommand (lobbyChatAdd);
					} else {
						onReceive.Invoke (false);
					}
				});
			}



			/// <summary>
			/// Does nothing before GetInitChat has loaded the meta. It polls for newer records with
			/// no throttle, then lets lobbyInfo run one queued action while the player is still in
			/// the lobby.
			/// </summary>
			public void UpdateLobbyChat () {
				if (lobbyChatMeta == null || onReceiveNewChatData == null) {
					return;
				}
				UpdateChatInternal ();
				if(lobbyInfo != null){
					lobbyInfo.TryDequeAction();
				}
			}

			/// <summary>
			/// Throttled: a second call while ServerTime.Instance.Now still has the same value
			/// returns without a request.
			/// </summary>
			public void UpdateBattleEndChat () {
				if (lobbyChatMeta == null || onReceiveNewChatFunc == null) {
					return;
				}
				long now = ServerTime.Instance.Now;
				if (lastUpdate == now) {
					return;
				}
				lastUpdate = now;
				UpdateChatInternal ();
			}

			/// <summary>
			/// Asks for up to LIMIT_NEW records after the latest cursor. The scene is read when the
			/// reply arrives, so a reply that lands after both handlers were cleared is dropped as
			/// Unknown.
			/// </summary>
			private void UpdateChatInternal(){
				GetChatInternal (true, lobbyChatMeta.latest_time, lobbyChatMeta.latest_player_id, LIMIT_NEW, (string payload) => {
					JsonData jsonData = JsonMapper.ToObject(payload);
					switch(GetScene()){
					case Scene.Lobby:
						ListEx<LobbyChatData> lobbyChatData = new ListEx<LobbyChatData>();
						if(jsonData["record"] != null){
							ProcessChatData(jsonData["record"], out lobbyChatData);
						}
						onReceiveNewChatData(lobbyChatData);
						break;
					case Scene.BattleEnd:
						ListEx<UnionChat.ChatData> battleEndChatData = new ListEx<UnionChat.ChatData>();
						if(jsonData["record"] != null){
							ProcessBattleEndChatData(jsonData["record"], out battleEndChatData);
						}
						onReceiveNewChatFunc(battleEndChatData);
						break;
					case Scene.Unknown:
						return;
					}

				});
			}

			/// <summary>
			/// Lobby paging: the list of up to LIMIT_OLD older records is passed to onReceive.
			/// </summary>
			public void GetLobbyChatBefore(Action<ListEx<LobbyChatData>> onReceive){
				if (lobbyInfo == null || lobbyChatMeta == null) {
					throw new InvalidOperationException ("not in lobby");
				}
				GetChatBeforeInternal (onReceive);
			}

			/// <summary>
			/// Battle-end paging: the records go to the old-chat function stored by
			/// GetInitBattleEndChat, and finishReceiveFunc gets true once they are delivered.
			/// </summary>
			public void GetBattleEndChatBefore(Action<bool> finishReceiveFunc){
				if (lobbyChatMeta == null) {
					throw new InvalidOperationException ("not in lobby");
				}
				GetChatBeforeInternal (delegate(ListEx<LobbyChatData> notused) {
					finishReceiveFunc(true);
				});
			}

			private void GetChatBeforeInternal(Action<ListEx<LobbyChatData>> onReceive){
				GetChatInternal (false, lobbyChatMeta.oldest_time, lobbyChatMeta.oldest_player_id, LIMIT_OLD, (string payload) => {
					JsonData jsonData = JsonMapper.ToObject(payload);
					switch(GetScene()){
					case Scene.Lobby:
						ListEx<LobbyChatData> lobbyChatData = new ListEx<LobbyChatData>();
						if(jsonData["record"] != null){
							ProcessChatData (jsonData ["record"], out lobbyChatData);
						}
						onReceive(lobbyChatData);
						break;
					case Scene.BattleEnd:
						ListEx<UnionChat.ChatData> battleEndChatData = new ListEx<UnionChat.ChatData>();
						if(jsonData["record"] != null){
							ProcessBattleEndChatData(jsonData["record"], out battleEndChatData);
						}
						onReceiveOldChatFunc(battleEndChatData);
						// Battle-end passes null here; GetBattleEndChatBefore's delegate ignores
						// its argument.
						onReceive(null);
						break;
					case Scene.Unknown:
						return;
					}
				});
			}

			/// <summary>
			/// isNew picks the newer-than or older-than request type. The base record is a
			/// microtime and player id pair taken from the caller's cursor values.
			/// </summary>
			private void GetChatInternal(bool isNew, ulong timeStamp, ulong playerId, uint limit, Action<string> onReceive){
				LobbyChatGetBase lobbyChatGet;
				if (isNew) {
					lobbyChatGet = new LobbyChatNewGet ();
				} else {
					lobbyChatGet = new LobbyChatOldGet ();
				}
				lobbyChatGet.request.lobby_id = lobbyChatMeta.GetLobbyChatId();
				lobbyChatGet.request.base_record_microtime = timeStamp;
				lobbyChatGet.request.base_record_player_id = playerId;
				lobbyChatGet.request.limit = limit;
				lobbyChatGet.onReceive = (string payload) => {
					onReceive(payload);
				};
				SusanooCommunicationEngine.GetInstance ().AddCommand (lobbyChatGet);
			}

			/// <summary>
			/// Converts each record in order and widens the cursor, with ties going to the later
			/// record. With latest_time 200, records at 150, 200 and 200 leave latest_time 200 and
			/// take latest_player_id from the last of them; oldest follows the same rule with
			/// &lt;=.
			/// </summary>
			private void ProcessChatData(JsonData jsonData, out ListEx<LobbyChatData> lobbyChatData) {
				lobbyChatData = new ListEx<LobbyChatData>();
				for (int i = 0; i < jsonData.Count; i++) {
					JsonData chatData = jsonData [i];
					ChatData data = ChatData.Load (chatData);
					data.is_own_message = this.playerId == data.player_id;
					lobbyChatData.Add (data.ConvertToLobbyChatData());
					if (data.microtime >= lobbyChatMeta.latest_time) {
						lobbyChatMeta.latest_time = data.microtime;
						lobbyChatMeta.latest_player_id = data.player_id;
					}
					if (data.microtime <= lobbyChatMeta.oldest_time) {
						lobbyChatMeta.oldest_time = data.microtime;
						lobbyChatMeta.oldest_player_id = data.player_id;
					}
				}
			}

			/// <summary>
			/// Same cursor rule as ProcessChatData, but rows are built for the battle-end list,
			/// which also needs a known league for each record.
			/// </summary>
			private void ProcessBattleEndChatData(JsonData jsonData, out ListEx<UnionChat.ChatData> battleEndChatData) {
				battleEndChatData = new ListEx<UnionChat.ChatData>();
				for (int i = 0; i < jsonData.Count; i++) {
					JsonData chatData = jsonData [i];
					ChatData data = ChatData.Load (chatData);
					data.is_own_message = this.playerId == data.player_id;
					battleEndChatData.Add (data.ConvertToBattleEndChatData());
					if (data.microtime >= lobbyChatMeta.latest_time) {
						lobbyChatMeta.latest_time = data.microtime;
						lobbyChatMeta.latest_player_id = data.player_id;
					}
					if (data.microtime <= lobbyChatMeta.oldest_time) {
						lobbyChatMeta.oldest_time = data.microtime;
						lobbyChatMeta.oldest_player_id = data.player_id;
					}
				}
			}

			/// <summary>
			/// Going to battle drops only the lobby handler, so the meta and battle-end handlers
			/// survive for the battle-end chat. Otherwise everything is cleared and both update
			/// methods return at once.
			/// </summary>
			public void ExitLobbyChat(bool isGoingToBattle){
				if (isGoingToBattle) {
					onReceiveNewChatData = null;
				} else {
					lobbyChatMeta = null;
					onReceiveNewChatFunc = null;
					onReceiveOldChatFunc = null;
					onReceiveNewChatData = null;
				}
			}
		}
	}
}
