/*
 * LWF screen that shows a WebView over a centered information layout. Init reads the required
 * "open_url" and the optional "init_webview" initializer from a Hashtable. OnPostLoad scales the
 * LWF to the screen, computes the WebView's pixel frame, then either points the shared
 * WebViewEngine at a remote URL or reads a local file and passes its text in. It then runs the
 * initializer and shows the view. Destroy tears down the shared WebViewEngine, and TryPopEvent
 * plays a sound on close and escape.
 */
using System.Collections;
using LWF;
using Jalsato.Service.Eden;
using Jalsato.Ville;
using UnityEngine;
using System.IO;
using System.Text;

public class LwfCommonInformation : LwfIntegration
{

    public delegate void WebViewInitializer(WebView webView);

    public const float WEBVIEW_INFO_MARGIN_TOP = 0f;
    public const float WEBVIEW_INFO_MARGIN_BOTTOM = 0f;
    public const float WEBVIEW_INFO_WIDTH = 0f;

    // for iPad
    public const int WEBVIEW_INFO_MARGIN_LEFT_IPAD = 0;
    public const int WEBVIEW_INFO_MARGIN_TOP_IPAD = 0;
    public const int WEBVIEW_INFO_MARGIN_RIGHT_IPAD = 0;
    public const int WEBVIEW_INFO_MARGIN_BOTTOM_IPAD = 0;

    // for iPad Retina
    public const int WEBVIEW_INFO_MARGIN_LEFT_IPAD_RETINA = 0;
    public const int WEBVIEW_INFO_MARGIN_TOP_IPAD_RETINA = 0;
    public const int WEBVIEW_INFO_MARGIN_RIGHT_IPAD_RETINA = 0;
    public const int WEBVIEW_INFO_MARGIN_BOTTOM_IPAD_RETINA = 0;

    public const float WEBVIEW_FULL_MARGIN_TOP = 0f;
    public const float WEBVIEW_FULL_MARGIN_BOTTOM = 0f;
    public const float WEBVIEW_FULL_WIDTH = 0f;

    /// <summary>
    /// These values are in virtual layout units; OnPostLoad multiplies them by scaleMagnification
    /// to get pixels.
    /// </summary>
    public const float WEBVIEW_WIDTH = 780f;
    public const float WEBVIEW_HEIGHT = 480f;
    public const float WEBVIEW_MARGIN_TOP = 104f;
    public const float WEBVIEW_MARGIN_BOTTOM = 56f;

    private string openUrl;
    WebViewInitializer webviewInit;

    public LwfCommonInformation() {}

    public override void Destroy()
    {
        WebViewEngine.Instance.Destroy();
        base.Destroy();
    }

    public override void Init(Database db,
                              string lwfName,
                              object pData,
                              System.Action pOnEnterFrameCallback)
    {
        UseCombinedMeshRenderer();
        base.Init(db, lwfName, pData, pOnEnterFrameCallback);
        // Lets an escape press close this screen; TryPopEvent plays its sound.
        base.CanEscape = true;


        Hashtable hash = (Hashtable)pData;
        // A missing "open_url" key makes the indexer return null, and calling ToString on it
        // throws.
        openUrl = hash["open_url"].ToString();

        if (hash.ContainsKey("init_webview"))
        {
            // The value must be a WebViewInitializer, or this cast throws.
            webviewInit = (WebViewInitializer)hash["init_webview"];
        }

    }

    public void LoadNextUrl(string url)
    {
        WebViewEngine.Instance.LoadNextUrl(url);
    }
    public void EvaluateJs(string js)
    {
        WebViewEngine.Instance.EvaluateJs(js);
    }

    public override void OnPostLoad(object obj)
    {
        base.OnPostLoad(obj);
        LWFTypeScriptCompatibleObject.FitToTSCordinates(this);

        int virtualWidth;
        int virtualHeight;
        bool retina;
        LwfUI.GetScreenVirtualSize(out virtualWidth, out virtualHeight, out retina);

        // Maps virtual height to pixels. For example, Screen.height 1280 with virtualHeight 640
        // gives 2.
        float scaleBase = (float)UnityEngine.Screen.height / virtualHeight;
        lwf.property.Scale(scaleBase, scaleBase);

        float lwfScale = 1f;
        if (retina)
        {
            // On retina, the root movie is drawn at 1.5x inside the virtual space.
            lwfScale = 1.5f;
        }

        var rootMovie = lwf.rootMovie;
        float w = virtualWidth / lwfScale;
        float h = virtualHeight / lwfScale;
        float lwfWidth = lwf.width;
        float lwfHeight = lwf.height;
        rootMovie.scaleX = rootMovie.scaleY = lwfScale;
        // Centers the movie. For example, virtualWidth 1136, lwfScale 1 and lwf.width 960 give x =
        // (1136 - 960) / 2 = 88.
        rootMovie.x = (w - lwfWidth) / 2f * lwfScale;
        rootMovie.y = (h - lwfHeight) / 2f * lwfScale;

        // =====
        // WebView表示
        // =====

        float scaleMagnification = scaleBase * lwfScale;
        // Example: with scaleBase 2 and lwfScale 1, width = 780 * 2 = 1560 pixels.
        float width = WEBVIEW_WIDTH * scaleMagnification;
        // Splits the space left around a 640-unit block evenly. Screen.height 1536 at
        // magnification 2 gives (1536 - 1280) / 2 = 128, so marginTop = 128 + 208 = 336 and
        // marginBottom = 128 + 112 = 240.
        float marginY = (float)((UnityEngine.Screen.height - 640f * scaleMagnification) / 2.0);
        float marginTop = marginY + WEBVIEW_MARGIN_TOP * scaleMagnification;
        float marginBottom = marginY + WEBVIEW_MARGIN_BOTTOM * scaleMagnification;

        // ローカルのコンテンツなら
        bool isLocal = string.Compare(openUrl, "about:blank", true) != 0
            && openUrl.IndexOf("http:") != 0
            && openUrl.IndexOf("https:") != 0 ;

        // Any URL that is not "about:blank" (case-insensitive) and does not start with lower-case
        // "http:" or "https:" is treated as a local file path. That file is read as UTF-8 and
        // passed to the WebView as its content.
        if (isLocal)
        {
            // 初期のURLを指定しないで初期化
            WebViewEngine.Instance.Init(width, marginTop, marginBottom);
            // Htmlファイルの中身を取得
            string text = File.ReadAllText(openUrl, new UTF8Encoding(false));
            // ローカルコンテンツを設定
            WebViewEngine.Instance.SetResponse(text);
        }

        // ローカルでない場合
        else
        {
            // Remote URLs and about:blank are loaded directly by the WebView.
            WebViewEngine.Instance.Init(openUrl, width, marginTop, marginBottom);
        }

        if (webviewInit != null)
        {
            // The initializer gets the shared WebView after it is initialized but before it is
            // made visible.
            webviewInit(WebView.SharedInstance());
        }

        // 最後にViewを表示
        WebViewEngine.Instance.SetVisibility(true);
    }

    public override bool TryPopEvent(out EventInfo ev)
    {
        var result = base.TryPopEvent(out ev);
        if(result == true && ev != null)
        {
            switch (ev.Name)
            {
                case "ClosePress" :
                    // Close and escape play the same sound; the event is still returned to the
                    // caller.
                    SusanooSoundEngine.GetInstance().Play(91);
                    break;
                case "EscapePress":
                    SusanooSoundEngine.GetInstance().Play(91);
                    break;
            }
        }
        return result;
    }
}
