// Stands in for the game server: JSON helpers over the LitJson package.
using System.Globalization;
using LitJson;

namespace GameServer
{
	public static class Json
	{
		/// <summary>The member, or null when absent or when d is not an object.</summary>
		public static JsonData Get(JsonData d, string key)
		{
			if (d == null || !d.IsObject || !d.ContainsKey(key)) {
				return null;
			}
			return d[key];
		}

		public static long Long(JsonData d, string key, long otherwise = 0)
		{
			JsonData v = Get(d, key);
			if (v == null) {
				return otherwise;
			}
			if (v.IsInt) {
				return (int)v;
			}
			if (v.IsLong) {
				return (long)v;
			}
			if (v.IsDouble) {
				return (long)(double)v;
			}
			long parsed;
			return long.TryParse(v.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : otherwise;
		}

		public static ulong ULong(JsonData d, string key)
		{
			JsonData v = Get(d, key);
			ulong parsed;
			return v != null && ulong.TryParse(v.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : (ulong)Long(d, key);
		}

		public static string Str(JsonData d, string key)
		{
			JsonData v = Get(d, key);
			return v == null ? null : v.ToString();
		}

		public static JsonData Object()
		{
			JsonData d = new JsonData();
			d.SetJsonType(JsonType.Object);
			return d;
		}

		public static JsonData Array()
		{
			JsonData d = new JsonData();
			d.SetJsonType(JsonType.Array);
			return d;
		}

		/// <summary>A success reply: status 1, error 0.</summary>
		public static JsonData Ok()
		{
			JsonData d = Object();
			d["status"] = 1;
			d["error"] = 0;
			return d;
		}

		/// <summary>
		/// Deep copy built member by member: LitJson caches the text of a value on its first
		/// ToJson and a change deeper down does not clear it, so live state is never serialised.
		/// </summary>
		public static JsonData Copy(JsonData d)
		{
			if (d == null) {
				return null;
			}
			if (d.IsObject) {
				JsonData copy = Object();
				foreach (string key in d.Keys) {
					copy[key] = Copy(d[key]);
				}
				return copy;
			}
			if (d.IsArray) {
				JsonData copy = Array();
				for (int i = 0; i < d.Count; i++) {
					copy.Add(Copy(d[i]));
				}
				return copy;
			}
			return d;
		}
	}
}
