// Stand-in for the LWF runtime: data, geometry, event names and renderer base types.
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

	/// <summary>The data of one .lwf file. The art is blank, so any bytes make one root movie of one frame.</summary>
	public class Data
	{
		public Format.Header header = new Format.Header();
		public string[] strings = { string.Empty };
		public Format.Texture[] textures = new Format.Texture[0];
		public Format.Movie[] movies = { new Format.Movie() };
		public Format.ProgramObject[] programObjects = new Format.ProgramObject[0];
		public Translate[] translates = new Translate[0];

		public Data(byte[] bytes)
		{
			header.lwfLength = bytes == null ? 0 : bytes.Length;
		}

		public string name { get { return strings[header.nameStringId]; } }

		public bool Check() { return true; }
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
}
