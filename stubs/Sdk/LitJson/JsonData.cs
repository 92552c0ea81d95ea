// Stand-in for the game's LitJson fork (Jalsato.Ville.LitJson.JsonData): wraps the LitJson package's JsonData; a missing key reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Lit = LitJson;

namespace Jalsato.Ville.LitJson
{
	public class JsonData : IEnumerable
	{
		internal readonly Lit.JsonData inner;

		public JsonData() { inner = new Lit.JsonData(); }
		JsonData(Lit.JsonData data) { inner = data; }

		internal static JsonData Wrap(Lit.JsonData data) { return data == null ? null : new JsonData(data); }
		static Lit.JsonData Unwrap(JsonData data) { return data == null ? null : data.inner; }
		Lit.IJsonWrapper W { get { return inner; } }

		public static implicit operator JsonData(Lit.JsonData data) { return Wrap(data); }
		public static implicit operator JsonData(bool value) { return new JsonData(new Lit.JsonData(value)); }
		public static implicit operator JsonData(int value) { return new JsonData(new Lit.JsonData(value)); }
		public static implicit operator JsonData(long value) { return new JsonData(new Lit.JsonData(value)); }
		public static implicit operator JsonData(ulong value) { return new JsonData(new Lit.JsonData(unchecked((long)value))); }
		public static implicit operator JsonData(double value) { return new JsonData(new Lit.JsonData(value)); }
		public static implicit operator JsonData(string value) { return new JsonData(new Lit.JsonData(value)); }

		// Numbers convert between the numeric kinds (the parser keeps small numbers as int, large as long).
		public static explicit operator string(JsonData data) { return data == null ? null : data.GetString(); }
		public static explicit operator bool(JsonData data) { return data.GetBoolean(); }
		public static explicit operator byte(JsonData data) { return (byte)data.GetInt(); }
		public static explicit operator ushort(JsonData data) { return (ushort)data.GetInt(); }
		public static explicit operator int(JsonData data) { return data.GetInt(); }
		public static explicit operator long(JsonData data) { return data.GetLong(); }
		public static explicit operator uint(JsonData data) { return (uint)data.GetLong(); }
		public static explicit operator ulong(JsonData data) { return unchecked((ulong)data.GetLong()); }
		public static explicit operator double(JsonData data) { return data.GetDouble(); }
		public static explicit operator float(JsonData data) { return (float)data.GetDouble(); }

		public JsonData this[string key]
		{
			get { return inner.ContainsKey(key) ? Wrap(inner[key]) : null; }
			set { inner[key] = Unwrap(value); }
		}

		public JsonData this[int index]
		{
			get { return Wrap(inner[index]); }
			set { inner[index] = Unwrap(value); }
		}

		public int Count { get { return inner.Count; } }
		public ICollection<string> Keys { get { return inner.Keys; } }
		public bool IsArray { get { return inner.IsArray; } }
		public bool IsBoolean { get { return inner.IsBoolean; } }
		public bool IsDouble { get { return inner.IsDouble; } }
		public bool IsInt { get { return inner.IsInt; } }
		public bool IsLong { get { return inner.IsLong; } }
		public bool IsObject { get { return inner.IsObject; } }
		public bool IsString { get { return inner.IsString; } }

		public bool ContainsKey(string key) { return inner.ContainsKey(key); }
		public int Add(JsonData value) { return inner.Add(Unwrap(value)); }
		public void Clear() { inner.Clear(); }
		public string ToJson() { return inner.ToJson(); }
		public override string ToString() { return inner.ToString(); }

		public string GetString() { return W.GetString(); }
		public bool GetBoolean() { return W.GetBoolean(); }
		public int GetInt() { return inner.IsInt ? W.GetInt() : Convert.ToInt32(Number(), CultureInfo.InvariantCulture); }
		public long GetLong() { return inner.IsLong ? W.GetLong() : Convert.ToInt64(Number(), CultureInfo.InvariantCulture); }
		public double GetDouble() { return inner.IsDouble ? W.GetDouble() : Convert.ToDouble(Number(), CultureInfo.InvariantCulture); }

		object Number()
		{
			if (inner.IsInt) return W.GetInt();
			if (inner.IsLong) return W.GetLong();
			if (inner.IsDouble) return W.GetDouble();
			throw new InvalidCastException("Instance of JsonData doesn't hold a number");
		}

		public IEnumerator GetEnumerator()
		{
			if (inner.IsArray)
			{
				for (int i = 0; i < inner.Count; i++) yield return Wrap(inner[i]);
			}
			else
			{
				foreach (string key in inner.Keys) yield return new KeyValuePair<string, JsonData>(key, Wrap(inner[key]));
			}
		}
	}
}
