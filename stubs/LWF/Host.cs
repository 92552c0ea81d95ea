// Stand-in for the LWF renderer's input and timeline, for the Unity player stand-in and the tests: press a button, fire an event.
using System.Collections.Generic;
using System.Linq;

namespace LWF.Host
{
	public static class LwfHost
	{
		/// <summary>Names of the live LWFs (data name, without ".lwf"), oldest first.</summary>
		public static List<string> Names()
		{
			return LWF.instances.Select(l => l.name).ToList();
		}

		/// <summary>The newest live LWF of that name (also accepted: the name with ".lwf", or its LWFObject's lwfName).</summary>
		public static LWF Find(string lwfName)
		{
			string bare = lwfName.EndsWith(".lwf") ? lwfName.Substring(0, lwfName.Length - 4) : lwfName;
			for (int i = LWF.instances.Count - 1; i >= 0; i--)
			{
				if (LWF.instances[i].name == bare) { return LWF.instances[i]; }
			}
			return null;
		}

		/// <summary>Whether that LWF's root movie is shown (visible, and so are the movies it is attached to).</summary>
		public static bool Shown(string lwfName)
		{
			LWF l = Find(lwfName);
			return l != null && l.rootMovie.IsShown;
		}

		/// <summary>Full names ("_root.a.btn") of the shown buttons of that LWF that have handlers a touch would run.</summary>
		public static List<string> Buttons(string lwfName)
		{
			LWF l = Find(lwfName);
			if (l == null) { return new List<string>(); }
			return l.Buttons().Where(b => b.HasHandlers && b.parent.IsShown).Select(b => b.GetFullName()).Distinct().ToList();
		}

		/// <summary>Event names registered on that LWF: its own handlers and those of its movies (enter-frame and life-cycle names excluded).</summary>
		public static List<string> Events(string lwfName)
		{
			LWF l = Find(lwfName);
			var names = new List<string>();
			if (l == null) { return names; }
			foreach (var kv in l.eventHandlers) { if (kv.Value.Count > 0) { names.Add(kv.Key); } }
			foreach (var m in l.Movies()) { names.AddRange(m.EventNames); }
			var lifeCycle = new[] { LwfEvent.LOAD, LwfEvent.POST_LOAD, LwfEvent.UN_LOAD, LwfEvent.ENTER_FRAME, "update", "render", "postRender" };
			return names.Where(n => !lifeCycle.Contains(n)).Distinct().ToList();
		}

		/// <summary>Movies of that LWF sent to a label by GotoAndPlay/GotoAndStop: full name and label.</summary>
		public static List<KeyValuePair<string, string>> Labels(string lwfName)
		{
			LWF l = Find(lwfName);
			if (l == null) { return new List<KeyValuePair<string, string>>(); }
			return l.Movies().Where(m => m.currentLabel != null)
				.Select(m => new KeyValuePair<string, string>(m.GetFullName(), m.currentLabel)).ToList();
		}

		/// <summary>A touch on a shown button (full or instance name): its rollOver, press, release and rollOut handlers run. False when no such button has handlers.</summary>
		public static bool Press(string lwfName, string buttonName)
		{
			LWF l = Find(lwfName);
			if (l == null) { return false; }
			var shown = l.Buttons().Where(k => k.HasHandlers && k.parent.IsShown).ToList();
			Button b = shown.FirstOrDefault(k => k.GetFullName() == buttonName) ?? shown.FirstOrDefault(k => k.name == buttonName);
			if (b == null) { return false; }
			b.Press();
			return true;
		}

		/// <summary>What the timeline does on an event or on reaching a label: runs the LWF's handlers and its movies' handlers of that name. False when none was registered.</summary>
		public static bool Fire(string lwfName, string eventName)
		{
			LWF l = Find(lwfName);
			if (l == null || !Events(lwfName).Contains(eventName)) { return false; }
			l.DispatchEvent(eventName);
			return true;
		}
	}
}
