/*
 * Holds the materia cost, completion time and experience of each soldier construction level.
 * GetTimeToComplete looks up a row by the level id through the base Get, and when none is found it
 * logs an error and returns 0, the same value as a row with zero time.
 */
namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// 兵士精製所の建築時間マスターデータ.
	/// </summary>
	public class MasterFieldSoldierConstructionLevel : MasterBase<uint, MasterFieldSoldierConstructionLevel, MasterFieldSoldierConstructionLevel.Element>
	{
		public class Element
		{
			public Element () { }

            public uint MasterFieldObjectLevelId { get; protected set; }
			public uint RequiredMateria { get; protected set; }
			public int TimeToComplete { get; protected set; }
			public int Exp { get; protected set; }
		}

		public MasterFieldSoldierConstructionLevel() : base ()
		{
		}

		public static int GetTimeToComplete(uint masterFieldObjectLevelId)
		{
			Element element = MasterFieldSoldierConstructionLevel.Get (masterFieldObjectLevelId);
			if( element == null) {
				Jalsato.Ville.ErrorEngine.LogError("MasterFieldObject: Data Not Found with masterFieldObjectLevelId = " + masterFieldObjectLevelId);
				return 0;
			}
			return element.TimeToComplete;
		}
	}
}
