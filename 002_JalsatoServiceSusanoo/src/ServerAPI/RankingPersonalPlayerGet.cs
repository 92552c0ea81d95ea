using Jalsato;

////
//// Susano'o Client API classes for RankingPersonalPlayerGet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /ranking/personal_player/get<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 自分のランキングを取得<br />
	/// API領域: ランキング<br />
	/// </summary>
	public class RankingPersonalPlayerGet : CommandBase<RankingPersonalPlayerGet.Request, RankingPersonalPlayerGet.Response>
	{
		#region Request class

		/// <summary>
		/// Sends no fields of its own.
		/// </summary>
		public new class Request : RequestBase<RankingPersonalPlayerGet.Request>
		{
		} // end RequestBase<RankingPersonalPlayerGet.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<RankingPersonalPlayerGet.Response>
		{
		} // end ResponseBase<RankingPersonalPlayerGet.Response>

		#endregion // Response class
	} // end RankingPersonalPlayerGet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
