/*
 * Union ranking status command whose request and response add nothing to their base fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class RankingUnionStatus : CommandBase<RankingUnionStatus.Request, RankingUnionStatus.Response>
	{
		public class Request : RequestBase<Request>
		{
		}


		public class Response : ResponseBase<Response>
		{
		}
	}
}
