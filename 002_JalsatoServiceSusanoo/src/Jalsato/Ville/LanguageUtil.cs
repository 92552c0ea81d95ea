using UnityEngine;

namespace Jalsato.Ville
{
	/// <summary>
	/// Language code of the device, "ja-JP" style. The game ships Japanese text only, so every
	/// language other than English reads as Japanese.
	/// </summary>
	public static class LanguageUtil
	{
		public static string CurrentCode
		{
			get {
				switch (Application.systemLanguage) {
				case SystemLanguage.English:
					return "en-US";
				default:
					return "ja-JP";
				}
			}
		}
	}
}
