/*
 * Invites a target player to a union by id; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionInvite : CommandBase<UnionInvite.Request, UnionInvite.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong target_player_id;
			public ulong union_id;
		}

		public class Response : ResponseBase<Response>
		{
		}
	}
}
