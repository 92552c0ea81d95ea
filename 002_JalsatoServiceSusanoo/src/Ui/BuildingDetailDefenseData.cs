/*
 * Holds defense stats as display strings plus a trap flag. The constructor takes range, damage,
 * aim, priority, but BuildingDetail passes them on as range, aim, damage, priority.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class BuildingDetailDefenseData
	{
		private string _range;
		private string _damage;
		private string _aim;
		private string _priority;
		private bool _isTrap;

		public BuildingDetailDefenseData(string range, string damage, string aim, string priority, bool isTrap = false)
		{
			this._range = range;
			this._damage = damage;
			this._aim = aim;
			this._priority = priority;
			this._isTrap = isTrap;
		}

		public string getRange()
		{
			return _range;
		}
		
		public string getDamage()
		{
			return _damage;
		}

		public string getAim()
		{
			return _aim;
		}

		public string getPriority()
		{
			return _priority;
		}

		public bool IsTrap()
		{
			return _isTrap;
		}
	}
}
