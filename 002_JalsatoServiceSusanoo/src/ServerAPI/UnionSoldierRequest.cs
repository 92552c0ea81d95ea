/*
 * Sends a soldier request message; the response returns only a result code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionSoldierRequest : CommandBase<UnionSoldierRequest.Request, UnionSoldierRequest.Response>
	{
		public class Request : RequestBase<Request>
		{
			public string message;
		}

		public class Response : ResponseBase<Response>
		{
			public uint code;
		}
	}
}
