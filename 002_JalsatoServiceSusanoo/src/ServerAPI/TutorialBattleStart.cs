/*
 * Tutorial battle start command that sends one world field id; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class TutorialBattleStart : CommandBase<TutorialBattleStart.Request, TutorialBattleStart.Response>
	{
		public class Request : RequestBase<Request>
		{
			public uint master_world_field_id;
		}

		public class Response : ResponseBase<Response>
		{
		}
	}
}
