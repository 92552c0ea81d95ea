/*
 * Event names raised by SoldierLevelupDetail for its level-up and use-crystal buttons.
 */
namespace Jalsato.Service.Susanoo.Ui
{
internal class SoldierLevelupDetailEvent {
    public const string ON_PRESS_LEVELUP_BUTTON = "ON_PRESS_LEVELUP_BUTTON_SoldierLevelupDetail";
    public const string ON_PRESS_USE_CRYSTAL_BUTTON = "ON_PRESS_USE_CRYSTAL_BUTTON_SoldierLevelupDetail";
}
}
