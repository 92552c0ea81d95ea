using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutUpgradeCancel
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_upgrade_cancel<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: オブジェクトアップグレードキャンセル<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutUpgradeCancel : PlayerFieldObjectLayoutCancel
	{
	} // end PlayerFieldObjectLayoutUpgradeCancel
} // end namespace Jalsato.Service.Susanoo.ServerAPI
