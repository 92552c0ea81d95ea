using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectDecorationDelete
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_decoration_delete<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 装飾の削除処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectDecorationDelete : CommandBase<PlayerFieldObjectDecorationDelete.Request, PlayerFieldObjectDecorationDelete.Response>
	{
		#region Request class

		/// <summary>
		/// Uses plain RequestBase, not ResourceRequest, so only the layout id is sent, with no
		/// event time.
		/// </summary>
		public new class Request : RequestBase<PlayerFieldObjectDecorationDelete.Request>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
		} // end RequestBase<PlayerFieldObjectDecorationDelete.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectDecorationDelete.Response>
		{
		} // end ResponseBase<PlayerFieldObjectDecorationDelete.Response>

		#endregion // Response class
	} // end PlayerFieldObjectDecorationDelete
} // end namespace Jalsato.Service.Susanoo.ServerAPI
