namespace QuaviNex
{
	/// <summary>
	/// Age verification result: age group and registered birthday (empty if none).
	/// </summary>
	public class AgeVerification : PluginObjectBase
	{
		private const string KEY_GROUP = "group";
		private const string KEY_BIRTHDAY = "birthday";

		private int mGroup;
		private string mBirthday;

		public AgeVerification(string json) : base(json)
		{
			mGroup = getInt(mJsonData, KEY_GROUP);
			mBirthday = mJsonData[KEY_BIRTHDAY] as string;
		}

		public int getGroup()
		{
			return mGroup;
		}

		public string getBirthday()
		{
			return mBirthday;
		}
	}
}
