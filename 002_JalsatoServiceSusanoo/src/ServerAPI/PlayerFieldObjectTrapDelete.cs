using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectTrapDelete
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_trap_delete<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 罠の収納<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectTrapDelete : ResourceCommandBase<PlayerFieldObjectTrapDelete.Request, PlayerFieldObjectTrapDelete.Response>
	{
		#region Request class

		/// <summary>
		/// Sends only the layout id, with no event time, unlike most ResourceRequest commands here.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectTrapDelete.Request>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
		} // end ResourceRequest<PlayerFieldObjectTrapDelete.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectTrapDelete.Response>
		{
		} // end ResponseBase<PlayerFieldObjectTrapDelete.Response>

		#endregion // Response class
	} // end PlayerFieldObjectTrapDelete
} // end namespace Jalsato.Service.Susanoo.ServerAPI
