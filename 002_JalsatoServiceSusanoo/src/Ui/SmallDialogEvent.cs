/*
 * Event names that SmallDialog dispatches for its close, yes and no buttons.
 */
namespace Jalsato.Service.Susanoo.Ui
{
  internal class SmallDialogEvent
  {
    public const string CLOSE = "CLOSE_SmallDialogEvent";
    public const string YES = "YES_SmallDialogEvent";
    public const string NO = "NO_SmallDialogEvent";
  }
}
