using Jalsato.Ville;

namespace Jalsato.Service.Eden
{
	/// <summary>
	/// What the popup window shows: the label of each frame movie and each text. Kept in the
	/// "Dictionary" database; saving it with notification updates the popup view.
	/// </summary>
	public class PresentationPopupWindowModel
	{
		public string Window;
		public string Mc;
		public string BgSS;
		public string BgS;
		public string BgM;
		public string BgL;
		public string MessageSS;
		public string MessageS;
		public string MessageM;
		public string MessageM2;
		public string MessageM3;
		public string MessageL;
		public string SaleTitle;

		private static Database database()
		{
			return AnimalDatabaseConnector.GetInstance("Dictionary").GetDatabase();
		}

		/// <summary>
		/// The stored model; with pCreate a new one is stored when there is none, else null.
		/// </summary>
		public static PresentationPopupWindowModel Get(bool pCreate = false)
		{
			PresentationPopupWindowModel model = database().Get<PresentationPopupWindowModel>();
			if (model == null && pCreate) {
				model = new PresentationPopupWindowModel();
				database().Save(model, false);
			}
			return model;
		}

		public void Save(bool pNotify = true)
		{
			database().Save(this, pNotify);
		}
	}
}
