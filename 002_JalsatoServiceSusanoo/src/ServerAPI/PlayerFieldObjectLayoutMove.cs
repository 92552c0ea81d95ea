using System.Collections.Generic;
using Jalsato;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutMove
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_move<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 建物、兵、迷路建築物フィールドオブジェクト座標更新<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutMove : CommandBase<PlayerFieldObjectLayoutMove.Request, PlayerFieldObjectLayoutMove.Response>
	{
		/// <summary>
		/// Unqualified MapObject here is the imported map type. The list only grows and keeps every
		/// object added for the life of this command.
		/// </summary>
		private List<MapObject> list = new List<MapObject>();

		public void Add(MapObject mapObject)
		{
			list.Add(mapObject);
		}

		public override string RequestPayload()
		{
			// Cleared before rebuilding, so calling RequestPayload twice does not send each move
			// twice.
			request.commands.Clear();

			foreach (MapObject mapObject in list)
			{
				// Written as Request.MapObject because plain MapObject in this class means the map
				// type, not the wire type. Entries keep the order of the Add calls.
				Request.MapObject requestMapObject = new Request.MapObject();
				requestMapObject.field_layout_id = mapObject.field_layout_id;
				requestMapObject.x = mapObject.x;
				requestMapObject.y = mapObject.y;
				request.commands.Add(requestMapObject);
			}

			return base.RequestPayload();
		}
		#region Request class

		public new class Request : RequestBase<PlayerFieldObjectLayoutMove.Request>
		{
			/// <summary>
			/// コマンドリスト
			/// </summary>
			public List<MapObject> commands = new List<MapObject>();
			
			#region Sub-class MapObject
			
			public class MapObject
			{
				/// <summary>
				/// レイアウトID
				/// </summary>
				public ulong field_layout_id;
				
				/// <summary>
				/// X座標
				/// </summary>
				public byte x;
				
				/// <summary>
				/// Y座標
				/// </summary>
				public byte y;
			} // end Request.MapObject
			#endregion
		} // end RequestBase<PlayerFieldObjectLayoutMove.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PlayerFieldObjectLayoutMove.Response>
		{
		} // end ResponseBase<PlayerFieldObjectLayoutMove.Response>

		#endregion // Response class
	} // end PlayerFieldObjectLayoutMove
} // end namespace Jalsato.Service.Susanoo.ServerAPI
