/*
 * Holds how many of each field object may be placed, with each row giving a count allowed from a
 * required palace level upward. OnLoad groups All by field object id into the instance lookup.
 * GetNumberByFieldObjectIdAndPalaceLevel takes the largest count among the rows that the palace
 * level reaches. GetMaximumAvailableNum and IsDefined scan All without regard to level.
 */
using System.Collections.Generic;


namespace Jalsato.Service.Susanoo
{
	public class MasterFieldObjectNumAvailable : MasterBase<uint, MasterFieldObjectNumAvailable, MasterFieldObjectNumAvailable.Element>
	{
		public class Element
		{
			public Element () { }

			public uint Id { get; protected set; }
			public uint MasterFieldObjectId { get; protected set; }
			public ushort RequiredPalaceLevel { get; protected set; }
			public int Number { get; protected set; }
		}

		private Dictionary<uint, List<Element>> lookup;

		public MasterFieldObjectNumAvailable () : base () { }

		public override void OnLoad () 
		{
			lookup = new Dictionary<uint, List<Element>>();
			foreach (Element element in All) {
				List<Element> elements;
				if (lookup.TryGetValue (element.MasterFieldObjectId, out elements)) {
					elements.Add(element);
				} else {		
					lookup[element.MasterFieldObjectId] = new List<Element> { element };
				}
			}
		}

		/// <summary>
		/// 指定の施設の数を伝え場レベルにかかわらず総取得数する
		/// </summary>
		public static int GetMaximumAvailableNum(uint fieldObjectId )
		{
			// Starts at 0, so an unknown id gives 0 and negative counts never win.
			int number = 0;
			
			foreach (var element in All) {
				if (element.MasterFieldObjectId == fieldObjectId &&
				    element.Number > number) {
					number = element.Number;
				}
			}
			return number;
		}

		public static int GetNumberByFieldObjectIdAndPalaceLevel(uint fieldObjectId, ushort palaceLevel)
		{
			var masterFieldObjectNumAvailable = instance as MasterFieldObjectNumAvailable;
			
			int number = 0;
			List<Element> elements;
			// Keeps the largest Number among rows whose required level is reached: rows (palace 1,
			// 2), (3, 4) and (5, 6) with palace level 4 give 4. An unknown id gives 0.
			if (masterFieldObjectNumAvailable.lookup.TryGetValue(fieldObjectId, out elements)) {
				foreach (Element element in elements) {
					if (element.RequiredPalaceLevel <= palaceLevel &&
					    element.Number > number) {
						number = element.Number;
					}
				}
			}
			return number;
		}
		
		public static bool IsDefined(uint fieldObjectId)
		{
			foreach (var element in All) {
				if (element.MasterFieldObjectId == fieldObjectId) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		///	施設レベルが変化したときに、施設の設置可能数が変わったかどうか
		///	</summary>
		public static bool IsNumberIncreasedByLevelUp(uint fieldObjectId, ushort newLevel, ushort oldLevel)
		{
			// Both levels go through the same lookup, and only a strictly larger count gives true:
			// with the rows above, moving from level 2 to 3 compares 2 with 4.
			int newNum = GetNumberByFieldObjectIdAndPalaceLevel(fieldObjectId, newLevel);
			int oldNum = GetNumberByFieldObjectIdAndPalaceLevel(fieldObjectId, oldLevel);
			if (newNum > oldNum) {
				return true;
			}
			return false;
		}
	}
}
