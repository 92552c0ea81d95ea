using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneSell
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_sell<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン売却<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneSell : ResourceCommandBase<PlayerFieldRuneSell.Request, PlayerFieldRuneSell.Response>
	{
		#region Request class

		/// <summary>
		/// Several runes can be sold in one call through the id array.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldRuneSell.Request>
		{
			/// <summary>
			/// プレイヤールーンID
			/// </summary>
			public ulong[] player_rune_ids;
			
			/// <summary>
			/// 処理タイムスタンプ
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldRuneSell.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneSell.Response>
		{
		} // end ResponseBase<PlayerFieldRuneSell.Response>

		#endregion // Response class
	} // end PlayerFieldRuneSell
} // end namespace Jalsato.Service.Susanoo.ServerAPI
