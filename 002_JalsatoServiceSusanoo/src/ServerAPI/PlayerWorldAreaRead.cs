using Jalsato;

////
//// Susano'o Client API classes for PlayerWorldAreaRead
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/world_area/read<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: プレイヤーのワールドエリア記録で新しく空いた攻略先に既読印を付ける<br />
	/// API領域: プレイヤーの攻略状況<br />
	/// </summary>
	public class PlayerWorldAreaRead : CommandBase<PlayerWorldAreaRead.Request, PlayerWorldAreaRead.Response>
	{
		#region Request class

		/// <summary>
		/// Shares its shape with PlayerWorldAreaDisplayed but is a separate type and endpoint.
		/// </summary>
		public new class Request : RequestBase<PlayerWorldAreaRead.Request>
		{
			/// <summary>
			/// マスターワールドエリアID
			/// </summary>
			public uint master_world_area_id;
		} // end RequestBase<PlayerWorldAreaRead.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerWorldAreaRead.Response>
		{
		} // end ResponseBase<PlayerWorldAreaRead.Response>

		#endregion // Response class
	} // end PlayerWorldAreaRead
} // end namespace Jalsato.Service.Susanoo.ServerAPI
