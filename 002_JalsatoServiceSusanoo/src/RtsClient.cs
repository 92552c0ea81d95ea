/*
 * Keeps one real-time session to a server over an IzanagiClient, sends numbered commands (type,
 * group, code) with JSON bodies that are encrypted with the session token by default, and routes
 * the replies to callbacks. Init stores the endpoint and token, Connect builds the client and
 * registers the callbacks, and the server's reply to a player-init command sets IsInitialized;
 * until then only the init commands can be sent. On the receive path, OnReceived decodes each
 * packet and handles most groups at once, but queues lobby and union replies (groups 1, 701, 702)
 * for Update to drain on the caller's loop. Update is the per-frame driver: it drains that queue,
 * advances reconnect attempts, decides between restart, timeout and rescheduling, and sends a ping
 * every 30 s. Multi-battle events are queued locally and flushed as one update packet by
 * MultiUpdateAddObjectByQ.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Izanagi;
using Izanagi.Common;
using Jalsato.Ville.LitJson;
using LobbyStatus = Jalsato.Service.Susanoo.UserData.Data.LobbyStatus;
using LobbyInfo = Jalsato.Service.Susanoo.UserData.Data.LobbyInfo;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.ServerAPI;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Each instance owns at most one IzanagiClient at a time; its Type decides whether Update may
	/// schedule automatic reconnection.
	/// </summary>
	public class RtsClient
	{
		/// <summary>
		/// Only MAIN clients satisfy NeedReconnect, so SUB and REPLAY instances never schedule a
		/// reconnect from Update.
		/// </summary>
		public enum Type
		{
			MAIN,
			SUB,
			REPLAY
		}
		
		/// <summary>
		/// PAUSE makes Update return at once. RESTART is set just before
		/// AnimalMain.Instance.Restart is called. TIMEOUT stops Update after the queue drain and
		/// the reconnect step. The default value, DISCONNECTED, holds until EventCb sees
		/// ConnectSuccess.
		/// </summary>
		public enum ConnectionStatusType
		{
			DISCONNECTED,
			CONNECTED,
			TIMEOUT,
			TRY_RECONNECT,
			PAUSE,
			RESUME,
			RESTART = 99
		}
		
		public enum ResponseStatus
		{
			FAILED,
			SUCCESS,
			MAINTENANCE,
			EXCEPTION
		}
		
		/// <summary>
		/// Cast to int for the lobby request bodies, so Public is sent as 1 and Private as 2,
		/// matching the type comments on LobbyData and LobbySearchJoinInfo.
		/// </summary>
		public enum LobbyType
		{
			Error,
			Public,
			Private
		}
		
		/// <summary>
		/// The value written as the third element of every frame array by the CreateRtsUpdate*
		/// writers and read back at index 2 in MultiBattleUpdatedReceived. The numeric literals in
		/// MultiUpdateAddObjectByQ and the Multi* enqueue methods must stay equal to these.
		/// </summary>
		public class BattleUpdateEventCode
		{
			public const uint AddObject = 1;
			public const uint AddUnion = 2;
			public const uint LordSkill = 3;
			public const uint AddComment = 4;
			public const uint AddPointer = 5;
		}
		
		/// <summary>
		/// Replaced by each Connect and set to null by EventCb on a Disconnect event; IsConnected
		/// and every send check it first.
		/// </summary>
		private IzanagiClient client;
		/// <summary>
		/// A fixed 12-byte value copied into the Serial field of every outgoing packet.
		/// </summary>
		private byte[] serial;
		
		/// <summary>
		/// The two lock objects guard latency and isInitialized, which are written from the receive
		/// callbacks and read from Update and other callers.
		/// </summary>
		object latencyLockObj;
		object isInitializedLockObj;
		
		/// <summary>
		/// Holds -1 until the first ping reply is measured; the current value is sent back to the
		/// server inside each ping.
		/// </summary>
		int latency;
		/// <summary>
		/// When true, the next eligible Update pings at once instead of waiting out the 30 s
		/// interval. Disconnect sets it back to true.
		/// </summary>
		bool sendFirstPing;
		bool isInitialized;
		
		/// <summary>
		/// Pre-incremented by GetMessageId, so the first id is 1 and 0 is free to mean "not sent"
		/// in SendIzanagiPacket.
		/// </summary>
		uint messageId;
		
		/// <summary>
		/// Filled by OnReceived and drained by Update, both under a lock on the queue itself.
		/// </summary>
		Queue<ReceivedCommandData> receivedCommandDataQ;
		
		/// <summary>
		/// Deadline, computed as LastPingTime + 60000, after which TryReConnect stops retrying and
		/// either restarts or raises a timeout error.
		/// </summary>
		long reconnectTimeLimit;
		/// <summary>
		/// Non-null only while a reconnect attempt is in progress; TryReConnect does nothing while
		/// it is null.
		/// </summary>
		RtsConnect rtsConnect;
		/// <summary>
		/// Refreshed on every Update that runs while connected; Update uses it to choose a restart
		/// once the link has been down for more than 60 s.
		/// </summary>
		long lastConnectTime;
		
		/// <summary>
		/// Counter for battle event ids, kept apart from messageId and shared by the NPC, PVP and
		/// multi paths.
		/// </summary>
		uint eventId;
		
		/// <summary>
		/// Init must be called before Connect, because Connect encodes SessionToken and each
		/// reconnect reuses Host, Port and SessionToken.
		/// </summary>
		public RtsClient(Type type)
		{
			serial = new byte[] {(byte)'S',(byte)'u',(byte)'s',(byte)'a',(byte)'n',(byte)'o',(byte)'o',(byte)'\0',(byte)'\0',(byte)'\0',(byte)'\0',(byte)'\0'};
			
			latencyLockObj = new object();
			isInitializedLockObj = new object();
			
			// -1 marks "no measurement yet" and is the value the first ping sends.
			latency = -1;
			sendFirstPing = true;

			receivedCommandDataQ = new Queue<ReceivedCommandData>();
			
			ClientType = type;
		}

		public Type ClientType { get; private set; }
		public ConnectionStatusType ConnectionStatus { get; set; }

		public string Host { get; private set; }
		public int Port { get; private set; }
		public string SessionToken { get; private set; }

		public bool SendFirstPing { get { return sendFirstPing; } set { sendFirstPing = value; } }
		/// <summary>
		/// Uses the same clock as IzanagiClient.GetTime. Update compares it against 30000 to decide
		/// when to ping, and ReConnectSchedule adds 60000 to it.
		/// </summary>
		public long LastPingTime { get; set; }
		
		/// <summary>
		/// Only stores the values. Nothing connects until Connect is called, and the values are
		/// reused unchanged for every RtsConnect made during reconnection.
		/// </summary>
		public void Init(string host, int port, string sessionToken)
		{
			Host = host;
			Port = port;
			SessionToken = sessionToken;
		}

		/// <summary>
		/// Builds a new client whose key is the UTF-8 bytes of SessionToken and registers EventCb
		/// and OnReceivedCb before connecting. It returns whatever ConnectServer returns.
		/// ConnectionStatus becomes CONNECTED only later, when EventCb receives ConnectSuccess.
		/// </summary>
		public bool Connect()
		{
			byte[] sessionToken = System.Text.Encoding.UTF8.GetBytes(SessionToken);
			this.client = new IzanagiClient(sessionToken, sessionToken.Length);
			
			this.client.SetCallbacks(new OnEvent(EventCb), new OnReceive(OnReceivedCb), null);
			return this.client.ConnectServer(Host, Port);
		}
		
		/// <summary>
		/// Does nothing when there is no client. Setting the status to DISCONNECTED keeps
		/// NeedReconnect false, so Update does not reconnect on its own afterwards. Clearing
		/// IsInitialized and re-arming the first ping means a later session must send player-init
		/// again before other commands go out.
		/// </summary>
		public void Disconnect()
		{
			if (client != null) {
				ConnectionStatus = ConnectionStatusType.DISCONNECTED;
				IsInitialized = false;
				sendFirstPing = true;
				client.DisconnectServer();
			}
		}
		
		/// <summary>
		/// Written only by RtsPlayerInitReceived (true when status is 1) and by Disconnect (false).
		/// </summary>
		public bool IsInitialized
		{
			get {
				lock (isInitializedLockObj) {
					return isInitialized;
				}
			}
			private set {
				lock (isInitializedLockObj) {
					isInitialized = value;
				}
			}
		}
		
		/// <summary>
		/// True only when the socket is up and the server has accepted player-init. TryReConnect
		/// uses it to choose between restarting the app and timing out.
		/// </summary>
		public bool CheckConnectionStatus()
		{
			if (!IsConnected || !IsInitialized) {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Wraps to 0 after uint.MaxValue under C#'s default unchecked arithmetic.
		/// </summary>
		uint GetMessageId()
		{
			return ++messageId;
		}
		
		/// <summary>
		/// Returns the message id used, or 0 when nothing was sent because there is no connection
		/// or the session is not yet initialized. The default type 0xFFFF stands for encrypted
		/// JSON; any other value is used as the packet's data type as given.
		/// </summary>
		public uint SendIzanagiPacket(ushort commandType, ushort commandGroup, uint commandCode, byte[] data = null, ushort type = 0xFFFF)
		{
			if (!IsConnected) {
				return 0;
			}
			
			// 0/0/0 and 0/0/2 are the player-init and guest-init commands from RtsPlayerInit and
			// RtsPlayerGuestInit. They must pass before IsInitialized can ever become true. The
			// ping (0/0/1) is not exempt, and Update only pings once initialized.
			bool isNoInitCommand = (commandType == 0 && commandGroup == 0 && (commandCode == 0 || commandCode == 2));
			if (!IsInitialized && !isNoInitCommand) {
				return 0;
			}
			
			uint messageId = GetMessageId();

			// The packet is taken from the client and given back by Free right after Send, so it
			// must not be kept or touched once this method returns.
			IzanagiPacket pkt = client.AllocatePacket();
			pkt.MessageID = messageId;
			pkt.CommandType = commandType;
			pkt.CommandGroup = commandGroup;
			pkt.CommandCode = commandCode;
			// Every packet carries the current user id from AnimalMain, so a user must be known
			// before anything is sent.
			pkt.PlayerID = AnimalMain.Instance.UserId;
			pkt.Serial = serial;
			if (type == 0xFFFF) {
				pkt.DataType = IzanagiPacket.kDataTypeJsonEncrypted;
			} else {
				pkt.DataType = type;
			}
			// When data is null the packet goes out with no body, as NpcCancel, PvpCancel and
			// ExitLobby do.
			if (data != null) {
				if (pkt.DataType == IzanagiPacket.kDataTypeRawEncrypted || pkt.DataType == IzanagiPacket.kDataTypeJsonEncrypted) {
					// Both encrypted types are encrypted with SessionToken, the same key
					// OnReceived uses to decrypt replies.
					byte[] encryptData = IzanagiPacket.Encrypt(data, SessionToken);
					pkt.Data = encryptData;
					pkt.DataLength = encryptData.Length; 
				} else {
					pkt.Data = data;
					pkt.DataLength = data.Length;
				}
			}
			
			client.Send(pkt);
			client.Free(pkt);

			return messageId;
		}
		
		/// <summary>
		/// OnReceived keeps only strings decoded from the packet, so freeing it immediately after
		/// the call is fine.
		/// </summary>
		void OnReceivedCb(RecvInfo info)
		{
			OnReceived(info.Pkt);
			client.Free(info.Pkt);
		}
		
		/// <summary>
		/// ConnectSuccess is the only place that sets CONNECTED after Connect. On Disconnect the
		/// client is dropped, which makes IsConnected false; if the status was still CONNECTED or
		/// RESUME, the next Update sees NeedReconnect. Other events are ignored.
		/// </summary>
		void EventCb(Izanagi.EventInfo info)
		{
			switch (info.Event) {
			case ClientEvent.ConnectSuccess:
				ConnectionStatus = ConnectionStatusType.CONNECTED;
				break;
			case ClientEvent.Disconnect:
				client = null;
				break;
			}
		}
		
		public bool IsConnected 
		{
			get {
				return (client != null && client.IsConnected());
			}
		}

		public bool IsTimeout
		{
			get {
				return ConnectionStatus == ConnectionStatusType.TIMEOUT;
			}
		}

		public int Latency
		{
			get {
				lock(latencyLockObj) {
					return latency;
				}
			}
			private set {
				lock(latencyLockObj) {
					latency = value;
				}
			}
		}
	
	
		
		/// <summary>
		/// Starts one reconnect cycle. For example, with LastPingTime 100000 and GetTime 130000,
		/// the give-up deadline is 160000 and the first attempt is allowed from 131000. Moving the
		/// status to TRY_RECONNECT makes NeedReconnect false, so Update does not schedule again
		/// while this cycle runs.
		/// </summary>
		public void ReConnectSchedule()
		{
			ConnectionStatus = ConnectionStatusType.TRY_RECONNECT;
			reconnectTimeLimit = LastPingTime + 60000;
			TryReconnectScheduleTime = IzanagiClient.GetTime() + 1000;
			rtsConnect = new RtsConnect(this, Host, Port, SessionToken);
		}
		
		/// <summary>
		/// True only for the MAIN client that has lost its socket while it believed it was
		/// connected or resumed. TRY_RECONNECT, TIMEOUT, RESTART, PAUSE and DISCONNECTED all
		/// suppress it.
		/// </summary>
		public bool NeedReconnect
		{
			get {
				return (!IsConnected && ClientType == Type.MAIN && (ConnectionStatus == ConnectionStatusType.CONNECTED || ConnectionStatus == ConnectionStatusType.RESUME));
			}
		}

		public long TryReconnectScheduleTime { get; set; }

		/// <summary>
		/// Called every Update. While a reconnect is pending it first checks whether to give up,
		/// then drives the pending RtsConnect once its scheduled time has come. A failed attempt or
		/// a SusanooException replaces the RtsConnect and pushes the next try 10 s later.
		/// </summary>
		public void TryReConnect()
		{
			long now = IzanagiClient.GetTime();
			
			if (rtsConnect != null) {
				ConnectionStatus = ConnectionStatusType.TRY_RECONNECT;
				
				// The give-up check runs inside ErrorEngine.Try, and the SusanooException thrown
				// here for a timeout is handed to that wrapper.
				ErrorEngine.Try(()=> {
					// Gives up only when no tutorial is running and the deadline set by
					// ReConnectSchedule has passed. If the session is usable again by then, the
					// app restarts; otherwise the attempt is abandoned with a TIMEOUT status.
					bool shouldReconnect = (!TutorialEngine.Instance.IsBusy && reconnectTimeLimit <= now && ConnectionStatus == ConnectionStatusType.TRY_RECONNECT);
					
					if (shouldReconnect) {
						if (CheckConnectionStatus()) {
							ConnectionStatus = ConnectionStatusType.RESTART;
							AnimalMain.Instance.Restart();
						} else {
							rtsConnect = null;
							ConnectionStatus = ConnectionStatusType.TIMEOUT;
							throw new SusanooException(MasterText.GetText(111000000), false);
						}
					}
				});
				
				try {
					// The give-up branch may have cleared rtsConnect just above, so it is checked
					// again. Attempts also wait for TryReconnectScheduleTime.
					if (rtsConnect != null && now >= TryReconnectScheduleTime) {
						rtsConnect.Update();
						if (rtsConnect.Done) {
							// Status 1 in the init reply means the session is restored; clearing
							// rtsConnect ends the cycle. Any other status retries: a failure at
							// now = 50000 schedules the next attempt for 60000.
							if (rtsConnect.InitResponse.status == 1) {
								ConnectionStatus = ConnectionStatusType.CONNECTED;
								rtsConnect = null;
							} else {
								TryReconnectScheduleTime = now + 10000;
								rtsConnect = new RtsConnect(this, Host, Port, SessionToken);
							}
						}
					}
				}catch (SusanooException) {
					TryReconnectScheduleTime = now + 10000;
					rtsConnect = new RtsConnect(this, Host, Port, SessionToken);
				}
			}		
		}

		/// <summary>
		/// schedule is a deadline on the GetTime clock; the method returns true once it has passed.
		/// For example, with schedule 1000 and now 1001 the status becomes TIMEOUT. Then
		/// needRestart wins over throwException: it overwrites the status with RESTART and restarts
		/// the app without throwing. Otherwise the error is thrown when throwException is true, and
		/// true is returned when it is false.
		/// </summary>
		public bool CheckTimeout(long schedule, bool throwException = true, bool needRestart = false)
		{
			long now = IzanagiClient.GetTime();
			if (schedule < now) {
				ConnectionStatus = ConnectionStatusType.TIMEOUT;
				if (needRestart) {
					ConnectionStatus = ConnectionStatusType.RESTART;
					AnimalMain.Instance.Restart();
				} else if (throwException) {
					throw new SusanooException(MasterText.GetText(111000002), true);
				}
				return true;
			}
			return false;
		}
		
		public bool ApplicationPauseStatus { get; set; }
		public long PauseTimeoutSchedule { get; set; }

		/// <summary>
		/// Order matters. Queued lobby and union replies are handled first, then the reconnect
		/// step. RESTART or TIMEOUT then end the frame. After that, lost connections are turned
		/// into a restart or a reconnect schedule, and finally the ping timer runs.
		/// </summary>
		public void Update()
		{
			// While paused nothing runs, including the queue drain, so queued replies wait until
			// the status changes.
			if (ConnectionStatus == ConnectionStatusType.PAUSE) {
				return;
			}
			
			// The handlers run while the queue lock is held, so the receive path blocks on enqueue
			// until the drain finishes.
			lock(receivedCommandDataQ) {
				while (receivedCommandDataQ.Count != 0) {
					ReceivedCommandData info = receivedCommandDataQ.Dequeue();
					
					// Lobby reply codes match the request codes: 1 CreatePrivateLobby, 2
					// JoinPrivateLobby, 7 JoinPublicLobby, 3 ExitLobby, and 5 and 6
					// SetPlayerReady; 4 carries a status push.
					if (info.group == 1) {
						if (info.code == 1) {
							LobbyCreateReceived(info.json);
						}
						
						if (info.code == 2) {
							LobbyJoinReceived(info.json);
						}

						if (info.code == 7) {
							LobbySearchJoinReceived(info.json);
						}

						if (info.code == 4) {
							LobbyStatusUpdateReceived(info.json);
						}

						if (info.code == 5) {
							LobbyReadyBattleReceived(info.json);
						}

						if (info.code == 6) {
							LobbyUnreadyBattleReceived(info.json);
						}

						if (info.code == 3) {
							LobbyLeaveReceived(info.json);
						}
						
					} else if (info.group == 701) {
						if (info.code == 4) {
							UnionCreateReceived(info.json);
						}
						if (info.code == 6) {
							UnionJoinReceived(info.json);
						}
						if (info.code == 8) {
							UnionLeaveReceived(info.json);
						}
					} else if (info.group == 702) {
						// Code 3 in group 702 answers UnionMemberKick.
						if (info.code == 3) {
							UnionMemberKickReceived(info.json);
						}	
					}
				}
			}
			
			TryReConnect();

			if (ConnectionStatus == ConnectionStatusType.RESTART) {
				return;
			}

			if (IsTimeout) {
				return;
			}
			
			// Outside a tutorial, a running battle postpones the decision; the status stays
			// unchanged, so the check repeats next frame. If the last connected Update was more
			// than 60 s ago, the app restarts instead: last 10000 and now 75000 gives 65000 >
			// 60000. Otherwise, or during a tutorial, a reconnect cycle is scheduled.
			if (NeedReconnect) {
				if (!TutorialEngine.Instance.IsBusy) {
					if (RunningBattle) {
						return;
					}
					long now = IzanagiClient.GetTime();
					if (now - lastConnectTime > 60 * 1000) {
						ConnectionStatus = ConnectionStatusType.RESTART;
						AnimalMain.Instance.Restart();
						return;
					}
				}
				ReConnectSchedule();
			}
			
			// Only a connected, initialized session with pinging enabled sends pings. For example,
			// with LastPingTime 40000 the next ping goes at now > 70000. LastPingTime and the
			// first-ping flag change only when SendPing actually sent, so an unsent ping is
			// retried on the next Update.
			if (IsConnected && ConnectionStatus == ConnectionStatusType.CONNECTED) {
				long now = IzanagiClient.GetTime();
				
				if (ShouldSendPingCommand && IsInitialized) {
					if ( (now - LastPingTime) > 30000 || SendFirstPing) {
						if (SendPing() != 0) {
							SendFirstPing = false;
							LastPingTime = now;
						}
					}
				}
				
				lastConnectTime = now;
			}
		}

		/// <summary>
		/// Set from outside; while true, Update will not restart or schedule reconnection for a
		/// lost MAIN connection outside a tutorial.
		/// </summary>
		public bool RunningBattle { get; set; }
		/// <summary>
		/// Must be set to true from outside for Update to send any ping.
		/// </summary>
		public bool ShouldSendPingCommand { get; set; }

		/// <summary>
		/// ラグ計測用PING送信
		/// </summary>
		uint SendPing()
		{
			// The last measured latency, -1 before any measurement, goes out as 4 bytes in network
			// byte order. Data type 0 is passed explicitly instead of the encrypted JSON default.
			byte[] data = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(Latency));
			return SendIzanagiPacket(0, 0, 1, data, 0);
		}					
		
		/// <summary>
		/// ラグ計測用PING受信
		/// </summary>
		void ReceivedPing(IzanagiPacket pkt)
		{
			// The client computes the latency from the reply packet; storing it through the
			// property keeps the lock.
			int latency = client.CalcPingLatency(pkt);
			Latency = latency;
		}



		/// <summary>
		/// JsonMapper serializes the public fields by name, so these field names are the JSON keys
		/// the server reads.
		/// </summary>
		private struct RtsPlayerInitInfo
		{
			public ulong	player_id;
			public uint		version;
			public string	battleengine_hash;
			public long		time;
		}
		
		/// <summary>
		/// Rts初期化情報送信
		/// </summary>
		public void RtsPlayerInit()
		{
			// Uses the 0/0/0 command, which SendIzanagiPacket lets through before initialization.
			// The reply is handled by RtsPlayerInitReceived, which sets IsInitialized. time is
			// local DateTime ticks, counted in 100 ns units.
			RtsPlayerInitInfo info = new RtsPlayerInitInfo();
			info.player_id = AnimalMain.Instance.UserId;
			info.version = (uint)SusanooPlugin.GetVersion();
			info.battleengine_hash = SusanooPlugin.GetHash();
			info.time = DateTime.Now.Ticks;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(0, 0, 0, data);
		}

		public void RtsPlayerGuestInit()
		{
			// Same body as RtsPlayerInit, sent under code 2 instead of 0; OnReceived routes its
			// reply to the same handler.
			RtsPlayerInitInfo info = new RtsPlayerInitInfo();
			info.player_id = AnimalMain.Instance.UserId;
			info.version = (uint)SusanooPlugin.GetVersion();
			info.battleengine_hash = SusanooPlugin.GetHash();
			info.time = DateTime.Now.Ticks;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(0, 0, 2, data);
		}



		private struct RtsPlayerShieldInfo
		{
			public uint		field_object_id;
			public long		materia_before;
			public long		materia_after;
			public long		orb_before;
			public long		orb_after;
			public long		crystal_before;
			public long		crystal_after;
			public long		event_time;
		}
		
		/// <summary>
		/// 資源加算情報送信
		/// </summary>
		public void PlayerShieldAdd(
		uint masterFieldObjectId, 
		long materiaBefore, long materiaAfter, 
		long orbBefore, long orbAfter, 
		long crystalBefore, long crystalAfter)
		{
			// Sent as 1/201/6. event_time comes from ServerTime, not the local clock. The reply is
			// handled directly on the receive path by PlayerShieldAddReceived.
			RtsPlayerShieldInfo info = new RtsPlayerShieldInfo();
			info.field_object_id = masterFieldObjectId;
			info.event_time = ServerTime.Instance.Now;
			info.materia_before = materiaBefore;
			info.materia_after = materiaAfter;
			info.orb_before = orbBefore;
			info.orb_after = orbAfter;
			info.crystal_before = crystalBefore;
			info.crystal_after = crystalAfter;

			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 201, 6, data);
		}

		/// <summary>
		/// Serves both directions: the Multi* methods queue it for MultiUpdateAddObjectByQ, and
		/// MultiBattleUpdatedReceived fills it from incoming frames. eventCode decides which of the
		/// other fields are meaningful.
		/// </summary>
		public class MultiUpdateCommand
		{
			public int frameNumber;
			public int team;
			public uint masterFieldObjectId;
			public int level;
			public Vector3 position;
			public uint eventCode;
			public uint eventId;
			public ulong playerId;
			public uint commentId;
		}

		private struct RtsPlayerShelterInfo
		{
			public uint		time;
		}

		public void PlayerShelterAdd(uint second)
		{
			// The shelter duration in seconds goes out as 1/201/101; the reply is handled by
			// PlayerShelterAddReceived.
			RtsPlayerShelterInfo info = new RtsPlayerShelterInfo();
			info.time = second;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 201, 101, data);
		}

		/// <summary>
		/// Pre-incremented, so the first event id is 1; the counter is shared by every battle mode
		/// of this client.
		/// </summary>
		public uint GetEventId()
		{
			return ++eventId;
		}
		
		private struct RtsPvpRandomInitInfo
		{
			public long		materia_before;
			public long		materia_after;
			public long		orb_before;
			public long		orb_after;
			public long		crystal_before;
			public long		crystal_after;
			public ulong	revenge_battle_id;

			public long		event_time;
			public string		master_version;
		}
		
		/// <summary>
		/// PVP戦闘開始情報送信
		/// </summary>
		public void PvpRandomInit(
		                          long materiaBefore, long materiaAfter, 
		                          long orbBefore, long orbAfter, 
		                          long crystalBefore, long crystalAfter)
		{
			// Uses the same command, 1/1002/1, as PvpRevengeInit; a random match is told apart by
			// revenge_battle_id 0 and the absence of a target player. master_version reports the
			// loaded Fields master data version.
			RtsPvpRandomInitInfo info = new RtsPvpRandomInitInfo();
			info.materia_before = materiaBefore;
			info.materia_after = materiaAfter;
			info.orb_before = orbBefore;
			info.orb_after = orbAfter;
			info.crystal_before = crystalBefore;
			info.crystal_after = crystalAfter;
			info.revenge_battle_id = 0;
			info.event_time = ServerTime.Instance.Now;
			info.master_version = MasterLoader.GetVersion(MasterLoader.Categories.Fields);
			
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1002, 1, data);
		}
		
		private struct RtsPvpRevengeInitInfo
		{
			public ulong	target_player_id;
			public long		materia_before;
			public long		materia_after;
			public long		orb_before;
			public long		orb_after;
			public long		crystal_before;
			public long		crystal_after;
			public ulong    revenge_battle_id;

			public long		event_time;
			public string		master_version;
		}
		
		/// <summary>
		/// PVP戦闘開始情報送信
		/// </summary>
		public void PvpRevengeInit(
		ulong targetPlayerId, ulong revengeBattleId,
			long materiaBefore, long materiaAfter, 
			long orbBefore, long orbAfter, 
			long crystalBefore, long crystalAfter)
		{
			// A revenge match names the target player and carries a non-zero revengeBattleId, but
			// is otherwise built like PvpRandomInit.
			RtsPvpRevengeInitInfo info = new RtsPvpRevengeInitInfo();
			info.target_player_id = targetPlayerId;
			info.materia_before = materiaBefore;
			info.materia_after = materiaAfter;
			info.orb_before = orbBefore;
			info.orb_after = orbAfter;
			info.crystal_before = crystalBefore;
			info.crystal_after = crystalAfter;
			info.revenge_battle_id = revengeBattleId;
			info.event_time = ServerTime.Instance.Now;
			info.master_version = MasterLoader.GetVersion(MasterLoader.Categories.Fields);
			
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1002, 1, data);
		}
		
		private struct RtsNpcInitInfo
		{
			public uint	master_world_field_id;
			public long event_time;
			public string master_version;
		}
		
		/// <summary>
		/// NPC戦闘開始情報送信
		/// </summary>
		public void NpcInit(uint masterWorldFieldId)
		{
			// Sent as 1/1001/1. The reply is passed to onReceivedNpcInit as raw JSON, without
			// parsing.
			RtsNpcInitInfo info = new RtsNpcInitInfo();
			info.master_world_field_id = masterWorldFieldId;
			info.event_time = ServerTime.Instance.Now;
			info.master_version = MasterLoader.GetVersion(MasterLoader.Categories.Fields);
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1001, 1, data);
		}
		
		/// <summary>
		/// NPC戦闘キャンセル情報送信
		/// </summary>
		public void NpcCancel()
		{
			// A cancel carries no body; the NPC and PVP cancels differ only in group (1001 and
			// 1002), both using code 4.
			SendIzanagiPacket(1, 1001, 4);
		}
		
		/// <summary>
		/// PVP戦闘キャンセル情報送信
		/// </summary>
		public void PvpCancel()
		{
			SendIzanagiPacket(1, 1002, 4);
		}
		
		/// <summary>
		/// Builds an update with an empty frame list,
		/// {"last_frame":p,"last_app_frame":a,"frames":[]}, by writing the header and closing it at
		/// once.
		/// </summary>
		byte[] CreateRtsUpdate(int pluginFrameNumber, int appFrameNumber)
		{
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);
			CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
			CreateRtsUpdateEnd(ref writer);
			string json = sb.ToString();
			return Encoding.UTF8.GetBytes(json);
		}
		
		/// <summary>
		/// NPC戦闘更新情報送信
		/// </summary>
		public void NpcUpdate(int pluginFrameNumber, int appFrameNumber)
		{
			byte[] data = CreateRtsUpdate(pluginFrameNumber, appFrameNumber);
			// NPC, PVP and multi updates all use code 2 and differ only in group: 1001, 1002 and
			// 1004.
			SendIzanagiPacket(1, 1001, 2, data);
		}
		
		/// <summary>
		/// PVP戦闘更新情報送信
		/// </summary>
		public void PvpUpdate(int pluginFrameNumber, int appFrameNumber)
		{
			byte[] data = CreateRtsUpdate(pluginFrameNumber, appFrameNumber);
			SendIzanagiPacket(1, 1002, 2, data);
		}
		
		/// <summary>
		/// Multi戦闘更新情報送信
		/// </summary>
		public void MultiUpdate(int pluginFrameNumber, int appFrameNumber)
		{
			byte[] data = CreateRtsUpdate(pluginFrameNumber, appFrameNumber);
			SendIzanagiPacket(1, 1004, 2, data);
		}

		/// <summary>
		/// Leaves both the object and the frames array open. Every caller must write its frames
		/// next and then call CreateRtsUpdateEnd, or the JSON is left unclosed.
		/// </summary>
		void CreateRtsUpdateBegin(ref JsonWriter writer, int pluginFrameNumber, int appFrameNumber)
		{
			writer.WriteObjectStart();
			writer.WritePropertyName("last_frame");
			writer.Write(pluginFrameNumber);
			writer.WritePropertyName("last_app_frame");
			writer.Write(appFrameNumber);
			writer.WritePropertyName("frames");
			writer.WriteArrayStart();
		}
		
		void CreateRtsUpdateEnd(ref JsonWriter writer)
		{
			writer.WriteArrayEnd();
			writer.WriteObjectEnd();
		}
		
		/// <summary>
		/// Writes [frame, eventId, 1, userId, team, id, level, [x, y, z]].
		/// MultiBattleUpdatedReceived relies on this order, reading id at index 5, level at 6 and
		/// the position at 7.
		/// </summary>
		void CreateRtsUpdateAddObject(ref JsonWriter writer, uint eventId, int frameNumber, int team, uint id, int level, ref Vector3 position)
		{
			writer.WriteArrayStart();
			
			writer.Write(frameNumber);
			writer.Write(eventId);
			writer.Write(BattleUpdateEventCode.AddObject);
			writer.Write(AnimalMain.Instance.UserId);
			writer.Write(team);
			writer.Write(id);
			writer.Write(level);
			
			writer.WriteArrayStart();
			writer.Write(position.x);
			writer.Write(position.y);
			writer.Write(position.z);
			writer.WriteArrayEnd();
			
			writer.WriteArrayEnd();
		}
		
		/// <summary>
		/// NPC戦闘ユニット追加送信
		/// </summary>
		public uint NpcUpdateAddObject(int pluginFrameNumber, int appFrameNumber, int team, uint id, int level, ref Vector3 position)
		{
			// Sends a single frame and uses pluginFrameNumber both as the header's last_frame and
			// as the frame's own number. The returned id lets the caller match this event later.
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);
			uint eventId = GetEventId();
			CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
			CreateRtsUpdateAddObject(ref writer, eventId, pluginFrameNumber, team, id, level, ref position);
			CreateRtsUpdateEnd(ref writer);
			string json = sb.ToString();
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1001, 2, data);
			return eventId;
		}
		
		/// <summary>
		/// PVP戦闘ユニット追加送信
		/// </summary>
		public uint PvpUpdateAddObject(int pluginFrameNumber, int appFrameNumber, int team, uint id, int level, ref Vector3 position)
		{
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);
			uint eventId = GetEventId();
			CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
			CreateRtsUpdateAddObject(ref writer, eventId, pluginFrameNumber, team, id, level, ref position);
			CreateRtsUpdateEnd(ref writer);
			string json = sb.ToString();
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1002, 2, data);
			return eventId;
		}

		/// <summary>
		/// Drains every queued multi command into one update packet under 1/1004/2 and returns the
		/// number drained; when the queue is empty nothing is sent and 0 is returned. Each frame
		/// keeps the frame number recorded at enqueue time. Commands with an unknown eventCode are
		/// dropped.
		/// </summary>
		public int MultiUpdateAddObjectByQ(int pluginFrameNumber, int appFrameNumber)
		{
			int count = multiUpdateCommandQ.Count;
			if (count > 0) {
				StringBuilder sb = new StringBuilder();
				JsonWriter writer = new JsonWriter(sb);
				CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
				while (multiUpdateCommandQ.Count > 0) {
					MultiUpdateCommand command = multiUpdateCommandQ.Dequeue();
					switch (command.eventCode) {
					case 1:
						CreateRtsUpdateAddObject(ref writer, command.eventId, command.frameNumber, command.team, command.masterFieldObjectId, command.level, ref command.position);
						break;
					case 2:
						CreateRtsUpdateAddUnion(ref writer, command.eventId, command.frameNumber, ref command.position);
						break;
					case 3:
						// The lord skill, comment and pointer writers call GetEventId themselves,
						// so those frames carry a new id, not the command.eventId that was
						// returned at enqueue time.
						CreateRtsUpdateLordSkill(ref writer, command.frameNumber, command.masterFieldObjectId);
						break;
					case 4:
						CreateRtsUpdateAddComment(ref writer, command.frameNumber, command.commentId, ref command.position);
						break;
					case 5:
						CreateRtsUpdateAddPointer(ref writer, command.frameNumber, ref command.position);
						break;
					}
				}
				CreateRtsUpdateEnd(ref writer);
				string json = sb.ToString();
				byte[] data = Encoding.UTF8.GetBytes(json);
				SendIzanagiPacket(1, 1004, 2, data);
			}
			return count;
		}

		/// <summary>
		/// Not locked, and replaced by MultiBattleReady, which drops any commands still waiting.
		/// </summary>
		Queue<MultiUpdateCommand> multiUpdateCommandQ = new Queue<MultiUpdateCommand>();

		/// <summary>
		/// Multi戦闘ユニット追加送信
		/// </summary>
		public uint MultiUpdateAddObject(int pluginFrameNumber, int team, uint id, int level, ref Vector3 position)
		{
			// Only queues the event; nothing is sent until MultiUpdateAddObjectByQ runs. The id is
			// taken now and returned to the caller.
			MultiUpdateCommand command = new MultiUpdateCommand();
			command.frameNumber = pluginFrameNumber;
			command.team = team;
			command.masterFieldObjectId = id;
			command.level = level;
			command.position = position;
			command.eventId = GetEventId();
			command.eventCode = 1;
			multiUpdateCommandQ.Enqueue(command);
			return command.eventId;
		}
		
		/// <summary>
		/// Writes [frame, eventId, 2, userId, [x, y, z]], so the position sits at index 4 on the
		/// receiving side.
		/// </summary>
		void CreateRtsUpdateAddUnion(ref JsonWriter writer, uint eventId, int pluginFrameNumber, ref Vector3 position)
		{
			writer.WriteArrayStart();
			
			writer.Write(pluginFrameNumber);
			writer.Write(eventId);
			writer.Write(BattleUpdateEventCode.AddUnion);
			writer.Write(AnimalMain.Instance.UserId);
			
			writer.WriteArrayStart();
			writer.Write(position.x);
			writer.Write(position.y);
			writer.Write(position.z);
			writer.WriteArrayEnd();
			
			writer.WriteArrayEnd();
		}
		
		/// <summary>
		/// Takes a new event id for the frame but does not return it, unlike the add-object
		/// variants.
		/// </summary>
		public void NpcUpdateAddUnion(int pluginFrameNumber, int appFrameNumber, ref Vector3 position)
		{
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);
			CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
			CreateRtsUpdateAddUnion(ref writer, GetEventId(), pluginFrameNumber, ref position);
			CreateRtsUpdateEnd(ref writer);
			string json = sb.ToString();
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1001, 2, data);
		}
		
		public void PvpUpdateAddUnion(int pluginFrameNumber, int appFrameNumber, ref Vector3 position)
		{
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);

			CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
			CreateRtsUpdateAddUnion(ref writer, GetEventId(), pluginFrameNumber, ref position);
			CreateRtsUpdateEnd(ref writer);
			string json = sb.ToString();
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1002, 2, data);
		}

		public uint MultiUpdateAddUnion(int pluginFrameNumber, int appFrameNumber, ref Vector3 position)
		{
			// Only the frame number, the position and a fresh id are stored, which is all the
			// union writer uses.
			MultiUpdateCommand command = new MultiUpdateCommand();
			command.frameNumber = pluginFrameNumber;
			command.position = position;
			command.eventId = GetEventId();
			command.eventCode = 2;
			multiUpdateCommandQ.Enqueue(command);
			return command.eventId;
		}

		/// <summary>
		/// Writes [frame, eventId, 3, userId, fieldObjectId], with a new id taken at write time;
		/// the receiver reads the object id from index 4.
		/// </summary>
		void CreateRtsUpdateLordSkill(ref JsonWriter writer, int pluginFrameNumber, uint fieldObjectId)
		{
			writer.WriteArrayStart();
			
			writer.Write(pluginFrameNumber);
			writer.Write(GetEventId());
			writer.Write(BattleUpdateEventCode.LordSkill);
			writer.Write(AnimalMain.Instance.UserId);
			writer.Write(fieldObjectId);
			
			writer.WriteArrayEnd();
		}
		
		public void NpcUpdateLordSkill(int pluginFrameNumber, int appFrameNumber, uint fieldObjectId)
		{
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);
			
			CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
			CreateRtsUpdateLordSkill(ref writer, pluginFrameNumber, fieldObjectId);
			CreateRtsUpdateEnd(ref writer);
			string json = sb.ToString();
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1001, 2, data);
		}
		
		public void PvpUpdateLordSkill(int pluginFrameNumber, int appFrameNumber, uint fieldObjectId)
		{
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);

			CreateRtsUpdateBegin(ref writer, pluginFrameNumber, appFrameNumber);
			CreateRtsUpdateLordSkill(ref writer, pluginFrameNumber, fieldObjectId);
			CreateRtsUpdateEnd(ref writer);
			string json = sb.ToString();
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1002, 2, data);
		}

		public uint MultiUpdateLordSkill(int pluginFrameNumber, uint fieldObjectId)
		{
			// Stores the skill's field object id under masterFieldObjectId, the field the queue
			// flush passes to the lord skill writer.
			MultiUpdateCommand command = new MultiUpdateCommand();
			command.frameNumber = pluginFrameNumber;
			command.masterFieldObjectId = fieldObjectId;
			command.eventId = GetEventId();
			command.eventCode = 3;
			multiUpdateCommandQ.Enqueue(command);
			return command.eventId;
		}

		/// <summary>
		/// Writes [frame, eventId, 4, userId, [x, y, z], commentId]; the receiver reads the
		/// position at index 4 and the comment id at 5.
		/// </summary>
		void CreateRtsUpdateAddComment(ref JsonWriter writer, int pluginFrameNumber, uint commentId, ref Vector3 position)
		{
			writer.WriteArrayStart();
			
			writer.Write(pluginFrameNumber);
			writer.Write(GetEventId());
			writer.Write(BattleUpdateEventCode.AddComment);
			writer.Write(AnimalMain.Instance.UserId);

			writer.WriteArrayStart();
			writer.Write(position.x);
			writer.Write(position.y);
			writer.Write(position.z);
			writer.WriteArrayEnd();

			writer.Write(commentId);

			writer.WriteArrayEnd();
		}

		public uint MultiUpdateAddComment(int pluginFrameNumber, uint commentId, ref Vector3 position)
		{
			// Queues a comment event; the flush writes it with commentId after the position.
			MultiUpdateCommand command = new MultiUpdateCommand();
			command.frameNumber = pluginFrameNumber;
			command.commentId = commentId;
			command.position = position;
			command.eventId = GetEventId();
			command.eventCode = 4;
			multiUpdateCommandQ.Enqueue(command);
			return command.eventId;
		}

		/// <summary>
		/// Writes [frame, eventId, 5, userId, [x, y, z]], the same shape as a union frame apart
		/// from the event code.
		/// </summary>
		void CreateRtsUpdateAddPointer(ref JsonWriter writer, int pluginFrameNumber, ref Vector3 position)
		{
			writer.WriteArrayStart();
			
			writer.Write(pluginFrameNumber);
			writer.Write(GetEventId());
			writer.Write(BattleUpdateEventCode.AddPointer);
			writer.Write(AnimalMain.Instance.UserId);
			
			writer.WriteArrayStart();
			writer.Write(position.x);
			writer.Write(position.y);
			writer.Write(position.z);
			writer.WriteArrayEnd();
			
			writer.WriteArrayEnd();
		}

		public uint MultiUpdateAddPointer(int pluginFrameNumber, ref Vector3 position)
		{
			// Queues a pointer event that stores only the frame number and the position.
			MultiUpdateCommand command = new MultiUpdateCommand();
			command.frameNumber = pluginFrameNumber;
			command.position = position;
			command.eventId = GetEventId();
			command.eventCode = 5;
			multiUpdateCommandQ.Enqueue(command);
			return command.eventId;
		}

		/// <summary>
		/// Shared end-of-battle body; state is passed through unchanged from the caller.
		/// </summary>
		private struct RtsBattleEndInfo
		{
			public int last_frame;
			public uint state;
			public long event_time;
		}
		
		/// <summary>
		/// NPC戦闘終了情報送信
		/// </summary>
		public void NpcEnd(int frameNumber, uint state)
		{
			// End messages use code 3 in their group: 1001 for NPC, 1002 for PVP and 1004 for
			// multi. OnReceived routes the NPC and PVP replies to the end callbacks.
			RtsBattleEndInfo info = new RtsBattleEndInfo();
			info.last_frame = frameNumber;
			info.state = state;
			info.event_time = ServerTime.Instance.Now;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1001, 3, data);
		}
		
		/// <summary>
		/// PVP戦闘終了情報送信
		/// </summary>
		public void PvpEnd(int frameNumber, uint state)
		{
			RtsBattleEndInfo info = new RtsBattleEndInfo();
			info.last_frame = frameNumber;
			info.state = state;
			info.event_time = ServerTime.Instance.Now;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1002, 3, data);
		}
		
		public void MultiEnd(int frameNumber, uint state)
		{
			RtsBattleEndInfo info = new RtsBattleEndInfo();
			info.last_frame = frameNumber;
			info.state = state;
			info.event_time = ServerTime.Instance.Now;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1004, 3, data);
		}

		/// <summary>
		/// マルチ戦闘開始カウントダウン開始送信
		/// </summary>
		public void MultiBattleReady()
		{
			// Clears pending multi commands and records the send time. MultiBattleReadyReceived
			// later records the receive time, and MultiBattleStartedReceived uses the gap between
			// the two to adjust the countdown.
			multiUpdateCommandQ = new Queue<MultiUpdateCommand>();
			sendMultiBattleReadyTime = IzanagiClient.GetTime();
			SendIzanagiPacket(1, 1004, 9);
		}

		#region Lobby

		public delegate void UpdateLobbyStatus(RtsClient rts, LobbyStatus status);
		public delegate void UpdateLobbyPlayerStatus(List<LobbyInfo.PlayerStatus> playerStatus);
		public delegate void LobbyBadConnection();

		UpdateLobbyStatus updateLobbyStatus = null;
		UpdateLobbyPlayerStatus updateLobbyPlayerStatus = null;
		LobbyBadConnection lobbyBadConnection = null;
		
		/// <summary>
		/// Replaces all three lobby delegates at once; ClearLobbyCallbacks and ExitLobby set them
		/// back to null.
		/// </summary>
		public void SetLobbyDelegates(UpdateLobbyStatus del1, UpdateLobbyPlayerStatus del2, LobbyBadConnection del3)
		{
			updateLobbyStatus = del1;
			updateLobbyPlayerStatus = del2;
			lobbyBadConnection = del3;
		}
		
		/// <summary>
		/// Each of these is stored by the matching request method and overwritten by the next
		/// request of that kind, so only the latest receiver gets the reply.
		/// </summary>
		public delegate void OnReceivedCreatePrivateLobby(bool isSuccess, ulong lobbyId, uint fieldId);
		public delegate void OnReceivedJoinPrivateLobby(bool isSuccess, uint fieldId);
		public delegate void OnReceivedJoinPublicLobby(bool isSuccess, ulong lobbyId, uint fieldId);
		
		OnReceivedCreatePrivateLobby onReceivedCreatePrivateLobby = null;
		OnReceivedJoinPrivateLobby onReceivedJoinPrivateLobby = null;
		OnReceivedJoinPublicLobby onReceivedJoinPublicLobby = null;

		private struct LobbyCreateInfo
		{
			public int type;
			public uint field_id;
			public string master_version;
		};
		
		public struct LobbyPlayerData
		{
			//	ルーム作成者は先頭
			public ulong id;	//	プレイヤーID
			public uint ready;	//	0:未決定 1:決定
		}

		public struct LobbyData
		{
			public ulong id;
			public uint field_id;
			public uint type;	//	1:パブリック 2:プライベート
			public List<LobbyPlayerData> players;
		}
		
		/// <summary>
		/// status 1 means success. Clone makes a shallow copy, so reference fields stay shared with
		/// the original.
		/// </summary>
		public class RtsResponse
		{
			public int status;	//	0:失敗 1:成功
			public int error;
			public string message;
			
			public object Clone()
			{
				return this.MemberwiseClone();
			}
		}
		
		/// <summary>
		/// Used for every lobby reply; lobby.players is read only by LobbyStatusUpdateReceived.
		/// </summary>
		public class LobbyResponse : RtsResponse
		{
			public LobbyData lobby;
		}
		
		/// <summary>
		/// Clearing MultiBattleJson drops data from any earlier match before a new lobby starts.
		/// Sent as 1/1/1; the reply is queued and handled in Update by LobbyCreateReceived.
		/// </summary>
		public void CreatePrivateLobby(uint masterWorldFieldId, OnReceivedCreatePrivateLobby receiver)
		{
			MultiBattleJson = null;
			onReceivedCreatePrivateLobby = receiver;
			LobbyCreateInfo info = new LobbyCreateInfo();
			info.type = (int)LobbyType.Private;
			info.field_id = masterWorldFieldId;
			info.master_version = MasterLoader.GetVersion(MasterLoader.Categories.Fields);
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1, 1, data);
		}

		private struct LobbyJoinInfo
		{
			public ulong id;
			public string master_version;
		};
		
		/// <summary>
		/// Sent as 1/1/2; the reply reaches the receiver through the queue and LobbyJoinReceived
		/// with only success and field id.
		/// </summary>
		public void JoinPrivateLobby(ulong lobbyId, OnReceivedJoinPrivateLobby receiver)
		{
			MultiBattleJson = null;
			onReceivedJoinPrivateLobby = receiver;
			LobbyJoinInfo info = new LobbyJoinInfo();
			info.id = lobbyId;
			info.master_version = MasterLoader.GetVersion(MasterLoader.Categories.Fields);
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1, 2, data);
		}

		private struct LobbySearchJoinInfo
		{
			public int type; //	1:パブリック 2:プライベート
			public uint field_id;
			public string master_version;
		}
		
		/// <summary>
		/// Searches for a public lobby on the given field with type 1, sent as 1/1/7; the reply
		/// gives the lobby id found.
		/// </summary>
		public void JoinPublicLobby(uint masterWorldFieldId, OnReceivedJoinPublicLobby receiver)
		{
			MultiBattleJson = null;
			onReceivedJoinPublicLobby = receiver;
			LobbySearchJoinInfo info = new LobbySearchJoinInfo();
			info.type = (int)LobbyType.Public;
			info.field_id = masterWorldFieldId;
			info.master_version = MasterLoader.GetVersion(MasterLoader.Categories.Fields);
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 1, 7, data);
		}
		
		/// <summary>
		/// Sends the leave request, then clears the lobby callbacks. The leave reply goes to
		/// LobbyLeaveReceived, which needs none of them.
		/// </summary>
		public void ExitLobby()
		{
			SendIzanagiPacket(1, 1, 3);
			ClearLobbyCallbacks();
		}
		
		/// <summary>
		/// 個人戦ロビーで自分の準備完了状態を送信
		/// </summary>
		public void SetPlayerReady(bool isReady)
		{
			// Code 5 marks the player ready and code 6 not ready; the replies come back through
			// the queue and refresh the player list.
			SendIzanagiPacket(1, 1, isReady ? (uint)5 : (uint)6);
		}
		
		void LobbyDismissed()
		{
			if (updateLobbyStatus != null) {
				updateLobbyStatus(this, LobbyStatus.Dismiss);
			}
		}

		/// <summary>
		/// Reports GoToBattle to the lobby status delegate, if one is set;
		/// MultiBattleInitedReceived calls this after storing the match JSON.
		/// </summary>
		void LobbyGoesToBattle()
		{
			if (updateLobbyStatus != null) {
				updateLobbyStatus(this, LobbyStatus.GoToBattle);
			}
		}
		
		public void LobbyBadConnectionCb()
		{
			if (lobbyBadConnection == null) {
				return;
			}
			lobbyBadConnection();
		}
		
		/// <summary>
		/// Clears the six lobby delegates only; the onReceivedLobby* actions below keep their
		/// values.
		/// </summary>
		public void ClearLobbyCallbacks()
		{
			updateLobbyStatus = null;
			updateLobbyPlayerStatus = null;
			onReceivedCreatePrivateLobby = null;
			onReceivedJoinPrivateLobby = null;
			onReceivedJoinPublicLobby = null;
			lobbyBadConnection = null;
		}
		
		#endregion

		#region OnReceived
		
		/// <summary>
		/// Each of these actions is set only through a write-only property below; a null action
		/// means the matching reply is ignored or, for some handlers, turned into an error.
		/// </summary>
		System.Action<PlayerInitResponse> onReceivedPlayerInit = null;
		System.Action<PlayerShieldAddResponse> onReceivedPlayerShieldAdd = null;
		System.Action<RtsResponse> onReceivedPlayerShelterAdd = null;
		System.Action<string> onReceivedPvpInit = null;
		System.Action<string> onReceivedNpcInit = null;
		System.Action<int> onReceivedNpcUpdate = null;
		System.Action<int> onReceivedPvpUpdate = null;
		System.Action<int, int, int, Vector3> onReceivedNpcUpdateAddObject = null;
		System.Action<int, int, int, Vector3> onReceivedPvpUpdateAddObject = null;
		System.Action<int, Vector3> onReceivedNpcUpdateAddUnion = null;
		System.Action<int, Vector3> onReceivedPvpUpdateAddUnion = null;
		System.Action<int, uint> onReceivedNpcUpdateLordSkill = null;
		System.Action<int, uint> onReceivedPvpUpdateLordSkill = null;
		System.Action<string> onReceivedNpcEnd = null;
		System.Action<string> onReceivedPvpEnd = null;

		System.Action<bool/*isSuccess*/, ulong/*lobbyId*/> onReceivedLobbyCreate = null;
		System.Action<bool/*isSuccess*/> onReceivedLobbyJoin = null;
		System.Action<string/*json*/> onReceivedLobbyStatusUpdate = null;
		System.Action<string/*json*/> onReceivedLobbyReadyBattle = null;
		System.Action<string/*json*/> onReceivedLobbyUnreadyBattle = null;

		System.Action<float/*countdown*/> onReceivedMultiBattleStarted = null;
		System.Action<string/*json*/> onReceivedMultiBattleEnded = null;
		System.Action<string/*json*/> onReceivedMultiBattleUpdated = null;
		System.Action<MultiUpdateResponse> onReceivedMultiUpdate = null;
		System.Action<MultiUpdateCommand> onReceivedMultiUpdated = null;
		System.Action<ulong/*playerId*/> onReceivedMultiLeft = null;
		System.Action<string/*json*/> onReceivedMultiBattleCancelled = null;
		System.Action<string/*json*/> onReceivedMultiBattleReady = null;

		System.Action<UnionCreateResponse> onReceivedUnionCreate = null;
		System.Action<UnionJoinResponse> onReceivedUnionJoin = null;
		System.Action<UnionLeaveResponse> onReceivedUnionLeave = null;
		System.Action<UnionMemberKickResponse> onReceivedUnionMemberKick = null;
		
		public class PlayerInitResponse : RtsResponse
		{
			public int frame;
			public long last_login_time;
		}
		
		public class PlayerShieldAddResponse : RtsResponse
		{
			public long shield_expire_time;
		}
		
		/// <summary>
		/// The properties are write-only. Assigning replaces the previous handler, and assigning
		/// null unsubscribes.
		/// </summary>
		public System.Action<PlayerInitResponse> OnReceivedPlayerInit
		{
			set {
				onReceivedPlayerInit = value;
			}
		}
		
		public System.Action<PlayerShieldAddResponse> OnReceivedPlayerShieldAdd
		{
			set {
				onReceivedPlayerShieldAdd = value;
			}
		}
		
		public System.Action<RtsResponse> OnReceivedPlayerShelterAdd
		{
			set {
				onReceivedPlayerShelterAdd = value;
			}
		}

		public System.Action<string> OnReceivedPvpInit
		{
			set {
				onReceivedPvpInit = value;
			}
		}

		public System.Action<string> OnReceivedNpcInit
		{
			set {
				onReceivedNpcInit = value;
			}
		}
		
		public System.Action<int> OnReceivedNpcUpdate
		{
			set {
				onReceivedNpcUpdate = value;
			}
		}
		
		public System.Action<int> OnReceivedPvpUpdate
		{
			set {
				onReceivedPvpUpdate = value;
			}
		}
		
		public System.Action<int, int, int, Vector3> OnReceivedNpcUpdateAddObject
		{
			set {
				onReceivedNpcUpdateAddObject = value;
			}
		}
		
		public System.Action<int, int, int, Vector3> OnReceivedPvpUpdateAddObject
		{
			set {
				onReceivedPvpUpdateAddObject = value;
			}
		}
		
		public System.Action<int, Vector3> OnReceivedNpcUpdateAddUnion
		{
			set {
				onReceivedNpcUpdateAddUnion = value;
			}
		}
		
		public System.Action<int, Vector3> OnReceivedPvpUpdateAddUnion
		{
			set {
				onReceivedPvpUpdateAddUnion = value;
			}
		}
		
		public System.Action<int, uint> OnReceivedNpcUpdateLordSkill
		{
			set {
				onReceivedNpcUpdateLordSkill = value;
			}
		}
		
		public System.Action<int, uint> OnReceivedPvpUpdateLordSkill
		{
			set {
				onReceivedPvpUpdateLordSkill = value;
			}
		}

		public System.Action<string> OnReceivedNpcEnd
		{
			set {
				onReceivedNpcEnd = value;
			}
		}
		
		public System.Action<string> OnReceivedPvpEnd
		{
			set {
				onReceivedPvpEnd = value;
			}
		}

		public System.Action<bool, ulong> OnReceivedLobbyCreate {
			set {
				onReceivedLobbyCreate = value;
			}
		}

		public System.Action<bool> OnReceivedLobbyJoin {
			set {
				onReceivedLobbyJoin = value;
			}
		}

		public System.Action<string> OnReceivedLobbyStatusUpdate {
			set {
				onReceivedLobbyStatusUpdate = value;
			}
		}

		public System.Action<string> OnReceivedLobbyReadyBattle {
			set {
				onReceivedLobbyReadyBattle = value;
			}
		}
		
		public System.Action<string> OnReceivedLobbyUnreadyBattle {
			set {
				onReceivedLobbyUnreadyBattle = value;
			}
		}
		
		public System.Action<float> OnReceivedMultiBattleStarted {
			set {
				onReceivedMultiBattleStarted = value;
			}
		}

		public System.Action<string> OnReceivedMultiBattleEnded {
			set {
				onReceivedMultiBattleEnded = value;
			}
		}
		
		public System.Action<string> OnReceivedMultiBattleUpdated {
			set {
				onReceivedMultiBattleUpdated = value;
			}
		}
		
		public System.Action<MultiUpdateResponse> OnReceivedMultiUpdate {
			set {
				onReceivedMultiUpdate = value;
			}
		}
		
		public System.Action<MultiUpdateCommand> OnReceivedMultiUpdated {
			set {
				onReceivedMultiUpdated = value;
			}
		}

		public System.Action<ulong> OnReceivedMultiLeft {
			set {
				onReceivedMultiLeft = value;
			}
		}

		public System.Action<string> OnReceivedMultiBattleCancelled {
			set {
				onReceivedMultiBattleCancelled = value;
			}
		}
		
		public System.Action<string> OnReceivedMultiBattleReady {
			set {
				onReceivedMultiBattleReady = value;
			}
		}

		public System.Action<UnionCreateResponse> OnReceivedUnionCreate {
			set {
				onReceivedUnionCreate = value;
			}
		}
		
		public System.Action<UnionJoinResponse> OnReceivedUnionJoin {
			set {
				onReceivedUnionJoin = value;
			}
		}

		public System.Action<UnionLeaveResponse> OnReceivedUnionLeave {
			set {
				onReceivedUnionLeave = value;
			}
		}
		
		public System.Action<UnionMemberKickResponse> OnReceivedUnionMemberKick {
			set {
				onReceivedUnionMemberKick = value;
			}
		}
		
		/// <summary>
		/// Sets IsInitialized before checking for a handler, so a reply opens or closes the send
		/// gate even when nobody listens. Any status other than 1 clears it.
		/// </summary>
		void RtsPlayerInitReceived(string json)
		{
			PlayerInitResponse resp = JsonMapper.ToObject<PlayerInitResponse>(json);
			IsInitialized = (resp.status == 1);
			if (onReceivedPlayerInit == null) {
				return;
			}
			onReceivedPlayerInit(resp);
		}
		
		void PlayerShieldAddReceived(string json)
		{
			PlayerShieldAddResponse resp = JsonMapper.ToObject<PlayerShieldAddResponse>(json);
			if (onReceivedPlayerShieldAdd == null) {
				return;
			}
			onReceivedPlayerShieldAdd(resp);
		}

		void PlayerShelterAddReceived(string json)
		{
			RtsResponse resp = JsonMapper.ToObject<RtsResponse>(json);
			if (onReceivedPlayerShelterAdd == null) {
				return;
			}
			onReceivedPlayerShelterAdd(resp);
		}
		
		void RtsPvpInitReceived(string json)
		{
			if (onReceivedPvpInit == null) {
				return;
			}
			onReceivedPvpInit(json);
		}
		
		void RtsNpcInitReceived(string json)
		{
			if (onReceivedNpcInit == null) {
				return;
			}
			onReceivedNpcInit(json);
		}

		void RtsNpcEndReceived(string json)
		{
			if (onReceivedNpcEnd == null) {
				return;
			}
			onReceivedNpcEnd(json);
		}

		void RtsPvpEndReceived(string json)
		{
			if (onReceivedPvpEnd == null) {
				return;
			}
			onReceivedPvpEnd(json);
		}

		/// <summary>
		/// After reporting the new lobby, it also runs the status update with the same JSON, so the
		/// player list delegate sees the creator at once.
		/// </summary>
		void LobbyCreateReceived(string json)
		{
			LobbyResponse resp = JsonMapper.ToObject<LobbyResponse>(json);
			if (onReceivedCreatePrivateLobby != null) {
				onReceivedCreatePrivateLobby(resp.status == 1, resp.lobby.id, resp.lobby.field_id);
			}
			LobbyStatusUpdateReceived(json);
		}

		void LobbyJoinReceived(string json)
		{
			LobbyResponse resp = JsonMapper.ToObject<LobbyResponse>(json);
			if (onReceivedJoinPrivateLobby != null) {
				onReceivedJoinPrivateLobby(resp.status == 1, resp.lobby.field_id);
			}
		}
		
		void LobbyBadConnectionReceived()
		{
			if (lobbyBadConnection == null) {
				return;
			}
			lobbyBadConnection();
		}

		void LobbySearchJoinReceived(string json)
		{
			LobbyResponse resp = JsonMapper.ToObject<LobbyResponse>(json);
			if (onReceivedJoinPublicLobby != null) {
				onReceivedJoinPublicLobby(resp.status == 1, resp.lobby.id, resp.lobby.field_id);
			}
		}

		/// <summary>
		/// Rebuilds the whole player list in the order the server sends it and hands it to the
		/// delegate. It runs only on status 1 with a delegate set; the readiness mapping is
		/// described below.
		/// </summary>
		void LobbyStatusUpdateReceived(string json)
		{
			LobbyResponse resp = JsonMapper.ToObject<LobbyResponse>(json);
			if (resp.status == 1 && updateLobbyPlayerStatus != null) {
				List<LobbyInfo.PlayerStatus> playerStatus = new List<LobbyInfo.PlayerStatus>();
				for (int i = 0; i < resp.lobby.players.Count; i++) {
					LobbyPlayerData player = resp.lobby.players[i];
					ulong playerId = player.id;
					int ready = (int)player.ready; //	0:未決定 1:決定
					
					// Any ready value other than 1 counts as NotReady. hasReceivedDetail is always false here.
					LobbyInfo.PlayerStatus.Status state = (ready == 1) ? LobbyInfo.PlayerStatus.Status.Ready : LobbyInfo.PlayerStatus.Status.NotReady;
					bool hasReceivedDetail = false;
					
					playerStatus.Add(
							new LobbyInfo.PlayerStatus(playerId, state, hasReceivedDetail));
				}
				updateLobbyPlayerStatus(playerStatus);
			}
		}
		
		/// <summary>
		/// Refreshes the player list first, then passes the raw JSON on; the unready handler below
		/// follows the same order.
		/// </summary>
		void LobbyReadyBattleReceived(string json)
		{
			LobbyStatusUpdateReceived(json);
			if (onReceivedLobbyReadyBattle == null) {
				return;
			}
			onReceivedLobbyReadyBattle(json);
		}

		void LobbyUnreadyBattleReceived(string json)
		{
			LobbyStatusUpdateReceived(json);
			if (onReceivedLobbyUnreadyBattle == null) {
				return;
			}
			onReceivedLobbyUnreadyBattle(json);
		}

		/// <summary>
		/// A failed leave is only reported as an error through ErrorEngine; no callback is
		/// involved.
		/// </summary>
		void LobbyLeaveReceived(string json)
		{
			JsonData resp = JsonMapper.ToObject(json);
			int status = (int)resp["status"];
			if (status != 1) {
				ErrorEngine.Try(()=> {
					throw new SusanooException(MasterText.GetText(111000014), false);
				});
			}
		}

		void MultiBattleInitReceived(string json)
		{
			JsonData resp = JsonMapper.ToObject(json);
			int status = (int)resp["status"];
			if (status != 1) {
				ErrorEngine.Try(()=> {
					throw new SusanooException(MasterText.GetText(111000014), false);
				});
			}
		}

		/// <summary>
		/// Holds the full JSON of a successful multi battle init; it is cleared by each lobby
		/// request and read through the locked property.
		/// </summary>
		string multiBattleJson;
		object multiBattleJsonLockObj = new object();
		
		public string MultiBattleJson
		{
			get {
				lock (multiBattleJsonLockObj) {
					return multiBattleJson;
				}
			}
			set {
				lock (multiBattleJsonLockObj) {
					multiBattleJson = value;
				}
			}
		}

		/// <summary>
		/// On success it stores the JSON before telling the lobby delegate the match is starting,
		/// so handlers of GoToBattle can read MultiBattleJson.
		/// </summary>
		void MultiBattleInitedReceived(string json)
		{
			JsonData resp = JsonMapper.ToObject(json);
			int status = (int)resp["status"];
			if (status == 1) {
				MultiBattleJson = json;
				LobbyGoesToBattle();
			} else {
				ErrorEngine.Try(()=> {
					throw new SusanooException(MasterText.GetText(111000014), false);
				});
			}
		}
		
		/// <summary>
		/// Both times come from IzanagiClient.GetTime; their difference approximates the round trip
		/// of the ready exchange.
		/// </summary>
		long sendMultiBattleReadyTime;
		long receiveMultiBattleReadyTime;

		/// <summary>
		/// The countdown is the server wait time, minus the time spent here, minus half the ready
		/// round trip, in seconds. For example, with wait_time 5000, ready sent at 1000 and
		/// received at 1200, and 10 spent here: (5000 - 10 - 100) / 1000 = 4.89. The error branch
		/// also runs when status is 1 but no handler is set.
		/// </summary>
		void MultiBattleStartedReceived(string json)
		{
			long receiveTime = IzanagiClient.GetTime();
			JsonData resp = JsonMapper.ToObject(json);
			int status = (int)resp["status"];
			if (status == 1 && onReceivedMultiBattleStarted != null) {
				long reactionTime = (receiveMultiBattleReadyTime - sendMultiBattleReadyTime);
				int waitTime = (int)resp["wait_time"];
				int spentTime = (int)(IzanagiClient.GetTime() - receiveTime);
				float countdown = ((float)waitTime - (float)spentTime - ((float)reactionTime / 2f)) / 1000f;
				onReceivedMultiBattleStarted(countdown);
			} else {
				ErrorEngine.Try(()=> {
					throw new SusanooException(MasterText.GetText(111000014), false);
				});
			}
		}

		void MultiBattleReadyReceived(string json)
		{
			// The time is recorded before the handler runs, and MultiBattleStartedReceived reads
			// it later.
			receiveMultiBattleReadyTime = IzanagiClient.GetTime();
			if (onReceivedMultiBattleReady != null) {
				onReceivedMultiBattleReady(json);
			}
		}

		void MultiBattleEndedReceived(string json)
		{
			if (onReceivedMultiBattleEnded != null) {
				onReceivedMultiBattleEnded(json);
			}
		}
		
		void MultiBattleUpdateReceived(string json)
		{
			if (onReceivedMultiUpdate != null) {
				
			}
		}

		/// <summary>
		/// Decodes each frame by the layout the CreateRtsUpdate* writers produce: index 0 is the
		/// frame number, 1 the event id, 2 the event code and 3 the player. The handler is called
		/// once per frame, in array order. Frames with an unknown code still reach it with only
		/// those four fields set.
		/// </summary>
		void MultiBattleUpdatedReceived(string json)
		{
			JsonData resp = JsonMapper.ToObject(json);
			int status = (int)resp["status"];
			if (status == 1 && onReceivedMultiUpdated != null) {
				JsonData frames = resp["frames"];
				for (int i = 0; i < frames.Count; i++) {
					JsonData frame = frames[i];
					int frameNumber = (int)frame[0];
					uint eventId = (uint)frame[1];
					uint eventCode = (uint)frame[2];
					ulong playerId = (ulong)frame[3];
					MultiUpdateCommand command = new MultiUpdateCommand();
					command.eventId = eventId;
					command.eventCode = eventCode;
					command.frameNumber = frameNumber;
					command.playerId = playerId;
					
					switch (eventCode) {
					case BattleUpdateEventCode.AddObject:
						command.masterFieldObjectId = (uint)frame[5];
						command.level = (int)frame[6];
						float addObjectX = (float)frame[7][0];
						float addObjectY = (float)frame[7][1];
						float addObjectZ = (float)frame[7][2];
						command.position = new Vector3(addObjectX, addObjectY, addObjectZ);
						break;
					case BattleUpdateEventCode.AddUnion:
						float addUnionX = (float)frame[4][0];
						float addUnionY = (float)frame[4][1];
						float addUnionZ = (float)frame[4][2];
						command.position = new Vector3(addUnionX, addUnionY, addUnionZ);
						break;
					case BattleUpdateEventCode.LordSkill:
						command.masterFieldObjectId = (uint)frame[4];
						break;
					case BattleUpdateEventCode.AddComment:
						float x = (float)frame[4][0];
						float y = (float)frame[4][1];
						float z = (float)frame[4][2];
						command.position = new Vector3(x, y, z);
						command.commentId = (uint)frame[5];
						break;
					case BattleUpdateEventCode.AddPointer:
						float px = (float)frame[4][0];
						float py = (float)frame[4][1];
						float pz = (float)frame[4][2];
						command.position = new Vector3(px, py, pz);
						break;
					}

					onReceivedMultiUpdated(command);
				}
			}
		}

		/// <summary>
		/// Reports the player id from the "player" key only when status is 1 and a handler is set.
		/// </summary>
		void MultiBattleLeftReceived(string json)
		{
			JsonData resp = JsonMapper.ToObject(json);
			int status = (int)resp["status"];
			
			if (onReceivedMultiLeft != null && status == 1) {
				ulong playerId = (ulong)resp["player"];
				onReceivedMultiLeft(playerId);
			}
		}

		void MultiBattleCancelledReceived(string json)
		{
			if (onReceivedMultiBattleCancelled != null) {
				onReceivedMultiBattleCancelled(json);
			}		
		}
		
		public class UnionCreateResponse : RtsResponse
		{
			public ulong union_id;
			public uint code;
		}
		
		/// <summary>
		/// The reply is parsed only when a handler exists; the other union handlers below do the
		/// same.
		/// </summary>
		void UnionCreateReceived(string json)
		{
			if (onReceivedUnionCreate != null) {
				UnionCreateResponse resp = JsonMapper.ToObject<UnionCreateResponse>(json);
				onReceivedUnionCreate(resp);
			}
		}
		
		public class UnionJoinResponse : RtsResponse
		{
			public ServerAPI.Union union;
			public uint code;
			public long next_available_time;
		}

		void UnionJoinReceived(string json)
		{
			if (onReceivedUnionJoin != null) {
				UnionJoinResponse resp = JsonMapper.ToObject<UnionJoinResponse>(json);
				onReceivedUnionJoin(resp);
			}
		}

		public class UnionLeaveResponse : RtsResponse
		{
			public uint code;
		}
		
		void UnionLeaveReceived(string json)
		{
			if (onReceivedUnionLeave != null) {
				UnionLeaveResponse resp = JsonMapper.ToObject<UnionLeaveResponse>(json);
				onReceivedUnionLeave(resp);
			}
		}
		
		public class UnionMemberKickResponse : RtsResponse
		{
			public uint code;
		}

		void UnionMemberKickReceived(string json)
		{
			if (onReceivedUnionMemberKick != null) {
				UnionMemberKickResponse resp = JsonMapper.ToObject<UnionMemberKickResponse>(json);
				onReceivedUnionMemberKick(resp);
			}
		}

		public class MultiUpdateResponse : RtsResponse
		{
			public uint eventId;
			public int frame;
		}

		/// <summary>
		/// One queued reply: its command group, its code and the decoded JSON, kept for Update to
		/// dispatch.
		/// </summary>
		private class ReceivedCommandData
		{
			public ushort group;
			public uint code;
			public string json;
		}
		
		/// <summary>
		/// Decodes the body by data type inside ErrorEngine.Try, then routes by command group.
		/// Decrypted JSON has NUL characters trimmed from both ends before use. If decoding fails
		/// or the type is not a JSON type, json stays null and is still passed on to the handlers.
		/// </summary>
		void OnReceived(IzanagiPacket pkt)
		{
			string json = null;
			byte[] raw = null;
			ErrorEngine.Try(()=> {
				switch (pkt.DataType) {
				case IzanagiPacket.kDataTypeJsonEncrypted:
					json = Encoding.UTF8.GetString(IzanagiPacket.Decrypt(pkt.Data, this.SessionToken)).Trim('\0');
					break;
				case IzanagiPacket.kDataTypeJson:
					json = Encoding.UTF8.GetString(pkt.Data);
					break;
				case IzanagiPacket.kDataTypeRaw:
					raw = pkt.Data;
					break;
				case IzanagiPacket.kDataTypeRawEncrypted:
					raw = IzanagiPacket.Decrypt(pkt.Data, this.SessionToken);
					break;
				}
			});
			
			// Pings are detected before any group routing.
			if (pkt.IsPing) {
				ReceivedPing(pkt);
			} else if (pkt.CommandGroup == 0) {
				if (pkt.CommandCode == 0 || pkt.CommandCode == 2) {
					RtsPlayerInitReceived(json);
				}
			}else if (pkt.CommandGroup == 201) {
				if (pkt.CommandCode == 6) {
					PlayerShieldAddReceived(json);
				} else if (pkt.CommandCode == 101) {
					PlayerShelterAddReceived(json);
				}
			}else if (pkt.CommandGroup == 1001) {
				if (pkt.CommandCode == 1) {
					RtsNpcInitReceived(json);
				} else if (pkt.CommandCode == 3) {
					RtsNpcEndReceived(json);
				}
			}else if (pkt.CommandGroup == 1002) {
				if (pkt.CommandCode == 1) {
					RtsPvpInitReceived(json);
				} else if (pkt.CommandCode == 3) {
					RtsPvpEndReceived(json);
				}
			}else if (pkt.CommandGroup == 1 || pkt.CommandGroup == 701 || pkt.CommandGroup == 702) {
				// Lobby and union replies are not handled on this path; they wait for Update,
				// which runs their handlers on its own loop while holding the queue lock.
				ReceivedCommandData info = new ReceivedCommandData();
				info.group = pkt.CommandGroup;
				info.code = pkt.CommandCode;
				info.json = json;
				lock(receivedCommandDataQ) {
					receivedCommandDataQ.Enqueue(info);
				}
			} else if (pkt.CommandGroup == 1004) {
				// Multi battle replies are handled immediately on the receive path. Codes: 1 init,
				// 4 inited, 9 ready, 10 started, 6 ended, 5 updated frames, 2 update, 7 left and 8
				// cancelled.
				if (pkt.CommandCode == 1) {
					MultiBattleInitReceived(json);
				}
				
				if (pkt.CommandCode == 4) {
					MultiBattleInitedReceived(json);
				}
				
				if (pkt.CommandCode == 9) {
					MultiBattleReadyReceived(json);
				}
				
				if (pkt.CommandCode == 10) {
					MultiBattleStartedReceived(json);
				}
				
				if (pkt.CommandCode == 6) {
					MultiBattleEndedReceived(json);
				}
				
				if (pkt.CommandCode == 5) {
					MultiBattleUpdatedReceived(json);
				}

				if (pkt.CommandCode == 2) {
					MultiBattleUpdateReceived(json);
				}
				
				if (pkt.CommandCode == 7) {
					MultiBattleLeftReceived(json);
				}
				
				if (pkt.CommandCode == 8) {
					MultiBattleCancelledReceived(json);
				}
			}
		}
		#endregion

		#region UnionCreate
		/// <summary>
		/// Carries the resource totals before and after creation, plus the union's settings;
		/// JsonMapper writes each field under its name.
		/// </summary>
		private struct UnionCreateInfo
		{
			public long materia_before;
			public long materia_after;
			public long orb_before;
			public long orb_after;
			public long crystal_before;
			public long crystal_after;
			public string union_name;
			public uint master_field_object_id;
			public string message;
			public ServerAPI.Union.QualifyType qualify;
			public ServerAPI.Union.RequiredTrophy required_trophy;
			public ServerAPI.Union.TalkType talk;
			public ServerAPI.Union.StyleType style;
		}

		public void UnionCreate(
			long materiaBefore, long materiaAfter, 
			long orbBefore, long orbAfter, 
			long crystalBefore, long crystalAfter,
			string unionName,
			uint masterFieldObjectId,
			string message,
			ServerAPI.Union.QualifyType qualify,
			ServerAPI.Union.RequiredTrophy requiredTrophy,
			ServerAPI.Union.TalkType talk,
			ServerAPI.Union.StyleType style)
		{
			// Sent as 1/701/4; the reply is queued and reaches onReceivedUnionCreate through
			// Update.
			UnionCreateInfo info = new UnionCreateInfo();
			info.materia_before = materiaBefore;
			info.materia_after = materiaAfter;
			info.orb_before = orbBefore;
			info.orb_after = orbAfter;
			info.crystal_before = crystalBefore;
			info.crystal_after = crystalAfter;
			info.union_name = unionName;
			info.master_field_object_id = masterFieldObjectId;
			info.message = message;
			info.qualify = qualify;
			info.required_trophy = requiredTrophy;
			info.talk = talk;
			info.style = style;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 701, 4, data);
		}
		#endregion

		#region UnionJoin
		private struct UnionJoinInfo
		{
			public ulong union_id;
		};

		public void UnionJoin(ulong unionId)
		{
			// Sent as 1/701/6; the reply reaches onReceivedUnionJoin through the queue.
			UnionJoinInfo info = new UnionJoinInfo();
			info.union_id = unionId;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 701, 6, data);
		}
		#endregion

		#region UnionLeave

		private struct UnionLeaveInfo
		{
			public ulong union_id;
		};

		public void UnionLeave(ulong unionId)
		{
			// Sent as 1/701/8; the reply reaches onReceivedUnionLeave through the queue.
			UnionLeaveInfo info = new UnionLeaveInfo();
			info.union_id = unionId;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 701, 8, data);
		}
		#endregion
		#region UnionMemberKick
		private struct UnionMemberKickInfo
		{
			public ulong union_id;
			public ulong target_player_id;
			public string comment;
		}
	
		public void UnionMemberKick(ulong unionId, ulong targetPlayerId, string comment)
		{
			// Sent as 1/702/3 with the target and a comment; the reply reaches
			// onReceivedUnionMemberKick through the queue.
			UnionMemberKickInfo info = new UnionMemberKickInfo();
			info.union_id = unionId;
			info.target_player_id = targetPlayerId;
			info.comment = comment;
			string json = JsonMapper.ToJson(info);
			byte[] data = Encoding.UTF8.GetBytes(json);
			SendIzanagiPacket(1, 702, 3, data);
		}
		#endregion
	}
}
