// Stand-in for the Unity engine: Application, Debug, Time, Screen, SystemInfo, PlayerPrefs and their enums.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine.Host;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback logCallback;
        internal static readonly List<string> openedUrls = new List<string>();

        /// <summary>
        /// Always Android in this stub, unlike Unity, which reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return Player.SystemLanguage; } }
        public static int targetFrameRate { get; set; }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Player.PersistentDataPath);
                return Player.PersistentDataPath;
            }
        }

        public static string streamingAssetsPath { get { return Player.StreamingAssetsPath; } }

        public static void LoadLevel(int index)
        {
            // The index is ignored in this stub, which only raises a flag, unlike Unity, which
            // loads the scene with that build index.
            Scene.loadRequested = true;
        }

        public static void OpenURL(string url)
        {
            lock (openedUrls)
            {
                // Only recorded and logged in this stub, unlike Unity, which hands the URL to the
                // system to open.
                openedUrls.Add(url);
            }
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only raises a flag in this stub, unlike Unity, which shuts the player down.
            Player.QuitRequested = true;
            Debug.Log("Application.Quit");
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            logCallback = handler;
        }
    }

    public sealed class Debug
    {
        private static readonly object consoleLock = new object();

        public static bool isDebugBuild { get { return Player.IsDebugBuild; } }

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            lock (Player.Exceptions)
            {
                Player.Exceptions.Add(exception);
            }
            Emit(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        private static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Emit(text, type == LogType.Log ? string.Empty : new StackTrace(2, false).ToString(), type);
        }

        private static void Emit(string text, string stackTrace, LogType type)
        {
            lock (consoleLock)
            {
                if (!Player.Quiet || type != LogType.Log)
                {
                    Console.Out.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
                    if (type == LogType.Exception)
                    {
                        Console.Out.WriteLine(stackTrace);
                    }
                    Console.Out.Flush();
                }
            }
            // Like Unity, the callback hears only what the main thread logs.
            Application.LogCallback callback = Application.logCallback;
            if (callback != null && System.Threading.Thread.CurrentThread.ManagedThreadId == Player.mainThreadId)
            {
                callback(text, stackTrace, type);
            }
        }
    }

    public sealed class Time
    {
        internal static float mTime;
        internal static float mDeltaTime;
        internal static int mFrameCount;
        internal static float mRealtime;

        public static float time { get { return mTime; } }
        public static float deltaTime { get { return mDeltaTime; } }
        public static int frameCount { get { return mFrameCount; } }
        public static float realtimeSinceStartup { get { return mRealtime; } }
    }

    public sealed class Screen
    {
        public static int width { get { return Player.ScreenWidth; } }
        public static int height { get { return Player.ScreenHeight; } }
        public static float dpi { get { return Player.ScreenDpi; } }
        /// <summary>
        /// Only stores the value in this stub, unlike Unity, where setting it rotates the screen.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Player.ScreenWidth = width;
            Player.ScreenHeight = height;
        }
    }

    public sealed class SystemInfo
    {
        public static string graphicsDeviceName { get { return Player.GraphicsDeviceName; } }
        public static int systemMemorySize { get { return Player.SystemMemorySize; } }
        public static string deviceModel { get { return Player.DeviceModel; } }
        public static string operatingSystem { get { return Player.OperatingSystem; } }
    }

    // Kept in <persistentDataPath>/PlayerPrefs.txt: one "kind<TAB>key<TAB>value" line each, loaded lazily, written by Save.
    public sealed class PlayerPrefs
    {
        private static Dictionary<string, KeyValuePair<char, string>> prefs;
        private static string loadedFrom;
        private static readonly object sync = new object();

        private static string FilePath { get { return Path.Combine(Player.PersistentDataPath, "PlayerPrefs.txt"); } }

        private static Dictionary<string, KeyValuePair<char, string>> Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != FilePath)
                {
                    prefs = new Dictionary<string, KeyValuePair<char, string>>();
                    loadedFrom = FilePath;
                    if (File.Exists(loadedFrom))
                    {
                        foreach (string line in File.ReadAllLines(loadedFrom, Encoding.UTF8))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length == 3 && parts[0].Length == 1)
                            {
                                prefs[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
                            }
                        }
                    }
                }
                return prefs;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    b.Append(c);
                }
            }
            return b.ToString();
        }

        private static void Set(string key, char kind, string value)
        {
            lock (sync)
            {
                Prefs[key] = new KeyValuePair<char, string>(kind, value);
            }
        }

        private static string Get(string key, char kind)
        {
            lock (sync)
            {
                KeyValuePair<char, string> v;
                return Prefs.TryGetValue(key, out v) && v.Key == kind ? v.Value : null;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, 'i', value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value)
        {
            Set(key, 's', value ?? string.Empty);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, 's') ?? defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                return Prefs.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                Prefs.Remove(key);
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                StringBuilder b = new StringBuilder();
                foreach (KeyValuePair<string, KeyValuePair<char, string>> e in Prefs)
                {
                    b.Append(e.Value.Key).Append('\t').Append(Escape(e.Key)).Append('\t').Append(Escape(e.Value.Value)).Append('\n');
                }
                Directory.CreateDirectory(Player.PersistentDataPath);
                File.WriteAllText(FilePath, b.ToString(), new UTF8Encoding(false));
            }
        }

        internal static void Forget()
        {
            lock (sync)
            {
                prefs = null;
            }
        }
    }
}
