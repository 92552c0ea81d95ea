using Jalsato;

////
//// Susano'o Client API classes for PlayerProfileNameSet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/profile/name_set<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: プレイヤー名の変更<br />
	/// API領域: プレイヤープロフィール<br />
	/// </summary>
	public class PlayerProfileNameSet : CommandBase<PlayerProfileNameSet.Request, PlayerProfileNameSet.Response>
	{
		#region Request class

		/// <summary>
		/// The name is sent as given; no length or content check is made here.
		/// </summary>
		public new class Request : RequestBase<PlayerProfileNameSet.Request>
		{
			/// <summary>
			/// プレイヤー名
			/// </summary>
			public string name;
		} // end RequestBase<PlayerProfileNameSet.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerProfileNameSet.Response>
		{
		} // end ResponseBase<PlayerProfileNameSet.Response>

		#endregion // Response class
	} // end PlayerProfileNameSet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
