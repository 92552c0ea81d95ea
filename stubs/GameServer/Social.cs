// Stands in for the game server's present box, rankings, unions and union chat: it keeps what the client sent, it computes no rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Presents are the signed-in player's "presents" list (player.json); presentbox/get removes the
	/// ids it names; a code of the campaigns (a serial code of the data once, another player's
	/// invitation code) puts its reward there. Rankings list the players (the unions) of a league by
	/// (union) trophies. Unions made by the real-time create command or edited by union/set are kept
	/// in GameState.Unions with their members and chat.
	/// </summary>
	public static class Social
	{
		public static void Register(Dictionary<string, Action<JsonData, JsonData>> handlers, GameState state)
		{
			handlers["presentbox/list"] = (req, rep) => rep["presents"] = Json.Copy(Json.Get(state.Player, "presents")) ?? Json.Array();
			handlers["presentbox/get"] = (req, rep) => {
				JsonData ids = Json.Get(req, "player_present_ids");
				JsonData presents = Json.Get(state.Player, "presents");
				JsonData kept = Json.Array();
				for (int i = 0; presents != null && i < presents.Count; i++) {
					ulong id = Json.ULong(presents[i], "player_present_id");
					bool received = false;
					for (int j = 0; ids != null && j < ids.Count; j++) {
						received |= (ulong)(long)ids[j] == id;
					}
					if (!received) {
						kept.Add(presents[i]);
					}
				}
				state.Player["presents"] = kept;
			};
			handlers["campaign/serialcode/set"] = (req, rep) => {
				JsonData codes = state.Campaigns["serial"];
				for (int i = 0; i < codes.Count; i++) {
					if (Json.Str(codes[i], "prefix_code") == Json.Str(req, "prefix_code") && Json.Str(codes[i], "serialcode") == Json.Str(req, "serialcode")) {
						if (Json.Get(codes[i], "used") != null) {
							rep["code"] = SerialCodeAlreadyUsed;
							return;
						}
						codes[i]["used"] = true;
						Reward(state, rep, codes[i]["reward"]);
					}
				}
			};
			handlers["campaign/invite/set"] = (req, rep) => {
				JsonData owner = state.Others.FirstOrDefault(p => Json.Str(Json.Get(Json.Get(p["player"], "campaign"), "invite"), "invite_code") == Json.Str(req, "invite_code"));
				if (owner != null) {
					JsonData invite = state.Player["player"]["campaign"]["invite"];
					invite["accepted_invite_code"] = Json.Str(req, "invite_code");
					invite["accepted_invite_code_owner"] = (long)Json.ULong(owner["player"], "player_id");
					Reward(state, rep, state.Campaigns["invite_reward"]);
				}
			};
			handlers["ranking/personal/player/get"] = (req, rep) => {
				JsonData ranking = Json.Array();
				ranking.Add(Rank(state, state.Player));
				rep["ranking"] = ranking;
			};
			handlers["ranking/personal/range/get"] = (req, rep) => {
				long league = Json.Long(req, "master_personal_league_id");
				JsonData ranking = Json.Array();
				foreach (JsonData p in Players(state).Where(p => Json.Long(p["player"], "personal_league_id") == league)) {
					ranking.Add(Rank(state, p));
				}
				rep["ranking"] = ranking;
				rep["ranking_count"] = ranking.Count;
			};
			handlers["ranking/union/union/get"] = (req, rep) => {
				JsonData ranking = Json.Array();
				ulong union = Json.ULong(state.Player["player"], "union_id");
				if (union != 0) {
					ranking.Add(UnionRank(state, union));
				}
				rep["ranking"] = ranking;
			};
			handlers["ranking/union/range/get"] = (req, rep) => {
				long league = Json.Long(req, "master_union_league_id");
				JsonData ranking = Json.Array();
				foreach (ulong union in Unions(state).Where(u => Json.Long(RtsCommands.Union(state, u), "master_union_league_id") == league)) {
					ranking.Add(UnionRank(state, union));
				}
				rep["ranking"] = ranking;
				rep["ranking_count"] = ranking.Count;
			};
			// The union's edited fields, kept in its state (a union of the data's players gets one).
			handlers["union/set"] = (req, rep) => {
				ulong id = Json.ULong(req, "union_id");
				JsonData union;
				if (!state.Unions.TryGetValue(id, out union)) {
					union = state.Unions[id] = RtsCommands.Union(state, id);
				}
				foreach (string key in new string[] { "union_name", "master_field_object_id", "message", "qualify", "required_trophy", "talk", "style" }) {
					union[key] = Json.Copy(Json.Get(req, key));
				}
			};
			handlers["union/member/list"] = (req, rep) => {
				JsonData members = Json.Array();
				JsonData union = RtsCommands.Union(state, Json.ULong(req, "union_id"));
				long leader = Json.Long(union, "leader_id");
				JsonData roles = Json.Get(union, "roles");
				foreach (JsonData p in Players(state).Where(p => Json.ULong(p["player"], "union_id") == Json.ULong(req, "union_id"))) {
					JsonData member = Json.Object();
					member["name"] = Json.Str(p["player"], "player_name");
					member["player_id"] = (long)Json.ULong(p["player"], "player_id");
					member["level"] = 1;
					member["status"] = 0;
					member["role"] = (leader != 0 ? Json.Long(member, "player_id") == leader : members.Count == 0) ? Leader : Member;
					JsonData role = Json.Get(roles, member["player_id"].ToString());
					if (role != null) {
						member["role"] = role;
					}
					member["trophy"] = Json.Long(p["player"], "trophy");
					member["league_id"] = 1;
					members.Add(member);
				}
				rep["members"] = members;
			};
			// A role given in the player's union (one made here), kept by player id.
			handlers["union/member/set"] = (req, rep) => {
				JsonData union;
				if (state.Unions.TryGetValue(Json.ULong(state.Player["player"], "union_id"), out union)) {
					if (Json.Get(union, "roles") == null) {
						union["roles"] = Json.Object();
					}
					union["roles"][Json.ULong(req, "target_player_id").ToString()] = Json.Long(req, "new_role");
				}
			};
			// The lobby's chat after (new) or before (old) the given record, newest first.
			handlers["lobby/chat/new/get"] = (req, rep) => rep["record"] = Page(state.LobbyChat.Where(r => (string)r["lobby_id"] == Json.Str(req, "lobby_id") && (ulong)Json.Long(r, "microtime") > Json.ULong(req, "base_record_microtime")).ToList(), req);
			handlers["lobby/chat/old/get"] = (req, rep) => rep["record"] = Page(state.LobbyChat.Where(r => (string)r["lobby_id"] == Json.Str(req, "lobby_id") && (ulong)Json.Long(r, "microtime") < Json.ULong(req, "base_record_microtime")).ToList(), req);
			handlers["lobby/chat/add"] = (req, rep) => state.LobbyChat.Add(ChatRecord(state, "lobby_id", Json.Str(req, "lobby_id"), Json.Str(req, "comment")));
			// The union's other players invited to a lobby come in and greet it in its chat; each gets
			// ready a moment later, as a member does once in (the lobby has his details by then).
			handlers["lobby/union/invite"] = (req, rep) => {
				long union = Json.Long(state.Player["player"], "union_id");
				ulong lobby = Json.ULong(req, "lobby_id");
				foreach (JsonData p in state.Others.Where(p => union != 0 && Json.Long(p["player"], "union_id") == union)) {
					ulong id = Json.ULong(p["player"], "player_id");
					RtsCommands.Guest(state, lobby, id, 2);
					JsonData record = ChatRecord(state, "lobby_id", Json.Str(req, "lobby_id"), Greeting);
					record["player_id"] = (long)id;
					record["player_league_id"] = Json.Long(p["player"], "personal_league_id");
					record["name"] = Json.Str(p["player"], "player_name");
					state.LobbyChat.Add(record);
					Task.Delay(GuestReadyMilliseconds).ContinueWith(t => {
						lock (state.Lock) {
							RtsCommands.Guest(state, lobby, id, 5);
						}
					});
				}
			};
			handlers["lobby/player/get"] = (req, rep) => rep["player"] = RtsCommands.LobbyPlayer(state, Json.ULong(req, "target_player_id"));
			// The Facebook id the player links is kept in its data; the list gives the players linked to the asked ids.
			handlers["player/profile/social/facebook/set"] = (req, rep) => state.Player["player"]["facebook_uid"] = (long)Json.ULong(req, "facebook_uid");
			handlers["player/profile/social/facebook/list"] = handlers["lobby/player/list"] = (req, rep) => rep["friends"] = Friends(state, Json.Get(req, "facebook_uids"));
			// Invited friends are kept by lobby; none is left out as not found.
			handlers["lobby/player/invite"] = (req, rep) => state.LobbyInvites.Add(Json.Copy(req));
			handlers["lobby/chat/range/get"] = (req, rep) => {
				List<JsonData> records = state.LobbyChat.Where(r => (string)r["lobby_id"] == Json.Str(req, "lobby_id")).ToList();
				rep["lobby_id"] = Json.Str(req, "lobby_id");
				rep["total_record_count"] = records.Count;
				rep["record"] = Page(records, req);
			};
			handlers["union/chat/add"] = (req, rep) => {
				JsonData record = ChatRecord(state, "union_id", Json.Long(state.Player["player"], "union_id"), Json.Str(req, "comment"));
				state.UnionChat.Add(record);
				rep["union_id"] = record["union_id"];
			};
			handlers["union/soldier/request"] = (req, rep) => {
				JsonData record = ChatRecord(state, "union_id", Json.Long(state.Player["player"], "union_id"), Json.Str(req, "message"));
				record["type"] = SoldierRequest;
				JsonData reinforcement = Json.Object();
				reinforcement["serial"] = (long)state.NextId++;
				reinforcement["require_count"] = FlagCapacity(state);
				reinforcement["received_count"] = 0;
				record["reinforcement"] = reinforcement;
				state.UnionChat.Add(record);
			};
			// A donation: the units are reserved under a serial, then sent: they leave the player's
			// soldiers for the target's union units and its newest request's received count.
			var reserved = new Dictionary<long, JsonData>();
			var donated = new Dictionary<long, long>();
			handlers["union/soldier/donate/reserve"] = (req, rep) => {
				rep["serial"] = (long)state.NextId++;
				reserved[Json.Long(rep, "serial")] = Json.Get(req, "union_units");
			};
			handlers["union/soldier/donate/send"] = (req, rep) => {
				JsonData units;
				long target = Json.Long(req, "target_player_id");
				if (reserved.TryGetValue(Json.Long(req, "serial"), out units) && reserved.Remove(Json.Long(req, "serial"))) {
					JsonData request = state.UnionChat.LastOrDefault(r => Json.Long(r, "player_id") == target && Json.Get(r, "reinforcement") != null);
					for (int i = 0; i < units.Count; i++) {
						long id = Json.Long(units[i], "master_field_object_id"), quantity = Json.Long(units[i], "quantity");
						Move(state.Player["player"]["player_unit"], id, Json.Long(units[i], "soldier_level"), -quantity);
						Move(state.FindPlayer((ulong)target)["player"]["union_unit"], id, Json.Long(units[i], "soldier_level"), quantity);
						if (request != null) {
							request["reinforcement"]["received_count"] = Json.Long(request["reinforcement"], "received_count") + quantity;
						}
						donated[target] = (donated.ContainsKey(target) ? donated[target] : 0) + quantity;
					}
				}
				rep["donations"] = Donations(donated);
			};
			// The union's chat: a page newest first, or the records after (new) or before (old) the given one.
			handlers["union/chat/range/get"] = (req, rep) => { rep["record"] = Page(UnionChat(state, rep), req); rep["donations"] = Donations(donated); };
			handlers["union/chat/new/get"] = (req, rep) => rep["record"] = Page(UnionChat(state, rep).Where(r => Json.Long(r, "microtime") > Json.Long(req, "base_record_microtime")).ToList(), req);
			handlers["union/chat/old/get"] = (req, rep) => rep["record"] = Page(UnionChat(state, rep).Where(r => Json.Long(r, "microtime") < Json.Long(req, "base_record_microtime")).ToList(), req);
		}

		/// <summary>An accepted code: its reward (type, master_item_id, quantity, master_text_id) is a new present and the reply's result.</summary>
		static void Reward(GameState state, JsonData reply, JsonData reward)
		{
			JsonData present = Json.Copy(reward);
			present["player_present_id"] = (long)state.NextId++;
			present["checked"] = false;
			present["opened_at"] = GameState.Now;
			present["closed_at"] = 0;
			state.Player["presents"].Add(present);
			JsonData result = Json.Object();
			foreach (string key in new string[] { "master_item_id", "type", "quantity" }) {
				result[key] = reward[key];
			}
			reply["code"] = 0;
			reply["result"] = Json.Array();
			reply["result"].Add(result);
		}

		/// <summary>The players whose facebook_uid is one of the ids, as the friend list reads them.</summary>
		static JsonData Friends(GameState state, JsonData ids)
		{
			JsonData friends = Json.Array();
			foreach (JsonData p in Players(state).Where(p => ids != null && Json.Get(p["player"], "facebook_uid") != null)) {
				JsonData player = p["player"];
				ulong facebookId = Json.ULong(player, "facebook_uid");
				bool asked = false;
				for (int i = 0; i < ids.Count; i++) {
					asked |= (ulong)(long)ids[i] == facebookId;
				}
				if (!asked) {
					continue;
				}
				JsonData friend = Json.Object();
				ulong union = Json.ULong(player, "union_id");
				friend["player_id"] = (long)Json.ULong(player, "player_id");
				friend["facebook_uid"] = (long)facebookId;
				friend["name"] = Json.Str(player, "player_name");
				friend["union_id"] = (long)union;
				friend["union_name"] = union == 0 ? "" : Json.Str(RtsCommands.Union(state, union), "union_name");
				friend["master_field_object_id"] = union == 0 ? 0 : Json.Long(RtsCommands.Union(state, union), "master_field_object_id");
				friend["trophy"] = Json.Long(player, "trophy");
				friend["master_personal_league_id"] = Json.Long(player, "personal_league_id");
				friend["enabled"] = true;
				friends.Add(friend);
			}
			return friends;
		}

		/// <summary>The records of the player's union; the reply gets its union_id and total_record_count.</summary>
		static List<JsonData> UnionChat(GameState state, JsonData reply)
		{
			long union = Json.Long(state.Player["player"], "union_id");
			List<JsonData> records = union == 0 ? new List<JsonData>() : state.UnionChat.Where(r => Json.Long(r, "union_id") == union).ToList();
			reply["union_id"] = union;
			reply["total_record_count"] = records.Count;
			return records;
		}

		/// <summary>What the player gave each target, as the client reads it.</summary>
		static JsonData Donations(Dictionary<long, long> donated)
		{
			JsonData donations = Json.Array();
			foreach (KeyValuePair<long, long> d in donated) {
				JsonData donation = Json.Object();
				donation["target_player_id"] = d.Key;
				donation["quantity"] = d.Value;
				donations.Add(donation);
			}
			return donations;
		}

		/// <summary>Adds quantity (or takes it away) to the units row of that soldier, a new row if none.</summary>
		internal static void Move(JsonData units, long soldier, long level, long quantity)
		{
			for (int i = 0; i < units.Count; i++) {
				if (Json.Long(units[i], "master_field_object_id") == soldier) {
					units[i]["quantity"] = Json.Long(units[i], "quantity") + quantity;
					return;
				}
			}
			JsonData unit = Json.Object();
			unit["master_field_object_id"] = soldier;
			unit["field_object_level"] = level;
			unit["quantity"] = quantity;
			units.Add(unit);
		}

		/// <summary>The soldier capacity of the player's union flag (master_field_resource_level type 2).</summary>
		static long FlagCapacity(GameState state)
		{
			JsonData objects = state.Player["map"]["objects"];
			long level = 0;
			for (int i = 0; i < objects.Count; i++) {
				if (Json.Long(objects[i], "master_field_object_id") == UnionFlag) {
					level = Json.Long(objects[i], "field_object_level");
				}
			}
			JsonData levels = state.MasterTable(2, "master_field_object_level");
			JsonData capacities = state.MasterTable(3, "master_field_resource_level");
			for (int i = 0; i < levels.Count; i++) {
				if (Json.Long(levels[i], "master_field_object_id") != UnionFlag || Json.Long(levels[i], "field_object_level") != level) {
					continue;
				}
				for (int j = 0; j < capacities.Count; j++) {
					if (Json.Long(capacities[j], "master_field_object_level_id") == Json.Long(levels[i], "id") && Json.Long(capacities[j], "type") == 2) {
						return Json.Long(capacities[j], "capacity");
					}
				}
			}
			return 0;
		}

		/// <summary>A chat record as the client reads it, newest microtime last; key/id name its lobby or union.</summary>
		static JsonData ChatRecord(GameState state, string key, JsonData id, string comment)
		{
			JsonData player = state.Player["player"];
			JsonData record = Json.Object();
			record[key] = id;
			record["microtime"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10;
			record["type"] = 1;
			record["player_id"] = (long)Json.ULong(player, "player_id");
			record["player_league_id"] = Json.Long(player, "personal_league_id");
			record["name"] = Json.Str(player, "player_name");
			record["comment"] = comment;
			record["ctime"] = GameState.Now;
			return record;
		}

		/// <summary>Records newest first from the request's offset, at most its limit.</summary>
		static JsonData Page(List<JsonData> records, JsonData request)
		{
			JsonData page = Json.Array();
			long limit = Json.Long(request, "limit", records.Count);
			for (int i = records.Count - 1 - (int)Json.Long(request, "offset"); i >= 0 && page.Count < limit; i--) {
				page.Add(Json.Copy(records[i]));
			}
			return page;
		}

		const string Greeting = "Hi, ready when you are";
		const int GuestReadyMilliseconds = 2000;
		// Union.Member.Role
		const int Leader = 2, Member = 0;
		// Data.ChatData.Type
		const int SoldierRequest = 2;
		const long UnionFlag = 110000;
		// CampaignSerialcodeSet.Response.Code
		const int SerialCodeAlreadyUsed = 902002;

		/// <summary>The union league season: active, a day old, a week to go (the client reads "mitme").</summary>
		public static JsonData Season()
		{
			JsonData season = Json.Object();
			season["id"] = 1;
			season["status"] = 100;
			season["opened_at"] = GameState.Now - 86400;
			season["closed_at"] = GameState.Now + 7 * 86400;
			season["mitme"] = GameState.Now - 86400;
			season["top_master_union_league_id"] = 1;
			return season;
		}

		static IEnumerable<JsonData> Players(GameState state)
		{
			return new JsonData[] { state.Player }.Concat(state.Others).OrderByDescending(p => Json.Long(p["player"], "trophy"));
		}

		/// <summary>The unions held: those made or edited here and those of the players, by union trophies.</summary>
		static IEnumerable<ulong> Unions(GameState state)
		{
			return state.Unions.Keys.Concat(Players(state).Select(p => Json.ULong(p["player"], "union_id")).Where(u => u != 0)).Distinct()
				.OrderByDescending(u => Json.Long(RtsCommands.Union(state, u), "union_trophy"));
		}

		/// <summary>A union ranking row: the union's place among the unions by union trophies, its leader (as union/member/list names him) and members.</summary>
		static JsonData UnionRank(GameState state, ulong unionId)
		{
			JsonData union = RtsCommands.Union(state, unionId);
			List<JsonData> members = Players(state).Where(p => Json.ULong(p["player"], "union_id") == unionId).ToList();
			JsonData leader = Json.Long(union, "leader_id") != 0 ? state.FindPlayer((ulong)Json.Long(union, "leader_id")) : members.FirstOrDefault();
			JsonData row = Json.Object();
			row["rank"] = Unions(state).ToList().IndexOf(unionId) + 1;
			row["mark"] = 0;
			row["diff"] = 0;
			JsonData u = Json.Object();
			u["id"] = (long)unionId;
			u["master_field_object_id"] = Json.Long(union, "master_field_object_id");
			u["name"] = Json.Str(union, "union_name");
			u["leader_name"] = leader == null ? "" : Json.Str(leader["player"], "player_name");
			u["union_members"] = members.Count;
			u["union_trophy"] = Json.Long(union, "union_trophy");
			row["union"] = u;
			return row;
		}

		/// <summary>A ranking row: the player's place among all players by trophies.</summary>
		static JsonData Rank(GameState state, JsonData data)
		{
			JsonData player = data["player"];
			JsonData row = Json.Object();
			row["rank"] = Players(state).ToList().IndexOf(data) + 1;
			row["player_id"] = (long)Json.ULong(player, "player_id");
			row["mark"] = 0;
			row["diff"] = 0;
			JsonData p = Json.Object();
			p["name"] = Json.Str(player, "player_name");
			p["trophy"] = Json.Long(player, "trophy");
			p["offense_win_count"] = 0;
			p["defense_win_count"] = 0;
			row["player"] = p;
			JsonData union = Json.Object();
			ulong unionId = Json.ULong(player, "union_id");
			union["id"] = (long)unionId;
			union["master_field_object_id"] = unionId == 0 ? 0 : Json.Long(RtsCommands.Union(state, unionId), "master_field_object_id");
			union["name"] = unionId == 0 ? "" : Json.Str(RtsCommands.Union(state, unionId), "union_name");
			row["union"] = union;
			return row;
		}
	}
}
