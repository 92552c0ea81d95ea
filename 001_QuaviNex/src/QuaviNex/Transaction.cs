/*
 * Wraps one parsed history entry. Date and reason are taken as strings and are null when absent or
 * of another type; charge and free come through the base getInt. All four are fixed at
 * construction.
 */
using System.Collections;

namespace QuaviNex
{
	/// <summary>
	/// One history entry: date (yyyy-MM-dd...), reason, and the paid and free amounts.
	/// </summary>
	public class Transaction : PluginObjectBase
	{
		private const string KEY_DATE = "date";
		private const string KEY_REASON = "reason";
		private const string KEY_CHARGE = "charge";
		private const string KEY_FREE = "free";

		private string mDate;
		private string mReason;
		private int mCharge;
		private int mFree;

		public Transaction(Hashtable data)
		{
			mJsonData = data;
			mDate = mJsonData[KEY_DATE] as string;
			mReason = mJsonData[KEY_REASON] as string;
			mCharge = getInt(mJsonData, KEY_CHARGE);
			mFree = getInt(mJsonData, KEY_FREE);
		}

		public string getDate()
		{
			return mDate;
		}

		public string getReason()
		{
			return mReason;
		}

		public int getCharge()
		{
			return mCharge;
		}

		public int getFree()
		{
			return mFree;
		}
	}
}
