namespace Jalsato.Service.Susanoo
{
	public static class Constants
	{
		/// <summary>
		/// Lists of the start-up archives, lines "path,hash", read with FileUtility.ReadText.
		/// </summary>
		public static readonly string[] STARTUP_ASSETS_LIST_PATH = { "res://DefineFiles/StartupAssets" };
	}
}
