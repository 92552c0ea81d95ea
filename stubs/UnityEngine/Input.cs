// Stand-in for the Unity engine: Input (fed by UnityEngine.Host.Player), touches, keys, the on-screen keyboard.
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        A = 97
    }

    public sealed class Input
    {
        // State of this frame and of the frame before, copied from the player's setters at the start of each frame.
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> prevKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<string> buttons = new HashSet<string>();
        internal static readonly HashSet<string> prevButtons = new HashSet<string>();
        internal static readonly bool[] mouse = new bool[3];
        internal static readonly bool[] prevMouse = new bool[3];
        internal static Vector3 mouse_position;

        public static int touchCount { get { return touchList.Count; } }
        public static Vector3 mousePosition { get { return mouse_position; } }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }

        public static bool GetMouseButton(int button)
        {
            return mouse[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return mouse[button] && !prevMouse[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        // "Fire1" is also held while the left mouse button or a touch is down (Unity's default input mapping).
        public static bool GetButton(string buttonName)
        {
            return buttons.Contains(buttonName) || (buttonName == "Fire1" && (mouse[0] || touchList.Count > 0));
        }

    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7
    }

    // The player types into the open keyboard through Player.KeyboardText, which also closes it (done).
    public sealed class TouchScreenKeyboard
    {
        private TouchScreenKeyboard(string text)
        {
            this.text = text;
            active = true;
        }

        public string text { get; set; }
        public bool done { get; internal set; }
        internal bool active { get; set; }

        public static TouchScreenKeyboard Open(string text)
        {
            return Open(text, TouchScreenKeyboardType.Default, true, false);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline)
        {
            TouchScreenKeyboard k = new TouchScreenKeyboard(text ?? string.Empty);
            Player.Keyboard = k;
            return k;
        }
    }
}
