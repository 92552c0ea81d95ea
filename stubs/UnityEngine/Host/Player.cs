// Stand-in for the Unity engine: host side of the player (settings, frame loop, input, messages); used by the player stand-in and tests.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Host
{
    public static class Player
    {
        private static readonly Queue<Action> posted = new Queue<Action>();
        private static readonly List<Touch> pendingTouches = new List<Touch>();
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<string> pendingButtons = new HashSet<string>();
        private static readonly bool[] pendingMouse = new bool[3];
        private static Vector3 pendingMousePosition;
        private static bool sceneLoaded;
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private static long lastFrameTicks;
        internal static int mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

        public static string PersistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityPlayer", "persistent");
        public static string StreamingAssetsPath { get; set; } = Path.Combine("Assets", "StreamingAssets");
        public static string ResourcesPath { get; set; } = Path.Combine("Assets", "Resources");

        // Creates the scene's objects: run by the first frame and after Application.LoadLevel.
        public static Action SceneLoader { get; set; }

        public static float FrameTime { get; set; } = 0.033f;

        // When set, RunFrame waits until FrameTime of wall-clock time has passed since the last frame (for hosts that wait on I/O threads).
        public static bool Paced { get; set; }
        public static int ScreenWidth { get; set; } = 1136;
        public static int ScreenHeight { get; set; } = 640;
        public static float ScreenDpi { get; set; } = 326f;
        public static string GraphicsDeviceName { get; set; } = "Stand-in renderer";
        public static int SystemMemorySize { get; set; } = 2048;
        public static string DeviceModel { get; set; } = "UnityPlayer stand-in";
        public static string OperatingSystem { get; set; } = "Android OS 4.4.2 / API-19";
        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.Japanese;
        public static bool IsDebugBuild { get; set; }

        // Plain Debug.Log lines are not printed while Quiet (warnings, errors and exceptions still are).
        public static bool Quiet { get; set; }

        public static bool QuitRequested { get; set; }

        // Exceptions the engine caught and logged (in Awake/Start/Update/coroutines/messages), oldest first.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static List<string> OpenedUrls
        {
            get { lock (Application.openedUrls) { return new List<string>(Application.openedUrls); } }
        }

        // The keyboard opened last by TouchScreenKeyboard.Open (null if none).
        public static TouchScreenKeyboard Keyboard { get; internal set; }

        // Typing into the open keyboard: sets its text and closes it (done).
        public static string KeyboardText
        {
            get { return Keyboard == null ? null : Keyboard.text; }
            set
            {
                if (Keyboard != null)
                {
                    Keyboard.text = value;
                    Keyboard.done = true;
                    Keyboard.active = false;
                }
            }
        }

        // What the last frame's OnGUI pass drew, in drawing order (a window's contents follow it).
        public static List<GuiItem> Gui
        {
            get { return new List<GuiItem>(GUI.drawn); }
        }

        // Makes the button of the last pass with that text, or "#N" the item N of Gui, return true in the next pass; false if there is none.
        public static bool PressGui(string text)
        {
            int i = GUI.drawn.FindIndex(g => g.Kind == "button" && g.Text == text);
            int n;
            if (i < 0 && text.StartsWith("#") && int.TryParse(text.Substring(1), out n) && n >= 0 && n < GUI.drawn.Count && GUI.drawn[n].Kind == "button")
            {
                i = n;
            }
            GUI.pressed = i;
            return i >= 0;
        }

        // Thread-safe: the action runs on the main thread at the start of the next frame.
        public static void Post(Action action)
        {
            lock (posted)
            {
                posted.Enqueue(action);
            }
        }

        // What Java's UnitySendMessage does: queued, then GameObject.Find(gameObjectName).SendMessage(method, arg) on the main thread.
        public static void SendMessage(string gameObjectName, string method, string arg)
        {
            Post(() =>
            {
                GameObject go = GameObject.Find(gameObjectName);
                if (go == null)
                {
                    Debug.LogWarning("SendMessage: no GameObject named " + gameObjectName + " for " + method);
                    return;
                }
                go.SendMessage(method, arg);
            });
        }

        // One touch per finger; Began turns Stationary and Ended/Canceled touches vanish after the frame that saw them.
        public static void SetTouch(int fingerId, float x, float y, TouchPhase phase)
        {
            lock (pendingTouches)
            {
                int i = pendingTouches.FindIndex(t => t.fingerId == fingerId);
                Touch touch = new Touch { fingerId = fingerId, position = new Vector2(x, y), phase = phase };
                if (i >= 0)
                {
                    pendingTouches[i] = touch;
                }
                else
                {
                    pendingTouches.Add(touch);
                }
            }
        }

        public static void SetTouch(float x, float y, TouchPhase phase)
        {
            SetTouch(0, x, y, phase);
        }

        public static void SetMouse(float x, float y, bool leftButton)
        {
            lock (pendingTouches)
            {
                pendingMousePosition = new Vector3(x, y, 0f);
                pendingMouse[0] = leftButton;
            }
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            lock (pendingTouches)
            {
                if (pressed)
                {
                    pendingKeys.Add(key);
                }
                else
                {
                    pendingKeys.Remove(key);
                }
            }
        }

        public static void SetButton(string buttonName, bool pressed)
        {
            lock (pendingTouches)
            {
                if (pressed)
                {
                    pendingButtons.Add(buttonName);
                }
                else
                {
                    pendingButtons.Remove(buttonName);
                }
            }
        }

        private static void LatchInput()
        {
            lock (pendingTouches)
            {
                Input.touchList.Clear();
                Input.touchList.AddRange(pendingTouches);
                for (int i = pendingTouches.Count - 1; i >= 0; i--)
                {
                    Touch t = pendingTouches[i];
                    if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                    {
                        pendingTouches.RemoveAt(i);
                    }
                    else
                    {
                        t.phase = TouchPhase.Stationary;
                        pendingTouches[i] = t;
                    }
                }
                Input.prevKeys.Clear();
                Input.prevKeys.UnionWith(Input.keys);
                Input.keys.Clear();
                Input.keys.UnionWith(pendingKeys);
                Input.prevButtons.Clear();
                Input.prevButtons.UnionWith(Input.buttons);
                Input.buttons.Clear();
                Input.buttons.UnionWith(pendingButtons);
                for (int i = 0; i < 3; i++)
                {
                    Input.prevMouse[i] = Input.mouse[i];
                    Input.mouse[i] = pendingMouse[i];
                }
                Input.mouse_position = pendingMousePosition;
            }
        }

        // One frame: time advances by FrameTime, input is latched, posted actions run, then Start, Update,
        // coroutines, LateUpdate, OnGUI, pending destroys and a requested level load. The first frame loads the scene first.
        public static void RunFrame()
        {
            mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            if (Paced)
            {
                int wait = (int)(FrameTime * 1000 - (clock.ElapsedMilliseconds - lastFrameTicks));
                if (wait > 0)
                {
                    System.Threading.Thread.Sleep(wait);
                }
            }
            lastFrameTicks = clock.ElapsedMilliseconds;
            if (!sceneLoaded)
            {
                sceneLoaded = true;
                if (SceneLoader != null)
                {
                    SceneLoader();
                }
            }
            Time.mFrameCount++;
            Time.mDeltaTime = FrameTime;
            Time.mTime += FrameTime;
            Time.mRealtime += FrameTime;
            LatchInput();
            while (true)
            {
                Action action;
                lock (posted)
                {
                    if (posted.Count == 0)
                    {
                        break;
                    }
                    action = posted.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                }
            }
            Scene.RunFrame();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        // Runs frames until the condition holds (true) or maxFrames have run (false).
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                RunFrame();
            }
            return condition();
        }

        // OnApplicationPause(paused) on every running script (enabled, on an active object), as when the app goes to the background and back.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in Scene.Behaviours())
            {
                if (b.awoken && Scene.Runs(b))
                {
                    Lifecycle.Send(b, "OnApplicationPause", paused);
                }
            }
        }

        // Every live GameObject, in creation order (for listings and tests).
        public static List<GameObject> Objects()
        {
            return Scene.objects.FindAll(o => !o.destroyed);
        }

        // What quitting the app does: OnApplicationQuit on every live script, then every object is destroyed (OnDestroy).
        public static void Quit()
        {
            foreach (MonoBehaviour b in Scene.Behaviours())
            {
                if (!b.destroyed && b.awoken)
                {
                    Lifecycle.Send(b, "OnApplicationQuit");
                }
            }
            Scene.Reset();
        }

        // Back to a fresh player: Quit(), then clears time, input, messages, log callback and loaded prefs
        // (settings such as paths and SceneLoader stay). The next RunFrame loads the scene again.
        public static void Reset()
        {
            Quit();
            lock (posted)
            {
                posted.Clear();
            }
            lock (pendingTouches)
            {
                pendingTouches.Clear();
                pendingKeys.Clear();
                pendingButtons.Clear();
                Array.Clear(pendingMouse, 0, pendingMouse.Length);
            }
            LatchInput();
            LatchInput();
            Time.mFrameCount = 0;
            Time.mTime = 0f;
            Time.mDeltaTime = 0f;
            Time.mRealtime = 0f;
            Application.logCallback = null;
            lock (Application.openedUrls)
            {
                Application.openedUrls.Clear();
            }
            lock (Exceptions)
            {
                Exceptions.Clear();
            }
            PlayerPrefs.Forget();
            Keyboard = null;
            GUI.BeginPass();
            GUI.EndPass();
            QuitRequested = false;
            sceneLoaded = false;
        }
    }

    // One thing an OnGUI pass drew: Kind "label", "button" or "window", its Text without rich-text tags,
    // its Rect on the screen (GUI coordinates, y down) and the Owner, the name of the drawing object.
    public sealed class GuiItem
    {
        public string Owner;
        public string Kind;
        public string Text;
        public Rect Rect;
    }
}
