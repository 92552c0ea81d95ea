/*
 * Holds the values for one upgrade step: completion time, resource type and amount, unlock and
 * enough flags, and an optional condition name with its level, all read back through get-only
 * properties. Condition, conditionLv and isEnough default to null, 0 and false.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class BuildingDetailUpgradeInfo
	{
		int _timeToComplete;
		int _resourceType;
		int _resourceQuantity;
		bool _isUnlocked;
		string _condition;
		int _conditionLv;
		private bool _isEnough;

		public BuildingDetailUpgradeInfo(int timeToComplete, int resourceType, int resourceQuantity, bool isUnlocked
			, string condition = null, int conditionLv = 0, bool isEnough = false)
		{
			_timeToComplete = timeToComplete;
			_resourceType = resourceType;
			_resourceQuantity = resourceQuantity;
			_isUnlocked = isUnlocked;
			_isEnough = isEnough;

			// A null condition leaves _condition at its default, so Condition returns null.
			if (condition != null)
			{
				_condition = condition;
			}
			_conditionLv = conditionLv;
		}

		public int ResourceQuantity {
			get {
				return _resourceQuantity;
			}
		}

		public int ResourceType {
			get {
				return _resourceType;
			}
		}

		public int TimeToComplete {
			get {
				return _timeToComplete;
			}
		}

		public string Condition {
			get {
				return _condition;
			}
		}

		public int ConditionLv {
			get {
				return _conditionLv;
			}
		}

		public bool IsUnlocked {
			get {
				return _isUnlocked;
			}
		}

		public bool IsEnough {
			get
			{
				return _isEnough;
			}
		}
	}
}
