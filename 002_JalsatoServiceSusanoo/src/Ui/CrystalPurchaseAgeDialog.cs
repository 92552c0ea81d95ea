/*
 * Shows an age-check dialog in one of two frames, chosen by name, and forwards button taps to
 * callbacks supplied to init. "YesNo" picks one of three text variants and calls onYes or onNo.
 * "OK" lays a WebView over part of the dialog and loads an HTML date picker that
 * generateAgeInputHtml builds from a template. The page reports selections through "system.Change"
 * messages into _y, _m and _d. OK destroys the web view and passes those three values to onOK.
 * Close also destroys any web view, then calls onClose and drops every stored callback.
 */
namespace Jalsato.Service.Susanoo.Ui {

using System;
using System.Collections;
using UnityEngine;
using LWF;
using Ville;

/**
 * 石購入年齢入力ダイアログ.
 */
internal class CrystalPurchaseAgeDialog : ViewBase {
    /// <summary>
    /// Position and size of the web view area in dialog units. They are multiplied by displayScale
    /// in init to get screen pixels.
    /// </summary>
    private const string HTML_FILE_NAME = "ext://input.html";
    private const float HTML_X = -200;
    private const float HTML_Y = 0;
    private const float HTML_W = 360;
    private const float HTML_H = 50;

    private WebView _webView;
    private int _y;
    private int _m;
    private int _d;
    private float _width;
    private float _height;
    private Action _onClose;
    private Action _onYes;
    private Action _onNo;
    private Action<int, int, int> _onOK;

    private float _mcScale = 1.0f;

    public CrystalPurchaseAgeDialog(Movie mc, int width, int height, bool isTablet) : base(mc) {
        if ( isTablet ) {
            _mcScale = 1.5f;
        }
        this.mc.scaleX = this.mc.scaleY = _mcScale;
        _width = width;
        _height = height;
        setX(width / 2);
        setY(height / 2);
    }

    public void init(string name, Action onClose, Action onYes, Action onNo, Action<int, int, int> onOK, string txt = null) {
        mc.GotoAndStop(name);
        // Runs the LWF once after the frame change so the new frame's instances, such as txt0,
        // exist before they are looked up.
        mc.lwf.Exec(0.0f, null, null);
        // A null txt shows txt1 only, the literal "WHETHER_OVER_19" shows txt2 only, and any other
        // string is written into txt0, which is then the only one shown.
        if ( name == "YesNo" ) {
            if ( txt == null ) {
                mc["txt0"].alpha = 0.0f;
                mc["txt1"].alpha = 1.0f;
                mc["txt2"].alpha = 0.0f;
            } else if ( txt == "WHETHER_OVER_19" ) {
                mc["txt0"].alpha = 0.0f;
                mc["txt1"].alpha = 0.0f;
                mc["txt2"].alpha = 1.0f;
            } else {
                mc["txt0"].alpha = 1.0f;
                mc["txt0"].SetText("txt", txt);
                mc["txt1"].alpha = 0.0f;
                mc["txt2"].alpha = 0.0f;
            }
        }
        _onClose = onClose;
        _onYes = onYes;
        _onNo = onNo;
        _onOK = onOK;
        // 閉じるボタン
        lwfSetEventHandler("onButtonClose", (m, b)=>{
            OnTap();
            // The web view's GameObject is destroyed along with the view, and the callbacks are
            // cleared, so later taps on the other handlers call nothing.
            if ( _webView != null ) {
                UnityEngine.Object.Destroy(_webView.gameObject);
                _webView.Destroy();
                _webView = null;
            }
            if ( _onClose != null ) {
                _onClose();
            }
            _onClose = null;
            _onYes = null;
            _onNo = null;
            _onOK = null;
        });
        if ( name == "YesNo" ) {
            // はいボタン
            lwfSetEventHandler("onButtonYes", (m, b)=>{
                OnTap();
                if ( _onYes != null ) {
                    _onYes();
                }
            });
            // いいえボタン
            lwfSetEventHandler("onButtonNo", (m, b)=>{
                OnTap();
                if ( _onNo != null ) {
                    _onNo();
                }
            });
        } else if ( name == "OK" ) {
            // Converts dialog units to screen pixels. For example, with Screen.width 1080, _width
            // 720 and _mcScale 1, displayScale is 1.5, so left = 540 - 300 = 240 and right = 1080
            // - (240 + 540) = 300. SetMargins takes distances from each screen edge.
            float displayScale = (_mcScale * Screen.width) / _width;
            int left = ((int)(Screen.width / 2 + HTML_X * displayScale));
            int top = ((int)(Screen.height / 2 + HTML_Y * displayScale));
            int right = ((int)(Screen.width  - (left + HTML_W * displayScale)));
            int bottom = ((int)(Screen.height - (top + HTML_H * displayScale)));
            // The web view and its HTML file are created only on the first OK init. A later call
            // reuses the existing view and only resets its margins and page.
            if ( _webView == null ) {
                _webView = new GameObject("crystalPurchaseAgeDialogWebView").AddComponent<WebView>();
                generateAgeInputHtml(displayScale);
            }
            _webView.SetMargins(left, top, right, bottom);
            _webView.LoadURL("file://" + FileUtility.GetTrueFilePath(HTML_FILE_NAME).Replace(" ", "%20"));
            // Each key that is present is parsed into the matching field; a value that is not an
            // integer string makes Int32.Parse throw a FormatException. Keys that are absent leave
            // the previous value.
            _webView.AddHandler("system.Change", (Hashtable h)=>{
                if ( h["y"] != null ) {
                    _y = Int32.Parse(h["y"].ToString());
                }
                if ( h["m"] != null ) {
                    _m = Int32.Parse(h["m"].ToString());
                }
                if ( h["d"] != null ) {
                    _d = Int32.Parse(h["d"].ToString());
                }
            });
            _webView.SetVisibility(true);
            // OKボタン
            lwfSetEventHandler("onButtonOK", (m, b)=>{
                OnTap();
                // The web view is torn down before onOK runs, so the callback receives the last
                // reported year, month and day.
                if ( _webView != null ) {
                    UnityEngine.Object.Destroy(_webView.gameObject);
                    _webView.Destroy();
                    _webView = null;
                }
                if ( _onOK != null ) {
                    _onOK(_y, _m, _d);
                }
            });
        }
    }

