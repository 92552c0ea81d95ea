namespace Jalsato.Service.Susanoo
{
	using System;

	/// <summary>
	/// Treasure box rarity master.
	/// </summary>
	public class MasterTreasureBoxRarity : MasterBase< uint, MasterTreasureBoxRarity, MasterTreasureBoxRarity.Element >
	{
		public class Element
		{
			/// <summary>
			/// The numbers are explicit, so changing one changes which box type an existing int
			/// maps to.
			/// </summary>
			public enum Type : int
			{
				Wood = 0,
				Silver = 1,
				Gold = 2,
				Crystal = 3,
			}

			/// <summary>
			/// Gets the identifier.
			/// </summary>
			public uint Id{ get; protected set; }
			
			/// <summary>
			/// Gets the type of the box.
			/// </summary>
			public Type BoxType{ get; protected set; }
			
			/// <summary>
			/// Gets the rarity.
			/// </summary>
			public int Rarity { get; protected set; }
			
			/// <summary>
			/// Gets the rarity scale.
			/// </summary>
			public int RarityScale { get; protected set; }

		}
	}
}
