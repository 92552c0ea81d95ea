using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneExpand
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_expand<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン[AP]付与可能数拡張<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneExpand : ResourceCommandBase<PlayerFieldRuneExpand.Request, PlayerFieldRuneExpand.Response>
	{
		#region Request class

		/// <summary>
		/// Takes a field-object level id, not the object id or layout id that most other commands
		/// here use.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldRuneExpand.Request>
		{
			/// <summary>
			/// 要求ルーン付与施設ID
			/// </summary>
			public uint master_field_object_level_id;
			
			/// <summary>
			/// 処理タイムスタンプ
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldRuneExpand.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneExpand.Response>
		{
		} // end ResponseBase<PlayerFieldRuneExpand.Response>

		#endregion // Response class
	} // end PlayerFieldRuneExpand
} // end namespace Jalsato.Service.Susanoo.ServerAPI
