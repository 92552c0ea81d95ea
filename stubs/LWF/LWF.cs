// Stand-in for the LWF runtime: an LWF instance holding a tree of plain movies, its handlers and its clock.
using System;
using System.Collections.Generic;

namespace LWF
{
	public delegate Renderer ProgramObjectConstructor(ProgramObject programObject, int objId, int width, int height);

	public interface IRendererFactory
	{
	}

	/// <summary>Handlers by event name.</summary>
	internal class Handlers<T>
	{
		public readonly Dictionary<string, List<T>> byEvent = new Dictionary<string, List<T>>();

		public void Add(string ev, T h)
		{
			if (h == null) { return; }
			List<T> l;
			if (!byEvent.TryGetValue(ev, out l)) { byEvent[ev] = l = new List<T>(); }
			l.Add(h);
		}

		public T[] Get(string ev)
		{
			List<T> l;
			return byEvent.TryGetValue(ev, out l) ? l.ToArray() : new T[0];
		}
	}

	public class Property
	{
		public float m_scaleX = 1, m_scaleY = 1, m_translateX, m_translateY;

		public void Move(float x, float y) { m_translateX += x; m_translateY += y; }
		public void MoveTo(float x, float y) { m_translateX = x; m_translateY = y; }
		public void Scale(float x, float y) { m_scaleX *= x; m_scaleY *= y; }
		public void ScaleTo(float x, float y) { m_scaleX = x; m_scaleY = y; }
	}

	public class LWF
	{
		/// <summary>Every LWF not yet destroyed, oldest first.</summary>
		public static readonly List<LWF> instances = new List<LWF>();

		public Data data;
		public IRendererFactory rendererFactory;
		public Movie rootMovie;
		public Movie parent;
		public Property property = new Property();
		public float scaleByStage = 1;
		public int frameRate = 30;
		public bool interactive = true;
		public bool intercepted;
		public bool FreezeAllowed;
		public Button pressed, focus;
		public float pointX, pointY;
		public float width, height;
		private int mUnfrozenSteps = 1;
		private bool mDestroyed;

		internal readonly Dictionary<string, List<Action<Movie, Button>>> eventHandlers = new Dictionary<string, List<Action<Movie, Button>>>();
		internal readonly Dictionary<string, Handlers<Action<Movie>>> movieHandlers = new Dictionary<string, Handlers<Action<Movie>>>();
		internal readonly Dictionary<string, ProgramObjectConstructor> programObjectConstructors = new Dictionary<string, ProgramObjectConstructor>();
		internal readonly List<TweenLWF.Tween> tweens = new List<TweenLWF.Tween>();

		public LWF(Data lwfData, IRendererFactory factory)
		{
			data = lwfData;
			rendererFactory = factory;
			// The root movie post-loads at its first exec (Movie.Exec), as in the runtime.
			rootMovie = new Movie(this, null, "_root", null);
			instances.Add(this);
		}

		public string name { get { return data == null ? string.Empty : data.name; } }

		public Movie this[string instanceName] { get { return SearchMovieInstance(instanceName); } }

		public Movie SearchMovieInstance(string instanceName)
		{
			if (instanceName == "_root") { return rootMovie; }
			if (instanceName.StartsWith("_root.")) { return rootMovie[instanceName.Substring(6)]; }
			return rootMovie.SearchMovieInstance(instanceName, true);
		}

		/// <summary>Every movie of the tree, attached LWFs excluded.</summary>
		public List<Movie> Movies()
		{
			var list = new List<Movie>();
			rootMovie.Collect(list, null);
			return list;
		}

		public List<Button> Buttons()
		{
			var list = new List<Button>();
			rootMovie.Collect(null, list);
			return list;
		}

		public string attachName;
		public Action<LWF> detachHandler;

		/// <summary>Advances the clock, the tweens and the enter-frame handlers. An attached LWF is advanced by its parent.</summary>
		public void Exec(float tick = 0, Matrix matrix = null, ColorTransform colorTransform = null)
		{
			if (parent == null) { ExecAttached(tick); }
		}

		internal void ExecAttached(float tick)
		{
			if (mDestroyed) { return; }
			foreach (var t in tweens.ToArray()) { t.Step(tick * frameRate); }
			rootMovie.Exec(tick);
		}

		public void ForceExec(Matrix matrix = null, ColorTransform colorTransform = null) { Exec(0, matrix, colorTransform); }

		public void ForceExecWithoutProgress(Matrix matrix = null, ColorTransform colorTransform = null) { Exec(0, matrix, colorTransform); }

		public void Update(Matrix matrix = null, ColorTransform colorTransform = null) { rootMovie.Run("update"); }

		public void Render()
		{
			rootMovie.Run("render");
			rootMovie.Run("postRender");
		}

		public void Destroy()
		{
			if (mDestroyed) { return; }
			if (parent != null) { parent.RemoveAttachedLWF(this); }
			rootMovie.Unload();
			mDestroyed = true;
			instances.Remove(this);
		}

		public void SetFrameRate(int rate) { frameRate = rate; }

