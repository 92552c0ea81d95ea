using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldRuneFavoriteUnset
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_favorite_unset<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーンお気に入りを外す処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneFavoriteUnset : PlayerFieldRuneFavoriteSet
	{
	} // end PlayerFieldRuneFavoriteUnset
} // end namespace Jalsato.Service.Susanoo.ServerAPI
