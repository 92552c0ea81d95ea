using Jalsato.Ville;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Base of the meshes that stand for field objects themselves (buildings, characters); their
	/// sources are looked up by the object's LWF name in the mesh sources table.
	/// </summary>
	public class MeshFieldObject : MeshGameObject
	{
		public MeshFieldObject() : base()
		{
		}

		/// <summary>
		/// Archive, texture and mesh entry of a name in MapEngine.meshSourcesPathTable; false (and
		/// nulls) when the table has no such name.
		/// </summary>
		public static bool GetMeshSourcesNecessaryInfo(string name, out string arc, out string texture, out string mesh)
		{
			arc = null;
			texture = null;
			mesh = null;
			JsonData table = MapEngine.meshSourcesPathTable;
			if (table == null || name == null || !table.Keys.Contains(name)) {
				return false;
			}
			arc = table[name][MapEngine.MeshSourcesInfo.ARC].ToString();
			texture = table[name][MapEngine.MeshSourcesInfo.TEXTURE].ToString();
			mesh = table[name][MapEngine.MeshSourcesInfo.MESH].ToString();
			return true;
		}

		/// <summary>Plays a sequence of the mesh registered under animationMeshName.</summary>
		public void PlaySequence(string sequenceName, string animationMeshName)
		{
			PlaySequence(sequenceName, 0, animationMeshName);
		}
	}
}
