using Jalsato.Ville;
using Jalsato.Service.Eden;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Puts the models of the common views in the database: the popup window starts hidden.
	/// </summary>
	public static class CommonPresentationmodelInitializer
	{
		public static void Initialize(AnimalDatabaseConnector pConnector)
		{
			PresentationPopupWindowModel popup = new PresentationPopupWindowModel();
			popup.Window = LwfPopupWindow.Label.HIDE.ToString();
			pConnector.GetDatabase().Save(popup, false);
		}
	}
}
