/*
 * Event name strings, each ending in the class name; LordDetailUnit dispatches NEXT and BACK after
 * a swipe.
 */
namespace Jalsato.Service.Susanoo.Ui{
	class LordDetailEvent{
		public const string NEXT = "NEXT_LordDetailEvent";
		public const string BACK = "BACK_LordDetailEvent";
		public const string EXEC_NEXT = "EXEC_NEXT_LordDetailEvent";
		public const string EXEC_BACK = "EXEC_BACK_LordDetailEvent";
		public const string PRESS_SKILL_INFO = "PRESS_SKILL_INFO_LordDetailEvent";
		public const string PRESS_RUNE_PLUS = "PRESS_RUNE_PLUS_LordDetailEvent";
		public const string PRESS_RUNE_INFO = "PRESS_RUNE_INFO_LordDetailEvent";
		public LordDetailEvent(){}
	}
}
