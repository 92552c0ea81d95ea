namespace Jalsato.Service.Susanoo
{
	using System.Linq;

	/// <summary>
	/// Treasure prize master.
	/// </summary>
	public class MasterTreasurePrize : MasterBase< uint, MasterTreasurePrize, MasterTreasurePrize.Element >
	{
		/// <summary>
		/// Gets the list by master treasure group identifier.
		/// </summary>
		/// <returns>The list by master treasure group identifier.</returns>
		/// <param name="masterTreasureGroupId">Master treasure group identifier.</param>
		public static ListEx<Element> GetListByMasterTreasureGroupId( uint masterTreasureGroupId )
		{
			// Scans every prize on each call and returns a new list, empty when nothing matches,
			// in the order All yields.
			ListEx<Element> list = new ListEx<Element>();

			foreach ( var element in MasterTreasurePrize.All )
			{
				if ( element.MasterTreasureGroupId == masterTreasureGroupId )
				{
					list.Add( element );
				}
			}

			return list;
		}

		/// <summary>
		/// GetListByMasterTreasureGroupId selects rows by MasterTreasureGroupId.
		/// </summary>
		public class Element
		{
			/// <summary>
			/// Gets the identifier.
			/// </summary>
			public uint Id { get; protected set; }

			/// <summary>
			/// Gets the rarity.
			/// </summary>
			public int Rarity { get; protected set; }

			/// <summary>
			/// Gets the master treasure group identifier.
			/// </summary>
			public uint MasterTreasureGroupId { get; protected set; }

			/// <summary>
			/// Gets the priority.
			/// </summary>
			public int Priority { get; protected set; }

			/// <summary>
			/// Gets the probability box.
			/// </summary>
			public int ProbabilityBox { get; protected set; }

			/// <summary>
			/// Gets the probability contain.
			/// </summary>
			public int ProbabilityContain { get; protected set; }

			/// <summary>
			/// Gets the master field lord rune identifier.
			/// </summary>
			public uint MasterFieldLordRuneId { get; protected set; }

			/// <summary>
			/// Gets the quantity.
			/// </summary>
			public int Quantity { get; protected set; }
		}
	}
}
