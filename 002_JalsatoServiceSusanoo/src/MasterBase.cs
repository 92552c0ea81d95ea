/*
 * Generic base for the lookup tables. A master class V derives from it, one V instance is created,
 * and Load turns a JSON array of rows into a dictionary of E keyed by K. The static instance field
 * belongs to each closed generic type, so every master keeps its own table. The static Get,
 * GetOrFail, All and Dump read that instance's data, so a V must be constructed and Load called
 * first; otherwise they throw NullReferenceException.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo
{
	public abstract class MasterBase<K, V, E> : IMaster
		where V : MasterBase<K, V, E>, new()
		where E : new()
	{
		protected static MasterBase<K, V, E> instance = null;

		protected Dictionary<K, E> data = null;

		public MasterBase()
		{
			// The most recently constructed V becomes the one the static accessors read.
			instance = this;
		}

		public virtual void OnLoad()
		{
		}

		/// <summary>
		/// Each row object becomes one E: a snake_case key sets the PascalCase property of the same
		/// name (keys without a property are skipped), and "id" is the row's key. OnLoad runs last.
		/// </summary>
		public void Load(JsonData pData)
		{
			// Rows go into a fresh dictionary that replaces data only after every row is parsed,
			// so an exception mid-load leaves the previous table in place. A row lacking "id" is
			// keyed by default(K), and a repeated key keeps the later row.
			var rows = new Dictionary<K, E>();
			for (int i = 0; i < pData.Count; i++) {
				JsonData row = pData[i];
				E e = new E();
				K key = default(K);
				foreach (string name in row.Keys) {
					JsonData value = row[name];
					if (value == null) {
						continue;
					}
					string text = value.ToString();
					if (name == "id") {
						key = GetKey(text);
					}
					// The lookup includes non-public members, and GetSetMethod(true) returns the
					// protected setters the Element classes declare.
					PropertyInfo p = typeof(E).GetProperty(ToPascalCase(name), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					MethodInfo setter = p == null ? null : p.GetSetMethod(true);
					if (setter != null) {
						setter.Invoke(e, new object[] { ToValue(p.PropertyType, text) });
					}
				}
				rows[key] = e;
			}
			data = rows;
			OnLoad();
		}

		private static object ToValue(Type t, string text)
		{
			// Numeric text goes through Enum.ToObject, which also accepts numbers with no named
			// member. Other text must match a member name exactly.
			if (t.IsEnum) {
				long n;
				if (long.TryParse(text, out n)) {
					return Enum.ToObject(t, n);
				}
				return Enum.Parse(t, text);
			}
			// Invariant culture keeps decimal parsing independent of the device locale.
			return Convert.ChangeType(text, t, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static string ToPascalCase(string s)
		{
			if (s.Length == 1) {
				return s.ToUpper();
			}
			// Example: "rune_slot_num" becomes "RuneSlotNum". An empty segment, as from two
			// underscores in a row, makes Substring throw.
			string[] b = s.Split(new char[] { '_' });
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (string str in b) {
				sb.Append(string.Format("{0}{1}", str.Substring(0, 1).ToUpper(), str.Substring(1)));
			}
			return sb.ToString();
		}

		private static K GetKey(string value)
		{
			Type t = typeof(K);
			// K must expose a public static Parse(string). A failing Parse surfaces wrapped in
			// TargetInvocationException.
			var m = t.GetMethod("Parse", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, new Type[] { typeof(string) }, null);
			if (m == null)
				throw new Exception("no Parse method for " + t.FullName);
			return (K)m.Invoke(t, new object[] { value });
		}

		public static E Get(K id)
		{
			E ret;
			// A missing id leaves ret as default(E), which is null for the Element classes.
			instance.data.TryGetValue(id, out ret);
			return ret;
		}

		public static E GetOrFail(K id)
		{
			var ret = Get(id);
			if (ret == null)
				throw new ArgumentException("no master " + typeof(E).Name + " for id " + id);
			return ret;
		}

		public static IEnumerable<E> All
		{
			get {
				var ret = instance.data;
				// Values is the live collection in dictionary order, which is unspecified; callers
				// that need an order sort it.
				return ret.Values;
			}
		}

		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			// Reports the properties of the master type V on this instance, not the rows.
			foreach (PropertyInfo p in typeof(V).GetProperties()) {
				if (b.Length != 0)
					b.Append(",");
				b.Append(p.Name + "=" + p.GetValue(this, null));
			}
			return b.ToString();
		}

		public static string Dump()
		{
			StringBuilder b = new StringBuilder();

			foreach (E e in instance.data.Values) {
				b.Append(e.ToString() + System.Environment.NewLine);
			}
			return b.ToString();
		}
	}
}
