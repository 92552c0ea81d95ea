using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldResourceMateriaCollect
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/resource_materia_collect<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: マテリア回収<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldResourceMateriaCollect : ResourceCommandBase<PlayerFieldResourceMateriaCollect.Request, PlayerFieldResourceMateriaCollect.Response>
	{
		#region Request class

		/// <summary>
		/// Carries two separate timestamps, event_time for processing and last_update_time for the
		/// collection itself.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldResourceMateriaCollect.Request>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
			
			/// <summary>
			/// 回収タイムスタンプ
			/// </summary>
			public long last_update_time;
		} // end ResourceRequest<PlayerFieldResourceMateriaCollect.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldResourceMateriaCollect.Response>
		{
		} // end ResponseBase<PlayerFieldResourceMateriaCollect.Response>

		#endregion // Response class
	} // end PlayerFieldResourceMateriaCollect
} // end namespace Jalsato.Service.Susanoo.ServerAPI
