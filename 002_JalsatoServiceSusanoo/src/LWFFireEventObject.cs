using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using LWF;

/// <summary>
/// Game layer over LWFTypeScriptCompatibleObject. An event of the LWF (timeline or button) whose
/// name is a handler of the subclass, a method taking one object, or that the LWF's data declares,
/// goes through FireEvent, which calls that handler if there is one. Views driven by Interaction
/// advance with ExecLWF and draw with RenderLWF.
/// </summary>
public class LWFFireEventObject : LWFTypeScriptCompatibleObject
{
	private HashSet<string> mBoundEvents = new HashSet<string>();

	public override void OnLoad()
	{
		base.OnLoad();
		bindEventHandler();
	}

	/// <summary>
	/// Registers every handler of the subclass with the LWF under its method name, and every event
	/// the LWF's data declares (events the timeline raises, which the views read from their queue).
	/// Overrides of framework methods are not handlers. Each name is bound once, however often this
	/// is called.
	/// </summary>
	protected void bindEventHandler()
	{
		if (lwf == null) {
			return;
		}
		foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
			if (isHandler(method)) {
				bindEvent(method.Name);
			}
		}
		foreach (LWF.Format.Event ev in lwf.data.events) {
			bindEvent(lwf.data.strings[ev.stringId]);
		}
	}

	private void bindEvent(string eventName)
	{
		if (!mBoundEvents.Add(eventName)) {
			return;
		}
		lwf.AddEventHandler(eventName, (movie, button) => {
			FireEvent(eventName, movie);
		});
	}

	private static bool isHandler(MethodInfo method)
	{
		if (method.ReturnType != typeof(void) || !typeof(LWFFireEventObject).IsAssignableFrom(method.DeclaringType)) {
			return false;
		}
		if (method.DeclaringType == typeof(LWFFireEventObject) || method.DeclaringType == typeof(LwfIntegration)) {
			return false;
		}
		if (method.GetBaseDefinition().DeclaringType != method.DeclaringType) {
			return false;
		}
		ParameterInfo[] parameters = method.GetParameters();
		return parameters.Length == 1 && parameters[0].ParameterType == typeof(object);
	}

	/// <summary>
	/// Calls the handler named pEventName with pData; an event without a handler does nothing here.
	/// </summary>
	public virtual void FireEvent(string pEventName, object pData, params object[] pParams)
	{
		MethodInfo method = GetType().GetMethod(pEventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[] { typeof(object) }, null);
		if (method != null && isHandler(method)) {
			method.Invoke(this, new object[] { pData });
		}
	}

	/// <summary>
	/// One step of the movie with this frame's pointer, in the coordinates of this object
	/// (int.MinValue: no pointer).
	/// </summary>
	public virtual void ExecLWF(float tick, int pointX = int.MinValue, int pointY = int.MinValue, bool press = false, bool release = false)
	{
		if (lwf == null) {
			return;
		}
		UpdateLWF(tick, pointX, pointY, press, release);
	}

	public void RenderLWF()
	{
		if (lwf == null) {
			return;
		}
		lwf.Render();
	}

	/// <summary>
	/// A screen point (y from the top) in the coordinates ExecLWF takes.
	/// </summary>
	public Vector3 ScreenToLWFPoint(Vector3 pScreenPoint)
	{
		Camera cam = mCamera != null ? mCamera : Camera.main;
		Vector3 world = cam.ScreenToWorldPoint(new Vector3(pScreenPoint.x, Screen.height - pScreenPoint.y, 0f));
		Vector3 local = gameObject.transform.worldToLocalMatrix.MultiplyPoint(world);
		return new Vector3(local.x, -local.y, 0f);
	}

	/// <summary>
	/// Clean-up before the view's game object is destroyed (ViewEngine destroys it right after);
	/// the base holds nothing of its own.
	/// </summary>
	public virtual void Destroy()
	{
	}
}
