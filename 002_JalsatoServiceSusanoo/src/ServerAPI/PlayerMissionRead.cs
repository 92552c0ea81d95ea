using Jalsato;

////
//// Susano'o Client API classes for PlayerMissionRead
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/mission/read<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ミッション状態”表示済み”にする<br />
	/// API領域: プレイヤーミッション<br />
	/// </summary>
	public class PlayerMissionRead : CommandBase<PlayerMissionRead.Request, PlayerMissionRead.Response>
	{
		#region Request class

		/// <summary>
		/// Marks one mission per request.
		/// </summary>
		public new class Request : RequestBase<PlayerMissionRead.Request>
		{
			/// <summary>
			/// マスターミッションID
			/// </summary>
			public uint master_mission_id;
		} // end RequestBase<PlayerMissionRead.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Has the same shape as the PlayerMissionGet response.
		/// </summary>
		public new class Response : ResponseBase<PlayerMissionRead.Response>
		{
			/// <summary>
			/// ミッション数 すべてクリアしていたら0or3 他はランダム
			/// </summary>
			public byte count;
		} // end ResponseBase<PlayerMissionRead.Response>

		#endregion // Response class
	} // end PlayerMissionRead
} // end namespace Jalsato.Service.Susanoo.ServerAPI
