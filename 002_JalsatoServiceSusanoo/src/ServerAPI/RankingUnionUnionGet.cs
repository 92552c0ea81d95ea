/*
 * Union ranking command that sends only a season id; its response adds no fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class RankingUnionUnionGet : CommandBase<RankingUnionUnionGet.Request, RankingUnionUnionGet.Response>
	{
		public class Request : RequestBase<Request>
		{
			public uint season_id;
		}


		public class Response : ResponseBase<Response>
		{
		}
	}
}
