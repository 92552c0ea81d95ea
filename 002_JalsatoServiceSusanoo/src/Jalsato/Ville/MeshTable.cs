using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Ville
{
	/// <summary>
	/// Index tables of one decoded mesh file; a MeshInfo picks one entry of each.
	/// </summary>
	public class MeshTable
	{
		public List<Vector2[]> vec2Array;
		public List<Vector3[]> vec3Array;
		public List<int[]> intArray;
		public List<Color32[]> color32Array;
	}
}
