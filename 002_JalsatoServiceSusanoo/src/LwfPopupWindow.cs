/*
 * LWF popup window driven by a Data object. The Data constructor enlarges the window for long
 * messages and, when given a URL, starts a WebView sized from a per-window table. The static mData
 * holds the current popup's Data for the button handlers; Init and OnPostLoad set it, so only one
 * popup's data is live at a time. LWF events drive the sequence. ShowEnd moves the label to its
 * END state and runs PrePopup. OkPress and CancelPress choose a callback. HidePrev hides the
 * popup, unless KeepShowing is set. Done runs PostPopup and then the chosen callback.
 */
using System;
using LWF;
using Jalsato.Service.Eden;
using Jalsato.Ville;

public class LwfPopupWindow : LwfIntegration
{
    public class Data
    {
        public string WindowType;
        public string BackgroundType;
        public string Label;
        public string Message;
        public string Message2;
        public string Message3;
        public string Message4;

        public int Value1;
        public int Value2;
        public int Value3;
        public int Value4;

        public int Level;
        public int Rarity;

        public bool IsWebView;

        public PostPopupDelegator PostPopup;
        public PrePopupDelegator PrePopup;

        /// <summary>
        /// These three fields are private, so button callbacks can only be supplied through the
        /// constructor.
        /// </summary>
        ButtonDelegator OkPopup;
        ButtonDelegator CancelPopup;
        ButtonDelegator TappedPopup;

        public bool KeepShowing;

        private enum WebviewWindowInfo
        {
            MARGIN_TOP,
            MARGIN_BOTTOM,
            OK_HEIGHT,
            WIDTH
        }

        /// <summary>
        /// Rows follow WindowType order (SS, S, M, L) and columns follow WebviewWindowInfo order.
        /// For example, M with an OK label gives height 255 + 27 = 282 and width 368.
        /// </summary>
        readonly private int[,] WEBVIEW_WINDOW_INFO = new int[,]
        {
            {311, 291, 13, 418},
            {275, 275, 24, 368},
            {255, 255, 27, 368},
            {167, 167, 60, 430}
        };

        public Data(
            WindowType windowType = LwfPopupWindow.WindowType.SS,
            BackgroundType backgroundType = LwfPopupWindow.BackgroundType.NORMAL,
            Label label = LwfPopupWindow.Label.SHOW,
            string message = "An unknown error occurred.",
            string message2 = "",
            string message3 = "",
            string message4 = "",
            int value1 = 0,
            int value2 = 0,
            int value3 = 0,
            int value4 = 0,
            int level = 0,
            int rarity = 0,
            string openUrl = null,
            PrePopupDelegator prePopup = null,
            PostPopupDelegator postPopup = null,
            ButtonDelegator okPopup = null,
            ButtonDelegator cancelPopup = null,
            Boolean keepShowing = false
            )
        {
            // Null messages become empty strings, so the length arithmetic below never sees null.
            Message = message == null ? String.Empty : message;
            Message2 = message2 == null ? String.Empty : message2;
            Message3 = message3 == null ? String.Empty : message3;
            Message4 = message4 == null ? String.Empty : message4;
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
            Level = level;
            Rarity = rarity;
            PrePopup = prePopup;
            PostPopup = postPopup;
            OkPopup = okPopup;
            CancelPopup = cancelPopup;
            Label = label.ToString();
            IsWebView = false;

            if (backgroundType == LwfPopupWindow.BackgroundType.NORMAL)
            {
                // Counts lines from removed characters, so each newline adds
                // Environment.NewLine.Length. With "\n", "a\nb\nc" gives 2 + 1 = 3.
                int msg_num = Message.Length - Message.Replace(Environment.NewLine, string.Empty).Length + 1;

                // A label containing "OK" counts the button as one more line.
                if(Label.Length - Label.Replace("OK", string.Empty).Length >= 1 ) msg_num++;
                // The checks cascade and only ever enlarge the window. SS with 6 lines becomes S,
                // then M, then L; SS with 3 lines stops at S.
                if(windowType == LwfPopupWindow.WindowType.SS && msg_num > 1) windowType = LwfPopupWindow.WindowType.S;
                if(windowType == LwfPopupWindow.WindowType.S && msg_num > 3) windowType = LwfPopupWindow.WindowType.M;
                if(windowType == LwfPopupWindow.WindowType.M && msg_num > 5) windowType = LwfPopupWindow.WindowType.L;
            }
            WindowType = windowType.ToString();
            BackgroundType = backgroundType.ToString();

            if(openUrl != null)
            {
                // Only Message and Message2 are cleared for WebView popups; Message3 and Message4
                // stay.
                Message = String.Empty;
                Message2 = String.Empty;
                IsWebView = true;
                // Uses windowType after any enlargement above, so the WebView matches the window
                // actually shown.
                int height = WEBVIEW_WINDOW_INFO[(int)windowType,(int)WebviewWindowInfo.MARGIN_BOTTOM];
                if(Label.Contains("OK")) height += WEBVIEW_WINDOW_INFO[(int)windowType,(int)WebviewWindowInfo.OK_HEIGHT];
                WebViewEngine.Instance.Init(openUrl, WEBVIEW_WINDOW_INFO[(int)windowType,(int)WebviewWindowInfo.WIDTH],WEBVIEW_WINDOW_INFO[(int)windowType,(int)WebviewWindowInfo.MARGIN_TOP], height);
            }
            KeepShowing = keepShowing;
        }

