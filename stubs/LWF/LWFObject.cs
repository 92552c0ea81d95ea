// Stand-in for the LWF Unity components LWFObject and LWFPlayer: they hold an LWF and advance it with the frames.
using System;
using System.Collections.Generic;
using UnityEngine;
using LWF;

public class LWFObject : MonoBehaviour
{
	public static Dictionary<LWF.LWF, LWFObject> lwfObjects = new Dictionary<LWF.LWF, LWFObject>();
	private static Func<string, byte[]> sLWFDataLoader;
	private static Func<string, Texture2D> sTextureLoader;
	private static Action<Texture2D> sTextureUnloader;

	public LWF.LWF lwf;
	public LWF.UnityRenderer.Factory factory;
	public string lwfName;
	public bool callUpdate = true;
	public bool isAlive = true;
	public bool useCombinedMeshRenderer = true;
	private List<Action<LWFObject>> mLoadCallbacks = new List<Action<LWFObject>>();

	/// <summary>
	/// These loaders are only stored here and no method of this stub reads them, whereas the LWF
	/// LWFObject uses the ones set by SetLoader when it loads its LWF data and textures.
	/// </summary>
	public static void SetLoader(Func<string, byte[]> lwfDataLoader = null, Func<string, Texture2D> textureLoader = null,
		Action<Texture2D> textureUnloader = null)
	{
		sLWFDataLoader = lwfDataLoader;
		sTextureLoader = textureLoader;
		sTextureUnloader = textureUnloader;
	}

	public static void SetBitmapFontLoader(Func<string, byte[]> dataLoader, Func<string, Texture2D> textureLoader,
		Action<Texture2D> textureUnloader)
	{
		LWF.Unity.Miscellaneous.BitmapFont.ResourceCache.SharedInstance().SetLoader(dataLoader, textureLoader, textureUnloader);
	}

	public static void ResetStaticVariables()
	{
		lwfObjects = new Dictionary<LWF.LWF, LWFObject>();
	}

	public void UseCombinedMeshRenderer() { useCombinedMeshRenderer = true; }

	public void UseDrawMeshRenderer() { useCombinedMeshRenderer = false; }

	/// <summary>Runs the callback once the LWF is loaded: now if it already is.</summary>
	public void AddLoadCallback(Action<LWFObject> callback)
	{
		if (lwf != null) { callback(this); } else { mLoadCallbacks.Add(callback); }
	}

	public virtual void OnLoad()
	{
		var callbacks = mLoadCallbacks;
		mLoadCallbacks = new List<Action<LWFObject>>();
		foreach (var c in callbacks) { c(this); }
	}

	public virtual void Update()
	{
		if (callUpdate && lwf != null) { UpdateLWF(Time.deltaTime); }
	}

	public virtual void UpdateLWF(float tick, int pointX = int.MinValue, int pointY = int.MinValue, bool press = false, bool release = false)
	{
		if (lwf == null) { return; }
		if (pointX != int.MinValue && pointY != int.MinValue) { lwf.InputPoint(pointX, pointY); }
		if (press) { lwf.InputPress(); }
		if (release) { lwf.InputRelease(); }
		lwf.Exec(tick);
		lwf.Render();
	}

	public virtual void OnDestroy()
	{
		isAlive = false;
		if (lwf == null) { return; }
		lwfObjects.Remove(lwf);
		lwf.Destroy();
	}

	public void SetProgramObjectConstructor(string programObjectName, ProgramObjectConstructor programObjectConstructor)
	{
		AddLoadCallback(o => lwf.SetProgramObjectConstructor(programObjectName, programObjectConstructor));
	}

	public void SetProgramObjectConstructor(string programObjectName, LWF.LWF target, ProgramObjectConstructor programObjectConstructor)
	{
		target.SetProgramObjectConstructor(programObjectName, programObjectConstructor);
	}

	public void SetMovieEventHandler(string instanceName, Action<Movie> load = null, Action<Movie> postLoad = null,
		Action<Movie> unload = null, Action<Movie> enterFrame = null, Action<Movie> update = null, Action<Movie> render = null)
	{
		AddLoadCallback(o => lwf.SetMovieEventHandler(instanceName, load, postLoad, unload, enterFrame, update, render));
	}

	/// <summary>Runs the handler on the named movie once the LWF is loaded; immortal keeps it for later loads of that movie.</summary>
	public void AddMovieLoadHandler(string instanceName, Action<Movie> handler, bool immortal = false)
	{
		AddLoadCallback(o => {
			if (immortal) { lwf.AddMovieEventHandler(instanceName, handler); } else { handler(lwf[instanceName]); }
		});
	}

	public void GotoAndStopMovie(string instanceName, string label, bool immortal = false)
	{
		AddMovieLoadHandler(instanceName, m => m.GotoAndStop(label), immortal);
	}

	/// <summary>Attaches the other object's LWF to a movie of this one once both are loaded. A detach handler returning true destroys the other object.</summary>
	public void AttachLWF(string attachTo, LWFObject lwfObject, string attachName, int attachDepth = -1, bool reorder = false,
		Action<LWFObject> attachHandler = null, Func<LWFObject, bool> detachHandler = null)
	{
		AddLoadCallback(self => lwfObject.AddLoadCallback(child => {
			lwf[attachTo].AttachLWFObject(child.lwf, attachName, attachDepth, reorder, l => {
				if (detachHandler != null && detachHandler(child)) { Destroy(child.gameObject); }
			});
			if (attachHandler != null) { attachHandler(child); }
		}));
	}

	public void DetachLWF(string detachFrom, LWFObject lwfObject)
	{
		if (lwf == null || lwfObject.lwf == null || lwfObject.lwf.parent == null) { return; }
		lwf[detachFrom].DetachLWFObject(lwfObject.lwf.attachName);
	}
}

public class LWFPlayer : MonoBehaviour
{
	public LWF.LWF lwf;
	public LWF.UnityRenderer.Factory factory;
	public string lwfName;
	public bool isAlive = true;
	public Mesh[] meshes;
	public int frameNo;
	private List<Action<LWFPlayer>> mLoadCallbacks = new List<Action<LWFPlayer>>();

	public void AddLoadCallback(Action<LWFPlayer> callback)
	{
		if (lwf != null) { callback(this); } else { mLoadCallbacks.Add(callback); }
	}

	public virtual void OnLoad()
	{
		var callbacks = mLoadCallbacks;
		mLoadCallbacks = new List<Action<LWFPlayer>>();
		foreach (var c in callbacks) { c(this); }
	}

	public virtual void Update()
	{
		if (lwf == null) { return; }
		lwf.Exec(Time.deltaTime);
		frameNo = meshes == null || meshes.Length == 0 ? 0 : (frameNo + 1) % meshes.Length;
	}

	public virtual void OnDestroy()
	{
		isAlive = false;
		if (lwf != null) { lwf.Destroy(); }
	}
}
