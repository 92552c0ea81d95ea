using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// The map camera's state kept in the "Dictionary" database, so it survives the views.
	/// </summary>
	public class PresentationCameraModel
	{
		public CameraData Current;

		private static Database database()
		{
			return AnimalDatabaseConnector.GetInstance("Dictionary").GetDatabase();
		}

		public static PresentationCameraModel Get()
		{
			return database().Get<PresentationCameraModel>();
		}

		public void Save()
		{
			database().Save(this, true);
		}
	}
}
