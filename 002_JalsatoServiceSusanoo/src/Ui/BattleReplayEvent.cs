/*
 * Event names dispatched by BattleReplay's buttons. They must match the literals that BattleReplay
 * passes to DispatchE.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleReplayEvent
    {
        public const string BACK_HOME = "BACK_HOME_BattleReplayEvent";

        public const string FORWARD = "FORWARD_BattleReplayEvent";
    }
}
