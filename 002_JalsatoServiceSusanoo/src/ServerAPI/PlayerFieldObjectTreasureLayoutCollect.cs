using Jalsato;
using Jalsato.Service.Susanoo.UserData;

////
//// Susano'o Client API classes for PlayerFieldObjectTreasureLayoutCollect
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_treasure_layout_collect<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 宝箱の回収<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectTreasureLayoutCollect : CommandBase<PlayerFieldObjectTreasureLayoutCollect.Request, PlayerFieldObjectTreasureLayoutCollect.Response>
	{
		#region Request class

		/// <summary>
		/// Sends no fields of its own.
		/// </summary>
		public new class Request : RequestBase<PlayerFieldObjectTreasureLayoutCollect.Request>
		{
		} // end RequestBase<PlayerFieldObjectTreasureLayoutCollect.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Check treasure_queue for null before iterating, since the no-chest case is null rather
		/// than an empty array.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectTreasureLayoutCollect.Response>
		{
			/// <summary>
			/// 生成されたすべての宝箱(1件も生成されない場合はnull)
			/// </summary>
			public TreasureQueue[] treasure_queue;
		} // end ResponseBase<PlayerFieldObjectTreasureLayoutCollect.Response>

		#endregion // Response class
	} // end PlayerFieldObjectTreasureLayoutCollect
} // end namespace Jalsato.Service.Susanoo.ServerAPI
