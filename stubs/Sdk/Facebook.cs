// Stand-in for the Facebook SDK for Unity (FB, FBResult, Facebook.HttpMethod): Login signs in at once as the user of <persistentDataPath>/facebook.json, {"id": "<user id>", "friends": [{"id": "<id>", "installed": true, "picture": "<url>"}]} (no file: user 100000000000001, no friends), and the Graph queries are answered from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;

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
	static string userId;
	static string[] permissions = new string[0];

	public static bool IsLoggedIn { get { return userId != null; } }
	public static string UserId { get { return userId ?? string.Empty; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
	{
		if (onInitComplete != null) onInitComplete();
	}

	// The login dialog is accepted at once: the data's user signs in, granting the asked permissions.
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		JsonData data = Data();
		userId = data.ContainsKey("id") ? (string)data["id"] : "100000000000001";
		permissions = scope.Split(',');
		if (callback != null) callback(new FBResult(string.Empty, null));
	}

	public static void Logout()
	{
		userId = null;
		permissions = new string[0];
	}

	// "me/permissions": the granted permissions as 1s in one entry; "me/friends?fields=a,b": the data's
	// friends with their id and the asked fields they have (a picture as picture.data.url).
	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		if (callback == null) return;
		if (!IsLoggedIn)
		{
			callback(new FBResult(string.Empty, NOT_LOGGED_IN));
			return;
		}
		string[] parts = query.Split('?');
		string fieldList = parts.Skip(1).SelectMany(p => p.Split('&')).Where(p => p.StartsWith("fields=")).Select(p => p.Substring(7)).FirstOrDefault();
		string[] fields = fieldList == null ? new string[0] : fieldList.Split(',');
		JsonData list = new JsonData();
		list.SetJsonType(JsonType.Array);
		if (parts[0] == "me/permissions")
		{
			JsonData granted = new JsonData();
			granted.SetJsonType(JsonType.Object);
			foreach (string permission in permissions) granted[permission] = 1;
			list.Add(granted);
		}
		else if (parts[0] == "me/friends")
		{
			JsonData data = Data();
			JsonData friends = data.ContainsKey("friends") ? data["friends"] : new JsonData();
			for (int i = 0; friends.IsArray && i < friends.Count; i++)
			{
				JsonData friend = new JsonData();
				friend["id"] = friends[i]["id"];
				foreach (string field in fields.Where(f => friends[i].ContainsKey(f)))
				{
					JsonData value = friends[i][field];
					if (field == "picture")
					{
						value = new JsonData();
						value["data"] = new JsonData();
						value["data"]["url"] = friends[i][field];
					}
					friend[field] = value;
				}
				list.Add(friend);
			}
		}
		else
		{
			callback(new FBResult(string.Empty, "Unknown path components: /" + parts[0]));
			return;
		}
		JsonData answer = new JsonData();
		answer["data"] = list;
		callback(new FBResult(answer.ToJson(), null));
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
		string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
		Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		if (callback != null) callback(new FBResult(string.Empty, IsLoggedIn ? null : NOT_LOGGED_IN));
	}

	static JsonData Data()
	{
		string path = Path.Combine(Application.persistentDataPath, "facebook.json");
		return JsonMapper.ToObject(File.Exists(path) ? File.ReadAllText(path) : "{}");
	}
}
