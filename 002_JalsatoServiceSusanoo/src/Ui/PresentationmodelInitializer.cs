using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Puts the game's models in the database: the map camera with its default state.
	/// </summary>
	public static class PresentationmodelInitializer
	{
		public static void Initialize(AnimalDatabaseConnector pConnector)
		{
			PresentationCameraModel camera = new PresentationCameraModel();
			camera.Current = new CameraData();
			pConnector.GetDatabase().Save(camera, false);
		}
	}
}
