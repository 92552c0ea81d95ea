/*
 * Draws the battle territory overlay as one combined mesh and fades it in and out. Init registers
 * the mesh source. OnLoad then picks a tile for each territory grid cell, chosen by which of its
 * four neighbours lie outside the territory, combines the tiles into meshFilters[0], releases them
 * and tints the material red at alpha 0.6. Emerge and Hide start a timed fade that Update drives,
 * and the fade ends by deactivating the GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Jalsato.Ville;
using Jalsato.Service.Eden;

namespace Jalsato.Service.Susanoo.Map
{
	public class MeshAllTerritory : LwfMesh
	{

		private const string TERRITORY_NAME = "territory";

		/// <summary>
		/// Bit flags, one per neighbour that is not territory; their sum indexes loadMeshNames.
		/// </summary>
		private const int NO_TERRITORY_BL = 1;
		private const int NO_TERRITORY_BR = 2;
		private const int NO_TERRITORY_FL = 4;
		private const int NO_TERRITORY_FR = 8;

		private const float ALPHA_MAX = 0.6f;
		/// <summary>
		/// Fade timeline in seconds: fade in until GRADATION_TIME, hold until STAY_TIME, fade out
		/// until VISIBLE_TIME, then hide.
		/// </summary>
		private const float VISIBLE_TIME = 1.3f;
		private const float GRADATION_TIME = 0.5f;
		private const float STAY_TIME = 0.8f;

		private Dictionary<int, string> loadMeshNames;
		private bool loaded;

		private float alpha;
		private bool isChange;
		private float startTime;
		
		public void Init()
		{
			meshSources = new Dictionary<string, List<MeshSource>>();
			
			string categoryName = TERRITORY_NAME;
			string arcName = MapEngine.meshSourcesPathTable[categoryName]["arc"].ToString();
			string textureName = MapEngine.meshSourcesPathTable[categoryName]["texture"].ToString();
			string meshName = MapEngine.meshSourcesPathTable[categoryName]["mesh"].ToString();
			
			meshSources.Add(categoryName, new List<MeshSource>() { new MeshSource(arcName, textureName, meshName) });
			
		}
		
		protected override void OnLoad()
		{
			// The name table must exist before ChangeMesh looks tiles up in it. Unload then
			// releases those tiles and nulls the table.
			MakeLoadMeshNames();
			ChangeMesh();
			Unload();

			// renderer.material returns the renderer's own material instance, so the tint and
			// later alpha changes stay on this renderer.
			renderer.material.color = new Color(1f,0f,0f,ALPHA_MAX);
			alpha = renderer.material.color.a;

			loaded = true;
		}

		private void MakeLoadMeshNames()
		{
			loadMeshNames = new Dictionary<int, string>();

			loadMeshNames.Add(0, "noBorder");
			loadMeshNames.Add(NO_TERRITORY_BL, "BL");
			loadMeshNames.Add(NO_TERRITORY_BR, "BR");
			loadMeshNames.Add(NO_TERRITORY_FL, "FL");
			loadMeshNames.Add(NO_TERRITORY_FR, "FR");
			loadMeshNames.Add(NO_TERRITORY_BL + NO_TERRITORY_BR, "B");
			loadMeshNames.Add(NO_TERRITORY_BL + NO_TERRITORY_FL, "L");
			loadMeshNames.Add(NO_TERRITORY_BR + NO_TERRITORY_FR, "R");
			loadMeshNames.Add(NO_TERRITORY_FL + NO_TERRITORY_FR, "F");
			loadMeshNames.Add(NO_TERRITORY_BL + NO_TERRITORY_FR, "BL_FR");
			loadMeshNames.Add(NO_TERRITORY_BR + NO_TERRITORY_FL, "BR_FL");
			loadMeshNames.Add(NO_TERRITORY_BL + NO_TERRITORY_BR + NO_TERRITORY_FR, "BL_BR_FR");
			loadMeshNames.Add(NO_TERRITORY_BR + NO_TERRITORY_FL + NO_TERRITORY_FR, "BR_FL_FR");
			loadMeshNames.Add(NO_TERRITORY_BL + NO_TERRITORY_FL + NO_TERRITORY_FR, "BL_FL_FR");
			loadMeshNames.Add(NO_TERRITORY_BL + NO_TERRITORY_BR + NO_TERRITORY_FL, "BL_BR_FL");
			loadMeshNames.Add(NO_TERRITORY_BL + NO_TERRITORY_BR + NO_TERRITORY_FL + NO_TERRITORY_FR, "ALL");
		}
		
		private void ChangeMesh()
		{
			List<CombineInstance> combineInstances = new List<CombineInstance>();
			CombineInstance combInstance = new CombineInstance();
			
			// Scans grid cells 1 to 42 on both axes; GetMesh also reads the neighbours at 0 and
			// 43.
			for (int i = 1 ; i < 43 ; ++i) {
				for (int j = 1 ; j < 43 ; ++j) {
					Mesh mesh = null;
					if (GetMesh(i, j, out mesh)) {
						
						Matrix4x4 m = Matrix4x4.identity;
						
						Vector3 groundPosition = GridPosition.GridCordinateToPosition(i, j, 0f, 0.5678788f);
						m[0,3] = groundPosition[0];
						m[1,3] = groundPosition[1];
						m[2,3] = 0f;

                        // CombineInstance is a struct, so Add stores a copy, and reusing one
                        // variable does not alter tiles already added.
                        combInstance.mesh = mesh;
						combInstance.transform = m;
						
						combineInstances.Add(combInstance);
					}
				}
			}
			
            meshFilters[0].sharedMesh = new Mesh();
			meshFilters[0].sharedMesh.CombineMeshes(combineInstances.ToArray());
			meshFilters[0].sharedMesh.Optimize();
			
			meshRenderers[0].sharedMaterial = data[TERRITORY_NAME][0].material;
		}
		
		private void UnloadMesh(string sequenceName)
		{
			LwfMeshResourceCache.SharedInstance().UnloadMesh(data[TERRITORY_NAME][0].renderedMesh.GetFrame("_root@:" + sequenceName,0).meshInfo);
		}
		
		/// <summary>
		/// Example: a territory cell whose x-1 and y+1 neighbours are not territory gets 1 + 4 = 5,
		/// the "L" tile. A cell with no outside neighbour gets 0, "noBorder".
		/// </summary>
		private bool GetMesh(int x, int y, out Mesh mesh)
		{
			bool found = false;

			mesh = null;
			if ((SusanooPlugin.GetGridState(x, y) & SusanooPlugin.GridState.Territory) != 0) {

				int value = 0;
				if ((SusanooPlugin.GetGridState(x - 1, y) & SusanooPlugin.GridState.Territory) == 0) {
					value += NO_TERRITORY_BL;
				}
				
				if ((SusanooPlugin.GetGridState(x, y - 1) & SusanooPlugin.GridState.Territory) == 0) {
					value += NO_TERRITORY_BR;
				}
				
				if ((SusanooPlugin.GetGridState(x + 1, y) & SusanooPlugin.GridState.Territory) == 0) {
					value += NO_TERRITORY_FR;
				}
				
				if ((SusanooPlugin.GetGridState(x, y + 1) & SusanooPlugin.GridState.Territory) == 0) {
					value += NO_TERRITORY_FL;
				}

				mesh = LwfMeshResourceCache.SharedInstance().LoadMesh(data[TERRITORY_NAME][0].renderedMesh.GetFrame("_root@:"+loadMeshNames[value], 0).meshInfo);
				found = true;
			}
			return found;
		}
		
		public void Unload()
		{
			if (loadMeshNames != null)
			{
				foreach (string name in loadMeshNames.Values)
				{
					UnloadMesh(name);
				}
				loadMeshNames.Clear();
				loadMeshNames = null;
			}
			
            if (!LwfMeshResourceCache.SharedInstance().IsRetained(meshRenderers[0].sharedMaterial))
            {
                Destroy(meshRenderers[0].sharedMaterial);
            }
		}
	
		public override void Destroy()
		{	
            if (meshFilters != null)
            {
                for (int count = meshFilters.Length, i = 0; i < count; i++)
                {
                    if (!LwfMeshResourceCache.SharedInstance().IsRetained(meshFilters[i].sharedMesh))
                    {
                        Destroy(meshFilters[i].sharedMesh);
                    }
                }
            }
			base.Destroy();
		}

		public void Hide()
		{
			// Backdating the start by STAY_TIME skips the fade-in and hold, so UpdateVisible goes
			// straight to the fade-out starting from ALPHA_MAX.
			startTime = Time.realtimeSinceStartup - STAY_TIME;
			gameObject.SetActive(true);
			isChange = true;
		}

		public void Emerge()
		{
			startTime = Time.realtimeSinceStartup;
			// The fade-in starts from the current alpha, so an overlay that is still partly
			// visible reaches ALPHA_MAX sooner.
			alpha = renderer.material.color.a;
			gameObject.SetActive(true);
			isChange = true;
		}

		public override void Update()
		{
            // Nothing animates until OnLoad has set loaded.
            if (loaded && isAlive) {
                UpdateVisible();
            }
        }

		private void UpdateVisible()
        {
			if (isChange)
            {
				float time = Time.realtimeSinceStartup - startTime;

				// Example after Emerge from alpha 0: at 0.25 s the alpha is 0.5, and from 0.3 s it
				// is capped at 0.6. At 1.05 s it is 0.6 - 0.25 / 0.5 = 0.1, and at 1.3 s the
				// object is deactivated with alpha 0.
				if (time < GRADATION_TIME) {
					float newAlpha = (alpha + time / GRADATION_TIME);
					if (newAlpha > ALPHA_MAX) {
						newAlpha = ALPHA_MAX;
					}
                    renderer.material.color = new Color(
                        renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, newAlpha);
				}
				else if (time < STAY_TIME) {
					renderer.material.color = new Color(
						renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, ALPHA_MAX);
				}
				else if (time >= VISIBLE_TIME) {
					isChange = false;
					gameObject.SetActive(false);
					renderer.material.color = new Color(
						renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, 0f);
				}
				else {
					renderer.material.color = new Color(
						renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, ALPHA_MAX - (time - STAY_TIME) / GRADATION_TIME);
				}
			}
		}
		
	}
}
