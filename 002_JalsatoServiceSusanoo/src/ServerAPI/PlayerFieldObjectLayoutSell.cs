using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutSell
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_sell<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 売却処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutSell : ResourceCommandBase<PlayerFieldObjectLayoutSell.Request, PlayerFieldObjectLayoutSell.Response>
	{
		#region Request class

		/// <summary>
		/// Identifies the object by layout id, the same key the other layout commands take.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectLayoutSell.Request>
		{
			/// <summary>
			/// プレイヤーフィールド情報
			/// </summary>
			public ulong field_layout_id;
		} // end ResourceRequest<PlayerFieldObjectLayoutSell.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectLayoutSell.Response>
		{
		} // end ResponseBase<PlayerFieldObjectLayoutSell.Response>

		#endregion // Response class
	} // end PlayerFieldObjectLayoutSell
} // end namespace Jalsato.Service.Susanoo.ServerAPI
