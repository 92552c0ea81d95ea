using System.Collections.Generic;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Base of the small meshes that decorate a field object or the map (sheets, shadows,
	/// timers, gauges, arrows, projectiles, effects); they are usually children of the object
	/// they decorate and are positioned relative to it.
	/// </summary>
	public class MeshOrnament : MeshGameObject
	{
		public MeshOrnament() : base()
		{
		}

		/// <summary>The single source of a name in the mesh sources table.</summary>
		protected static List<MeshSource> MeshSourcesOf(string name)
		{
			return new List<MeshSource> { new MeshSource(
				MapEngine.meshSourcesPathTable[name][MapEngine.MeshSourcesInfo.ARC].ToString(),
				MapEngine.meshSourcesPathTable[name][MapEngine.MeshSourcesInfo.TEXTURE].ToString(),
				MapEngine.meshSourcesPathTable[name][MapEngine.MeshSourcesInfo.MESH].ToString()) };
		}

		/// <summary>The main and the additive source of an effect prefab.</summary>
		protected static List<MeshSource> EffectSourcesOf(string prefabName)
		{
			var entry = MapEngine.effectMeshSourcesPathTable[prefabName];
			return new List<MeshSource> {
				new MeshSource(entry[MapEngine.EffectMeshSourcesInfo.ARC].ToString(), entry[MapEngine.EffectMeshSourcesInfo.TEXTURE].ToString(), entry[MapEngine.EffectMeshSourcesInfo.MESH].ToString()),
				new MeshSource(entry[MapEngine.EffectMeshSourcesInfo.ADD_ARC].ToString(), entry[MapEngine.EffectMeshSourcesInfo.ADD_TEXTURE].ToString(), entry[MapEngine.EffectMeshSourcesInfo.ADD_MESH].ToString()),
			};
		}
	}
}
