namespace Jalsato.Ville
{
	/// <summary>
	/// One frame's mesh: positions into its table for vertices, uv, colours and triangles. The
	/// instance itself is the key of the shared mesh cache.
	/// </summary>
	public class MeshInfo
	{
		public MeshTable table;
		public int verticesId;
		public int uvId;
		public int colors32Id;
		public int trianglesId;
	}
}
