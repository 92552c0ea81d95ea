/*
 * Event names that Tutorial dispatches for its close and OK buttons.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class TutorialEvent
	{
		public const string CLOSE = "CLOSE_TutorialEvent";
		public const string OK = "YES_TutorialEvent";
	}
}
