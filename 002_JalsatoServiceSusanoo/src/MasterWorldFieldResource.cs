/*
 * Sums the materia and orb stockpiles of every resource row belonging to one field, giving 0 and 0
 * when the field has no rows.
 */
namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - 
	/// </summary>
	/// <param name="id">Identifier.</param>
	public class MasterWorldFieldResource : MasterBase<uint, MasterWorldFieldResource, MasterWorldFieldResource.Element>
	{
		public class Element{
			
			public uint Id { get; protected set; }
			public uint MasterWorldFieldId { get; protected set; }
			public uint MasterWorldFieldLayoutId { get; protected set; }
			public uint MateriaStockpile { get; protected set; }
			public uint OrbStockpile { get; protected set; }
		}
		public MasterWorldFieldResource(){}
		/// <summary>
		/// Both totals start from 0; with two matching rows holding 10 and 5 materia, materia comes
		/// out as 15.
		/// </summary>
		public static void GetTotalResourceById(uint masterWorldFieldId, out uint materia, out uint orb)
		{
			uint tempMateria = 0;
			uint tempOrb = 0;
			foreach(Element element in All)
			{
				if(element.MasterWorldFieldId == masterWorldFieldId)
				{
					tempMateria += element.MateriaStockpile;
					tempOrb += element.OrbStockpile;
				}
			}
			materia = tempMateria;
			orb = tempOrb;
			return;
		}
	}
}
