/*
 * Declares only the column layout of trap level rows; all loading and lookup come from MasterBase.
 */
namespace Jalsato.Service.Susanoo
{
	public class MasterFieldTrapLevel : MasterBase<uint, MasterFieldTrapLevel, MasterFieldTrapLevel.Element>
	{
		public class Element
		{
			public Element () {}
			
			public uint MasterFieldObjectLevelId { get; protected set; }
			public uint Name { get; protected set; }
			public uint Description { get; protected set; }
			public uint Period { get; protected set; }
			public uint Parameter1 { get; protected set; }
			public uint Parameter2 { get; protected set; }
		}
	}
}
