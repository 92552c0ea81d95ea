namespace Jalsato.Ville
{
	/// <summary>
	/// Attachment point of a mesh frame (hit box, trigger, collider ...), in mesh units relative
	/// to the mesh origin; y grows downward as in the source animation.
	/// </summary>
	public class MeshProgramObject
	{
		public readonly int typeId;
		public readonly int parentId;
		public readonly float offsetPosX;
		public readonly float offsetPosY;
		public readonly float offsetPosZ;
		public readonly float offsetRotX;
		public readonly float offsetRotY;
		public readonly float offsetRotZ;
		public readonly float scaleX;
		public readonly float scaleY;

		public MeshProgramObject(int typeId, int parentId, float offsetPosX, float offsetPosY, float offsetPosZ,
			float offsetRotX, float offsetRotY, float offsetRotZ, float scaleX, float scaleY)
		{
			this.typeId = typeId;
			this.parentId = parentId;
			this.offsetPosX = offsetPosX;
			this.offsetPosY = offsetPosY;
			this.offsetPosZ = offsetPosZ;
			this.offsetRotX = offsetRotX;
			this.offsetRotY = offsetRotY;
			this.offsetRotZ = offsetRotZ;
			this.scaleX = scaleX;
			this.scaleY = scaleY;
		}

		public float TranslateX
		{
			get { return offsetPosX; }
		}

		public float TranslateY
		{
			get { return offsetPosY; }
		}
	}
}
