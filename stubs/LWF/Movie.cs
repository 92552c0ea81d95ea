// Stand-in for the LWF runtime: movies and buttons as plain objects; timeline children appear on demand by name, placed and sized by the placeholder art (Data).
using System;
using System.Collections.Generic;
using System.Linq;

namespace LWF
{
	public class Object
	{
		public LWF lwf;
		public Movie parent;
		public string name;
		protected bool unloaded;
		/// <summary>The handlers added by AddEH, by event name: a movie's events and a button's touch events.</summary>
		protected readonly Dictionary<string, List<Action>> mEH = new Dictionary<string, List<Action>>();

		public string GetFullName()
		{
			if (parent == null) { return lwf != null && lwf.parent != null ? lwf.parent.GetFullName() + "." + lwf.attachName : name; }
			return parent.GetFullName() + "." + name;
		}

		public void AddEH(string type, Action handler)
		{
			List<Action> l;
			if (!mEH.TryGetValue(type, out l)) { mEH[type] = l = new List<Action>(); }
			l.Add(handler);
		}

		public void RemoveEH(string type, Action handler)
		{
			List<Action> l;
			if (mEH.TryGetValue(type, out l)) { l.Remove(handler); }
		}

		public void ClearEH(string type) { mEH.Remove(type); }
	}

	public class Movie : Object
	{
		/// <summary>The arguments of the event being dispatched: [0] is its name, then the data attached to it.</summary>
		public static object[] args;

		public float x, y, scaleX = 1, scaleY = 1, alpha = 1;
		public int depth;
		public bool postLoaded;
		public string linkageName;
		public string currentLabel;
		public bool playing = true;
		public ColorTransform colorTransform = new ColorTransform();
		private bool mVisible = true;
		private int mCurrentFrame = 1;
		private readonly Dictionary<string, int> mLabels = new Dictionary<string, int>();
		private readonly Dictionary<string, Movie> mChildren = new Dictionary<string, Movie>();
		private readonly Dictionary<string, Button> mButtons = new Dictionary<string, Button>();
		private readonly Dictionary<string, Movie> mAttached = new Dictionary<string, Movie>();
		private readonly Dictionary<string, LWF> mAttachedLWFs = new Dictionary<string, LWF>();
		private readonly Dictionary<string, string> mTexts = new Dictionary<string, string>();
		private readonly Handlers<Action<Movie>> mCallbacks = new Handlers<Action<Movie>>();
		private readonly List<Action> mPending = new List<Action>();
		internal bool mIsAttachTarget;

		public Movie(LWF lwf, Movie parent, string name, string linkageName)
		{
			this.lwf = lwf;
			this.parent = parent;
			this.name = name;
			this.linkageName = linkageName;
		}

		public bool Visible { get { return mVisible; } set { mVisible = value; } }
		public bool visible { get { return mVisible; } set { mVisible = value; } }
		public void SetVisible(bool visible) { mVisible = visible; }
		public int currentFrame { get { return mCurrentFrame; } }
		public Matrix matrix { get { return new Matrix(scaleX, scaleY, x, y); } }
		public bool isUnloaded { get { return unloaded; } }

		/// <summary>Visible with every parent movie, up through the LWFs it is attached to.</summary>
		public bool IsShown
		{
			get
			{
				for (Movie m = this; m != null; m = m.parent ?? m.lwf.parent) { if (!m.mVisible || m.unloaded) { return false; } }
				return true;
			}
		}

		public float GetX() { return x; }
		public float GetY() { return y; }
		public void MoveTo(float vx, float vy) { x = vx; y = vy; }
		public void ScaleTo(float vx, float vy) { scaleX = vx; scaleY = vy; }
		public void SetAlpha(float v) { alpha = v; }
		public void SetColorTransform(ColorTransform c) { colorTransform = c; }

		// Frames and labels: a blank movie keeps what it was told.
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		public void GotoAndStop(int frameNo) { mCurrentFrame = frameNo; currentLabel = null; playing = false; }
		public void GotoAndStop(string label) { mCurrentFrame = LabelFrame(label); currentLabel = label; playing = false; }
		public void GotoAndPlay(int frameNo) { mCurrentFrame = frameNo; currentLabel = null; playing = true; }
		public void GotoAndPlay(string label) { mCurrentFrame = LabelFrame(label); currentLabel = label; playing = true; }

		private int LabelFrame(string label)
		{
			int f;
			if (!mLabels.TryGetValue(label, out f)) { mLabels[label] = f = mLabels.Count + 2; }
			return f;
		}

		public void SetText(string textName, string text) { mTexts[textName] = text; }
		internal IEnumerable<KeyValuePair<string, string>> Texts { get { return mTexts; } }
		public string GetText(string textName) { string t; return mTexts.TryGetValue(textName, out t) ? t : string.Empty; }

