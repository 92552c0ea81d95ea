using Jalsato;

////
//// Susano'o Client API classes for RankingPersonalRangeGet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /ranking/personal_range/get<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ランキング任意取得<br />
	/// API領域: ランキング<br />
	/// </summary>
	public class RankingPersonalRangeGet : CommandBase<RankingPersonalRangeGet.Request, RankingPersonalRangeGet.Response>
	{
		#region Request class

		/// <summary>
		/// With is_center set, an offset of 100 and a limit of 20 give a window starting at 100 -
		/// 20/2 = 90. limit has no cap on the client side.
		/// </summary>
		public new class Request : RequestBase<RankingPersonalRangeGet.Request>
		{
			/// <summary>
			/// オフセット開始値
			/// </summary>
			public int offset;
			
			/// <summary>
			/// 取得数 最大20位までの取得が基本 この引数の指定はテスト用なので、絶対OverKillな値を指定しない
			/// </summary>
			public int limit;
			
			/// <summary>
			/// リーグID
			/// </summary>
			public uint master_personal_league_id;
			
			/// <summary>
			/// 中心モード offset-limit/2 offset-limit/2になる
			/// </summary>
			public bool is_center;
		} // end RequestBase<RankingPersonalRangeGet.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<RankingPersonalRangeGet.Response>
		{
		} // end ResponseBase<RankingPersonalRangeGet.Response>

		#endregion // Response class
	} // end RankingPersonalRangeGet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
