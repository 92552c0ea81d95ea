/*
 * Draws territory borders over a 42 by 42 map grid. Territory creates one child object per cell,
 * each with a MeshTerritory component, under a parent that copies the main camera's rotation.
 * ChangeMesh asks the plugin which cells are territory, turns each cell's four neighbours into a
 * bit mask of open sides and swaps in the matching border mesh. One cell per change runs a fade:
 * its alpha rises over one second, holds until 1.5 seconds and falls until 2.5 seconds, and then
 * that cell and the shared parent are hidden. Meshes and materials come from LwfMeshResourceCache
 * and are destroyed only when the cache does not retain them.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Service.Eden;

namespace Jalsato.Service.Susanoo.Map
{
	public class MeshTerritory : LwfMesh
	{
        /// <summary>
        /// テリトリーの種類。単一ビットずつにする
        /// </summary>
        public const int NO_TERRITORY_BL = 1;
        public const int NO_TERRITORY_BR = 2;
        public const int NO_TERRITORY_FL = 4;
        public const int NO_TERRITORY_FR = 8;
        
        // テリトリーのファイル名
        private const string TERRITORY_NAME = "territory";
	    
	    
	    /// <summary>
	    /// Maps each bit combination from 0 to 15 to the sequence name of its border mesh; filled
	    /// in OnLoad.
	    /// </summary>
	    private Dictionary<int, string> loadMeshNames = null;
	    private bool loaded = false;
	    private bool isChange = false;
	    private float startTime = 0f;
	    /// <summary>
	    /// The Territory-level parent shared by every cell; the fading cell switches it on and off.
	    /// </summary>
	    private GameObject parent = null;
	    
	    private float alpha = 0f;
	    private const float VISIBLE_TIME = 2.5f;
	    private const float GRADATION_TIME = 1.00f;
	    private const float STAY_TIME = 1.5f;
	    
	    
		public void Init(GameObject parent)
		{
		    this.parent = parent;
		    
	        // Each cell loads the same archive, texture and mesh paths from the engine's path
	        // table under the territory key.
	        meshSources = new Dictionary<string, List<MeshSource>>
	        {
				{
                    TERRITORY_NAME, new List<MeshSource>
				    {
                        new MeshSource(MapEngine.meshSourcesPathTable[TERRITORY_NAME]["arc"].ToString(),
									   MapEngine.meshSourcesPathTable[TERRITORY_NAME]["texture"].ToString(),
									   MapEngine.meshSourcesPathTable[TERRITORY_NAME]["mesh"].ToString())
	                }
	            }
	        };
		}
        
        protected override void OnLoad()
        {
            LoadMeshes();
            // Starts the cell with the borderless mesh, type 0.
            ChangeMesh(0);
            
			// The renderer's old material is destroyed only if the cache does not hold it, and is
			// then replaced with the loaded one.
			if (LwfMeshResourceCache.SharedInstance().IsRetained(meshRenderers[0].sharedMaterial) == false) {
				Object.Destroy(meshRenderers[0].sharedMaterial);
			}
            meshRenderers[0].sharedMaterial = data[TERRITORY_NAME][0].material;
            this.loaded = true;
			
			gameObject.SetActive(false);
			
			// Starts fully transparent, so nothing shows until a fade runs.
			meshRenderers[0].sharedMaterial.color = new Color(meshRenderers[0].sharedMaterial.color.r, meshRenderers[0].sharedMaterial.color.g, meshRenderers[0].sharedMaterial.color.b, 0f);
			alpha = 0f;
        }
        
        // メッシュの読み込み
        private void LoadMeshes()
		{
		    this.loadMeshNames = new Dictionary<int, string>();
		    // Keys are the OR of the open-side bits from GetMeshType; all 16 combinations are
		    // present, so any mask from 0 to 15 finds a name.
		    this.loadMeshNames.Add(0,											"noBorder");
		    this.loadMeshNames.Add(NO_TERRITORY_BL,											"BL");
		    this.loadMeshNames.Add(NO_TERRITORY_BR,											"BR");
		    this.loadMeshNames.Add(NO_TERRITORY_FL,											"FL");
		    this.loadMeshNames.Add(NO_TERRITORY_FR,											"FR");
		    this.loadMeshNames.Add(NO_TERRITORY_BL | NO_TERRITORY_BR,						"B");
		    this.loadMeshNames.Add(NO_TERRITORY_BL | NO_TERRITORY_FL,						"L");
		    this.loadMeshNames.Add(NO_TERRITORY_BR | NO_TERRITORY_FR,						"R");
		    this.loadMeshNames.Add(NO_TERRITORY_FL | NO_TERRITORY_FR,						"F");
		    this.loadMeshNames.Add(NO_TERRITORY_BL | NO_TERRITORY_FR,						"BL_FR");
		    this.loadMeshNames.Add(NO_TERRITORY_BR | NO_TERRITORY_FL,						"BR_FL");
		    this.loadMeshNames.Add(NO_TERRITORY_BL | NO_TERRITORY_BR | NO_TERRITORY_FR,		"BL_BR_FR");
		    this.loadMeshNames.Add(NO_TERRITORY_BR | NO_TERRITORY_FL | NO_TERRITORY_FR,		"BR_FL_FR");
		    this.loadMeshNames.Add(NO_TERRITORY_BL | NO_TERRITORY_FL | NO_TERRITORY_FR,		"BL_FL_FR");
		    this.loadMeshNames.Add(NO_TERRITORY_BL | NO_TERRITORY_BR | NO_TERRITORY_FL,		"BL_BR_FL");
		    this.loadMeshNames.Add(NO_TERRITORY_BL | NO_TERRITORY_BR | NO_TERRITORY_FL | NO_TERRITORY_FR,	"ALL");
		    
		    return;
		}
		
		
		private void UnloadMesh(string sequenceName)
		{
			// The mesh is found as frame 0 of "_root@:" plus the sequence name, the same key
			// ChangeMesh loads from.
			LwfMeshResourceCache.SharedInstance().UnloadMesh(data[TERRITORY_NAME][0].renderedMesh.GetFrame("_root@:" + sequenceName, 0).meshInfo);
			
			return;
		}
		
		
		public void ChangeMeshSet(int type)
		{
			// Swaps the mesh and activates the cell; the fade starts only through ChangeMeshExe.
			ChangeMesh(type);
			gameObject.SetActive(true);
			
			return;
		}
		
		
		public void ChangeMeshExe()
		{
            isChange = true;
            // Real time since startup is used, so the fade runs at the same speed regardless of
            // Time.timeScale.
            startTime = Time.realtimeSinceStartup;
            parent.SetActive(true);
            // The fade-in begins from the material's current alpha, so a fade started while the
            // border is still visible does not drop to zero first.
            alpha = meshRenderers[0].sharedMaterial.color.a;
		}
		
		
		private void ChangeMesh(int type)
		{
			Mesh loadMesh = null;
			// -1 means the cell is not territory: the filter gets no mesh and the object is
			// deactivated.
			if (type == -1) {
				loadMesh = null;
				gameObject.SetActive(false);
			}
			else {
				loadMesh = LwfMeshResourceCache.SharedInstance().LoadMesh(data[TERRITORY_NAME][0].renderedMesh.GetFrame("_root@:" + this.loadMeshNames[type], 0).meshInfo);
				gameObject.SetActive(true);
			}

			// The mesh being replaced is destroyed unless the cache retains it, so meshes owned by
			// the cache survive the swap.
			if (LwfMeshResourceCache.SharedInstance().IsRetained(meshFilters[0].sharedMesh) == false) {
				Object.Destroy(meshFilters[0].sharedMesh);
			}
			meshFilters[0].sharedMesh = loadMesh;
			loadMesh = null;
			
			return;
		}
		
		
		public override void Update()
		{
			// Nothing happens before OnLoad has set loaded, or once the object is no longer alive.
			if (loaded && isAlive) {
                UpdateVisible();
			}
		}
		
		
        private void UpdateVisible()
        {
			if (isChange) {
                float delta = Time.realtimeSinceStartup - startTime;

				// Fades in over GRADATION_TIME from the starting alpha: starting at 0, a delta of
				// 0.25 s gives alpha 0.25.
				if(delta < GRADATION_TIME) {
                    meshRenderers[0].sharedMaterial.color = new Color(meshRenderers[0].sharedMaterial.color.r, meshRenderers[0].sharedMaterial.color.g, meshRenderers[0].sharedMaterial.color.b, alpha + delta / GRADATION_TIME);
                }
                else if (delta < STAY_TIME) {
                    meshRenderers[0].sharedMaterial.color = new Color(meshRenderers[0].sharedMaterial.color.r, meshRenderers[0].sharedMaterial.color.g, meshRenderers[0].sharedMaterial.color.b, 1f);
                }
                else if (delta >= VISIBLE_TIME) {
                    isChange = false;
                    gameObject.SetActive(false);
                    meshRenderers[0].sharedMaterial.color = new Color(meshRenderers[0].sharedMaterial.color.r, meshRenderers[0].sharedMaterial.color.g, meshRenderers[0].sharedMaterial.color.b, 0f);
                    parent.SetActive(false);
                }
                else {
                    // The remaining case, 1.5 to 2.5 s, is a linear fade-out: a delta of 2.0 gives
                    // 1 − 0.5 / 1 = 0.5.
                    meshRenderers[0].sharedMaterial.color = new Color(meshRenderers[0].sharedMaterial.color.r, meshRenderers[0].sharedMaterial.color.g, meshRenderers[0].sharedMaterial.color.b, 1f - (delta - STAY_TIME) / GRADATION_TIME);
                }
			}
        }
		
		
		public override void Destroy()
		{
			// Each named sequence is unloaded from the cache before the names are dropped.
			if (loadMeshNames != null) {
				foreach (string loadMeshName in loadMeshNames.Values) {
					UnloadMesh(loadMeshName);
				}
				
				loadMeshNames.Clear();
				loadMeshNames = null;
			}
			
			if (LwfMeshResourceCache.SharedInstance().IsRetained(meshRenderers[0].sharedMaterial) == false) {
				Object.Destroy(meshRenderers[0].sharedMaterial);
			}
			
			if (meshFilters != null) {
				for (int i = 0, size = meshFilters.Length; i < size; i++) {
					if (LwfMeshResourceCache.SharedInstance().IsRetained(meshFilters[i].sharedMesh) == false) {
						Object.Destroy(meshFilters[i].sharedMesh);
					}
				}
			}
			
            parent = null;
			
			base.Destroy();
		}
	}
	
	
	public class Territory
	{
		private const string TERRITORY_NAME = "TERRITORY";
		private const int GRID_COLUMN = 42;
		
		
		private MeshTerritory[,] territories = null;
		private GameObject parent = null;
		private bool isChange = false;
		
		public Territory()
		{
		    return;
		}
		
		public void Init()
		{
		    parent = new GameObject(TERRITORY_NAME);
		    parent.transform.parent = MapRootObject.Instance.transform;
		    // The parent and every cell copy the main camera's rotation as their local rotation.
		    parent.transform.localRotation = UnityEngine.Camera.main.gameObject.transform.rotation;
		    parent.transform.localPosition = Vector3.zero;

			territories = new MeshTerritory[GRID_COLUMN, GRID_COLUMN];
			for (int x = 0; x < GRID_COLUMN; x++) {
		        for (int y = 0; y < GRID_COLUMN; y++) {
					// Object names and grid coordinates are 1-based while the array is 0-based,
					// hence the +1.
					GameObject gameObject = new GameObject("TERRITORY_" + (x + 1).ToString() + "_" + (y + 1).ToString());
					gameObject.transform.parent = parent.transform;
					gameObject.transform.localRotation = UnityEngine.Camera.main.gameObject.transform.rotation;
					// Only x and y of the grid position are used; local z is kept at 0.
					Vector3 position = GridPosition.GridCordinateToPosition(x + 1, y + 1, 0f, 0.5678788f);
					gameObject.transform.localPosition = new Vector3(position.x, position.y, 0f);
					territories[x, y] = gameObject.AddComponent<MeshTerritory>();
					// Every cell gets the shared parent, so a fading cell can show and hide the
					// whole layer.
					territories[x, y].Init(parent);
		        }
			}
		}
		
		
		public void ChangeMesh()
		{
			// This flag lets only the first territory cell, in x-then-y order, start the fade; it
			// is cleared right after.
			isChange = true;
			for (int x = 0; x < GRID_COLUMN; x++) {
	            for (int y = 0; y < GRID_COLUMN; y++) {
					int territory = GetMeshType(x + 1, y + 1);
					territories[x, y].ChangeMeshSet(territory);
					if (isChange && territory != -1) {
                        territories[x, y].ChangeMeshExe();
					    isChange = false;
					}
				}
			}
			
			return;
		}
		
		
		/// <summary>
		/// Returns -1 for a cell outside territory; otherwise returns 0 plus one bit for each side
		/// whose neighbour is not territory: left 1, below 2, above 4, right 8. For example, a cell
		/// open on the left and below gives 3, which LoadMeshes names "B".
		/// </summary>
		private int GetMeshType(int x, int y)
		{
			int territory = -1;
			
			if ((SusanooPlugin.GetGridState(x, y) & SusanooPlugin.GridState.Territory) != 0) {
			    territory = 0;
			    
			    // 左
			    if ((SusanooPlugin.GetGridState(x - 1, y) & SusanooPlugin.GridState.Territory) == 0) {
			        territory++;
			    }
			    
			    // 下
			    if ((SusanooPlugin.GetGridState(x, y - 1) & SusanooPlugin.GridState.Territory) == 0) {
			        territory += 2;
			    }
			    
			    // 右
			    if ((SusanooPlugin.GetGridState(x + 1, y) & SusanooPlugin.GridState.Territory) == 0) {
			        territory += 8;
			    }
			    
			    // 上
			    if ((SusanooPlugin.GetGridState(x, y + 1) & SusanooPlugin.GridState.Territory) == 0) {
			        territory += 4;
			    }
			}
			
			return territory;
		}
		
		
		public void Destroy()
		{
			for (int x = 0; x < GRID_COLUMN; x++) {
				for (int y = 0; y < GRID_COLUMN; y++) {
					// Each cell's own Destroy releases its meshes and material before the array
					// and the parent object are discarded.
					territories[x, y].Destroy();
					territories[x, y] = null;
				}
			}
			
			territories = null;
			
			Object.Destroy(parent);
		}
	}
}
