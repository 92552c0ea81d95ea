/*
 * Immutable record of one unit entry; BuildingDetailUnitScroll.init reads its name, count, new
 * flag and level for each scroll unit, and the master field object id is only exposed by its
 * getter. isNew defaults to false.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class BuildingDetailUnitData
    {
		private string _name;
		private int _lv;
		private int _num;
		private bool _isNew;
		private uint _master_field_object_id;

		public BuildingDetailUnitData(string name, int lv, int num, uint master_field_object_id, bool isNew = false)
		{
			_name = name;
			_lv = lv;
			_num = num;
			_isNew = isNew;
			_master_field_object_id = master_field_object_id;
		}

		public string getName()
		{
			return _name;
		}

		public int getLv()
		{
			return _lv;
		}

		public int getNum()
		{
			return _num;
		}

		public bool isNew()
		{
			return _isNew;
		}

		public uint getMasterFieldObjectId()
		{
			return _master_field_object_id;
		}
    }
}
