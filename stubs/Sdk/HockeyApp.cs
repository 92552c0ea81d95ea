// Stand-in for the HockeyApp crash reporter (HockeyApp): logs are written to <persistentDataPath>/HockeyApp; there is no server to send them to.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public static class HockeyApp
{
	static string LogFolder { get { return Path.Combine(Application.persistentDataPath, "HockeyApp"); } }

	public static void StartHockeyManager()
	{
		Directory.CreateDirectory(LogFolder);
	}

	public static IEnumerator SendLogs()
	{
		yield break;
	}

	public static void WriteLogToDisk(string logString, string stackTrace)
	{
		Directory.CreateDirectory(LogFolder);
		File.AppendAllText(Path.Combine(LogFolder, "log.txt"), DateTime.UtcNow.ToString("o") + " " + logString + "\n" + stackTrace + "\n");
	}
}
