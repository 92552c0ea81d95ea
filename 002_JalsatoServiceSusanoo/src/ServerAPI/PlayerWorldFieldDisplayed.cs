using Jalsato;

////
//// Susano'o Client API classes for PlayerWorldFieldDisplayed
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/world_field/displayed<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: プレイヤーのワールドフィールド記録でＮＥＷの場合既出処理<br />
	/// API領域: プレイヤーの攻略状況<br />
	/// </summary>
	public class PlayerWorldFieldDisplayed : CommandBase<PlayerWorldFieldDisplayed.Request, PlayerWorldFieldDisplayed.Response>
	{
		#region Request class

		/// <summary>
		/// Shares its shape with PlayerWorldFieldRead but is a separate type and endpoint.
		/// </summary>
		public new class Request : RequestBase<PlayerWorldFieldDisplayed.Request>
		{
			/// <summary>
			/// マスターワールドフィールドID
			/// </summary>
			public uint master_world_field_id;
		} // end RequestBase<PlayerWorldFieldDisplayed.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerWorldFieldDisplayed.Response>
		{
		} // end ResponseBase<PlayerWorldFieldDisplayed.Response>

		#endregion // Response class
	} // end PlayerWorldFieldDisplayed
} // end namespace Jalsato.Service.Susanoo.ServerAPI
