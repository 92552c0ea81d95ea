using Jalsato;

////
//// Susano'o Client API classes for PlayerProfileSocialFacebookSet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/profile/social_facebook_set<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: Facebookユーザによるログイン(アカウント連携)など<br />
	/// API領域: プレイヤープロフィール<br />
	/// </summary>
	public class PlayerProfileSocialFacebookSet : CommandBase<PlayerProfileSocialFacebookSet.Request, PlayerProfileSocialFacebookSet.Response>
	{
		#region Request class

		/// <summary>
		/// The Facebook SDK for Unity exposes user ids as strings, so parse one to a 64-bit number
		/// before assigning it.
		/// </summary>
		public new class Request : RequestBase<PlayerProfileSocialFacebookSet.Request>
		{
			/// <summary>
			/// facebookのユーザID(64bit)
			/// </summary>
			public ulong facebook_uid;
		} // end RequestBase<PlayerProfileSocialFacebookSet.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerProfileSocialFacebookSet.Response>
		{
		} // end ResponseBase<PlayerProfileSocialFacebookSet.Response>

		#endregion // Response class
	} // end PlayerProfileSocialFacebookSet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
