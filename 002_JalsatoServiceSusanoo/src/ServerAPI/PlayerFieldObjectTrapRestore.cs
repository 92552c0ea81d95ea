using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectTrapRestore
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_trap_restore<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 最後に攻めた人に代わって全てのトラップを復活させる<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectTrapRestore : ResourceCommandBase<PlayerFieldObjectTrapRestore.Request, PlayerFieldObjectTrapRestore.Response>
	{
		#region Request class

		/// <summary>
		/// Takes all target trap layout ids in one array, so one call covers several traps; no
		/// event time is sent.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectTrapRestore.Request>
		{
			/// <summary>
			/// 復活対象罠一覧
			/// </summary>
			public ulong[] field_layout_id_list;
		} // end ResourceRequest<PlayerFieldObjectTrapRestore.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectTrapRestore.Response>
		{
		} // end ResponseBase<PlayerFieldObjectTrapRestore.Response>

		#endregion // Response class
	} // end PlayerFieldObjectTrapRestore
} // end namespace Jalsato.Service.Susanoo.ServerAPI
