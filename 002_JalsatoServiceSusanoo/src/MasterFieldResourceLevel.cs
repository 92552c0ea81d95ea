/*
 * Holds the capacity and fill time of each resource type a field object level stores, and the type
 * constants give the byte values rows use. OnLoad keys every row by its (level id, type) pair in a
 * static map. GetByFieldObjectLevelIdAndType returns null on a miss, while the
 * Get*ByFieldObjectLevelIdAndType wrappers throw ArgumentException. GetTypeByFieldObjectLevelId
 * scans All instead of the map.
 */
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo
{
	public class MasterFieldResourceLevel : MasterBase<uint, MasterFieldResourceLevel, MasterFieldResourceLevel.Element>
	{
		/// <summary>
		/// 物質
		/// </summary>
		public const byte TYPE_MATERIA = 0;

		/// <summary>
		/// オーブ
		/// </summary>
		public const byte TYPE_ORB = 1;

		/// <summary>
		/// 兵
		/// </summary>
		public const byte TYPE_SOLDIER = 2;

		public class Element
		{
			public Element () { }
			
			public uint Id { get; protected set; }
			public uint MasterFieldObjectLevelId { get; protected set; }
			public byte Type { get; protected set; }
			public uint Capacity { get; protected set; }
			public uint TimeToFulfill { get; protected set; }
		}

		/// <summary>
		/// The new modifier hides an inherited member of the same name, so code in this class that
		/// reads lookup gets this pair-keyed map.
		/// </summary>
		public new static Dictionary<Tuple<uint, byte>, Element> lookup;

		public MasterFieldResourceLevel () : base () { }
			
		/// <summary>
		/// 事前処理
		/// </summary>
		public override void OnLoad () 
		{
			lookup = new Dictionary<Tuple<uint, byte>, Element>();

			foreach (var element in All) {
				var key = new Tuple<uint, byte>( element.MasterFieldObjectLevelId,
				                                element.Type );
				// Assigning through the indexer lets a later duplicate pair replace an earlier one
				// without any log entry.
				lookup[key] = element;
			}
		}

		public static List<byte> GetTypeByFieldObjectLevelId(uint fieldObjectLevelId)
		{
			var result = new List<byte> ();
			// Types come in the order of All, and a duplicated pair adds its type twice.
			foreach (var element in MasterFieldResourceLevel.All) {
				if( element.MasterFieldObjectLevelId == fieldObjectLevelId ) {
					result.Add( element.Type );
				}
			}
			return result;
		}

		public static MasterFieldResourceLevel.Element GetByFieldObjectLevelIdAndType(uint fieldObjectLevelId, byte type)
		{
			var me = instance as MasterFieldResourceLevel;

			var key = new Tuple<uint, byte>( fieldObjectLevelId, type );
			Element element;
			// On a miss TryGetValue leaves element null, and that null is what the caller
			// receives.
			lookup.TryGetValue(key, out element);
			return element;
		}

		public static uint GetIdByFieldObjectLevelIdAndType(uint fieldObjectLevelId, byte type)
		{
			Element element = GetByFieldObjectLevelIdAndType (fieldObjectLevelId, type);
			if (element == null) {
				// The message joins the two keys with a colon, as in "no master for 12:1".
				throw new System.ArgumentException("no master for " + fieldObjectLevelId + ":" + type);
			}
			return element.Id;
		}

		public static uint GetCapacityByFieldObjectLevelIdAndType(uint fieldObjectLevelId, byte type)
		{
			Element element = GetByFieldObjectLevelIdAndType (fieldObjectLevelId, type);
			if (element == null) {
				throw new System.ArgumentException("no master for " + fieldObjectLevelId + ":" + type);
			}
			return element.Capacity;
		}

		public static uint GetTimeToFulfillByFieldObjectLevelIdAndType(uint fieldObjectLevelId, byte type)
		{
			Element element = GetByFieldObjectLevelIdAndType (fieldObjectLevelId, type);
			if (element == null) {
				throw new System.ArgumentException("no master for " + fieldObjectLevelId + ":" + type);
			}
			return element.TimeToFulfill;
		}
	}
}
