// Stand-in for the game's LitJson fork (Jalsato.Ville.LitJson.JsonMapper): the LitJson package parses and writes; typed reads fill public fields, also of dictionaries with non-string keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Lit = LitJson;

namespace Jalsato.Ville.LitJson
{
	public class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			if (json == null) throw new ArgumentNullException("json");
			return JsonData.Wrap(Lit.JsonMapper.ToObject(json));
		}

		public static T ToObject<T>(string json)
		{
			if (json == null) throw new ArgumentNullException("json");
			return (T)Map(Lit.JsonMapper.ToObject(json), typeof(T));
		}

		public static string ToJson(object obj)
		{
			return Lit.JsonMapper.ToJson(obj);
		}

		static object Map(Lit.JsonData data, Type type)
		{
			Type nullable = Nullable.GetUnderlyingType(type);
			if (data == null) return type.IsValueType && nullable == null ? Activator.CreateInstance(type) : null;
			if (nullable != null) type = nullable;
			if (type == typeof(JsonData) || type == typeof(object)) return JsonData.Wrap(data);
			if (type == typeof(Lit.JsonData)) return data;
			if (!data.IsObject && !data.IsArray) return Scalar(Value(data), type);
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				Array array = Array.CreateInstance(element, data.Count);
				for (int i = 0; i < data.Count; i++) array.SetValue(Map(data[i], element), i);
				return array;
			}
			object obj = Activator.CreateInstance(type, true);
			Type generic = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
			if (generic == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				for (int i = 0; i < data.Count; i++) ((IList)obj).Add(Map(data[i], element));
				return obj;
			}
			if (generic == typeof(Dictionary<,>))
			{
				Type[] args = type.GetGenericArguments();
				foreach (string key in data.Keys) ((IDictionary)obj).Add(Scalar(key, args[0]), Map(data[key], args[1]));
				return obj;
			}
			foreach (string key in data.Keys)
			{
				FieldInfo field = type.GetField(key, BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
				{
					field.SetValue(obj, Map(data[key], field.FieldType));
					continue;
				}
				PropertyInfo property = type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
				if (property != null && property.CanWrite) property.SetValue(obj, Map(data[key], property.PropertyType), null);
			}
			return obj;
		}

		static object Value(Lit.JsonData data)
		{
			Lit.IJsonWrapper w = data;
			if (data.IsString) return w.GetString();
			if (data.IsInt) return w.GetInt();
			if (data.IsLong) return w.GetLong();
			if (data.IsDouble) return w.GetDouble();
			return w.GetBoolean();
		}

		static object Scalar(object value, Type type)
		{
			if (type.IsEnum) return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