		// Freezing: once no tween runs and the steps asked for by Unfreeze are done, the last frame may be reused.
		public bool CanFreeze() { return FreezeAllowed && mUnfrozenSteps <= 0 && tweens.Count == 0; }

		public void StepFreeze() { if (mUnfrozenSteps > 0) { mUnfrozenSteps--; } }

		public void Unfreeze(int count = 1) { mUnfrozenSteps = Math.Max(count, 1); }

		/// <summary>
		/// The pointer moves: the shown button under it (by its hit area) that a touch would run handlers of gets the focus; the blank
		/// art gives no stacking order that would let another one cover it. The LWFs attached under shown movies lie over them: they
		/// get the same point (their hit areas are placed through the movies they are attached to), and a button of theirs that takes
		/// the focus takes it here too, so that this LWF's press and release reach it.
		/// </summary>
		public Button InputPoint(int x, int y)
		{
			pointX = x;
			pointY = y;
			focus = null;
			if (!interactive) { return null; }
			foreach (var b in Buttons()) { if (b.HasHandlers && b.parent.IsShown && b.CheckHit(x, y)) { focus = b; } }
			foreach (var m in Movies())
			{
				if (!m.IsShown) { continue; }
				foreach (var l in m.AttachedLWFs) { focus = l.InputPoint(x, y) ?? focus; }
			}
			return focus;
		}

		public Button InputPress() { if (focus != null) { pressed = focus; focus.Run("press"); } return pressed; }

		public void InputRelease()
		{
			Button b = pressed;
			pressed = null;
			if (b != null) { b.Run("release"); }
		}

		public void ClearFocus(Button button) { if (focus == button) { focus = null; } }

		public void ClearPressed(Button button) { if (pressed == button) { pressed = null; } }

		public int SearchProgramObjectId(string programObjectName)
		{
			if (data == null) { return -1; }
			for (int i = 0; i < data.programObjects.Length; i++)
			{
				if (data.strings[data.programObjects[i].stringId] == programObjectName) { return i; }
			}
			return -1;
		}

		public void SetProgramObjectConstructor(string programObjectName, ProgramObjectConstructor programObjectConstructor)
		{
			programObjectConstructors[programObjectName] = programObjectConstructor;
		}

		// LWF level events: the handlers a timeline event (fscommand) runs.
		public void AddEventHandler(string eventName, Action<Movie, Button> eventHandler)
		{
			List<Action<Movie, Button>> l;
			if (!eventHandlers.TryGetValue(eventName, out l)) { eventHandlers[eventName] = l = new List<Action<Movie, Button>>(); }
			l.Add(eventHandler);
		}

		public void SetEH(string eventName, Action<Movie, Button> eventHandler)
		{
			eventHandlers.Remove(eventName);
			AddEventHandler(eventName, eventHandler);
		}

		public void ClearEH(string eventName) { eventHandlers.Remove(eventName); }

		/// <summary>What the timeline does on an event: runs the LWF handlers, then the movie handlers of that name.</summary>
		public void DispatchEvent(string eventName, Movie movie = null, Button button = null)
		{
			List<Action<Movie, Button>> l;
			if (eventHandlers.TryGetValue(eventName, out l))
			{
				object[] saved = Movie.args;
				Movie.args = new object[] { eventName };
				try { foreach (var h in l.ToArray()) { h(movie ?? rootMovie, button); } }
				finally { Movie.args = saved; }
			}
			foreach (var m in Movies())
			{
				if (m.HasEH(eventName)) { m.DispatchE(eventName); }
			}
		}

		public void AddMovieEventHandler(string instanceName, Action<Movie> load = null, Action<Movie> postLoad = null,
			Action<Movie> unload = null, Action<Movie> enterFrame = null, Action<Movie> update = null, Action<Movie> render = null,
			Action<Movie> postRender = null)
		{
			Handlers<Action<Movie>> h;
			if (!movieHandlers.TryGetValue(instanceName, out h)) { movieHandlers[instanceName] = h = new Handlers<Action<Movie>>(); }
			h.Add("load", load); h.Add("postLoad", postLoad); h.Add("unload", unload);
			h.Add("enterFrame", enterFrame); h.Add("update", update); h.Add("render", render); h.Add("postRender", postRender);
			// The timeline has an instance of that name: made now if not yet there (its load handlers run as it loads),
			// else the movies already there get their load handlers at once.
			List<Movie> existing = Movies().FindAll(m => m.name == instanceName);
			if (existing.Count == 0) { SearchMovieInstance(instanceName); }
			foreach (var m in existing)
			{
				if (load != null) { load(m); }
				if (postLoad != null) { postLoad(m); }
			}
		}

		public void SetMovieEventHandler(string instanceName, Action<Movie> load = null, Action<Movie> postLoad = null,
			Action<Movie> unload = null, Action<Movie> enterFrame = null, Action<Movie> update = null, Action<Movie> render = null)
		{
			movieHandlers.Remove(instanceName);
			AddMovieEventHandler(instanceName, load, postLoad, unload, enterFrame, update, render);
		}
	}
}
