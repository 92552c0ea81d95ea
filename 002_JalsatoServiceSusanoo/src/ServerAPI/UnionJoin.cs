/*
 * Joins a union by id; the response returns the union, a result code and a next available time.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionJoin : CommandBase<UnionJoin.Request, UnionJoin.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong union_id;
		}

		public class Response : ResponseBase<Response>
		{
			public Union union;
			public uint code;
			public long next_available_time;
		}
	}
}
