using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Invisible quad under the whole map (0..1 on x and y, scaled by its object) with a collider,
	/// so that touches on empty ground still hit something and can be turned into grid cells.
	/// </summary>
	public class UnityMeshGrid : MonoBehaviour
	{
		private void Awake()
		{
			Mesh mesh = new Mesh();
			mesh.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) };
			mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
			gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			box.center = new Vector3(0.5f, 0.5f, 0);
			box.size = new Vector3(1, 1, 0);
		}
	}
}
