namespace QuaviNex
{
	/// <summary>
	/// User ID (X User ID, decimal digits) and app ID of the GG library account.
	/// </summary>
	public class Xuid : PluginObjectBase
	{
		private const string KEY_XUID = "x_uid";
		private const string KEY_X_APP_ID = "x_app_id";

		private string mXuid;
		private string mXAppId;

		public Xuid(string xuid, string xAppId)
		{
			mXuid = xuid;
			mXAppId = xAppId;
		}

		/// <summary>
		/// The user ID is a string of decimal digits; missing keys give null.
		/// </summary>
		public Xuid(string json) : base(json)
		{
			mXuid = mJsonData[KEY_XUID] as string;
			mXAppId = mJsonData[KEY_X_APP_ID] as string;
		}

		public string getXuid()
		{
			return mXuid;
		}

		public string getXAppId()
		{
			return mXAppId;
		}
	}
}
