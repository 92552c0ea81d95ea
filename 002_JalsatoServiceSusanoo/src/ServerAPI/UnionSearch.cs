/*
 * Looks up one union by id and returns it in the response.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionSearch : CommandBase<UnionSearch.Request, UnionSearch.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong union_id;
		}

		public class Response : ResponseBase<Response>
		{
			public Union union;
		}
	}
}
