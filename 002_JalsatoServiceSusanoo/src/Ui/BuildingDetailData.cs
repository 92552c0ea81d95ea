/*
 * Carries what BuildingDetail draws for one building: name, current and next level, type, gauges,
 * units, defense stats, text and optional upgrade info. Values are set once in the constructor and
 * only read afterwards. Arguments passed as null stay null, so any getter except the level ones
 * may return null.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class BuildingDetailData
	{
		/// <summary>
		/// BuildingDetail adds sections for TYPE_DEFENSE and TYPE_SCROLL and treats TYPE_EXP
		/// specially.
		/// </summary>
		public const string TYPE_SCROLL = "scroll";
		public const string TYPE_EXP = "exp";
		public const string TYPE_DEFENSE = "defense";
		public const string TYPE_LORD = "lord";
		private string _name;
		private int _lv;
		private int _nextLv;
		private string _type;
		private ListEx<BuildingDetailGaugeData> _gauge;
		private ListEx<BuildingDetailUnitData> _units;
		private BuildingDetailDefenseData _defense;
		private string _exp;

		private BuildingDetailUpgradeInfo _upgradeInfo;

		public BuildingDetailData(string name, int lv, int nextLv, string type, ListEx<BuildingDetailGaugeData> gauge,
			ListEx<BuildingDetailUnitData> units, BuildingDetailDefenseData defense, string exp, BuildingDetailUpgradeInfo upgradeInfo = null)
		{
			this._name = name;
			this._lv = lv;
			this._nextLv = nextLv;
			this._type = type;

			// Gauge and unit lists are copied into new lists, so later changes to the caller's
			// lists do not affect this object; elements are shared.
			if (gauge != null)
			{
				this._gauge = new ListEx<BuildingDetailGaugeData>();
				var length = gauge.Length;
				for (int i = 0; i < length; i ++)
				{
					var item = gauge[i];
					this._gauge.Add(item);
				}
			}

			if (units != null)
			{
				this._units = new ListEx<BuildingDetailUnitData>();
				var length = units.Length;
				for (int i = 0; i < length; i ++)
				{
					var item = units[i];
					this._units.Add(item);
				}
			}

			if (defense != null)
			{
				this._defense = defense;
			}

			if (exp != null)
			{
				this._exp = exp;
			}

			if (upgradeInfo != null)
			{
				this._upgradeInfo = upgradeInfo;
			}
		}

		public string getName()
		{
			return _name;
		}

		public int getLv()
		{
			return _lv;
		}

		public int getNextLv()
		{
			return _nextLv;
		}

		public string getType()
		{
			return _type;
		}

		public ListEx<BuildingDetailGaugeData> getGauge()
		{
			return _gauge;
		}

		public ListEx<BuildingDetailUnitData> getUnits()
		{
			return _units;
		}

		public BuildingDetailDefenseData getDefense()
		{
			return _defense;
		}
		public string getExp()
		{
			return _exp;
		}

		public BuildingDetailUpgradeInfo getUpgradeInfo()
		{
			return _upgradeInfo;
		}
	}
}
