using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutCancel
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_cancel<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: オブジェクト作成キャンセル<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutCancel : ResourceCommandBase<PlayerFieldObjectLayoutCancel.Request, PlayerFieldObjectLayoutCancel.Response>
	{
		#region Request class

		/// <summary>
		/// PlayerFieldObjectLayoutUpgradeCancel and PlayerFieldObjectObstacleDeleteCancel inherit
		/// this class unchanged, so these fields are their payload too.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectLayoutCancel.Request>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldObjectLayoutCancel.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own and is shared with the same two subclasses.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectLayoutCancel.Response>
		{
		} // end ResponseBase<PlayerFieldObjectLayoutCancel.Response>

		#endregion // Response class
	} // end PlayerFieldObjectLayoutCancel
} // end namespace Jalsato.Service.Susanoo.ServerAPI
