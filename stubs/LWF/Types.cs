// Stand-in for the LWF runtime: data, geometry, event names and renderer base types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LWF
{
	public class Point
	{
		public float x, y;
		public Point(float x = 0, float y = 0) { this.x = x; this.y = y; }
	}

	public class Matrix
	{
		public float scaleX, scaleY, translateX, translateY;
		public Matrix(float scaleX, float scaleY, float translateX, float translateY)
		{
			this.scaleX = scaleX; this.scaleY = scaleY; this.translateX = translateX; this.translateY = translateY;
		}
	}

	public class Translate
	{
		public float translateX, translateY;
	}

	public class ColorTransform
	{
		public float r = 1, g = 1, b = 1, a = 1;
		public ColorTransform() { }
		public ColorTransform(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Utility
	{
		public static float GetX(Movie movie) { return movie.x; }
		public static float GetY(Movie movie) { return movie.y; }
	}

	public static class LwfEvent
	{
		public const string LOAD = "load", POST_LOAD = "postLoad", UN_LOAD = "unload", ENTER_FRAME = "enterFrame";
	}

	public static class LwfButtonEvent
	{
		public const string PRESS = "press", RELEASE = "release", ROLL_OVER = "rollOver", ROLL_OUT = "rollOut";
	}

	public static class ButtonEvent
	{
		public const string PRESS = LwfButtonEvent.PRESS, RELEASE = LwfButtonEvent.RELEASE;
	}

	/// <summary>A program object placed in a movie; the renderer its constructor returns draws it.</summary>
	public class ProgramObject : Object
	{
	}

	public abstract class Renderer
	{
		protected LWF m_lwf;
		protected Renderer(LWF lwf) { m_lwf = lwf; }
		public virtual void Destruct() { }
	}

	/// <summary>
	/// The data of one .lwf file. The art is blank: empty bytes make one root movie of one frame. Placeholder art is
	/// text lines: "event NAME" (an event the timeline raises), "button PATH W H [X Y [EVENT]]" (the hit area of the
	/// buttons at PATH, and the event their release raises as the timeline would), "movie PATH X Y" (where the movies
	/// at PATH sit), "attach PATH" (the movies at PATH hold only what the program attaches into them, no timeline
	/// children). PATH is the end of a dotted instance path, whose steps may name a linkage instead; the last line
	/// that matches wins.
	/// </summary>
	public class Data
	{
		public Format.Header header = new Format.Header();
		public string[] strings = { string.Empty };
		public Format.Texture[] textures = new Format.Texture[0];
		public Format.Movie[] movies = { new Format.Movie() };
		public Format.ProgramObject[] programObjects = new Format.ProgramObject[0];
		public Translate[] translates = new Translate[0];
		public Format.Event[] events;
		public Format.Button[] buttons;
		public Format.Place[] places;

		public Data(byte[] bytes)
		{
			header.lwfLength = bytes == null ? 0 : bytes.Length;
			var names = new List<string>(strings);
			var ev = new List<Format.Event>();
			var bt = new List<Format.Button>();
			var pl = new List<Format.Place>();
			foreach (string line in bytes == null ? new string[0] : Encoding.UTF8.GetString(bytes).Split('\n'))
			{
				string[] w = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length < 2) { continue; }
				int id = names.Count;
				if (w[0] == "event") { ev.Add(new Format.Event { stringId = id }); }
				else if (w[0] == "button") { bt.Add(new Format.Button { stringId = id, width = F(w, 2), height = F(w, 3), x = F(w, 4), y = F(w, 5), release = w.Length > 6 ? w[6] : null }); }
				else if (w[0] == "movie" || w[0] == "attach") { pl.Add(new Format.Place { stringId = id, x = F(w, 2), y = F(w, 3), container = w[0] == "attach" }); }
				else { continue; }
				names.Add(w[1]);
			}
			strings = names.ToArray();
			events = ev.ToArray();
			buttons = bt.ToArray();
			places = pl.ToArray();
		}

		private static float F(string[] w, int i) { return i < w.Length ? float.Parse(w[i], CultureInfo.InvariantCulture) : 0; }

		public string name { get { return strings[header.nameStringId]; } }

		public bool Check() { return true; }

		// The art of a movie or button as it is made: a movie holds from the start the buttons the art gives it.
		internal void Place(Movie m)
		{
			foreach (var p in places)
			{
				if (!At(m, strings[p.stringId])) { continue; }
				if (p.container) { m.mIsAttachTarget = true; } else { m.x = p.x; m.y = p.y; }
			}
			foreach (var p in buttons)
			{
				string path = strings[p.stringId];
				int dot = path.LastIndexOf('.');
				if (dot > 0 && At(m, path.Substring(0, dot))) { m.SearchButtonInstance(path.Substring(dot + 1), false); }
			}
		}

		internal void Size(Button b)
		{
			foreach (var p in buttons) { if (At(b, strings[p.stringId])) { b.width = p.width; b.height = p.height; b.hitX = p.x; b.hitY = p.y; b.mRelease = p.release; b.mSized = true; } }
		}

		private static bool At(Object o, string path)
		{
			string[] steps = path.Split('.');
			for (int i = steps.Length - 1; i >= 0; i--, o = o.parent)
			{
				Movie m = o as Movie;
				if (o == null || (o.name != steps[i] && (m == null || m.linkageName != steps[i]))) { return false; }
			}
			return true;
		}
	}
}

namespace LWF.Format
{
	public class Header
	{
		public int nameStringId;
		public int lwfLength;
	}

	public class Texture
	{
		public string filename;
		public int format;
		public int width, height;
	}

	public class Movie
	{
		public int frames = 1;
	}

	public class ProgramObject
	{
		public int stringId, width, height, matrixId;
	}

	public class Event
	{
		public int stringId;
	}

	/// <summary>A placeholder button: its path (stringId), hit area and the event its release raises (or null).</summary>
	public class Button
	{
		public int stringId;
		public float width, height, x, y;
		public string release;
	}

	/// <summary>A placeholder place: the path (stringId) of the movies and where they sit, or that they are containers.</summary>
	public class Place
	{
		public int stringId;
		public float x, y;
		public bool container;
	}
}
