/*
 * Event names that OptionRec dispatches for closing and for switching the microphone or camera on
 * or off.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class OptionRecEvent	{
		public const string CLOSE = "CLOSE_OptionRecEvent";
		public const string ON_MIC = "ON_MIC_OptionRecEvent";
		public const string OFF_MIC = "OFF_MIC_OptionRecEvent";
		public const string ON_CAMERA = "ON_CAMERA_OptionRecEvent";
		public const string OFF_CAMERA = "OFF_CAMERA_OptionRecEvent";
	}
}
