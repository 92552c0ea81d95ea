/*
 * Lists a union's members by union id and returns member records and a result code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionMemberList : CommandBase<UnionMemberList.Request, UnionMemberList.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong union_id;
		}

		public class Response : ResponseBase<Response>
		{
			public Union.Member[] members;
			public uint code;
		}
	}
}
