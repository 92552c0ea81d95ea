// Stands in for the game's real-time server commands: init, shield, shelter, battles, lobby, union.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// One answer per command (type/group/code), JSON with status 1, error 0 and the fields the
	/// client reads; updates (code 2) and cancels (code 4) of battles get none. Pushes (lobby to
	/// battle, battle start) go through push(group, code, json).
	/// </summary>
	public static class RtsCommands
	{
		const int MultiBattleWaitMilliseconds = 3000;

		public static JsonData Answer(GameState state, ushort type, ushort group, uint code, ulong playerId, JsonData request, Action<ushort, uint, JsonData> push)
		{
			JsonData reply = Reply();
			if (type == 0 && group == 0 && (code == 0 || code == 2)) {
				reply["frame"] = 0;
				if (state.RtsInitError != 0) {
					reply["status"] = 0;
					reply["error"] = state.RtsInitError;
				} else {
					state.Login();
				}
				reply["last_login_time"] = state.LastLoginTime;
				return reply;
			}
			if (type != 1) {
				return reply;
			}
			switch (group) {
			case 201:
				if (code == 6) {
					Field.StoreResources(state.Player, request);
					reply["shield_expire_time"] = Field.AddShield(state, (uint)Json.Long(request, "field_object_id"), Json.Long(request, "event_time", GameState.Now));
				}
				return reply;
			case 1001:
			case 1002:
				if (code == 1) {
					Field.StoreResources(state.Player, request);
					if (group == 1002) {
						// The attacker gives up the shield (the client asks before a PvP battle or a revenge).
						state.Player["player"]["shield_expire_time"] = 0;
					}
					return BattleInit(state, group == 1001 ? "battle_npc" : "battle_pvp", request, playerId);
				}
				if (code == 2) {
					SpendUnits(state.Player, request, playerId);
				}
				if (code == 3) {
					EndBattle(state, group == 1001 ? "battle_npc" : "battle_pvp", request);
					reply["code"] = 0;
					reply["battle_id"] = (long)(state.NextId - 1);
					return reply;
				}
				return null;
			case 1004:
				if (code == 9) {
					push(1004, 10, WaitTime());
					return reply;
				}
				if (code == 2) {
					SpendUnits(state.Player, request, playerId);
				}
				if (code == 2 && Json.Get(request, "frames") != null && request["frames"].Count > 0) {
					// The players' frame entries are relayed to the lobby (here: the sender) as 1004/5.
					JsonData updated = Reply();
					updated["frames"] = request["frames"];
					push(1004, 5, updated);
				}
				if (code == 3) {
					EndBattle(state, "battle_abyss_gate", request);
					push(1004, 6, Reply());
				}
				return null;
			case 1:
				return Lobby(state, code, playerId, request, push);
			case 701:
				reply["code"] = 0;
				if (code == 4) {
					Field.StoreResources(state.Player, request);
					ulong unionId = state.NextId++;
					JsonData union = Union(state, unionId);
					foreach (string key in new string[] { "union_name", "master_field_object_id", "message", "qualify", "required_trophy", "talk", "style" }) {
						union[key] = Json.Copy(Json.Get(request, key));
					}
					union["union_trophy"] = Json.Long(state.Player["player"], "trophy");
					union["leader_id"] = (long)playerId;
					state.Unions[unionId] = union;
					reply["union_id"] = (long)unionId;
					state.Player["player"]["union_id"] = (long)unionId;
					// The players of the data ask to join it.
					foreach (JsonData other in state.Others) {
						Notices.JoinRequest(state, other["player"]);
					}
				} else if (code == 6) {
					reply["union"] = Union(state, Json.ULong(request, "union_id"));
					reply["next_available_time"] = 0;
					state.Player["player"]["union_id"] = (long)Json.ULong(request, "union_id");
				} else if (code == 8) {
					state.Player["player"]["union_id"] = 0;
				}
				return reply;
			case 702:
				reply["code"] = 0;
				if (code == 3) {
					JsonData kicked = state.FindPlayer(Json.ULong(request, "target_player_id"));
					if (kicked != null) {
						kicked["player"]["union_id"] = 0;
					}
				}
				return reply;
			}
			return reply;
		}

		static JsonData Reply()
		{
			JsonData reply = Json.Ok();
			reply["message"] = "";
			return reply;
		}

		static JsonData WaitTime()
		{
			JsonData started = Reply();
			started["wait_time"] = MultiBattleWaitMilliseconds;
			return started;
		}

		/// <summary>
		/// Battle set-up in the keys the battle controller reads: conf (mode, offense_cost_limit,
		/// battle id, field, time), players.offense (a list: the attacker with its units) and
		/// players.defense (the defender, the first other player unless a target is named) and map
		/// (the defender's, see StaticMap).
		/// </summary>
		public static JsonData BattleInit(GameState state, string mode, JsonData request, ulong playerId)
		{
			ulong target = Json.ULong(request, "target_player_id");
			JsonData defender = (target != 0 ? state.FindPlayer(target) : null) ?? (state.Others.Count > 0 ? state.Others[0] : state.Player);
			JsonData battle = Json.Object();
			battle["mode"] = mode;
			battle["field"] = Json.Long(request, "master_world_field_id");
			battle["defender"] = (long)Json.ULong(defender["player"], "player_id");
			JsonData objects = defender["map"]["objects"];
			foreach (string resource in new string[] { "materia", "orb" }) {
				long sum = 0;
				for (int i = 0; i < objects.Count; i++) {
					sum += Json.Long(objects[i], resource);
				}
				battle[resource] = sum;
			}
			state.Battle = battle;
			return BattleSetup(state, mode, state.Player, playerId, defender, Json.Long(request, "master_world_field_id"));
		}

		const int FinishedDestroyedAll = 3;

		/// <summary>
		/// The end (last_frame, state) of the battle begun, solo or co-op. Only the end with all buildings down tells
		/// what the battle took: all the materia and orb of the defender's map go to the attacker (with its
		/// league's bonus in PvP); an NPC battle clears its stage, a PvP defender's buildings are left empty.
		/// Other ends carry no result.
		/// </summary>
		static void EndBattle(GameState state, string mode, JsonData end)
		{
			JsonData battle = state.Battle;
			if (battle == null || Json.Str(battle, "mode") != mode) {
				return;
			}
			state.Battle = null;
			if (Json.Long(end, "state") != FinishedDestroyedAll) {
				return;
			}
			JsonData defender = state.FindPlayer(Json.ULong(battle, "defender"));
			JsonData leagues = state.MasterTable(3, "master_personal_league"), league = null;
			for (int i = 0; leagues != null && i < leagues.Count; i++) {
				if (Json.Long(leagues[i], "id") == Json.Long(state.Player["player"], "personal_league_id")) {
					league = leagues[i];
				}
			}
			foreach (string resource in new string[] { "materia", "orb" }) {
				// A PvP win adds the bonus of the attacker's league, as the result screen shows it.
				long bonus = mode == "battle_pvp" ? Json.Long(league, "bonus_" + resource) : 0;
				state.Player["player"][resource] = Json.Long(state.Player["player"], resource) + Json.Long(battle, resource) + bonus;
				if (mode == "battle_pvp" && defender != null) {
					defender["player"][resource] = Math.Max(0, Json.Long(defender["player"], resource) - Json.Long(battle, resource));
					JsonData objects = defender["map"]["objects"];
					for (int i = 0; i < objects.Count; i++) {
						objects[i][resource] = 0;
					}
				}
			}
			if (mode == "battle_npc") {
				World.Clear(state, Json.Long(battle, "field"), Json.Long(battle, "materia"), Json.Long(battle, "orb"));
			}
		}

		// Map object types (MasterFieldObject.ObjectType) and ids the attack changes.
		const int TrapType = 5;
		const long UnionFlag = 110000, DestroyedUnionFlag = 164000;

		/// <summary>
		/// The attacker (a player of the data) has attacked the signed-in player's village now, every
		/// building down, as EndBattle records the player's own win: the materia and orb the player's
		/// map objects hold go to the attacker, the player's traps are devastated, the union flag is
		/// the destroyed flag, and the player's defence log gets the battle. Answers the battle's id.
		/// </summary>
		public static long Attack(GameState state, JsonData attacker)
		{
			JsonData objects = state.Player["map"]["objects"];
			JsonData row = Json.Object();
			row["battle_id"] = (long)state.NextId++;
			row["mode"] = "battle_pvp";
			row["start_time"] = GameState.Now;
			row["destruction_rate"] = 100;
			foreach (string resource in new string[] { "materia", "orb" }) {
				long taken = 0;
				for (int i = 0; i < objects.Count; i++) {
					taken += Json.Long(objects[i], resource);
					objects[i][resource] = 0;
				}
				row[resource] = taken;
				attacker["player"][resource] = Json.Long(attacker["player"], resource) + taken;
			}
			JsonData types = state.MasterTable(2, "master_field_object");
			for (int i = 0; i < objects.Count; i++) {
				long id = Json.Long(objects[i], "master_field_object_id");
				for (int j = 0; j < types.Count; j++) {
					if (Json.Long(types[j], "id") == id && Json.Long(types[j], "type") == TrapType) {
						objects[i]["devastation"] = true;
					}
				}
				if (id == UnionFlag) {
					objects[i]["master_field_object_id"] = DestroyedUnionFlag;
					objects[i]["field_object_level"] = 1;
				}
			}
			row["trophy_obtained"] = 0;
			row["replay_available"] = true;
			row["can_revenge"] = true;
			row["union_unit"] = false;
			// The attacker's lords and soldiers, as his battle set-up (Side) lists them.
			foreach (string list in new string[] { "lord", "unit" }) {
				JsonData from = Json.Get(attacker["player"], list == "lord" ? "lord" : "player_unit");
				row[list] = Json.Array();
				for (int i = 0; from != null && i < from.Count; i++) {
					JsonData unit = Json.Object();
					unit["master_field_object_id"] = Json.Long(from[i], "master_field_object_id");
					unit["field_object_level"] = Json.Long(from[i], "field_object_level");
					unit["quantity"] = Json.Long(from[i], "quantity", 1);
					row[list].Add(unit);
				}
			}
			ulong unionId = Json.ULong(attacker["player"], "union_id");
			JsonData union = unionId == 0 ? null : Union(state, unionId);
			JsonData enemy = Json.Object();
			enemy["player_id"] = (long)Json.ULong(attacker["player"], "player_id");
			enemy["player_name"] = Json.Str(attacker["player"], "player_name");
			enemy["union_name"] = union == null ? "" : Json.Str(union, "union_name");
			enemy["union_master_field_object_id"] = union == null ? 0 : Json.Long(union, "master_field_object_id");
			enemy["personal_league_id"] = Json.Long(attacker["player"], "personal_league_id");
			enemy["player_trophy"] = Json.Long(attacker["player"], "trophy");
			row["enemy"] = enemy;
			state.Player["battle_log"]["defense"].Add(row);
			return Json.Long(row, "battle_id");
		}

		/// <summary>The set-up of a battle of attacker against defender; "map" is the defender's map.</summary>
		public static JsonData BattleSetup(GameState state, string mode, JsonData attacker, ulong attackerId, JsonData defender, long fieldId)
		{
			JsonData reply = Reply();
			reply["code"] = 0;
			ulong battleId = state.NextId++;
			JsonData conf = Json.Object();
			conf["mode"] = mode;
			conf["offense_cost_limit"] = OffenseCostLimit;
			conf["battle_id"] = (long)battleId;
			conf["master_world_field_id"] = fieldId;
			conf["server_time"] = GameState.Now;
			reply["battle_id"] = (long)battleId;
			reply["conf"] = conf;
			JsonData players = Json.Object();
			JsonData offense = Json.Array();
			offense.Add(Side(attacker, attackerId));
			players["offense"] = offense;
			JsonData defense = Side(defender, Json.ULong(defender["player"], "player_id"));
			defense["treasure_box_num"] = 0;
			players["defense"] = defense;
			reply["players"] = players;
			reply["map"] = StaticMap(defender, attackerId);
			return reply;
		}

		/// <summary>
		/// The defender's map as battles read it: width, height and static_field_object, its
		/// objects each with what the defender keeps in it: "unit" (the lord placed on it) and
		/// "materia_multi"/"orb_multi" (its stored materia and orb, per attacking player).
		/// </summary>
		static JsonData StaticMap(JsonData defender, ulong attackerId)
		{
			JsonData map = Json.Object();
			map["width"] = Json.Long(defender["map"], "width");
			map["height"] = Json.Long(defender["map"], "height");
			JsonData objects = Json.Array();
			JsonData from = defender["map"]["objects"];
			for (int i = 0; i < from.Count; i++) {
				JsonData o = Json.Copy(from[i]);
				long lordId = Json.Long(o, "lord_master_field_object_id");
				if (lordId != 0) {
					JsonData lords = Json.Get(defender["player"], "lord");
					JsonData unit = Json.Object();
					unit["master_field_object_id"] = lordId;
					unit["field_object_level"] = 1;
					for (int j = 0; lords != null && j < lords.Count; j++) {
						if (Json.Long(lords[j], "master_field_object_id") == lordId) {
							unit["field_object_level"] = Json.Long(lords[j], "field_object_level", 1);
						}
					}
					unit["quantity"] = 1;
					o["unit"] = Json.Array();
					o["unit"].Add(unit);
				}
				foreach (string resource in new string[] { "materia", "orb" }) {
					if (Json.Long(o, resource) > 0) {
						JsonData share = Json.Object();
						share["player_id"] = (long)attackerId;
						share["quantity"] = Json.Long(o, resource);
						o[resource + "_multi"] = Json.Array();
						o[resource + "_multi"].Add(share);
					}
				}
				objects.Add(o);
			}
			map["static_field_object"] = objects;
			return map;
		}

		/// <summary>
		/// The soldiers the player puts in a battle, solo or multi (update entries [frame, event, 1 (add object),
		/// player, team, master id, level, position]) leave the player's army.
		/// </summary>
		static void SpendUnits(JsonData player, JsonData request, ulong playerId)
		{
			JsonData frames = Json.Get(request, "frames");
			JsonData units = Json.Get(player["player"], "player_unit");
			for (int i = 0; frames != null && units != null && i < frames.Count; i++) {
				JsonData e = frames[i];
				if (!e.IsArray || e.Count < 7 || e[2].ToString() != "1" || e[3].ToString() != playerId.ToString()) {
					continue;
				}
				for (int j = 0; j < units.Count; j++) {
					long quantity = Json.Long(units[j], "quantity");
					if (Json.Long(units[j], "master_field_object_id").ToString() == e[5].ToString() && quantity > 0) {
						units[j]["quantity"] = quantity - 1;
						break;
					}
				}
			}
		}

		const int OffenseCostLimit = 100;

		static JsonData Side(JsonData data, ulong playerId)
		{
			JsonData player = data["player"];
			JsonData side = Json.Object();
			side["player_id"] = (long)playerId;
			side["player_name"] = Json.Str(player, "player_name");
			side["trophy"] = Json.Long(player, "trophy");
			side["personal_league_id"] = Json.Long(player, "personal_league_id");
			side["master_union_league_id"] = 0;
			side["union_master_field_object_id"] = 0;
			JsonData units = Json.Array();
			foreach (string list in new string[] { "player_unit", "lord" }) {
				JsonData from = Json.Get(player, list);
				for (int i = 0; from != null && i < from.Count; i++) {
					JsonData unit = Json.Object();
					unit["master_field_object_id"] = Json.Long(from[i], "master_field_object_id");
					unit["field_object_level"] = Json.Long(from[i], "field_object_level");
					unit["quantity"] = Json.Long(from[i], "quantity", 1);
					units.Add(unit);
				}
			}
			side["unit"] = units;
			side["union_unit"] = Json.Copy(Json.Get(player, "union_unit")) ?? Json.Array();
			return side;
		}

		/// <summary>A copy of a union made here, else one of the data's players' unions with its defaults.</summary>
		public static JsonData Union(GameState state, ulong unionId)
		{
			JsonData made;
			if (state.Unions.TryGetValue(unionId, out made)) {
				return Json.Copy(made);
			}
			JsonData union = Json.Object();
			union["union_id"] = (long)unionId;
			union["union_name"] = "Union " + unionId;
			union["master_field_object_id"] = 1;
			union["message"] = "";
			union["qualify"] = 0;
			union["union_trophy"] = 0;
			union["union_members"] = 1;
			union["required_trophy"] = 0;
			union["talk"] = 0;
			union["style"] = 0;
			union["master_union_league_id"] = 1;
			return union;
		}

		/// <summary>The player data's "union": the player's union with the player's role in it, none when in no union.</summary>
		public static void PlayerUnion(GameState state, JsonData player)
		{
			ulong unionId = Json.ULong(player, "union_id");
			if (unionId == 0) {
				return;
			}
			JsonData union = Union(state, unionId);
			JsonData role = Json.Get(Json.Get(union, "roles"), Json.ULong(player, "player_id").ToString());
			// Union.Member.Role: 2 leader, 0 member.
			union["role"] = role != null ? int.Parse(role.ToString()) : Json.Long(union, "leader_id") == Json.Long(player, "player_id") ? 2 : 0;
			union["master_union_flag_id"] = Json.Long(union, "master_field_object_id");
			union["last_master_union_league_id"] = Json.Long(union, "master_union_league_id");
			union["next_reinforcement_available_time"] = 0;
			player["union"] = union;
		}

		/// <summary>
		/// Lobby codes: 1 create private, 2 join private, 7 search-join public, 3 leave (the owner's
		/// leave ends the lobby), 5 ready, 6 unready; a lobby keeps the type its request sent (1
		/// public, 2 private). Every answer carries the lobby, its other players (and a joiner) get
		/// it pushed as 1/4; once all its players are ready every player gets its status (1/4) and
		/// the battle set-up (1004/4).
		/// </summary>
		static JsonData Lobby(GameState state, uint code, ulong playerId, JsonData request, Action<ushort, uint, JsonData> push)
		{
			JsonData reply = Reply();
			JsonData lobby = null;
			foreach (JsonData l in state.Lobbies.Values) {
				if (Member(l, playerId) != null) {
					lobby = l;
				}
			}
			switch (code) {
			case 1:
			case 7:
				lobby = Json.Object();
				ulong id = state.NextId++;
				lobby["id"] = (long)id;
				lobby["field_id"] = Json.Long(request, "field_id");
				lobby["type"] = (int)Json.Long(request, "type");
				lobby["players"] = Json.Array();
				state.Lobbies[id] = lobby;
				Join(lobby, playerId);
				break;
			case 2:
				state.Lobbies.TryGetValue(Json.ULong(request, "id"), out lobby);
				if (lobby == null) {
					reply["status"] = 0;
					reply["error"] = 1;
					return reply;
				}
				Join(lobby, playerId);
				break;
			case 3:
				if (lobby != null && Json.ULong(lobby["players"][0], "id") != playerId) {
					// A member leaves; the owner's (first player's) lobby stays.
					Leave(lobby, playerId);
					break;
				}
				if (lobby != null) {
					state.Lobbies.Remove(Json.ULong(lobby, "id"));
				}
				return reply;
			case 5:
			case 6:
				JsonData member = lobby != null ? Member(lobby, playerId) : null;
				if (member != null) {
					member["ready"] = code == 5 ? 1 : 0;
				}
				break;
			}
			if (lobby == null) {
				reply["status"] = 0;
				reply["error"] = 1;
				return reply;
			}
			reply["lobby"] = Json.Copy(lobby);
			bool battle = code == 5 && AllReady(lobby);
			JsonData setup = battle ? CoopBattle(state, lobby) : null;
			if (battle) {
				// The lobby becomes the battle.
				state.Lobbies.Remove(Json.ULong(lobby, "id"));
			}
			JsonData players = lobby["players"];
			for (int i = 0; i < players.Count; i++) {
				ulong id = Json.ULong(players[i], "id");
				Action<ushort, uint, JsonData> send = id == playerId ? push : (g, c, json) => {
					if (state.Push != null) {
						state.Push(id, g, c, json);
					}
				};
				if (id != playerId || battle || code == 2) {
					send(1, 4, Json.Copy(reply));
				}
				if (battle) {
					send(1004, 4, Json.Copy(setup));
				}
			}
			return reply;
		}

		/// <summary>A player of the data (no connection) does in a lobby what a lobby code does.</summary>
		public static void Guest(GameState state, ulong lobbyId, ulong playerId, uint code)
		{
			JsonData request = Json.Object();
			request["id"] = (long)lobbyId;
			Lobby(state, code, playerId, request, (group, c, json) => { });
		}

		/// <summary>The lobby a lobby invitation notice names, held by its sender (a player of the data), made once.</summary>
		public static void InvitingLobby(GameState state, JsonData notice)
		{
			ulong id = Json.ULong(notice, "lobby_id");
			ulong owner = Json.ULong(notice, "player_id");
			if (owner == 0 || state.Lobbies.ContainsKey(id)) {
				return;
			}
			JsonData lobby = Json.Object();
			lobby["id"] = (long)id;
			lobby["field_id"] = Json.Long(notice, "master_world_field_id");
			lobby["type"] = 2;
			lobby["players"] = Json.Array();
			state.Lobbies[id] = lobby;
			Join(lobby, owner);
		}

		/// <summary>The abyss gate's battle: the signed-in player's set-up with the lobby's players of the data added to the offense.</summary>
		static JsonData CoopBattle(GameState state, JsonData lobby)
		{
			JsonData request = Json.Object();
			request["master_world_field_id"] = Json.Long(lobby, "field_id");
			JsonData battle = null;
			List<JsonData> guests = new List<JsonData>();
			JsonData players = lobby["players"];
			for (int i = 0; i < players.Count; i++) {
				ulong id = Json.ULong(players[i], "id");
				JsonData guest = state.Others.Find(p => Json.ULong(p["player"], "player_id") == id);
				if (guest == null) {
					battle = BattleInit(state, "battle_abyss_gate", request, id);
				} else {
					guests.Add(Side(guest, id));
				}
			}
			foreach (JsonData side in guests) {
				battle["players"]["offense"].Add(side);
			}
			return battle;
		}

		/// <summary>A lobby's player as lobby/player/get gives it: name, trophies, league, union and its flag, units.</summary>
		public static JsonData LobbyPlayer(GameState state, ulong playerId)
		{
			JsonData data = state.FindPlayer(playerId) ?? state.Player;
			JsonData side = Side(data, playerId);
			JsonData player = Json.Object();
			foreach (string key in new string[] { "player_name", "trophy", "personal_league_id", "unit", "union_unit" }) {
				player[key] = side[key];
			}
			ulong union = Json.ULong(data["player"], "union_id");
			player["union_id"] = (long)union;
			player["master_field_object_id"] = union == 0 ? 0 : Json.Long(Union(state, union), "master_field_object_id");
			return player;
		}

		static void Join(JsonData lobby, ulong playerId)
		{
			if (Member(lobby, playerId) == null) {
				JsonData member = Json.Object();
				member["id"] = (long)playerId;
				member["ready"] = 0;
				lobby["players"].Add(member);
			}
		}

		static void Leave(JsonData lobby, ulong playerId)
		{
			JsonData players = Json.Array();
			for (int i = 0; i < lobby["players"].Count; i++) {
				if (Json.ULong(lobby["players"][i], "id") != playerId) {
					players.Add(lobby["players"][i]);
				}
			}
			lobby["players"] = players;
		}

		static JsonData Member(JsonData lobby, ulong playerId)
		{
			JsonData players = lobby["players"];
			for (int i = 0; i < players.Count; i++) {
				if (Json.ULong(players[i], "id") == playerId) {
					return players[i];
				}
			}
			return null;
		}

		static bool AllReady(JsonData lobby)
		{
			JsonData players = lobby["players"];
			for (int i = 0; i < players.Count; i++) {
				if (Json.Long(players[i], "ready") != 1) {
					return false;
				}
			}
			return true;
		}
	}
}
