using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldMilitaryTrainingcenterUpgradeShorten
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/militarytrainingcenter_upgrade_shorten<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 訓練場のアップグレード時間短縮処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldMilitaryTrainingcenterUpgradeShorten : ResourceCommandBase<PlayerFieldMilitaryTrainingcenterUpgradeShorten.Request, PlayerFieldMilitaryTrainingcenterUpgradeShorten.Response>
	{
		#region Request class

		/// <summary>
		/// Has the same fields as the training center upgrade request but is a separate type, so a
		/// change to one does not reach the other.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldMilitaryTrainingcenterUpgradeShorten.Request>
		{
			/// <summary>
			/// フィールドオブジェクトID
			/// </summary>
			public uint master_field_object_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldMilitaryTrainingcenterUpgradeShorten.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldMilitaryTrainingcenterUpgradeShorten.Response>
		{
		} // end ResponseBase<PlayerFieldMilitaryTrainingcenterUpgradeShorten.Response>

		#endregion // Response class
	} // end PlayerFieldMilitaryTrainingcenterUpgradeShorten
} // end namespace Jalsato.Service.Susanoo.ServerAPI