        public void OkPress()
        {
            TappedPopup = OkPopup;
        }
        public void CancelPress()
        {
            TappedPopup = CancelPopup;
        }

        /// <summary>
        /// Runs the chosen callback once and clears it, so a repeated Done does nothing. If neither
        /// OkPress nor CancelPress ran, nothing is called.
        /// </summary>
        public void ButtonPress()
        {
            if (TappedPopup != null)
            {
                TappedPopup();
                TappedPopup = null;
            }
        }
    }

    //MAX文字数 ウィンドウタイプによって変わるので適時調整
    private const int WINDOWTYPE_MAX_NEWLINE_SS = 1;
    private const int WINDOWTYPE_MAX_NEWLINE_S  = 3;
    private const int WINDOWTYPE_MAX_NEWLINE_M  = 5;
    public static Data mData;

    public enum BackgroundType
    {
        NORMAL = 0,
        MAGICBERRY, // まほうのきのみ
        MAGICBERRY_USE2, // まほうのきのみ2(育成も)
        MAGICBERRY_TO_ANIMAL_MAX,// ごさいで まほうのきのみ
        MAGICBERRY_TO_ANIMAL_MAX_SALE,// ごさいで まほうのきのみ + きかなまんかい
        MAGICBERRY_TO_ITEM_MAX,// いっぱいで まほうのきのみ
        MAGICBERRY_TO_PLANT_MAX,// しょくぶつ まほうのきのみ
        MAGICBERRY_TO_BREEDING_MAX,// ずかん まほうのきのみ
        MAGICBERRY_USE,   // まほうのきのみ(使用用)
        ANIMAL_ENCOUNTER, // 動物登場
        ANIMAL_DROP, // 生産品ドロップ
        EVOLUTION_BOX, // 進化BOX見つかった
        ALERT, // アラート
        FOLLOW_AFTER_MINIGAME, // ミニゲーム結果
    }
    public enum WindowType
    {
        SS,
        S,
        M,
        L,
    }
    public enum Label
    {
        SHOW,
        SHOW_OK,
        SHOW_OK_CANCEL,
        SHOW_END,
        SHOW_OK_END,
        SHOW_OK_CANCEL_END,
        SHOW_STOP,
        SHOW_STOP_END,
        SHOW_OK_STOP,
        SHOW_OK_STOP_END,
        SHOW_OK_STOP_DONE,
        HIDE,
    }
    public delegate void PrePopupDelegator();
    public delegate void PostPopupDelegator();
    public delegate void ButtonDelegator();

    public override void UpdateView()
    {
        base.UpdateView();
        // Binds each LWF frame and text name to its PresentationPopupWindowModel field.
        SetTextMovieData <PresentationPopupWindowModel> mSetTextMovieData = new SetTextMovieData<PresentationPopupWindowModel>(this, PresentationPopupWindowModel.Get);
        mSetTextMovieData.SetFrame("PopupWindow_BgL_Frame", "BgL");
        mSetTextMovieData.SetFrame("PopupWindow_BgM_Frame", "BgM");
        mSetTextMovieData.SetFrame("PopupWindow_BgSS_Frame", "BgSS");
        mSetTextMovieData.SetFrame("PopupWindow_BgS_Frame", "BgS");
        mSetTextMovieData.SetFrame("PopupWindow_Mc_Frame", "Mc");
        mSetTextMovieData.SetText("PopupWindow_MessageL_Text", "MessageL", "PopupWindow_MessageL");
        mSetTextMovieData.SetText("PopupWindow_MessageM2_Text", "MessageM2", "PopupWindow_MessageM2");
        mSetTextMovieData.SetText("PopupWindow_MessageM3_Text", "MessageM3", "PopupWindow_MessageM3");
        mSetTextMovieData.SetText("PopupWindow_MessageM_Text", "MessageM", "PopupWindow_MessageM");
        mSetTextMovieData.SetText("PopupWindow_MessageSS_Text", "MessageSS", "PopupWindow_MessageSS");
        mSetTextMovieData.SetText("PopupWindow_MessageS_Text", "MessageS", "PopupWindow_MessageS");
        mSetTextMovieData.SetText("PopupWindow_SaleTitle_Text", "SaleTitle", "PopupWindow_SaleTitle");
        mSetTextMovieData.SetFrame("PopupWindow_Window_Frame", "Window");
    }

