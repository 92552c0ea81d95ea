/*
 * Sends a tutorial dialog id; the response returns an array of opened dialog ids.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class TutorialDialogOpen : CommandBase<TutorialDialogOpen.Request, TutorialDialogOpen.Response>
	{
		public class Request : RequestBase<Request>
		{
			public int dialog_id;
		}

		public class Response : ResponseBase<Response>
		{
			public int[] opened_dialog_ids;
		}
	}
}
