/*
 * Sets a target player's role in a union; the response returns only a result code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionMemberSet : CommandBase<UnionMemberSet.Request, UnionMemberSet.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong union_id;
			public ulong target_player_id;
			public Union.Member.Role new_role;
		}

		public class Response : ResponseBase<Response>
		{
			public uint code;
		}
	}
}
