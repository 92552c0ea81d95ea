/*
 * Posts a union chat comment; the response returns the union id.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionChatAdd : CommandBase<UnionChatAdd.Request, UnionChatAdd.Response>
	{
		public class Request : RequestBase<Request>
		{
			public string comment;
		}

		public class Response : ResponseBase<Response>
		{
			public ulong union_id;
		}
	}
}
