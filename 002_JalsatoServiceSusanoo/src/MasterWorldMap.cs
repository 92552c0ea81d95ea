namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - ワールドマップ情報
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="name">Name.</param>
	/// <param name="previous">Previous.</param>
	public class MasterWorldMap : MasterBase<uint, MasterWorldMap, MasterWorldMap.Element>
	{
		/// <summary>
		/// マスタマップ情報
		/// </summary>
		public class Element {
			
			/// <summary>
			/// マップID
			/// </summary>
			public uint Id { get; protected set; }
			/// <summary>
			/// マップ名ID
			/// </summary>
			public uint Name { get; protected set; }
			/// <summary>
			/// 1つ前のマップのID
			/// </summary>
			public uint PreviousId { get; protected set; }
		}
		
		public MasterWorldMap ()
		{
		}
		public const uint Map1Id = 30000;
		public const uint Map2Id = 30001;
		public static int GetFirstMapNum()
		{
			return 1;
		}
		/// <summary>
		/// Counts maps along the PreviousId chain, starting from a map's PreviousId and
		/// GetFirstMapNum(). If that previous map has PreviousId 0, the result is 2. Every id in
		/// the chain must exist.
		/// </summary>
		public static int GetMapNum(uint masterWorldMapPreviousId, int mapNum)
		{
			if(masterWorldMapPreviousId == 0)
			{
				return mapNum;
			}
			Element element = Get(masterWorldMapPreviousId);
			mapNum = GetMapNum(element.PreviousId, mapNum + 1);
			return mapNum;
		}
	}
}
