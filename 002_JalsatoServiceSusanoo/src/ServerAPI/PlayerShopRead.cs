using System.Collections.Generic;
using Jalsato;

////
//// Susano'o Client API classes for PlayerShopRead
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/shop/read<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 商品閲覧登録<br />
	/// API領域: プレイヤーの商品超み情報<br />
	/// </summary>
	public class PlayerShopRead : CommandBase<PlayerShopRead.Request, PlayerShopRead.Response>
	{

		///////////
		// buffer

		private List<uint> itemIdBuffer = new List<uint>(); //閲覧したマスター商品ID

		///////////////
		// method

		public void Add(uint itemId)
		{
			// Ids only accumulate; nothing removes them from the buffer.
			itemIdBuffer.Add (itemId);
		}
		
		public override string RequestPayload()
		{
			// Cleared first, so building the payload again does not repeat ids.
			request.master_field_object_ids.Clear();
			
			foreach(uint id in itemIdBuffer)
			{
				// Shop item ids go into master_field_object_ids. event_time is not set here and
				// stays 0 unless assigned.
				request.master_field_object_ids.Add(id);
			}
			
			return base.RequestPayload();
		}

		#region Request class

		public new class Request : RequestBase<PlayerShopRead.Request>
		{
			/// <summary>
			/// 処理タイムスタンプ
			/// </summary>
			public long event_time;
			
			/// <summary>
			/// マスター商品ID
			/// </summary>
			public List<uint> master_field_object_ids = new List<uint>();
		} // end RequestBase<PlayerShopRead.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PlayerShopRead.Response>
		{
		} // end ResponseBase<PlayerShopRead.Response>

		#endregion // Response class
	} // end PlayerShopRead
} // end namespace Jalsato.Service.Susanoo.ServerAPI
