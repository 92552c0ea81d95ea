/*
 * Event names for the skill detail screen. Each value ends in "_SkillDetailEvent", so it differs
 * from a bare name such as "PRESS_RESET".
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class SkillDetailEvent
    {
        public static string PRESS_INFO_LORD = "PRESS_INFO_LORD_SkillDetailEvent";
        public static string PRESS_INFO_SKILL = "PRESS_INFO_SKILL_SkillDetailEvent";
        public static string PRESS_RESET = "PRESS_RESET_SkillDetailEvent";

        public static string PRESS_SKILLEFFECT_BTN = "PRESS_SKILLEFFECT_BTN_SkillDetailEvent";

    }
}
