using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Eden;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Placement shared by every mesh on the map: grid position with draw priority, screen
	/// offsets, scale and rotation, and the invoker flag that keeps a mesh running while the map
	/// is halted.
	/// </summary>
	public class MeshGameObject : LwfMapBase
	{
		private const float Z_RATIO = 0.05f;

		public MeshGameObject() : base()
		{
		}

		/// <summary>
		/// Grid point with its height folded into x and y (height z lifts a point by z * 0.05
		/// cells on both axes), z set to 0.
		/// </summary>
		public static Vector3 ReflectGridZ(Vector3 gridPosition)
		{
			return new Vector3(gridPosition.x - gridPosition.z * Z_RATIO, gridPosition.y - gridPosition.z * Z_RATIO, 0);
		}

		/// <summary>
		/// Centre of a footprint of size cells whose origin corner is gridPosition; e.g. size 2 at
		/// (5, 5) gives (4, 4).
		/// </summary>
		public static Vector3 GetGridCenterPosition(float size, Vector3 gridPosition)
		{
			Vector3 reflected = ReflectGridZ(gridPosition);
			return new Vector3(reflected.x - size / 2f, reflected.y - size / 2f, 0);
		}

		/// <summary>
		/// Places the mesh on a grid point; coefficientOfPriority (usually the footprint size)
		/// pushes it back by that many depth steps minus one.
		/// </summary>
		protected void SetGridPosition(Vector3 gridPosition, float coefficientOfPriority)
		{
			ApplyTransform(gridPosition, coefficientOfPriority);
		}

		/// <summary>Moves the mesh nearer (negative) or further by priority steps.</summary>
		protected void SetPriority(float priority)
		{
			MoveToObjectOffsetPriority(priority);
		}

		/// <summary>Sets the depth outright, ignoring the grid position.</summary>
		protected void SetFixedZ(float z)
		{
			MoveToObjectPriority(z);
		}

		protected void OffsetWorldPosition(float x, float y)
		{
			transform.position += new Vector3(x, y, 0);
		}

		protected void MoveToObjectTopPosition(float size)
		{
			MoveToObjectOffsetGridPositionXY(size, size);
		}

		protected void MoveToObjectCenterPosition(float size)
		{
			MoveToObjectOffsetGridPositionXY(size / 2f, size / 2f);
		}

		protected void SetScale(float scale)
		{
			transform.localScale = new Vector3(scale, scale, 1f);
		}

		protected void SetScaleY(float scaleY)
		{
			transform.localScale = new Vector3(transform.localScale.x, scaleY, transform.localScale.z);
		}

		/// <summary>Turns the mesh in the view plane; 0 is straight down, as GetAngle measures.</summary>
		protected void SetRotation(float angle)
		{
			transform.localRotation = Camera.main.gameObject.transform.rotation * Quaternion.Euler(0, 0, angle);
		}

		/// <summary>True when the mesh of this key was loaded (its art may be missing).</summary>
		protected bool HasMesh(string key)
		{
			return data != null && key != null && data.ContainsKey(key);
		}

		public Vector3 GetWorldPosition()
		{
			return transform.position;
		}

		/// <summary>Keeps this mesh animating while the map is halted (lord skill prologue).</summary>
		public void AppointedToInvoker()
		{
			SetInvokerFlag(true);
		}

		public void DismissInvoker()
		{
			SetInvokerFlag(false);
		}
	}
}
