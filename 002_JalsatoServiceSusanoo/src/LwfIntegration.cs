using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Jalsato.Ville;
using LWF;
using UnityEngine;
using EventInfo = Jalsato.Ville.EventInfo;

/// <summary>
/// Lwf integration.
/// </summary>
public class LwfIntegration : LWFFireEventObject, IObserver
{
	/// <summary>
	/// Destroy delegator.
	/// </summary>
	public delegate void DestroyDelegator();
	/// <summary>
	/// Get use presentation models delegator.
	/// </summary>
	public delegate Type[] GetUsePresentationModelsDelegator();
	/// <summary>
	/// Initialize delegator.
	/// </summary>
	public delegate void InitializeDelegator(object pData);
	/// <summary>
	/// Notify delegator.
	/// </summary>
	public delegate void NotifyDelegator(LwfIntegration pLwf, object pObj);
	/// <summary>
	/// Post init list delegator.
	/// </summary>
	public delegate void PostInitListDelegator(LwfList pLwf);
	/// <summary>
	/// Post load delegator.
	/// </summary>
	public delegate void PostLoadDelegator(LwfIntegration pLwf);

	/// <summary>
	/// The m events.
	/// </summary>
	protected Queue<EventInfo> mEvents;
	/// <summary>
	/// The m event hanlders.
	/// </summary>
	protected Dictionary<string, string> mEventHanlders;
	/// <summary>
	/// The m initialize delegator.
	/// </summary>
	protected InitializeDelegator mInitializeDelegator;
	/// <summary>
	/// The m destroy delegator.
	/// </summary>
	protected DestroyDelegator mDestroyDelegator;
	/// <summary>
	/// The m notify delegator.
	/// </summary>
	protected NotifyDelegator mNotifyDelegator;
	/// <summary>
	/// The m post load delegator.
	/// </summary>
	protected PostLoadDelegator mPostLoadDelegator;
	/// <summary>
	/// The m post init list delegator.
	/// </summary>
	protected PostInitListDelegator mPostInitListDelegator;
	/// <summary>
	/// The m get use presentation models delegator.
	/// </summary>
	protected GetUsePresentationModelsDelegator mGetUsePresentationModelsDelegator;
	/// <summary>
	/// The can escape.
	/// </summary>
	public bool CanEscape;

	/// <summary>
	/// The forcibly invisible lwf.
	/// </summary>
	public static HashSet <string> ForciblyInvisibleLwf = new HashSet <string> ();
	/// <summary>
	/// The m is list.
	/// </summary>
	protected bool mIsList;

