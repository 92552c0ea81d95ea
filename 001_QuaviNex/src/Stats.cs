/*
 * Reads Android storage state and free space by calling static methods on a Java plugin class,
 * creating a new AndroidJavaObject for every query, so these calls only work on Android.
 */
using UnityEngine;

public class Stats : MonoBehaviour {
	public static string GetExternalStorageState() {
		AndroidJavaObject obj = new AndroidJavaObject("net.jalsato.unitystats.StatsPlugin");
		return obj.CallStatic<string>("getExternalStorageState");
	}

	public static long GetAvailableExternalStorage() {
		AndroidJavaObject obj = new AndroidJavaObject("net.jalsato.unitystats.StatsPlugin");
		return obj.CallStatic<long>("getAvailableExternalStorage");
	}

	public static long GetAvailableInternalStorage() {
		AndroidJavaObject obj = new AndroidJavaObject("net.jalsato.unitystats.StatsPlugin");
		return obj.CallStatic<long>("getAvailableInternalStorage");
	}
}
