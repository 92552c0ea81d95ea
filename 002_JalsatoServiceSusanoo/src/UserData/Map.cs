/*
 * Holds a player's field as a list of placed objects read from JSON, plus three indexes built from
 * that list: objects by id, objects by every grid cell they cover, and a count per master id.
 * OnLoad creates the indexes and must run before any lookup. Add, Remove and Move rebuild the
 * indexes themselves, but other edits to the list or to object ids or positions need OnFieldChange
 * afterwards. A nested factory turns JSON or explicit values into the subclass that matches the
 * master id: Gate, Barrack, Blacksmith, AlchemistHouse or plain MapObject. Barrack runs a soldier
 * production queue and hands each finished soldier to a callback, Gate tracks soldier value
 * against its capacity from master data, and Blacksmith runs a timed rune repair.
 */
using System;
using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;
using UnityEngine;

namespace Jalsato.Service.Susanoo.UserData {
	public class Map {
		public int width { get; protected set; }
		public int height { get; protected set; }
		/// <summary>
		/// Master list that every index is rebuilt from. The constructor leaves it null when the
		/// JSON has no object array, so the methods that loop over it would then throw.
		/// </summary>
		public List<Map.MapObject> objects;
		/// <summary>
		/// Set during a position rebuild to the last object in list order whose master id is
		/// 100000. It stays null until such an object has been seen.
		/// </summary>
		Map.MapObject palace;
		Dictionary<int, Map.MapObject> idLookup;
		/// <summary>
		/// Keys are whole-number cells with z fixed at 0, so they match the keys that
		/// FindByPosition builds.
		/// </summary>
		Dictionary<Vector3,Map.MapObject> positionLookup;
		/// <summary>
		/// Number of objects per master id, counted in every state, including objects still under
		/// construction.
		/// </summary>
		Dictionary<uint,ushort> buildingCount;

		/// <summary>
		/// width and height are read through a byte cast. Each JSON entry is built by the factory,
		/// so ids start at -1 until SetId assigns one.
		/// </summary>
		public Map(JsonData data) {
			this.width = (byte)data["width"];
			this.height = (byte)data["height"];
			JsonData mapObjects = data["objects"] ?? data["static_field_object"]; // static_field_object is for backward compatibility
			if (mapObjects != null) {
				this.objects = new List<MapObject>();
				for(int count = 0; count < mapObjects.Count; count++){
					JsonData mapObject = mapObjects [count];
					MapObject obj = MapObjectFactory.Create(mapObject);
					// Sets the timestamp again only when the key holds a value. This matters for
					// the subclasses, whose constructors do not keep last_update_time.
					if (mapObject["last_update_time"] != null) {
						obj.SetLastUpdateTime((long)mapObject ["last_update_time"]);
					}
					this.objects.Add (obj);					
				}
			} else {
				// Logs the error and leaves objects null instead of using an empty list.
				ErrorEngine.LogError ("MapObject is not present in JsonData");
			}
		}

		/// <summary>
		/// Creates fresh dictionaries, so any earlier index contents are dropped. Only the position
		/// and count indexes are filled here, and FindById returns null until UpdateIdLookup or
		/// OnFieldChange has run.
		/// </summary>
		public void OnLoad() {
			idLookup = new Dictionary<int, Map.MapObject>();
			positionLookup = new Dictionary<Vector3, Map.MapObject>();
			buildingCount = new Dictionary<uint, ushort>();
			UpdatePositionLookup();
		}

		/// <summary>
		/// When ids repeat, the later object in list order wins. Objects read from JSON all carry
		/// id -1 until SetId runs, so they share a single key.
		/// </summary>
		public void UpdateIdLookup() {
			idLookup.Clear();
			foreach (Map.MapObject obj in objects) {
				idLookup[obj.id] = obj;
			}			
		}
		
		/// <summary>
		/// Each object claims a size-by-size block of cells reaching left and down from its (x, y),
		/// which acts as the top-right corner. For example, size 3 at (10, 8) covers x 8 to 10 and
		/// y 6 to 8. Where footprints overlap, the object later in the list takes the cell.
		/// </summary>
		void UpdatePositionLookup() {
			positionLookup.Clear();
			buildingCount.Clear();
			foreach (Map.MapObject mapObject in objects) {
				MasterFieldObject.Element element = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(mapObject.master_field_object_id);
				int size = element.Size;
				for (int x = 0; x < size; x++) {
					for (int y = 0; y < size; y++) {
						positionLookup [new Vector3(mapObject.x - x, mapObject.y - y, 0)] = mapObject;
					}
				}
				if (mapObject.master_field_object_id == 100000) {
					palace = mapObject;
				}
				// The count is stored as ushort, so it wraps to 0 after 65535 objects with the
				// same master id.
				if (buildingCount.ContainsKey (mapObject.master_field_object_id)) {
					buildingCount[mapObject.master_field_object_id] = (ushort)(buildingCount [mapObject.master_field_object_id] + 1);
				} else {
					buildingCount[mapObject.master_field_object_id] = (ushort)1;
				}
			}
		}
		/// <summary>
		/// Rebuilds both indexes from the list. Call it after any change to list membership, ids,
		/// positions or master ids.
		/// </summary>
		public void OnFieldChange() {
			UpdateIdLookup();
			UpdatePositionLookup();
		}
		
		/// <summary>
		/// Returns null when the id is unknown or the id index has not been built yet.
		/// </summary>
		public Map.MapObject FindById(int id) {
			Map.MapObject obj = null;
			this.idLookup.TryGetValue(id, out obj);
			return obj;
		}

