/*
 * Builds a horizontal row of daily bonus cells from an array of bonus data and relays a cell's
 * check-finished event outward as its own ON_CHECK. init must run before checkNowBonus and
 * finalize, because it creates the unit list. Cells join that list from load callbacks, so only
 * loaded cells can be found or released.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ListLoginBonusSeven: ViewBase
	{
		public static string ON_CHECK = "ON_CHECK_ListLoginBonusSeven";
		
		private string TXT_exp = "txtExp";
		private NumDigit3 _numRestDay;
		private LWF.Movie _target;
		private ListEx<ListUnitLoginBonusSeven> _unitArr;
		private string LINKAGE_UNIT = "_loginBonusSeven__list_listUnit";
		private float UNIT_W = 132.8f;
		
		public ListLoginBonusSeven(LWF.Movie mc) : base (mc)
		{
			this._numRestDay = new NumDigit3(this.mc.SearchMovieInstance("numRestDay", true));
			this._target = this.mc.SearchMovieInstance("target", true);
		}
		
		public void init(LoginBonus.BonusData[] bonusDataArr, int restDayNum, string description)
		{
			this.setTxt(this.TXT_exp, description);
			this._numRestDay.setNum(restDayNum);
			ListLoginBonusSeven self = this;
			
			this._unitArr = new ListEx<ListUnitLoginBonusSeven>();
			int len = bonusDataArr.Length;
			for (int i=0; i<len; i++) {
				LoginBonus.BonusData bonusData = bonusDataArr[i];
				// The copy is made per iteration because the for variable is shared by every
				// callback. A callback that runs after the loop still gets its own position.
				int index = i;
				this._target.AttachMovie(this.LINKAGE_UNIT, "unit" + i, -1, false, null,
					delegate(Movie a) {// onLoaded
					ListUnitLoginBonusSeven unit = new ListUnitLoginBonusSeven(a);
						unit.init(bonusData.numDay, bonusData.bonusType, bonusData.bonusNum, bonusData.isCheck);
					
					
					
						// Cells sit 132.8 apart from the target's origin, so the fourth cell
						// (index 3) lands at 398.4.
						unit.setX(index * self.UNIT_W);
					
					
						self._unitArr.Add(unit);
					},null,null,null,null);
			}
		}
		
		
		public void checkNowBonus(int numDay)
		{
			ListLoginBonusSeven self = this;
			int len = this._unitArr.Length;
			for (int i=0; i<len; i++) {
				ListUnitLoginBonusSeven unit = this._unitArr[i];
				// The cell is matched by day number rather than by list position. Only the first
				// match is checked, and with no match ON_CHECK is never raised.
				if(numDay == unit.getDayNum()) {
					unit.AddEH(ListUnitLoginBonusSeven.ON_CHECK, delegate{
						self._onCheck();	
					});
					
					unit.checkTodayBonus();
					break;
				}
			}
		}
		
		private void _onCheck()
		{
			this.DispatchE(ListLoginBonusSeven.ON_CHECK);
		}
		
		public override void finalize ()
		{
			int len = this._unitArr.Length;
			for (int i=0; i<len; i++) {
				ListUnitLoginBonusSeven unit = this._unitArr[i];
				unit.ClearEH(ListUnitLoginBonusSeven.ON_CHECK);
				unit.finalize();
				this._target.DetachMovie("unit" + i);
				unit = null;
			}
			this._unitArr = null;
			this._target = null;
			
			this._numRestDay.finalize();
			this._numRestDay = null;
			
			base.finalize ();
		}
		
		
	}

}
