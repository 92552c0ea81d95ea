/*
 * Requests the union soldier list with no parameters; the response returns unit records.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionSoldierList : CommandBase<UnionSoldierList.Request, UnionSoldierList.Response>
	{
		public class Request : RequestBase<Request>
		{		
		}

		public class Response : ResponseBase<Response>
		{
		public Union.Unit[] union_units;
		}
	}
}
