namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 兵舎画面で立て込まれた時に表示するアラート
	/// </summary>
	internal class AlertWaitingEvent
	{
		/// <summary>
		/// GO_STORE
		/// </summary>
		public const string GO_STORE = "GO_STORE_AlertWaitingEvent";

		/// <summary>
		/// CLOSE
		/// </summary>
		public const string CLOSE = "CLOSE_AlertWaitingEvent";
	}
}
