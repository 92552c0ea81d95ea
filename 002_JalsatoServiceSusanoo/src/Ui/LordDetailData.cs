/*
 * Carries one lord's stats, text labels and three rune slots. They are set once through the
 * constructor and read back through getters, with no setters. LordDetailUnit.init reads every
 * value to fill the detail screen: name and level, damage and HP gauges, the type and skill texts,
 * and one rune area per slot, chosen by that slot's state string.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui {
	public class LordDetailData {
		uint lordId;
		string lordName;
		int lvNum;
		int numNowDamage;
		int numMaxDamage;
		int numNowHP;
		int numMaxHP;
		/// <summary>
		/// Plain display strings; LordDetailUnit writes each one to a text field by name without
		/// parsing it.
		/// </summary>
		string lordType;
		string priority;
		string damageType;
		string attackType;
		string moveType;
		string passiveSkill;
		string activeSkill;
		string exp;
		/// <summary>
		/// Slot states that LordDetailUnit matches exactly against "equip", "empty" and "no"; any
		/// other value, including null, leaves that slot with nothing attached.
		/// </summary>
		string runeState1;
		string runeState2;
		string runeState3;
		/// <summary>
		/// Read only when the matching state is "equip", so for other states they are never
		/// dereferenced.
		/// </summary>
		RuneData runeData1;
		RuneData runeData2;
		RuneData runeData3;
		/// <summary>
		/// Extra amounts passed as the third argument of the damage and HP gauges, after the
		/// current and maximum values.
		/// </summary>
		int numRunePlusDamage;
		int numRunePlusHP;		
		
		public LordDetailData(uint lordId, string lordName, int lvNum, int numNowDamage, int numMaxDamage, int numNowHP, int numMaxHP, string lordType, string priority, string damageType, string attackType, string moveType, string passiveSkill, string activeSkill, string exp, string runeState1, string runeState2, string runeState3, RuneData runeData1, RuneData runeData2, RuneData runeData3, int numRunePlusDamage, int numRunePlusHP) {
			this.lordId = lordId;
			this.lordName = lordName;
			this.lvNum = lvNum;
			this.numNowDamage = numNowDamage;
			this.numMaxDamage = numMaxDamage;
			this.numNowHP = numNowHP;
			this.numMaxHP = numMaxHP;
			this.lordType = lordType;
			this.priority = priority;
			this.damageType = damageType;
			this.attackType = attackType;
			this.moveType = moveType;
			this.passiveSkill = passiveSkill;
			this.activeSkill = activeSkill;
			this.exp = exp;
			this.runeState1 = runeState1;
			this.runeState2 = runeState2;
			this.runeState3 = runeState3;
			this.runeData1 = runeData1;
			this.runeData2 = runeData2;
			this.runeData3 = runeData3;
			this.numRunePlusDamage = numRunePlusDamage;
			this.numRunePlusHP = numRunePlusHP;
		}
		public uint LordId {
			get { return lordId; }
		}
		public string LordName {
			get { return lordName; }
		}
		public int LvNum {
			get { return lvNum; }
		}
		public int NumNowDamage {
			get { return numNowDamage; }
		}
		public int NumMaxDamage {
			get { return numMaxDamage; }
		}
		public int NumNowHP {
			get { return numNowHP; }
		}
		public int NumMaxHP {
			get { return numMaxHP; }
		}
		public string LordType {
			get { return lordType; }
		}
		public string Priority {
			get { return priority; }
		}
		public string DamageType {
			get { return damageType; }
		}
		public string AttackType {
			get { return attackType; }
		}
		public string MoveType {
			get { return moveType; }
		}
		public string PassiveSkill {
			get { return passiveSkill; }
		}
		public string ActiveSkill {
			get { return activeSkill; }
		}
		public string Exp {
			get { return exp; }
		}
		public string RuneState1 {
			get { return runeState1; }
		}
		public string RuneState2 {
			get { return runeState2; }
		}
		public string RuneState3 {
			get { return runeState3; }
		}
		public RuneData RuneData1 {
			get { return runeData1; }
		}
		public RuneData RuneData2 {
			get { return runeData2; }
		}
		public RuneData RuneData3 {
			get { return runeData3; }
		}
		public int NumRunePlusDamage {
			get { return numRunePlusDamage; }
		}
		public int NumRunePlusHP {
			get { return numRunePlusHP; }
		}
		
		/// <summary>
		/// One equipped rune: Id is appended to "rune_s." to name the icon, and NumNow and NumMax
		/// are shown as two separate numbers.
		/// </summary>
		public class RuneData {
			string id;
			int numNow;
			int numMax;
			
			public RuneData(string id, int numNow, int numMax) {
				this.id = id;
				this.numNow = numNow;
				this.numMax = numMax;
			}
			public string Id {
				get { return id; }
			}
			public int NumNow {
				get { return numNow; }
			}
			public int NumMax {
				get { return numMax; }
			}	
		}
	}
}
