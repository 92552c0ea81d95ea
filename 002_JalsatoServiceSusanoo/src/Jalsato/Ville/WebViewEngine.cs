/*
 * Lazily created singleton that owns one WebView GameObject and lays it out around an LWF area.
 * Init builds the view once, registers a handler the page can call to resize the margins, and then
 * applies the margins. The other methods forward loads, JavaScript, responses and visibility to
 * the view, and they do nothing while no view exists. SetEnabled only affects later Init calls.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Jalsato.Ville
{
	public class WebViewEngine
	{
		const float LWF_HEIGHT = 640f;
		public static WebViewEngine sInstance;
		WebView mWebView;
		bool mIsEnabled;

		WebViewEngine()
		{
			this.mIsEnabled = true;
			this.mWebView = null;
		}

		/// <summary>
		/// インスタンスの初期化
		/// </summary>
		/// <returns>The instance.</returns>
		public static WebViewEngine Instance {
			get {
				if (sInstance == null) {
					sInstance = new WebViewEngine();
				}
				return sInstance;
			}
		}

		/// <summary>
		/// ウエブビューの初期化
		/// </summary>
		public void Init(float lwfWidth, float lwfMarginTop, float lwfMarginBottom)
		{
			// Nothing is created while ErrorEngine is busy or the engine is disabled, so later
			// calls that check mWebView do nothing.
			if (ErrorEngine.IsBusy || !this.mIsEnabled)
			{
				return;
			}
			if (this.mWebView == null) {
				GameObject wWebView = new GameObject("WebView");
				this.mWebView = wWebView.AddComponent<WebView>();
				// This handler is registered only once, together with the view. The page sends
				// numbers as doubles, so each value is unboxed to double before it is narrowed to
				// float.
				this.mWebView.AddHandler("system.SetWebViewMargins", (System.Collections.Hashtable h) => {
					lwfWidth = (float)(double)h ["lwfWidth"];
					lwfMarginTop = (float)(double)h ["lwfMarginTop"];
					lwfMarginBottom = (float)(double)h ["lwfMarginBottom"];
					this.SetWebViewMargins(lwfWidth, lwfMarginTop, lwfMarginBottom);
				});
			}
			this.SetWebViewMargins (lwfWidth, lwfMarginTop, lwfMarginBottom);
		}

		/// <summary>
		/// ウエブビューのマージンの設定
		/// </summary>
		public void SetWebViewMargins (float lwfWidth, float lwfMarginTop, float lwfMarginBottom)
		{
			if (this.mWebView != null) {
				// The LWF area is centred horizontally: with a 1080-pixel screen and lwfWidth 640,
				// each side gets (1080 - 640) / 2 = 220, and a LWF area wider than the screen
				// clamps the margin to 0.
				int wMarginLR = (int)Math.Max(0, (Screen.width - lwfWidth)/2);
				int wMarginTop = (int)Math.Max(0, lwfMarginTop);
				int wMarginBottom = (int)Math.Max(0, lwfMarginBottom);
				this.mWebView.SetMargins(wMarginLR, wMarginTop, wMarginLR, wMarginBottom);
			}
		}
		public void Init(string url, float lwfWidth, float lwfMarginTop, float lwfMarginBottom)
		{
			Init (lwfWidth, lwfMarginTop, lwfMarginBottom);
			// Init may have returned without creating a view, so the URL is loaded only when a
			// view exists.
			if (this.mWebView != null) {
				this.mWebView.LoadURL(url);
			}
		}
		/// <summary>
		/// ウエブビューの破棄
		/// </summary>
		public void Destroy()
		{
			if (this.mWebView != null) {
				// Unity defers Object.Destroy to the end of the frame, so the component can still
				// be told to clean up on the next line.
				UnityEngine.Object.Destroy (this.mWebView.gameObject);
				this.mWebView.Destroy();
				this.mWebView = null;
			}
		}

		/// <summary>
		/// 次の通信先URLの読み込み
		/// </summary>
		/// <param name="nextUrl">Next URL.</param>
		public void LoadNextContents(string nextUrl)
		{
		}

		/// <summary>
		/// 次の通信先のURLの読み込み
		/// </summary>
		/// <param name="url">URL.</param>
		public void LoadNextUrl(string url)
		{
			if (this.mWebView != null) {
				this.mWebView.LoadURL(url);
			}
		}
		/// <summary>
		/// JavaScriptの実行
		/// </summary>
		/// <param name="js">Js.</param>
		public void EvaluateJs(string js)
		{
			if (this.mWebView != null) {
				this.mWebView.EvaluateJS(js);
			}
		}
		/// <summary>
		/// レスポンスの設定
		/// </summary>
		/// <param name="response">Response.</param>
		public void SetResponse(string response)
		{
			if (this.mWebView != null) {
				this.mWebView.SetResponse("https://game-api.example/rest/", response, "text/html", "utf-8", LoadNextContents);
			}
		}
		/// <summary>
		/// 表示の設定
		/// </summary>
		/// <param name="isVisible">If set to <c>true</c> is visible.</param>
		public void SetVisibility(bool isVisible)
		{
			if (this.mWebView != null) {
				this.mWebView.GetComponentInChildren<WebView>().SetVisibility(isVisible);
			}
		}
		/// <summary>
		/// 有効設定
		/// </summary>
		/// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
		public void SetEnabled(bool isEnabled)
		{
			this.mIsEnabled = isEnabled;
		}
	}
}
