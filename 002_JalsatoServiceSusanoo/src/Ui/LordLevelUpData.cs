/*
 * Read-only bundle of one lord's level-up values, set through the constructor and read by
 * LordLevelUp. initBefore uses all of it, including the building condition passed to the before
 * panel. initAfter reads the levels, gauges, detail list, time and price.
 */
namespace Jalsato.Service.Susanoo.Ui {
	public class LordLevelUpData {
		string lordName;
		int nowLV;
		int nextLV;
		int maxLV;
		/// <summary>
		/// Selects the at-max layout in LordLevelUp.initBefore, which then shows MaxLV instead of
		/// NextLV and skips the detail list.
		/// </summary>
		bool isMaxLV;
		int restTime;
		/// <summary>
		/// The now, max and next values feed the after-level gauges in that argument order:
		/// current, maximum, next.
		/// </summary>
		int numNowDamage;
		int numNowHP;
		int numNextDamage;
		int numNextHP;
		int numMaxDamage;
		int numMaxHP;
		/// <summary>
		/// List passed to the detail view; LordLevelUp.initBefore does not read it when the lord is
		/// at max level.
		/// </summary>
		ListEx<LordLevelUpDetailData> detailArr;
		int numPrice;
		string typePrice;
		bool isEnough;
		bool isUnlock;
		/// <summary>
		/// Optional: these default to null and 0 when the constructor call omits them, and only the
		/// before panel receives them.
		/// </summary>
		string conditionBuildName;
		int conditionBuildLv;
		public LordLevelUpData(string lordName, int nowLV, int nextLV, int maxLV, bool isMaxLV, int restTime, int numNowDamage, int numNowHP, int numNextDamage, int numNextHP, int numMaxDamage, int numMaxHP, ListEx<LordLevelUpDetailData> detailArr, int numPrice, string typePrice, bool isEnough, bool isUnlock, string conditionBuildName = null, int conditionBuildLv = 0) {
			this.lordName = lordName;
			this.nowLV = nowLV;
			this.nextLV = nextLV;
			this.maxLV = maxLV;
			this.isMaxLV = isMaxLV;
			this.restTime = restTime;
			this.numNowDamage = numNowDamage;
			this.numNowHP = numNowHP;
			this.numNextDamage = numNextDamage;
			this.numNextHP = numNextHP;
			this.numMaxDamage = numMaxDamage;
			this.numMaxHP = numMaxHP;
			this.detailArr = detailArr;
			this.numPrice = numPrice;
			this.typePrice = typePrice;
			this.isEnough = isEnough;
			this.isUnlock = isUnlock;
			this.conditionBuildName = conditionBuildName;
			this.conditionBuildLv = conditionBuildLv;
		
		}
		public string LordName {
			get { return lordName; }
		}
		public int NowLV {
			get { return nowLV; }
		}
		public int NextLV {
			get { return nextLV; }
		}
		public int MaxLV {
			get { return maxLV; }
		}
		public bool IsMaxLV {
			get { return isMaxLV; }
		}
		public int RestTime {
			get { return restTime; }
		}
		public int NumNowDamage {
			get { return numNowDamage; }
		}
		public int NumNowHP {
			get { return numNowHP; }
		}
		public int NumNextDamage {
			get { return numNextDamage; }
		}
		public int NumNextHP {
			get { return numNextHP; }
		}		
		public int NumMaxDamage {
			get { return numMaxDamage; }
		}
		public int NumMaxHP {
			get { return numMaxHP; }
		}
		public ListEx<LordLevelUpDetailData> DetailArr {
			get { return detailArr; }
		}
		public int NumPrice {
			get { return numPrice; }
		}
		public string TypePrice {
			get { return typePrice; }
		}
		public bool IsEnough {
			get { return isEnough; }
		}
		public bool IsUnlock {
			get { return isUnlock; }
		}
		public string ConditionBuildName {
			get { return conditionBuildName; }
		}
		public int ConditionBuildLv {
			get { return conditionBuildLv; }
		}
	}
}
