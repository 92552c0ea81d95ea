/*
 * Sends tutorial progress as a scene id, a total scene count and a progress value; the response
 * returns a cleared integer.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class TutorialProgressSet : CommandBase<TutorialProgressSet.Request, TutorialProgressSet.Response>
	{
		public class Request : RequestBase<Request>
		{
			public int scene_id;
			public int total_scene;
			public int progress;
		}


		public class Response : ResponseBase<Response>
		{
			public int cleared;
		}
	}
}
