// Stand-in for the native web-view plug-in (WebView component): no page is rendered; it keeps what it was told to show and its script handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WebView : MonoBehaviour
{
	static WebView current;
	static readonly List<WebView> views = new List<WebView>();

	readonly Dictionary<string, Action<Hashtable>> handlers = new Dictionary<string, Action<Hashtable>>();

	// What the view shows (host side: the player lists it).
	public string Url { get; private set; }
	public bool Visible { get; private set; }

	// Host side: the view shown on top (the last created of those visible), or null.
	public static WebView Shown
	{
		get { return views.FindLast(v => v != null && v.Visible); }
	}

	// The view created last, or a new one.
	public static WebView SharedInstance()
	{
		if (current == null) current = new GameObject("WebView").AddComponent<WebView>();
		return current;
	}

	void Awake()
	{
		current = this;
		views.Add(this);
	}

	public void AddHandler(string name, Action<Hashtable> handler)
	{
		handlers[name] = handler;
	}

	// Host side: what a page's script does when it calls a handler by name; false if the page has none by that name.
	public bool CallHandler(string name, Hashtable args)
	{
		Action<Hashtable> handler;
		if (!handlers.TryGetValue(name, out handler)) return false;
		handler(args);
		return true;
	}

	public void LoadURL(string url)
	{
		Url = url;
	}

	public void SetResponse(string baseUrl, string html, string mimeType, string encoding, Action<string> onNext)
	{
		Url = baseUrl;
	}

	public void EvaluateJS(string js)
	{
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
	}

	public void SetVisibility(bool visible)
	{
		Visible = visible;
	}

	public void Destroy()
	{
		Visible = false;
		handlers.Clear();
		views.Remove(this);
		if (current == this) current = null;
	}
}
