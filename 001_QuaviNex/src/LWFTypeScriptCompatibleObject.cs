using UnityEngine;
using LWF;
using LWF.Format;
using LWF.UnityRenderer;

/// <summary>
/// onCreate DOES NOT get called when this game object is inactive, you need to call Update when it becomes available,
/// This is because Load performs actions that need MonoBehaviours to be active.
/// </summary>
public class LWFTypeScriptCompatibleObject : LWFCachedObject
{
	public void Init(string path, System.Action<LWF.LWF> onCreateCallback, float zOffset = 0, float zRate = 1,
					int renderQueueOffset = 0, Camera camera = null,
					bool autoUpdate = false,
					System.Func<Data, bool> lwfDataCallback = null,
					System.Action<LWFObject> lwfLoadCallback = null)
	{
		onCreate = onCreateCallback;
		Init(path, zOffset, zRate, renderQueueOffset, camera, autoUpdate, lwfDataCallback, lwfLoadCallback);
	}

	/// <summary>
	/// Resets scale and position, then moves the object to the top-left of the screen.
	/// </summary>
	public static void FitToTSCordinates(LWFObject o) {
		o.lwf.scaleByStage = 1;
		o.lwf.property.MoveTo(0,0);

		o.gameObject.transform.localPosition = new Vector3 (-Screen.width / 2, Screen.height / 2);
		o.gameObject.transform.localRotation = Quaternion.identity;
		o.gameObject.transform.localScale = Vector3.one;
	}

    protected System.Action<LWF.LWF> onCreate;
	protected bool created = false;

	/// <summary>
	/// Setup runs once, on the first Update after loading has produced a root movie. The callback
	/// is cleared so it is never invoked twice.
	/// </summary>
	public override void Update() {
		if (!created && lwf != null && lwf.rootMovie != null) {
			created = true;
			FitToTSCordinates (this);
			// Executes the movie once before the callback, so the callback sees an initialised
			// state.
			lwf.ForceExec (null,null);
			if (onCreate != null) {
				onCreate (lwf);
			}
			onCreate = null;
		}

		base.Update ();
	}
}
