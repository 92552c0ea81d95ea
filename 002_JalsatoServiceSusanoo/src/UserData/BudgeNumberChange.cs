/*
 * Callback taking eight integer counts in fixed order: all, item, option, friend, mission, info,
 * ranking, battleLog.
 */
namespace Jalsato.Service.Susanoo.UserData
{
	public delegate void BudgeNumberChange(int all, int item, int option, int friend, int mission, int info, int ranking, int battleLog);
}
