
/*
 * Holds the cut-in event names; END_CUT_IN has the same text as the movie event the views listen
 * for.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// 戦闘時のカットインのイベントを扱う
    /// </summary>
    class BattleCutInEvent
    {
        public static string END_CUT_IN = "EndCutIn";
        public static string ON_END_CUT_IN = "OnEndCutIn";
    }
}
