/*
 * Holds the asset paths of the archives loaded before anything else at start-up: the font, the
 * title and first-agreement UI, and the shared information, lottery and popup windows.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Archives installed before everything else, from the start-up list.
	/// </summary>
	public static class MasterFile
	{
		public const string FONT_PATH = "Susanoo/font";
		public const string UI_PATH_TITLE = "Susanoo/ui/title";
		public const string UI_PATH_FIRST_AGREEMENT_DIALOG = "Susanoo/ui/firstAgreementDialog";
		public const string INFORMATION_WINDOW_PATH = "Eden/Lwf/Common/Information/CommonInformation";
		public const string LOTTERY_WINDOW_PATH = "Susanoo/ui/treasureLottery";
		public const string WINDOW_CSPG_PATH = "Eden/Lwf/Popup/Window/PopupWindow";
	}
}
