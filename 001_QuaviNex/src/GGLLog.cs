using UnityEngine;

/// <summary>
/// Log output of the GG library layer: d for debug messages, e for errors.
/// </summary>
public class GGLLog
{
	public static void d(string message)
	{
		Debug.Log("[GGL] " + message);
	}

	public static void e(string message)
	{
		Debug.LogError("[GGL] " + message);
	}
}
