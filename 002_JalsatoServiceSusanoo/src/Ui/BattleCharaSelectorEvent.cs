/*
 * Names of the two events the selector dispatches: unit selected, skill requested.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class BattleCharaSelectorEvent
    {
        public static string ON_SELECTED = "ON_SELECTED_BATTLE";
        public static string USE_SKILL = "USE_SKILL_BATTLE";
    }
}
