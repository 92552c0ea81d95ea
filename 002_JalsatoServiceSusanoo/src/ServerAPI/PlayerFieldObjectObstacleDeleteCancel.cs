using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectObstacleDeleteCancel
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_obstacle_delete_cancel<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 障害物除去、キャンセル<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectObstacleDeleteCancel : PlayerFieldObjectLayoutCancel
	{
	} // end PlayerFieldObjectObstacleDeleteCancel
} // end namespace Jalsato.Service.Susanoo.ServerAPI
