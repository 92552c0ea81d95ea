namespace Jalsato.Ville
{
	/// <summary>
	/// One frame of a sequence; next links the frames into the playback ring.
	/// </summary>
	public class FrameInfo
	{
		public MeshInfo meshInfo;
		public string[] events;
		public MeshProgramObjects programObjects;
		public int frameNumber;
		public FrameInfo next;
	}
}
