using System.Collections;

namespace QuaviNex
{
	/// <summary>
	/// Base of the objects the plugin answers with: holds the decoded JSON object. Subclasses
	/// read their fields from it; toJsonString encodes it back for calls into the plugin.
	/// </summary>
	public class PluginObjectBase
	{
		protected Hashtable mJsonData;

		public PluginObjectBase()
		{
		}

		/// <summary>
		/// JSON that does not decode to an object leaves mJsonData null.
		/// </summary>
		public PluginObjectBase(string json)
		{
			mJsonData = GGLVendor.MiniJSON.JsonDecode(json) as Hashtable;
		}

		public string toJsonString()
		{
			return GGLVendor.MiniJSON.JsonEncode(mJsonData);
		}

		/// <summary>
		/// Numbers arrive as doubles or digit strings; a missing value reads as 0.
		/// </summary>
		protected static int getInt(Hashtable data, string key)
		{
			return System.Convert.ToInt32(data[key]);
		}
	}
}
