/*
 * Event names that UnionNotice dispatches when a row's yes or no button is decided.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnionNoticeEvent
	{
		public const string YES = "YES_UnionNoticeEvent";
		public const string NO = "NO_UnionNoticeEvent";
	}
}
