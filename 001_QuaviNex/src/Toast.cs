/*
 * Shows on-screen text messages that fade in, hold and fade out over five seconds. SharedInstance
 * gives the single persistent instance, and PopupMessage queues text and switches the object on.
 * LateUpdate drops expired messages from the front and switches the object off once none remain,
 * while OnGUI draws the rest with alpha and offsets from GetAlpha and GetYOffset.
 */
using System.Collections.Generic;
using UnityEngine;

public class Toast : MonoBehaviour
{
    const int FONT_SIZE = 28;
    const int LINE_HEIGHT = 32;
    const float FADE_IN_DURATION = 0.5f;
    const float FADE_OUT_DURATION = 1.0f;
    const float TOTAL_DURATION = 5.0f;
    static Toast sInstance;
    static bool sIsShuttingDown = false;

    class Message
    {
        public string content;
        public Color color;
        public float time;

        public Message(string content, Color color, float time)
        {
            this.content = content;
            this.color = color;
            this.time = time;
        }
    }

    List<Message> mMessages;
    GUIStyle mStyle;
    Rect mBounds;
    int mLineHeight;
    int mMaximumMessagesCount;

    /// <summary>
    /// Sizes scale with screen height against a 640 base: at 1280 tall, v is 2, so the font is 56,
    /// the line height 64, and the cap is ceil(426.7 / 64) + 1 = 8 messages.
    /// </summary>
    private Toast()
    {
        mMessages = new List<Message>();
        mStyle = new GUIStyle();

        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        float v = screenHeight / 640.0f;

        mStyle.font = Resources.Load<Font>("FOT-RodinNTLGPro-B");
        mStyle.fontSize = (int)(FONT_SIZE * v);
        mStyle.normal.textColor = Color.red;
        mStyle.alignment = TextAnchor.LowerCenter;

        mBounds = new Rect(0, screenHeight / 3.0f, screenWidth, mStyle.fontSize);

        mLineHeight = (int)(LINE_HEIGHT * v);
        mMaximumMessagesCount = (int)(System.Math.Ceiling(screenHeight / 3.0f / mLineHeight) + 1);
    }

    public static Toast SharedInstance()
    {
        // Creates the instance lazily on a hidden object that survives scene loads. Once quitting
        // has begun no new one is made, so the result may be null.
        if (sInstance == null && !sIsShuttingDown)
        {
            GameObject toastObject;

            toastObject = new GameObject("Toast");
            sInstance = toastObject.AddComponent<Toast>();
            DontDestroyOnLoad(toastObject);

            if (toastObject.activeSelf)
            {
                toastObject.SetActive(false);
            }
        }

        return sInstance;
    }

    public void PopupMessage(string content, Color? color = null)
    {
        Color newColor = color != null ? color.Value : Color.white;

        mMessages.Add(new Message(content, newColor, Time.time));
        // Trims the oldest messages from the front once the cap is exceeded. Activating the object
        // lets LateUpdate and OnGUI run.
        if (mMessages.Count > mMaximumMessagesCount)
        {
             mMessages.RemoveRange(0, mMessages.Count - mMaximumMessagesCount);
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    public void ClearMessages()
    {
        mMessages.Clear();
    }

    void OnApplicationQuit()
    {
        sIsShuttingDown = true;
    }

    void LateUpdate()
    {
        if (mMessages.Count == 0)
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            return;
        }

        float t;
        
        t = Time.time;
        
        // Only the front is checked because messages are appended in time order, so the first
        // unexpired one ends the scan.
        while (mMessages.Count > 0)
        {
            Message message;

            message = mMessages[0];
            if (t - message.time >= TOTAL_DURATION)
            {
                mMessages.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
    }

    void OnGUI()
    {
        if (mMessages.Count == 0)
        {
            return;
        }

        float t;
        Rect bounds;
        
        t = Time.time;
        bounds = mBounds;
        // Pushes the whole stack down by the newest message's offset, so it slides up while that
        // message fades in.
        bounds.y += GetYOffset(mMessages[mMessages.Count - 1].time, t);
        
        // Draws the newest message at the baseline and each older one a line higher, each first as
        // a black copy shifted two pixels right and down as a shadow.
        for (int i = mMessages.Count - 1; i >= 0; i--)
        {
            Message message;
            float alpha;
            string content;

            message = mMessages[i];
            alpha = GetAlpha(message.time, t);
            content = message.content;

            bounds.x += 2.0f;
            bounds.y += 2.0f;
            {
                Color color = Color.black;
                color.a *= alpha;
                mStyle.normal.textColor = color;
                GUI.Label(bounds, content, mStyle);
            }
            bounds.x -= 2.0f;
            bounds.y -= 2.0f;

            Color c = message.color;
            c.a *= alpha;
            mStyle.normal.textColor = c;
            GUI.Label(bounds, content, mStyle);
            
            bounds.y -= mLineHeight;
        }
    }

    /// <summary>
    /// Eases quadratically from one full line to zero over the fade-in: at 0.25 s the factor is 0.5
    /// squared, a quarter line.
    /// </summary>
    float GetYOffset(float t0, float t1)
    {
        float dt;
        
        dt = t1 - t0;
        if (dt < 0.0f)
        {
            return 0.0f;
        }
        
        if (dt < FADE_IN_DURATION)
        {
            dt = (FADE_IN_DURATION - dt) / FADE_IN_DURATION;
            return 1.0f * dt * dt * mLineHeight;
        }

        return 0.0f;
    }

    /// <summary>
    /// Eases in over 0.5 s, holds at 1 until 4 s, then eases out to 0 at 5 s. At 0.25 s or at 4.5 s
    /// the alpha is 0.75.
    /// </summary>
    float GetAlpha(float t0, float t1)
    {
        float dt;

        dt = t1 - t0;
        if (dt < 0.0f)
        {
            return 0.0f;
        }

        if (dt < FADE_IN_DURATION)
        {
            dt = (FADE_IN_DURATION - dt) / FADE_IN_DURATION;
            return 1.0f - dt * dt;
        }

        if (dt < TOTAL_DURATION - FADE_OUT_DURATION)
        {
            return 1.0f;
        }

        if (dt < TOTAL_DURATION)
        {
            dt = 1.0f - (TOTAL_DURATION - dt) / FADE_OUT_DURATION;
            return 1.0f - dt * dt;
        }

        return 0.0f;
    }
}
