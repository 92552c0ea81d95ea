using System.Collections.Generic;
using Jalsato.Util;
using UnityEngine;

namespace Jalsato.Ville
{
	/// <summary>
	/// Base of the map's mesh animations. Subclasses fill meshSources (key -> one or more
	/// archive/texture/mesh triples) before Start; Start reads them through the shared cache into
	/// data (same keys, one Data per source), makes one MeshFilter/MeshRenderer pair per source
	/// (the first on this object, the rest on children) and then calls OnLoad.
	/// </summary>
	public class LwfMesh : MonoBehaviour
	{
		public class MeshSource
		{
			public readonly string arc;
			public readonly string texture;
			public readonly string mesh;

			public MeshSource(string arc, string texture, string mesh)
			{
				this.arc = arc;
				this.texture = texture;
				this.mesh = mesh;
			}
		}

		public class Data
		{
			public RenderedMesh renderedMesh;
			public Material material;
		}

		private static List<MeshSource> preloaded = new List<MeshSource>();
		private static int preloading;
		private static bool throughPreload;

		protected Dictionary<string, List<MeshSource>> meshSources;
		protected Dictionary<string, Data[]> data;
		protected MeshFilter[] meshFilters;
		protected MeshRenderer[] meshRenderers;
		/// <summary>Key of data played when PlaySequence gets no mesh name.</summary>
		protected string defaultName;
		protected bool isAlive = true;

		private List<MeshSource> loadedSources;
		private int pendingSources;

		public LwfMesh()
		{
		}

		#region preload
		/// <summary>
		/// Reads the sources into the shared cache and keeps them there until ClearTextureAndMesh
		/// or ClearAll, so maps made later find them at once.
		/// </summary>
		public static void Preload(Dictionary<string, List<MeshSource>> meshTables)
		{
			throughPreload = false;
			foreach (List<MeshSource> list in meshTables.Values) {
				foreach (MeshSource source in list) {
					preloading++;
					preloaded.Add(source);
					LwfMeshResourceCache.SharedInstance().LoadSource(source, d => preloading--);
				}
			}
		}

		public static bool FinishPreload
		{
			get { return throughPreload || preloading <= 0; }
		}

		/// <summary>Lets FinishPreload report true without waiting for running preloads.</summary>
		public static void ThroughPreload()
		{
			throughPreload = true;
		}

		public static void ClearTextureAndMesh(Dictionary<string, List<MeshSource>> meshTables)
		{
			foreach (List<MeshSource> list in meshTables.Values) {
				foreach (MeshSource source in list) {
					int index = preloaded.FindIndex(s => s.arc == source.arc && s.texture == source.texture && s.mesh == source.mesh);
					if (index >= 0) {
						preloaded.RemoveAt(index);
						LwfMeshResourceCache.SharedInstance().UnloadSource(source);
					}
				}
			}
		}

		public static void ClearAll()
		{
			preloaded.Clear();
			preloading = 0;
			throughPreload = false;
			LwfMeshResourceCache.SharedInstance().Clear();
		}
		#endregion

		#region life cycle
		protected virtual void Awake()
		{
		}

		public virtual void Start()
		{
			if (meshSources == null) {
				return;
			}
			data = new Dictionary<string, Data[]>();
			loadedSources = new List<MeshSource>();
			int renderers = 1;
			foreach (List<MeshSource> list in meshSources.Values) {
				renderers = Mathf.Max(renderers, list.Count);
				pendingSources += list.Count;
			}
			meshFilters = new MeshFilter[renderers];
			meshRenderers = new MeshRenderer[renderers];
			for (int i = 0; i < renderers; i++) {
				GameObject target = gameObject;
				if (i > 0) {
					target = new GameObject(name + "_" + i);
					target.transform.parent = transform;
					target.transform.localPosition = new Vector3(0, 0, -0.01f * i);
					target.transform.localRotation = Quaternion.identity;
					target.transform.localScale = Vector3.one;
				}
				meshFilters[i] = target.AddComponent<MeshFilter>();
				meshRenderers[i] = target.AddComponent<MeshRenderer>();
			}
			if (pendingSources == 0) {
				Loaded();
				return;
			}
			foreach (KeyValuePair<string, List<MeshSource>> pair in meshSources) {
				string key = pair.Key;
				Data[] datum = new Data[pair.Value.Count];
				data[key] = datum;
				if (defaultName == null) {
					defaultName = key;
				}
				for (int i = 0; i < pair.Value.Count; i++) {
					int index = i;
					MeshSource source = pair.Value[i];
					loadedSources.Add(source);
					LwfMeshResourceCache.SharedInstance().LoadSource(source, d => {
						datum[index] = d;
						if (--pendingSources == 0) {
							Loaded();
						}
					});
				}
			}
		}

		private void Loaded()
		{
			if (!isAlive) {
				return;
			}
			// A key with an unreadable source is dropped, so lookups report it as missing.
			List<string> broken = new List<string>();
			foreach (KeyValuePair<string, Data[]> pair in data) {
				if (System.Array.IndexOf(pair.Value, null) >= 0) {
					broken.Add(pair.Key);
				}
			}
			foreach (string key in broken) {
				data.Remove(key);
			}
			OnLoad();
		}

		/// <summary>Called once every source has been read.</summary>
		protected virtual void OnLoad()
		{
		}

		public virtual void Update()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnApplicationPause(bool pauseStatus)
		{
		}

		/// <summary>Releases the sources and destroys the game object.</summary>
		public virtual void Destroy()
		{
			if (!isAlive) {
				return;
			}
			isAlive = false;
			if (loadedSources != null) {
				foreach (MeshSource source in loadedSources) {
					LwfMeshResourceCache.SharedInstance().UnloadSource(source);
				}
				loadedSources = null;
			}
			if (gameObject != null) {
				Object.Destroy(gameObject);
			}
		}
		#endregion
	}
}
