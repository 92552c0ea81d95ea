using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutUpgradeShorten
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_upgrade_shorten<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: オブジェクトアップグレード短縮<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutUpgradeShorten : PlayerFieldObjectLayoutShorten
	{
	} // end PlayerFieldObjectLayoutUpgradeShorten
} // end namespace Jalsato.Service.Susanoo.ServerAPI
