namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - ワールドマップフィールドから購入する宝箱の定義
	/// </summary>
	/// <param name="master_id_world_field">World field master identifier.</param>
	/// <param name="master_id_treasure_group">Master identifier treasure group.</param>
	/// <param name="star_1_score">Star 1 score.</param>
	/// <param name="star_2_score">Star 2 score.</param>
	/// <param name="star_3_score">Star 3 score.</param>
	public class MasterWorldFieldTreasure : MasterBase<uint, MasterWorldFieldTreasure, MasterWorldFieldTreasure.Element>
	{
		/// <summary>
		/// Element has no Id property. Each row ties a world field to a treasure group and carries
		/// three star scores.
		/// </summary>
		public class Element{
			
			public uint MasterWorldFieldId { get; protected set; }
			public uint MasterTreasureGroupId { get; protected set; }
			public int StarOne { get; protected set; }
			public int StarTwo { get; protected set; }
			public int StarThree { get; protected set; }
		}
		public const uint ID_PVP = 100000;
	}
}
