/*
 * Requests the union ranking for one league; the response returns an array of records with order,
 * point, union id, name and icon.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionRanking : CommandBase<UnionRanking.Request, UnionRanking.Response>
	{
		public class Request : RequestBase<Request>
		{
			public Union.RankingLeague leage;

		}

		public class Response : ResponseBase<Response>
		{
			public RankingRecord[] union_ranking;


			public class RankingRecord
			{
				int order;
				int point;
				ulong union_id;
				string union_name;
				string union_icon;
			}
		}
	}
}
