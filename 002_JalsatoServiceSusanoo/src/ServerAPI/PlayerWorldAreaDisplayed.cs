using Jalsato;

////
//// Susano'o Client API classes for PlayerWorldAreaDisplayed
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/world_area/displayed<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: プレイヤーのワールドエリア記録でＮＥＷの場合既出処理<br />
	/// API領域: プレイヤーの攻略状況<br />
	/// </summary>
	public class PlayerWorldAreaDisplayed : CommandBase<PlayerWorldAreaDisplayed.Request, PlayerWorldAreaDisplayed.Response>
	{
		#region Request class

		/// <summary>
		/// Shares its shape with PlayerWorldAreaRead but is a separate type and endpoint.
		/// </summary>
		public new class Request : RequestBase<PlayerWorldAreaDisplayed.Request>
		{
			/// <summary>
			/// マスターワールドエリアID
			/// </summary>
			public uint master_world_area_id;
		} // end RequestBase<PlayerWorldAreaDisplayed.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerWorldAreaDisplayed.Response>
		{
		} // end ResponseBase<PlayerWorldAreaDisplayed.Response>

		#endregion // Response class
	} // end PlayerWorldAreaDisplayed
} // end namespace Jalsato.Service.Susanoo.ServerAPI
