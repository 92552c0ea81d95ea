using Jalsato;

////
//// Susano'o Client API classes for PlayerProfileSocialFacebookList
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/profile/social_facebook_list<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: Facebook連携状態取得<br />
	/// API領域: プレイヤープロフィール<br />
	/// </summary>
	public class PlayerProfileSocialFacebookList : CommandBase<PlayerProfileSocialFacebookList.Request, PlayerProfileSocialFacebookList.Response>
	{

		/// <summary>
		/// trophy is a ushort, so values above 65535 cannot be held. facebook_uid is stored as a
		/// number, not a string.
		/// </summary>
		public class Friend
		{
			/// <summary>
			/// プレイヤーID
			/// </summary>
			public ulong player_id;

			/// <summary>
			/// facebookユーザid
			/// </summary>
			public ulong facebook_uid;

			/// <summary>
			/// プレイヤー名
			/// </summary>
			public string name;

			/// <summary>
			/// ユニオン名
			/// </summary>
			public string union_name;

			/// <summary>
			/// ユニオンID
			/// </summary>
			public ulong union_id;

			/// <summary>
			/// 総合トロフィー
			/// </summary>
			public ushort trophy;

			/// <summary>
			/// パーソナルリーグID 1~10
			/// </summary>
			public uint master_personal_league_id;

			/// <summary>
			/// 本拠地のマスターフィールドオブジェクトID
			/// </summary>
			public uint master_field_object_id;

			/// <summary>
			/// 廃合成キャラ配置対象
			/// </summary>
			public bool enabled;
		}

		#region Request class

		/// <summary>
		/// Leaving facebook_uids null widens the query to every linked player.
		/// master_world_field_id feeds only the enabled flag of each returned Friend.
		/// </summary>
		public new class Request : RequestBase<PlayerProfileSocialFacebookList.Request>
		{
			/// <summary>
			/// facebook uid 64[bit] (nullの場合は全ての情報)
			/// </summary>
			public ulong[] facebook_uids;

			/// <summary>
			/// 攻略用マスターフィールドエリアID (enabled判定に使用)
			/// </summary>
			public uint master_world_field_id;
		} // end RequestBase<PlayerProfileSocialFacebookList.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// friends uses the outer Friend class, not a type nested in Response.
		/// </summary>
		public new class Response : ResponseBase<PlayerProfileSocialFacebookList.Response>
		{
			/// <summary>
			/// ソーシャル情報リスト
			/// </summary>
			public Friend[] friends;
		} // end ResponseBase<PlayerProfileSocialFacebookList.Response>

		#endregion // Response class
	} // end PlayerProfileSocialFacebookList
} // end namespace Jalsato.Service.Susanoo.ServerAPI