		/// <summary>Measures the text as the renderer would on its next pass (20 px a character, 24 px a line).</summary>
		public void RequestTextDimensions(string textName, Action<Movie, string, float, float> callback)
		{
			mPending.Add(() => {
				string[] lines = GetText(textName).Split('\n');
				int max = 0;
				foreach (var l in lines) { max = Math.Max(max, l.Length); }
				callback(this, textName, max * 20f, lines.Length * 24f);
			});
		}

		// Children, found by name or dotted path; a timeline child is made on first use. A movie the program
		// attaches to is a container: there the indexer answers only what is in it, as the callers' checks expect.
		public Movie this[string instanceName] { get { return Child(instanceName, false); } }

		private enum Make { No, Timeline, Always }

		private Movie Child(string path, bool always) { return Child(path, always ? Make.Always : Make.Timeline); }

		private Movie Child(string path, Make make)
		{
			Movie m;
			LWF l;
			if (mAttached.TryGetValue(path, out m)) { return m; }
			if (mAttachedLWFs.TryGetValue(path, out l)) { return l.rootMovie; }
			if (mChildren.TryGetValue(path, out m)) { return m; }
			int dot = path.IndexOf('.');
			if (dot > 0)
			{
				Movie head = Child(path.Substring(0, dot), make);
				return head == null ? null : head.Child(path.Substring(dot + 1), make);
			}
			if (make == Make.No || (make == Make.Timeline && mIsAttachTarget)) { return null; }
			m = new Movie(lwf, this, path, null);
			mChildren[path] = m;
			lwf.data.Place(m);
			m.Loaded();
			return m;
		}

		public Movie SearchMovieInstance(string instanceName, bool recursive = true)
		{
			if (recursive && instanceName.IndexOf('.') < 0)
			{
				Movie found = Find(instanceName);
				if (found != null) { return found; }
			}
			return Child(instanceName, true);
		}

		// Breadth first, so the shallowest movie or button of that name wins.
		private Movie Find(string instanceName)
		{
			Movie found = null;
			Walk(m => (found = m.Child(instanceName, Make.No)) != null);
			return found;
		}

		private void Walk(Func<Movie, bool> stop)
		{
			var queue = new Queue<Movie>();
			queue.Enqueue(this);
			while (queue.Count > 0)
			{
				Movie m = queue.Dequeue();
				if (stop(m)) { return; }
				foreach (var k in m.mChildren.Values) { queue.Enqueue(k); }
				foreach (var k in m.mAttached.Values) { queue.Enqueue(k); }
			}
		}

		public Button SearchButtonInstance(string instanceName, bool recursive = true)
		{
			int dot = instanceName.LastIndexOf('.');
			if (dot > 0) { return Child(instanceName.Substring(0, dot), true).SearchButtonInstance(instanceName.Substring(dot + 1), false); }
			Button b = null;
			if (recursive) { Walk(m => m.mButtons.TryGetValue(instanceName, out b)); }
			else { mButtons.TryGetValue(instanceName, out b); }
			if (b != null) { return b; }
			b = new Button(lwf, this, instanceName);
			mButtons[instanceName] = b;
			lwf.data.Size(b);
			b.Run("load");
			return b;
		}

		internal void Collect(List<Movie> movies, List<Button> buttons)
		{
			if (movies != null) { movies.Add(this); }
			if (buttons != null) { buttons.AddRange(mButtons.Values); }
			foreach (var m in mChildren.Values) { m.Collect(movies, buttons); }
			// Attached movies stack by depth, as the runtime draws them: the later in the list lies over the earlier.
			foreach (var m in mAttached.Values.OrderBy(a => a.depth)) { m.Collect(movies, buttons); }
		}

		// Attachments made by the program. The callbacks follow the runtime's order (load, post-load, unload,
		// enter-frame, update, render, post-render): the first two run at once, in the attach, the callers rely on it.
		public Movie AttachMovie(string linkageName, string attachName, int depth = -1, bool approach = false,
			Action<Movie> onAttachCallBack = null, Action<Movie> onEnterFrameCallBack = null, Action<Movie> onUnloadCallBack = null,
			Action<Movie> onUpdateCallBack = null, Action<Movie> onInitializeCallBack = null, Action<Movie> onRenderCallBack = null,
			Action<Movie> onPostRenderCallBack = null)
		{
			DetachMovie(attachName);
			mIsAttachTarget = true;
			var m = new Movie(lwf, this, attachName, linkageName);
			m.depth = depth >= 0 ? depth : mAttached.Count == 0 ? 0 : mAttached.Values.Max(a => a.depth) + 1;
			mAttached[attachName] = m;
			lwf.data.Place(m);
			m.mCallbacks.Add("load", onAttachCallBack);
			m.mCallbacks.Add("postLoad", onEnterFrameCallBack);
			m.mCallbacks.Add("unload", onUnloadCallBack);
			m.mCallbacks.Add("enterFrame", onUpdateCallBack);
			m.mCallbacks.Add("update", onInitializeCallBack);
			m.mCallbacks.Add("render", onRenderCallBack);
			m.mCallbacks.Add("postRender", onPostRenderCallBack);
			m.Loaded();
			return m;
		}

