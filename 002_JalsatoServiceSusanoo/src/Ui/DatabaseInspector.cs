namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Development view of the presentation database. The release build never creates one, so a
	/// restart has only the reference to drop.
	/// </summary>
	public class DatabaseInspector
	{
		private static DatabaseInspector mInstance;

		public static void DestroyInstance()
		{
			mInstance = null;
		}
	}
}