    public override Type[] GetUsePresentationModels()
    {
        return new Type[]
        {
            typeof(PresentationPopupWindowModel)
        };
    }
    public void OkPress(object pData)
    {
        // Only records the choice; the callback itself runs later in Done.
        SusanooSoundEngine.GetInstance().Play(91);
        mData.OkPress();
    }

    public void CancelPress(object pData)
    {
        SusanooSoundEngine.GetInstance().Play(91);
        mData.CancelPress();
    }

    public void Done(object pData)
    {
        // PostPopup always runs before the button callback.
        if (mData.PostPopup != null) mData.PostPopup();
        mData.ButtonPress();
    }

    public void ShowEnd(object pData)
    {
        // Maps each open label to its END counterpart. Labels without a mapping, such as HIDE or
        // those already ending in END, are left unchanged.
        PresentationPopupWindowModel model = PresentationPopupWindowModel.Get(true);
        if (model.Window  == Label.SHOW.ToString())
        {
            model.Window = Label.SHOW_END.ToString();
        }
        else if (model.Window  == Label.SHOW_OK.ToString())
        {
            model.Window = Label.SHOW_OK_END.ToString();
        }
        else if (model.Window == Label.SHOW_OK_CANCEL.ToString())
        {
            model.Window = Label.SHOW_OK_CANCEL_END.ToString();
        }
        else if (model.Window == Label.SHOW_STOP.ToString())
        {
            model.Window = Label.SHOW_STOP_END.ToString();
        }
        else if (model.Window == Label.SHOW_OK_STOP.ToString())
        {
            model.Window = Label.SHOW_OK_STOP_END.ToString();
        }

        // The WebView is shown only once the show animation has ended.
        if (mData.IsWebView) WebViewEngine.Instance.SetVisibility(true);

        model.Save(true);
        if (mData.PrePopup != null) mData.PrePopup();
    }

    public void HidePrev(object pData)
    {
        var model = PresentationPopupWindowModel.Get(true);
        // With KeepShowing, the model is saved unchanged and Done runs at once, so callbacks fire
        // without hiding the window. Otherwise Done is not called here.
        if(mData.KeepShowing)
        {
            model.Save(true);
            Done(pData);
            return;
        }
        model.Window = Label.HIDE.ToString();
        model.Save(true);
        // Destroys the WebView created by the Data constructor.
        if (mData.IsWebView) WebViewEngine.Instance.Destroy();
    }
    
    public override void Init(Database db, string lwfPath, object pData, System.Action pOnEnterFrameCallback)
    {
        // pData must be a Data or this cast throws. FOLLOW_AFTER_MINIGAME popups skip the combined
        // mesh renderer.
        mData = (Data)pData;
        if (mData.BackgroundType != BackgroundType.FOLLOW_AFTER_MINIGAME.ToString()) UseCombinedMeshRenderer();
        UseDrawMeshRenderer();
        base.Init(db, lwfPath, pData, pOnEnterFrameCallback);
    }

    public override void OnPostLoad(object obj)
    {
        base.OnPostLoad(obj);
        // Overwrites mData again, so the object passed here must also be a Data.
        mData = (Data) obj;
        new PresentationPopupWindowModule().Init(obj);

        LWFTypeScriptCompatibleObject.FitToTSCordinates(this);
        int virtualWidth;
        int virtualHeight;
        bool retina;
        LwfUI.GetScreenVirtualSize(out virtualWidth, out virtualHeight, out retina);

        // Integer division rounds the screen height down to even before scaling, so 1125 becomes
        // 1124.
        float scaleBase = (float)(UnityEngine.Screen.height / 2 * 2) / virtualHeight;
        lwf.property.Scale(scaleBase, scaleBase);

        float lwfScale = 1f;
        if (retina)
        {
            lwfScale = 1.5f;
        }

        var rootMovie = lwf.rootMovie;
        float w = virtualWidth / lwfScale;
        float h = virtualHeight / lwfScale;
        float lwfWidth = lwf.width;
        float lwfHeight = lwf.height;
        rootMovie.scaleX = rootMovie.scaleY = lwfScale;
        rootMovie.x = (w - lwfWidth) / 2f * lwfScale;
        rootMovie.y = (h - lwfHeight) / 2f * lwfScale;
    }
}
