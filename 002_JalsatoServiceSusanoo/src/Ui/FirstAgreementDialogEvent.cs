namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Event names the first-start agreement dialog dispatches to its owner.
	/// </summary>
	internal class FirstAgreementDialogEvent
	{
		public static string AGREEMENT = "AGREEMENT_FirstAgreementDialogEvent";
		public static string PRIVACY = "PRIVACY_FirstAgreementDialogEvent";
		public static string START = "START_FirstAgreementDialogEvent";
	}
}
