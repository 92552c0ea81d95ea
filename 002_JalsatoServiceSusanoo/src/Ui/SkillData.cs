/*
 * Carries everything SkillEdit.init needs for one skill screen, read-only. The lord name picks
 * both the name frame and the icon_big.<name> icon. It also holds the skill name and level,
 * current and max points for the gauge, reset price data, one SkillEffectData per scroll row, and
 * the index used for the first scroll position.
 */
using Jalsato;

namespace Jalsato.Service.Susanoo.Ui {
	public class SkillData {

		private string lordName;
		private string skillName;
		private int numLv;
		private int numNowSkillPoint;
		private int numMaxSkillPoint;
		private int numResetPrice;
		private string typeResetPrice;
		/// <summary>
		/// A reset price of 0 makes SkillEdit disable the reset button.
		/// </summary>
		private bool isEnoughReset;
		private ListEx<SkillEffectData> skillEffectDataArr;
		/// <summary>
		/// SkillEdit scrolls so the row two before this index starts at the top; values of 2 or
		/// less leave the list at its start.
		/// </summary>
		private int newNum;
		
		public SkillData (string lordName, string skillName,
							int numLv,
							int numNowSkillPoint, int numMaxSkillPoint,
							int numResetPrice, string typeResetPrice, bool isEnoughReset,
							ListEx<SkillEffectData> skillEffectDataArr,
							int newNum) {
			this.lordName = lordName;
			this.skillName = skillName;
			
			this.numLv = numLv;
			
			this.numNowSkillPoint = numNowSkillPoint;
			this.numMaxSkillPoint = numMaxSkillPoint;
			
			this.numResetPrice = numResetPrice;
			this.typeResetPrice = typeResetPrice;
			this.isEnoughReset = isEnoughReset;
			
			this.skillEffectDataArr = skillEffectDataArr;
			
			this.newNum = newNum;
		}
		
		public string LordName {get { return lordName ;}}
		public string SkillName {get { return skillName ;}}
		public int NumLv {get { return numLv ;}}
		public int NumNowSkillPoint {get { return numNowSkillPoint ;}}
		public int NumMaxSkillPoint {get { return numMaxSkillPoint ;}}
		public int NumResetPrice {get { return numResetPrice ;}}
		public string TypeResetPrice {get { return typeResetPrice ;}}
		public bool IsEnoughReset {get { return isEnoughReset ;}}
		public ListEx<SkillEffectData> SkillEffectDataArr {get { return skillEffectDataArr ;}}
		public int NewNum {get { return newNum ;}}
	}
}
