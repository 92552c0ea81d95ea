// Stand-in for the LWF renderer's input and timeline, for the Unity player stand-in and the tests: press a button, fire an event.
using System.Collections.Generic;
using System.Linq;

namespace LWF.Host
{
	public static class LwfHost
	{
		/// <summary>Names of the live LWFs (data name, without ".lwf"), oldest first; not those the program detached, nor those attached into them.</summary>
		public static List<string> Names()
		{
			return LWF.instances.Where(Listed).Select(l => l.name).ToList();
		}

		// A detached LWF keeps its attach name with no parent.
		static bool Listed(LWF l)
		{
			while (l.parent != null) { l = l.parent.lwf; }
			return l.attachName == null;
		}

		/// <summary>The newest listed LWF of that name (also accepted: the name with ".lwf", or its LWFObject's lwfName).</summary>
		public static LWF Find(string lwfName)
		{
			string bare = lwfName.EndsWith(".lwf") ? lwfName.Substring(0, lwfName.Length - 4) : lwfName;
			for (int i = LWF.instances.Count - 1; i >= 0; i--)
			{
				if (LWF.instances[i].name == bare && Listed(LWF.instances[i])) { return LWF.instances[i]; }
			}
			return null;
		}

		/// <summary>Whether that LWF's root movie is shown (visible, and so are the movies it is attached to).</summary>
		public static bool Shown(string lwfName)
		{
			LWF l = Find(lwfName);
			return l != null && l.rootMovie.IsShown;
		}

		/// <summary>Full names ("_root.a.btn") of the shown buttons of that LWF that have handlers a touch would run, or a hit area from the art.</summary>
		public static List<string> Buttons(string lwfName)
		{
			LWF l = Find(lwfName);
			if (l == null) { return new List<string>(); }
			return l.Buttons().Where(b => (b.HasHandlers || b.mSized) && b.parent.IsShown).Select(b => b.GetFullName()).Distinct().ToList();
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
			Button b = l == null ? null : ShownButton(l, buttonName);
			if (b == null) { return false; }
			b.Press();
			return true;
		}

		static Button ShownButton(LWF l, string name)
		{
			var shown = l.Buttons().Where(k => k.HasHandlers && k.parent.IsShown).ToList();
			return shown.FirstOrDefault(k => k.GetFullName() == name) ?? shown.FirstOrDefault(k => k.name == name);
		}

		/// <summary>Texts the program set (Movie.SetText) on the shown movies of that LWF: the movie's full name, the text's name, the text (empty ones left out).</summary>
		public static List<(string movie, string name, string text)> Texts(string lwfName)
		{
			LWF l = Find(lwfName);
			var texts = new List<(string movie, string name, string text)>();
			if (l == null) { return texts; }
			foreach (var m in l.Movies().Where(k => k.IsShown))
			{
				foreach (var t in m.Texts) { if (!string.IsNullOrEmpty(t.Value)) { texts.Add((m.GetFullName(), t.Key, t.Value)); } }
			}
			return texts;
		}

		/// <summary>
		/// The screen point (Unity's pixels, y up) a touch must use to reach a shown button of that LWF (full or instance name, as Press
		/// takes it; a button without handlers, such as a list row's, by full name) in the middle of its hit area, or else a movie of it
		/// (full name) at its origin. Null when there is neither, or no view
		/// under the LWF camera holds the LWF.
		/// </summary>
		public static UnityEngine.Vector2? ScreenPoint(string lwfName, string name)
		{
			LWF l = Find(lwfName);
			if (l == null) { return null; }
			Button b = ShownButton(l, name) ?? l.Buttons().FirstOrDefault(k => k.parent.IsShown && k.GetFullName() == name);
			if (b != null)
			{
				Point o = b.parent.LocalToGlobal(new Point(b.hitX, b.hitY));
				Point e = b.parent.LocalToGlobal(new Point(b.hitX + b.width, b.hitY + b.height));
				return ScreenPoint(l, Whole(o.x, e.x), Whole(o.y, e.y));
			}
			Movie m = l.Movies().FirstOrDefault(k => k.GetFullName() == name);
			if (m == null) { return null; }
			Point p = m.LocalToGlobal(new Point());
			return ScreenPoint(l, p.x, p.y);
		}

		/// <summary>
		/// The screen point (Unity's pixels, y up) at which a touch gives the LWF the pointer (floor(x), floor(y)) of its coordinates (an
		/// attached LWF shares those of the view that holds it): the inverse of what Interaction does (LWF camera's ScreenToWorldPoint,
		/// the view's transform, y flipped, truncated). Null when no view under the LWF camera holds the LWF.
		/// </summary>
		public static UnityEngine.Vector2? ScreenPoint(LWF l, float x, float y)
		{
			while (l.parent != null) { l = l.parent.lwf; }
			UnityEngine.GameObject camera = UnityEngine.GameObject.Find("LWFCamera");
			LWFObject view;
			if (camera == null || !LWFObject.lwfObjects.TryGetValue(l, out view) || view == null || view.transform.parent != camera.transform) { return null; }
			// Interaction truncates towards 0: aim at the middle of the unit that truncates to the whole number.
			System.Func<float, float> middle = n => n >= 0 ? n + 0.5f : n - 0.5f;
			var local = new UnityEngine.Vector3(middle((float)System.Math.Floor(x)), -middle((float)System.Math.Floor(y)), 0);
			UnityEngine.Vector3 s = camera.camera.WorldToScreenPoint(view.transform.TransformPoint(local));
			return new UnityEngine.Vector2(s.x, s.y);
		}

		// The whole number in [a, b) (either order) nearest its middle, as a hit test of whole numbers takes it.
		static float Whole(float a, float b)
		{
			float n = (float)System.Math.Floor((a + b) / 2);
			return n < System.Math.Min(a, b) ? n + 1 : n;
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
