/*
 * Fetches union chat by an unsigned offset and limit; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionChatRangeGet : CommandBase<UnionChatRangeGet.Request, UnionChatRangeGet.Response>
	{
		public class Request : RequestBase<Request>
		{
			public uint offset;
			public uint limit;
		}

		public class Response : ResponseBase<Response>
		{
		}
	}
}
