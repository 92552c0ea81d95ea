// Stand-in for the LWF Unity renderers, resource caches and fonts: they hold what they are given and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LWF.UnityRenderer
{
	public class Factory : IRendererFactory
	{
		public Data data;
		public GameObject gameObject;
		public float zOffset, zRate;
		public int renderQueueOffset;
		public Camera camera;
		public string texturePrefix, fontPrefix;
		public Func<string, Texture2D> textureLoader;
		public Action<Texture2D> textureUnloader;
		public float cameraYOffset;
		/// <summary>Cameras added for masks, shared by every factory.</summary>
		public static readonly List<string> maskCameras = new List<string>();

		public Factory(Data data, GameObject gameObject, float zOffset, float zRate, int renderQueueOffset, Camera camera,
			string texturePrefix, string fontPrefix, Func<string, Texture2D> textureLoader, Action<Texture2D> textureUnloader)
		{
			this.data = data; this.gameObject = gameObject; this.zOffset = zOffset; this.zRate = zRate;
			this.renderQueueOffset = renderQueueOffset; this.camera = camera; this.texturePrefix = texturePrefix;
			this.fontPrefix = fontPrefix; this.textureLoader = textureLoader; this.textureUnloader = textureUnloader;
		}

		public static int maskCamerasCount { get { return maskCameras.Count; } }

		public void AddCamera(string name)
		{
			if (!maskCameras.Contains(name)) { maskCameras.Add(name); }
		}
	}

	/// <summary>Reference-counted cache of loaded LWF data and textures, shared by every LWF.</summary>
	public class ResourceCache
	{
		private static ResourceCache sInstance;
		private readonly Dictionary<string, KeyValuePair<Data, int>> mData = new Dictionary<string, KeyValuePair<Data, int>>();
		private readonly Dictionary<string, int> mTextures = new Dictionary<string, int>();
		private readonly Dictionary<string, Mesh[]> mMeshes = new Dictionary<string, Mesh[]>();

		public static ResourceCache SharedInstance()
		{
			if (sInstance == null) { sInstance = new ResourceCache(); }
			return sInstance;
		}

		public bool IsLWFDataLoaded(string lwfName) { return mData.ContainsKey(lwfName); }

		/// <summary>Returns the cached data, or reads the bytes with the loader; null when the loader has none.</summary>
		public Data LoadLWFData(string lwfName, Func<string, byte[]> lwfDataLoader = null)
		{
			KeyValuePair<Data, int> e;
			if (mData.TryGetValue(lwfName, out e))
			{
				mData[lwfName] = new KeyValuePair<Data, int>(e.Key, e.Value + 1);
				return e.Key;
			}
			if (lwfDataLoader == null) { return null; }
			byte[] bytes = lwfDataLoader(lwfName);
			if (bytes == null) { return null; }
			var data = new Data(bytes);
			mData[lwfName] = new KeyValuePair<Data, int>(data, 1);
			return data;
		}

		public void UnloadLWFData(string lwfName)
		{
			KeyValuePair<Data, int> e;
			if (!mData.TryGetValue(lwfName, out e)) { return; }
			if (e.Value <= 1) { mData.Remove(lwfName); }
			else { mData[lwfName] = new KeyValuePair<Data, int>(e.Key, e.Value - 1); }
		}

		/// <summary>
		/// In this stub a texture load only counts a reference under lwfName/filename, ignores
		/// format and loads no texture, whereas the LWF resource cache actually loads and keeps the
		/// texture.
		/// </summary>
		public void LoadTexture(string lwfName, string filename, int format)
		{
			string key = lwfName + "/" + filename;
			int n;
			mTextures.TryGetValue(key, out n);
			mTextures[key] = n + 1;
		}

		public void UnloadTexture(string lwfName, string filename)
		{
			string key = lwfName + "/" + filename;
			int n;
			if (!mTextures.TryGetValue(key, out n)) { return; }
			if (n <= 1) { mTextures.Remove(key); } else { mTextures[key] = n - 1; }
		}

		public Mesh[] AddRenderedMesh(string lwfName, int frames)
		{
			Mesh[] meshes;
			if (!mMeshes.TryGetValue(lwfName, out meshes) || meshes.Length != frames) { mMeshes[lwfName] = meshes = new Mesh[frames]; }
			return meshes;
		}

		/// <summary>
		/// Does nothing in this stub, whereas the LWF resource cache clears its table of texture
		/// replacements here.
		/// </summary>
		public void ClearAllTextureReplacements() { }

		public void UnloadAll()
		{
			mData.Clear();
			mTextures.Clear();
			mMeshes.Clear();
		}
	}
}

namespace LWF.CombinedMeshRenderer
{
	public class Factory : UnityRenderer.Factory
	{
		public MeshFilter meshFilter;

		public Factory(Data data, GameObject gameObject, float zOffset, float zRate, int renderQueueOffset, Camera camera,
			string texturePrefix, string fontPrefix, Func<string, Texture2D> textureLoader, Action<Texture2D> textureUnloader)
			: base(data, gameObject, zOffset, zRate, renderQueueOffset, camera, texturePrefix, fontPrefix, textureLoader, textureUnloader)
		{
			meshFilter = gameObject.GetComponent<MeshFilter>();
			if (meshFilter == null) { meshFilter = gameObject.AddComponent<MeshFilter>(); }
		}
	}
}

namespace LWF.DrawMeshRenderer
{
	public class Factory : UnityRenderer.Factory
	{
		public Factory(Data data, GameObject gameObject, float zOffset, float zRate, int renderQueueOffset, Camera camera,
			string texturePrefix, string fontPrefix, Func<string, Texture2D> textureLoader, Action<Texture2D> textureUnloader)
			: base(data, gameObject, zOffset, zRate, renderQueueOffset, camera, texturePrefix, fontPrefix, textureLoader, textureUnloader)
		{
		}
	}
}

namespace LWF.Unity.Miscellaneous
{
	public abstract class ISystemFontRenderer
	{
		public static Func<ISystemFontRenderer> constructor;

		public static void SetConstructor(Func<ISystemFontRenderer> c) { constructor = c; }
	}

	public class BitmapFont
	{
		/// <summary>Holds the font data and texture that the installed loaders give.</summary>
		public class ResourceCache
		{
			private static ResourceCache sInstance;
			public Func<string, byte[]> dataLoader;
			public Func<string, Texture2D> textureLoader;
			public Action<Texture2D> textureUnloader;
			public readonly Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
			public readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

			public static ResourceCache SharedInstance()
			{
				if (sInstance == null) { sInstance = new ResourceCache(); }
				return sInstance;
			}

			public void SetLoader(Func<string, byte[]> d, Func<string, Texture2D> t, Action<Texture2D> u)
			{
				dataLoader = d; textureLoader = t; textureUnloader = u;
			}

			public byte[] LoadData(string name)
			{
				byte[] b;
				if (!data.TryGetValue(name, out b) && dataLoader != null) { data[name] = b = dataLoader(name); }
				return b;
			}

			public Texture2D LoadTexture(string name)
			{
				Texture2D t;
				if (!textures.TryGetValue(name, out t) && textureLoader != null) { textures[name] = t = textureLoader(name); }
				return t;
			}

			public void UnloadAll()
			{
				if (textureUnloader != null) { foreach (var t in textures.Values) { textureUnloader(t); } }
				textures.Clear();
				data.Clear();
			}
		}
	}
}

namespace SystemFont
{
	public class Renderer : LWF.Unity.Miscellaneous.ISystemFontRenderer
	{
	}
}
