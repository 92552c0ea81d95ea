using UnityEngine;

namespace Jalsato.Service.Eden
{
	/// <summary>
	/// A map cell. The grid is drawn as a diamond on the map root's XY plane: x runs to the upper
	/// right and y to the upper left, so cell (x, y) lies at ((x - y) * HALF_WIDTH, (x + y) *
	/// HALF_HEIGHT), and its depth grows by DEPTH per step away from the viewer (x + y), so cells
	/// further back are drawn behind. The conversion has no origin offset, so it also converts
	/// cell offsets.
	/// </summary>
	public struct GridPosition
	{
		public const float HALF_WIDTH = 0.5f;
		public const float HALF_HEIGHT = 0.25f;
		public const float DEPTH = 1.0f;

		public int x;
		public int y;

		public GridPosition(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public Vector3 ToPosition()
		{
			return GridCordinateToPosition(x, y);
		}

		/// <summary>
		/// z is added to the depth. groundDistance raises the point above the ground by that many
		/// world units, e.g. to aim the camera at a character's body rather than its feet.
		/// </summary>
		public static Vector3 GridCordinateToPosition(float x, float y, float z = 0f, float groundDistance = 0f)
		{
			return new Vector3((x - y) * HALF_WIDTH, (x + y) * HALF_HEIGHT + groundDistance, (x + y) * DEPTH + z);
		}

		/// <summary>
		/// Inverse of GridCordinateToPosition for a point hit on the map plane, in fractional cells.
		/// </summary>
		public static Vector3 ToGridCordinateFromHitPoint(Vector3 hitPoint)
		{
			float u = hitPoint.x / HALF_WIDTH;
			float v = hitPoint.y / HALF_HEIGHT;
			return new Vector3((v + u) / 2f, (v - u) / 2f, 0f);
		}

		/// <summary>
		/// The cell that contains the hit point; fractions round up, as Grid.ToGrid does.
		/// </summary>
		public static void GridPositionFromHitPoint(Vector3 hitPoint, out GridPosition position)
		{
			Vector3 grid = ToGridCordinateFromHitPoint(hitPoint);
			position = new GridPosition(Mathf.CeilToInt(grid.x), Mathf.CeilToInt(grid.y));
		}

		public override string ToString()
		{
			return "(" + x + "," + y + ")";
		}
	}
}
