using Jalsato;

////
//// Susano'o Client API classes for PlayerMissionGet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/mission/get<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ミッション報酬受け取り<br />
	/// API領域: プレイヤーミッション<br />
	/// </summary>
	public class PlayerMissionGet : CommandBase<PlayerMissionGet.Request, PlayerMissionGet.Response>
	{
		#region Request class

		/// <summary>
		/// Claims one mission per request.
		/// </summary>
		public new class Request : RequestBase<PlayerMissionGet.Request>
		{
			/// <summary>
			/// マスターミッションID
			/// </summary>
			public uint master_mission_id;
		} // end RequestBase<PlayerMissionGet.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Has the same shape as the PlayerMissionRead response; count is a byte, so it ranges over
		/// 0..255.
		/// </summary>
		public new class Response : ResponseBase<PlayerMissionGet.Response>
		{
			/// <summary>
			/// ミッション数 すべてクリアしていたら0or3 他はランダム
			/// </summary>
			public byte count;
		} // end ResponseBase<PlayerMissionGet.Response>

		#endregion // Response class
	} // end PlayerMissionGet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
