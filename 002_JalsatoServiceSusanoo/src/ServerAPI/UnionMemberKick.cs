/*
 * Kicks a member from a union by target player id with a comment; the response returns a result
 * code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionMemberKick : CommandBase<UnionMemberKick.Request, UnionMemberKick.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong union_id;
			public ulong target_player_id;
			public string comment;
		}

		public class Response : ResponseBase<Response>
		{
			public uint code;
		}
	}
}
