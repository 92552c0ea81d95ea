/*
 * Event names that PresentBox dispatches for getting all presents, getting one present, and
 * reloading.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class PresentBoxEvent
	{
		public const string GET_ALL = "GET_ALL_PresentBoxEvent";
		public const string GET_PRESENT = "GET_PRESENT_PresentBoxEvent";
		public const string RELOAD = "RELOAD_PresentBoxEvent";
	}
}
