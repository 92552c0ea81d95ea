using Jalsato;

////
//// Susano'o Client API classes for PlayerWorldFieldRead
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/world_field/read<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: プレイヤーのワールドフィールド記録で新しく空いた攻略先に既読印を付ける<br />
	/// API領域: プレイヤーの攻略状況<br />
	/// </summary>
	public class PlayerWorldFieldRead : CommandBase<PlayerWorldFieldRead.Request, PlayerWorldFieldRead.Response>
	{
		#region Request class

		/// <summary>
		/// Shares its shape with PlayerWorldFieldDisplayed but is a separate type and endpoint.
		/// </summary>
		public new class Request : RequestBase<PlayerWorldFieldRead.Request>
		{
			/// <summary>
			/// マスターワールドフィールドID
			/// </summary>
			public uint master_world_field_id;
		} // end RequestBase<PlayerWorldFieldRead.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerWorldFieldRead.Response>
		{
		} // end ResponseBase<PlayerWorldFieldRead.Response>

		#endregion // Response class
	} // end PlayerWorldFieldRead
} // end namespace Jalsato.Service.Susanoo.ServerAPI
