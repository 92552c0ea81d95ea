/*
 * Builds the controller object behind a UI LWF, and scales the UI to a virtual screen size. After
 * load, OnPostLoad keeps the creation callback and scales the root. Each Update then registers
 * effect renderers for new program object names. It creates the controller once the root movie
 * exists, and after that frames are executed. The controller's class and its event list are both
 * found by reflection from the LWF name.
 */
using LWF.Format;
using LWF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Ui;

public class LwfUI : LwfIntegration
{
	static string controllerPackage = "Jalsato.Service.Susanoo.Ui";
	
	private const float ASPECT_RATIO_IPHONE4 = 640f / 960f;
	private static int IPHONE_HEIGHT = 640;
	private static int IPAD_HEIGHT = 1536;
	
	private static Dictionary<string, List<string>> uiEvents;
	
	/// <summary>
	/// Example: "shop" gives "Jalsato.Service.Susanoo.Ui.Shop". An empty name throws.
	/// </summary>
	public static string Name2ClassName (string name)
	{
		var cs = name.ToCharArray();
		cs[0] = Char.ToUpper(cs[0]);
		return controllerPackage + "." + new string (cs);
	}

	/// <summary>
	/// Caches, per class name, the string values of the public fields of "&lt;ClassName&gt;Event".
	/// If the type is not found, an empty list is cached, so the lookup is never retried.
	/// </summary>
	public static List<string> Events(string lwfWrapperName)
	{
		var className = Name2ClassName(lwfWrapperName) + "Event";
		if (uiEvents == null) {
			uiEvents = new Dictionary<string, List<string>>();
		}
		List<string> events;
		if (!uiEvents.TryGetValue(className, out events)) {
			events = new List<string>();
			uiEvents[className] = events;
			
			var type = Type.GetType(className);
			if (type != null) {
				var fields = type.GetFields();
				foreach (var field in fields) {
					var val = field.GetValue(null);
					if (val is string) {
						events.Add(val as string);
					}
				}
			}
		}
		return events;
	}
	
	public T GetController<T> ()
	{
		return (T)controller;
	}

	public override void OnPostLoad (object obj) 
	{
		// A creation callback of any other type becomes null here, so CreateController then calls
		// nothing.
		onCreate = obj as Action<object>;
		LWFTypeScriptCompatibleObject.FitToTSCordinates (this);
		
		int width, height;
		bool isTablet;
		GetScreenVirtualSize (out width, out height, out isTablet);
		// Example: a 1024x768 screen counts as a tablet, with virtual height 1536, so the scale is
		// 768/1536 = 0.5.
		var scale = (float)Screen.height / (float)height;
		lwf.property.Scale (scale, scale);
	}
	
	public override void ExecLWF (float tick, int pointX = -2147483648, int pointY = -2147483648, bool press = false, bool release = false)
	{
		// Frames run only after Update has created the controller.
		if (controller != null) {
			base.ExecLWF(tick, pointX, pointY, press, release);
		}
	}

	public override void Update()
	{
		CreateAttachedGameObjects();
		// ForceExec runs the root once before the controller's constructor receives the root
		// movie.
		if (controller == null && lwf != null && lwf.rootMovie != null) {
			lwf.ForceExec(null, null);
			CreateController();
		}

		if (AnimalMain.Instance != null && AnimalMain.Instance.UserData != null && ViewEngine.GetInstance().IsPrepared("Ui")) {
			if (AnimalMain.Instance.UserData.IsShielded()) {
				UpdateShieldTime();
			} else if (isShieldBeingRefreshed) {
				isShieldBeingRefreshed = false;
				ViewEngine.GetInstance().GetUIController<Jalsato.Service.Susanoo.Ui.Ui>("Ui").UpdateShieldTime(0);
			}
		}
		base.Update();
	}
	
