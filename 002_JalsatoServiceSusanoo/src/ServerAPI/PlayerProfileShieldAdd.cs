using Jalsato;

////
//// Susano'o Client API classes for PlayerProfileShieldAdd
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/profile/shield_add<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 攻められ中盾の増加<br />
	/// API領域: プレイヤープロフィール<br />
	/// </summary>
	public class PlayerProfileShieldAdd : ResourceCommandBase<PlayerProfileShieldAdd.Request, PlayerProfileShieldAdd.Response>
	{
		#region Request class

		/// <summary>
		/// The field is named field_object_id, not master_field_object_id as in the other requests.
		/// </summary>
		public new class Request : ResourceRequest<PlayerProfileShieldAdd.Request>
		{
			/// <summary>
			/// フィールドオブジェクトID
			/// </summary>
			public uint field_object_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end ResourceRequest<PlayerProfileShieldAdd.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PlayerProfileShieldAdd.Response>
		{
			/// <summary>
			/// 盾切れ時刻 (unixtime[sec])
			/// </summary>
			public long shield_expire_time;
		} // end ResponseBase<PlayerProfileShieldAdd.Response>

		#endregion // Response class
	} // end PlayerProfileShieldAdd
} // end namespace Jalsato.Service.Susanoo.ServerAPI
