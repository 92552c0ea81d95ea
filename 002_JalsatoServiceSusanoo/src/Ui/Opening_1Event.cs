/*
 * Names the event Opening_1 dispatches when its opening finishes; the string matches the literal
 * used there.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class Opening_1Event
	{
		public const string ON_COMPLETE = "ON_COMPLETE_Opening_1Event";
	}
}
