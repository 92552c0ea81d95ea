using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectTombDelete
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_tomb_delete<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 墓場コジローの成長ゲットイベント<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectTombDelete : ResourceCommandBase<PlayerFieldObjectTombDelete.Request, PlayerFieldObjectTombDelete.Response>
	{
		#region Request class

		/// <summary>
		/// Carries only a timestamp; no object id is sent, so the request names no particular tomb.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectTombDelete.Request>
		{
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldObjectTombDelete.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectTombDelete.Response>
		{
		} // end ResponseBase<PlayerFieldObjectTombDelete.Response>

		#endregion // Response class
	} // end PlayerFieldObjectTombDelete
} // end namespace Jalsato.Service.Susanoo.ServerAPI
