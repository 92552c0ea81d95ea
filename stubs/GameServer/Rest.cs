// Stands in for the game server's REST API: one answer per endpoint, from the data files and the request.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Endpoints are the client's command class names split at capitals (PlayerFieldAll ->
	/// player/field/all), listed in endpoints.txt. A listed endpoint answers status 1 with what its
	/// handler adds; any other answers status 0 with an error. Requests that carry
	/// materia/orb/crystal _before and _after move the player's resources by their difference. replies.json holds
	/// the fixed fields of endpoints without a handler (empty lists, code 0).
	/// </summary>
	public class Rest
	{
		readonly Server server;
		readonly GameState state;
		readonly HashSet<string> endpoints = new HashSet<string>();
		readonly JsonData replies;
		readonly Dictionary<string, Action<JsonData, JsonData>> handlers = new Dictionary<string, Action<JsonData, JsonData>>();

		public Rest(Server server)
		{
			this.server = server;
			state = server.State;
			foreach (string line in File.ReadAllLines(Path.Combine(server.DataDirectory, "endpoints.txt"))) {
				if (line.Trim().Length > 0 && !line.StartsWith("#")) {
					endpoints.Add(line.Trim());
				}
			}
			replies = JsonMapper.ToObject(File.ReadAllText(Path.Combine(server.DataDirectory, "replies.json")));
			handlers["meta/all"] = MetaAll;
			handlers["master/maintenance"] = (req, rep) => { rep["is_in_maintenance"] = state.Maintenance != null; rep["message"] = state.Maintenance ?? ""; };
			handlers["master/all"] = MasterAll;
			handlers["player/field/all"] = (req, rep) => { PlayerData(rep, state.Player, "building"); LoginBonus(rep["player"]); RtsCommands.PlayerUnion(state, rep["player"]); };
			handlers["player/field/get"] = PlayerFieldGet;
			handlers["player/update/all"] = PlayerUpdateAll;
			handlers["union/chat/add"] = (req, rep) => rep["union_id"] = Json.Long(state.Player["player"], "union_id");
			handlers["union/search"] = (req, rep) => rep["union"] = RtsCommands.Union(state, Json.ULong(req, "union_id"));
			handlers["player/treasure/close"] = (req, rep) => rep["player_rune_id"] = Field.CloseTreasure(state, Json.Long(req, "treasure_queue_id"));
			handlers["player/treasure/relottery"] = TreasureRelottery;
			handlers["battle/npc/start"] = (req, rep) => Merge(rep, RtsCommands.BattleInit(state, "battle_npc", Json.Get(req, "client_data") ?? req, PlayerId));
			handlers["battle/player/start"] = (req, rep) => Merge(rep, RtsCommands.BattleInit(state, "battle_pvp", Json.Get(req, "client_data") ?? req, PlayerId));
			handlers["tutorial/battle/start"] = (req, rep) => Merge(rep, RtsCommands.BattleInit(state, "battle_npc", req, PlayerId));
			handlers["battle/player/replay"] = BattlePlayerReplay;
			handlers["player/mission/status"] = MissionStatus;
			handlers["player/mission/get"] = MissionGet;
			Field.Register(handlers, state);
			World.Register(handlers, state);
			Social.Register(handlers, state);
			Notices.Register(handlers, state);
		}

		/// <summary>The signed-in player's id.</summary>
		ulong PlayerId { get { return Json.ULong(state.Player["player"], "player_id"); } }

		/// <summary>
		/// xuid is the request's X-SU-XUID header (null before sign-in): the player of the data
		/// file takes that id, this stand-in serving one signed-in player.
		/// </summary>
		public JsonData Handle(string endpoint, JsonData request, string xuid)
		{
			ulong id;
			if (xuid != null && ulong.TryParse(xuid, out id) && id != PlayerId) {
				lock (state.Lock) {
					state.Player["player"]["player_id"] = (long)id;
				}
			}
			JsonData reply = Json.Ok();
			if (!endpoints.Contains(endpoint)) {
				reply["status"] = 0;
				reply["error"] = 1;
				reply["message"] = "unknown endpoint " + endpoint;
				return reply;
			}
			string maintenance = state.Maintenance;
			if (maintenance != null && endpoint != "master/maintenance") {
				reply["status"] = 2;
				reply["message"] = maintenance;
				return reply;
			}
			JsonData fields = Json.Get(replies, endpoint);
			if (fields != null) {
				foreach (string key in fields.Keys) {
					reply[key] = Json.Copy(fields[key]);
				}
			}
			lock (state.Lock) {
				Field.Produce(state, GameState.Now);
				Action<JsonData, JsonData> handler;
				if (handlers.TryGetValue(endpoint, out handler)) {
					handler(request, reply);
				}
				Field.StoreResources(state.Player, request);
			}
			return reply;
		}

		static void Merge(JsonData reply, JsonData fields)
		{
			foreach (string key in fields.Keys) {
				reply[key] = fields[key];
			}
		}

		void MetaAll(JsonData request, JsonData reply)
		{
			JsonData masters = Json.Array();
			foreach (int category in state.Categories) {
				JsonData info = Json.Object();
				info["master_category"] = category;
				info["version"] = state.MasterVersion(category);
				masters.Add(info);
			}
			JsonData meta = Json.Object();
			meta["master"] = masters;
			meta["client"] = Json.Array();
			reply["meta"] = meta;
			if (!state.RefuseClient) {
				reply["www"] = Url(server.Url + "rest");
			}
			reply["cdn"] = Url(server.Url + "cdn");
			JsonData rts = Json.Object();
			rts["host"] = "127.0.0.1";
			rts["port"] = server.RtsPort;
			rts["session_token"] = state.SessionToken;
			reply["rts"] = rts;
			reply["install"] = Url(server.Url + "install");
		}

		static JsonData Url(string url)
		{
			JsonData d = Json.Object();
			d["url"] = url;
			return d;
		}

		void MasterAll(JsonData request, JsonData reply)
		{
			int category = (int)Json.Long(request, "master_category");
			string json = state.MasterJson(category);
			if (json == null) {
				reply["status"] = 0;
				reply["error"] = 1;
				reply["message"] = "no master category " + category;
				return;
			}
			JsonData tables = JsonMapper.ToObject(json);
			foreach (string key in tables.Keys) {
				reply[key] = tables[key];
			}
			reply["master_category"] = category;
			reply["version"] = state.MasterVersion(category);
		}

		/// <summary>The keys Data.Load reads: map, conf (times of now), player, battle_log.</summary>
		void PlayerData(JsonData reply, JsonData player, string mode)
		{
			foreach (string key in player.Keys) {
				reply[key] = Json.Copy(player[key]);
			}
			JsonData conf = Json.Get(reply, "conf") ?? Json.Object();
			conf["mode"] = mode;
			conf["last_login_time"] = state.LastLoginTime;
			conf["server_time"] = GameState.Now;
			if (Json.Get(conf, "review") == null) {
				conf["review"] = false;
			}
			if (Json.Get(conf, "current_season") == null) {
				conf["current_season"] = Social.Season();
			}
			reply["conf"] = conf;
		}

		/// <summary>
		/// The login of GameState.LoginBonusDay: the player gets that day's crystals, and the reply
		/// the seven-day campaign (10 crystals times the day) with that day's reward as progress.
		/// </summary>
		void LoginBonus(JsonData reply)
		{
			int day = state.LoginBonusDay;
			if (day <= 0 || Json.Get(reply, "campaign") == null) {
				return;
			}
			state.LoginBonusDay = 0;
			JsonData rewards = Json.Array();
			for (int i = 1; i <= 7; i++) {
				JsonData reward = Json.Object();
				reward["login_sum"] = i;
				reward["master_item_id"] = 0;
				reward["type"] = 3;
				reward["quantity"] = 10 * i;
				rewards.Add(reward);
			}
			JsonData meta = Json.Object();
			meta["duration"] = 7;
			meta["description"] = "";
			meta["rewards"] = rewards;
			JsonData login = Json.Object();
			login["meta"] = meta;
			login["progress"] = Json.Copy(rewards[day - 1]);
			reply["campaign"]["login"] = login;
			long crystal = Json.Long(reply, "crystal") + 10 * day;
			reply["crystal"] = crystal;
			state.Player["player"]["crystal"] = crystal;
		}

		void PlayerFieldGet(JsonData request, JsonData reply)
		{
			JsonData player = state.FindPlayer(Json.ULong(request, "player_id"));
			if (player == null) {
				reply["status"] = 0;
				reply["error"] = 1;
				reply["message"] = "no player " + Json.ULong(request, "player_id");
				return;
			}
			PlayerData(reply, player, "visit");
		}

		/// <summary>Length of a logged battle: 180 s at the engine's 30 frames a second.</summary>
		const int ReplayFrames = 180 * 30;

		/// <summary>
		/// A battle of the player's log: init_data (the set-up of the battle) and trace, the
		/// recorded real-time updates (objects with frame and the entries in frames).
		/// </summary>
		void BattlePlayerReplay(JsonData request, JsonData reply)
		{
			long battleId = Json.Long(request, "battle_id");
			foreach (string side in new string[] { "offense", "defense" }) {
				JsonData log = Json.Get(state.Player["battle_log"], side);
				for (int i = 0; log != null && i < log.Count; i++) {
					if (Json.Long(log[i], "battle_id") != battleId) {
						continue;
					}
					JsonData enemy = state.FindPlayer(Json.ULong(log[i]["enemy"], "player_id")) ?? state.Others[0];
					bool offense = side == "offense";
					JsonData attacker = offense ? state.Player : enemy;
					JsonData init = RtsCommands.BattleSetup(state, Json.Str(log[i], "mode"), attacker, Json.ULong(attacker["player"], "player_id"), offense ? enemy : state.Player, 0);
					init["battle_id"] = battleId;
					init["conf"]["battle_id"] = battleId;
					reply["battle_id"] = battleId;
					reply["init_data"] = init;
					// The log keeps no recording: one update at the battle's last frame, without entries.
					JsonData end = Json.Object();
					end["frame"] = ReplayFrames;
					end["last_app_frame"] = ReplayFrames;
					end["frames"] = Json.Array();
					reply["trace"] = Json.Array();
					reply["trace"].Add(end);
					return;
				}
			}
			reply["status"] = 0;
			reply["error"] = 1;
			reply["message"] = "no battle " + battleId;
		}

		/// <summary>The player's missions (player.mission.status) but those collected, only those asked for when ids are given.</summary>
		void MissionStatus(JsonData request, JsonData reply)
		{
			JsonData ids = Json.Get(request, "master_mission_ids");
			JsonData missions = Json.Get(state.Player["player"]["mission"], "status");
			JsonData list = Json.Array();
			for (int i = 0; missions != null && i < missions.Count; i++) {
				bool asked = ids == null || ids.Count == 0;
				for (int j = 0; !asked && j < ids.Count; j++) {
					asked = Json.Long(missions[i], "master_mission_id") == (long)ids[j];
				}
				if (asked && Json.Long(missions[i], "status") != 4) {
					list.Add(Json.Copy(missions[i]));
				}
			}
			reply["mission"] = list;
		}

		/// <summary>Resources of master_mission_reward's types (MasterMissionReward.RewardType: 1 materia, 2 orb, 3 crystal).</summary>
		static readonly string[] RewardResources = { null, "materia", "orb", "crystal" };

		/// <summary>
		/// The reward is collected (status 4): the player gets the materia, orb and crystal its
		/// master_mission_reward rows give; count is the cleared missions still to collect (status 2, 3).
		/// </summary>
		void MissionGet(JsonData request, JsonData reply)
		{
			JsonData mission = state.Player["player"]["mission"];
			JsonData missions = Json.Get(mission, "status");
			long id = Json.Long(request, "master_mission_id");
			int count = 0;
			for (int i = 0; missions != null && i < missions.Count; i++) {
				if (Json.Long(missions[i], "master_mission_id") == id && Json.Long(missions[i], "status") != 4) {
					missions[i]["status"] = 4;
					JsonData rewards = state.MasterTable(3, "master_mission_reward");
					for (int j = 0; rewards != null && j < rewards.Count; j++) {
						long type = Json.Long(rewards[j], "type");
						if (Json.Long(rewards[j], "master_mission_id") == id && type > 0 && type < RewardResources.Length) {
							JsonData player = state.Player["player"];
							player[RewardResources[type]] = Json.Long(player, RewardResources[type]) + Json.Long(rewards[j], "quantity");
						}
					}
				}
				long status = Json.Long(missions[i], "status");
				count += status == 2 || status == 3 ? 1 : 0;
			}
			mission["mission_complete_total"] = count;
			reply["count"] = count;
		}

		/// <summary>
		/// A draw again uses up the prize drawn: the box closes again on the first of its prizes
		/// (contain_prize_ids) not yet drawn, which joins opened_prize_ids (whose count TreasureQueue
		/// holds against available_orb_relottery_count); the reply is the queue.
		/// </summary>
		void TreasureRelottery(JsonData request, JsonData reply)
		{
			JsonData queue = Json.Get(state.Player["player"], "treasure_queue");
			for (int i = 0; queue != null && i < queue.Count; i++) {
				if (Json.Long(queue[i], "id") != Json.Long(request, "treasure_queue_id")) {
					continue;
				}
				List<string> opened = new List<string>(Json.Str(queue[i], "opened_prize_ids").Split(','));
				foreach (string prize in Json.Str(queue[i], "contain_prize_ids").Split(',')) {
					if (!opened.Contains(prize)) {
						queue[i]["opened_prize_ids"] = string.Join(",", opened) + "," + prize;
						queue[i]["stock_prize_id"] = long.Parse(prize);
						queue[i]["status"] = 0;
						break;
					}
				}
			}
			reply["treasure_queue"] = Json.Copy(queue) ?? Json.Array();
		}

		void PlayerUpdateAll(JsonData request, JsonData reply)
		{
			reply["present_count"] = 0;
			reply["union_notification_count"] = 0;
			reply["announce_notification_count"] = 0;
			JsonData mission = Json.Get(state.Player["player"], "mission");
			reply["mission_complete_total"] = mission != null ? Json.Long(mission, "mission_complete_total") : 0;
			reply["server_time"] = GameState.Now;
			reply["message"] = Json.Array();
		}
	}
}
