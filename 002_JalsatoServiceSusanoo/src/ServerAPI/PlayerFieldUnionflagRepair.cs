using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldUnionflagRepair
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/unionflag_repair<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ユニオンフラッグ修理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldUnionflagRepair : ResourceCommandBase<PlayerFieldUnionflagRepair.Request, PlayerFieldUnionflagRepair.Response>
	{
		#region Request class

		/// <summary>
		/// Identifies the flag by the alchemist house layout id, not by a field_layout_id.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldUnionflagRepair.Request>
		{
			/// <summary>
			/// 錬金工房レイアウトID
			/// </summary>
			public ulong alchemist_house_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldUnionflagRepair.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldUnionflagRepair.Response>
		{
		} // end ResponseBase<PlayerFieldUnionflagRepair.Response>

		#endregion // Response class
	} // end PlayerFieldUnionflagRepair
} // end namespace Jalsato.Service.Susanoo.ServerAPI
