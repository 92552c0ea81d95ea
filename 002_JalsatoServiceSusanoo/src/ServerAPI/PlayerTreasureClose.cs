using Jalsato;

////
//// Susano'o Client API classes for PlayerTreasureClose
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/treasure/close<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 宝箱を閉じる<br />
	/// API領域: 宝箱<br />
	/// </summary>
	public class PlayerTreasureClose : CommandBase<PlayerTreasureClose.Request, PlayerTreasureClose.Response>
	{
		#region Request class

		/// <summary>
		/// Closing takes an event time, while opening a chest does not.
		/// </summary>
		public new class Request : RequestBase<PlayerTreasureClose.Request>
		{
			/// <summary>
			/// 宝箱ID
			/// </summary>
			public ulong treasure_queue_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end RequestBase<PlayerTreasureClose.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Returns the id of the rune received when the chest was opened.
		/// </summary>
		public new class Response : ResponseBase<PlayerTreasureClose.Response>
		{
			/// <summary>
			/// 宝箱を開けたときにもらったルーン
			/// </summary>
			public ulong player_rune_id;
		} // end ResponseBase<PlayerTreasureClose.Response>

		#endregion // Response class
	} // end PlayerTreasureClose
} // end namespace Jalsato.Service.Susanoo.ServerAPI