		public Movie AttachMovie(string linkageName, string attachName, Action<Movie> onAttachCallBack, Action<Movie> onEnterFrameCallBack)
		{
			return AttachMovie(linkageName, attachName, -1, false, onAttachCallBack, onEnterFrameCallBack);
		}

		public Movie AttachEmptyMovie(string attachName, int depth = -1, bool approach = false)
		{
			return AttachMovie(null, attachName, depth, approach);
		}

		public Movie GetAttachedMovie(string attachName)
		{
			Movie m;
			return mAttached.TryGetValue(attachName, out m) ? m : null;
		}

		public void DetachMovie(string attachName)
		{
			Movie m;
			if (!mAttached.TryGetValue(attachName, out m)) { return; }
			mAttached.Remove(attachName);
			m.Unload();
		}

		public void DetachMovie(Movie movie)
		{
			if (movie != null && movie.parent == this) { DetachMovie(movie.name); }
		}

		public void AttachLWFObject(LWF child, string attachName, int depth = -1, bool reorder = false, Action<LWF> detachHandler = null)
		{
			DetachLWFObject(attachName);
			if (child.parent != null) { child.parent.RemoveAttachedLWF(child); }
			mIsAttachTarget = true;
			mAttachedLWFs[attachName] = child;
			child.parent = this;
			child.attachName = attachName;
			child.detachHandler = detachHandler;
		}

		internal IEnumerable<LWF> AttachedLWFs { get { return mAttachedLWFs.Values; } }

		public LWF SearchAttachedLWF(string attachName)
		{
			LWF l;
			return mAttachedLWFs.TryGetValue(attachName, out l) ? l : null;
		}

		public void DetachLWFObject(string attachName)
		{
			LWF l;
			if (!mAttachedLWFs.TryGetValue(attachName, out l)) { return; }
			mAttachedLWFs.Remove(attachName);
			l.parent = null;
			if (l.detachHandler != null) { l.detachHandler(l); }
		}

		public void DetachLWF(string attachName) { DetachLWFObject(attachName); }

		internal void RemoveAttachedLWF(LWF child)
		{
			LWF l;
			if (mAttachedLWFs.TryGetValue(child.attachName, out l) && l == child) { mAttachedLWFs.Remove(child.attachName); }
			child.parent = null;
		}

		public Point LocalToGlobal(Point point)
		{
			float px = point.x, py = point.y;
			for (Movie m = this; m != null; )
			{
				px = px * m.scaleX + m.x;
				py = py * m.scaleY + m.y;
				if (m.parent != null) { m = m.parent; continue; }
				px = px * m.lwf.property.m_scaleX + m.lwf.property.m_translateX;
				py = py * m.lwf.property.m_scaleY + m.lwf.property.m_translateY;
				m = m.lwf.parent;
			}
			return new Point(px, py);
		}

		// Events: AddEH (Object)/DispatchE and the life-cycle names of LwfEvent.
		public bool HasEH(string type) { List<Action> l; return mEH.TryGetValue(type, out l) && l.Count > 0; }

		public IEnumerable<string> EventNames { get { foreach (var kv in mEH) { if (kv.Value.Count > 0) { yield return kv.Key; } } } }

		/// <summary>
		/// Dispatches type with rest as its data: args = [type, rest...]. Without data (no rest, or
		/// only nulls, as ViewBase.DispatchE sends) args = [type], except inside the dispatch of the
		/// same event, whose args stay: a view forwarding an event (WindowBase) passes the data the
		/// screen attached on to the handlers of the next movie.
		/// </summary>
		public void DispatchE(string type, params object[] rest)
		{
			bool data = rest != null && Array.Exists(rest, o => o != null);
			if (!data && args != null && args.Length > 0 && type.Equals(args[0]))
			{
				DispatchE(args);
				return;
			}
			var a = new object[1 + (data ? rest.Length : 0)];
			a[0] = type;
			if (data) { Array.Copy(rest, 0, a, 1, rest.Length); }
			DispatchE(a);
		}

