using Jalsato;

////
//// Susano'o Client API classes for PlayerMissionStatus
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/mission/status<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ミッション状態更新<br />
	/// API領域: プレイヤーミッション<br />
	/// </summary>
	public class PlayerMissionStatus : CommandBase<PlayerMissionStatus.Request, PlayerMissionStatus.Response>
	{
		#region Request class

		/// <summary>
		/// A null ids array widens the request to every mission, so assign the array only when
		/// narrowing. event_time is a long and is 0 when not assigned.
		/// </summary>
		public new class Request : RequestBase<PlayerMissionStatus.Request>
		{
			/// <summary>
			/// マスターミッションID配列 (nullの場合は対象のミッション全て)
			/// </summary>
			public uint[] master_mission_ids;
			
			/// <summary>
			/// ミッションデータ取得に使用するマスターデータ作成時刻 (未設定の場合はmasterdata/data_version/timeを使う)
			/// </summary>
			public long event_time;
		} // end RequestBase<PlayerMissionStatus.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Entries use the shared Mission type declared alongside these commands.
		/// </summary>
		public new class Response : ResponseBase<PlayerMissionStatus.Response>
		{
			/// <summary>
			/// ミッション
			/// </summary>
			public Mission[] mission;
		} // end ResponseBase<PlayerMissionStatus.Response>

		#endregion // Response class
	} // end PlayerMissionStatus
} // end namespace Jalsato.Service.Susanoo.ServerAPI
