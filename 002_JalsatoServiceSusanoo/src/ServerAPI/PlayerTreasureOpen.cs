using Jalsato;

////
//// Susano'o Client API classes for PlayerTreasureOpen
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/treasure/open<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 宝箱を開く<br />
	/// API領域: 宝箱<br />
	/// </summary>
	public class PlayerTreasureOpen : CommandBase<PlayerTreasureOpen.Request, PlayerTreasureOpen.Response>
	{
		#region Request class

		/// <summary>
		/// Only the chest id is sent, with no event time.
		/// </summary>
		public new class Request : RequestBase<PlayerTreasureOpen.Request>
		{
			/// <summary>
			/// 宝箱ID
			/// </summary>
			public ulong treasure_queue_id;
		} // end RequestBase<PlayerTreasureOpen.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PlayerTreasureOpen.Response>
		{
		} // end ResponseBase<PlayerTreasureOpen.Response>

		#endregion // Response class
	} // end PlayerTreasureOpen
} // end namespace Jalsato.Service.Susanoo.ServerAPI
