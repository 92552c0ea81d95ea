using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutUpgrade
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_upgrade<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 施設アップグレード等<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutUpgrade : ResourceCommandBase<PlayerFieldObjectLayoutUpgrade.Request, PlayerFieldObjectLayoutUpgrade.Response>
	{
		#region Request class

		/// <summary>
		/// alchemist_house_id is sent alongside the layout id. PlayerFieldObjectObstacleDelete uses
		/// the same three fields, but as its own type.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectLayoutUpgrade.Request>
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
		} // end ResourceRequest<PlayerFieldObjectLayoutUpgrade.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectLayoutUpgrade.Response>
		{
		} // end ResponseBase<PlayerFieldObjectLayoutUpgrade.Response>

		#endregion // Response class
	} // end PlayerFieldObjectLayoutUpgrade
} // end namespace Jalsato.Service.Susanoo.ServerAPI
