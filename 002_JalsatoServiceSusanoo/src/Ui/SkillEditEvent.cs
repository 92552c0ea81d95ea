/*
 * Event names that SkillEdit dispatches: three button presses with no payload, and the skill
 * effect button press, which carries the pressed effect's SkillEffectId.
 */
using Jalsato;
using LWF;

namespace Jalsato.Service.Susanoo.Ui {
	internal class SkillEditEvent {

		/**
		 * 領主情報ボタン押下
		 */
		public const string PRESS_INFO_LORD = "PRESS_INFO_LORD_SkillEditEvent";
		
		/**
		 * スキル情報ボタン押下
		 */
		public const string PRESS_INFO_SKILL = "PRESS_INFO_SKILL_SkillEditEvent";

		/**
		 * リセットボタン押下
		 */
		public const string PRESS_RESET = "PRESS_RESET_SkillEditEvent";
		
		/**
		 * スキル割り振りボタン押下
		 */
		public const string PRESS_SKILLEFFECT_BTN = "PRESS_SKILLEFFECT_BTN_SkillEditEvent";
	}
}
