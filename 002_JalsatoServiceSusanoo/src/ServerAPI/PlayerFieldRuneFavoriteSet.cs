using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneFavoriteSet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_favorite_set<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーンお気に入りセット処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneFavoriteSet : CommandBase<PlayerFieldRuneFavoriteSet.Request, PlayerFieldRuneFavoriteSet.Response>
	{
		#region Request class

		/// <summary>
		/// PlayerFieldRuneFavoriteUnset inherits this unchanged, so set and unset send the same
		/// array of rune ids.
		/// </summary>
		public new class Request : RequestBase<PlayerFieldRuneFavoriteSet.Request>
		{
			/// <summary>
			/// プレイヤールーンID配列
			/// </summary>
			public ulong[] player_rune_ids;
		} // end RequestBase<PlayerFieldRuneFavoriteSet.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own and is shared with the unset subclass.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldRuneFavoriteSet.Response>
		{
		} // end ResponseBase<PlayerFieldRuneFavoriteSet.Response>

		#endregion // Response class
	} // end PlayerFieldRuneFavoriteSet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