    /**
     * 生年月日入力欄のHTMLファイルを生成
     */
    private void generateAgeInputHtml(float s) {
        // Loads the HTML template from Resources and replaces its {YEAR_OPTIONS}, {MONTH_OPTIONS}
        // and {DAY_OPTIONS} placeholders with option lists.
        string htmlTxt = (Resources.Load("CrystalShop/birthday_html", typeof(TextAsset)) as TextAsset).text;
        int year, limit;
        string yearOptions, monthOptions, dayOptions;
        int y, m, d;

        year = DateTime.Now.Year;
        // Year options run from the current year, pre-selected, down to 20 years earlier, giving
        // 21 entries.
        limit = year - 20;
        yearOptions = "\n";
        yearOptions += "      <option value=\"" + year + "\" selected>" + year + "</option>\n";
        for ( y = year - 1; y >= limit; y-- ) {
            yearOptions += "      <option value=\"" + y + "\">" + y + "</option>\n";
        }
        htmlTxt = htmlTxt.Replace("{YEAR_OPTIONS}", yearOptions);
        monthOptions = "\n";
        for ( m = 1; m <= 12; m++ ) {
            monthOptions += "      <option value=\"" + m + "\">" + m + "</option>\n";
        }
        htmlTxt = htmlTxt.Replace("{MONTH_OPTIONS}", monthOptions);
        dayOptions = "\n";
        // Days are always 1 to 31, whatever month is chosen.
        for ( d = 1; d <= 31; d++ ) {
            dayOptions += "      <option value=\"" + d + "\">" + d + "</option>\n";
        }
        htmlTxt = htmlTxt.Replace("{DAY_OPTIONS}", dayOptions);
        // The generated page is written to HTML_FILE_NAME, which init then resolves and loads into
        // the web view.
        FileUtility.WriteText(HTML_FILE_NAME, htmlTxt);
        // These defaults match the picker's initial state: the current year is selected, and month
        // and day show their first option, 1. So OK without any change still reports a full date.
        _y = year;
        _m = 1;                      // 初期値
        _d = 1;                      // 初期値
    }
}

}
