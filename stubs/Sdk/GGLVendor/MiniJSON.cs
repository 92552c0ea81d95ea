// Stand-in for the payment SDK's MiniJSON (GGLVendor.MiniJSON): Hashtable/ArrayList JSON, parsed and written by the LitJson package.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using LitJson;

namespace GGLVendor
{
	public class MiniJSON
	{
		/// <summary>
		/// Objects become Hashtable, arrays ArrayList, numbers double; text that is not JSON gives null.
		/// </summary>
		public static object JsonDecode(string json)
		{
			if (json == null) return null;
			try
			{
				return ToValue(JsonMapper.ToObject(json));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string JsonEncode(object json)
		{
			// The writer takes values only inside a container: write a one-element array and strip it.
			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb);
			writer.WriteArrayStart();
			Write(writer, json);
			writer.WriteArrayEnd();
			return sb.ToString(1, sb.Length - 2);
		}

		static object ToValue(JsonData data)
		{
			if (data == null) return null;
			IJsonWrapper w = data;
			if (data.IsObject)
			{
				Hashtable table = new Hashtable();
				foreach (string key in data.Keys) table[key] = ToValue(data[key]);
				return table;
			}
			if (data.IsArray)
			{
				ArrayList list = new ArrayList();
				for (int i = 0; i < data.Count; i++) list.Add(ToValue(data[i]));
				return list;
			}
			if (data.IsString) return w.GetString();
			if (data.IsBoolean) return w.GetBoolean();
			if (data.IsInt) return (double)w.GetInt();
			if (data.IsLong) return (double)w.GetLong();
			return w.GetDouble();
		}

		static void Write(JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.Write((string)null);
			}
			else if (value is string || value is char)
			{
				writer.Write(value.ToString());
			}
			else if (value is bool)
			{
				writer.Write((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteObjectStart();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteObjectEnd();
			}
			else if (value is IEnumerable)
			{
				writer.WriteArrayStart();
				foreach (object item in (IEnumerable)value) Write(writer, item);
				writer.WriteArrayEnd();
			}
			else if (value is float || value is double || value is decimal)
			{
				writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			else
			{
				writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
		}
	}
}
