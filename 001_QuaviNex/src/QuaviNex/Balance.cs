/*
 * Holds a balance parsed from JSON by the base class; charge, free and total are each read with
 * getInt at construction, total is read rather than summed, and the getters return those values.
 */
namespace QuaviNex
{
	/// <summary>
	/// Balance: paid part (charge), free part and their total.
	/// </summary>
	public class Balance : PluginObjectBase
	{
		private const string KEY_CHARGE = "charge";
		private const string KEY_FREE = "free";
		private const string KEY_TOTAL = "total";

		private int mCharge;
		private int mFree;
		private int mTotal;

		public Balance(string json) : base(json)
		{
			mCharge = getInt(mJsonData, KEY_CHARGE);
			mFree = getInt(mJsonData, KEY_FREE);
			mTotal = getInt(mJsonData, KEY_TOTAL);
		}

		public int getCharge()
		{
			return mCharge;
		}

		public int getFree()
		{
			return mFree;
		}

		public int getTotal()
		{
			return mTotal;
		}
	}
}
