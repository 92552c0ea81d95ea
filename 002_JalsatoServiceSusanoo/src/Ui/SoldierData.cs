/*
 * Holds one unit's name, level, count and cost, built from a response dictionary or from direct
 * values, with a get/set pair for each.
 */
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Ui
{
	public class SoldierData
	{
		private string _name;
		private int _lv;
		private int _num;
		private int _cost;
		
		/// <summary>
		/// response
		/// </summary>
		public SoldierData(object obj)
		{
			// The argument must be a Dictionary<string, object> holding name as a string and lv,
			// num and cost as boxed ints, or the cast, lookup or unboxing throws.
			Dictionary<string, object> dic = (Dictionary<string, object>)obj;
			_name = (string)dic["name"];
			_lv = (int)dic["lv"];
			_num = (int)dic["num"];
			_cost = (int)dic["cost"];
		}

		/// <summary>
		/// Chains to the four-value constructor with the cost set to 0.
		/// </summary>
		public SoldierData(string name, int level, int num) : this(name, level, num, 0){
		}
		
		public SoldierData(string name, int level, int num, int cost)
		{
			_name = name;
			_lv = level;
			_num = num;
			_cost = cost;
		}
		
		public string getName(){ return _name; }
		public void setName(string value){ _name = value; }
		
		public int getLv(){ return _lv; }
		public void setLv(int value){ _lv = value; }
		
		public int getNum(){ return _num; }
		public void setNum(int value){ _num = value; }
		
		public int getCost(){ return _cost; }
		public void setCost(int value){ _cost = value; }
	}
}