	/// <summary>
	/// Reset the static variables.
	/// </summary>
	public static void ResetStaticVariables ()
	{
		// The set is shared by all instances; this replaces it with an empty one.
		ForciblyInvisibleLwf = new HashSet <string> ();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="LwfIntegration"/> class.
	/// </summary>
	public LwfIntegration() {}

	/// <summary>
	/// Gets a value indicating whether this <see cref="LwfIntegration"/> is list.
	/// </summary>
	/// <value><c>true</c> if is list; otherwise, <c>false</c>.</value>
	public bool IsList {
		get {
			return mIsList;
		}
	}
	
	private Database mDB;

	private bool mIsInit = false;

	private System.Action onEnterFrameCallback;

	// name.
	protected string mClassName;

	/// <summary>
	/// Init the specified db, lwfPath, pData and pOnEnterFrameCallback.
	/// </summary>
	/// <param name="db">Db.</param>
	/// <param name="lwfPath">Lwf path.</param>
	/// <param name="pData">P data.</param>
	/// <param name="pOnEnterFrameCallback">P on enter frame callback.</param>
	public virtual void Init(Database db, string lwfPath, object pData, System.Action pOnEnterFrameCallback)
	{
		mDB = db;
		// Notifications may arrive before loading ends; Notify checks lwf and mIsInit for that.
		mDB.Attach(this);
		
		// from the filename of lwf file,
		// delegators will be setted.
		this.setDelegators(lwfPath);

		LWFCamera lwfCamera = LWFCamera.SharedInstance();
		this.mEvents = new Queue<EventInfo>();
		this.onEnterFrameCallback = pOnEnterFrameCallback;
		// Unlike LwfBase, there is no Camera.main fallback; LWFCamera.SharedInstance must exist.
		Camera lwfCameraObject = lwfCamera.gameObject.camera;
		base.Init(lwfPath, 0f, 1f, 0, lwfCameraObject, true, null, delegate(LWFObject o)
		{
			if (this.lwf == null) {
				return;
			}
			if (this.onEnterFrameCallback != null)
			{
				// Fires on the first enter-frame of _root only, then clears itself.
				Action<Movie> callback = delegate(Movie m)
				{
					if (this.onEnterFrameCallback == null)
					{
						return;
					}
					this.onEnterFrameCallback();
					this.onEnterFrameCallback = null;
				};
				base.SetMovieEventHandler("_root", null, null, null, callback, null, null);
			}
			// mIsInit is set only after the first update, so Notify does not call UpdateView
			// before then.
			lwfCamera.Add(this);
			lwf.Update(null, null);
			this.mIsInit = true;
			if (this.mClassName == null) {
				throw new System.Exception ("please call this function after SetDelegators!");
			}
			// Fixed order: OnPostLoad, event binding, PostLoad, UpdateView, Initialize, then Hide.
			// The object always ends hidden, so callers must call Show.
			this.OnPostLoad(pData);
			// bind event handlers after onPostLoad.
			this.bindEventHandler();

			// lwf.PostLoaderDelegator
			if (mPostLoadDelegator != null)
			{
				this.mPostLoadDelegator(this);
			}

			this.UpdateView();
			// lwf.InitializeDelegator.
			if(mInitializeDelegator != null)
			{
				this.mInitializeDelegator(pData);
			}
			Hide();
		});
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	public override void OnDestroy()
	{
		// Init must have run first, since mDB is set there.
		this.mDB.Detach(this);
		if (this.mDestroyDelegator != null)
		{
			this.mDestroyDelegator();
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Tries the pop event.
	/// </summary>
	/// <returns><c>true</c>, if pop event was tryed, <c>false</c> otherwise.</returns>
	/// <param name="ev">Ev.</param>
	public virtual bool TryPopEvent(out EventInfo ev)
	{
		// Events come out in the order they were fired.
		if (this.mEvents.Count == 0)
		{
			ev = null;
			return false;
		}
		ev = this.mEvents.Dequeue();
		return true;
	}

	/// <summary>
	/// Notify the specified pObj.
	/// </summary>
	/// <param name="pObj">P obj.</param>
	public virtual void Notify(object pObj)
	{
		// pObj must be a ModelNotifier or the cast throws. The Notify delegator runs for every
		// model type; only UpdateView is filtered.
		ModelNotifier modelNotifier = (ModelNotifier)pObj;
		if (this.mNotifyDelegator != null)
		{
			if(this.lwf != null)
			{
				this.mNotifyDelegator(this, pObj);
			}
			else
			{
				ErrorEngine.LogWarning("[LwfIntegration.Notify][Name:"+ (this.mPath == null ? "undefined" : this.mPath) +"][" + modelNotifier.ModelType.ToString() + "]" + "the current object is null.");
			}
		}
		if (this.isNotifyModel(modelNotifier.ModelType))
		{
			if (this.lwf != null && this.mIsInit)
			{
				this.UpdateView();
			}
		}
	}
	/// <summary>
	/// The m task.
	/// </summary>
	private Dictionary<string, LwfMovieUtility.UpdateAction> mTask = new Dictionary<string, LwfMovieUtility.UpdateAction>();

	/// <summary>
	/// Adds the task.
	/// </summary>
	/// <param name="pKey">P key.</param>
	/// <param name="pAction">P action.</param>
	public void AddTask(string pKey, LwfMovieUtility.UpdateAction pAction)
	{
		// A task with the same key replaces the previous one.
		this.mTask[pKey] = pAction;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update()
	{
		// Tasks that return true are finished. They are removed after the loop because removing
		// from the dictionary while enumerating its keys throws; for the same reason a task must
		// not call AddTask.
		if (0 < this.mTask.Keys.Count)
		{
			List <string> removed = new List<string> ();
			foreach (string key in this.mTask.Keys)
			{
				if (this.mTask[key]())
				{
					removed.Add (key);
				}
			}
			foreach (string key in removed)
			{
				this.mTask.Remove (key);
			}
		}
	}

	/// <summary>
	/// A non-empty GetUsePresentationModels override wins; otherwise the delegator's list is used;
	/// with neither, every model passes. A delegator that returns an empty array lets no model
	/// pass.
	/// </summary>
	private bool isNotifyModel(Type pNotifyType)
	{
		Type[] uem = this.GetUsePresentationModels();
		if (0 >= uem.Length)
		{
			if (this.mGetUsePresentationModelsDelegator == null)
			{
				// no restrictions about the types of presentation model.
				return true;
			}
			else
			{
				uem = this.mGetUsePresentationModelsDelegator();
			}
		}
		return Array.Exists<Type>(uem, delegate(Type pType)
		{
			return pType == pNotifyType;
		});
	}

	/// <summary>
	/// Gets the LWF class name.
	/// </summary>
	/// <returns>The LWF class name.</returns>
	/// <param name="lwfPath">Lwf path.</param>
	private string getLWFClassName(string lwfPath)
	{
		// "ui/Shop" gives "Shop"; any extension stays in the name.
		return Path.GetFileName (lwfPath);
	}

	/// <summary>
	/// Sets the delegators.
	/// </summary>
	/// <param name="lwfPath">Lwf path.</param>
	protected virtual void setDelegators (string lwfPath)
	{
		// the first step, to split path string.
		mClassName = getLWFClassName (lwfPath);
		
		// check type.
		Type type = Type.GetType (mClassName);
		if (type != null) {
			// get all delegators.
			MethodInfo method = type.GetMethod("Initialize");
			if (method != null)
			{
				this.mInitializeDelegator = (InitializeDelegator)Delegate.CreateDelegate (typeof(InitializeDelegator), method);
			}

			method = type.GetMethod("Notify");
			if (method != null)
			{
				this.mNotifyDelegator = (NotifyDelegator)Delegate.CreateDelegate (typeof(NotifyDelegator), method);
			}

			method = type.GetMethod("Destroy");
			if (method != null)
			{
				this.mDestroyDelegator = (DestroyDelegator)Delegate.CreateDelegate (typeof(DestroyDelegator), method);
			}

			method = type.GetMethod("PostLoad");
			if (method != null)
			{
				this.mPostLoadDelegator = (PostLoadDelegator)Delegate.CreateDelegate (typeof(PostLoadDelegator), method);
			}

			method = type.GetMethod("PostInitList");
			if (method != null)
			{
				this.mPostInitListDelegator = (PostInitListDelegator)Delegate.CreateDelegate (typeof(PostInitListDelegator), method);
			}

			method = type.GetMethod("GetUsePresentationModels");
			if (method != null)
			{
				this.mGetUsePresentationModelsDelegator = (GetUsePresentationModelsDelegator)Delegate.CreateDelegate (typeof(GetUsePresentationModelsDelegator), method);
			}
		}
	}

	/// <summary>
	/// Gets the use presentation models.
	/// </summary>
	/// <returns>The use presentation models.</returns>
	public virtual Type[] GetUsePresentationModels()
	{
		// An empty array means this class sets no filter of its own.
		return new Type[0];
	}

	/// <summary>
	/// Updates the view.
	/// </summary>
	public virtual void UpdateView()
	{
	}

	/// <summary>
	/// Raises the post load event.
	/// </summary>
	/// <param name="pData">P data.</param>
	public virtual void OnPostLoad(System.Object pData)
	{
	}

	/// <summary>
	/// Determines whether this instance is available.
	/// </summary>
	/// <returns><c>true</c> if this instance is available; otherwise, <c>false</c>.</returns>
	public bool IsAvailable ()
	{
		if (lwf != null) {
			return true;
		} else {
			ErrorEngine.Log ("[LwfObject.lwf is not Available]" + this.GetType().Name);
			return false;
		}
	}

	/// <summary>
	/// Fires the event.
	/// </summary>
	/// <param name="pEventName">P event name.</param>
	/// <param name="pData">P data.</param>
	/// <param name="pParams">P params.</param>
	public override void FireEvent(string pEventName, System.Object pData, object[] pParams = null)
	{
		ErrorEngine.Try(delegate
		{
			// Each event goes to three places: the global handler under "ClassName.event", the
			// base class, and the local queue under the bare name with the current Movie.args.
			LwfHandler.GetInstance().HandleEvent(new EventInfo (mClassName + "." + pEventName, pData, null));
			base.FireEvent (pEventName, pData, pParams);
			mEvents.Enqueue(new EventInfo (pEventName, pData, (object[])Movie.args));
		});
	}

	/// <summary>
	/// Moves to in world.
	/// </summary>
	/// <param name="pName">P name.</param>
	/// <param name="pX">P x.</param>
	/// <param name="pY">P y.</param>
	/// <param name="pZ">P z.</param>
	public void MoveToInWorld(string pName, float pX, float pY, float pZ)
	{
		if (lwf == null) {
			return;
		}
		this.MoveToInWorld(lwf[pName], pX, pY, pZ);
	}

	/// <summary>
	/// Moves to in world.
	/// </summary>
	/// <param name="pMovie">P movie.</param>
	/// <param name="pX">P x.</param>
	/// <param name="pY">P y.</param>
	/// <param name="pZ">P z.</param>
	public void MoveToInWorld(Movie pMovie, float pX, float pY, float pZ)
	{
		if (lwf == null) {
			return;			
		}
		if (pMovie == null) {
			return;
		}
		Vector3 vec = new Vector3(pX, pY, pZ);
		Vector3 vec2 = Camera.main.WorldToScreenPoint(vec);
		// Unity screen y starts at the bottom; LWF's starts at the top.
		vec2.y = Screen.height - vec2.y;
		Vector3 vec3 = ScreenToLWFPoint(vec2);
		// The converted point is added to the movie's current position, not assigned.
		pMovie.MoveTo(Utility.GetX(pMovie) + vec3.x, Utility.GetY(pMovie) + vec3.y);
	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public void Show()
	{
		// Names in ForciblyInvisibleLwf can be hidden but never shown.
		if (ForciblyInvisibleLwf.Contains (this.lwfName)) {
			return;
		}
		AddMovieLoadHandler("_root", delegate(Movie m)
		{
			m.SetVisible(true);
		}, false);
	}

	/// <summary>
	/// Hide this instance.
	/// </summary>
	public void Hide()
	{
		AddMovieLoadHandler("_root", delegate(Movie m)
		{
			m.SetVisible(false);
		}, false);
	}

	/// <summary>
	/// Sets the depth.
	/// </summary>
	/// <param name="pDepth">P depth.</param>
	public void SetDepth(int pDepth)
	{
		Vector3 position = gameObject.transform.position;
		// The depth replaces the world z; x and y are kept.
		position.z = (float)pDepth;
		gameObject.transform.position = position;
	}

	/// <summary>
	/// Sets the interactive.
	/// </summary>
	/// <param name="interactive">If set to <c>true</c> interactive.</param>
	public void SetInteractive (bool interactive)
	{
		// Applied only once loading has finished.
		AddLoadCallback (delegate(LWFObject o) {
			lwf.interactive = interactive;
		});
	}

	/// <summary>
	/// Clears the event.
	/// </summary>
	public void ClearEvent()
	{
		mEvents.Clear();
	}
}
