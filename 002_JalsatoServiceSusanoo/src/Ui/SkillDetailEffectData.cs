/*
 * Holds one skill effect's label, base number, change number and percent flag, set once and
 * exposed read-only. DetailEffectSkillDetail shows the base number, and it shows the change number
 * in a percent or a plain view chosen by the flag, or hides it when the change is zero.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class SkillDetailEffectData
    {
        private string skillEffectStr;
        private float skillBaseNum;
        private float skillChangeNum;
        private bool isPercent;

        public SkillDetailEffectData(string skillEffectStr, float skillBaseNum, float skillChangeNum, bool isPercent)
        {
            this.skillEffectStr = skillEffectStr;
            this.skillBaseNum = skillBaseNum;
            this.skillChangeNum = skillChangeNum;
            this.isPercent = isPercent;

        }

        public string SkillEffectStr
        {
            get
            {
                return this.skillEffectStr;
            }
        }

        public float SkillBaseNum
        {
            get
            {
                return this.skillBaseNum;
            }
        }

        public float SkillChangeNum
        {
            get
            {
                return this.skillChangeNum;
            }
        }

        public bool IsPercent
        {
            get
            {
                return this.isPercent;
            }
        }
    }
}
