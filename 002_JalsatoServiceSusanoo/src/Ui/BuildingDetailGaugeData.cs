/*
 * Describes one gauge row of the building detail panel: a type from the constants below, a current
 * value, a maximum and maxLevelMax, which is 0 when omitted. Instances are read-only after
 * construction and reach the gauge view as lists through BuildingDetailData.getGauge.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class BuildingDetailGaugeData
	{
		public const string UNIT = "unit";
		public const string HP = "hp";
		public const string MATERIA_AMOUNT = "materiaAmount";
		public const string ORB = "orb";
		public const string MATERIA_MINE = "materiaMine";
		public const string DAMAGE = "damage";
		public const string BULLET = "bullet";
		public const string UNIT_MAKE = "unit_make";

		private string _type;
		private int _now;
		private int _max;

		private int _maxLevelMax;

		public BuildingDetailGaugeData (string type, int now, int max, int maxLevelMax = 0)
		{
			this._type = type;
			this._now = now;
			this._max = max;
			this._maxLevelMax = maxLevelMax;
		}

		public string getType()
		{
			return _type;
		}

		public int getNow()
		{
			return _now;
		}
		
		public int getMax()
		{
			return _max;
		}

		public int getMaxLevelMax()
		{
			return _maxLevelMax;
		}
	}
}
