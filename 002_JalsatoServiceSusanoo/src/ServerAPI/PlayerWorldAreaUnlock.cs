using Jalsato;

////
//// Susano'o Client API classes for PlayerWorldAreaUnlock
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/world_area/unlock<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 攻略先ワールドエリアの開放処理<br />
	/// API領域: プレイヤーの攻略状況<br />
	/// </summary>
	public class PlayerWorldAreaUnlock : ResourceCommandBase<PlayerWorldAreaUnlock.Request, PlayerWorldAreaUnlock.Response>
	{
		#region Request class

		/// <summary>
		/// Unlocking goes through ResourceRequest and sends an event time, unlike the displayed and
		/// read calls for the same area id.
		/// </summary>
		public new class Request : ResourceRequest<PlayerWorldAreaUnlock.Request>
		{
			/// <summary>
			/// マスターワールドエリアID
			/// </summary>
			public uint master_world_area_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerWorldAreaUnlock.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerWorldAreaUnlock.Response>
		{
		} // end ResponseBase<PlayerWorldAreaUnlock.Response>

		#endregion // Response class
	} // end PlayerWorldAreaUnlock
} // end namespace Jalsato.Service.Susanoo.ServerAPI
