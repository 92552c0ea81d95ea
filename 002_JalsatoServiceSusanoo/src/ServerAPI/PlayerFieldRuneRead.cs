using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneRead
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_read<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン情報既読にする処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneRead : CommandBase<PlayerFieldRuneRead.Request, PlayerFieldRuneRead.Response>
	{
		#region Request class

		/// <summary>
		/// Marks one rune per call, so several runes need several requests.
		/// </summary>
		public new class Request : RequestBase<PlayerFieldRuneRead.Request>
		{
			/// <summary>
			/// プレイヤールーンID
			/// </summary>
			public ulong player_rune_id;
		} // end RequestBase<PlayerFieldRuneRead.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneRead.Response>
		{
		} // end ResponseBase<PlayerFieldRuneRead.Response>

		#endregion // Response class
	} // end PlayerFieldRuneRead
} // end namespace Jalsato.Service.Susanoo.ServerAPI
