/*
 * Event names dispatched by OptionMain: CLOSE, CREDIT, HELP, HISTORY and SERIAL_CODE from its
 * fixed buttons, the rest as returned by InRollOptionMain.getDispatchEventName, where pressing a
 * setting's Off button yields its ON name.
 */
using LWF;


namespace Jalsato.Service.Susanoo.Ui
{
	internal class OptionMainEvent
	{
		public const string CLOSE = "CLOSE_OptionMainEvent";

		public const string ON_BGM = "ON_BGM_OptionMainEvent";

		public const string OFF_BGM = "OFF_BGM_OptionMainEvent";

		public const string ON_SE = "ON_SE_OptionMainEvent";

		public const string OFF_SE = "OFF_SE_OptionMainEvent";

		public const string ON_NOTICE = "ON_NOTICE_OptionMainEvent";

		public const string OFF_NOTICE = "OFF_NOTICE_OptionMainEvent";

		public const string ON_REC = "ON_REC_OptionMainEvent";

		public const string OFF_REC = "OFF_REC_OptionMainEvent";

		public const string REC_DETAIL = "REC_DETAIL_OptionMainEvent";

		/// <summary>
		/// LINE, GOOGLE and TWITTER come only from buttons that InRollOptionMain always hides, and
		/// its hit tests skip hidden buttons.
		/// </summary>
		public const string LINE = "LINE_OptionMainEvent";

		public const string GOOGLE = "GOOGLE_OptionMainEvent";

		public const string TWITTER = "TWITTER_OptionMainEvent";

		public const string FACEBOOK = "FACEBOOK_OptionMainEvent";

		public const string CREDIT = "CREDIT_OptionMainEvent";

		public const string HELP = "HELP_OptionMainEvent";

		public const string HISTORY = "HISTORY_OptionMainEvent";

		public const string SERIAL_CODE = "SERIAL_CODE_OptionMainEvent";
	}
}
