using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneUnset
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_unset<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン外し<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneUnset : CommandBase<PlayerFieldRuneUnset.Request, PlayerFieldRuneUnset.Response>
	{
		#region Request class

		/// <summary>
		/// Leaving player_rune_id at its default of 0 falls under the remove-all case, so set it
		/// whenever only one rune is meant.
		/// </summary>
		public new class Request : RequestBase<PlayerFieldRuneUnset.Request>
		{
			/// <summary>
			/// プレイヤールーンID (0 or NULLの場合、所持する全ルーンを外す)
			/// </summary>
			public ulong player_rune_id;
		} // end RequestBase<PlayerFieldRuneUnset.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneUnset.Response>
		{
		} // end ResponseBase<PlayerFieldRuneUnset.Response>

		#endregion // Response class
	} // end PlayerFieldRuneUnset
} // end namespace Jalsato.Service.Susanoo.ServerAPI
