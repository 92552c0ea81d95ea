using Jalsato;

////
//// Susano'o Client API classes for PlayerUpdateAll
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/update_all<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: プレイヤー情報全更新処理<br />
	/// API領域: プレイヤー<br />
	/// </summary>
	public class PlayerUpdateAll : CommandBase<PlayerUpdateAll.Request, PlayerUpdateAll.Response>
	{
		#region Request class

		/// <summary>
		/// Sends no fields of its own; the response adds nothing to its base either.
		/// </summary>
		public new class Request : RequestBase<PlayerUpdateAll.Request>
		{
		} // end RequestBase<PlayerUpdateAll.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PlayerUpdateAll.Response>
		{
		} // end ResponseBase<PlayerUpdateAll.Response>

		#endregion // Response class
	} // end PlayerUpdateAll
} // end namespace Jalsato.Service.Susanoo.ServerAPI
