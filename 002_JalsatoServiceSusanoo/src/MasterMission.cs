/*
 * Declares the row layout of missions, whose category is stored as a byte enum; all loading and
 * lookup come from MasterBase.
 */
namespace Jalsato.Service.Susanoo
{
public class MasterMission : MasterBase<uint, MasterMission, MasterMission.Element> {
	/// <summary>
	/// Values start at 1, so a stored 0 matches no named category.
	/// </summary>
	public enum Category : byte {
		Building = 1,
		Military = 2,
		Battle = 3
	}

	public class Element : object
	{
		public Element() : base()
		{
		}

		// Properties
		public uint Id { get; protected set; }
		public Category MissionCategory { get; protected set; }
		public uint Name { get; protected set; }
		public uint CompleteMessage { get; protected set; }
	}
}
}
