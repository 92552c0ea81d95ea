/*
 * Declares the row layout of mission parameters, each row linked to a mission by MasterMissionId
 * and holding an evaluation id with four ulong parameters. The two constants are evaluation ids
 * that callers can compare with MasterMissionEvaluationId.
 */
namespace Jalsato.Service.Susanoo
{
public class MasterMissionParameter : MasterBase<uint, MasterMissionParameter, MasterMissionParameter.Element>
{
	/// <summary>
	/// Declared as ushort, the same type as MasterMissionEvaluationId, so comparing them needs no
	/// cast.
	/// </summary>
	public const ushort MasterMissionEvaluationIdSoldierSpecific = 16;
	public const ushort MasterMissionEvaluationIdSoldierAccumulation = 23;

	public class Element : object
	{
		public Element() : base()
		{
		}

		// Properties
		public uint Id { get; protected set; }
		public uint MasterMissionId { get; protected set; }
		public uint Name { get; protected set; }
		public ushort MasterMissionEvaluationId { get; protected set; }
		public ulong Parameter1 { get; protected set; }
		public ulong Parameter2 { get; protected set; }
		public ulong Parameter3 { get; protected set; }
		public ulong Parameter4 { get; protected set; }
	}
}
}
