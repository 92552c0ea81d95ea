/*
 * Event names: UnionLeagueDecision dispatches SHOW_NAVI after its delay, and NAVI_CLOSED after the
 * navi closes.
 */
namespace Jalsato.Service.Susanoo.Ui{
    internal class UnionLeagueDecisionEvent
    {
        public const string SHOW_NAVI = "SHOW_NAVI_UnionLeagueDecisionEvent";
        public const string NAVI_CLOSED = "NAVI_CLOSE_UnionLeagueDecisionEvent";
    }
}
