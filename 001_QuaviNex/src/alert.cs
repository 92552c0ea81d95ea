using System;
using UnityEngine;

public class Alert : MonoBehaviour {
    private const int LABEL_FONT_SIZE = 24;
    private const int BUTTON_FONT_SIZE = 36;
    private const int MARGIN = 64;

    /// <summary>
    /// sInstance holds the one lazily created component, and sIsShuttingDown, once set by
    /// OnApplicationQuit, stops SharedInstance from creating a new one during quit, so it can
    /// return null then.
    /// </summary>
    private static Alert sInstance;
    private static bool sIsShuttingDown;

    private string message;
    private float duration;
    private Action onClose;
    /// <summary>
    /// Time.time at the moment Show accepted a message; LateUpdate checks it against t0 + duration.
    /// </summary>
    private float t0;

    private Alert() {}

    public bool visible {
        get { return message != null;  }
    }

    /// <summary>
    /// The object persists across scene loads and stays inactive until Show activates it.
    /// </summary>
    public static Alert SharedInstance() {
        if (sInstance == null && !sIsShuttingDown) {
            var gameObject = new GameObject("Alert");
            sInstance = gameObject.AddComponent<Alert>();
            DontDestroyOnLoad(gameObject);
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
        }
        return sInstance;
    }

    /// <summary>
    /// A call made while a message is showing is ignored, so the first message wins. A duration of
    /// zero or less gives a window with an OK button; a positive duration closes after that many
    /// seconds or on a tap.
    /// </summary>
    public void Show(string message, float duration = 0f, Action onClose = null) {
        if (this.message != null) {
            return;
        }

        this.message = message;
        this.duration = duration;
        this.onClose = onClose;
        this.t0 = Time.time;

        if (!gameObject.activeSelf) {
            gameObject.SetActive(true);
        }
    }

    void OnApplicationQuit() {
        sIsShuttingDown = true;
    }

    /// <summary>
    /// message is cleared before onClose runs, so the callback can call Show again. For example,
    /// with t0 = 2 and duration = 3, the alert closes on the first frame after time 5.
    /// </summary>
    void LateUpdate() {
        if (message == null) {
            if (gameObject.activeSelf) {
                gameObject.SetActive(false);
            }
            return;
        }

        var t1 = Time.time;
        if (duration > 0f && t1 > t0 + duration) {
            message = null;
            duration = 0f;
            if (onClose != null) {
                onClose();
            }
        }
    }

    void OnGUI() {
        if (message == null) {
            return;
        }

        // The window is shifted up by the skin's top border, and WindowCallback places its content
        // at that border, so the content starts MARGIN from the top of the screen.
        GUI.Window(
            0,
            new Rect(
                MARGIN,
                MARGIN - GUI.skin.window.border.top,
                Screen.width - MARGIN * 2,
                Screen.height - MARGIN * 2
            ),
            WindowCallback,
            string.Empty
        );
    }

    void WindowCallback(int id) {
        var width = Screen.width - MARGIN * 2;
        var height = Screen.height - MARGIN * 2;

        if (duration > 0f) {
            var r = new Rect(0, GUI.skin.window.border.top, width, height);

            // Copying the button style and removing its backgrounds turns the whole window into an
            // invisible tap target under the label.
            var button = new GUIStyle(GUI.skin.button);
            button.normal.background = null;
            button.hover.background = null;
            button.active.background = null;
            button.focused.background = null;

            if (GUI.Button(r, string.Empty, button)) {
                message = null;
                duration = 0;
                if (onClose != null) {
                    onClose();
                }
            }

            GUI.Label(r, string.Format("<size={0}>{1}</size>", LABEL_FONT_SIZE, message));
        } else {
            var buttonWidth = 128 + 16;
            var buttonHeight = 64 + 2;
            var spacing = 10;

            // The label's height leaves room for the button and three spacings: a height of 500
            // gives 500 - 66 - 30 = 404.
            var r = new Rect(
                spacing,
                spacing,
                width - spacing * 2,
                height - buttonHeight - spacing * 3
            );
            GUI.Label(r, string.Format("<size={0}>{1}</size>", LABEL_FONT_SIZE, message));

            // The button is centred horizontally: a width of 800 gives x = (800 - 144) / 2 = 328.
            var r2 = new Rect(
                (width - buttonWidth) / 2,
                height - buttonHeight - spacing,
                buttonWidth,
                buttonHeight
            );
            if (GUI.Button(r2, string.Format("<size={0}>OK</size>", BUTTON_FONT_SIZE))) {
                message = null;
                duration = 0f;
                if (onClose != null) {
                    onClose();
                }
            }
        }
    }
}
