using Jalsato;
using Jalsato.Service.Susanoo.UserData;

////
//// Susano'o Client API classes for PlayerTreasureRelottery
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/treasure/relottery<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 宝箱をやり直す<br />
	/// API領域: 宝箱<br />
	/// </summary>
	public class PlayerTreasureRelottery : ResourceCommandBase<PlayerTreasureRelottery.Request, PlayerTreasureRelottery.Response>
	{
		#region Request class

		/// <summary>
		/// is_crystal selects crystal payment; the request itself carries no amount.
		/// </summary>
		public new class Request : ResourceRequest<PlayerTreasureRelottery.Request>
		{
			/// <summary>
			/// 宝箱ID
			/// </summary>
			public ulong treasure_queue_id;
			
			/// <summary>
			/// 紫クリスタル使うかどうか
			/// </summary>
			public bool is_crystal;
		} // end ResourceRequest<PlayerTreasureRelottery.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Returns an array even though only one chest id is sent.
		/// </summary>
		public new class Response : ResponseBase<PlayerTreasureRelottery.Response>
		{
			/// <summary>
			/// 再抽選された宝箱情報
			/// </summary>
			public TreasureQueue[] treasure_queue;
		} // end ResponseBase<PlayerTreasureRelottery.Response>

		#endregion // Response class
	} // end PlayerTreasureRelottery
} // end namespace Jalsato.Service.Susanoo.ServerAPI
