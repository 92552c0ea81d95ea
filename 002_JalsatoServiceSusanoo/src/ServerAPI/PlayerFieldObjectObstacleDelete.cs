using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectObstacleDelete
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_obstacle_delete<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 木の伐採処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectObstacleDelete : ResourceCommandBase<PlayerFieldObjectObstacleDelete.Request, PlayerFieldObjectObstacleDelete.Response>
	{
		#region Request class

		/// <summary>
		/// Has the same fields as the layout upgrade request but is kept as a separate type, so
		/// edits here do not reach it.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectObstacleDelete.Request>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// 錬金工房ID
			/// </summary>
			public ulong alchemist_house_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldObjectObstacleDelete.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectObstacleDelete.Response>
		{
		} // end ResponseBase<PlayerFieldObjectObstacleDelete.Response>

		#endregion // Response class
	} // end PlayerFieldObjectObstacleDelete
} // end namespace Jalsato.Service.Susanoo.ServerAPI
