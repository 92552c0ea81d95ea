/*
 * Builds the login bonus calendar. init sets the description and the remaining-day number, then
 * attaches one unit clip per BonusData under the target clip, five to a row. checkNowBonus later
 * finds the unit for a given day, subscribes to its ON_CHECK and starts its check animation. When
 * that unit reports completion, the list dispatches its own ON_CHECK. finalize walks the same unit
 * list and detaches each clip by the name it was attached under.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ListLoginBonus : ViewBase
	{
		public static string ON_CHECK = "ON_CHECK_ListLoginBonus";
		
		// text
		private string TXT_exp = "txtExp";
		
		// linkage
		private string LINKAGE_UNIT = "_loginBonus__list_listUnit";
		
		// def
		private int UNIT_W = 150;
		private float UNIT_H = 69.7f;
		
		// mc
		private NumDigit3 _numRestDay;
		private Movie _target;
		private ListEx<ListUnitLoginBonus> _unitArr;

		public ListLoginBonus(Movie mc) : base( mc ) {
			this._numRestDay = new NumDigit3( this.mc.SearchMovieInstance( "numRestDay" ));
			this._target = this.mc.SearchMovieInstance( "target" );
		}
		
		// ____________________________________________________________________________________________________ initarea
		
		public void init( LoginBonus.BonusData[] bonusDataArr, int restDayNum, string description ) {
			this.setTxt( this.TXT_exp, description );
			this._numRestDay.setNum( restDayNum );
			ListLoginBonus t = this;
			this._unitArr = new ListEx<ListUnitLoginBonus>();
			int a = bonusDataArr.Length;
			for( int i = 0; i < a; i++ ) {
				LoginBonus.BonusData bonusData = bonusDataArr[i];
				this._target.AttachMovie(
					this.LINKAGE_UNIT,
					"unit" + i,
					-1,
					false,
					null,
					delegate( Movie m ) {
						ListUnitLoginBonus unit = new ListUnitLoginBonus( m );
						unit.init( 
							bonusData.numDay,
							bonusData.bonusType,
							bonusData.bonusNum,
							bonusData.isCheck
						 );
						// Column is i % 5 and row is i / 5, so entry 7 sits at x = 2 * 150 = 300
						// and y = 1 * 69.7.
						unit.setX( i % 5 * t.UNIT_W );
						unit.setY( MathEx.Floor( ( float )( i / 5 ) ) * t.UNIT_H );
						t._unitArr.Add( unit );
					} );
			}
		}
		
		public void checkNowBonus( int numDay ) {
			ListLoginBonus t = this;
			// Only the first unit whose day equals numDay is handled. If none matches, no
			// animation runs and ON_CHECK is never dispatched.
			int a = this._unitArr.Length;
			for( int i = 0; i < a; i++ ) {
				ListUnitLoginBonus unit = this._unitArr[i];
				if( numDay == unit.getDayNum() ) {
					unit.AddEH( ListUnitLoginBonus.ON_CHECK, delegate() {
						t._onCheck();
					});
					unit.checkTodayBonus();
					break;
				}
			}
		}
		
		private void _onCheck() {
			this.DispatchE( ListLoginBonus.ON_CHECK );
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			// finalize reads _unitArr, so init must have run first. Units are detached as "unit" +
			// i, the same names used in init.
			int a = this._unitArr.Length;
			for( int i = 0; i < a; i++ ) {
				ListUnitLoginBonus unit = this._unitArr[i];
				unit.ClearEH( ListUnitLoginBonus.ON_CHECK );
				unit.finalize();
				this._target.DetachMovie( "unit" + i );
				unit = null;
			}
			this._unitArr = null;
			
			this._target = null;
			
			this._numRestDay.finalize();
			this._numRestDay = null;
			
			base.finalize();
		}
	}
}
