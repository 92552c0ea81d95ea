using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneRepairShorten
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_repair_shorten<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン修理時間短縮<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneRepairShorten : ResourceCommandBase<PlayerFieldRuneRepairShorten.Request, PlayerFieldRuneRepairShorten.Response>
	{
		#region Request class

		/// <summary>
		/// There is no rune id here; the repair to shorten is picked out by the facility layout id
		/// alone.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldRuneRepairShorten.Request>
		{
			/// <summary>
			/// 施設レイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldRuneRepairShorten.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneRepairShorten.Response>
		{
		} // end ResponseBase<PlayerFieldRuneRepairShorten.Response>

		#endregion // Response class
	} // end PlayerFieldRuneRepairShorten
} // end namespace Jalsato.Service.Susanoo.ServerAPI
