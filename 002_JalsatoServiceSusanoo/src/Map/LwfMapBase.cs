/*
 * Places an animated mesh on the map. Grid coordinates, with their z folded into x and y, become a
 * world position with a size-based depth offset. Helpers then shift that position by grid-sized
 * offsets or set its draw depth. Facing angles are measured the same way as in FieldObject.
 */
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Service.Susanoo.Map;

namespace Jalsato.Service.Susanoo.Map
{
	public class LwfMapBase : LwfAnimatingMesh
	{
		/// <summary>セット起動が必要か</summary>
		protected bool isDirty;


		// 拡張コード
		private const float Z_RATIO = 0.05f;
		
		public LwfMapBase() : base()
		{
			
		}
		
		/// <summary>
		/// Folds height into the plane: x and y each drop by z times 0.05, and z becomes 0. For
		/// example, (10,8,4) gives (9.8,7.8,0).
		/// </summary>
		protected Vector3 reflectGridZ(Vector3 gridPosition)
		{
			return new Vector3(
				gridPosition.x - gridPosition.z * Z_RATIO,
				gridPosition.y - gridPosition.z * Z_RATIO,
				0);
		}
		
		// GridX, GridY, predY(ZがGridZ, ZオフセットがsizeX)を指定して位置決め
		protected void ApplyTransform(Vector3 inputGridPosition, float size)
		{
			Vector3 gridPosition = reflectGridZ(inputGridPosition);
			Vector3 position = GridPosition.GridCordinateToPosition(gridPosition.x, gridPosition.y);
			// Because reflectGridZ returns a z of 0, the net depth change is size minus 1. For
			// example, size 3 adds 2.
			position.z += (size - 1) * 1.0f - gridPosition.z;
			this.ApplyTransformToOrigin(position);
		}
		
		// 座標を指定して位置を適用
		protected void ApplyTransformToOrigin(Vector3 position)
		{
			this.gameObject.transform.position = position;
		}
		
		/// <summary>
		/// Uses the same measurement as FieldObject.GetAngleByGridPosition: 0 points toward (0,-1),
		/// and targets to the left give values above 180.
		/// </summary>
		protected  float GetAngle(Vector3 gridPosition, Vector3 gridTargetPosition)
		{
			Vector3 position = GridPosition.GridCordinateToPosition(gridPosition.x, gridPosition.y);
			Vector3 target = GridPosition.GridCordinateToPosition(gridTargetPosition.x, gridTargetPosition.y);
			Vector2 from = new Vector2(0, -1);
			Vector2 to = new Vector2(target.x - position.x, target.y - position.y);
			float angle = Vector2.Angle(from, to);
			if (Vector3.Cross(new Vector3(from.x, from.y, 0), new Vector3(to.x, to.y, 0)).z < 0)
			{
				angle = 360 - angle;
			}
			return angle;
		}
		
		
		
		protected void MoveToObjectCenterPosition(ref SusanooPlugin.MapObject obj)
		{
			// Shifts by half the master size on both axes. For example, size 3 moves the mesh by
			// 1.5 cells each way.
			int objectSize = MasterFieldObject.Get(obj.fieldObjectId).Size;
			float offset = objectSize / 2.0f;		// マップオブジェクトの中心へ
			this.MoveToObjectOffsetGridPositionXY(offset, offset);
		}
		
		protected void MoveToObjectTopPosition(ref SusanooPlugin.MapObject obj)
		{
			float offset = MasterFieldObject.Get(obj.fieldObjectId).Size;		// マップオブジェクトの頂点へ
			this.MoveToObjectOffsetGridPositionXY(offset, offset);
		}
		
		// 差分座標を指定して描画座標を変える
		// offset　差分座標
		protected void MoveToObjectOffsetGridPositionXY(float offsetX, float offsetY)
		{
			Vector3 offsetVector = GridPosition.GridCordinateToPosition(offsetX, offsetY, 0, 0);
			// Subtracts the converted offset from the local position, so repeated calls stack on
			// top of each other rather than resetting.
			this.transform.localPosition -= offsetVector;
		}
		
		protected void MoveToObjectOffsetGridPositionX(float offset)
		{
			this.MoveToObjectOffsetGridPositionXY(offset, 0);
		}
		
		protected void MoveToObjectOffsetGridPositionY(float offset)
		{
			this.MoveToObjectOffsetGridPositionXY(0, offset);
		}
		
		// 差分座標を指定して描画座標を変える
		// offset　差分座標
		protected void MoveToObjectOffsetPriority(float offset)
		{
			// A relative move along local z by offset minus 1. For example, -40 moves by -41.
			// MoveToObjectPriority instead sets an absolute world z.
			this.transform.Translate(new Vector3(0, 0, (offset - 1) * 1.0f));
		}
		
		// priority(表示画面Z値)を指定して描画座標を変える
		// z　座標
		protected void MoveToObjectPriority(float z)
		{
			this.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y, (z - 1) * 1.0f);
		}
	}
}
