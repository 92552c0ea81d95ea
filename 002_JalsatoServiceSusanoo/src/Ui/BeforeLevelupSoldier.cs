/*
 * Wraps the before-level-up movie that SoldierLevelup attaches, adding nothing beyond ViewBase.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
internal class BeforeLevelupSoldier : ViewBase {
    public BeforeLevelupSoldier(LWF.Movie mc) : base(mc) {}
}
}