	private int prevShieldRemainingTime;
	private int currentShieldRemainingTime;
	private bool isShieldBeingRefreshed;
	private void UpdateShieldTime()
	{	
		isShieldBeingRefreshed = true;
		
		currentShieldRemainingTime = AnimalMain.Instance.UserData.GetShieldRemainingTime();
        // The UI is updated only when the remaining time has dropped since the last frame.
        if (currentShieldRemainingTime < prevShieldRemainingTime) {
			ViewEngine.GetInstance().GetUIController<Jalsato.Service.Susanoo.Ui.Ui>("Ui").UpdateShieldTime(currentShieldRemainingTime);
        }
        prevShieldRemainingTime = currentShieldRemainingTime;
	}
	
	protected void CreateAttachedGameObjects ()
	{
		if ((lwf == null) || (lwf.rootMovie == null)) {
			return;
		}
		// Every program object name gets one renderer constructor. The set is shared with child
		// LWFs, so a name already seen here is skipped for any child.
		foreach (var item in lwf.data.programObjects)
		{
			string name = lwf.data.strings[item.stringId].Clone() as string;
			if(createEffectNames == null) {
				createEffectNames = new HashSet<string>();
			}
			if (createEffectNames.Contains(name)) {
				continue;
			}

			createEffectNames.Add(name);
			this.SetProgramObjectConstructor(name, (LWF.ProgramObject programObject, int objId, int width, int height) => {
				return new LwfUIEffect.Renderer(this, mArchivePath, name, null);
			});
		}

		foreach (var item in GetComponentsInChildren<LWFTypeScriptCompatibleObject>()) {
			var child = item as LWFTypeScriptCompatibleObject;
			if (child.lwf == null || child.lwf.rootMovie == null) {
				continue;
			}
			foreach (var program in child.lwf.data.programObjects) {
				string name = child.lwf.data.strings[program.stringId].Clone() as string;
				if(createEffectNames == null) {
					createEffectNames = new HashSet<string>();
				}
				if (createEffectNames.Contains(name)) {
					continue;
				}
				createEffectNames.Add(name);
				
				this.SetProgramObjectConstructor(name, child.lwf, (programObject, objId, width, height) => {
					return new LwfUIEffect.Renderer(child, child.mArchivePath, name, child.lwf);
				});
			}
		}
	}
	
	private HashSet<string> createEffectNames;
	
	protected object controller;
	
	protected Action<object> onCreate;
	
	
	protected void CreateController ()
	{
		// For example, "shop.lwf" gives "shop", which is used for both the event type and the
		// controller type.
		var lwfWrapperName = lwf.name.Split(new char[] { '.' })[0];
		
		RegisterEvents(lwfWrapperName);
		
		int width, height;
		bool isTablet;
		GetScreenVirtualSize (out width, out height, out isTablet);
		// The controller class must have a constructor taking (Movie, int, int, bool).
		controller = Activator.CreateInstance(Type.GetType(Name2ClassName(lwfWrapperName)), new object[] { lwf.rootMovie, width, height, isTablet});

		if (onCreate != null) {
			onCreate(controller);
		}
	}

	public static void GetScreenVirtualSize (out int width, out int height, out bool isTablet)
	{
		float aspectRatio = (float)Screen.height / (float)Screen.width;
		// The aspect is height over width. Anything more than 0.001 above 640/960 counts as a
		// tablet. Example: 2048x1536 gives 0.75, so the height is 1536 and the width is 1536/0.75
		// = 2048.
		if (aspectRatio - ASPECT_RATIO_IPHONE4 > 0.001f) {
			height = IPAD_HEIGHT;
			isTablet = true;
		} else {
			height = IPHONE_HEIGHT;
			isTablet = false;
		}
		width = (int)(height / aspectRatio);
	}
	
	public void RegisterEvents(string lwfWrapperName)
	{
		var events = Events(lwfWrapperName);
		foreach (var eventName in events) {
			var evName = (string)eventName.Clone();
			// Each handler keeps its own event name and forwards it to FireEvent with the root
			// movie as data.
			lwf.rootMovie.AddEH(evName, () => {
				this.FireEvent (evName, lwf.rootMovie);
			});
		}
	}

	public void RemoveEvents(string lwfWrapperName)
	{
		var events = Events(lwfWrapperName);
		foreach (var eventName in events) {
			lwf.rootMovie.ClearEH(eventName);
		}
	}
}
