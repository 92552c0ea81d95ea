/*
 * Holds one skill effect choice, read-only after construction: its id, label text, bonus amount
 * with a percent flag, point cost, current points and selection state. SkillEdit casts a pressed
 * button's data to this type and reads SkillEffectId.
 */
using Jalsato;

namespace Jalsato.Service.Susanoo.Ui {
	public class EffectData {

		/// <summary>
		/// Sent as the payload of PRESS_SKILLEFFECT_BTN; no value is checked when it is stored.
		/// </summary>
		private uint skillEffectId;
		private string skillEffectStr;
		private float plusNum;
		private bool isPercent;
		private int needSkillPoint;
		private int nowSkillPoint;
		private bool isSelected;
		
		public EffectData (uint skillEffectId, string skillEffectStr, float plusNum, bool isPercent, int needSkillPoint, int nowSkillPoint, bool isSelected) {
			this.skillEffectId = skillEffectId;
			this.skillEffectStr = skillEffectStr;
			this.plusNum = plusNum;
			this.isPercent = isPercent;
			this.needSkillPoint = needSkillPoint;
			this.nowSkillPoint = nowSkillPoint;
			this.isSelected = isSelected;
		}
		
		public uint SkillEffectId {get { return skillEffectId ;}}
		public string SkillEffectStr {get { return skillEffectStr ;}}
		public float PlusNum {get { return plusNum ;}}
		public bool IsPercent {get { return isPercent ;}}
		public int NeedSkillPoint {get { return needSkillPoint ;}}
		public int NowSkillPoint {get { return nowSkillPoint ;}}
		public bool IsSelected {get { return isSelected ;}}
	}
}
