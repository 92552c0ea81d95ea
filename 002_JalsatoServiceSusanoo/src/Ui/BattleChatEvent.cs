/*
 * Defines the event name strings BattleChat dispatches for opening, posting a phrase, tab presses
 * and pointer toggles; CLOSE is declared as well.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleChatEvent
    {
        public const string OPEN = "OPEN_BattleChatEvent";

        public const string CONTRIBUTE = "CONTRIBUTE_BattleChatEvent";

        public const string PRESS_TAB = "PRESS_TAB_BattleChatEvent";

        public const string PRESS_POINTER = "PRESS_POINTER_BattleChatEvent";

        public const string CLOSE = "CLOSE_BattleChatEvent";
    }
}
