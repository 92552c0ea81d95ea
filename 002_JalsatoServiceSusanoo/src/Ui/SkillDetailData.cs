/*
 * Groups one skill's name, explanation text and effect list, set once in the constructor and
 * exposed through read-only properties. SkillDetail reads it to fill one pane and to size that
 * pane's effect area from the number of effects.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class SkillDetailData
	{
		private string skillNameStr;
		private string skillExplanationStr;
		private ListEx<SkillDetailEffectData> skillEffects;

		public SkillDetailData (string skillNameStr, string skillExplanationStr, ListEx<SkillDetailEffectData> skillEffects)
		{
			this.skillNameStr = skillNameStr;
			this.skillExplanationStr = skillExplanationStr;
			this.skillEffects = skillEffects;
		}

		public string SkillNameStr {
			get {
				return this.skillNameStr;
			}
		}

		public string SkillExplanationStr {
			get {
				return this.skillExplanationStr;
			}
		}

		public ListEx<SkillDetailEffectData> SkillEffects {
			get {
				return this.skillEffects;
			}
		}


	}
}
