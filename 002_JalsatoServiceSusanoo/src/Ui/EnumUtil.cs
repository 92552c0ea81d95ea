namespace Jalsato.Service.Susanoo.Ui
{
	public static class EnumUtil
	{
		/// <summary>
		/// Resource types of the master tables (materia 0, orb 1, crystal 2 as in the upgrade
		/// master; troops are the soldier capacity of the resource level master, type 2 as Map
		/// reads it for the union flag and the gate).
		/// </summary>
		public enum ResourceType : byte
		{
			MATERIA = 0,
			ARTIFACT = 1,
			CRYSTAL = 2,
			TROOP = 2,
		}

		public enum LordSquareId : uint
		{
			UnionFlag = MasterFieldObject.ID_UNION_FLAG,
		}

		public enum ArtilleryId : uint
		{
			UnionArtillery = 310000,
		}
	}
}
