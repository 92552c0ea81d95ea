/*
 * Event names SoldierDetail listens for on each detail unit.
 */
namespace Jalsato.Service.Susanoo.Ui
{
  internal class SoldierDetailEvent
  {
    public static string NEXT = "NEXT_SoldierDetailEvent";
    public static string BACK = "BACK_SoldierDetailEvent";
  }
}
