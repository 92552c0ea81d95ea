// Stand-in for the GG library's keyword filter (QuaviNex.KeywordFilter): no NG words are served, so once the list is updated every word matches (passes).
using System;
using System.Collections.Generic;

namespace QuaviNex
{
	public class KeywordFilter
	{
		// MATCH: the word passed the list; UNKNOWN: no list yet.
		public enum Result { MATCH, UNKNOWN }

		public static class Service
		{
			const int CODE_NOT_AUTHORIZED = 14;

			static string uuid;
			static bool authorized;
			static bool listUpdated;

			public static void InitializeService(string key, string secret, Dictionary<string, string> parameters)
			{
				if (uuid == null) uuid = Guid.NewGuid().ToString();
			}

			public static void Authorize(string request, Action onSuccess, Action<int, string> onFailure)
			{
				if (uuid == null)
				{
					if (onFailure != null) onFailure(CODE_NOT_AUTHORIZED, "service is not initialized");
					return;
				}
				authorized = true;
				if (onSuccess != null) onSuccess();
			}

			public static void UpdateKeywordList(Action onSuccess, Action<int, string> onFailure)
			{
				if (!authorized)
				{
					if (onFailure != null) onFailure(CODE_NOT_AUTHORIZED, "not authorized");
					return;
				}
				listUpdated = true;
				if (onSuccess != null) onSuccess();
			}

			public static string GetUUID()
			{
				return uuid;
			}

			public static void Filter(string word, Action<Result> onResult)
			{
				onResult(listUpdated ? Result.MATCH : Result.UNKNOWN);
			}
		}
	}
}
