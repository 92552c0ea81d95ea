/*
 * Holds the event name AlertBattle uses when closing.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class AlertBattleEvent
	{
		public const string CLOSE = "CLOSE_AlertBattleEvent";
		public AlertBattleEvent()
		{
		}
	}
}
