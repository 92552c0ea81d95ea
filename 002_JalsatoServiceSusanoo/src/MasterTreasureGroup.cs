namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Treasure group master.
	/// </summary>
	public class MasterTreasureGroup : MasterBase< uint, MasterTreasureGroup, MasterTreasureGroup.Element >
	{
		/// <summary>
		/// Holds one rate per MasterTreasureBoxRarity box type. Nothing here checks their range or
		/// that they add up to any total.
		/// </summary>
		public class Element
		{
			/// <summary>
			/// Gets the identifier.
			/// </summary>
			public uint Id { get; protected set; }

			/// <summary>
			/// Gets the number of times to extract regardless of crystal and others prize.
			/// </summary>
			public int PrizeCount { get; protected set; }

			/// <summary>
			/// Gets the box rate of wood.
			/// </summary>
			public int BoxWoodRate { get; protected set; }

			/// <summary>
			/// Gets the box rate of silver.
			/// </summary>
			public int BoxSilverRate { get; protected set; }

			/// <summary>
			/// Gets the box rate of gold.
			/// </summary>
			public int BoxGoldRate { get; protected set; }

			/// <summary>
			/// Gets the box rate of crystal.
			/// </summary>
			public int BoxCrystalRate { get; protected set; }

			/// <summary>
			/// Gets the maximum available number of orb.
			/// </summary>
			public int OrbAvailableCount { get; protected set; }
		}
	}
}
