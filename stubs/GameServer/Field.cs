// Stands in for the game server's village commands: it records what the client did, it computes no rules.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Handlers that change the signed-in player so that the next player/field/all shows the
	/// change: objects added, moved, upgraded, cancelled, completed, removed; soldiers levelled up in the training centre; lords added and
	/// placed, levelled up, skills acquired, read and reset, runes put on and taken off; runes repaired at a blacksmith, sold, marked and read, flags bought; treasure boxes collected, opened and closed; traps re-armed, the destroyed union flag repaired; name, tutorial, shield; the barrack's queue. Timers come from the master tables (time_to_complete of the level reached).
	/// </summary>
	public static class Field
	{
		enum State { Idle, Building, Upgrading, Removing }

		const long UnionFlag = 110000, DestroyedUnionFlag = 164000;

		// PlayerFieldComplete.EventType
		const int BuildingConstructionComplete = 0, BuildingUpgradeComplete = 1, LordUpgradeComplete = 2, RuneRepairComplete = 3, SoldierUpgradeComplete = 4;

		public static void Register(Dictionary<string, Action<JsonData, JsonData>> handlers, GameState state)
		{
			handlers["player/field/object/layout/add"] = (req, rep) => Add(state, req, rep);
			handlers["player/field/object/layout/move"] = (req, rep) => {
				JsonData commands = Json.Get(req, "commands");
				for (int i = 0; commands != null && i < commands.Count; i++) {
					JsonData o = Find(state, Json.ULong(commands[i], "field_layout_id"));
					if (o != null) {
						o["x"] = (int)Json.Long(commands[i], "x");
						o["y"] = (int)Json.Long(commands[i], "y");
					}
				}
			};
			handlers["player/field/object/layout/upgrade"] = (req, rep) => {
				JsonData o = Find(state, Json.ULong(req, "field_layout_id"));
				if (o != null) {
					int level = (int)Json.Long(o, "field_object_level") + 1;
					Start(state, o, State.Upgrading, Json.Long(req, "event_time", GameState.Now), level);
					// A barrack's upgrade drains its queue: the client refunds it in the command's after.
					JsonData queues = Json.Get(state.Player["player"], "produce_queue");
					for (int i = queues == null ? -1 : queues.Count - 1; i >= 0; i--) {
						if (Json.Long(queues[i], "barrack_id") == Json.Long(o, "field_layout_id")) {
							((System.Collections.IList)queues).RemoveAt(i);
						}
					}
				}
			};
			Action<JsonData, JsonData> cancel = (req, rep) => {
				JsonData o = Find(state, Json.ULong(req, "field_layout_id"));
				if (o == null) {
					return;
				}
				if (Json.Long(o, "state") == (int)State.Building) {
					Remove(state, o);
				} else {
					SetState(o, State.Idle, 0);
				}
			};
			handlers["player/field/object/layout/cancel"] = cancel;
			handlers["player/field/object/layout/upgrade/cancel"] = cancel;
			handlers["player/field/object/obstacle/delete/cancel"] = cancel;
			Action<JsonData, JsonData> finish = (req, rep) => Finish(state, Find(state, Json.ULong(req, "field_layout_id")));
			handlers["player/field/object/layout/shorten"] = finish;
			handlers["player/field/object/layout/upgrade/shorten"] = finish;
			handlers["player/field/complete"] = (req, rep) => {
				int type = (int)Json.Long(req, "event_type");
				if (type == BuildingConstructionComplete || type == BuildingUpgradeComplete) {
					Finish(state, Find(state, Json.ULong(req, "field_layout_id")));
				} else if (type == LordUpgradeComplete) {
					JsonData square = Find(state, Json.ULong(req, "field_layout_id"));
					LordLevelUp(state, square == null ? 0 : Json.Long(square, "lord_master_field_object_id"));
				} else if (type == SoldierUpgradeComplete) {
					SoldierLevelUp(state);
				} else if (type == RuneRepairComplete) {
					RuneRepaired(state, Find(state, Json.ULong(req, "field_layout_id")), true);
				}
				rep["soldier_progress"] = Json.Array();
			};
			handlers["player/field/object/obstacle/delete"] = (req, rep) => {
				JsonData o = Find(state, Json.ULong(req, "field_layout_id"));
				if (o != null) {
					Start(state, o, State.Removing, Json.Long(req, "event_time", GameState.Now), (int)Json.Long(o, "field_object_level"));
				}
			};
			handlers["player/field/object/obstacle/delete/complete"] = (req, rep) => {
				Remove(state, Find(state, Json.ULong(req, "field_layout_id")));
				rep["type"] = 0;
				rep["quantity"] = 0;
			};
			Action<JsonData, JsonData> delete = (req, rep) => Remove(state, Find(state, Json.ULong(req, "field_layout_id")));
			handlers["player/field/object/decoration/delete"] = delete;
			handlers["player/field/object/trap/delete"] = delete;
			handlers["player/field/object/layout/sell"] = delete;
			handlers["player/field/resource/materia/collect"] = (req, rep) => {
				JsonData o = Find(state, Json.ULong(req, "field_layout_id"));
				if (o != null) {
					o["materia"] = 0;
					o["last_update_time"] = Json.Long(req, "event_time", GameState.Now);
				}
			};
			handlers["player/profile/name/set"] = (req, rep) => state.Player["player"]["player_name"] = Json.Str(req, "name") ?? "";
			handlers["tutorial/progress/set"] = (req, rep) => {
				JsonData tutorial = Json.Get(state.Player["player"], "tutorial");
				// Scene 7 (Building3) is the last one: reaching it clears the tutorial, as the client counts it.
				bool cleared = Json.Long(req, "scene_id") >= 7;
				if (tutorial != null) {
					tutorial["scene_id"] = (int)Json.Long(req, "scene_id");
					tutorial["progress"] = (int)Json.Long(req, "progress");
					tutorial["cleared"] = cleared;
				}
				rep["cleared"] = cleared ? 1 : 0;
			};
			handlers["tutorial/dialog/open"] = (req, rep) => {
				JsonData tutorial = Json.Get(state.Player["player"], "tutorial");
				if (tutorial != null) {
					tutorial["dialogs"].Add((int)Json.Long(req, "dialog_id"));
					rep["opened_dialog_ids"] = Json.Copy(tutorial["dialogs"]);
				}
			};
			handlers["player/field/lord/add"] = (req, rep) => {
				JsonData player = state.Player["player"];
				long id = Json.Long(req, "master_field_object_id");
				if (Find(player["lord"], "master_field_object_id", id) == null) {
					JsonData lord = Json.Object();
					lord["master_field_object_id"] = id;
					lord["field_object_level"] = 1;
					lord["new_lord"] = true;
					lord["opened_skill_tier"] = 1;
					lord["rune_attached"] = Json.Array();
					lord["skill_enhanced"] = Json.Array();
					lord["recipe"] = Json.Array();
					player["lord"].Add(lord);
				}
			};
			handlers["player/field/lord/set"] = (req, rep) => {
				JsonData o = Find(state, Json.ULong(req, "field_layout_id"));
				if (o != null) {
					o["lord_master_field_object_id"] = Json.Long(req, "master_field_object_id");
				}
			};
			handlers["player/field/military/trainingcenter/upgrade"] = (req, rep) => {
				JsonData player = state.Player["player"], info = Json.Object();
				long id = Json.Long(req, "master_field_object_id");
				JsonData unit = Find(player["player_unit"], "master_field_object_id", id);
				int level = (unit == null ? 1 : (int)Json.Long(unit, "field_object_level")) + 1;
				info["master_field_object_id"] = id;
				info["next_field_object_level"] = level;
				info["end_time"] = Json.Long(req, "event_time", GameState.Now) + UpgradeSeconds(state, (uint)id, level);
				player["unit_upgrade_info"] = info;
			};
			handlers["player/field/military/trainingcenter/upgrade/shorten"] = (req, rep) => SoldierLevelUp(state);
			handlers["player/field/rune/repair"] = (req, rep) => {
				JsonData o = Find(state, Json.ULong(req, "field_layout_id"));
				JsonData rune = Find(state.Player["player"]["rune"], "player_rune_id", Json.Long(req, "player_rune_id"));
				if (o != null && rune != null) {
					JsonData master = Find(state.MasterTable(2, "master_field_lord_rune"), "id", Json.Long(rune, "master_rune_id"));
					long usage = Json.Long(master, "usage_count", 1), used = usage - Json.Long(rune, "quantity");
					o["player_rune_id"] = Json.Long(rune, "player_rune_id");
					o["end_time"] = Json.Long(req, "event_time", GameState.Now) + used * Json.Long(master, "repair_time") / usage;
				}
			};
			handlers["player/field/rune/repair/cancel"] = (req, rep) => RuneRepaired(state, Find(state, Json.ULong(req, "field_layout_id")), false);
			handlers["player/field/rune/repair/shorten"] = (req, rep) => RuneRepaired(state, Find(state, Json.ULong(req, "field_layout_id")), true);
			handlers["player/field/lord/upgrade/shorten"] = (req, rep) => LordLevelUp(state, Json.Long(req, "master_field_object_id"));
			handlers["player/field/lord/skill/acquire"] = (req, rep) => {
				JsonData lord = Find(state.Player["player"]["lord"], "master_field_object_id", Json.Long(req, "master_field_object_id"));
				if (lord != null) {
					lord["skill_enhanced"].Add(Json.Long(req, "master_field_lord_skill_effect_id"));
				}
			};
			handlers["player/field/lord/skill/read"] = (req, rep) => {
				JsonData lord = Find(state.Player["player"]["lord"], "master_field_object_id", Json.Long(req, "master_field_object_id"));
				if (lord != null) {
					lord["opened_skill_tier"] = (int)Json.Long(req, "opened_skill_tier");
				}
			};
			handlers["player/field/lord/skill/reset"] = (req, rep) => {
				JsonData lord = Find(state.Player["player"]["lord"], "master_field_object_id", Json.Long(req, "master_field_object_id"));
				if (lord != null) {
					lord["skill_enhanced"] = Json.Array();
				}
			};
			handlers["player/field/rune/set"] = (req, rep) => {
				JsonData lord = Find(state.Player["player"]["lord"], "master_field_object_id", Json.Long(req, "master_field_object_id"));
				if (lord != null) {
					JsonData slots = lord["rune_attached"];
					int position = (int)Json.Long(req, "position");
					while (slots.Count <= position) {
						slots.Add(0L);
					}
					slots[position] = Json.Long(req, "player_rune_id");
				}
			};
			handlers["player/field/rune/unset"] = (req, rep) => {
				long id = Json.Long(req, "player_rune_id");
				JsonData lords = state.Player["player"]["lord"];
				for (int i = 0; i < lords.Count; i++) {
					for (int j = 0; j < lords[i]["rune_attached"].Count; j++) {
						if (long.Parse(lords[i]["rune_attached"][j].ToString()) == id) {
							lords[i]["rune_attached"][j] = 0L;
						}
					}
				}
			};
			handlers["player/field/lord/read"] = (req, rep) => {
				JsonData lord = Find(state.Player["player"]["lord"], "master_field_object_id", Json.Long(req, "master_field_object_id"));
				if (lord != null) {
					lord["new_lord"] = false;
				}
			};
			handlers["player/field/rune/expand"] = (req, rep) => {
				JsonData level = Find(state.MasterTable(2, "master_field_object_level"), "id", Json.Long(req, "master_field_object_level_id"));
				if (level != null) {
					state.Player["player"]["rune_expand"] = Json.Long(level, "field_object_level");
				}
			};
			handlers["player/field/rune/sell"] = (req, rep) => {
				JsonData ids = Json.Get(req, "player_rune_ids");
				for (int i = 0; ids != null && i < ids.Count; i++) {
					JsonData runes = state.Player["player"]["rune"];
					JsonData kept = Json.Array();
					for (int j = 0; j < runes.Count; j++) {
						if (Json.Long(runes[j], "player_rune_id") != long.Parse(ids[i].ToString())) {
							kept.Add(runes[j]);
						}
					}
					state.Player["player"]["rune"] = kept;
				}
			};
			Action<JsonData, JsonData, bool> favorite = (req, rep, on) => {
				JsonData ids = Json.Get(req, "player_rune_ids");
				for (int i = 0; ids != null && i < ids.Count; i++) {
					JsonData rune = Find(state.Player["player"]["rune"], "player_rune_id", long.Parse(ids[i].ToString()));
					if (rune != null) {
						rune["favorite"] = on;
					}
				}
			};
			handlers["player/field/rune/favorite/set"] = (req, rep) => favorite(req, rep, true);
			handlers["player/field/rune/favorite/unset"] = (req, rep) => favorite(req, rep, false);
			handlers["player/field/rune/read"] = (req, rep) => {
				JsonData rune = Find(state.Player["player"]["rune"], "player_rune_id", Json.Long(req, "player_rune_id"));
				if (rune != null) {
					rune["new_rune"] = false;
				}
			};
			handlers["player/field/object/trap/restore"] = (req, rep) => {
				JsonData ids = Json.Get(req, "field_layout_id_list");
				for (int i = 0; ids != null && i < ids.Count; i++) {
					JsonData trap = Find(state, ulong.Parse(ids[i].ToString()));
					if (trap != null) {
						trap["devastation"] = false;
					}
				}
			};
			// The destroyed flag is built again as the union flag, at level 1.
			handlers["player/field/unionflag/repair"] = (req, rep) => {
				JsonData flag = Find(Objects(state), "master_field_object_id", DestroyedUnionFlag);
				if (flag != null) {
					flag["master_field_object_id"] = UnionFlag;
					flag["field_object_level"] = 0;
					Start(state, flag, State.Building, Json.Long(req, "event_time", GameState.Now), 1);
				}
			};
			handlers["union/flag/add"] = (req, rep) => state.Player["player"]["union_flags_purchased"].Add(Json.Long(req, "master_field_object_id"));
			handlers["player/profile/shield/add"] = (req, rep) => rep["shield_expire_time"] = AddShield(state, (uint)Json.Long(req, "field_object_id"), Json.Long(req, "event_time", GameState.Now));
			handlers["player/field/military/barrack/train"] = (req, rep) => Train(state, req);
			handlers["player/field/object/treasure/layout/collect"] = (req, rep) => rep["treasure_queue"] = CollectTreasure(state);
			handlers["player/treasure/open"] = (req, rep) => {
				JsonData box = Find(state.Player["player"]["treasure_queue"], "id", Json.Long(req, "treasure_queue_id"));
				if (box != null) {
					box["status"] = 1;
				}
			};
		}

		/// <summary>
		/// The boxes on the map are taken off it; the queue gets the boxes' contents the data file
		/// keeps for them (player.json "treasure_boxes", drawn beforehand: this stand-in draws nothing).
		/// </summary>
		static JsonData CollectTreasure(GameState state)
		{
			JsonData objects = Objects(state);
			for (int i = objects.Count - 1; i >= 0; i--) {
				if (Json.Long(objects[i], "master_field_object_id") == 162000) {
					Remove(state, objects[i]);
				}
			}
			JsonData boxes = Json.Get(state.Player, "treasure_boxes"), queue = state.Player["player"]["treasure_queue"];
			for (int i = 0; boxes != null && i < boxes.Count; i++) {
				queue.Add(boxes[i]);
			}
			state.Player["treasure_boxes"] = Json.Array();
			return Json.Copy(queue);
		}

		/// <summary>Closing a box takes it off the queue and gives the player the rune of its stock prize.</summary>
		public static long CloseTreasure(GameState state, long queueId)
		{
			JsonData player = state.Player["player"], queue = player["treasure_queue"], kept = Json.Array();
			long id = (long)state.NextId++, stock = 0;
			for (int i = 0; i < queue.Count; i++) {
				if (Json.Long(queue[i], "id") == queueId) {
					stock = Json.Long(queue[i], "stock_prize_id");
				} else {
					kept.Add(queue[i]);
				}
			}
			player["treasure_queue"] = kept;
			JsonData prize = Find(state.MasterTable(3, "master_treasure_prize"), "id", stock);
			if (prize != null) {
				JsonData rune = Json.Object();
				rune["player_rune_id"] = id;
				rune["master_rune_id"] = Json.Long(prize, "master_field_lord_rune_id");
				rune["quantity"] = Json.Long(Find(state.MasterTable(2, "master_field_lord_rune"), "id", Json.Long(prize, "master_field_lord_rune_id")), "usage_count");
				rune["favorite"] = false;
				rune["new_rune"] = true;
				rune["player_present_id"] = 0;
				rune["present_index"] = 0;
				player["rune"].Add(rune);
			}
			return id;
		}

		/// <summary>The blacksmith's repair ended: done gives the rune all its uses back; the blacksmith is free.</summary>
		static void RuneRepaired(GameState state, JsonData blacksmith, bool done)
		{
			if (blacksmith == null) {
				return;
			}
			JsonData rune = Find(state.Player["player"]["rune"], "player_rune_id", Json.Long(blacksmith, "player_rune_id"));
			if (done && rune != null) {
				JsonData master = Find(state.MasterTable(2, "master_field_lord_rune"), "id", Json.Long(rune, "master_rune_id"));
				rune["quantity"] = (int)Json.Long(master, "usage_count", Json.Long(rune, "quantity"));
			}
			blacksmith["player_rune_id"] = 0;
			blacksmith["end_time"] = 0;
		}

		/// <summary>The training centre's level-up done: the soldier reaches its next level.</summary>
		static void SoldierLevelUp(GameState state)
		{
			JsonData player = state.Player["player"], info = Json.Get(player, "unit_upgrade_info");
			if (info == null) {
				return;
			}
			JsonData unit = Find(player["player_unit"], "master_field_object_id", Json.Long(info, "master_field_object_id"));
			if (unit != null) {
				unit["field_object_level"] = (int)Json.Long(info, "next_field_object_level");
			}
			((System.Collections.IDictionary)player).Remove("unit_upgrade_info");
		}

		static void LordLevelUp(GameState state, long lordId)
		{
			JsonData lord = Find(state.Player["player"]["lord"], "master_field_object_id", lordId);
			if (lord != null) {
				lord["field_object_level"] = (int)Json.Long(lord, "field_object_level") + 1;
			}
		}

		/// <summary>The barrack's snapshot: the client's materia and crystal, soldiers and that barrack's queue.</summary>
		static void Train(GameState state, JsonData request)
		{
			JsonData player = state.Player["player"];
			player["materia"] = Json.Long(request, "materia");
			player["crystal"] = Json.Long(request, "crystal");
			player["player_unit"] = Json.Copy(Json.Get(request, "soldier")) ?? Json.Array();
			JsonData queue = Json.Get(request, "produce_queue"), queues = Json.Array(), old = Json.Get(player, "produce_queue");
			for (int i = 0; old != null && i < old.Count; i++) {
				if (queue == null || Json.Long(old[i], "barrack_id") != Json.Long(queue, "barrack_id")) {
					queues.Add(old[i]);
				}
			}
			if (queue != null) {
				queues.Add(Json.Copy(queue));
			}
			player["produce_queue"] = queues;
		}

		/// <summary>
		/// The barracks' queues at that time, as the snapshot's first_finish_time schedules them (the client's
		/// ProduceQueue.Pop): a due head joins the player's soldiers and the next soldier starts then.
		/// </summary>
		public static void Produce(GameState state, long now)
		{
			JsonData queues = Json.Get(state.Player["player"], "produce_queue");
			for (int i = 0; queues != null && i < queues.Count; i++) {
				JsonData queue = queues[i], soldiers = queue["soldier"];
				while (soldiers.Count > 0 && Json.Long(queue, "first_finish_time") <= now) {
					Social.Move(state.Player["player"]["player_unit"], Json.Long(soldiers[0], "master_field_object_id"), 1, 1);
					soldiers[0]["quantity"] = Json.Long(soldiers[0], "quantity") - 1;
					if (Json.Long(soldiers[0], "quantity") <= 0) {
						((System.Collections.IList)soldiers).RemoveAt(0);
					}
					queue["first_finish_time"] = soldiers.Count == 0 ? long.MaxValue : Json.Long(queue, "first_finish_time") + UpgradeSeconds(state, (uint)Json.Long(soldiers[0], "master_field_object_id"), 1, "master_field_soldier_construction_level");
				}
			}
		}

		// MasterFieldObjectLevelUnlock.RequiredType.Shield
		const int ShieldUnlock = 6;

		/// <summary>Shield expiry: the later of now and the current expiry, plus the shield's available_time.</summary>
		public static long AddShield(GameState state, uint shieldId, long eventTime)
		{
			JsonData player = state.Player["player"];
			long seconds = 86400;
			JsonData row = Find(state.MasterTable(3, "master_shield"), "type_specific", shieldId);
			if (row != null) {
				seconds = Json.Long(row, "available_time", seconds);
			}
			long expire = Math.Max(eventTime, Json.Long(player, "shield_expire_time")) + seconds;
			player["shield_expire_time"] = expire;
			// The purchase, kept as the client's cool-down reads it: sold again at unlock_time, the
			// event time plus the shield's Shield (type 6) unlock rows of level 1.
			JsonData kept = Json.Array(), purchase = Json.Object();
			JsonData shields = Json.Get(player, "shield");
			for (int i = 0; shields != null && i < shields.Count; i++) {
				if (Json.Long(shields[i], "master_field_object_id") != shieldId) {
					kept.Add(shields[i]);
				}
			}
			long unlock = eventTime;
			JsonData level = null, levels = state.MasterTable(2, "master_field_object_level"), unlocks = state.MasterTable(3, "master_field_object_level_unlock");
			for (int i = 0; levels != null && i < levels.Count; i++) {
				if (Json.Long(levels[i], "master_field_object_id") == shieldId && Json.Long(levels[i], "field_object_level") == 1) {
					level = levels[i];
				}
			}
			for (int i = 0; level != null && unlocks != null && i < unlocks.Count; i++) {
				if (Json.Long(unlocks[i], "master_field_object_level_id") == Json.Long(level, "id") && Json.Long(unlocks[i], "type") == ShieldUnlock) {
					unlock += Json.Long(unlocks[i], "required");
				}
			}
			purchase["master_field_object_id"] = (long)shieldId;
			purchase["unlock_time"] = unlock;
			kept.Add(purchase);
			player["shield"] = kept;
			return expire;
		}

		/// <summary>
		/// The player's resources change by what the client reports its action changed (after less
		/// before), so that what the server credited meanwhile (a mission's reward) is kept.
		/// </summary>
		public static void StoreResources(JsonData player, JsonData request)
		{
			foreach (string resource in new string[] { "materia", "orb", "crystal" }) {
				JsonData values = request.ContainsKey(resource + "_after") ? request : Json.Get(request, "client_data");
				if (Json.Get(values, resource + "_after") != null) {
					player["player"][resource] = Json.Long(player["player"], resource) + Json.Long(values, resource + "_after") - Json.Long(values, resource + "_before", Json.Long(player["player"], resource));
				}
			}
		}

		/// <summary>The element of a list whose key member has the value, or null.</summary>
		static JsonData Find(JsonData list, string key, long value)
		{
			for (int i = 0; list != null && i < list.Count; i++) {
				if (Json.Long(list[i], key) == value) {
					return list[i];
				}
			}
			return null;
		}

		static JsonData Objects(GameState state)
		{
			return state.Player["map"]["objects"];
		}

		static JsonData Find(GameState state, ulong fieldLayoutId)
		{
			JsonData objects = Objects(state);
			for (int i = 0; i < objects.Count; i++) {
				if (Json.ULong(objects[i], "field_layout_id") == fieldLayoutId) {
					return objects[i];
				}
			}
			return null;
		}

		static void Remove(GameState state, JsonData o)
		{
			if (o == null) {
				return;
			}
			JsonData objects = Objects(state);
			JsonData kept = Json.Array();
			for (int i = 0; i < objects.Count; i++) {
				if (!ReferenceEquals(objects[i], o)) {
					kept.Add(objects[i]);
				}
			}
			state.Player["map"]["objects"] = kept;
		}

		static void Add(GameState state, JsonData request, JsonData reply)
		{
			ulong id = state.NextId++;
			JsonData o = Json.Object();
			o["field_layout_id"] = (long)id;
			o["x"] = (int)Json.Long(request, "x");
			o["y"] = (int)Json.Long(request, "y");
			o["master_field_object_id"] = Json.Long(request, "master_field_object_id");
			o["field_object_level"] = 0;
			o["state"] = (int)State.Idle;
			o["end_time"] = 0L;
			o["last_update_time"] = Json.Long(request, "event_time", GameState.Now);
			o["devastation"] = false;
			o["orb"] = 0;
			o["materia"] = 0;
			o["target_field_layout_id"] = 0;
			o["lord_master_field_object_id"] = 0;
			o["player_rune_id"] = 0;
			o["ammo"] = 0;
			Objects(state).Add(o);
			Start(state, o, State.Building, Json.Long(request, "event_time", GameState.Now), 1);
			reply["field_layout_id"] = (long)id;
		}

		/// <summary>A timer of the master's time_to_complete for the level reached; 0 s finishes at once.</summary>
		static void Start(GameState state, JsonData o, State s, long eventTime, int level)
		{
			long seconds = UpgradeSeconds(state, (uint)Json.Long(o, "master_field_object_id"), level);
			SetState(o, s, eventTime + seconds);
			if (seconds == 0 && s != State.Removing) {
				Finish(state, o);
			}
		}

		static void Finish(GameState state, JsonData o)
		{
			if (o == null) {
				return;
			}
			State s = (State)Json.Long(o, "state");
			if (s == State.Building) {
				o["field_object_level"] = Math.Max(1, (int)Json.Long(o, "field_object_level"));
			} else if (s == State.Upgrading) {
				o["field_object_level"] = (int)Json.Long(o, "field_object_level") + 1;
			} else if (s == State.Removing) {
				Remove(state, o);
				return;
			}
			SetState(o, State.Idle, 0);
		}

		static void SetState(JsonData o, State s, long endTime)
		{
			o["state"] = (int)s;
			o["end_time"] = endTime;
		}

		static long UpgradeSeconds(GameState state, uint masterFieldObjectId, int level, string table = "master_field_object_level_upgrade")
		{
			JsonData levels = state.MasterTable(2, "master_field_object_level");
			for (int i = 0; levels != null && i < levels.Count; i++) {
				JsonData row = levels[i];
				if (Json.Long(row, "master_field_object_id") == masterFieldObjectId && Json.Long(row, "field_object_level") == level) {
					JsonData upgrade = Find(state.MasterTable(3, table), "id", Json.Long(row, "id"));
					return Json.Long(upgrade, "time_to_complete");
				}
			}
			return 0;
		}
	}
}
