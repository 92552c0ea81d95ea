/*
 * Requests recommended unions filtered by arrays of qualify, trophy, talk and style values; the
 * response returns an array of unions.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionRecommend : CommandBase<UnionRecommend.Request, UnionRecommend.Response>
	{
		public class Request : RequestBase<Request>
		{
			public Union.QualifyType[] qualify;
			public Union.RequiredTrophy[] required_trophy;
			public Union.TalkType[] talk;
			public Union.StyleType[] style;
		}

		public class Response : ResponseBase<Response>
		{
			public Union[] recommend_unions;
		}
	}
}
