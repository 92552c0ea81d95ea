/*
 * Event name that MissionDetail dispatches from its rune info buttons.
 */
namespace Jalsato.Service.Susanoo.Ui {
	class MissionDetailEvent {
		public const string PRESS_RUNE_INFO = "PRESS_RUNE_INFO_MissionDetailEvent";
	}
}
