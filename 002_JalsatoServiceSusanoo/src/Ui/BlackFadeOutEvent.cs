/*
 * Names the completion event string that BlackFadeOut dispatches.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class BlackFadeOutEvent
	{
		public const string ON_COMPLETE = "ON_COMPLETE_BlackFadeOutEvent";
	}
}
