using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectLayoutAdd
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_layout_add<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: フィールドオブジェクト配置処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectLayoutAdd : ResourceCommandBase<PlayerFieldObjectLayoutAdd.Request, PlayerFieldObjectLayoutAdd.Response>
	{
		#region Request class

		/// <summary>
		/// x and y are bytes, so each is limited to 0..255.
		/// </summary>
		public new class Request : ResourceRequest<PlayerFieldObjectLayoutAdd.Request>
		{
			/// <summary>
			/// フィールドオブジェクトID
			/// </summary>
			public uint master_field_object_id;
			
			/// <summary>
			/// 錬金工房ID
			/// </summary>
			public ulong alchemist_house_id;
			
			/// <summary>
			/// 伸ばすX
			/// </summary>
			public byte x;
			
			/// <summary>
			/// 伸ばすY
			/// </summary>
			public byte y;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
			
			/// <summary>
			/// プレイヤー参加の錬金工房ID
			/// </summary>
			public ulong player_present_id;
		} // end ResourceRequest<PlayerFieldObjectLayoutAdd.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// The returned layout id is the key that the cancel, shorten, upgrade, sell and move
		/// requests take.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldObjectLayoutAdd.Response>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
		} // end ResponseBase<PlayerFieldObjectLayoutAdd.Response>

		#endregion // Response class
	} // end PlayerFieldObjectLayoutAdd
} // end namespace Jalsato.Service.Susanoo.ServerAPI
