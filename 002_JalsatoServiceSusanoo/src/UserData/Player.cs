/*
 * Holds the signed-in player's game state, parsed from one server JSON payload, and offers queries
 * and updates over it. The Player constructor reads that payload top to bottom and hands nested
 * sections to the static Load or Make methods of the nested types: lords, runes, units, world
 * progress, union, campaign and notifications. It also attaches produce queues to barracks found
 * on the Map it receives, and later reads that map for blacksmiths, gates and decorations. Most
 * lookups resolve master-table rows by id and throw ArgumentException or InvalidOperationException
 * when a row is missing. The GGL methods start asynchronous payment-library calls whose results
 * arrive in phase, code and error properties that callers poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using Jalsato.Service.Susanoo.Ui;
using Member = Jalsato.Service.Susanoo.ServerAPI.Union.Member;
using RequiredTrophy = Jalsato.Service.Susanoo.ServerAPI.Union.RequiredTrophy;
using TalkType = Jalsato.Service.Susanoo.ServerAPI.Union.TalkType;
using StyleType = Jalsato.Service.Susanoo.ServerAPI.Union.StyleType;
using QualifyType = Jalsato.Service.Susanoo.ServerAPI.Union.QualifyType;

namespace Jalsato.Service.Susanoo.UserData
{
	/// <summary>
	/// Mutable per-session player model. Lists such as new_item, lord_unlocked, lord and rune stay
	/// null when their JSON key is absent, so code that reaches them directly must allow for null
	/// wherever the accessor here does not check.
	/// </summary>
	public class Player
	{
		//
    // Constants
    //
        private const int DESTRUCTION_LEVEL_OFFSET_FOR_UI = 1; // 0から始まるインデックスを1から始めたいので
        /// <summary>
        /// Master field object id of the rune case. Each of its levels from 1 up to runeExpandLevel
        /// adds rune capacity through MasterExchange.GetRuneExpandNum, and its maximum level bounds
        /// runeExpandLevel in GetMaximumNumberOfRunes and IsRuneCaseMaximumLevel.
        /// </summary>
        private const uint RUNE_CASE_FIELD_OBJECT_ID = 900800;
    
		/// <summary>
		/// These flags are static, so every Player instance shares them, and they keep their values
		/// when a new Player is built from a fresh payload.
		/// </summary>
		public static bool CheckedPopup = false;
		public static bool CheckedInvadedLog = false;

		/// <summary>
		/// Set only when the payload has unit_upgrade_info, or later by SetUnitUpgradeInfo;
		/// otherwise it stays null.
		/// </summary>
		public UnitUpgradeInfo unit_upgrade_info;
		/// <summary>
		/// Ids flagged as new. AddNewItem keeps the list free of duplicates. It stays null until
		/// the payload supplies new_item or AddNewItem or CheckedNewItem creates it.
		/// </summary>
		public List<uint> new_item;
		public List<uint> lord_unlocked;
		/// <summary>
		/// Id of a lord whose release effect is still pending. ShowLordReleaseEffect sets it to 0,
		/// so 0 means there is nothing to show.
		/// </summary>
		public uint lord_released;
		public List<Lord> lord;
		public List<Rune> rune;
		/// <summary>
		/// After construction this list holds one entry for every type in
		/// MasterFieldObject.GetPlayerSoldierList(). Types missing from the payload are added with
		/// quantity 0.
		/// </summary>
		public List<Unit> player_unit;
		public List<Unit> union_unit;
		public Shield shield;
		public Queue<TreasureQueue> treasureQueue;
		public World world;
		public List<Present> present;
		public bool hasMorePresent;
		/// <summary>
		/// Built in the constructor from the mission section with only mission_complete_total
		/// filled. It stays null when the payload has no mission key.
		/// </summary>
		public NotificationBadge notification_badge;
		/// <summary>
		/// Rebuilt by LoadSoldierMissionParameters. It holds only parameters whose master
		/// evaluation id is 16 or 23.
		/// </summary>
		public List<ServerAPI.Mission.Parameter> soldier_mission_parameters;
		public List<Notification> notification;
		/// <summary>
		/// Null when the payload has no union object, because Union.Load returns null for null
		/// input.
		/// </summary>
		public Union union;
		/// <summary>
		/// Never null after construction, though it may be empty. IsUnionFlagAlreadyPurchased
		/// relies on this and does no null check.
		/// </summary>
		public List<uint> union_flags_purchased;
		public List<UnionNotification> union_notification;
		public Campaign campaign;
		/// <summary>
		/// Current rune case level read from rune_expand. 0 means no expansion level is counted, so
		/// GetMaximumNumberOfRunes returns only the blacksmith-based part.
		/// </summary>
		public ushort runeExpandLevel;
		public Tutorial tutorial;
		/// <summary>
		/// The player's own base map, kept for the lifetime of this object. It is used to attach
		/// produce queues to barracks, count blacksmiths for rune capacity, walk gates when
		/// deploying soldiers and find placed decorations.
		/// </summary>
		private readonly Map map;

		/// <summary>
		/// Parses the payload in a fixed order. The explicit JsonData casts throw when a required
		/// key is missing or holds another JSON type. Master tables must already be loaded, because
		/// Lord, Unit, Rune and the world types resolve master rows while parsing and throw when a
		/// row is absent.
		/// </summary>
		public Player(JsonData data, Map map)
		{
			this.map = map;
			player_id = (ulong)data["player_id"];
			player_name = (string)data["player_name"];
			materia = new Materia();
			// Currency values arrive as unsigned JSON numbers. Convert.ToInt64 throws
			// OverflowException for a value above long.MaxValue rather than wrapping it to a
			// negative amount.
			materia.SetInitialValue(Convert.ToInt64((ulong)data["materia"]));
			orb = new Orb();
			orb.SetInitialValue(Convert.ToInt64((ulong)data["orb"]));
			crystal = new Crystal();
			crystal.SetInitialValue(Convert.ToInt64((ulong)data["crystal"]));
			trophy = (ushort)data["trophy"];
			personal_league_id = (uint)data["personal_league_id"];
			last_personal_league_id = (uint)data["last_personal_league_id"];
			runeExpandLevel = (ushort)data["rune_expand"];
			union_id = (uint)data["union_id"];

			// Only the mission total is known at this point, so the present, union and announce
			// badge counts start at 0.
			if (data["mission"] != null)
			{
				notification_badge = new NotificationBadge(0, 0, 0, (uint)data["mission"]["mission_complete_total"]);
				LoadSoldierMissionParameters(data["mission"]["soldier_progress"]);
			}

			if (data["unit_upgrade_info"] != null)
			{
				var upgradeData = data["unit_upgrade_info"];
				unit_upgrade_info = new UnitUpgradeInfo(
					(uint)upgradeData["master_field_object_id"],
					(ushort)upgradeData["next_field_object_level"],
					(long)upgradeData["end_time"]
					);
			}

			if (data["new_item"] != null)
			{
				new_item = new List<uint>();
				for (int i = 0; i < data["new_item"].Count; i++)
				{
					// Goes through AddNewItem, so a duplicate id in the payload is stored once.
					// The shop badge callback fires only if AnimalMain's UserData and its handler
					// already exist.
					AddNewItem((uint)data["new_item"][i]);
				}
			}

			if (data["lord_unlocked"] != null)
			{
				lord_unlocked = new List<uint>();
				for (int i = 0; i < data["lord_unlocked"].Count; i++)
				{
					lord_unlocked.Add((uint)data["lord_unlocked"][i]);
				}
			}
			// Read unconditionally, so every payload must carry lord_released even when no lord is
			// waiting for its effect.
			lord_released = (uint)data["lord_released"];

			lord = Lord.Load(data);
			rune = Rune.Load(data);

			player_unit = new List<Unit>();
			// An entry without a quantity counts as one unit. accumulation has no fallback and
			// must be present.
			for (int i = 0; i < data["player_unit"].Count; i++)
			{
				JsonData unitData = data["player_unit"][i];
				ushort quantity;
				if (unitData["quantity"] == null)
				{
					quantity = 1;
				}
				else
				{
					quantity = (ushort)unitData["quantity"];
				}
				var unit = new Unit(
					(uint)unitData["master_field_object_id"],
					(ushort)unitData["field_object_level"],
					quantity,
					(int)unitData["accumulation"],
					false
					);
				player_unit.Add(unit);
			}

			// Adds any player soldier type the server did not send, with quantity 0 and level 1,
			// so FindPlayerSoldier and IncreaseUnitQuantity find every type. GetUnitInfo and the
			// ProduceQueue built from units both skip these zero entries.
			foreach (MasterFieldObject.Element master in MasterFieldObject.GetPlayerSoldierList())
			{
				var soldierMaster = master;
				Unit unit = player_unit.Find(u => u.master_field_object_id == soldierMaster.Id);
				if (unit == null)
				{
					player_unit.Add(new Unit(soldierMaster.Id, 1, 0, 0, false));
				}
			}

			// The list must exist before AddUnionUnits runs, because that method appends to it and
			// returns early on null data, leaving the list empty but non-null.
			union_unit = new List<Unit>();
			AddUnionUnits(data["union_unit"]);

			shield = Shield.Load(data);

			// Produce queues are stored on the barracks, not on Player. A barrack_id that matches
			// no barrack on the map is logged as a warning and its queue is dropped.
			if (data["produce_queue"] != null && data["produce_queue"].Count > 0)
			{
				for (int i = 0; i < data["produce_queue"].Count; i++)
				{
					JsonData queueData = data["produce_queue"][i];
					ulong layoutId = (ulong)queueData["barrack_id"];
					// The as cast yields null for an object that is not a Map.Barrack, and that
					// case takes the warning path.
					Map.Barrack barrack = map.FindByFieldLayoutId(layoutId) as Map.Barrack;
					if (barrack == null)
					{
						ErrorEngine.LogWarning("no barrack in map. layout_id=" + layoutId);
					}
					else
					{
						barrack.SetProduceQueue(new ProduceQueue(queueData));
					}
				}
			}

			treasureQueue = TreasureQueue.Load(data);

			// World.Load runs only when the key is present, so world stays null otherwise.
			if (data["world"] != null)
			{
				world = World.Load(data);
			}

			union = Union.Load(data["union"]);

			// Always created, even without the key, which keeps flag lookups free of null checks.
			union_flags_purchased = new List<uint>();
			if (data["union_flags_purchased"] != null)
			{
				for (int i = 0; i < data["union_flags_purchased"].Count; i++)
				{
					union_flags_purchased.Add((uint)data["union_flags_purchased"][i]);
				}
			}

			campaign = Campaign.Load(data);

			// Tutorial stays null when the payload has no tutorial section.
			if (data["tutorial"] != null)
			{
				tutorial = Tutorial.Load(data["tutorial"]);
			}
		}

		/// <summary>
		/// These identity, currency and league properties are written only by the constructor and
		/// the Set and Reset methods below.
		/// </summary>
		public ulong player_id { get; private set; }
		public string player_name { get; private set; }
		public Materia materia { get; private set; }
		public Orb orb { get; private set; }
		public Crystal crystal { get; private set; }
		public ushort trophy { get; private set; }
		public uint personal_league_id { get; private set; }
		public uint last_personal_league_id { get; private set; }
		public uint union_id { get; private set; }

		/// <summary>
		/// Rebuilds soldier_mission_parameters from the soldier_progress array. It walks each
		/// mission's parameter list and keeps only parameters whose master evaluation id is 16 or
		/// 23. Null input leaves an empty list, not null. An unknown master_mission_parameter_id
		/// throws before later entries are read, which leaves the list partly filled.
		/// </summary>
		public void LoadSoldierMissionParameters(JsonData missions)
		{
			soldier_mission_parameters = new List<ServerAPI.Mission.Parameter>();
			if (missions == null)
			{
				return;
			}

			for (int i = 0; i < missions.Count; i++)
			{
				JsonData parameters = missions[i]["parameter"];
				for (int j = 0; j < parameters.Count; j++)
				{
					var masterParameter = MasterMissionParameter.Get((uint)parameters[j]["master_mission_parameter_id"]);
					if (masterParameter == null)
					{
						throw new InvalidOperationException("No MasterMissionParameter found for id " + parameters[j]["master_mission_parameter_id"]);
					}
					// Parameters of other evaluation kinds are skipped after their master row is
					// checked, so an unknown id still throws even for a parameter that would not
					// be stored.
					if (masterParameter.MasterMissionEvaluationId != 16 && masterParameter.MasterMissionEvaluationId != 23)
					{
						continue;
					}

					var parameter = new ServerAPI.Mission.Parameter();
					parameter.master_mission_parameter_id = (uint)parameters[j]["master_mission_parameter_id"];
					parameter.status = (ServerAPI.Mission.Status)(ushort)parameters[j]["status"];
					parameter.progress = (long)parameters[j]["progress"];
					parameter.requirement = (long)parameters[j]["requirement"];
					parameter.ValidateRequirement();
					soldier_mission_parameters.Add(parameter);
				}
			}
		}

		/// <summary>
		/// Appends to union_unit instead of replacing it, so calling this twice with the same data
		/// doubles the entries. A missing quantity becomes 1 through the null-coalescing fallback
		/// to a JsonData holding 1. accumulation is always 0 for union units.
		/// </summary>
		public void AddUnionUnits(JsonData unionUnits)
		{
			if (unionUnits == null)
			{
				return;
			}

			for (int i = 0; i < unionUnits.Count; i++)
			{
				JsonData unitData = unionUnits[i];
				var unit = new Unit(
					(uint)unitData["master_field_object_id"],
					(ushort)unitData["field_object_level"],
					(ushort)(unitData["quantity"] ?? (JsonData)1),
					0,
					false
					);
				union_unit.Add(unit);
			}
		}

		public void SetPlayerName(string playerName)
		{
			player_name = playerName;
		}

		/// <summary>
		/// Passes the value to the existing Materia object's Set method. The property itself is
		/// never reassigned after construction.
		/// </summary>
		public void SetMateria(long materia)
		{
			this.materia.Set(materia);
		}

		public void SetOrb(long orb)
		{
			this.orb.Set(orb);
		}

		public void SetCrystal(long crystal)
		{
			this.crystal.Set(crystal);
		}

		/// <summary>
		/// Replaces the whole record. The level is narrowed to ushort, so it must lie between 0 and
		/// 65535.
		/// </summary>
		public void SetUnitUpgradeInfo(uint fieldObjectId, int level, long end_time)
		{
			unit_upgrade_info = new UnitUpgradeInfo(fieldObjectId, (ushort)level, end_time);
		}

		/// <summary>
		/// Uses the single-argument Lord constructor: level 1, flagged new, no skill tier, and rune
		/// slots padded for level 1. lord must be non-null, which holds only when the payload had a
		/// lord array.
		/// </summary>
		public void AddLord(uint masterFieldObjectId)
		{
			lord.Add(new Lord(masterFieldObjectId));
		}

		/// <summary>
		/// Returns null when the player does not own a lord with that master id.
		/// </summary>
		public Lord GetLord(uint masterFieldObjectId)
		{
			return lord.Find(l => l.master_field_object_id == masterFieldObjectId);
		}

		/// <summary>
		/// Removes every occurrence of the id. Unlike CheckedNewItem it does not create the list,
		/// so new_item must already exist. It also does not fire the shop count callback.
		/// </summary>
		public void RemoveItemFromNewItem(uint fieldObjectId)
		{
			new_item.RemoveAll(id => id == fieldObjectId);
		}

		public Rune GetRune(ulong playerRuneId)
		{
			return rune.Find(r => r.player_rune_id == playerRuneId);
		}

		/// <summary>
		/// Finds the rune created from one present slot, where present_index tells apart several
		/// runes from the same present. Returns null when nothing matches.
		/// </summary>
		public Rune GetRuneByPresentIdAndIndex(ulong presentId, int index)
		{
			foreach (var r in rune)
			{
				if (r.player_present_id == presentId && r.present_index == index)
				{
					return r;
				}
			}
			return null;
		}

		/// <summary>
		/// List.Find returns 0 when no slot matches. So an empty slot (RUNE_ID_NOT_EQUIPPED) never
		/// counts, and a playerRuneId of 0 always yields false.
		/// </summary>
		public bool IsRuneEquipped(ulong playerRuneId)
		{
			foreach (var l in lord)
			{
				ulong found = l.rune_attached.Find(r => r == playerRuneId);
				if (found != 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Capacity is the blacksmith-based base plus the expansion of every rune case level from 1
		/// up to the chosen level. With isNextLevel the level is one above runeExpandLevel, capped
		/// at the master maximum, to preview the next upgrade. For example, runeExpandLevel 2 with
		/// maximum 5 gives level 3 and sums the expand numbers of levels 1, 2 and 3. At
		/// runeExpandLevel 0 without a preview only the blacksmith part counts.
		/// </summary>
		public int GetMaximumNumberOfRunes(bool isNextLevel = false)
		{
			int blacksmithRunes = Converter.BlacksmithToRune(map.GetBlacksmithList().Count);
			ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(RUNE_CASE_FIELD_OBJECT_ID);
			int expandedRunes = 0;

			if (runeExpandLevel > 0 || isNextLevel)
			{
				ushort level;
				if (isNextLevel)
				{
					// The cap means that at maximum level the preview equals the current capacity
					// instead of asking for a level the master data lacks.
					level = (ushort)Math.Min((int)maxLevel, runeExpandLevel + 1);
				}
				else
				{
					level = Math.Min(maxLevel, runeExpandLevel);
				}

				if (level > maxLevel)
				{
					throw new InvalidOperationException("There is no MasterData(MasterFieldObjectLevelUpgrade). ID:" + (RUNE_CASE_FIELD_OBJECT_ID + runeExpandLevel));
				}

				// Every level from 1 up to level contributes its own expand number. A
				// runeExpandLevel above the master maximum is clamped here as well.
				for (int i = 1; i <= level; i++)
				{
					uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(RUNE_CASE_FIELD_OBJECT_ID, (ushort)i);
					expandedRunes += MasterExchange.GetRuneExpandNum(levelId);
				}
			}

			return blacksmithRunes + expandedRunes;
		}

		/// <summary>
		/// True when adding quantity runes keeps the count within the current capacity. For
		/// example, capacity 20 with 18 runes allows 2 more but not 3. The preview capacity is
		/// never used here, and rune must be non-null.
		/// </summary>
		public bool CanHaveMoreRune(int quantity)
		{
			return GetMaximumNumberOfRunes(false) >= rune.Count + quantity;
		}

		/// <summary>
		/// Tolerates a null list and reports false.
		/// </summary>
		public bool IsNewItem(uint fieldObjectId)
		{
			return new_item != null && new_item.Contains(fieldObjectId);
		}

		/// <summary>
		/// Creates the list if it is absent, then removes only the first occurrence. That is enough
		/// because AddNewItem never adds a duplicate. Unlike AddNewItem, it does not notify the
		/// shop count callback.
		/// </summary>
		public void CheckedNewItem(uint fieldObjectId)
		{
			if (new_item == null)
			{
				new_item = new List<uint>();
			}
			new_item.Remove(fieldObjectId);
		}

		/// <summary>
		/// Adds an id once and reports the new list size to shopNewNumberChange. A duplicate
		/// returns before the callback. The callback is also skipped while AnimalMain's UserData or
		/// the handler is not yet set.
		/// </summary>
		public void AddNewItem(uint fieldObjectId)
		{
			if (new_item == null)
			{
				new_item = new List<uint>();
			}
			if (new_item.Contains(fieldObjectId))
			{
				return;
			}
			new_item.Add(fieldObjectId);

			if (AnimalMain.Instance.UserData == null)
			{
				return;
			}
			if (AnimalMain.Instance.UserData.shopNewNumberChange == null)
			{
				return;
			}
			AnimalMain.Instance.UserData.shopNewNumberChange.Invoke(new_item.Count);
		}

		/// <summary>
		/// Tolerates a null list and reports false.
		/// </summary>
		public bool IsLordUnlocked(uint fieldObjectId)
		{
			return lord_unlocked != null && lord_unlocked.Contains(fieldObjectId);
		}

		public bool IsLordAlreadyPurchased(uint fieldObjectId)
		{
			return lord != null && lord.FindIndex(l => l.master_field_object_id == fieldObjectId) != -1;
		}

		/// <summary>
		/// Returns 0 when no release effect is pending.
		/// </summary>
		public uint GetReleasedLordId()
		{
			return lord_released;
		}

		/// <summary>
		/// Clears the pending id so GetReleasedLordId returns 0 afterwards. It plays no effect
		/// itself.
		/// </summary>
		public void ShowLordReleaseEffect()
		{
			lord_released = 0;
		}

		/// <summary>
		/// Looks only at objects placed on this map for a decoration with the given master id, so
		/// purchase is inferred from placement.
		/// </summary>
		public bool IsStatueAlreadyPurchased(uint fieldObjectId)
		{
			foreach (Map.MapObject mapObject in map.objects)
			{
				if (mapObject.IsDecorationObject() && mapObject.master_field_object_id == fieldObjectId)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsUnionFlagAlreadyPurchased(uint unionFlagId)
		{
			return union_flags_purchased.Contains(unionFlagId);
		}

		/// <summary>
		/// Ignores an id that is already present, so the list never holds duplicates.
		/// </summary>
		public void AddUnionFlag(uint unionFlagId)
		{
			if (IsUnionFlagAlreadyPurchased(unionFlagId))
			{
				return;
			}
			union_flags_purchased.Add(unionFlagId);
		}

		public ListEx<BuildingDetailUnitData> GetUnitInfo()
		{
			return GetUnitInfo(player_unit);
		}

		public ListEx<BuildingDetailUnitData> GetUnionUnitInfo()
		{
			return GetUnitInfo(union_unit);
		}

		/// <summary>
		/// Builds UI rows for units with a positive quantity, leaving out zero entries such as the
		/// soldier types the constructor fills in. A null source returns null. A unit whose master
		/// row is missing throws even at quantity 0, because the lookup comes before the quantity
		/// check.
		/// </summary>
		private ListEx<BuildingDetailUnitData> GetUnitInfo(List<Unit> source)
		{
			if (source == null)
			{
				return null;
			}

			var result = new ListEx<BuildingDetailUnitData>();
			foreach (var unit in source)
			{
				var master = MasterFieldObject.Get(unit.master_field_object_id);
				if (master == null)
				{
					throw new ArgumentException("invalid id " + unit.master_field_object_id);
				}
				if (unit.quantity > 0)
				{
					var unitData = new BuildingDetailUnitData(master.NameLwf, unit.field_object_level, unit.quantity, unit.master_field_object_id, false);
					result.Add(unitData);
				}
			}
			return result;
		}

		/// <summary>
		/// Sums master Value times quantity. For example, two units of value 3 and one of value 5
		/// give 11. Unlike GetTotalUnitCost, it accepts any list and does not check for a missing
		/// master row.
		/// </summary>
		public uint CountUnitsCostSum(List<Unit> source)
		{
			uint sum = 0;
			foreach (var unit in source)
			{
				var master = MasterFieldObject.Get(unit.master_field_object_id);
				sum += (uint)(master.Value * unit.quantity);
			}
			return sum;
		}

		/// <summary>
		/// Increments only the first matching unit, raising both quantity and accumulation by one.
		/// An id not found in player_unit is ignored silently.
		/// </summary>
		public void IncreaseUnitQuantity(uint masterFieldObjectId)
		{
			foreach (var unit in player_unit)
			{
				if (unit.master_field_object_id == masterFieldObjectId)
				{
					unit.Increment();
					return;
				}
			}
		}

		/// <summary>
		/// Places every owned soldier at the map's gates, filling them in gate-list order up to
		/// each gate's available value, and registers each placed soldier with the building engine
		/// at that gate's position.
		/// </summary>
		public void DeploySoldier(BuildingEngine buildingEngine)
		{
			// The queue lists player_unit types with a positive quantity, in list order, each with
			// its master value.
			var queue = new ProduceQueue(player_unit);
			List<Map.Gate> gates = map.GetGateList();
			int availableValue = 0;

			// Capacity carries over between gates: availableValue is never reset, so room one gate
			// cannot use is added to the next. With two gates of capacity 10 and five soldiers of
			// value 3, the first gate takes three and keeps 1 spare; the second starts at 11 and
			// takes the remaining two.
			foreach (var gate in gates)
			{
				// Each visited gate is reset before soldiers are added, including a gate that ends
				// up receiving none. Gates after the point where the queue empties are not
				// visited.
				gate.Reset();
				availableValue += gate.AvailableValue;
				var position = new Vector3((float)gate.x, (float)gate.y, 0f);

				while (!queue.IsEmpty)
				{
					// Stops at the first soldier that does not fit. Cheaper soldiers behind it in
					// the queue are not tried on this gate.
					if (queue.PeekValue > availableValue)
					{
						break;
					}
					availableValue -= queue.PeekValue;
					// Pop returns the head id and lowers its count. The time argument only moves
					// the queue's finish time, which is not used here.
					uint soldierId = queue.Pop(0);
					gate.AddSoldier(soldierId);
					// The id comes from player_unit, so the lookup finds the unit whose level is
					// passed on for the placed soldier.
					Unit unit = FindPlayerSoldier(soldierId);
					buildingEngine.AddBuildingSoldier(soldierId, unit.field_object_level, ref position, gate.id);
				}

				if (queue.IsEmpty)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Throws when the present list was never loaded, but returns null when the list exists and
		/// no present has that id.
		/// </summary>
		public Present GetPresentById(ulong presentId)
		{
			if (present == null)
			{
				throw new InvalidOperationException("No present information to receive");
			}
			return present.Find(p => p.player_present_id == presentId);
		}

		/// <summary>
		/// Throws both when the list was never loaded and when no present has the id, so callers
		/// cannot tell the two cases apart by exception type.
		/// </summary>
		public void RemovePresent(ulong presentId)
		{
			if (present == null)
			{
				throw new InvalidOperationException("No present information to receive");
			}
			Present target = present.Find(p => p.player_present_id == presentId);
			if (target == null)
			{
				throw new InvalidOperationException("No present information to receive");
			}
			present.Remove(target);
		}

		/// <summary>
		/// True while the current and last league ids differ. After ResetLastPersonalLeague they
		/// are equal, and this stays false for the rest of this object's life.
		/// </summary>
		public bool IsLeaguechanged()
		{
			return personal_league_id != last_personal_league_id;
		}

		/// <summary>
		/// Marks the league change as seen.
		/// </summary>
		public void ResetLastPersonalLeague()
		{
			last_personal_league_id = personal_league_id;
		}

		/// <summary>
		/// Returns null when no notification has that id. union_notification must already be
		/// assigned.
		/// </summary>
		public UnionNotification GetUnionNotification(ulong unionNotificationId)
		{
			return union_notification.Find(u => u.playerNotificationUnionId == unionNotificationId);
		}

		/// <summary>
		/// Compares against the rune case's master maximum, so at true the preview from
		/// GetMaximumNumberOfRunes(true) equals the current capacity.
		/// </summary>
		public bool IsRuneCaseMaximumLevel()
		{
			ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(RUNE_CASE_FIELD_OBJECT_ID);
			return runeExpandLevel >= maxLevel;
		}

		/// <summary>
		/// Age state filled by GGLVerifyAge and GGLRegisterAge. ageGroup is 0 after a failed
		/// verification.
		/// </summary>
		public int ageGroup { get; private set; }
		public string ageBirthday { get; private set; }
		/// <summary>
		/// Each payment request has a phase, which is non-zero while in flight, a code, which is 0
		/// after success, and an error message, which is null after success.
		/// </summary>
		public int gglVerifyAgePhase { get; private set; }
		public int gglVerifyAgeCode { get; private set; }
		public string gglVerifyAgeError { get; private set; }
		public int gglRegisterAgePhase { get; private set; }
		public int gglRegisterAgeCode { get; private set; }
		public string gglRegisterAgeError { get; private set; }

		/// <summary>
		/// Starts an age query unless one is already pending, and returns at once. Results appear
		/// in the properties when a callback runs. Repeated calls while the phase is 1 are ignored.
		/// </summary>
		public void GGLVerifyAge()
		{
			if (gglVerifyAgePhase != 0)
			{
				return;
			}
			gglVerifyAgePhase = 1;

			QuaviNex.Payment.verifyAge(
				(QuaviNex.AgeVerification response) =>
				{
					gglVerifyAgeCode = 0;
					gglVerifyAgeError = null;
					ageGroup = response.getGroup();
					ageBirthday = response.getBirthday();
					// An empty birthday from the library is stored as null, so callers only need
					// to test for null.
					if (ageBirthday == string.Empty)
					{
						ageBirthday = null;
					}
					gglVerifyAgePhase = 0;
				},
				(int code, string error) =>
				{
					// A failure reported with code 0 is stored as int.MaxValue, which keeps a code
					// of 0 meaning success only.
					gglVerifyAgeCode = code == 0 ? int.MaxValue : code;
					gglVerifyAgeError = error;
					ageGroup = 0;
					ageBirthday = null;
					gglVerifyAgePhase = 0;
				});
		}

		/// <summary>
		/// Sends the age category and, for minors only, a birthday. On success ageGroup is set
		/// locally: 1 for a minor aged 15 or younger, 2 for an older minor, and 3 when isMinor is
		/// false. A failure leaves ageGroup and ageBirthday unchanged, unlike a failed
		/// verification.
		/// </summary>
		public void GGLRegisterAge(bool isMinor, int year, int month, int day)
		{
			if (gglRegisterAgePhase != 0)
			{
				return;
			}
			gglRegisterAgePhase = 1;

			string birthday = null;
			if (isMinor)
			{
				// Formats a four-digit year, two-digit month and two-digit day joined by hyphens.
				// GetDateTime reads this layout back by fixed positions.
				birthday = string.Format("{0:D4}-{1:D2}-{2:D2}", year, month, day);
			}

			QuaviNex.Payment.registerAge(isMinor, birthday,
				() =>
				{
					gglRegisterAgeCode = 0;
					gglRegisterAgeError = null;
					if (isMinor)
					{
						// The age comes from the same string that was sent, so the stored group
						// matches the registered birthday.
						int age = GetAge(birthday);
						ageGroup = (age <= 15) ? 1 : 2;
					}
					else
					{
						ageGroup = 3;
					}
					ageBirthday = birthday;
					gglRegisterAgePhase = 0;
				},
				(int code, string error) =>
				{
					gglRegisterAgeCode = code == 0 ? int.MaxValue : code;
					gglRegisterAgeError = error;
					gglRegisterAgePhase = 0;
				});
		}

		/// <summary>
		/// Counts whole years between the birthday and today's local date. One year is subtracted
		/// when this year's birthday is still ahead, so someone whose birthday falls later in the
		/// year than today is a year younger than the plain year difference.
		/// </summary>
		private int GetAge(string birthday)
		{
			DateTime birthDate = GetDateTime(birthday);
			DateTime today = DateTime.Today;
			int age = today.Year - birthDate.Year;
			if (today.Month < birthDate.Month || (today.Month == birthDate.Month && today.Day < birthDate.Day))
			{
				age--;
			}
			return age;
		}

		/// <summary>
		/// Reads year, month and day from positions 0 to 3, 5 to 6 and 8 to 9. The input must
		/// therefore follow the yyyy-MM-dd layout that GGLRegisterAge writes.
		/// </summary>
		private DateTime GetDateTime(string date)
		{
			int year = 0;
			int month = 0;
			int day = 0;
			try
			{
				year = int.Parse(date.Substring(0, 4));
				month = int.Parse(date.Substring(5, 2));
				day = int.Parse(date.Substring(8, 2));
			}
			catch (Exception)
			{
				year = 0;
				month = 0;
				day = 0;
			}
			return new DateTime(year, month, day);
		}

		/// <summary>
		/// crystalTotal is written by every successful balance query. Charge and free amounts go to
		/// the plain fields for a call with days -1 and to the Ex fields otherwise.
		/// </summary>
		public int crystalTotal { get; private set; }
		public int crystalCharge { get; private set; }
		public int crystalFree { get; private set; }
		public int crystalChargeEx { get; private set; }
		public int crystalFreeEx { get; private set; }
		public int gglQueryBalancePhase { get; private set; }
		public int gglQueryBalanceCode { get; private set; }
		public string gglQueryBalanceError { get; private set; }

		/// <summary>
		/// The phase doubles as a mode flag: 1 for the default call and 2 when a days value is
		/// passed. The success callback reads it to choose which pair of fields to fill, so
		/// GGLQueryBalance(30) fills crystalChargeEx and crystalFreeEx.
		/// </summary>
		public void GGLQueryBalance(int days = -1)
		{
			if (gglQueryBalancePhase != 0)
			{
				return;
			}
			gglQueryBalancePhase = (days == -1) ? 1 : 2;

			QuaviNex.Payment.queryBalance(
				(QuaviNex.Balance balance) =>
				{
					int charge = balance.getCharge();
					int free = balance.getFree();
					crystalTotal = balance.getTotal();
					// The phase is read before being cleared at the end of this callback. Clearing
					// it earlier would send every result to the Ex fields.
					if (gglQueryBalancePhase == 1)
					{
						crystalCharge = charge;
						crystalFree = free;
					}
					else
					{
						crystalChargeEx = charge;
						crystalFreeEx = free;
					}
					gglQueryBalanceCode = 0;
					gglQueryBalanceError = null;
					gglQueryBalancePhase = 0;
				},
				(int code, string error) =>
				{
					gglQueryBalanceCode = code == 0 ? int.MaxValue : code;
					gglQueryBalanceError = error;
					gglQueryBalancePhase = 0;
				},
				days);
		}

		/// <summary>
		/// Holds the last product list from a successful query, or an empty list after error 17202.
		/// </summary>
		public QuaviNex.ProductList productList { get; private set; }
		public int gglQueryProductListPhase { get; private set; }
		public int gglQueryProductListCode { get; private set; }
		public string gglQueryProductListError { get; private set; }

		/// <summary>
		/// Starts a product list query unless one is pending. The result arrives through
		/// productList and the phase, code and error properties.
		/// </summary>
		public void GGLQueryProductList()
		{
			if (gglQueryProductListPhase != 0)
			{
				return;
			}
			gglQueryProductListPhase = 1;

			QuaviNex.Payment.queryProductList(
				(QuaviNex.ProductList list) =>
				{
					productList = list;
					gglQueryProductListCode = 0;
					gglQueryProductListError = null;
					gglQueryProductListPhase = 0;
				},
				(int code, string error) =>
				{
					// Error 17202 is handled as success with an empty ProductList, after a red
					// toast and an error log. Callers polling the code then see 0 and an empty
					// list rather than a failure.
					if (code == 17202)
					{
						string errorMessage = "ERROR: Gamelib : Payment.queryProductList : " + code + " (" + error + ")";
						Toast.SharedInstance().PopupMessage(errorMessage, Color.red);
						ErrorEngine.LogError(errorMessage);
						productList = new QuaviNex.ProductList();
						gglQueryProductListCode = 0;
						gglQueryProductListError = null;
					}
					else
					{
						gglQueryProductListCode = code == 0 ? int.MaxValue : code;
						gglQueryProductListError = error;
					}
					gglQueryProductListPhase = 0;
				});
		}

		public QuaviNex.TransactionHistory transactionHistory { get; private set; }
		public int gglQueryTransactionHistoryPhase { get; private set; }
		public int gglQueryTransactionHistoryCode { get; private set; }
		public string gglQueryTransactionHistoryError { get; private set; }

		/// <summary>
		/// Runs restoreOrder first, then queries the history whether the restore succeeded or
		/// failed, so the restore's error is dropped. The phase stays 1 across both calls and is
		/// cleared only by the history callbacks.
		/// </summary>
		public void GGLQueryTransactionHistory()
		{
			if (gglQueryTransactionHistoryPhase != 0)
			{
				return;
			}
			gglQueryTransactionHistoryPhase = 1;

			QuaviNex.Payment.restoreOrder(
				() =>
				{
					GGLQueryTransactionHistoryInternal();
				},
				(int errorCode, string errorMessage) =>
				{
					GGLQueryTransactionHistoryInternal();
				});
		}

		/// <summary>
		/// Requests up to 100 entries starting at offset 0. It neither checks nor sets the phase
		/// itself and clears it to 0 when the history call finishes.
		/// </summary>
		public void GGLQueryTransactionHistoryInternal()
		{
			int limit = 100;
			QuaviNex.Payment.queryTransactionHistory(
				(QuaviNex.TransactionHistory history) =>
				{
					transactionHistory = history;
					gglQueryTransactionHistoryCode = 0;
					gglQueryTransactionHistoryError = null;
					gglQueryTransactionHistoryPhase = 0;
				},
				(int code, string error) =>
				{
					gglQueryTransactionHistoryCode = code == 0 ? int.MaxValue : code;
					gglQueryTransactionHistoryError = error;
					gglQueryTransactionHistoryPhase = 0;
				},
				0, limit);
		}

		/// <summary>
		/// Sums quantity times master Value over player_unit. Zero-quantity filler entries add
		/// nothing, but their master rows must exist.
		/// </summary>
		public uint GetTotalUnitCost()
		{
			uint total = 0;
			foreach (var unit in player_unit)
			{
				var master = MasterFieldObject.Get(unit.master_field_object_id);
				if (master == null)
				{
					throw new ArgumentException("invalid id " + unit.master_field_object_id);
				}
				total += (uint)(unit.quantity * master.Value);
			}
			return total;
		}

		/// <summary>
		/// Returns the first unit with that master id, or null. After construction every player
		/// soldier type has an entry.
		/// </summary>
		public Unit FindPlayerSoldier(uint masterFieldObjectId)
		{
			foreach (var unit in player_unit)
			{
				if (unit.master_field_object_id == masterFieldObjectId)
				{
					return unit;
				}
			}
			return null;
		}

        /// <summary>
        /// Unread counters behind the menu badges. Each Opened method clears one counter.
        /// </summary>
        public class NotificationBadge
        {
        	public NotificationBadge(uint presentCount, uint unionNotificationCount, uint announceNotificationCount, uint missionCompleteTotal)
        	{
        		present_count = presentCount;
        		union_notification_count = unionNotificationCount;
        		announce_notification_count = announceNotificationCount;
				mission_complete_total = missionCompleteTotal;
        	}
        	
        	public uint present_count     { get; set; }
            public uint union_notification_count { get; set; }
            public uint announce_notification_count { get; set; }
            public uint mission_complete_total { get; set; }
            
            /// <summary>
            /// Returns null for null input. All four counters are required otherwise.
            /// </summary>
            public static NotificationBadge Load(JsonData notificationData)
			{
				if (notificationData == null)
				{					
					return null;
				}
				var newNotificationBadge = new NotificationBadge(
					(uint)notificationData["present_count"],
					(uint)notificationData["union_notification_count"],
					(uint)notificationData["announce_notification_count"],
					(uint)notificationData["mission_complete_total"]
					);
				
				return newNotificationBadge;
			}
			
			/// <summary>
			/// Adds the present, union and announce counts but leaves out mission_complete_total.
			/// Convert.ToInt32 throws OverflowException if the sum exceeds int.MaxValue.
			/// </summary>
			public int Sum()
			{
				return Convert.ToInt32(present_count + union_notification_count + announce_notification_count);
			}
			
			public void OpenedNotification()
			{
				announce_notification_count = 0;
			}
			
			public void OpenedUnionNotification()
			{
				union_notification_count = 0;
			}
			
			public void OpenedPresent()
			{
				present_count = 0;
			}
			
			/// <summary>
			/// Widening to long lets a negative increment lower the total, so 5 plus -2 gives 3.
			/// </summary>
			public void AddMissionComplete(int increment)
			{
				mission_complete_total = (uint)((long)mission_complete_total + increment);
			}
        }
        
	/// <summary>
	/// Announcement entry parsed from JSON. Which text, link and height fields are filled depends
	/// on type.
	/// </summary>
	public class Notification
        {
            public ulong                              playerNotificationAnnounceId;
            public Player.Notification.Type           type;
            public string                             title;
            public string                             message;
            public string                             nameLwf;
            public string                             webviewUrl;
            public string                             imageUrl;
            public bool                               isChecked;
            /// <summary>
            /// Unix time in seconds. GetOpenDate splits it into the year, month and day fields
            /// below when Make runs.
            /// </summary>
            public long                               openedAt;
            // join invitation
            public uint                               masterWorldFieldId;
            public ulong                              lobbyId;
            public string                             host;
            public string                             hostPlayerName;
            public bool                               isQuestion;
            // inner use
            public int                                year;
            public int                                month;
            public int                                day;
            public Player.Notification.Height         height;
            
            private const string TYPE_TITLE_TEXT = "text";
			private const string TYPE_TITLE_ICON = "icon";
			private const string TYPE_TITLE_BANNER = "banner";
			private const string TYPE_YES_NO = "yesNo";
			private const string JALSATO_WEB_AD = "jalsatoWebAd";
			
			/// <summary>
			/// Values after Banner continue from 1, so Thumbnail is 2 and InviationToLobby is 7,
			/// and the web-ad member is fixed at 8. Make casts the JSON integer straight to this
			/// enum, and values without a case throw there.
			/// </summary>
			public enum Type
			{
				NotClassified = 0,
				Banner = 1,
				Thumbnail,
				ThumbnailWithoutLink,
				Text,
				TextWithoutLink,
				InviationToLobby,
				JalsatoWebAd = 8,
			}
			
			/// <summary>
			/// Height 0 means none was given, and GetSize then derives one from the message length.
			/// </summary>
			public enum Height
			{
				NotClassified = 0,
				Small = 1,
				Medium = 2,
				Large = 3,
			}
			
			/// <summary>
			/// Returns null for null input. A single entry with an unknown type throws and aborts
			/// the whole list.
			/// </summary>
			public static List<Player.Notification> Load(JsonData jsonData)
			{
				if (jsonData == null)
				{
					return null;
				}
				List<Player.Notification> notificationList = new List<Player.Notification>();
				
				for(int i = 0; i < jsonData.Count; ++i)
				{
					Player.Notification notification = Make(jsonData[i]);
					notificationList.Add(notification);
				}
				
				return notificationList;
			}
			
			/// <summary>
			/// Reads the common fields, then the type-specific ones. ReplaceComment runs after the
			/// switch because the lobby case needs masterWorldFieldId and hostPlayerName, and types
			/// without a message return from it at once. Type 0 and unknown types throw.
			/// </summary>
			public static Player.Notification Make(JsonData jsonData)
			{
				var notification = new Player.Notification();
				
				notification.playerNotificationAnnounceId = (ulong)jsonData["player_notification_announce_id"];
				notification.type = (Player.Notification.Type)(int)jsonData["type"];
				
				notification.isChecked = (bool)jsonData["checked"];
				notification.openedAt = (long)jsonData["opened_at"];
				
				switch (notification.type) {
				case Type.Banner:
					notification.nameLwf = (string)jsonData["name_lwf"];
					notification.webviewUrl = (string)jsonData["webview_url"];
					notification.height = (Player.Notification.Height)(int)jsonData["height"];
					break;
					
				case Type.Thumbnail:
					notification.title = (string)jsonData["title"];
					notification.message = (string)jsonData["message"];
					notification.nameLwf = (string)jsonData["name_lwf"];
					notification.webviewUrl = (string)jsonData["webview_url"];
					break;
					
				case Type.ThumbnailWithoutLink:
					notification.title = (string)jsonData["title"];
					notification.message = (string)jsonData["message"];
					notification.nameLwf = (string)jsonData["name_lwf"];
					break;
					
				case Type.Text:
					notification.title = (string)jsonData["title"];
					notification.message = (string)jsonData["message"];
					notification.webviewUrl = (string)jsonData["webview_url"];
					notification.height = (Player.Notification.Height)(int)jsonData["height"];
					break;

				case Type.TextWithoutLink:
					notification.title = (string)jsonData["title"];
					notification.message = (string)jsonData["message"];
					notification.height = (Player.Notification.Height)(int)jsonData["height"];
					break;
				
				case Type.InviationToLobby:
					// Lobby invitations take their title and message from fixed master text ids
					// instead of the payload. Their placeholders are filled later by
					// ReplaceComment.
					notification.message = MasterText.GetText(17900002);
					notification.title = MasterText.GetText(17900001);
					
					notification.masterWorldFieldId = (uint)jsonData["master_world_field_id"];
					notification.lobbyId = (ulong)jsonData["lobby_id"];
					notification.host = (string)jsonData["host"];
					notification.hostPlayerName = (string)jsonData["player_name"];
					break;
				
				case Type.JalsatoWebAd:
					notification.imageUrl  = (string)jsonData["image_url"];
					notification.webviewUrl  = (string)jsonData["webview_url"];
					notification.height = (Player.Notification.Height)(int)jsonData["height"];
					break;
				
				case Type.NotClassified:
					throw new InvalidOperationException("notification type not classified");

				default:
					throw new InvalidOperationException("notification type not classified");
				}
				
				// GetOpenDate throws for a negative opened_at, so such an entry is rejected after
				// its text has been built.
				notification.ReplaceComment();
				notification.GetOpenDate(out notification.year, out notification.month, out notification.day);
				
				return notification;
			}

			// 画像の url を返却
			public string GetImageUrl() {
				// Only the web-ad type carries an image URL, so every other type returns null.
				if (type != Type.JalsatoWebAd)
				{
					return null;
				}
				return imageUrl;
			}
			
			// 詳細通知がある Type であるかを返却
			public bool HasDetail()
			{
				// Only Thumbnail and Text have a detail view. InviationToLobby has no case and
				// also returns false.
				bool result = false;
				
				switch (type) {
				case Type.Thumbnail:
				case Type.Text:
					result = true;
					break;
				
				case Type.Banner:
				case Type.ThumbnailWithoutLink:
				case Type.TextWithoutLink:
				case Type.JalsatoWebAd:
					break;

				case Type.NotClassified:
					throw new InvalidOperationException("notification type not classified");
				}
				return result;
			}
			
			
			// type の文字列を返却
			public string GetTypeString()
			{
				// InviationToLobby maps to the yes/no layout. A type without a case returns null,
				// and NotClassified throws.
				string typeString = null;
				
				switch (type) {
				case Type.Banner:
					typeString = TYPE_TITLE_BANNER;
					break;
				
				case Type.Thumbnail:
				case Type.ThumbnailWithoutLink:
					typeString = TYPE_TITLE_ICON;
					break;
				
				case Type.Text:
				case Type.TextWithoutLink:
					typeString = TYPE_TITLE_TEXT;
					break;
				
				case Type.InviationToLobby:
					typeString = TYPE_YES_NO;
					break;
				
				case Type.JalsatoWebAd:
					typeString = JALSATO_WEB_AD;
					break;
				
				case Type.NotClassified:
					throw new InvalidOperationException("notification type not classified");
				}
				
				return typeString;
			}
			
			
			// height の値を返却
			public int GetSize()
			{
				// サムネイルはここで取得する必要はない
				if (type == Type.Thumbnail || type == Type.ThumbnailWithoutLink)
				{
					return Convert.ToInt32(Height.Medium);
				}
				
				// height に指定が無い場合は message 長さから求める
				if (height == 0)
				{
					// 90文字以上
					if (message.Length > 90)
					{
						// Lengths are counted in UTF-16 chars: 91 or more gives Large, 61 to 90
						// gives Medium, and 60 or fewer gives Small. A 75-character message is
						// Medium.
						return Convert.ToInt32(Height.Large);
					}
					// 60文字 以上
					else if (message.Length > 60)
					{
						return Convert.ToInt32(Height.Medium);
					}
					// 60文字 以下
					else
					{
						return Convert.ToInt32(Height.Small);
					}
				}
				
				// An explicit height from the payload wins over the length rule, so Large returns
				// 3 whatever the message length.
				return Convert.ToInt32(height);
			}
			
			/// <summary>
			/// Treats openedAt as seconds since the Unix epoch and takes the calendar date without
			/// any time-zone conversion. Negative values throw.
			/// </summary>
			private void GetOpenDate(out int numYear, out int numMonth, out int numDay)
			{
				if (this.openedAt < 0)
				{
					throw new ArgumentException("invalid unix time for opened at " + this.openedAt);
				}
				var unixTimeInMillis = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				unixTimeInMillis = unixTimeInMillis.AddSeconds(this.openedAt);
				
				numYear = unixTimeInMillis.Year;
				numMonth = unixTimeInMillis.Month;
				numDay = unixTimeInMillis.Day;
			}
			
			/// <summary>
			/// Fills placeholders in message in a fixed order: the player, league and union names
			/// first, then, for lobby invitations, the host and field names. That second step needs
			/// the field's master row and throws if it is missing.
			/// </summary>
			private void ReplaceComment()
			{
				if (this.message == null)
				{
					return;
				}

				this.message = MasterText.ReplacePlayerName(this.message);
				this.message = MasterText.ReplaceLeagueName(this.message);
				this.message = MasterText.ReplacePlayerUnionName(this.message);
				
				if (this.type == Type.InviationToLobby) {
					var masterWorldField = MasterWorldField.Get(masterWorldFieldId);
					if (masterWorldField == null)
					{
						throw new System.ArgumentException("invalid id " + masterWorldFieldId);
					}
					string fieldTitle = MasterText.GetText(masterWorldField.Name);
					this.message = MasterText.ReplaceHostName(this.message, this.hostPlayerName);
					this.message = MasterText.ReplaceFieldName(this.message, fieldTitle);
				}
			}
        }
        
        /// <summary>
        /// Pending unit upgrade: which object, the level it is moving to, and when it ends.
        /// </summary>
        public class UnitUpgradeInfo
        {
        	public UnitUpgradeInfo(uint master_field_object_id, ushort next_field_object_level, long end_time)
			{
				this.master_field_object_id = master_field_object_id;
				this.next_field_object_level = next_field_object_level;
				this.end_time = end_time;
			}

			public uint master_field_object_id { get; private set; }
			public ushort next_field_object_level { get; private set; }
			public long end_time { get; private set; }
		
			/// <summary>
			/// Derives the start by subtracting the upgrade duration from end_time, clamped so it
			/// never lies in the future. With end 1000 and duration 300 the start is 700; if the
			/// server time is 600, 600 is returned instead.
			/// </summary>
			public long GetStartTime()
			{
				var startTime = end_time - GetTimeToComplete();
				if (startTime > ServerTime.Instance.Now)
				{
					startTime = ServerTime.Instance.Now;
				}
				return startTime;
			}
			
			/// <summary>
			/// Uses the duration of the target level, next_field_object_level, not the current one.
			/// A missing upgrade row throws.
			/// </summary>
			public long GetTimeToComplete()
			{
				uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(master_field_object_id, next_field_object_level);
				var upgrade = MasterFieldObjectLevelUpgrade.Get(levelId);
				if (upgrade == null)
				{
					throw new ArgumentException("invalid id " + levelId);
				}
				return upgrade.TimeToComplete;
			}
        }
        
        /// <summary>
        /// Login and invite campaign data. Either part may be null.
        /// </summary>
        public class Campaign {
			public Login login;
			public Invite invite;
			
			public Campaign()
			{
			}

			/// <summary>
			/// Returns null when the payload has no campaign object. login and invite stay null
			/// when their sections are missing.
			/// </summary>
			public static Campaign Load(JsonData data)
			{
				if (data["campaign"] == null) {
					return null;
				}
				
				var campaign = new Campaign();
				
				// ログインキャンペーン
				if (data["campaign"]["login"] != null) {
					// The login section must contain meta.rewards. Every reward is parsed before
					// the meta so that Meta.Load receives the finished list.
					var rewardList = new ListEx<Campaign.Login.Meta.Reward>();
					for (int i = 0; i < data["campaign"]["login"]["meta"]["rewards"].Count; ++i)
					{
						var reward = Campaign.Login.Meta.Reward.Load(data["campaign"]["login"]["meta"]["rewards"][i]);
						rewardList.Add(reward);
					}
					
					var loginMetaData = Campaign.Login.Meta.Load(data["campaign"]["login"]["meta"], rewardList);
					// progress uses the reward shape, so it must carry login_sum, master_item_id,
					// type and quantity.
					var loginProgressData = Campaign.Login.Meta.Reward.Load(data["campaign"]["login"]["progress"]);
					var login = Login.Load(loginMetaData, loginProgressData);
					
					campaign.login = login;
				}
				
				// 招待キャンペーン
				if (data["campaign"]["invite"] != null) {
					campaign.invite = Invite.Load(data["campaign"]["invite"]);
				}
				
				return campaign;
			}
			
	        public class Login
	        {
				public Login.Meta meta;
				public Login.Meta.Reward progress;
		
				public Login(Login.Meta meta, Login.Meta.Reward progress)
				{
					this.meta = meta;
					this.progress = progress;
				}
				
				public static Campaign.Login Load(Meta metaData, Login.Meta.Reward progressData)
				{
					var login = new Login(metaData, progressData);
					return login;
				}
				
				public class Meta
				{
			        public ListEx<Reward> rewards;
			        
			        public Meta(int duration, string description, ListEx<Reward> rewards)
					{
						this.duration = duration;
						this.description = description;
						this.rewards = rewards;
					}
								        	
			        public int duration { get; private set; }
			        public string description { get; private set; }
					
					/// <summary>
					/// Checks that the reward list holds exactly duration entries; duration 7 needs
					/// 7 rewards.
					/// </summary>
					public bool IsCorrectFormat()
					{
						return duration == rewards.Count;
					}
					
					public static Meta Load(JsonData metaData, ListEx<Reward> rewardList)
					{
						var meta = new Meta(
							(int)metaData["duration"],
							(string)metaData["description"],
							rewardList
						);
						return meta;
					}
					
					public class Reward
				    {
				        public Reward(int login_sum, uint master_item_id, Data.RewardType type, int quantity)
						{
							this.login_sum = login_sum;
							this.master_item_id = master_item_id;
							this.type = type;
							this.quantity = quantity;
						}
						
				        public int login_sum { get; private set; }
				        public uint master_item_id { get; private set; }
				        public Data.RewardType type { get; private set; }
				        public int quantity { get; private set; }
						
						/// <summary>
						/// Only the three currency reward types have a name here. Any other type
						/// returns null.
						/// </summary>
						public string TypeToString()
						{
							switch (type) {
							case Data.RewardType.Materia: return "materia";
							case Data.RewardType.Orb: return "orb";
							case Data.RewardType.Crystal: return "crystal";
				            default: return null;
				            }
				        }
						
						public static Reward Load(JsonData rewardData)
						{
							var reward = new Reward(
								(int)rewardData["login_sum"],
								(uint)rewardData["master_item_id"],
								(Data.RewardType)(int)rewardData["type"],
								(int)rewardData["quantity"]
							);
							return reward;
						}
					}
				}
	        	
	        }
	
			public class Invite
	        {
	        	public Invite(string inviteCode, int inputTimes, string acceptedInviteCode, ulong acceptedInviteCodeOwner, string banner1, string banner2)
		        {
		        	this.invite_code = inviteCode;
		        	this.input_times = inputTimes;
		        	this.accepted_invite_code = acceptedInviteCode;
		        	this.accepted_invite_code_owner = acceptedInviteCodeOwner;
		        	this.banner_1 = banner1;
		        	this.banner_2 = banner2;
		        }
				
		        public string invite_code { get; private set; }
				public int input_times { get; private set; }
				public string accepted_invite_code { get; private set; }
				public ulong accepted_invite_code_owner { get; private set; }
				public string banner_1 { get; private set; }
				public string banner_2 { get; private set; }
				
		        /// <summary>
		        /// The banner names are not read from JSON; both are always "001".
		        /// </summary>
		        public static Invite Load(JsonData jsonData)
		        {
		        	return new Invite(
						(string)jsonData["invite_code"],
						(int)jsonData["input_times"],
						(string)jsonData["accepted_invite_code"],
						(ulong)jsonData["accepted_invite_code_owner"],
						"001", 
						"001"
		        	);
		        }
		        
		        public void SetAcceptedInviteCode(string inviteCode) {
					this.accepted_invite_code = inviteCode;
				}
		        
		        /// <summary>
		        /// Always 10, the MAX_INPUT_TIME constant below, compared against
		        /// GetCurrentInputTime.
		        /// </summary>
		        public int GetMaxInputTime() {
					return MAX_INPUT_TIME;
				}
		
				public int GetCurrentInputTime() {
					return this.input_times;
				}
		
		        public const int MAX_INPUT_TIME = 10;
	        }
        }

        /// <summary>
        /// An owned lord: its level, its rune slots, enhanced skills and recipes, plus the master
        /// rows for its current level.
        /// </summary>
        public class Lord
        {
			public List<Recipe> recipe;
			public MasterFieldLordLevel.Element master;
			public MasterFieldObjectLevelUpgrade.Element masterUpgrade;   
			/// <summary>
			/// One entry per rune slot. 0 marks an empty slot; any other value is a player rune id.
			/// </summary>
			public List<ulong> rune_attached = new List<ulong>();
			public List<uint> skill_enhanced = new List<uint>();

			/// <summary>
			/// Resolves master rows for the given level. Rune slots are not padded here, so Load
			/// and the single-argument constructor call InitializeRuneSlot themselves.
			/// </summary>
			public Lord(uint master_field_object_id, ushort field_object_level, bool new_lord, int opened_skill_tier)
			{
				this.master_field_object_id = master_field_object_id;
				this.field_object_level = field_object_level;
				this.new_lord = new_lord;
				this.opened_skill_tier = opened_skill_tier;
				
				SetMaster();
			}
			
			/// <summary>
			/// A freshly obtained lord: level 1, flagged new, no skill tier opened, and empty rune
			/// slots for level 1.
			/// </summary>
			public Lord(uint master_field_object_id) : this(master_field_object_id, 1, true, 0)
			{
				this.InitializeRuneSlot();
				this.SetMaster();
			}
			
			public uint master_field_object_id { get; private set; }
			public ushort field_object_level { get; private set; }
			public int map_object_id { get; private set; }
			public bool new_lord { get; private set; }
			public int opened_skill_tier { get; private set; }

			/// <summary>
			/// Pads rune_attached with zeros up to the slot count of the current level. It never
			/// removes entries, so after a level-up it only adds the new slots. Two existing
			/// entries with RuneSlotNum 3 gain one 0.
			/// </summary>
			private void InitializeRuneSlot()
			{
				// Rune用のスロットを用意する
				MasterFieldObjectLevel.Element levelElement = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(master_field_object_id, field_object_level);
				if (levelElement == null)
				{
					throw new ArgumentException("invalid id " + master_field_object_id);
				}
				var lordMaster = MasterFieldLordLevel.Get(levelElement.Id);
				if (lordMaster == null)
				{
					throw new ArgumentException("invalid id " + levelElement.Id);
				}
				for (int i = rune_attached.Count; i < lordMaster.RuneSlotNum; i++)
				{
					rune_attached.Add(0);
				}
			}

			/// <summary>
			/// Loads the lord-level and upgrade rows for the current level plus levelOffset,
			/// clamped to the master maximum. Level 9 with offset 1 and maximum 9 stays 9. A
			/// missing row throws ArgumentException.
			/// </summary>
			public void SetMaster(ushort levelOffset = 0)
			{
				var level = (ushort)(field_object_level + levelOffset);
				var max_level = MasterFieldObjectLevel.GetFieldObjectMaxLevel(master_field_object_id);
				if (level > max_level)
				{
					level = max_level;
				}
						
				uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(master_field_object_id, level);
				master = MasterFieldLordLevel.Get(levelId);
				if (master == null)
				{
					throw new ArgumentException("invalid id " + levelId);
				}
				masterUpgrade = MasterFieldObjectLevelUpgrade.Get(levelId);
				if (masterUpgrade == null)
				{
					throw new ArgumentException("invalid id " + levelId);
				}
			}
			
			/// <summary>
			/// Returns null when the payload has no lord array, which leaves Player.lord null.
			/// </summary>
			public static List<Player.Lord> Load(JsonData data)
			{
				if (data["lord"] == null) return null;
				List<Lord> lordList = new List<Player.Lord>();

				for (int i=0; i < data["lord"].Count; i++)
				{
					var lordData  = data["lord"][i];
					var lord = new Lord(
						(uint)lordData["master_field_object_id"],
						(ushort)lordData["field_object_level"],
						(bool)lordData["new_lord"],
						(int)lordData["opened_skill_tier"]
						);

					// Slots are padded before JSON values are written by index. The rune_attached
					// array may not be longer than the slot count of the lord's level, or the
					// indexer throws.
					lord.InitializeRuneSlot();
					
					#region rune
					// lord.rune_attached の JSON をパース
					if (lordData["rune_attached"] != null)
					{
						for (int j = 0; j < lordData["rune_attached"].Count; j++)
						{
							lord.rune_attached[j] = (uint)lordData["rune_attached"][j];
						}
					}
					#endregion
					
					#region skill_enhanced
					if (lordData["skill_enhanced"] != null)
					{
						for (int j = 0; j < lordData["skill_enhanced"].Count; j++)
						{
							lord.skill_enhanced.Add((uint)lordData["skill_enhanced"][j]);
						}
					}
					#endregion
					
					#region recipe			
					if (lordData["recipe"] != null)
					{
						lord.recipe = new List<Recipe>();
						for (int j = 0; j < lordData["recipe"].Count; j++)
						{
							var recipeData = lordData["recipe"][j];
							var recipe = new Recipe(
								(ulong)recipeData["player_recipe_id"],
								(uint)recipeData["master_recipe_id"],
								(ushort)recipeData["magic_point"]
								);
							lord.recipe.Add(recipe);
						}
					}
					#endregion

					lordList.Add(lord);
				}
				return lordList;
			}
			
			/// <summary>
			/// The level is raised first so that both the slot padding and the master rows use the
			/// new level.
			/// </summary>
			public void UpgradeLevel()
			{
				++field_object_level;
				InitializeRuneSlot();
				SetMaster();
			}
			
			public void SetMapObjectId(int mapObjectId)
			{
				this.map_object_id = mapObjectId;
			}
			
			/// <summary>
			/// Returns three strings, one per possible slot. A slot the level does not unlock is
			/// "no"; an unlocked slot holding 0 or lacking an entry is "empty"; anything else is
			/// "equip". A level of 0 means the current level. A level with 2 slots and
			/// rune_attached {5, 0} yields equip, empty, no.
			/// </summary>
			public ListEx<string> GetRunesState(ushort fieldObjectLevel = 0)
			{
				// fieldObjectLevelが指定されていない、もしくは０ならば、現在のLvを取得する
				if (fieldObjectLevel == 0)
				{
					fieldObjectLevel = field_object_level;
				}
				
				// ルーンソケットのランク条件を持っているマスタを取得
				MasterFieldObjectLevel.Element elementFieldObjectLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(master_field_object_id, fieldObjectLevel);
				MasterFieldLordSkillLevel.Element elementFieldLordSkillLevel = MasterFieldLordSkillLevel.Get(elementFieldObjectLevel.Id);
				MasterFieldLordLevel.Element elementFieldLordLevel = MasterFieldLordLevel.Get(elementFieldObjectLevel.Id);
				
				// 結果の初期化
				ListEx<string> result = new ListEx<string>() { "no", "no", "no"}; 
				
				// 順にrune_attachment_unlock_numランクを埋めていく
				int index;
				// RuneSlotNum comes from the level asked for, so a lower preview level marks
				// higher slots as "no" even when they hold runes.
				for (index = 0; index < elementFieldLordLevel.RuneSlotNum; index++)
				{
					// raneの数が足りていない場合は、emptyを入れて(ホントは足りたりしないはず。。。)
					if (index >= this.rune_attached.Count)
					{
						result[index] = "empty";
					}
					else
					{
						// 結果を入れていく
						ulong playerFieldLordRuneId = this.rune_attached[index];
						result[index] = (playerFieldLordRuneId == 0)?"empty":"equip";
					}
				}
				
				return result;
			}
			
			public void SetIsNew(bool new_state)
			{
				this.new_lord = new_state;
			}
			
			public bool IsNew()
			{
				return this.new_lord;
			}
			
			/// <summary>
			/// Find returns 0 when nothing matches, so an id of 0 is never reported as enhanced.
			/// </summary>
			public bool CheckEnhancedSkill(uint masterFieldLordSkillEffectId)
			{
				if (this.skill_enhanced == null)
					return false;

				return this.skill_enhanced.Find(id => id == masterFieldLordSkillEffectId) != 0;
			}
			
			/// <summary>
			/// Does not check for duplicates; adding an id twice stores it twice.
			/// </summary>
			public void AddEnhancedSkill(uint masterFieldLordSkillEffectId)
			{
				if (this.skill_enhanced == null)
					this.skill_enhanced = new List<uint>();

				this.skill_enhanced.Add(masterFieldLordSkillEffectId);
			}
			
			public void ClearEnhancedSkill()
			{
				if (this.skill_enhanced != null)
					this.skill_enhanced.Clear();
			}
			
			public void SetOpenedSkillTier(int openedSkillTier)
			{
				this.opened_skill_tier = openedSkillTier;
			}
			
			/// <summary>
			/// Same Find rule as CheckEnhancedSkill: an id of 0, meaning an empty slot, always
			/// gives false.
			/// </summary>
			public bool CheckEquipedRune(ulong playerFieldLordRuneId)
			{
				if (this.rune_attached == null)
					return false;

				return this.rune_attached.Find(id => id == playerFieldLordRuneId) != 0;
			}
			
			/// <summary>
			/// IsComplete always returns true, so this reports whether the lord has a recipe with
			/// that master id. recipe must be non-null.
			/// </summary>
			public bool IsCompleteRecipe(uint masterRecipeId)
			{
				var result = this.recipe.Find(i => i.master_recipe_id == masterRecipeId);
				if (result != null && result.IsComplete)
				{
					return true;
				}
				
				return false;
			}
			
						
			/// <summary>
			/// Recipe owned by a lord. Its ids and magic point are fixed at construction.
			/// </summary>
			public class Recipe
	        {
	        	public Recipe(ulong player_recipe_id, uint master_recipe_id, ushort magic_point)
		        {
		        	this.player_recipe_id = player_recipe_id;
		        	this.master_recipe_id = master_recipe_id;
		        	this.magic_point = magic_point;
		        }
		        
				public ulong player_recipe_id { get; private set; }
				public uint master_recipe_id { get; private set; }
				public ushort magic_point { get; private set; }
				
				public bool IsComplete
				{
					get {
						return true;
					}
				}
	        }
        }        

        /// <summary>
        /// First-in-first-out list of soldier types with counts. Only the head entry is in
        /// production, and first_finish_time is when its next unit finishes; long.MaxValue means
        /// nothing is in production.
        /// </summary>
        public class ProduceQueue
        {
			// Properies
			public List<Soldier> soldierList = new List<Soldier>();
			
			// 兵士の生産のキュー
			public ProduceQueue(JsonData data) {
				// The finish time comes from the server, and soldiers keep payload order.
				this.first_finish_time  = (long)data["first_finish_time"];
				if (data["soldier"] != null)
				{
					this.soldierList = new List<Soldier>();
					for (int i = 0; i < data["soldier"].Count; i++)
					{
						JsonData soldier = data["soldier"][i];	
						Soldier newSoldier = new Soldier((uint)soldier["master_field_object_id"], (byte)soldier["quantity"]);
						this.soldierList.Add(newSoldier);
					}
				}
				
			}
			
			// ほかの兵士をコピーするため
			public ProduceQueue()
			{
				// long.MaxValue marks an idle queue. Clone overwrites it with the source's value.
				first_finish_time = long.MaxValue;
			}
			
			/// <summary>
			/// Builds a deployment list from units. Zero-quantity units are skipped, and
			/// first_finish_time stays 0 because no production timing applies.
			/// </summary>
			public ProduceQueue(List<Unit> soldiers)
			{
				foreach (var soldier in soldiers) {
					if (soldier.quantity > 0) {
						this.soldierList.Add(new Soldier(soldier.master_field_object_id, soldier.quantity));
					}
				}
			}

			public long first_finish_time { get; private set; }
			public ulong virtual_field_layout_id { get; set; }

        	/// <summary>
        	/// Copies each Soldier so decrementing the clone leaves the original untouched. The
        	/// Soldier constructor looks its master data up again.
        	/// </summary>
        	public ProduceQueue Clone()
			{
				ProduceQueue queue = new ProduceQueue();
				queue.first_finish_time = this.first_finish_time;
				foreach (var elm in this.soldierList)
				{
					Soldier soldier = new Soldier(elm.master_field_object_id, elm.quantity);
					queue.soldierList.Add(soldier);
				}
				return queue;
			}

			// Methods
			public void Push(uint masterFieldObjectId, long now = 0)
			{
				Soldier soldier = FindSoldier(masterFieldObjectId);
				if (soldier == null)
				{
					soldier = new Soldier(masterFieldObjectId, 1);
					this.soldierList.Add(soldier);
					if (this.soldierList.Count == 1)
					{
						this.first_finish_time = soldier.timeToComplete + now;
					}
				}
				else
				{
					soldier.Increment();
				}
			}

			/// <summary>
			/// Removes one unit from the head and restarts the timer for whatever is now at the
			/// head: time plus its build time, or long.MaxValue when the queue empties. Head A with
			/// quantity 2 and build time 60, popped at 100, leaves A quantity 1 finishing at 160.
			/// An empty queue throws; TryPop is the non-throwing form.
			/// </summary>
			public uint Pop(long time)
			{
				if (this.soldierList.Count == 0)
				{
					throw new InvalidOperationException("no request");
				}

				var soldier = this.soldierList[0];
				soldier.Decrement();
				if (soldier.quantity == 0)
				{
					this.soldierList.RemoveAt(0);
				}

				if (this.soldierList.Count > 0)
				{
					var nextSoldier = this.soldierList[0];
					first_finish_time = time + nextSoldier.timeToComplete;
				}
				else
				{
					first_finish_time = long.MaxValue;
				}

				return soldier.master_field_object_id;
			}
			
			/// <summary>
			/// Moves an overdue finish time forward to time, so the head unit counts as finishing
			/// at that moment instead of in the past. An empty queue or a future finish time is
			/// left alone.
			/// </summary>
			public void Suspend(long time)
			{
				// 生産中で、かつ時間が戻ったときは補正する
				if (this.soldierList.Count > 0 && first_finish_time < time)
				{
					first_finish_time = time;
				}
			}

			public bool IsEmpty
			{
				get {
					return this.soldierList.Count == 0;
				}
			}
			
			/// <summary>
			/// Returns 0 for an empty queue, so it passes any capacity check of 0 or more.
			/// </summary>
			public int PeekValue
			{
				get {
					if (this.soldierList.Count == 0)
					{
						return 0;
					}
					return this.soldierList[0].value;
				}
			}
			
			public Soldier Peek {
				get
				{
					if (this.soldierList.Count == 0)
					{
						return null;
					}
					return soldierList[0];
				}
			}
			
			/// <summary>
			/// Returns false with id 0 instead of throwing when the queue is empty.
			/// </summary>
			public bool TryPop(long time, out uint masterFieldObjectId)
			{
				masterFieldObjectId = 0;
				if (this.soldierList.Count == 0)
				{
					return false;
				}
				masterFieldObjectId = Pop(time);
				return true;
			}
			
			/// <summary>
			/// Removes one unit of a type anywhere in the queue and returns false if the type is
			/// absent. Only when the head type is fully removed and other entries remain does the
			/// timer restart from now for the new head.
			/// </summary>
			public bool Cancel(uint masterFieldObjectId, long now)
			{
				Soldier s = FindSoldier(masterFieldObjectId);
				if (s == null) return false;

				s.Decrement();
				if (s.quantity == 0)
				{
					int index = this.soldierList.IndexOf(s);
					this.soldierList.Remove(s);
					if (index == 0 && this.soldierList.Count > 0)
					{
						Soldier nextSoldier = this.soldierList[0];
						first_finish_time = nextSoldier.timeToComplete + now;
					}
				}
				return true;
			}
			
			private Soldier FindSoldier(uint masterFieldObjectId)
			{
				foreach (var s in this.soldierList)
				{
					if (s.master_field_object_id == masterFieldObjectId)
					{
						return s;
					}
				}
				return null;
			}

			/// 生産完了までの秒数を取得
			public int GetTimeToComplete(long now, int valueLimit, out ListEx<BarrackSoldierMakeData> producedSoldierList)
			{
				// Walks the queue unit by unit and stops before the unit that would push the
				// summed value over valueLimit. The first unit adds the time left on the timer;
				// later units add their full build time. With the timer at now+30 and a head of
				// value 2, time 60 and quantity 2 under limit 3, the first unit gives 30 and total
				// 2, and the second would make 4, so 30 is returned.
				producedSoldierList = new ListEx<BarrackSoldierMakeData>();
				
				int time = 0;
				int total = 0;
				if (soldierList.Count > 0)
				{
					// A head that alone exceeds the limit returns 0 with an empty list. Otherwise
					// every type reached gets a row, possibly with numMake 0 for the type where
					// the limit was hit.
					if (soldierList[0].value > valueLimit)
					{
						return time;
					}
					
					for (int i = 0; i < soldierList.Count; ++i)
					{
						var soldier = soldierList[i];
						var uiSoldier = new BarrackSoldierMakeData(soldier.master_field_object_id, soldier.masterFieldObject.NameLwf, 0);
						producedSoldierList.Add(uiSoldier);
						
						for (int j = 0; j < soldier.quantity; ++j)
						{
							if (total + soldier.value > valueLimit)
							{
								return time;
							}
							
							if (i == 0 && j == 0)
							{
								time += Convert.ToInt32(this.first_finish_time - now);
							}
							else
							{
								time += soldier.timeToComplete; 
							}
							total += soldier.value;
							++uiSoldier.numMake;
						}
					}
				}
				return time;
			}
			
			/// <summary>
			/// Total value of every queued unit. A at value 2 times 3 plus B at value 5 times 1
			/// gives 11.
			/// </summary>
			public int Value {
				get {
					int sum = 0;
					for (int i = 0; i < soldierList.Count; i++)
					{
						var s = soldierList[i];
						sum += s.value * s.quantity;
					}
					return sum;
				}
			}
			
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("first_finish_time=" + first_finish_time + " ");
				foreach (var e in this.soldierList)
				{
					sb.Append("soldier: " + e + " ");
				}
				return sb.ToString();
			}

			// 兵士の項目
			public class Soldier
			{
				/// <summary>
				/// The build time is taken from the level-1 construction row whatever the player's
				/// soldier level, and the value from the object master.
				/// </summary>
				public Soldier(uint master_field_object_id, int quantity)
				{
					this.master_field_object_id = master_field_object_id;
					this.quantity = quantity;
					
					// マスタの情報は store しない（query）
					uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(master_field_object_id, 1);
					MasterFieldSoldierConstructionLevel.Element construction = MasterFieldSoldierConstructionLevel.Get(levelId);
					this.timeToComplete = construction.TimeToComplete;
					
					masterFieldObject = MasterFieldObject.Get(master_field_object_id);
					
					value = masterFieldObject.Value;
				}
				
				public uint master_field_object_id { get; private set; }
				public int quantity { get; private set; }
				public MasterFieldObject.Element masterFieldObject { get; private set; }
				public int value { get; private set; }
				public int timeToComplete { get; private set; }
				
				public void Decrement()
				{
					quantity--;
				}
				
				public void Increment()
				{
					quantity++;
				}
				
				public override string ToString()
				{
					return string.Format("master_field_object_id={0}, quantity={1}", master_field_object_id, quantity);
				}
			}
		}
		
		
        /// <summary>
        /// Soldier or lord entry with level, count and cumulative count, plus its master rows.
        /// </summary>
        public class Unit
        {
	        public Unit(uint master_field_object_id, int field_object_level, int quantity, int accumulation = 0, bool isLord = false)
	        {
	        	this.master_field_object_id = master_field_object_id;
	        	this.field_object_level = field_object_level;
	        	this.quantity = quantity;
		        this.accumulation = accumulation;
	        	this.isLord = isLord;
		        this.UpdateMaster();
	        }
	        
	        public uint master_field_object_id { get; private set; }
			public int field_object_level { get; private set; }
			public int quantity { get; private set; }
			public int accumulation { get; private set; }
			public MasterFieldObject.Element masterFieldObject { get; private set; }
			public MasterFieldSoldierConstructionLevel.Element masterConstructionLevel { get; private set; }
			/// <summary>
			/// When true, UpdateMaster skips the soldier construction row, which lords do not have.
			/// </summary>
			private bool isLord { get; set; }    
			
			/// <summary>
			/// The copy keeps id, level and quantity but resets accumulation to 0 and isLord to
			/// false.
			/// </summary>
			public Unit Clone()
			{
				return new Unit(this.master_field_object_id, this.field_object_level, this.quantity, 0, false);
			}
			
			/// <summary>
			/// Resolves the master object and, for non-lords, the construction row of the current
			/// level. A missing row throws InvalidOperationException.
			/// </summary>
			private void UpdateMaster()
			{
				this.masterFieldObject = MasterFieldObject.Get(this.master_field_object_id);
				
				if (this.masterFieldObject == null)
				{
					throw new InvalidOperationException("no master field object for " + this.master_field_object_id);
				}
				
				uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(this.master_field_object_id, (ushort)this.field_object_level);
				
				if (this.isLord)
				{
					return;
				}
				
				this.masterConstructionLevel = MasterFieldSoldierConstructionLevel.Get(levelId);
				
				if (this.masterConstructionLevel == null)
				{
					throw new InvalidOperationException("no master soldier construction for " + levelId);
				}
			}
			     
			/// <summary>
			/// Raises the level by one and reloads the construction row, which throws if the new
			/// level has none.
			/// </summary>
			public void Upgrade()
			{
				this.field_object_level++;
				this.UpdateMaster();
			}
			
			/// <summary>
			/// Raises both the current count and the cumulative accumulation.
			/// </summary>
			public void Increment()
			{
				this.quantity++;
				this.accumulation++;
			}
			
			/// <summary>
			/// accumulation is not lowered. A count that drops below 0 is logged and clamped back
			/// to 0.
			/// </summary>
			public void Decrement()
			{
				this.quantity--;
				if (this.quantity < 0) 
				{
					ErrorEngine.LogWarning("no unit to decrement " + this);
					this.quantity = 0;
				}
			}
        }

        /// <summary>
        /// World progress tree of maps, areas and fields, with id indexes for quick lookups.
        /// </summary>
        public class World
        {
	        public ListEx<Map> map;
			
			/// <summary>
			/// Id-keyed indexes over the map, area and field trees. They are built in Load and
			/// extended by the AddNew methods so the lists and the indexes stay in step.
			/// </summary>
			private Dictionary<uint, Map> mapLookup = new Dictionary<uint, Map>();
			private Dictionary<uint, Map.Area> areaLookup = new Dictionary<uint, Map.Area>();
			private Dictionary<uint, Map.Area.Field> fieldLookup = new Dictionary<uint, Map.Area.Field>();

			public World()
			{
			}
			
			/// <summary>
			/// Dictionary.Add throws on a repeated key, so map, area and field ids must each be
			/// unique across the whole world.
			/// </summary>
			public static World Load(JsonData data)
			{
				World newWorld = new World();
				var worldData = data["world"];
				if (worldData != null)
				{
					newWorld.map = Map.Load(worldData);
				}

				foreach (var m in newWorld.map)
				{
					newWorld.mapLookup.Add(m.id, m);
					foreach (var a in m.area)
					{
						newWorld.areaLookup.Add(a.id, a);
						foreach (var f in a.field)
						{
							newWorld.fieldLookup.Add(f.id, f);
						}
					}
				}

				return newWorld;
			}
			
	        /// <summary>
	        /// Shared progress fields and queries for map, area and field nodes.
	        /// </summary>
	        public abstract class StageBase {
				public uint id;
				public Status status;
				public bool isNew;
		
				public abstract bool IsFirst();
		        public abstract bool IsCleared();
		        public abstract bool IsUnlocked();
				public abstract bool ShouldShowClearEffect();
				public abstract void DisplayedClearEffect();
				
			}
			
			/// <summary>
			/// COMPLETED_UNSHOWNCLEAREFFECT counts as cleared but still waits for its clear effect.
			/// DisplayedClearEffect moves it to COMPLETED.
			/// </summary>
			public enum Status : byte {
				LOCKED = 0, UNLOCKED_NOTCOMPLETED = 1, COMPLETED_UNSHOWNCLEAREFFECT = 2, COMPLETED = 3
			}
			
			/// <summary>
			/// World map node holding its areas and master row.
			/// </summary>
			public class Map : StageBase {
				public MasterWorldMap.Element master;
				public ListEx<Area> area;
				
				private Map() { }
		        /// <summary>
		        /// A newly reached map starts unlocked and not completed, with no areas until
		        /// AddNewArea runs. An unknown id throws.
		        /// </summary>
		        public Map(uint mapId)
				{
					this.id = mapId;
					this.status = Status.UNLOCKED_NOTCOMPLETED;
					this.isNew = false;
					this.master = MasterWorldMap.Get(mapId);
					if (master == null) throw new ArgumentException("invalid id " + mapId);
				}
				
				/// <summary>
				/// Returns an empty list when the data has no map array.
				/// </summary>
				public static ListEx<Map> Load(JsonData data) {
					var newMap = new ListEx<Map>();
					if (data["map"] != null)
					{
						for (int i = 0; i < data["map"].Count; ++i)
						{
							var mapData = data["map"][i];
							var map = new Map();
							map.id = (uint)mapData["master_world_map_id"];
							// The status integer is narrowed through byte into Status without a
							// range check.
							map.status = (Status)(byte)((int)mapData["status"]);
							map.isNew = false;
							map.area = Map.Area.Load(mapData);
							map.master = MasterWorldMap.Get(map.id);
							if (map.master == null) throw new ArgumentException("invalid id " + map.id);
							newMap.Add(map);
						}
					}
					return newMap;
				}
				
				/// <summary>
				/// Creates the list on first use. It does not check for duplicates;
				/// World.AddNewArea does that through its index.
				/// </summary>
				public Area AddNewArea(uint areaId)
				{
					var newArea = new Area(areaId);
					if (area == null)
					{
						this.area = new ListEx<Area>();
					}
					this.area.Add(newArea);
					return newArea;
				}

				/// <summary>
				/// A map whose master row names no previous map is the first.
				/// </summary>
				public override bool IsFirst() {
					return this.master.PreviousId == 0;
				}
		        public override bool IsCleared() {
		            return this.status == Status.COMPLETED || this.status == Status.COMPLETED_UNSHOWNCLEAREFFECT;
		        }
				public override bool ShouldShowClearEffect() {
					return this.status == Status.COMPLETED_UNSHOWNCLEAREFFECT;
				}
				public override void DisplayedClearEffect() {
					this.status = Status.COMPLETED;
				}
		        public override bool IsUnlocked() {
		            return this.status != Status.LOCKED;
		        }
		        
		        public class Area : StageBase {
					public MasterWorldArea.Element masterArea;
					public MasterWorldAreaConnection.Element masterConnection;
					public ListEx<Field> field;
					
					private Area() { }
			        /// <summary>
			        /// A new area needs both its master row and the connection that leads to it, or
			        /// ArgumentException is thrown.
			        /// </summary>
			        public Area(uint areaId)
					{
						this.id = areaId;
						this.status = Status.UNLOCKED_NOTCOMPLETED;
						this.isNew = false;
						this.field = null;
						this.masterArea = MasterWorldArea.Get(areaId);
						this.masterConnection = MasterWorldAreaConnection.GetByToAreaId(areaId);
						if (masterArea == null || masterConnection == null) throw new ArgumentException("invalid id " + areaId);
					}
					
					public static ListEx<Area> Load(JsonData data) {
						var newArea = new ListEx<Area>();
						if (data["area"] != null)
						{
							for (int i = 0; i < data["area"].Count; ++i)
							{
								var areaData = data["area"][i];
								var area = new Area();
								area.id = (uint)areaData["master_world_area_id"];
								area.status = (Status)(byte)((int)areaData["status"]);
								area.isNew = (bool)areaData["is_new"];
								area.field = Area.Field.LoadList(areaData);
								area.masterArea = MasterWorldArea.Get(area.id);
								area.masterConnection = MasterWorldAreaConnection.GetByToAreaId(area.id);
								if (area.masterArea == null || area.masterConnection == null) throw new ArgumentException("invalid id " + area.id);
								newArea.Add(area);
							}
						}
						return newArea;
					}
					
					public Field AddNewField(uint fieldId)
					{
						var field = new Area.Field(fieldId);
						if (this.field == null)
						{
							this.field = new ListEx<Field>();
						}
						this.field.Add(field);
						return field;
					}

					/// <summary>
					/// An area reached from area 0 is the first in its chain.
					/// </summary>
					public override bool IsFirst() {
						return this.masterConnection.FromAreaId == 0;
					}
					
			        public override bool IsUnlocked() {
			            return this.status != Status.LOCKED;
			        }
					
			        public override bool IsCleared() {
			            return this.status == Status.COMPLETED || this.status == Status.COMPLETED_UNSHOWNCLEAREFFECT;
			        }
					public override bool ShouldShowClearEffect() {
						return this.status == Status.COMPLETED_UNSHOWNCLEAREFFECT;
					}
					public override void DisplayedClearEffect() {
						this.status = Status.COMPLETED;
					}

					public bool IsDarklordArea()
					{
						return this.masterArea.HasDarkLord();
					}
					
					/// <summary>
					/// Field node with destruction rate, resource amounts, darklords and collected
					/// treasure ids.
					/// </summary>
					public class Field : StageBase {
						public MasterWorldField.Element master;
						public int destruction_rate;
						public uint orb;
						public uint materia;
						public ListEx<Darklord> darklord;
						public ListEx<uint> collected_master_treasure_prize_ids = new ListEx<uint>();
						
						private Field() { }
						
				        /// <summary>
				        /// A newly reached field starts unlocked with zero destruction and
				        /// resources. Its darklord list stays null.
				        /// </summary>
				        public Field(uint fieldId) {
							this.id = fieldId;
							this.status = Status.UNLOCKED_NOTCOMPLETED;
							this.isNew = false;
							this.destruction_rate = 0;
							this.orb = 0;
							this.materia = 0;
							this.master = MasterWorldField.Get(fieldId);
							if (master == null) throw new ArgumentException("invalid id " + fieldId);
						}

						public static ListEx<Field> LoadList(JsonData data) {
							var newList = new ListEx<Field>();
							if (data["field"] != null)
							{
								for (int i = 0; i < data["field"].Count; ++i)
								{
									var fieldData = data["field"][i];
									var field = Field.Load(fieldData);
									newList.Add(field);
								}
							}
							return newList;
						}
						
						/// <summary>
						/// Missing collected treasure ids leave an empty list. The darklord list is
						/// always created, possibly empty.
						/// </summary>
						public static Field Load(JsonData fieldData) {
							var field = new Field();
							field.id = (uint)fieldData["master_world_field_id"];
							field.isNew = (bool)fieldData["is_new"];
							field.destruction_rate = (int)fieldData["destruction_rate"];
							field.orb = (uint)fieldData["orb"];
							field.materia = (uint)fieldData["materia"];
							field.status = (Status)(byte)((int)fieldData["status"]);
							if (fieldData["collected_master_treasure_prize_ids"] != null)
							{
								for (int i = 0; i < fieldData["collected_master_treasure_prize_ids"].Count; i++)
								{
									field.collected_master_treasure_prize_ids.Add((uint)fieldData["collected_master_treasure_prize_ids"][i]);
								}
							}
							field.darklord = Field.Darklord.Load(fieldData);
							field.master = MasterWorldField.Get(field.id);
							if (field.master == null) throw new ArgumentException("invalid id " + field.id);
							return field;
						}

						public override bool IsFirst() {
							// A field at master position 1 is the first in its area.
							return this.master.Position == 1;
						}
						
				        public override bool IsUnlocked() {
				            return this.status != Status.LOCKED;
				        }
						
				        public override bool IsCleared() {
				            return this.status == Status.COMPLETED || this.status == Status.COMPLETED_UNSHOWNCLEAREFFECT;
				        }
						public override bool ShouldShowClearEffect() {
							return this.status == Status.COMPLETED_UNSHOWNCLEAREFFECT;
						}
						public override void DisplayedClearEffect() {
							this.status = Status.COMPLETED;
						}

						/// <summary>
						/// True when the payload listed at least one darklord for this field.
						/// </summary>
						public bool IsDarkLordField()
						{
							return darklord.Count > 0;
						}
						
						public class Darklord {
							public uint master_field_object_id { get; private set; }
							public long refresh_time { get; private set; }
							public int remained_hp { get; private set; }
							public long last_event_time { get; private set; }
							
							private Darklord() { }

			                /// <summary>
			                /// Returns an empty list when there is no darklord array. All four keys
			                /// are required per entry.
			                /// </summary>
			                public static ListEx<Darklord> Load(JsonData data) {
								var newData = new ListEx<Darklord>();
								if (data["darklord"] != null)
								{
									for (int i = 0; i < data["darklord"].Count; ++i)
									{
										var dlData = data["darklord"][i];
										var dl = new Darklord();
										dl.master_field_object_id = (uint) dlData["master_field_object_id"];
										dl.refresh_time = (long) dlData["refresh_time"];
										dl.remained_hp = (int) dlData["remained_hp"];
										dl.last_event_time = (long) dlData["last_event_time"];
										newData.Add(dl);
									}
								}
								return newData;
							}
						}
					}
				}
			}
			
			/// <summary>
			/// Returns null for an id not yet known.
			/// </summary>
			public Map GetMapData(uint mapId)
			{
				Map data = null;
				mapLookup.TryGetValue(mapId, out data);
				return data;
			}
			
			/// <summary>
			/// A map that is already known is left as it is. Otherwise the map is added to both the
			/// list and the index.
			/// </summary>
			public void AddNewMap(uint mapId)
			{
				Map map = GetMapData(mapId);
				if (map != null) return;
				
				Map newData = new Map(mapId);
				this.map.Add(newData);
				this.mapLookup.Add(mapId, newData);
			}
			
			public Map.Area GetAreaData(uint areaId)
			{
				Map.Area data = null;
				areaLookup.TryGetValue(areaId, out data);
				return data;
			}

			/// <summary>
			/// An area that is already known is ignored. Otherwise its map must be known, or
			/// ArgumentException is thrown, and the area goes into both the map's list and the
			/// index.
			/// </summary>
			public void AddNewArea(uint mapId, uint areaId)
			{
				Map.Area area = GetAreaData(areaId);
				if (area != null) return;

				Map map = GetMapData(mapId);
				if (map == null)
				{
					throw new ArgumentException("invalid id " + mapId);
				}
				Map.Area newData = map.AddNewArea(areaId);
				this.areaLookup.Add(areaId, newData);
			}

			public Map.Area.Field GetFieldData(uint fieldId)
			{
				Map.Area.Field data = null;
				fieldLookup.TryGetValue(fieldId, out data);
				return data;
			}
			
			/// <summary>
			/// Same rules as AddNewArea, one level down: the area must be known before a field can
			/// be added.
			/// </summary>
			public void AddNewField(uint areaId, uint fieldId)
			{
				Map.Area.Field field = GetFieldData(fieldId);
				if (field != null) return;

				Map.Area area = GetAreaData(areaId);
				if (area == null)
				{
					throw new ArgumentException("invalid id " + areaId);
				}
				Map.Area.Field newData = area.AddNewField(fieldId);
				this.fieldLookup.Add(fieldId, newData);
			}

			public bool IsMapCleared(uint mapId) {
				Map map;
				mapLookup.TryGetValue(mapId, out map);
				if (map == null) return false;
				return map.IsCleared();
			}
			
			public bool IsAreaCleared(uint areaId) {
				Map.Area area;
				areaLookup.TryGetValue(areaId, out area);
				if (area == null) return false;
				return area.IsCleared();
			}

			/// <summary>
			/// Returns the last key in the field index's enumeration order, or 0 when no field is
			/// known.
			/// </summary>
			public uint GetLatestFieldId()
			{
				var keys = new ListEx<uint>(fieldLookup.Keys);
				int i = keys.Count - 1;

				if (i >= 0)
				{
					return keys[i];
				}
				
				return 0;
			}

			/// <summary>
			/// A known area can be tapped when it is unlocked, first in its chain, or its
			/// predecessor is cleared. An unknown area can be tapped when IsAreaNew says it is
			/// about to open.
			/// </summary>
			public bool CanAreaBeTapped(uint areaId) {
				Map.Area area;
				areaLookup.TryGetValue(areaId, out area);
				if (area == null)
				{
					return IsAreaNew(areaId);
				}
				return (area.status != Status.LOCKED || area.IsFirst() || IsPreviousAreaCompleted(areaId));
			}

			/// <summary>
			/// True only for an area not yet in the index that is either first or follows a cleared
			/// area. A known area is never new.
			/// </summary>
			public bool IsAreaNew(uint areaId) {
				Map.Area area;
				areaLookup.TryGetValue(areaId, out area);
				if (area != null) return false;
				if (IsFirstArea(areaId)) return true;
				return IsPreviousAreaCompleted(areaId);
			}
			
	        private bool IsFirstArea(uint areaId) {
				MasterWorldAreaConnection.Element current = MasterWorldAreaConnection.GetByToAreaId(areaId);
				if (current == null) throw new ArgumentException("inavlid id " + areaId);
				return current.IsFirstArea();
			}
			
	        /// <summary>
	        /// Follows the master connection back to FromAreaId. A predecessor that is not in the
	        /// index counts as not completed.
	        /// </summary>
	        private bool IsPreviousAreaCompleted(uint areaId) {
				MasterWorldAreaConnection.Element current = MasterWorldAreaConnection.GetByToAreaId(areaId);
				if (current == null) throw new ArgumentException("inavlid id " + areaId);
				Map.Area previous;
				areaLookup.TryGetValue(current.FromAreaId, out previous);
				if (previous != null && previous.IsCleared()) {
					return true;
				}
				return false;
			}

			public bool IsFieldCleared(uint fieldId) {
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if (field == null) return false;
				return field.IsCleared();
			}
			
			/// <summary>
			/// An unknown field counts as unlocked when IsFieldNew says it is about to open.
			/// </summary>
			public bool IsFieldUnlocked(uint fieldId) {
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if (field == null) return IsFieldNew(fieldId);
				return field.IsUnlocked();
			}
			
	        /// <summary>
	        /// Unlike IsPreviousAreaCompleted, a missing master row for the previous area counts as
	        /// cleared, so fields of the first area are open.
	        /// </summary>
	        private bool IsPreviousAreaCleared(uint fieldId) {
	            var current = MasterWorldField.Get(fieldId);
	            uint previousAreaId = MasterWorldAreaConnection.GetPreviousAreaId(current.MasterWorldAreaId);
	            var previous = MasterWorldArea.Get(previousAreaId);
	            if (previous == null) {
	                return true;
	            }
	            return IsAreaCleared(previous.Id);
			}
			
			/// <summary>
			/// True for an unknown field that is either first in its area with the previous area
			/// cleared, or whose previous field is known and cleared.
			/// </summary>
			public bool IsFieldNew(uint fieldId) {
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if (field != null) return false;

	            var current = MasterWorldField.Get(fieldId);
				if (current == null) throw new ArgumentException("invalid id " + fieldId);

	            if (current.IsFirstField() && IsPreviousAreaCleared(current.Id)) {
	                return true;
	            }

	            uint previousId = MasterWorldField.GetPreviousFieldId(current.Id);
				Map.Area.Field previous;
				fieldLookup.TryGetValue(previousId, out previous);
				if (previous != null && previous.IsCleared()) {
					return true;
				}
				return false;
			}

	        public bool IsFieldLast(uint areaId, uint fieldId) {
	            return MasterWorldField.IsLastField(areaId, fieldId);
			}

			public bool IsMultiArea(uint areaId)
			{
				var area = MasterWorldArea.Get(areaId);
				if (area == null)
				{
					throw new ArgumentException("invalid id " + areaId);
				}
				return area.IsMultiPlayArea();
			}
			
			public bool IsMultiField(uint fieldId)
			{
				var field = MasterWorldField.Get(fieldId);
				if (field == null)
				{
					throw new ArgumentException("invalid id " + fieldId);
				}
				var area = MasterWorldArea.Get(field.GetAreaId());
				if (area == null)
				{
					throw new ArgumentException("invalid id " + field.GetAreaId());
				}
				return area.IsMultiPlayArea();
			}
			
			/// <summary>
			/// A field has a darklord exactly when its master row supplies a darklord name.
			/// </summary>
			public void GetDarklordInfo(uint fieldId, out bool isDarklordField, out string darklordName)
			{
				var field = MasterWorldField.Get(fieldId);
				if (field == null)
				{
					throw new ArgumentException("invalid id " + fieldId);
				}
				darklordName = field.GetDarkLordName();
				isDarklordField = (darklordName != null);
			}
			
			/// <summary>
			/// Builds one UI row per darklord square of the field from master data, with current
			/// HP, full HP, seconds until refresh and the name of the related lord.
			/// </summary>
			public ListEx<StageDarkLordData> GetDarklordDetail(uint fieldId, long now)
			{ 
				var list = new ListEx<StageDarkLordData>();
				foreach (var e in MasterWorldFieldDarklordsquare.GetListByMasterWorldFieldId(fieldId))
				{
					uint flieldObjectLevelId = e.MasterFieldObjectLevelId;
					MasterFieldObjectLevel.Element levelElement = MasterFieldObjectLevel.Get(flieldObjectLevelId);
					if (levelElement == null)
					{
						throw new ArgumentException("Invalid id " + flieldObjectLevelId);
					}
					uint fieldObjectId = levelElement.MasterFieldObjectId;
					MasterFieldObject.Element objectElement = MasterFieldObject.Get(fieldObjectId);
					if (objectElement == null)
					{
						throw new ArgumentException("Invalid value " + fieldObjectId);
					}
					uint hpUpLordId = (uint)MasterExchange.GetLordIdFromDarkLordId(flieldObjectLevelId);
					MasterFieldObject.Element hpUpLordelement = MasterFieldObject.Get(hpUpLordId);
					if (hpUpLordelement == null)
					{
						throw new ArgumentException("Invalid value " + hpUpLordId);
					}

					int currentHp = levelElement.Hp;
					int elapsedTime = 0;
					Map.Area.Field field;
					fieldLookup.TryGetValue(fieldId, out field); 
					// Recovery is shown only for single-player fields the player has data for, and
					// every square reads the field's first darklord entry.
					if (field != null && !IsMultiField(fieldId) && field.darklord != null && field.darklord.Count > 0)
					{
						var darklord = field.darklord[0];
						// Applies while the darklord is damaged and its refresh time is still
						// ahead. HP rises linearly from remained_hp at last_event_time to full at
						// refresh_time. With maximum 1000, remained 400, last event 100, refresh
						// 700 and now 400, 300 of 600 seconds have passed, giving 700 HP with 300
						// seconds left.
						if (levelElement.Hp > darklord.remained_hp && darklord.refresh_time > now) {
							int fullLifeTime = (int)Math.Max(darklord.refresh_time - darklord.last_event_time, 0);
							int lifeTime = (int)Math.Max(now - darklord.last_event_time, 0);
							int fullDurability = Math.Max(levelElement.Hp - darklord.remained_hp, 0);
							int durability = (int)Math.Floor((double)lifeTime / (double)fullLifeTime * fullDurability) + darklord.remained_hp;
							// Clamped so that rounding never shows more than full HP.
							currentHp = durability > levelElement.Hp ? levelElement.Hp : durability;
							elapsedTime = (int)(darklord.refresh_time - now);
						}
					}
					
					var data = new StageDarkLordData(
						fieldObjectId,
						e.MasterWorldFieldLayoutId,
						objectElement.NameLwf,
						MasterText.GetText(objectElement.Name),
						currentHp,
						levelElement.Hp,
						elapsedTime,
						MasterText.GetText(hpUpLordelement.Name)
					);
					list.Add(data);
				}
				return list;
			}
			
			/// <summary>
			/// An unknown field reports false.
			/// </summary>
			public bool IsTreasureObtained(uint fieldId, uint treasureId)
			{
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if (field == null) return false;
				return field.collected_master_treasure_prize_ids.Contains(treasureId);
			}
			
			/// <summary>
			/// Starts from the master totals and subtracts the amounts on the field record. Without
			/// a record the full totals are returned; a total of 500 with field.materia 120 gives
			/// 380.
			/// </summary>
			public void GetFieldResource(uint fieldId, out uint materia, out uint orb)
			{
				MasterWorldFieldResource.GetTotalResourceById(fieldId, out materia, out orb);
				
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if(field == null)
					return;
				
				materia = materia - field.materia;
				orb = orb - field.orb;
			}
			
			public int GetFieldDamage(uint fieldId)
			{
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if(field != null)
					return field.destruction_rate;
				return 0;
			}
			
			/// <summary>
			/// Adds 1 to the star condition for display. An unknown field gives 1.
			/// </summary>
			public int GetFieldDamageLevel(uint fieldId)
			{
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if(field != null)
					return MasterExchange.GetStarConditionFromDestructionRate(field.destruction_rate, true) + DESTRUCTION_LEVEL_OFFSET_FOR_UI;
				return DESTRUCTION_LEVEL_OFFSET_FOR_UI;// デフォルト値
			}
			
			/// <summary>
			/// all counts the prizes of the field's treasure group. acquired counts the collected
			/// prize ids on the field record, or is 0 without one. A field with no treasure row
			/// throws.
			/// </summary>
			public void GetRuneInformation(uint fieldId, out int all, out int acquired)
			{
				MasterWorldFieldTreasure.Element treasure = MasterWorldFieldTreasure.Get(fieldId);
				if (treasure == null)
				{
					throw new ArgumentException("Invalid value " + fieldId);
				}
				ListEx<MasterTreasurePrize.Element> treasureList = MasterTreasurePrize.GetListByMasterTreasureGroupId(treasure.MasterTreasureGroupId);
				all = treasureList.Count;
				
				Map.Area.Field field;
				fieldLookup.TryGetValue(fieldId, out field);
				if (field != null)
				{
					acquired = field.collected_master_treasure_prize_ids.Count;
				}
				else
				{
					acquired = 0;
				}
			}
        }
        
        /// <summary>
        /// Gift-box entry. Its type selects the item kind and how the name is looked up.
        /// </summary>
        public class Present
        {
			public ulong player_present_id;
			public uint master_text_id;
			public Type type;
			public uint master_item_id;
			public int quantity;
			public bool is_checked;
			public long opened_at;
			public long closed_at;

			public static List<Present> Load(JsonData presentData)
			{
				if (presentData == null) return null;

				List<Present> list = new List<Present>();
				for (int i = 0; i < presentData.Count; i++)
				{
					var present = Present.Make(presentData[i]);
					list.Add(present);
				}
				return list;
			}
			
			/// <summary>
			/// Reads the common fields, then master_item_id only for types that name a specific
			/// item; currency types get 0. Ticket only logs a warning and leaves master_item_id 0,
			/// while unknown types throw. A missing closed_at becomes 0, which HasLimit reads as no
			/// deadline.
			/// </summary>
			public static Present Make(JsonData jsonData)
			{ 
				var present = new Present();
				present.player_present_id = (ulong)jsonData["player_present_id"];
				present.master_text_id = (uint)jsonData["master_text_id"];
				present.type = (Type)(byte)(int)jsonData["type"];
				present.quantity = (int)jsonData["quantity"];
				present.is_checked = (bool)jsonData["checked"];
				present.opened_at = (long)jsonData["opened_at"];
				switch (present.type) {
				case Type.Materia:
				case Type.Orb:
				case Type.Crystal:
					present.master_item_id = 0;
					break;
				case Type.UnionFlagColor:
				case Type.Rune:
				case Type.Decoration:
					present.master_item_id = (uint)jsonData["master_item_id"];
					break;
				case Type.Ticket:
					ErrorEngine.LogWarning("Not implemented");
					break;
				default:
					throw new InvalidOperationException("No matching type");
				}
				if (jsonData["closed_at"] == null)
				{
					present.closed_at = 0;
				}
				else
				{
					present.closed_at = (long)jsonData["closed_at"];
				}
				return present;
			}
			
			/// <summary>
			/// The three currencies share "resource". Ticket throws NotImplementedException.
			/// </summary>
			public string GetTypeText()
			{
				switch (this.type) {
				case Type.Materia: return "resource";
				case Type.Orb: return "resource";
				case Type.Crystal: return "resource";
				case Type.Decoration: return "decoration";
				case Type.UnionFlagColor: return "flag";
				case Type.Rune: return "rune";
				case Type.Ticket: throw new NotImplementedException("Not implemented");
				default: throw new InvalidOperationException("No matching type");
				}
			}
			
			/// <summary>
			/// Currency types use fixed master object ids, so master_item_id is ignored for them
			/// and appears only in the error message. Runes return their icon name instead of
			/// NameLwf.
			/// </summary>
			public string GetNameText()
			{
				switch (type) {
				case Type.Materia:
					var materiaElem = MasterFieldObject.Get(920000);
					if (materiaElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return materiaElem.NameLwf;
				case Type.Orb:
					var orbElem = MasterFieldObject.Get(920100);
					if (orbElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return orbElem.NameLwf;
				case Type.Crystal:
					var crystalElem = MasterFieldObject.Get(920200);
					if (crystalElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return crystalElem.NameLwf;
				case Type.Decoration:
					var decoElem = MasterFieldObject.Get(master_item_id);
					if (decoElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return decoElem.NameLwf;
				case Type.UnionFlagColor:
					var flagColorElem = MasterUnionFlag.Get(master_item_id);
					if (flagColorElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return flagColorElem.NameLwf;
				case Type.Rune:
					var runeElem = MasterFieldLordRune.Get(master_item_id);
					if (runeElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return runeElem.Icon;
				case Type.Ticket: throw new NotImplementedException("Not implemented");
				default: throw new InvalidOperationException("No matching type");
				}
			}
			
			/// <summary>
			/// Same lookups as GetNameText, but returns the localized name through MasterText.
			/// GetExpText inserts this name into the description.
			/// </summary>
			public string GetJNameText()
			{
				MasterFieldObject.Element elem;
				MasterUnionFlag.Element flagElem;
				MasterFieldLordRune.Element runeElem;
				
				switch (type) {
				case Type.Materia:
					elem = MasterFieldObject.Get(920000);
					if (elem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return MasterText.GetText(elem.Name);
				case Type.Orb:
					elem = MasterFieldObject.Get(920100);
					if (elem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return MasterText.GetText(elem.Name);
				case Type.Crystal:
					elem = MasterFieldObject.Get(920200);
					if (elem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return MasterText.GetText(elem.Name);
				case Type.Decoration:
					elem = MasterFieldObject.Get(master_item_id);
					if (elem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return MasterText.GetText(elem.Name);
				case Type.UnionFlagColor:
					flagElem = MasterUnionFlag.Get(master_item_id);
					if (flagElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return MasterText.GetText(flagElem.Name);
				case Type.Rune:
					runeElem = MasterFieldLordRune.Get(master_item_id);
					if (runeElem == null)
					{
						throw new ArgumentException("Invalid id " + master_item_id);
					}
					return MasterText.GetText(runeElem.Name);
				case Type.Ticket: throw new NotImplementedException("Not implemented");
				default: throw new InvalidOperationException("No matching type");
				}
			}
			
			/// <summary>
			/// Replaces the #{Item} placeholder in the present's master text with the localized
			/// item name. It throws for Ticket and unknown types.
			/// </summary>
			public string GetExpText()
			{
				return MasterText.GetText(master_text_id).Replace("#{Item}", GetJNameText());
			}
			
			/// <summary>
			/// Treats opened_at as seconds since the Unix epoch and takes the calendar date without
			/// any time-zone conversion. Negative values throw.
			/// </summary>
			public void GetOpenDate(out int numYear, out int numMonth, out int numDay)
			{
				if (this.opened_at < 0)
				{
					throw new ArgumentException("invalid unix time for opened at " + this.opened_at);
				}
				var unixTimeInMillis = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				unixTimeInMillis = unixTimeInMillis.AddSeconds(this.opened_at);
				
				numYear = unixTimeInMillis.Year;
				numMonth = unixTimeInMillis.Month;
				numDay = unixTimeInMillis.Day;
			}
			
			/// <summary>
			/// A negative closed_at throws. 0 means no deadline.
			/// </summary>
			public bool HasLimit()
			{
				if (this.closed_at < 0)
				{
					throw new ArgumentException("invalid unix time for closed at " + this.closed_at);
				}
				return this.closed_at != 0;
			}
			
			/// <summary>
			/// Expired from the second now reaches closed_at, so closed_at 1000 is already expired
			/// at now 1000. Presents without a limit never expire.
			/// </summary>
			public bool HasExpired(long now)
			{
				if (this.closed_at < 0)
				{
					throw new ArgumentException("invalid unix time for closed at " + this.closed_at);
				}
				return HasLimit() && (now - this.closed_at) >= 0;
			}
			
			// 取得期限（分）を返却する
			public int GetNumLimitMinute()
			{
 				// Minutes left, truncated toward zero: 119 seconds give 1, and an expired present
 				// gives 0 or a negative number.
 				var diff = closed_at - AnimalMain.Instance.UserData.GetServerTime();
				return (int)(diff / 60);
			}
			
			public bool IsDecoration() {
				return type == Type.Decoration;
			}
			
			public uint GetMasterItemId() {
				return master_item_id;
			}

			/// <summary>
			/// Members after NotClassified run from 1 to 7 in declaration order. Make casts the
			/// JSON integer through byte into this enum.
			/// </summary>
			public enum Type : byte {
				NotClassified = 0,
				Materia,
				Orb,
				Crystal,
				UnionFlagColor,
				Rune,
				Ticket,
				Decoration
			}

		}

        /// <summary>
        /// Owned rune, with remaining uses and prices derived from its master row.
        /// </summary>
        public class Rune
        {
            public Rune()
            {
            }

            /// <summary>
            /// Matches the 0 placed in empty lord rune slots.
            /// </summary>
            public const ulong RUNE_ID_NOT_EQUIPPED = 0;

		    public ulong player_rune_id;
		    public uint master_rune_id;
		    /// <summary>
		    /// Remaining uses. A fully repaired rune holds master.UsageCount.
		    /// </summary>
		    public ushort quantity;
		    public bool favorite;
		    public bool new_rune;
		    public ulong player_present_id;
		    public Int32 present_index;
		
		    public MasterFieldLordRune.Element master { get; private set; }
		
		    /// <summary>
		    /// Each entry goes back to JSON text so JsonMapper fills the public fields by name.
		    /// master has a private setter and is assigned afterwards. Returns null when the
		    /// payload has no rune array.
		    /// </summary>
		    public static List<Rune> Load(JsonData data)
		    {
		        if (data["rune"] == null)
		        {
		            return null;
		        }
		
		        var runeList = new List<Rune>();
		
		        for (int i = 0; i < data["rune"].Count; i++)
		        {
		            var rune = JsonMapper.ToObject<Rune>(data["rune"][i].ToJson());
		            rune.master = MasterFieldLordRune.Get(rune.master_rune_id);
		            runeList.Add(rune);
		        }
		
		        return runeList;
		    }
		
		    /// <summary>
		    /// A new rune starts at full uses, flagged new and not favorite. player_rune_id is left
		    /// 0. The present id and index default to 0.
		    /// </summary>
		    public static Rune Build(uint masterFieldLordRuneId, ulong playerPresentId = 0, int presentIndex = 0)
		    {
		        var newData = new Rune();
		        newData.master_rune_id = masterFieldLordRuneId;
		        newData.master = MasterFieldLordRune.Get(masterFieldLordRuneId);
		        newData.quantity = newData.master.UsageCount;
		        newData.favorite = false;
		        newData.new_rune = true;
		        newData.player_present_id = playerPresentId;
		        newData.present_index = presentIndex;
		        return newData;
		    }
		
		    public void SetRepaired()
		    {
		        this.quantity = this.master.UsageCount;
		    }
		
		    public bool IsRepaired()
		    {
		        return this.quantity == this.master.UsageCount;
		    }
		
		    public bool IsNew()
		    {
		        return this.new_rune;
		    }
		
		    /// <summary>
		    /// Uses consumed, from 0 up to UsageCount.
		    /// </summary>
		    public int Used
		    {
		        get
		        {
		            return this.master.UsageCount - this.quantity;
		        }
		    }
		
		    // 修復コスト
		    public int RepairCost
		    {
		        get
		        {
		            // Cost is proportional to consumed uses in integer math. UsageCount 10,
		            // quantity 4 and RepairPrice 500 give Used 6 and a cost of 6 * 500 / 10 = 300;
		            // the division truncates.
		            return this.Used * this.master.RepairPrice / this.master.UsageCount;
		        }
		    }
		
		    // 修復時間
		    public int RepairTime
		    {
		        get
		        {
		            // Multiplying before dividing keeps precision, so 3 used of 10 with RepairTime
		            // 100 gives 30.
		            return this.Used * (int)this.master.RepairTime / this.master.UsageCount;
		        }
		    }
		
		    public int SellPrice
		    {
		        get
		        {
		            // Price scales with remaining uses, so 5 of 10 with SellPrice 200 gives 100.
		            // The float result is truncated toward zero.
		            return (int)((float)this.quantity / (float)this.master.UsageCount * (float)this.master.SellPrice);
		        }
		    }
        }        

		/// <summary>
		/// The player's union as sent by the server, with master league rows resolved for lookups.
		/// </summary>
		public class Union
		{
			public ulong id;
			public Member.Role role;
			public string name;
			public string message;
			public uint masterUnionFlagId;					///< @brief UnionFlagのマスタデータ
			public uint masterUnionLeagueId;
			public uint lastMasterUnionLeagueId;
			public ushort trophiesNum;
			public ushort membersNum;
			public RequiredTrophy requiredTrophy;
			public TalkType talk;
			public StyleType style;
			public QualifyType qualify;
			public long nextReinforcementAvailableTime;

			// for look-up purposes
			public MasterUnionLeague.Element masterCurrent;
			public MasterUnionLeague.Element masterLast;
			
			public Union(ulong id, Member.Role role, string name, string message, uint masterUnionFlagId,
				uint masterUnionLeagueId, uint lastMasterUnionLeagueId, ushort trophiesNum, ushort membersNum, RequiredTrophy requiredTrophy,
				TalkType talk, StyleType style, QualifyType qualify, long nextReinforcementAvailableTime)
			{
				this.id = id;
				this.role = role;
				this.name = name;
				this.message = message;
				this.masterUnionFlagId = masterUnionFlagId;
				this.masterUnionLeagueId = masterUnionLeagueId;
				this.lastMasterUnionLeagueId = lastMasterUnionLeagueId;
				this.membersNum = membersNum;
				this.trophiesNum = trophiesNum;
				this.requiredTrophy = requiredTrophy;
				this.talk = talk;
				this.style = style;
				this.qualify = qualify;
				this.nextReinforcementAvailableTime = nextReinforcementAvailableTime;
			}
			
			/// <summary>
			/// Null in, null out. Both league ids need master rows, or ArgumentException is thrown.
			/// </summary>
			public static Union Load(JsonData u)
			{
				if (u == null) return null;
				var union = new Union((ulong)u["union_id"],
					(Member.Role)((int)u["role"]),
					(string)u["union_name"],
					(string)u["message"],
					(uint)u["master_union_flag_id"],
					(uint)u["master_union_league_id"],
					(uint)u["last_master_union_league_id"],
					(ushort)u["union_trophy"],
					(ushort)u["union_members"],
					(RequiredTrophy)((int)u["required_trophy"]),
					(TalkType)((int)u["talk"]),
					(StyleType)((int)u["style"]),
					(QualifyType)((int)u["qualify"]),
					(long)u["next_reinforcement_available_time"]);
				
				union.masterCurrent = MasterUnionLeague.Get(union.masterUnionLeagueId);
				union.masterLast = MasterUnionLeague.Get(union.lastMasterUnionLeagueId);
				if (union.masterCurrent == null || union.masterLast == null) throw new ArgumentException("invalid id "+union.masterUnionLeagueId+" "+union.lastMasterUnionLeagueId);
				return union;
			}
			
			/// <summary>
			/// UnionFlagのIDをもとにマスタデータからFlagの名前を作成する
			/// </summary>
			public string GetFlagName()
			{
				var element = MasterUnionFlag.Get(masterUnionFlagId);
				if (element == null)
				{
					throw new ArgumentException("invalid id " + masterUnionFlagId);
				}
				
				return element.NameLwf;
			}
			
			/// <summary>
			/// Not a pure query: it copies the current league into lastMasterUnionLeagueId, so only
			/// the first call after a change returns true.
			/// </summary>
			public bool HasChangedLeague()
			{
				bool result = this.masterUnionLeagueId != this.lastMasterUnionLeagueId;
				this.lastMasterUnionLeagueId = this.masterUnionLeagueId;
				return result;
			}
			
			/// <summary>
			/// True for the Leader and Elder roles only.
			/// </summary>
			public bool HasUnionRole()
			{
				bool result = role == Member.Role.Leader || role == Member.Role.Elder;
				return result;
			}
		}

		/// <summary>
		/// Union-related notice. Which fields are filled depends on type, and title and comment
		/// texts come from master data.
		/// </summary>
		public class UnionNotification
		{
			public ulong playerNotificationUnionId;
			public Player.UnionNotification.Type type;
			public string playerName;
			public string unionName;
			public uint masterFieldObjectId;
			public uint masterPersonalLeagueId;
			public string comment;
			public bool isChecked;
			public long openedAt;
			// 回避：lobby invitation
			public uint masterWorldFieldId;
			public ulong lobbyId;
			public string host;
			public string hostPlayerName;
			// なぜかマスタ
			public string titleText;
			public string leagueNameText;
			public bool isQuestion;
			// inner use
			public int year;
			public int month;
			public int day;
			/// <summary>
			/// Starts as NotClassified, so GetRoleText returns null unless a UnionChangeRole notice
			/// sets a role.
			/// </summary>
			public Player.UnionNotification.Role role = Role.NotClassified;
			
			/// <summary>
			/// Members after NotClassified run from 1 to 9. Their values are also offsets into the
			/// master text ids used by Make.
			/// </summary>
			public enum Type
			{
				NotClassified = 0,
				UnionJoinRequest = 1,
				UnionJoinApprove,
				UnionJoinDecline,
				UnionInvite,
				UnionInviteApprove,
				UnionInvideDecline,
				UnionChangeRole,
				UnionKickedOut,
				UnionInviteToLobby
			}
			
			public enum Role
			{
				Member = 0,
				Elder = 1,
				Leader = 2,
				NotClassified = 99
			}
			
			
			public UnionNotification()
			{
			}
			
			/// <summary>
			/// Returns null for null input. A single unknown type throws and aborts the whole list.
			/// </summary>
			public static List<Player.UnionNotification> Load(JsonData jsonData)
			{
				if (jsonData == null)
				{
					return null;
				}
				List<Player.UnionNotification> notificationList = new List<Player.UnionNotification>();
				
				for(int i = 0; i < jsonData.Count; ++i)
				{
					Player.UnionNotification notification = Make(jsonData[i]);
					notificationList.Add(notification);
				}
				
				return notificationList;
			}
			
			/// <summary>
			/// Works in three passes: payload fields by type, master text lookups for comment and
			/// title, then league names and the question flag. ReplaceComment runs last because it
			/// uses playerName, unionName, role and the lobby fields set earlier.
			/// </summary>
			public static Player.UnionNotification Make(JsonData jsonData)
			{
				Player.UnionNotification notification = new Player.UnionNotification();
				
				notification.playerNotificationUnionId = (ulong)jsonData["player_notification_union_id"];
				notification.type = (Player.UnionNotification.Type)(int)jsonData["type"];
				
				notification.isChecked = (bool)jsonData["checked"];
				notification.openedAt = (long)jsonData["opened_at"];
				
				switch (notification.type) {
				case Type.UnionJoinRequest:
				case Type.UnionInviteApprove:
				case Type.UnionInvideDecline:
					notification.playerName = (string)jsonData["player_name"];
					notification.masterPersonalLeagueId = (uint)jsonData["master_personal_league_id"];
					break;
				
				case Type.UnionJoinApprove:
				case Type.UnionJoinDecline:
				case Type.UnionInvite:
					notification.unionName = (string)jsonData["union_name"];
					notification.masterFieldObjectId = (uint)jsonData["master_field_object_id"];
					break;
				
				case Type.UnionChangeRole:
					notification.playerName = (string)jsonData["player_name"];
					notification.role = (Role)(int)jsonData["role"];
					break;
				
				case Type.UnionKickedOut:
					// Kicked-out notices default to a fixed master text and use the server comment
					// only when it is present and non-empty.
					notification.comment = MasterText.GetText(18000008);
					if (jsonData["comment"] != null && (string)jsonData["comment"] != string.Empty)
					{
						notification.comment = (string)jsonData["comment"];
					}
					break;
					
				case Type.UnionInviteToLobby:
					notification.masterWorldFieldId = (uint)jsonData["master_world_field_id"];
					notification.lobbyId = (ulong)jsonData["lobby_id"];
					notification.host = (string)jsonData["host"];
					notification.hostPlayerName = (string)jsonData["player_name"];
					break;

				case Type.NotClassified:
					throw new InvalidOperationException("Union notification type not classified");
					
				default:
					throw new InvalidOperationException("Union notification type not classified");
				}
				
				if (notification.type != Type.UnionKickedOut)
				{
					// Titles use 18000000 plus the type value and comments add commentOffset, so
					// UnionInvite (4) gives title 18000004 and comment 18000014.
					notification.comment = MasterText.GetText(18000000 + (uint)notification.type + commentOffset);
				}
				notification.titleText = MasterText.GetText(18000000 + (uint)notification.type);

				switch (notification.type) {
				case Type.UnionJoinRequest:
					notification.leagueNameText = notification.GetLeagueName();
					// Join requests and invitations are flagged as questions. All other types keep
					// false.
					notification.isQuestion = true;
					break;
					
				case Type.UnionJoinApprove:
				case Type.UnionJoinDecline:
					break;
					
				case Type.UnionInvite:
					notification.isQuestion = true;
					break;
					
				case Type.UnionInviteApprove:
				case Type.UnionInvideDecline:
					notification.leagueNameText = notification.GetLeagueName();
					break;
					
				case Type.NotClassified:
				case Type.UnionChangeRole:
				case Type.UnionKickedOut:
				case Type.UnionInviteToLobby:
					break;
					
				default:
					break;
				}
				
				notification.ReplaceComment();
				notification.GetOpenDate(out notification.year, out notification.month, out notification.day);
				
				return notification;
			}
			
			/// <summary>
			/// Needs masterPersonalLeagueId, which only the request and invite-response types set
			/// before this is called.
			/// </summary>
			private string GetLeagueName()
			{
				var masterLeague = MasterPersonalLeague.Get(masterPersonalLeagueId);
				if (masterLeague == null)
				{
					throw new ArgumentException("invalid id " + masterPersonalLeagueId);
				}
				return masterLeague.NameLwf;
			}
			
			/// <summary>
			/// Treats openedAt as seconds since the Unix epoch and takes the calendar date without
			/// any time-zone conversion. Negative values throw.
			/// </summary>
			private void GetOpenDate(out int numYear, out int numMonth, out int numDay)
			{
				if (this.openedAt < 0)
				{
					throw new ArgumentException("invalid unix time for opened at " + this.openedAt);
				}
				var unixTimeInMillis = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				unixTimeInMillis = unixTimeInMillis.AddSeconds(this.openedAt);
				
				numYear = unixTimeInMillis.Year;
				numMonth = unixTimeInMillis.Month;
				numDay = unixTimeInMillis.Day;
			}
			
			/// <summary>
			/// Fills placeholders in comment: the player, league and union names, then applicant,
			/// union name and role. Lobby invitations also get host and field names, which needs
			/// the field's master row.
			/// </summary>
			private void ReplaceComment()
			{
				if (comment == null)
				{
					return;
				}
				comment = MasterText.ReplacePlayerName(comment);
				comment = MasterText.ReplaceLeagueName(comment);
				comment = MasterText.ReplacePlayerUnionName(comment);
				comment = MasterText.ReplaceApplicantName(comment, playerName);
				comment = MasterText.ReplaceUnionName(comment, unionName);
				comment = MasterText.ReplaceRole(comment, GetRoleText());
				
				if (type == Type.UnionInviteToLobby) {
					var masterWorldField = MasterWorldField.Get(masterWorldFieldId);
					if (masterWorldField == null)
					{
						throw new ArgumentException("invalid id " + masterWorldFieldId);
					}
					string fieldTitle = MasterText.GetText(masterWorldField.Name);
					comment = MasterText.ReplaceHostName(comment, hostPlayerName);
					comment = MasterText.ReplaceFieldName(comment, fieldTitle);
				}
			}
			
			/// <summary>
			/// Role texts use 18000000 plus the role value plus roleTextOffset, so Elder (1) gives
			/// 18000021. NotClassified yields null.
			/// </summary>
			private string GetRoleText()
			{
				string result = null;
				switch (role) {
				case Role.Member:
				case Role.Elder:
				case Role.Leader:            		
					result = MasterText.GetText(18000000 + (uint)role + roleTextOffset);
					break;
					
				case Role.NotClassified:
					break;
				}
				
				return result;
			}
            
            
			private const uint commentOffset = 10;		//タイトルとコメントの開始ID感は差分である10
			private const uint roleTextOffset = 20;		//team roleJの開始IDとの差分は20
		}
		
		/// <summary>
		/// Outcome of a union join or invite action and the message to show for it.
		/// </summary>
		public class UnionNotificationResult {
			public bool success;
			public int code;
			
			public enum Type {
				NotClassified = 0,
				JoinApproval,
				InviteApproval,
				Invite
			}
			
			public UnionNotificationResult() {}

			/// <summary>
			/// The call counts as successful exactly when the response has no code key. code is
			/// then 0.
			/// </summary>
			public static UnionNotificationResult Load(JsonData json) {
				return new UnionNotificationResult() {
					success = (json["code"] == null) ? true : false,
					code = (json["code"] == null) ? 0 : (int) json["code"]
				};
			}
			
			/// <summary>
			/// Picks a base text id per type, then adds the approval value on success or the error
			/// code on failure; Invite with code 5 uses 18000305. NotClassified throws. The
			/// localized text then has the union and applicant names filled in.
			/// </summary>
			public string GetTextToPost(Type type, string unionName, string applicantName, Member.ApprovalType approval)
			{
				uint messageId = 0;
				switch (type) {
				case Type.JoinApproval:
					messageId = 18000200; // 加入許可/拒否 成功部分
					break;
				case Type.InviteApproval:
					messageId = 18000100; // 招待許可/拒否 成功部分
					break;
				case Type.Invite:
					messageId = 18000300; // 招待 成功部分
					break;
				case Type.NotClassified:
					throw new ArgumentException("unknown type: " + type);
				}
				
				messageId = (code == 0) ? (messageId + (uint) approval) : (messageId + (uint) code);
				
				var text = MasterText.GetText(messageId);
				text = MasterText.ReplaceUnionName(text, unionName);
				text = MasterText.ReplaceApplicantName(text, applicantName);
				return text;
			}
		}
    }
}
