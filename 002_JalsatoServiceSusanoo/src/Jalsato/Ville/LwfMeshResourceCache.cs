using System;
using System.Collections.Generic;
using Jalsato.Util;
using UnityEngine;

namespace Jalsato.Ville
{
	/// <summary>
	/// Shared, reference-counted store of what mesh animations use: decoded mesh files and
	/// materials per archive entry, and the Unity meshes built from single frames.
	/// </summary>
	public class LwfMeshResourceCache
	{
		private class Source
		{
			public LwfMesh.Data data;
			public int reference;
			public bool loaded;
			public List<Action<LwfMesh.Data>> callbacks = new List<Action<LwfMesh.Data>>();
		}

		private class MeshEntry
		{
			public Mesh mesh;
			public int reference;
		}

		private static LwfMeshResourceCache sInstance;

		private Dictionary<string, Source> sources = new Dictionary<string, Source>();
		private Dictionary<MeshInfo, MeshEntry> meshes = new Dictionary<MeshInfo, MeshEntry>();
		private HashSet<Mesh> retainedMeshes = new HashSet<Mesh>();
		private HashSet<Material> retainedMaterials = new HashSet<Material>();

		public static LwfMeshResourceCache SharedInstance()
		{
			if (sInstance == null) {
				sInstance = new LwfMeshResourceCache();
			}
			return sInstance;
		}

		private static string Key(LwfMesh.MeshSource source)
		{
			return source.arc + ":" + source.texture + ":" + source.mesh;
		}

		/// <summary>
		/// Counts one use of the source and calls back with its data once the archive is read
		/// (at once when it already is). The data is null when the archive or entry is missing.
		/// </summary>
		public void LoadSource(LwfMesh.MeshSource meshSource, Action<LwfMesh.Data> callback)
		{
			string key = Key(meshSource);
			Source source;
			if (!sources.TryGetValue(key, out source)) {
				source = new Source();
				sources[key] = source;
				source.reference++;
				source.callbacks.Add(callback);
				ArchiveCache.SharedInstance().Load(meshSource.arc, (id, archive) => {
					source.data = Decode(meshSource, archive);
					ArchiveCache.SharedInstance().Unload(id);
					source.loaded = true;
					var callbacks = source.callbacks;
					source.callbacks = new List<Action<LwfMesh.Data>>();
					// Each waiting mesh loads on its own: one failing does not stop the others.
					foreach (var c in callbacks) {
						try {
							c(source.data);
						} catch (Exception e) {
							ErrorEngine.LogError("[LwfMeshResourceCache] " + e);
						}
					}
				});
				return;
			}
			source.reference++;
			if (source.loaded) {
				callback(source.data);
			} else {
				source.callbacks.Add(callback);
			}
		}

		/// <summary>Drops one use; the last one frees the decoded file and its material.</summary>
		public void UnloadSource(LwfMesh.MeshSource meshSource)
		{
			string key = Key(meshSource);
			Source source;
			if (!sources.TryGetValue(key, out source) || --source.reference > 0 || !source.loaded) {
				return;
			}
			sources.Remove(key);
			if (source.data != null && source.data.material != null) {
				retainedMaterials.Remove(source.data.material);
				UnityEngine.Object.Destroy(source.data.material);
			}
		}

		public bool IsLoading()
		{
			foreach (Source source in sources.Values) {
				if (!source.loaded) {
					return true;
				}
			}
			return false;
		}

		private LwfMesh.Data Decode(LwfMesh.MeshSource meshSource, Archive archive)
		{
			if (archive == null) {
				ErrorEngine.LogError("[LwfMeshResourceCache] can't load archive:" + meshSource.arc);
				return null;
			}
			byte[] bytes = archive.Get(meshSource.mesh);
			if (bytes == null) {
				ErrorEngine.LogError("[LwfMeshResourceCache] no mesh " + meshSource.mesh + " in " + meshSource.arc);
				return null;
			}
			LwfMesh.Data data = new LwfMesh.Data();
			data.renderedMesh = new RenderedMesh(bytes);
			// The texture entry is only drawn by a renderer; the material stands for it.
			data.material = new Material(Shader.Find("Unlit/Transparent"));
			data.material.name = meshSource.texture;
			retainedMaterials.Add(data.material);
			return data;
		}

		/// <summary>Returns the Unity mesh of one frame, built on first use and counted.</summary>
		public Mesh LoadMesh(MeshInfo meshInfo)
		{
			if (meshInfo == null) {
				return null;
			}
			MeshEntry entry;
			if (!meshes.TryGetValue(meshInfo, out entry)) {
				entry = new MeshEntry();
				entry.mesh = new Mesh();
				MeshTable table = meshInfo.table;
				entry.mesh.vertices = table.vec3Array[meshInfo.verticesId];
				entry.mesh.uv = table.vec2Array[meshInfo.uvId];
				entry.mesh.triangles = table.intArray[meshInfo.trianglesId];
				meshes[meshInfo] = entry;
				retainedMeshes.Add(entry.mesh);
			}
			entry.reference++;
			return entry.mesh;
		}

		public void UnloadMesh(MeshInfo meshInfo)
		{
			MeshEntry entry;
			if (meshInfo == null || !meshes.TryGetValue(meshInfo, out entry)) {
				return;
			}
			if (--entry.reference <= 0) {
				meshes.Remove(meshInfo);
				retainedMeshes.Remove(entry.mesh);
				UnityEngine.Object.Destroy(entry.mesh);
			}
		}

		/// <summary>True for meshes and materials owned by this cache (callers must not destroy them).</summary>
		public bool IsRetained(Mesh mesh)
		{
			return mesh != null && retainedMeshes.Contains(mesh);
		}

		public bool IsRetained(Material material)
		{
			return material != null && retainedMaterials.Contains(material);
		}

		/// <summary>Forgets everything (used when the map engine is reset).</summary>
		public void Clear()
		{
			foreach (MeshEntry entry in meshes.Values) {
				UnityEngine.Object.Destroy(entry.mesh);
			}
			foreach (Material material in retainedMaterials) {
				UnityEngine.Object.Destroy(material);
			}
			meshes.Clear();
			sources.Clear();
			retainedMeshes.Clear();
			retainedMaterials.Clear();
		}
	}
}
