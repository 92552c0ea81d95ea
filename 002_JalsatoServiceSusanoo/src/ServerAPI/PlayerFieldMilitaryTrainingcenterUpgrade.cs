using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldMilitaryTrainingcenterUpgrade
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/militarytrainingcenter_upgrade<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 訓練場のアップグレード処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldMilitaryTrainingcenterUpgrade : ResourceCommandBase<PlayerFieldMilitaryTrainingcenterUpgrade.Request, PlayerFieldMilitaryTrainingcenterUpgrade.Response>
	{
		#region Request class

		/// <summary>
		/// Derives from ResourceRequest, so these two fields are added to whatever that base
		/// carries.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldMilitaryTrainingcenterUpgrade.Request>
		{
			/// <summary>
			/// フィールドオブジェクトID
			/// </summary>
			public uint master_field_object_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerFieldMilitaryTrainingcenterUpgrade.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own; nothing beyond ResponseBase is returned.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldMilitaryTrainingcenterUpgrade.Response>
		{
		} // end ResponseBase<PlayerFieldMilitaryTrainingcenterUpgrade.Response>

		#endregion // Response class
	} // end PlayerFieldMilitaryTrainingcenterUpgrade
} // end namespace Jalsato.Service.Susanoo.ServerAPI
