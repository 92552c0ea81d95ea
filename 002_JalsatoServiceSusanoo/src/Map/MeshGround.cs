/*
 * Builds one combined mesh that draws a list of named ground tiles, each with a shadow copy under
 * it. Init registers the "sheet" and "shadow" mesh sources from MapEngine.meshSourcesPathTable and
 * then hands the tile names and positions to SetParams, which can be called again later to replace
 * them. Update rebuilds the mesh only after OnLoad has run, new params are pending and the object
 * is alive, and then clears the pending flag. ChangeMesh loads each tile's frame meshes from the
 * shared LwfMeshResourceCache, merges them into the first mesh filter, unloads them again and
 * applies the sheet material.
 */
using Jalsato.Ville;
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	public class MeshGround : LwfMesh
	{
		private const string SHEET_NAME = "sheet";
    	private const string SHADOW_NAME = "shadow";

		/// <summary>
		/// Parallel lists: transformList[i] is the position of the tile named nameList[i], and
		/// ChangeMesh reads both by the same index, so transformList must be at least as long as
		/// nameList.
		/// </summary>
		private List<string> nameList;
		private List<Vector3> transformList;

		/// <summary>
		/// loaded is set only by OnLoad; setParamsFlag marks params that have not yet been built
		/// into a mesh.
		/// </summary>
		private bool loaded = false;
		private bool setParamsFlag = false;

		#region initialize

		public MeshGround() : base() {}

		public void Init(List<string> names, List<Vector3> transforms)
		{
			// init value
			meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>();
			//
			string restName = SHEET_NAME;
			string arcPath = MapEngine.meshSourcesPathTable[restName]["arc"].ToString();
			string texPath = MapEngine.meshSourcesPathTable[restName]["texture"].ToString();
			string meshPath = MapEngine.meshSourcesPathTable[restName]["mesh"].ToString();
			meshSources.Add(restName, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)});
			//
			restName = SHADOW_NAME;
			arcPath =    MapEngine.meshSourcesPathTable[restName]["arc"].ToString();
			texPath =    MapEngine.meshSourcesPathTable[restName]["texture"].ToString();
			meshPath =   MapEngine.meshSourcesPathTable[restName]["mesh"].ToString();
			meshSources.Add(restName, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)});

			// init data
			SetParams(names, transforms);
		}

		protected override void OnLoad()
		{
			loaded = true;
		}
		#endregion

		#region override

		public override void Update()
		{
			// Requiring loaded means SetParams before loading only queues the rebuild; it runs on
			// the first Update after OnLoad.
			if(loaded && setParamsFlag && isAlive) {
				ChangeMesh();
				setParamsFlag = false;
			}
		}

		public override void Destroy()
		{
			if(meshFilters != null)
			{
				// A mesh the shared cache still retains is skipped here, so only meshes not held
				// by the cache are destroyed.
				for(int i = meshFilters.Length, j = 0; j < i; j++)
				{
					if(!LwfMeshResourceCache.SharedInstance().IsRetained(meshFilters[j].sharedMesh))
						Object.Destroy(meshFilters[j].sharedMesh);
				}
			}
			base.Destroy();
		}
		#endregion

		#region operates

		public void SetParams(List<string> names, List<Vector3> transforms)
		{
			// The lists are kept as references, so changes made to them before the next Update end
			// up in the rebuilt mesh.
			nameList = names;
			transformList = transforms;
			setParamsFlag = true;
		}

		public void ChangeMesh()
		{
			OfflineRenderedMesh renderedMesh = data[SHEET_NAME][0].renderedMesh;
			OfflineRenderedMesh shadowRenderdMesh = data[SHADOW_NAME][0].renderedMesh;

			// Two combine entries per tile: even indexes hold the sheet and odd indexes the
			// shadow, so with 3 names there are 6 entries and tile 1 uses entries 2 and 3.
			CombineInstance[] combine = new CombineInstance[nameList.Count * 2];
			string nameTmp;
			Matrix4x4 matrix;
			Vector3 vectTmp;
			int index;

			for(int i = 0; i < nameList.Count; i++)
			{
				nameTmp = "_root@:" + nameList[i];
			
				// set matrix
				matrix = Matrix4x4.identity;
				vectTmp = transformList[i];
				// Only x and y of the given position are used; z is then set to 0 for the sheet
				// and -0.1 for the shadow, so each shadow sits at a different depth from its
				// sheet.
				matrix[0,3] = vectTmp[0];
				matrix[1,3] = vectTmp[1];
				// next
				index = i * 2;
				// set for mesh data
				combine[index].mesh = LwfMeshResourceCache.SharedInstance().LoadMesh(renderedMesh.GetFrame(nameTmp, 0).meshInfo);
				matrix[2, 3] = 0.0f;
				combine[index].transform = matrix;	
				// next
				index += 1;
				// set for shadow data
				combine[index].mesh = LwfMeshResourceCache.SharedInstance().LoadMesh(shadowRenderdMesh.GetFrame(nameTmp, 0).meshInfo);
				matrix[2, 3] = -0.1f;
				combine[index].transform = matrix;	
			}

			// The previous combined mesh is destroyed before it is replaced, unless the cache
			// retains it.
			if(!LwfMeshResourceCache.SharedInstance().IsRetained(meshFilters[0].sharedMesh))
				Object.Destroy(meshFilters[0].sharedMesh);
			meshFilters[0].sharedMesh = new Mesh();
			meshFilters[0].sharedMesh.CombineMeshes(combine);
			meshFilters[0].sharedMesh.Optimize();

			// Each LoadMesh above is paired with an UnloadMesh here, after CombineMeshes has
			// copied the geometry into the new mesh.
			for(int i = 0; i < nameList.Count; i++)
			{
				nameTmp = "_root@:" + nameList[i];
				LwfMeshResourceCache.SharedInstance().UnloadMesh(renderedMesh.GetFrame(nameTmp, 0).meshInfo);
				LwfMeshResourceCache.SharedInstance().UnloadMesh(shadowRenderdMesh.GetFrame(nameTmp, 0).meshInfo);
			}

			if(!LwfMeshResourceCache.SharedInstance().IsRetained(meshRenderers[0].sharedMaterial))
				Object.Destroy(meshRenderers[0].sharedMaterial);
			// The whole combined mesh, shadow parts included, is drawn with the sheet material.
			meshRenderers[0].sharedMaterial = data[SHEET_NAME][0].material;
		}
		#endregion
	}
}
