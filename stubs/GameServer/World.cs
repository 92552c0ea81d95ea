// Stands in for the game server's world map records: areas and stages opened, cleared and their clear effects shown.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// The player's world (player.world.map[].area[].field[]) as the client reads it. The client opens
	/// the next area or stage itself and tells it (read, unlock); a won battle clears a stage, then its
	/// area and map once all their stages and areas of the master tables are cleared.
	/// </summary>
	public static class World
	{
		// Player.World.Status
		const int Unlocked = 1, ClearedUnshown = 2, Cleared = 3;

		public static void Register(Dictionary<string, Action<JsonData, JsonData>> handlers, GameState state)
		{
			Action<JsonData, JsonData> openArea = (req, rep) => Area(state, Json.Long(req, "master_world_area_id"), true);
			handlers["player/world/area/read"] = openArea;
			handlers["player/world/area/unlock"] = openArea;
			handlers["player/world/field/read"] = (req, rep) => Field(state, Json.Long(req, "master_world_field_id"), true);
			handlers["player/world/area/displayed"] = (req, rep) => Shown(Area(state, Json.Long(req, "master_world_area_id"), false));
			handlers["player/world/field/displayed"] = (req, rep) => Shown(Field(state, Json.Long(req, "master_world_field_id"), false));
		}

		static void Shown(JsonData stage)
		{
			if (stage != null && Json.Long(stage, "status") == ClearedUnshown) {
				stage["status"] = Cleared;
			}
		}

		/// <summary>
		/// A stage won at 100 %: cleared (its clear effect not yet shown), its collected materia and orb
		/// grow by what the battle took up to the stage's stockpile; then its area and map when cleared.
		/// </summary>
		public static void Clear(GameState state, long fieldId, long materia, long orb)
		{
			JsonData field = Field(state, fieldId, true);
			if (field == null) {
				return;
			}
			MarkCleared(field);
			field["destruction_rate"] = 100;
			List<JsonData> stockpiles = Rows(state, "master_world_field_resource", "master_world_field_id", fieldId);
			long materiaTotal = 0, orbTotal = 0;
			foreach (JsonData row in stockpiles) {
				materiaTotal += Json.Long(row, "materia_stockpile");
				orbTotal += Json.Long(row, "orb_stockpile");
			}
			field["materia"] = (int)Math.Min(materiaTotal, Json.Long(field, "materia") + materia);
			field["orb"] = (int)Math.Min(orbTotal, Json.Long(field, "orb") + orb);
			long areaId = Json.Long(Row(state, "master_world_field", fieldId), "master_world_area_id");
			foreach (JsonData f in Rows(state, "master_world_field", "master_world_area_id", areaId)) {
				if (Json.Long(Field(state, Json.Long(f, "id"), false), "status") < ClearedUnshown) {
					return;
				}
			}
			MarkCleared(Area(state, areaId, true));
			long mapId = Json.Long(Row(state, "master_world_area", areaId), "master_world_map_id");
			foreach (JsonData a in Rows(state, "master_world_area", "master_world_map_id", mapId)) {
				if (Json.Long(Area(state, Json.Long(a, "id"), false), "status") < ClearedUnshown) {
					return;
				}
			}
			MarkCleared(Map(state, mapId, true));
		}

		static void MarkCleared(JsonData stage)
		{
			if (stage != null && Json.Long(stage, "status") < ClearedUnshown) {
				stage["status"] = ClearedUnshown;
			}
		}

		static JsonData Row(GameState state, string table, long id)
		{
			List<JsonData> rows = Rows(state, table, "id", id);
			return rows.Count > 0 ? rows[0] : null;
		}

		static List<JsonData> Rows(GameState state, string table, string key, long value)
		{
			List<JsonData> found = new List<JsonData>();
			JsonData rows = state.MasterTable(3, table);
			for (int i = 0; rows != null && i < rows.Count; i++) {
				if (Json.Long(rows[i], key) == value) {
					found.Add(rows[i]);
				}
			}
			return found;
		}

		/// <summary>The element of list whose key is id; add makes it (from the new element) when missing.</summary>
		static JsonData Find(JsonData list, string key, long id, JsonData added)
		{
			for (int i = 0; list != null && i < list.Count; i++) {
				if (Json.Long(list[i], key) == id) {
					return list[i];
				}
			}
			if (list == null || added == null) {
				return null;
			}
			added[key] = (int)id;
			added["status"] = Unlocked;
			added["is_new"] = false;
			list.Add(added);
			return added;
		}

		static JsonData Map(GameState state, long mapId, bool add)
		{
			JsonData map = Json.Object();
			map["area"] = Json.Array();
			return Find(state.Player["player"]["world"]["map"], "master_world_map_id", mapId, add ? map : null);
		}

		static JsonData Area(GameState state, long areaId, bool add)
		{
			JsonData master = Row(state, "master_world_area", areaId);
			JsonData map = master == null ? null : Map(state, Json.Long(master, "master_world_map_id"), add);
			JsonData area = Json.Object();
			area["field"] = Json.Array();
			return Find(Json.Get(map, "area"), "master_world_area_id", areaId, add ? area : null);
		}

		static JsonData Field(GameState state, long fieldId, bool add)
		{
			JsonData master = Row(state, "master_world_field", fieldId);
			JsonData area = master == null ? null : Area(state, Json.Long(master, "master_world_area_id"), add);
			JsonData field = Json.Object();
			field["destruction_rate"] = 0;
			field["orb"] = 0;
			field["materia"] = 0;
			field["collected_master_treasure_prize_ids"] = Json.Array();
			return Find(Json.Get(area, "field"), "master_world_field_id", fieldId, add ? field : null);
		}
	}
}
