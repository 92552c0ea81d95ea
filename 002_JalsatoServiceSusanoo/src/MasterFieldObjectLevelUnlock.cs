/*
 * Holds the requirements that must be met before a field object level unlocks, each row pairing a
 * RequiredType with a Required value. OnLoad groups All into two instance maps, one by the level
 * id and one by the Required value. GetByFieldObjectLevelId reads through the shared instance and
 * throws for an unknown level. The lookups by id return defaults, and GetListByType filters All on
 * every call.
 */
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo
{
	public class MasterFieldObjectLevelUnlock : MasterBase<uint, MasterFieldObjectLevelUnlock, MasterFieldObjectLevelUnlock.Element>
	{
		public enum RequiredType : byte
		{
			Palace = 0,
			TrainingCenter = 1,
			Recipe = 2,
			Rune = 3,
			LordId = 4,
			LordLevel = 5,
			Shield = 6,
			PlayerLevel = 7,
			None = 8,
			BarrackLevel = 9
		}

		public class Element
		{

			public Element ()
			{
			}

			public uint Id{ get; protected set; }

			public uint MasterFieldObjectLevelId{ get; protected set; }

			public RequiredType Type{ get; protected set; }

			public uint Required{ get; protected set; }
		}

		public Dictionary<uint, List<Element>> lookupByFieldObjectLevelId;

		/// <summary>
		/// Grouped by the Required number alone, so a Palace row and a Rune row that both require 3
		/// share the list under key 3.
		/// </summary>
		public Dictionary<uint, List<Element>> lookupByRequired;

		public MasterFieldObjectLevelUnlock () : base ()
		{
		}

		public override void OnLoad ()
		{
			lookupByFieldObjectLevelId = new Dictionary<uint, List<Element>> ();

			lookupByRequired = new Dictionary<uint, List<Element>> ();

			foreach (Element item in All) {
				List<Element> list;
				// Appends when a list already exists and otherwise starts a one-element list, so
				// each key holds its rows in the order of All.
				if (lookupByFieldObjectLevelId.TryGetValue (item.MasterFieldObjectLevelId, out list)) {
					lookupByFieldObjectLevelId [item.MasterFieldObjectLevelId].Add (item);
				} else {
					lookupByFieldObjectLevelId [item.MasterFieldObjectLevelId] = new List<Element> { item };
				}

				List<Element> list2;
				if (lookupByRequired.TryGetValue (item.Required, out list2)) {
					lookupByRequired [item.Required].Add (item);
				} else {
					lookupByRequired [item.Required] = new List<Element> { item };
				}
			}
		}

		public static List<Element> GetByFieldObjectLevelId (uint fieldObjectLevelId)
		{
			var instance = MasterFieldObjectLevelUnlock.instance as MasterFieldObjectLevelUnlock;
			List<Element> list;
			// A level with no unlock rows throws ArgumentException instead of giving an empty
			// list, and on success the stored list itself is returned.
			if (!instance.lookupByFieldObjectLevelId.TryGetValue (fieldObjectLevelId, out list)) {
				throw new ArgumentException ("no master unlock for " + fieldObjectLevelId);
			}
			return list;
		}

		public static RequiredType GetTypeById (uint id)
		{
			Element element = Get (id);
			if (element == null) {
				Jalsato.Ville.ErrorEngine.LogWarning ("MasterFieldObjectLevelUnlock: Data Not Found with id = " + id);
				// A missing row reports Palace, the same as a real row of type 0.
				return RequiredType.Palace;
			}
			return element.Type;
		}

		public static uint GetRequiredById (uint id)
		{
			Element element = Get (id);
			if (element == null) {
				Jalsato.Ville.ErrorEngine.LogWarning ("MasterFieldObjectLevelUnlock: Data Not Found with id = " + id);
				return 0u;
			}
			return element.Required;
		}

		public static List<Element> GetListByType (RequiredType type, Func<Element, bool> match = null)
		{
			List<Element> list = new List<Element> ();
			foreach (Element current in MasterFieldObjectLevelUnlock.All) {
				// The caller's filter runs before the type test, and a null filter means rows are
				// kept by type alone.
				if (null != match && !match (current)) {
					continue;
				}
				if (current.Type == type) {
					list.Add (current);
				}
			}
			return list;
		}
	}
}
