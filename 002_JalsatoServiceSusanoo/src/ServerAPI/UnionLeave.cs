/*
 * Leaves a union by id; the response returns only a result code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionLeave : CommandBase<UnionLeave.Request, UnionLeave.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong union_id;
		}

		public class Response : ResponseBase<Response>
		{
			public uint code;
		}
	}
}