		public void DispatchE(object[] eventArgs)
		{
			List<Action> l;
			if (!mEH.TryGetValue((string)eventArgs[0], out l)) { return; }
			object[] saved = args;
			args = eventArgs;
			try { foreach (var h in l.ToArray()) { h(); } }
			finally { args = saved; }
		}

		// Runs the movie handlers of one life-cycle event: callbacks of the attach, the LWF's by name, AddEH.
		internal void Run(string ev, bool recurse = true)
		{
			if (unloaded) { return; }
			foreach (var h in mCallbacks.Get(ev)) { h(this); }
			Handlers<Action<Movie>> byName;
			if (lwf.movieHandlers.TryGetValue(name, out byName)) { foreach (var h in byName.Get(ev)) { h(this); } }
			if (ev != "load") { DispatchE(ev); }
			if (!recurse) { return; }
			foreach (var b in new List<Button>(mButtons.Values)) { b.Run(ev); }
			foreach (var m in new List<Movie>(mChildren.Values)) { m.Run(ev); }
			foreach (var m in new List<Movie>(mAttached.Values)) { m.Run(ev); }
		}

		internal void Loaded()
		{
			Run("load", false);
			postLoaded = true;
			Run("postLoad", false);
		}

		internal void Unload()
		{
			Run("unload", false);
			foreach (var m in new List<Movie>(mChildren.Values)) { m.Unload(); }
			foreach (var m in new List<Movie>(mAttached.Values)) { m.Unload(); }
			foreach (var k in new List<string>(mAttachedLWFs.Keys)) { DetachLWFObject(k); }
			unloaded = true;
		}

		internal void Exec(float tick)
		{
			if (unloaded) { return; }
			if (mPending.Count > 0)
			{
				var p = mPending.ToArray();
				mPending.Clear();
				foreach (var a in p) { a(); }
			}
			Run("enterFrame", false);
			foreach (var b in new List<Button>(mButtons.Values)) { b.Run("enterFrame"); }
			foreach (var m in new List<Movie>(mChildren.Values)) { m.Exec(tick); }
			foreach (var m in new List<Movie>(mAttached.Values)) { m.Exec(tick); }
			foreach (var l in new List<LWF>(mAttachedLWFs.Values)) { l.ExecAttached(tick); }
			if (!postLoaded) { postLoaded = true; Run("postLoad", false); }
		}
	}

	public class Button : Object
	{
		/// <summary>A button the art gives no size has a unit square at its origin: the movies it sits in, scaled by the callers, give it its size.</summary>
		public float width = 1, height = 1, hitX, hitY;
		/// <summary>Whether the art gave it its hit area.</summary>
		internal bool mSized;
		/// <summary>The event the art raises at its release (null: none).</summary>
		internal string mRelease;

		public Button(LWF lwf, Movie parent, string name)
		{
			this.lwf = lwf;
			this.parent = parent;
			this.name = name;
		}

		/// <summary>Whether the point (in the LWF's coordinates) is in the hit area placed by the parent movies.</summary>
		public bool CheckHit(float px, float py)
		{
			Point o = parent.LocalToGlobal(new Point(hitX, hitY));
			Point e = parent.LocalToGlobal(new Point(hitX + width, hitY + height));
			return px >= Math.Min(o.x, e.x) && px < Math.Max(o.x, e.x) && py >= Math.Min(o.y, e.y) && py < Math.Max(o.y, e.y);
		}

		/// <summary>Whether the program registered a handler that a touch on this button would run, or the art raises an event at its release.</summary>
		public bool HasHandlers
		{
			get
			{
				if (mRelease != null) { return true; }
				foreach (var kv in mEH) { if (kv.Key != "enterFrame" && kv.Key != "load" && kv.Value.Count > 0) { return true; } }
				return false;
			}
		}

		/// <summary>A touch: press then release, as the renderer's input would deliver them.</summary>
		public void Press()
		{
			lwf.focus = this;
			lwf.pressed = this;
			Run("rollOver");
			Run("press");
			lwf.pressed = null;
			Run("release");
			Run("rollOut");
			lwf.focus = null;
		}

		internal void Run(string ev)
		{
			if (unloaded || parent.isUnloaded) { return; }
			List<Action> l;
			if (mEH.TryGetValue(ev, out l)) { foreach (var h in l.ToArray()) { h(); } }
			if (ev == "release" && mRelease != null) { lwf.DispatchEvent(mRelease, parent, this); }
		}
	}

	public static class ButtonExtension
	{
		/// <summary>A handler that takes the button (an extension, so that a parameterless delegate goes to Button.AddEH).</summary>
		public static void AddEH(this Button button, string type, Action<Button> handler)
		{
			button.AddEH(type, () => handler(button));
		}
	}
}
