// Stand-in for the Unity engine: assets, rendering, audio and GUI types; they hold their data and draw nothing (GUI records what OnGUI draws).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Host;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        PVRTC_RGB2 = 30,
        PVRTC_RGBA2 = 31,
        PVRTC_RGB4 = 32,
        PVRTC_RGBA4 = 33,
        ETC_RGB4 = 34,
        ATC_RGB4 = 35,
        ATC_RGBA8 = 36
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class TextAsset : Object
    {
        private readonly byte[] mBytes;

        public TextAsset()
        {
            mBytes = new byte[0];
        }

        internal TextAsset(byte[] bytes)
        {
            mBytes = bytes;
        }

        public byte[] bytes { get { return mBytes; } }

        public string text
        {
            get
            {
                int skip = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(mBytes, skip, mBytes.Length - skip);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        private static int nextHandle = 1;
        private IntPtr handle;

        /// <summary>
        /// Unity returns the graphics API's native resource here. This stub hands out one counter
        /// value per texture, which is unique but points at nothing.
        /// </summary>
        public IntPtr GetNativeTexturePtr()
        {
            if (handle == IntPtr.Zero)
            {
                handle = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));
            }
            return handle;
        }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The format and mipmap arguments are ignored, and only the size is kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub does nothing.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// Unity decodes PNG or JPG data into the texture. This stub reads only a PNG's size, so
        /// JPG data returns false and leaves the size unchanged.
        /// </summary>
        internal bool LoadImage(byte[] data)
        {
            int w, h;
            if (!PngSize(data, out w, out h))
            {
                return false;
            }
            width = w;
            height = h;
            return true;
        }

        // The width and height from a PNG header (the pixels stay blank).
        internal static bool PngSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Unity returns null for a shader it cannot find; this stub always returns a new
            // Shader with that name.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            color = Color.white;
        }

        internal Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
        internal Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (vertices == null || vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = vertices[0];
            Vector3 max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Unity reorders the mesh data for rendering; this stub leaves the data as it is.
        /// </summary>
        public void Optimize()
        {
        }

        public void CombineMeshes(CombineInstance[] combine)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector2> u = new List<Vector2>();
            List<int> t = new List<int>();
            foreach (CombineInstance c in combine)
            {
                if (c.mesh == null || c.mesh.vertices == null)
                {
                    continue;
                }
                int offset = v.Count;
                foreach (Vector3 p in c.mesh.vertices)
                {
                    v.Add(c.transform.MultiplyPoint(p));
                }
                if (c.mesh.uv != null)
                {
                    u.AddRange(c.mesh.uv);
                }
                if (c.mesh.triangles != null)
                {
                    foreach (int i in c.mesh.triangles)
                    {
                        t.Add(i + offset);
                    }
                }
            }
            vertices = v.ToArray();
            uv = u.ToArray();
            triangles = t.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Unity's material getter gives each renderer its own copy of the shared material on first
        /// use. Here material and sharedMaterial are the same object, so changing one changes every
        /// renderer that shares it.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public bool castShadows { get; set; }
        public bool receiveShadows { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }

    // Unity's defaults for a box added to an object without a mesh: a unit cube on the object's origin.
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        // The first enabled camera tagged "MainCamera"; without one, the first enabled camera (of the first GameObject that has one).
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Scene.objects)
                {
                    Camera c = go.destroyed || !go.activeInHierarchy ? null : go.GetComponent<Camera>();
                    if (c != null && c.enabled)
                    {
                        if (go.tag == "MainCamera")
                        {
                            return c;
                        }
                        if (first == null)
                        {
                            first = c;
                        }
                    }
                }
                // Unity returns null when no enabled camera is tagged MainCamera; this stub falls
                // back to the first enabled camera.
                return first;
            }
        }

        // Orthographic mapping: one world unit is (2 * orthographicSize / screen height) pixels from the camera's position.
        private float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        /// <summary>
        /// This stub always uses the orthographic mapping, ignoring the orthographic flag and any
        /// viewport rect. Unity projects through the perspective for a perspective camera, with z
        /// as the distance.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 local = new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel, (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
            return transform.TransformPoint(local);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            return new Vector3(local.x / UnitsPerPixel + Screen.width / 2f, local.y / UnitsPerPixel + Screen.height / 2f, local.z);
        }

        // Unity's default near clip plane; the code never changes it.
        private const float NearClipPlane = 0.3f;

        // Orthographic (as every camera of the code is): from the near plane under the screen point along the camera's forward.
        public Ray ScreenPointToRay(Vector3 p)
        {
            Quaternion rotation = transform.rotation;
            Vector3 local = new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel, (p.y - Screen.height / 2f) * UnitsPerPixel, NearClipPlane);
            return new Ray(transform.position + rotation * local, rotation * Vector3.forward);
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        private bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;

        // Nothing is heard: a looping clip plays until stopped, any other ends at once.
        public bool isPlaying { get { return playing && loop; } }

        public void Play()
        {
            playing = clip != null;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public sealed class GL
    {
        /// <summary>
        /// Unity clears the active render target; this stub does nothing.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    public sealed class Font : Object
    {
    }

    public sealed class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            active = new GUIStyleState();
            focused = new GUIStyleState();
            border = new RectOffset();
        }

        public GUIStyle(GUIStyle other) : this()
        {
            // Unity copies every setting of the style. This stub copies only these five, leaving
            // hover, active, focused, border and the normal background at their defaults.
            if (other != null)
            {
                fontSize = other.fontSize;
                fontStyle = other.fontStyle;
                alignment = other.alignment;
                font = other.font;
                normal.textColor = other.normal.textColor;
            }
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState active { get; set; }
        public GUIStyleState focused { get; set; }
        public RectOffset border { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    // The frame loop's OnGUI pass (one Repaint pass a frame) records what is drawn for UnityEngine.Host.Player.Gui;
    // a button pressed through Player.PressGui returns true in the next pass.
    public sealed class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; set; } = new GUISkin();

        internal static List<GuiItem> drawn = new List<GuiItem>();
        internal static List<GuiItem> pass = new List<GuiItem>();
        internal static string owner;
        internal static int pressed = -1;
        private static Vector2 origin;

        public static void Label(Rect position, string text)
        {
            Draw("label", position, text);
        }

        /// <summary>
        /// The style is ignored in both overloads: only the kind, text and rect are recorded.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Draw("label", position, text);
        }

        public static bool Button(Rect position, string text)
        {
            return Draw("button", position, text);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Draw("button", position, text);
        }

        // The window's function draws at once, its rects relative to the window.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Draw("window", clientRect, text);
            Vector2 outer = origin;
            origin = new Vector2(outer.x + clientRect.x, outer.y + clientRect.y);
            func(id);
            origin = outer;
            return clientRect;
        }

        internal static void BeginPass()
        {
            pass = new List<GuiItem>();
            origin = Vector2.zero;
        }

        internal static void EndPass()
        {
            drawn = pass;
            pressed = -1;
        }

        private static bool Draw(string kind, Rect r, string text)
        {
            text = System.Text.RegularExpressions.Regex.Replace(text ?? string.Empty, "</?(b|i|size|color|material|quad)(=[^>]*)?>", string.Empty);
            pass.Add(new GuiItem { Owner = owner, Kind = kind, Text = text, Rect = new Rect(r.x + origin.x, r.y + origin.y, r.width, r.height) });
            return kind == "button" && pass.Count - 1 == pressed && drawn.Count > pressed && drawn[pressed].Text == text;
        }
    }

    public sealed class GUIUtility
    {
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
        {
            return screenPoint;
        }
    }

    // Loads from Player.ResourcesPath: "<path>.<ext>", a text/binary file as TextAsset, an image as Texture2D, a sound as AudioClip.
    public sealed class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".html", ".htm", ".xml", ".csv", ".yaml", ".fnt" };
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
        private static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg", ".aif" };
        private static readonly string[] FontExtensions = { ".ttf", ".otf" };

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Player.ResourcesPath, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string stem = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            // An exact name first, then one differing only in case.
            foreach (bool exact in new[] { true, false })
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (ext == ".meta" || !(exact ? name == stem : string.Equals(name, stem, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    Object asset = LoadFile(file, ext);
                    if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                    {
                        asset.name = name;
                        return asset;
                    }
                }
            }
            return null;
        }

        private static Object LoadFile(string file, string ext)
        {
            if (Array.IndexOf(TextExtensions, ext) >= 0)
            {
                return new TextAsset(File.ReadAllBytes(file));
            }
            if (Array.IndexOf(ImageExtensions, ext) >= 0)
            {
                Texture2D texture = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                texture.LoadImage(File.ReadAllBytes(file));
                return texture;
            }
            // Unity decodes audio and font data. Here the file is never read, and an empty
            // AudioClip or Font is returned.
            if (Array.IndexOf(AudioExtensions, ext) >= 0)
            {
                return new AudioClip();
            }
            if (Array.IndexOf(FontExtensions, ext) >= 0)
            {
                return new Font();
            }
            return null;
        }

        /// <summary>
        /// Unity frees unreferenced assets over the following frames. This stub frees nothing and
        /// returns an operation that is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }
}
