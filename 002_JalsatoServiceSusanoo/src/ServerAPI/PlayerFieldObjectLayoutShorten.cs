using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutShorten
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_shorten<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: オブジェクト作成短縮<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutShorten : ResourceCommandBase<PlayerFieldObjectLayoutShorten.Request, PlayerFieldObjectLayoutShorten.Response>
	{
		#region Request class

		/// <summary>
		/// PlayerFieldObjectLayoutUpgradeShorten inherits this class unchanged, so changing these
		/// fields changes both payloads.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectLayoutShorten.Request>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldObjectLayoutShorten.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own and is also the response of that subclass.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectLayoutShorten.Response>
		{
		} // end ResponseBase<PlayerFieldObjectLayoutShorten.Response>

		#endregion // Response class
	} // end PlayerFieldObjectLayoutShorten
} // end namespace Jalsato.Service.Susanoo.ServerAPI
