/*
 * Groups four string event names for rune repair actions: repair, info, cancel and crystal use.
 */
using Jalsato;

namespace Jalsato.Service.Susanoo.Ui
{
internal class RuneRepairEvent
{
	public static string REPAIR_RUNE = "REPAIR_RUNE_RuneRepairEvent";
	public static string INFO_RUNE = "INFO_RUNE_RuneRepairEvent";
	public static string CANCEL_REPAIR = "CANCEL_REPAIR_RuneRepairEvent";
	public static string USE_CRYSTAL = "USE_CRYSTAL_RuneRepairEvent";
	public RuneRepairEvent ()
	{
	}
}

}
