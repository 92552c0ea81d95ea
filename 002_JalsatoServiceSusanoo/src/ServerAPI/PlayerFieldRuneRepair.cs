using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneRepair
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_repair<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン修理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneRepair : ResourceCommandBase<PlayerFieldRuneRepair.Request, PlayerFieldRuneRepair.Response>
	{
		#region Request class

		/// <summary>
		/// Only starting a repair names the rune. The cancel and shorten requests send just the
		/// facility layout id.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldRuneRepair.Request>
		{
			/// <summary>
			/// 施設レイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// プレイヤールーンID
			/// </summary>
			public ulong player_rune_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldRuneRepair.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneRepair.Response>
		{
		} // end ResponseBase<PlayerFieldRuneRepair.Response>

		#endregion // Response class
	} // end PlayerFieldRuneRepair
} // end namespace Jalsato.Service.Susanoo.ServerAPI
