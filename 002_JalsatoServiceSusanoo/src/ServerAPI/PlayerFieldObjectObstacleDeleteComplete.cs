using System;
using System.Collections;
using System.Collections.Generic;
using Jalsato;

////
//// Susano'o Client API classes for PlayerFieldObjectObstacleDeleteComplete
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/object_obstacle_delete_complete<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 障害物除去、完了<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldObjectObstacleDeleteComplete : CommandBase<PlayerFieldObjectObstacleDeleteComplete.Request, PlayerFieldObjectObstacleDeleteComplete.Response>
	{
		/// <summary>
		/// Always true, so this command reports that it adjusts the commands still waiting in the
		/// queue.
		/// </summary>
		public override bool ShouldModifyCommandsInQueue { get { return true; } }
		public override void ModifyQueue(Queue<ICommand> queue)
		{
			// Iterates a snapshot; commands stay in the queue in their original order.
			foreach (ICommand cmd in queue.ToArray()) {
				// Commands that are not IResourceCommand are skipped and left untouched.
				if (cmd is IResourceCommand) {
					var resCmd = cmd as IResourceCommand;
					switch (response.type) {
					// Convert.ToInt32 throws OverflowException for a quantity above int.MaxValue.
					case Type.Crystal: resCmd.AddCrystal(Convert.ToInt32(response.quantity)); break;
					// The type is the same for every command, so an unknown type throws at the
					// first resource command, before any command is changed. A queue with no
					// resource commands never throws.
					default: throw new InvalidOperationException("unknown type " + response.type);
					}
				}
			}
		}
		public enum Type : byte
		{
			Crystal = 0, //クリスタル
		}
		#region Request class

		public new class Request : RequestBase<PlayerFieldObjectObstacleDeleteComplete.Request>
		{
			/// <summary>
			/// フィールドオブジェクトレイアウトID
			/// </summary>
			public ulong field_layout_id;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end RequestBase<PlayerFieldObjectObstacleDeleteComplete.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PlayerFieldObjectObstacleDeleteComplete.Response>
		{
			/// <summary>
			/// 報酬の種類 0:クリスタル
			/// </summary>
			public PlayerFieldObjectObstacleDeleteComplete.Type type;
			
			/// <summary>
			/// 報酬の数量 クリスタルならクリスタル量
			/// </summary>
			public uint quantity;
		} // end ResponseBase<PlayerFieldObjectObstacleDeleteComplete.Response>

		#endregion // Response class
	} // end PlayerFieldObjectObstacleDeleteComplete
} // end namespace Jalsato.Service.Susanoo.ServerAPI
