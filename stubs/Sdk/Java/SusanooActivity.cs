// Stand-in for the game activity's Java side (net.obtebex.tenmega.SusanooActivity): local notifications are kept as scheduled, none is shown.
using System.Collections.Generic;

namespace Sdk.Java
{
	public static class SusanooActivity
	{
		// Notification id -> (unix time, message).
		static readonly Dictionary<int, KeyValuePair<long, string>> scheduled = new Dictionary<int, KeyValuePair<long, string>>();

		public static void showLocalNotification(string message, long unixtime, int id)
		{
			scheduled[id] = new KeyValuePair<long, string>(unixtime, message);
		}

		public static void cancelLocalNotification(int id)
		{
			scheduled.Remove(id);
		}
	}
}
