// Stand-in for the Facebook SDK for Unity (FB, FBResult, Facebook.HttpMethod): no Facebook app on the device, so login ends not logged in and Graph calls fail.
using System;
using System.Collections.Generic;

namespace Facebook
{
	public enum HttpMethod { GET }
}

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB
{
	const string NOT_LOGGED_IN = "Facebook user is not logged in";

	public static bool IsLoggedIn { get { return false; } }
	public static string UserId { get { return string.Empty; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
	{
		if (onInitComplete != null) onInitComplete();
	}

	// The login dialog is closed without logging in (no error, not logged in).
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		if (callback != null) callback(new FBResult(string.Empty, null));
	}

	public static void Logout()
	{
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		if (callback != null) callback(new FBResult(string.Empty, NOT_LOGGED_IN));
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
		string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
		Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		if (callback != null) callback(new FBResult(string.Empty, NOT_LOGGED_IN));
	}
}