		/// <summary>
		/// Linear scan in list order that returns the first match. It does not use the indexes, so
		/// it works before OnLoad.
		/// </summary>
		public Map.MapObject FindByFieldLayoutId(UInt64 fieldLayoutId) {
			foreach (Map.MapObject mapObject in objects) {
				if (mapObject.field_layout_id == fieldLayoutId) {
					return mapObject;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks target_field_layout_id on every object regardless of its type and returns the
		/// first match in list order.
		/// </summary>
		public Map.MapObject FindAlchemistHouseByTargetFieldLayoutId(UInt64 fieldLayoutId) {
			foreach (Map.MapObject mapObject in objects) {
				if (mapObject.target_field_layout_id == fieldLayoutId) {
					return mapObject;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks for master id 110000, the same id that RepairUnionFlag assigns. Returns the first
		/// match or null.
		/// </summary>
		public Map.MapObject GetUnionFlag() {
			foreach (Map.MapObject mapObject in objects) {
				if (mapObject.master_field_object_id == 110000) {
					return mapObject;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new list on each call, in list order. Changing the returned list does not
		/// change the map.
		/// </summary>
		public List<Map.Gate> GetGateList() {
			List<Map.Gate> result = new List<Map.Gate>();
			foreach (Map.MapObject mapObject in objects) {
				if (mapObject is Map.Gate) {
					result.Add (mapObject as Map.Gate);
				}
			}
			return result;
		}

		/// <summary>
		/// Leaves out blacksmiths in the Building state. GetAllBlacksmithList below keeps them.
		/// </summary>
		public List<Map.Blacksmith> GetBlacksmithList() {
			List<Map.Blacksmith> result = new List<Map.Blacksmith>();
			foreach (Map.MapObject mapObject in objects) {
				if (mapObject is Map.Blacksmith && !mapObject.IsBuilding()) {
					result.Add (mapObject as Map.Blacksmith);
				}
			}
			return result;
		}

		public List<Map.Blacksmith> GetAllBlacksmithList() {
			List<Map.Blacksmith> result = new List<Map.Blacksmith>();
			foreach (Map.MapObject mapObject in objects) {
				if (mapObject is Map.Blacksmith) {
					result.Add (mapObject as Map.Blacksmith);
				}
			}
			return result;
		}

		
		/// <summary>
		/// Searches only blacksmiths that are not being built and compares each one's rune with ==
		/// against the given rune.
		/// </summary>
		public Map.Blacksmith FindBlacksmith(Player.Rune rune) {
			foreach (Map.Blacksmith blacksmith in GetBlacksmithList()) {
				if (blacksmith.rune == rune) {
					return blacksmith;
				}
			}
			return null;
		}
	
		/// <summary>
		/// Returns the first finished blacksmith that has no rune assigned, or null.
		/// </summary>
		public Map.Blacksmith FindAvailableBlacksmith() {
			foreach (Map.Blacksmith blacksmith in GetBlacksmithList()) {
				if (!blacksmith.IsBuilding() && blacksmith.rune == null) {
					return blacksmith;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds up the free capacity gate by gate and returns the gate at which the running total
		/// first reaches value. For example, with free values 5, 3 and 4 and value 7, the total
		/// goes 5 and then 8, so the second gate is returned even though it alone has only 3 free.
		/// A value of 0 or less returns the first gate. Returns null when there are no gates or the
		/// total never reaches value.
		/// </summary>
		public Map.Gate FindAvailableGate(int value) {
			List<Map.Gate> gates = GetGateList();
			int sum = 0;
			foreach (Map.Gate gate in gates) {
				sum += gate.AvailableValue;
				if (value <= sum) {
					return gate;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the level of the first object with master id 106000, or 0 when there is none.
		/// </summary>
		public int GetTrainingCenterLevel() {
			foreach (Map.MapObject mapObject in objects) {
				if (mapObject.master_field_object_id == 106000) {
					return mapObject.field_object_level;
				}
			}
			return 0;
		}

		/// <summary>
		/// Any cell inside a footprint returns the object that owns it. Empty cells return null.
		/// </summary>
		public MapObject FindByPosition(int x, int y) {
			MapObject obj = null;
			positionLookup.TryGetValue(new Vector3(x, y, 0), out obj);
			return obj;
		}

		/// <summary>
		/// Rounds both coordinates up. A Portal point such as (9.5, 6.5) becomes cell (10, 7),
		/// which lies inside the footprint of its own object.
		/// </summary>
		public MapObject FindByPosition(Vector3 position) {
			int x = Mathf.CeilToInt(position.x);
			int y = Mathf.CeilToInt(position.y);
			return FindByPosition(x, y);
		}
	
		/// <summary>
		/// Logs the error and returns when the id is unknown. Coordinates are cast to byte, and
		/// only the position and count indexes are rebuilt.
		/// </summary>
		public void Move(int id, int x, int y) {
			var mapObject = this.FindById(id);
			if (mapObject == null) {
				ErrorEngine.LogError("no map object found for id=" + id);
				return;
			}
			mapObject.setPosition((byte)x, (byte)y);
			UpdatePositionLookup();
		}

		/// <summary>
		/// Reads the palace field directly, so it throws NullReferenceException if no palace has
		/// been seen by a rebuild.
		/// </summary>
		public ushort GetPalaceLevel() {
			return palace.field_object_level;
		}

		public MapObject Palace {
			get {
				return this.palace;
			}
		}
		/// <summary>
		/// Reads the build time from the level-1 upgrade row for the master id. For example, with
		/// now 1000 and build time 60, the object starts in Building with end time 1060. With a
		/// build time of 0 it starts Idle with end time 1000. Its field layout id is 0,
		/// last_update_time comes from the server clock rather than from now, and the factory picks
		/// the subclass. Both indexes are rebuilt before the object is returned.
		/// </summary>
		public Map.MapObject Add(int mapObjectId, uint masterFieldObjectId, Grid grid, long now) {
			uint fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(masterFieldObjectId, 1);
			long buildTime = MasterFieldObjectLevelUpgrade.GetTimeToCompleteByFieldObjectLevelId(fieldObjectLevelId);
			long endTime = now + buildTime;
			MapObject mapObject = MapObjectFactory.Create(mapObjectId, 0, (byte)grid.x, (byte)grid.y, masterFieldObjectId, 1, buildTime > 0 ? Map.MapObject.State.Building : Map.MapObject.State.Idle, endTime, AnimalMain.Instance.UserData.GetServerTime(), false, 0, 0, 0, 0, 0, 0);
			objects.Add(mapObject);
			OnFieldChange();

			return mapObject;
		}
		
		/// <summary>
		/// Removes the first entry equal to mapObject. The indexes are rebuilt even when nothing
		/// was removed.
		/// </summary>
		public void Remove(Map.MapObject mapObject) {
			objects.Remove(mapObject);
			OnFieldChange();
		}
		
		/// <summary>
		/// Logs a warning and does nothing when the id is not in the id index.
		/// </summary>
		public void Remove(int id) {
			Map.MapObject mapObject = FindById(id);
			if(mapObject == null) {
				ErrorEngine.LogWarning("no object for " + id);
				return;
			}
			Remove(mapObject);
		}

		/// <summary>
		/// Reads from the count index, so the result is only as current as the last rebuild.
		/// Unknown ids give 0.
		/// </summary>
		public int CountByMasterFieldObjectId(uint fieldObjectId) {
			ushort result = 0;
			buildingCount.TryGetValue (fieldObjectId, out result);
			return result;
		}
		
		public int CountBlacksmith() {
			return this.CountByMasterFieldObjectId(108000);
		}

		/// <summary>
		/// Adds up soldier capacity for the matching objects. Objects still being built add 0
		/// because GetCapacity returns 0 for them.
		/// </summary>
		public uint CountSumSoliderCapacity(uint targetFieldObjectId) {
			uint sum = 0;
			foreach (MapObject mapObject in objects) {
				if (mapObject.master_field_object_id == targetFieldObjectId) {
					sum += (uint)mapObject.SoldierCapacity;
				}
			}
			return sum;
		}

		/// <summary>
		/// Adds up materia capacity over resource facilities, leaving out master id 103000.
		/// </summary>
		public long CountSumMateria() {
			long sum = 0;
			foreach (MapObject mapObject in objects) {
				if (MasterFieldObject.IsResourceFacility(mapObject.master_field_object_id) && mapObject.master_field_object_id != 103000) {
					sum += mapObject.MateriaCapacity;
				}
			}
			return Convert.ToInt64(sum);
		}

		/// <summary>
		/// Unlike the materia total, this one includes every resource facility.
		/// </summary>
		public long CountSumOrb() {
			long sum = 0;
			foreach (MapObject mapObject in objects) {
				if (MasterFieldObject.IsResourceFacility(mapObject.master_field_object_id)) {
					sum += mapObject.OrbCapacity;
				}
			}
			return Convert.ToInt64(sum);
		}

		public List<MapObject> GetListByFieldObjectId(uint masterFieldObjectId) {
			List<MapObject> mapObjectList = new List<MapObject>();
			foreach (MapObject mapObject in this.objects) {
				if (mapObject.master_field_object_id == masterFieldObjectId) {
					mapObjectList.Add(mapObject);
				}
			}
			return mapObjectList;
		}

		public List<MapObject> GetLordSquareList() {
			return GetListByFieldObjectId(107000);
		}

		/// <summary>
		/// Sorted by field layout id in ascending order. A barrack created by Add has layout id 0,
		/// so it sorts first until SetFieldLayoutId is called.
		/// </summary>
		public List<Map.Barrack> GetBarrackList() {
			List<Map.Barrack> barrackList = new List<Map.Barrack>();
			foreach (MapObject mapObject in objects) {
				if (mapObject is Map.Barrack) {
					barrackList.Add(mapObject as Map.Barrack);
				}
			}
			barrackList.Sort((left, right) => left.field_layout_id.CompareTo(right.field_layout_id));
			return barrackList;
		}
	
		/// <summary>
		/// Returns null when there is none and throws when more than one object has master id
		/// 106000.
		/// </summary>
		public MapObject GetTrainingCenter() {
			List<MapObject> list = GetListByFieldObjectId(106000);
			if (list.Count == 0) {
				return null;
			} else if (list.Count > 1) {
				throw new InvalidOperationException("too many training center");
			}
			return list[0];
		}

		/// <summary>
		/// Returns trap objects whose devastated flag is set, in list order.
		/// </summary>
		public List<Map.MapObject> GetDevastatedTrapList() {
			List<Map.MapObject> list = new List<MapObject>();
			foreach (MapObject mapObject in objects) {
				if (MasterFieldObject.IsTrap(mapObject.master_field_object_id) 
				    && mapObject.devastated) {
					list.Add(mapObject);
				}
			}
			return list;
		}

		public class MapObjectFactory {
			public static MapObject Create(JsonData jsonObject) {
				// Every JSON object gets id -1, the value that SetId treats as unset. The level
				// goes through int before ushort, and target_field_layout_id is read as uint and
				// then widened to ulong.
				return Create(-1,
				              (ulong)jsonObject["field_layout_id"],
				              (byte)jsonObject["x"],
				              (byte)jsonObject["y"],
				              (uint)jsonObject["master_field_object_id"],
				              (ushort)(int)jsonObject["field_object_level"],
				              (MapObject.State)(byte)jsonObject["state"],
				              (long)jsonObject["end_time"],
				              (long)jsonObject["last_update_time"],
				              (bool)jsonObject["devastation"],
				              (uint)jsonObject["orb"],
				              (uint)jsonObject["materia"],
				              (uint)jsonObject["target_field_layout_id"],
				              (uint)jsonObject["lord_master_field_object_id"],
				              (uint)jsonObject["player_rune_id"],
				              (ushort)jsonObject["ammo"]
				             );
			}

			public static MapObject Create(int id,
			                               ulong field_layout_id,
			                               byte x,
			                               byte y,
			                               uint master_field_object_id,
			                               ushort field_object_level,
			                               MapObject.State state,
			                               long end_time,
			                               long last_update_time,
			                               bool devastated,
			                               uint orb,
			                               uint materia,
			                               ulong target_field_layout_id,
			                               uint lord_master_field_object_id,
			                               uint player_rune_id,
			                               ushort ammo
			                              ) {
				// Gate, Barrack, Blacksmith and AlchemistHouse are built through the shorter base
				// constructor. For these types last_update_time, devastated, orb, materia, the
				// lord id and ammo are not kept. Blacksmith keeps the rune id and AlchemistHouse
				// keeps the target layout id. Every other master id becomes a plain MapObject that
				// keeps all fields.
				switch (master_field_object_id) {
				case 105000:
					return new Map.Gate(id,
					                    field_layout_id,
					                    x,
					                    y,
					                    master_field_object_id,
					                    field_object_level,
					                    state,
					                    end_time);
				case 104000:
					return new Map.Barrack(id,
					                       field_layout_id,
					                       x,
					                       y,
					                       master_field_object_id,
					                       field_object_level,
					                       state,
					                       end_time);
				case 108000:
					return new Map.Blacksmith(id,
					                          field_layout_id,
					                          x,
					                          y,
					                          master_field_object_id,
					                          field_object_level,
					                          state,
					                          end_time,
					                          player_rune_id);
				case 109000:
					return new Map.AlchemistHouse(id,
					                              field_layout_id,
					                              x,
					                              y,
					                              master_field_object_id,
					                              field_object_level,
					                              state,
					                              end_time,
					                              target_field_layout_id);
				default:
					return new Map.MapObject(id,
					                         field_layout_id,
					                         x,
					                         y,
					                         master_field_object_id,
					                         field_object_level,
					                         state,
					                         end_time,
					                         last_update_time,
					                         devastated,
					                         orb,
					                         materia,
					                         target_field_layout_id,
					                         lord_master_field_object_id,
					                         player_rune_id,
					                         ammo);
				}
			}
		}

		/// <summary>
		/// The master element and level element are looked up once at construction. Upgrade and
		/// RepairUnionFlag look them up again, but SetFieldObjectId changes only the id and leaves
		/// both cached rows as they were.
		/// </summary>
		public class MapObject {

			/// <summary>
			/// Stored as a byte, with values in declaration order starting at Idle = 0. The factory
			/// casts the JSON state number straight to this enum.
			/// </summary>
			public enum State : byte {
				Idle,
				Building,
				Upgrading,
				Removing,
				Repairing,
				UnitUpgrading,
				SoldierProducing,
				Restoring,
				Removed,
			}

			public int id { get; private set; }
			public UInt64 field_layout_id { get; private set; }
			public byte x { get; private set; }
			public byte y { get; private set; }
			public uint master_field_object_id { get; private set; }
			public ushort field_object_level { get; private set; }
			public State state { get; protected set; }
			public long end_time { get; protected set; }
			public bool devastated { get; private set; }
			public long last_update_time { get; private set; }
			public uint orb { get; private set; }
			public uint materia { get; private set; }
			public ulong target_field_layout_id { get; private set; }
			public uint lord_master_field_object_id { get; private set; }
			public uint player_rune_id { get; private set; }
			public ushort ammo { get; private set; }
		
			/// <summary>
			/// The cached rows that GetCapacity, Portal and the subclasses read.
			/// </summary>
			public MasterFieldObject.Element masterFieldObject { get; private set; }
			public MasterFieldObjectLevel.Element masterFieldObjectLevel { get; private set; }

			/// <summary>
			/// Holds a single listener, and SetOnStateChange replaces it. Only SetState calls it,
			/// so code that assigns state directly, such as Blacksmith, does not notify it.
			/// </summary>
			private Action<State> onStateChange;
			

			/// <summary>
			/// Shorter constructor used by the subclasses. It narrows x and y to byte and the level
			/// to ushort, and leaves the other fields at their defaults.
			/// </summary>
			public MapObject(int id, 
			                 UInt64 field_layout_id, 
			                 int x, 
			                 int y,
			                 uint master_field_object_id,
			                 int field_object_level,
			                 State state,
			                 long end_time
			                ) {
				this.id = id;
				this.field_layout_id = field_layout_id;
				this.x = (byte)x;
				this.y = (byte)y;
				this.master_field_object_id = master_field_object_id;
				this.field_object_level = (ushort)field_object_level;
				this.state = state;
				this.end_time = end_time;

				masterFieldObject = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(master_field_object_id);
				masterFieldObjectLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(master_field_object_id, (ushort)field_object_level);
			}
			
			public MapObject(int id, 
			                 UInt64 field_layout_id, 
			                 byte x, 
			                 byte y,
			                 uint master_field_object_id,
			                 ushort field_object_level,
			                 State state,
			                 long end_time,
			                 long last_update_time,
			                 bool devastated,
			                 uint orb,
			                 uint materia,
			                 ulong target_field_layout_id,
			                 uint lord_master_field_object_id,
			                 uint player_rune_id,
			                 ushort ammo
			                 ) {
				this.id = id;
				this.field_layout_id = field_layout_id;
				this.x = x;
				this.y = y;
				this.master_field_object_id = master_field_object_id;
				this.field_object_level = field_object_level;
				this.state = state;
				this.end_time = end_time;
				this.last_update_time = last_update_time;
				this.devastated = devastated;
				this.orb = orb;
				this.materia = materia;
				this.target_field_layout_id = target_field_layout_id;
				this.lord_master_field_object_id = lord_master_field_object_id;
				this.player_rune_id = player_rune_id;
				this.ammo = ammo;
				
				masterFieldObject = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(master_field_object_id);
				masterFieldObjectLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(master_field_object_id, field_object_level);
			}

			/// <summary>
			/// Logs an error when the id is already 0 or more, but overwrites it anyway.
			/// </summary>
			public void SetId(int id) {
				if (this.id >= 0) {
					ErrorEngine.LogError("attempting to set id again. before=" + this.id + ", after=" + id);
				}
				this.id = id;
			}
			public void SetFieldObjectId(uint fieldObjectId) {
				this.master_field_object_id = fieldObjectId;
			}
			public void SetFieldLayoutId(ulong fieldLayoutId) {
				this.field_layout_id = fieldLayoutId;
			}
			/// <summary>
			/// Changes only this object. Map.Move rebuilds the position index afterwards.
			/// </summary>
			public void setPosition(byte x, byte y) {
				this.x = x;
				this.y = y;
			}
			public void SetLastUpdateTime(long time) {
				this.last_update_time = time;
			}

			public void SetOnStateChange(Action<State> action) {
				this.onStateChange = action;
			}
			
			/// <summary>
			/// The listener is called after the new state is stored. On Removed it is called one
			/// last time and then dropped, so later state changes notify no one.
			/// </summary>
			public void SetState(State state) {
				this.state = state;
				if (onStateChange != null) {
					onStateChange(state);
				}
				if (state == State.Removed) {
					this.onStateChange = null;
				}
			}
			public void SetEndTime(long time) {
				this.end_time = time;
			}

			public void SetMateria(uint materia) {
				this.materia = materia;
			}
			public void SetOrb(uint orb) {
				this.orb = orb;
			}

			public void SetTargetFieldLayoutId(ulong targetFieldLayoutId) {
				this.target_field_layout_id = targetFieldLayoutId;
			}

			protected virtual void OnUpgrade() {
			}
			
			/// <summary>
			/// Raises the level by one, reloads the level row, and then runs the subclass hook.
			/// Barrack uses the hook to clear its cached capacity row.
			/// </summary>
			public void Upgrade() {
				this.field_object_level = (byte)(this.field_object_level + 1);
				masterFieldObjectLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(master_field_object_id, this.field_object_level);
				OnUpgrade();
			}

			/// <summary>
			/// Turns the object into master id 110000 at level 1 under a new id and reloads both
			/// master rows. State and position stay as they were. The map's indexes do not change
			/// until OnFieldChange runs.
			/// </summary>
			public void RepairUnionFlag(int newId) {
				this.id = newId;
				this.master_field_object_id = 110000;
				this.field_object_level = 1;
				masterFieldObject = MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(110000);
				masterFieldObjectLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(110000, 1);
			}

			public void SetDevastated(bool devastated) {
				this.devastated = devastated;
			}

			public void SetLord(uint masterFieldObjectId) {
				this.lord_master_field_object_id = masterFieldObjectId;
			}

			public bool IsLordSquare() {
				return master_field_object_id == 107000;
			}

			/// <summary>
			/// True only for a lord square that is neither being repaired nor having a unit
			/// upgraded.
			/// </summary>
			public bool CanBringLordToBattle() {
				return IsLordSquare() && state != State.Repairing && state != State.UnitUpgrading;
			}

			public bool IsGate() {
				return master_field_object_id == 105000;
			}

			public bool IsTrainingCenter() {
				return master_field_object_id == 106000;
			}

			public bool IsIdle() {
				return state == State.Idle;
			}
			
			public bool IsBuilding() {
				return state == State.Building;
			}
			
			public bool IsUpgrading() {
				return state == State.Upgrading;
			}
		
			public bool IsReparing() {
				return state == State.Repairing;
			}

			public bool IsRemoving() {
				return state == State.Removing;
			}

			public bool IsUnitUpgrading() {
				return state == State.UnitUpgrading;
			}

			public bool IsNatureObject() {
				return this.masterFieldObject.IsNatureObject();
			}

			public bool IsDecorationObject() {
			     return this.masterFieldObject.IsDecorationObject();
			}

			/// <summary>
			/// The next level is capped at the maximum. For example, an object at level 5 of 5
			/// checks the level-5 row again. Throws ArgumentException when the level or upgrade row
			/// is missing, and returns true when that upgrade takes zero time.
			/// </summary>
			public bool IsUpgradeImmediate() {
				int maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel( master_field_object_id );
				int nextLevel = field_object_level + 1 <= maxLevel ? field_object_level + 1 : maxLevel;
				
				MasterFieldObjectLevel.Element masterNextLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(master_field_object_id, (ushort)nextLevel);
				if (masterNextLevel == null) {
					throw new ArgumentException("invalid id " + master_field_object_id + " level " + nextLevel);
				}
				var upgradeElement = MasterBase<uint, MasterFieldObjectLevelUpgrade, MasterFieldObjectLevelUpgrade.Element>.Get(masterNextLevel.Id);
				if (upgradeElement == null) {
					throw new ArgumentException("invalid id " + masterNextLevel.Id);
				}
				return upgradeElement.TimeToComplete == 0;
			}

			/// <summary>
			/// Does not depend on this instance. It checks whether level 1 of master id 110000 has
			/// a zero-time upgrade row and throws when either row is missing.
			/// </summary>
			public bool ShouldRepairUnionFlagImmediately() {
				var masterLevel1 = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(110000, 1);
				if (masterLevel1 == null) {
					throw new ArgumentException("invalid id " + 110000u + " level " + 1);
				}
				var upgradeElement = MasterBase<uint, MasterFieldObjectLevelUpgrade, MasterFieldObjectLevelUpgrade.Element>.Get(masterLevel1.Id);
				if (upgradeElement == null) {
					throw new ArgumentException("invalid id " + masterLevel1.Id);
				}
				return upgradeElement.TimeToComplete == 0;
			}

			public bool IsDestroyedUnionFlag() {
				return master_field_object_id == 164000;
			}

			/// <summary>
			/// The type byte selects the capacity kind: 0 for materia, 1 for orb, 2 for soldiers.
			/// Returns 0 when no row exists or while Building. Other states, Upgrading included,
			/// still report the current level.
			/// </summary>
			private int GetCapacity(byte type) {
				var capacityElement = MasterFieldResourceLevel.GetByFieldObjectLevelIdAndType(masterFieldObjectLevel.Id, type);
				if (capacityElement == null || IsBuilding()) {
					return 0;
				}
				return Convert.ToInt32(capacityElement.Capacity);
			}

			public int MateriaCapacity {
				get {
					return GetCapacity(0);
				}
			}

			public int OrbCapacity {
				get {
					return GetCapacity(1);
				}
			}

			public int SoldierCapacity {
				get {
					return GetCapacity(2);
				}
			}

			/// <summary>
			/// The point is half a cell left of the anchor and half the footprint below it. For
			/// example, size 3 at (10, 8) gives (9.5, 6.5). Barrack passes this point to its
			/// produce callback.
			/// </summary>
			public Vector3 Portal {
				get {
					float x = this.x - 0.5f;
					float y = this.y - this.masterFieldObject.Size / 2f;
					return new Vector3(x, y, 0);
				}
			}

			public override string ToString() {
				return string.Format("layout_id={0}, master={1}, state={2}, end_time={3}", field_layout_id, master_field_object_id, state, end_time);
			}
		}

		/// <summary>
		/// Idle depends only on whether a Target object has been set. target_field_layout_id is
		/// stored separately and is not resolved to Target here.
		/// </summary>
		public class AlchemistHouse : MapObject {
			public bool Idle {
				get {
					return this.Target == null;
				}
			}

			public MapObject Target {
				get;
				private set;
			}

			public AlchemistHouse(int id, 
			                      UInt64 field_layout_id, 
			                      int x, 
			                      int y,
			                      uint master_field_object_id,
			                      int field_object_level,
			                      State state,
			                      long end_time,
			                      UInt64 target_field_layout_id
			                      ) : base(id, field_layout_id, x, y, master_field_object_id, field_object_level, state, end_time) {
				this.SetTargetFieldLayoutId(target_field_layout_id);
			}
			
			public void SetTarget(MapObject target) {
				this.Target = target;
			}
			
			public void Free() {
				this.Target = null;
			}
		}

		/// <summary>
		/// The production queue starts empty. The soldier capacity row is loaded when first needed
		/// and cleared by OnUpgrade, so it is reloaded for the new level.
		/// </summary>
		public class Barrack: MapObject {

			MasterFieldResourceLevel.Element masterResourceLevel;
			Player.ProduceQueue produceQueue = new Player.ProduceQueue();

			public Barrack(int id, 
			               UInt64 field_layout_id, 
			               int x, 
			               int y,
			               uint master_field_object_id,
			               int field_object_level,
			               State state,
			               long end_time
			               ) : base(id, field_layout_id, x, y, master_field_object_id, field_object_level, state, end_time) {
			}

			/// <summary>
			/// Returns a copy of the queue tagged with this barrack's layout id, so changes to the
			/// copy do not touch the live queue.
			/// </summary>
			public Player.ProduceQueue CloneQueue() {
				Player.ProduceQueue queue = produceQueue.Clone();
				queue.virtual_field_layout_id = field_layout_id;
				return queue;
			}

			/// <summary>
			/// Type 2 is the soldier capacity row. Throws when the current level has no such row.
			/// </summary>
			void SetMasterResourceLevel() {
				const byte typeSoldierCapacity = 2;
				masterResourceLevel = MasterFieldResourceLevel.GetByFieldObjectLevelIdAndType(masterFieldObjectLevel.Id, typeSoldierCapacity);
				if (masterResourceLevel == null) {
					throw new InvalidOperationException("no master resource level for " + this);
				}
			}

			protected override void OnUpgrade() {
				masterResourceLevel = null;
			}

			/// <summary>
			/// Compares this barrack's level with the barrack level that the soldier's level-1
			/// unlock row requires.
			/// </summary>
			public bool IsSoldierUnlocked(uint masterFieldObjectId) {
				MasterFieldObjectLevelUnlock.Element unlock = GetMasterUnlock(masterFieldObjectId);
				return this.field_object_level >= unlock.Required;
			}

			public int GetRequiredLevel(uint masterFieldObjectId) {
				MasterFieldObjectLevelUnlock.Element unlock = GetMasterUnlock (masterFieldObjectId);
				return (int)unlock.Required;
			}
		
			/// <summary>
			/// Requires exactly one unlock row for the soldier's level 1, and it must be of type
			/// BarrackLevel. Anything else throws InvalidOperationException.
			/// </summary>
			public MasterFieldObjectLevelUnlock.Element GetMasterUnlock(uint masterFieldObjectId) {
				uint fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(masterFieldObjectId, 1);
				List<MasterFieldObjectLevelUnlock.Element> unlocks = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(fieldObjectLevelId);
				if (unlocks.Count != 1) {
					throw new InvalidOperationException("unexpected # of unlocks " + unlocks.Count);
				}
				var unlock = unlocks[0];
				if (unlock.Type != MasterFieldObjectLevelUnlock.RequiredType.BarrackLevel) {
					throw new InvalidOperationException("unsupported type " + unlock.Type);
				}
				return unlock;
			}

			public int Capacity {
				get {
					if (masterResourceLevel == null) {
						SetMasterResourceLevel();
					}
					return (int)masterResourceLevel.Capacity;
				}
			}

			public int CurrentValue {
				get {
					return produceQueue.Value;
				}
			}

			public bool Idle {
				get {
					return produceQueue.IsEmpty;
				}
			}

			/// <summary>
			/// Returns the head soldier's value only once its finish time has been reached, and 0
			/// otherwise.
			/// </summary>
			public int GetValueRequired(long time) {
				if (!produceQueue.IsEmpty && produceQueue.first_finish_time <= time) {
					return produceQueue.PeekValue;
				}
				return 0;
			}

			public int PeekValue {
				get {
					return produceQueue.PeekValue;
				}
			}
			
			/// <summary>
			/// Returns 0 when the queue is empty.
			/// </summary>
			public uint NextSoldier {
				get {
					Player.ProduceQueue.Soldier next = produceQueue.Peek;
					if (next == null) {
						return 0;
					}
					return next.master_field_object_id;
				}
			}

			/// <summary>
			/// Set to the production time by Update each time a soldier is handed out, and reset to
			/// 0 by SetProduceQueue.
			/// </summary>
			public long LastFinishTime { get; private set; }
			
			/// <summary>
			/// Pushes the soldier, sets the state to SoldierProducing, which notifies the listener,
			/// and sets the end time to the queue's first finish time.
			/// </summary>
			public void Enqueue(uint masterFieldObjectId, long time) {
				produceQueue.Push(masterFieldObjectId, time);
				SetState(State.SoldierProducing);
				SetEndTime(produceQueue.first_finish_time);
			}

			/// <summary>
			/// Goes back to Idle only when the queue is now empty and the barrack was producing.
			/// The end time is left unchanged.
			/// </summary>
			public bool Cancel(uint masterFieldObjectId, long time) {
				bool remove = produceQueue.Cancel(masterFieldObjectId, time);
				if (produceQueue.IsEmpty && state == State.SoldierProducing) {
					SetState(State.Idle);
				}
				return remove;
			}

			public long GetTimeToComplete(long time, int value, out ListEx<BarrackSoldierMakeData> soldierList) {
				return produceQueue.GetTimeToComplete(time, value, out soldierList);
			}

			public long GetFirstFinishTime() {
				return produceQueue.first_finish_time;
			}

			/// <summary>
			/// Reads the head entry directly. NextSoldier shows that Peek can be null, so callers
			/// must make sure the queue is not empty.
			/// </summary>
			public long GetDuration() {
				return produceQueue.Peek.timeToComplete;
			}

			/// <summary>
			/// Same Idle rule as Cancel. Returns what TryPop reported.
			/// </summary>
			public bool TryDequeue(long time, out uint masterFieldObjectId) {
				var change = produceQueue.TryPop(time, out masterFieldObjectId);
				if (produceQueue.IsEmpty && state == State.SoldierProducing) {
					SetState(State.Idle);
				}
				return change;
			}

			public void GetInfo(long time, out ListEx<BarrackSoldierMakeData> soldiersInProduction, out int totalTimeToProduceAllSoldiers, out int timeRemainsToFinishProducingCurrentSoldier, out int totalTimeToProduceCurrentSoldier) {
				//BarrackInfoUI用
				soldiersInProduction = new ListEx<BarrackSoldierMakeData>();
				totalTimeToProduceAllSoldiers = 0;
				timeRemainsToFinishProducingCurrentSoldier = 0;
				totalTimeToProduceCurrentSoldier = 0;

				//製造中の兵士がいた場合の時間情報を算出し、BarrackSoldierMakeData1件目に情報をセットする
				if (produceQueue.soldierList.Count > 0) {
					Player.ProduceQueue.Soldier soldier = produceQueue.soldierList[0]; //ここで示す0番目は、最小の配列添字を表します。(≠製造兵数で1番目の存在するか・しないか！！)
					totalTimeToProduceCurrentSoldier = soldier.timeToComplete;
					// Negative when the first finish time has already passed, as it does for a
					// suspended queue.
					timeRemainsToFinishProducingCurrentSoldier = Convert.ToInt32(produceQueue.first_finish_time - time);
				}

				// For example, a head entry of quantity 2 at 30 each with 12 left, followed by
				// quantity 3 at 20 each: the loop adds 60 and 60 for 120, and the correction below
				// takes off 30 - 12 = 18, giving 102.
				foreach (Player.ProduceQueue.Soldier soldier in produceQueue.soldierList) {
					BarrackSoldierMakeData data = new BarrackSoldierMakeData(soldier.master_field_object_id, soldier.masterFieldObject.NameLwf, soldier.quantity);
					soldiersInProduction.Add(data);
					totalTimeToProduceAllSoldiers += soldier.timeToComplete * soldier.quantity;
				}
				//totalTimeToProduceAllSoldiersに現在生産中の兵士生産時間情報が既に加算されているため補正する。
				totalTimeToProduceAllSoldiers -= totalTimeToProduceCurrentSoldier - timeRemainsToFinishProducingCurrentSoldier;
			}

			/// <summary>
			/// Copies the first finish time and, for each entry, only the soldier id and quantity
			/// into the request shape. Per-soldier times are not included.
			/// </summary>
			public PlayerFieldMilitaryBarrackTrain.Request.ProduceQueue SnapShot() {
				var queue = new PlayerFieldMilitaryBarrackTrain.Request.ProduceQueue();
				queue.first_finish_time = produceQueue.first_finish_time;
				queue.soldier = new PlayerFieldMilitaryBarrackTrain.Request.ProduceQueue.Soldier[produceQueue.soldierList.Count];
				for (var i = 0; i < produceQueue.soldierList.Count; i++) {
					queue.soldier[i] = new PlayerFieldMilitaryBarrackTrain.Request.ProduceQueue.Soldier();
					queue.soldier[i].master_field_object_id = produceQueue.soldierList[i].master_field_object_id;
					queue.soldier[i].quantity = produceQueue.soldierList[i].quantity;
				}
				return queue;
			}

			/// <summary>
			/// Does nothing until the head soldier is due. At most one soldier is handed out per
			/// call, so a backlog is released one soldier per call.
			/// </summary>
			public void Update(long time, int availableValue, Action<Vector3, uint> onProduce) {
				if (produceQueue.soldierList == null || produceQueue.soldierList.Count <= 0) {
					return;
				}
				if (produceQueue.first_finish_time <= time) {
					if (produceQueue.soldierList[0].value > availableValue) {
						//Placeが見つからない場合は一時停止する
						//(一時停止した場合一部リソースは進む仕様)
						produceQueue.Suspend(time);
						return;
					}
					// Gives the callback the portal point and the popped soldier id, then records
					// the time.
					onProduce(Portal, produceQueue.Pop(time));
					LastFinishTime = time;
					if (produceQueue.IsEmpty && state == State.SoldierProducing) {
						SetState(State.Idle);
					} else {
						SetEndTime(produceQueue.first_finish_time);
					}
				}
			}

			/// <summary>
			/// Keeps the given queue object itself rather than a copy. An empty queue leaves the
			/// current state and end time unchanged.
			/// </summary>
			public void SetProduceQueue(Player.ProduceQueue queue) {
				this.produceQueue = queue;
				if (!produceQueue.IsEmpty) {
					SetState(State.SoldierProducing);
					SetEndTime(produceQueue.first_finish_time);	
				}
				LastFinishTime = 0;
			}

			/// <summary>
			/// A non-empty queue whose first finish time is strictly before now counts as stalled.
			/// </summary>
			public bool IsSuspended(long now) {
				if (produceQueue.IsEmpty) {
					return false;
				}
				return produceQueue.first_finish_time < now;
			}

			public override string ToString() {
				return base.ToString() + " produceQueue: " + produceQueue;
			}
		}

        /// <summary>
        /// Runs the rune repair cycle: Repair starts it, and Update completes it once the end time
        /// is reached. State is assigned directly here, so the state listener is not called.
        /// playerRuneId comes from construction, while rune is set separately.
        /// </summary>
        public class Blacksmith : MapObject {
            
            public Player.Rune rune { get; set; }
            public readonly UInt64 playerRuneId;
            
            public Blacksmith (int id,
                ulong field_layout_id,
                int x,
                int y,
                uint master_field_object_id,
                int field_object_level,
                State state,
                long end_time,
                ulong player_rune_id
            ) : base (id, field_layout_id, x, y, master_field_object_id, field_object_level, state, end_time) {
                playerRuneId = player_rune_id;
            }
            
            public bool IsRepairing () {
                return state == State.Repairing;
            }
            
            public void Repair (Player.Rune rune, long endTime) {
                this.rune = rune;
                this.end_time = endTime;
                this.state = State.Repairing;
            }
            
            /// <summary>
            /// Expects rune to be set. It marks the rune repaired, then clears it and returns to
            /// Idle with end time 0.
            /// </summary>
            public void FinishRepair () {
                this.end_time = 0;
                this.state = State.Idle;
                this.rune.SetRepaired ();
                this.rune = null;
            }
            
            /// <summary>
            /// Clears the rune without marking it repaired.
            /// </summary>
            public void CancelRepair () {
                this.end_time = 0;
                this.state = State.Idle;
                this.rune = null;
            }
            
            /// <summary>
            /// Returns true only on the call that completes the repair.
            /// </summary>
            public bool Update (long now) {
                if (IsRepairing () && end_time <= now) {
                    FinishRepair ();
                    return true;
                }
                return false;
            }
            
            public bool Idle {
                get {
                    return state == State.Idle;
                }
            }
            
            /// <summary>
            /// Repair time is subtracted from the end time and the result capped at the current
            /// server time. For example, end 500 with repair time 200 gives 300 when now is 350,
            /// and 250 when now is 250. With no rune, the repair time is 0.
            /// </summary>
            public long GetStartTime () {
                var startTime = end_time - GetTimeToComplete ();
                return startTime <= ServerTime.Instance.Now ? startTime : ServerTime.Instance.Now;
            }
            
            /// <summary>
            /// Reads the repair time from the master row for the rune. Returns 0 when no rune is
            /// set.
            /// </summary>
            public long GetTimeToComplete () {
                if (rune == null) {
                    return 0;
                }
                var element = MasterBase<uint, MasterFieldLordRune, MasterFieldLordRune.Element>.Get(rune.master_rune_id);
                return element.RepairTime;
            }
        }

        /// <summary>
        /// CurrentValue adds up the value of the soldiers assigned here, and TotalValue comes from
        /// the level's soldier capacity row, which is 0 while Building. AddSoldier does not check
        /// against TotalValue, so AvailableValue can drop below zero.
        /// </summary>
        public class Gate : MapObject {
            public int CurrentValue { get; private set; }
            public int TotalValue {
                get {
                    if (IsBuilding()) {
                        return 0;
                    }
                    const byte typeSoldierCapacity = 2;
                    var capacity = MasterFieldResourceLevel.GetByFieldObjectLevelIdAndType(masterFieldObjectLevel.Id, typeSoldierCapacity);
                    return (int)capacity.Capacity;
                }
            }

            public int AvailableValue {
                get {
                    return TotalValue - CurrentValue;
                }
            }
			
            public Gate(int id, 
                        UInt64 field_layout_id, 
                        int x, 
                        int y,
                        uint master_field_object_id,
                        int field_object_level,
                        State state,
                        long end_time
			           ) : base(id, field_layout_id, x, y, master_field_object_id, field_object_level, state, end_time) {
                this.CurrentValue = 0;
            }
						
            public void AddSoldier(uint masterFieldObjectId) {
                CurrentValue += MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(masterFieldObjectId).Value;
            }

            /// <summary>
            /// Subtracts the soldier's master value and clamps at 0 with a warning.
            /// </summary>
            public void RemoveSoldier(uint masterFieldObjectId) {
                CurrentValue -= MasterBase<uint, MasterFieldObject, MasterFieldObject.Element>.Get(masterFieldObjectId).Value;
                if (CurrentValue < 0) {
                    ErrorEngine.LogWarning("minus value " + this);
                    CurrentValue = 0;
                }
            }

            /// <summary>
            /// Idle gives the current capacity. Building past its end time reads the current
            /// level's row directly, while before the end time TotalValue gives 0. Upgrading past
            /// its end time uses the next level's row, so level 2 reads level 3. Any other state
            /// throws InvalidOperationException.
            /// </summary>
            public int GetExpectedCapacity(long time) {
                switch (state) {
                case State.Idle:
                    return TotalValue;
                case State.Building:
                    if (time >= this.end_time) {
                        const byte typeSoldierCapacity = 2;
                        var capacity = MasterFieldResourceLevel.GetByFieldObjectLevelIdAndType(masterFieldObjectLevel.Id, typeSoldierCapacity);
                        return (int)capacity.Capacity;
                    } else {
                        return TotalValue;
                    }
                case State.Upgrading:
                    if (time >= this.end_time) {
                        uint nextLevel = this.field_object_level + 1u;
                        MasterFieldObjectLevel.Element nextMasterLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(this.master_field_object_id, (ushort)nextLevel);
                        const byte typeSoldierCapacity = 2;
                        var capacity = MasterFieldResourceLevel.GetByFieldObjectLevelIdAndType(nextMasterLevel.Id, typeSoldierCapacity);
                        return (int)capacity.Capacity;
                    } else {
                        return TotalValue;
                    }
                default:
                    throw new InvalidOperationException("invalid state " + state);
                }
            }

            /// <summary>
            /// Clears the assigned soldier value. Capacity from master data is not affected.
            /// </summary>
            public void Reset() {
                CurrentValue = 0;
            }

            public override string ToString() {
                return base.ToString() + String.Format(", gate={0}/{1}", this.CurrentValue, this.TotalValue);
            }
        }
	}
}
