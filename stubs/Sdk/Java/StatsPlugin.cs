// Stand-in for the storage statistics plug-in's Java side (net.jalsato.unitystats.StatsPlugin): the host's free space under persistentDataPath.
using System.IO;
using UnityEngine;

namespace Sdk.Java
{
	public class StatsPlugin
	{
		public static string getExternalStorageState()
		{
			return "mounted";
		}

		public static long getAvailableExternalStorage()
		{
			return getAvailableInternalStorage();
		}

		public static long getAvailableInternalStorage()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath))).AvailableFreeSpace;
		}
	}
}
