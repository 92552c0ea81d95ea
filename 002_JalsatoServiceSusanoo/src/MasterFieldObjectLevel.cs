/*
 * Holds one row per level of each field object, tying a field object id and level to its row id,
 * hit points and LWF level. OnLoad walks All once and fills two static maps keyed by the (field
 * object id, level) pair. Lookups by row id go through the base Get, while lookups by pair read
 * those maps, so the pair lookups work only after OnLoad has filled them. Missing data is logged
 * and answered with 0, null or false rather than an exception, and the max-level and list queries
 * scan All on every call.
 */
using System;
using System.Collections.Generic;
using Jalsato.Ville;


namespace Jalsato.Service.Susanoo
{

	public class MasterFieldObjectLevel : MasterBase<uint, MasterFieldObjectLevel, MasterFieldObjectLevel.Element>
	{
		public class Element
		{
			public Element () { }

			public uint Id { get; protected set; }
			public uint MasterFieldObjectId { get; protected set; }
			public ushort FieldObjectLevel { get; protected set; }
			public ushort Hp { get; protected set; }
			public ushort LwfLevel { get; protected set; }
		}

		/// <summary>
		/// 汎用データベース: id
		/// つけた方法: key: masterFieldObjectId & fieldObjectLevel
		/// </summary>
		public static Dictionary<Tuple<uint, ushort>, uint> idByFieldObjectIdAndLevel;
		/// <summary>
		/// Uses the same pair key as idByFieldObjectIdAndLevel and is filled in the same loop, so
		/// both maps always hold the same keys.
		/// </summary>
		public static Dictionary<Tuple<uint, ushort>, ushort> lwfLevelByFieldObjectIdAndLevel;

		public MasterFieldObjectLevel () : base () { }

		public override void OnLoad () 
		{
			// Both maps are rebuilt from scratch, so a second load drops every entry from the
			// previous one.
			idByFieldObjectIdAndLevel = new Dictionary<Tuple<uint, ushort>, uint>();			
			lwfLevelByFieldObjectIdAndLevel = new Dictionary<Tuple<uint, ushort>, ushort>();
			
			foreach (Element element in All) {
				Tuple<uint, ushort> key = new Tuple<uint, ushort>(
					element.MasterFieldObjectId, element.FieldObjectLevel);
				
				// A duplicate pair is only logged and the later row overwrites the earlier one:
				// rows (5, 3) with ids 10 and then 11 leave 11 in the map.
				if (idByFieldObjectIdAndLevel.ContainsKey (key))
					ErrorEngine.LogError("duplicated entry. " + element);
				idByFieldObjectIdAndLevel [key] = element.Id;
				
				if (lwfLevelByFieldObjectIdAndLevel.ContainsKey (key))
					ErrorEngine.LogError("duplicated entry. " + element);
				lwfLevelByFieldObjectIdAndLevel [key] = element.LwfLevel;
			}
		}

		/// <summary>
		/// An unknown id logs a warning and returns 0, the same value a row with field object id 0
		/// would give.
		/// </summary>
		public static uint GetFieldObjectIdById(uint id)
		{
			Element element = Get (id);
			if (element == null) {
				ErrorEngine.LogWarning("MasterFieldObjectLevel: Data Not Found with FieldObjectLevelId = " + id);
				return 0;
			}
			return element.MasterFieldObjectId;
		}

		public static ushort GetLevelById(uint id)
		{
			Element element = Get (id);
			if (element == null) {
				ErrorEngine.LogWarning("MasterFieldObjectLevel: Data Not Found with FieldObjectLevelId = " + id);
				return 0;
			}
			return element.FieldObjectLevel;
		}

		public static uint GetIdByFieldObjectIdAndLevel(uint fieldObjectId, ushort level)
		{
			var key = new Tuple<uint, ushort>( fieldObjectId, level );
			uint id = 0;
			// On a miss TryGetValue leaves id at 0, so the method logs and returns 0 instead of
			// throwing.
			if(!idByFieldObjectIdAndLevel.TryGetValue(key, out id)){
                ErrorEngine.LogWarning("MasterFieldObjectLevel: Data Not Found with FieldObjectId = " + fieldObjectId + " level = " + level);
			}
			return id;
		}

		public static bool TryGetHpByFieldObjectIdAndLevel(uint fieldObjectId, ushort level, out ushort hp)
		{
			// Goes from the pair to the row id and then to the row, so a miss can log a warning in
			// GetIdByFieldObjectIdAndLevel as well as here.
			uint id = GetIdByFieldObjectIdAndLevel(fieldObjectId, level);
			var element = MasterFieldObjectLevel.Get(id);
			if (element == null) {
				ErrorEngine.LogWarning("MasterFieldObjectLevel: Data Not Found with FieldObjectId = " + fieldObjectId + " level = " + level);
				hp = 0;
				return false;
			}
			hp = element.Hp;
			return true;
		}

		/// <summary>
		/// <para>指定施設データの最大レベルを取得する</para>
		/// <para>未発見の場合は 0 を返す</para>
		/// </summary>
		/// <param name="fieldObjectId">施設データ id</param>
		/// <returns>施設の最大レベル</returns>
		public static ushort GetFieldObjectMaxLevel(uint fieldObjectId) {
			// Starting at 0 means a level-0 row never counts, and a result of 0 also signals that
			// nothing matched; rows at levels 1, 2 and 5 give 5.
			ushort maxLevel = 0;
			
			foreach (var element in All) {
				if (element.MasterFieldObjectId == fieldObjectId &&
				    element.FieldObjectLevel > maxLevel) {
					maxLevel = element.FieldObjectLevel;
				}
			}
			
			if (maxLevel == 0) {
				ErrorEngine.LogWarning("MasterFieldObjectLevel: Data Not Found with FieldObjectId = "
				                        + fieldObjectId);
			}
			
			return maxLevel;
		}

		/// <summary>
		/// 未発見の場合は null を返す
		/// </summary>
		public static Element GetByFieldObjectIdAndLevel(uint fieldObjectId, ushort level)
		{
			// Same two-step lookup as TryGetHpByFieldObjectIdAndLevel, but the missing row is
			// handed back as null.
			uint id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, level);
			var element = MasterFieldObjectLevel.Get(id);
			if (element == null) {
				ErrorEngine.LogWarning("MasterFieldObjectLevel: Data Not Found with FieldObjectId = " + fieldObjectId + " level = " + level);
			}
			return element;
		}

		/// <summary>
		/// 未発見の場合は 0 件のリストを返す
		/// </summary>
		public static List<Element> GetList(uint masterFieldObjectId)
		{
			var result = new List<Element> ();
			// The list is newly built on each call, so callers may change it without touching the
			// master data.
			foreach (var item in MasterFieldObjectLevel.All) {
				if (item.MasterFieldObjectId == masterFieldObjectId) {
					result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// LWFレベル
		/// </summary>
		public static ushort GetLwfLevelByFieldObjectIdAndLevel(uint fieldObjectId, ushort level)
		{
			var key = new Tuple<uint, ushort>(fieldObjectId, level);
			ushort lwfLevel = 0;
			// Unlike the other lookups, a miss is logged as an error, and the result is still 0.
			if (!lwfLevelByFieldObjectIdAndLevel.TryGetValue(key, out lwfLevel)) {
				ErrorEngine.LogError("MasterFieldObjectLevel: Data Not Found with FieldObjectId = " + fieldObjectId + " level = " + level);
			}
			return lwfLevel;
		}
	}
}
