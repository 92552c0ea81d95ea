// Stand-in for the sharing plug-in (Jalsato.Social.Service, Jalsato.Social.SharingService): no sharing app is installed, the store opens as a URL.
using UnityEngine;

namespace Jalsato.Social
{
	public enum Service { Twitter, Line, GooglePlus }

	public static class SharingService
	{
		static string clipboard;

		public static bool CanShare(Service service)
		{
			return false;
		}

		public static void Share(Service service, string message)
		{
		}

		public static void CopyToClipboard(string text)
		{
			clipboard = text;
		}

		public static void OpenStore(string url)
		{
			Application.OpenURL(url);
		}
	}
}
