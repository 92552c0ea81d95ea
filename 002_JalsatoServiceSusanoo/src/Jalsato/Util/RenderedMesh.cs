namespace Jalsato.Util
{
	/// <summary>
	/// A frame-by-frame mesh decoded from the mesh entry of an archive.
	/// </summary>
	public class RenderedMesh : Jalsato.Ville.OfflineRenderedMesh
	{
		public RenderedMesh(byte[] src)
			: base(src)
		{
		}
	}
}
