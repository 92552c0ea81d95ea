using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneRepairCancel
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_repair_cancel<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン修理キャンセル<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneRepairCancel : ResourceCommandBase<PlayerFieldRuneRepairCancel.Request, PlayerFieldRuneRepairCancel.Response>
	{
		#region Request class

		/// <summary>
		/// There is no rune id here; the repair is picked out by the facility layout id alone.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldRuneRepairCancel.Request>
		{
			/// <summary>
			/// 施設レイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldRuneRepairCancel.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneRepairCancel.Response>
		{
		} // end ResponseBase<PlayerFieldRuneRepairCancel.Response>

		#endregion // Response class
	} // end PlayerFieldRuneRepairCancel
} // end namespace Jalsato.Service.Susanoo.ServerAPI
