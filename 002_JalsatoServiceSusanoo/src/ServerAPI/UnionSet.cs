/*
 * Updates a union's settings by id. The request has the same settings as UnionAdd plus union_id
 * but no resource snapshots, and the response returns a result code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionSet : CommandBase<UnionSet.Request, UnionSet.Response>
	{
		public class Request : RequestBase<Request>
		{
			public string union_name;
			public ulong union_id;
			public uint master_field_object_id;
			public string message;
			public Union.QualifyType qualify;
			public Union.RequiredTrophy required_trophy;
			public Union.TalkType talk;
			public Union.StyleType style;
		}

		public class Response : ResponseBase<Response>
		{
			public uint code;
		}
	}
}
