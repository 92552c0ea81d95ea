using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldMilitaryBarrackTrain
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/militarybarrack_train<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 訓練所の解放処理<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldMilitaryBarrackTrain : CommandBase<PlayerFieldMilitaryBarrackTrain.Request, PlayerFieldMilitaryBarrackTrain.Response>
	{
		#region Request class

		/// <summary>
		/// Unlike the upgrade commands, this extends plain RequestBase, so materia, crystal and the
		/// snapshot time travel as explicit fields of this request.
		/// </summary>
		public new class Request : RequestBase<PlayerFieldMilitaryBarrackTrain.Request>
		{
			/// <summary>
			/// 計算に使用するサーバー時刻
			/// </summary>
			public long snapshot_time;
			
			/// <summary>
			/// マテリア
			/// </summary>
			public long materia;
			
			/// <summary>
			/// クリスタル
			/// </summary>
			public long crystal;
			
			/// <summary>
			/// 次に生産する兵を最初まで戻すか
			/// </summary>
			public bool flush_reserve_queue;
			
			/// <summary>
			/// 兵
			/// </summary>
			public Soldier[] soldier;
			
			/// <summary>
			/// 生産キュー
			/// </summary>
			public ProduceQueue produce_queue;
			
			/// <summary>
			/// クリスタル使用兵
			/// </summary>
			public Soldier[] crystal_soldier;
			
			/// <summary>
			/// デバッグ情報
			/// </summary>
			public string debug_info;
			
			/// <summary>
			/// 生産加算数
			/// </summary>
			public int accumulation;
			
			#region Sub-class Soldier
			
			/// <summary>
			/// Used by both the soldier and crystal_soldier arrays; each entry carries id, count,
			/// level and accumulation.
			/// </summary>
			public class Soldier
			{
				/// <summary>
				/// 兵ID
				/// </summary>
				public uint master_field_object_id;
				
				/// <summary>
				/// 数
				/// </summary>
				public int quantity;
				
				/// <summary>
				/// 兵のレベル
				/// </summary>
				public int field_object_level;
				
				/// <summary>
				/// 生産加算数
				/// </summary>
				public int accumulation;
			} // end Request.Soldier
			#endregion
			
			#region Sub-class ProduceQueue
			
			public class ProduceQueue
			{
				/// <summary>
				/// 訓練所ID
				/// </summary>
				public ulong barrack_id;
				
				/// <summary>
				/// 生産予定の兵1体が次にできる時刻 (unixtime[sec]) マテリアのみの場合は0
				/// </summary>
				public long first_finish_time;
				
				/// <summary>
				/// 兵
				/// </summary>
				public Soldier[] soldier;
				
				#region Sub-class Soldier
				
				/// <summary>
				/// Inside ProduceQueue the name Soldier resolves to this nested type, not
				/// Request.Soldier. Queued entries therefore carry only an id and a quantity, with
				/// no level or accumulation.
				/// </summary>
				public class Soldier
				{
					/// <summary>
					/// 兵ID
					/// </summary>
					public uint master_field_object_id;
					
					/// <summary>
					/// 数
					/// </summary>
					public int quantity;
				} // end ProduceQueue.Soldier
				#endregion
			} // end Request.ProduceQueue
			#endregion
		} // end RequestBase<PlayerFieldMilitaryBarrackTrain.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own; nothing beyond ResponseBase is read back.
		/// </summary>
		public new class Response : ResponseBase<PlayerFieldMilitaryBarrackTrain.Response>
		{
		} // end ResponseBase<PlayerFieldMilitaryBarrackTrain.Response>

		#endregion // Response class
	} // end PlayerFieldMilitaryBarrackTrain
} // end namespace Jalsato.Service.Susanoo.ServerAPI
