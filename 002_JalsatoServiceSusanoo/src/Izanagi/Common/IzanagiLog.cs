using System.Diagnostics;
using System.Text;

namespace Izanagi.Common
{
	/// <summary>
	/// Trace of the real-time protocol. Calls are compiled only with the IZANAGI_LOG symbol.
	/// </summary>
	public static class IzanagiLog
	{
		[Conditional("IZANAGI_LOG")]
		public static void PrintMessage(string message)
		{
			UnityEngine.Debug.Log("[Izanagi] " + message);
		}

		public static string BytesToStr(byte[] bytes)
		{
			if (bytes == null) {
				return "";
			}
			StringBuilder sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes) {
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
