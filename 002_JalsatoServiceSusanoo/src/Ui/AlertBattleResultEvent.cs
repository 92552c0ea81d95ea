/*
 * Event names that AlertBattleResult dispatches for its close, OK and detail actions.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class AlertBattleResultEvent
	{
		public const string CLOSE = "CLOSE_AlertBattleResultEvent";
		public const string OK = "OK_AlertBattleResultEvent";
		public const string DETAIL = "DETAIL_AlertBattleResultEvent";
		public AlertBattleResultEvent()
		{
		}
	}
}
