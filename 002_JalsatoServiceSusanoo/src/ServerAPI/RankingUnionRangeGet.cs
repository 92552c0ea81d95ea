/*
 * Defines a union ranking range request with a season, a paging offset and limit, a league id and
 * an is_center flag; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class RankingUnionRangeGet : CommandBase<RankingUnionRangeGet.Request, RankingUnionRangeGet.Response>
	{
		public class Request : RequestBase<Request>
		{
			public uint season_id;
			public int offset;
			public int limit;
			public uint master_union_league_id;
			public bool is_center;
		}


		public class Response : ResponseBase<Response>
		{
		}
	}
}
