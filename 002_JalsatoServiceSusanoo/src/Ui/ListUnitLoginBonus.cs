/*
 * One day cell of the login bonus list. init fills the day label, the bonus amount and icon, and
 * whether the check mark is already shown. checkTodayBonus runs the check sequence: it attaches an
 * effect clip at the check mark's position, waits, reveals the check mark, waits again and then
 * dispatches ON_CHECK. finalize detaches that effect only when it was attached.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ListUnitLoginBonus : ViewBase
	{
		public static string ON_CHECK = "ON_CHECK_ListUnitLoginBonus";
		
		// text
		private string TXT_day = "txtDay";
		
		// linkage
		private string LINKAGE_EFFECT = "_loginBonus__list__unit_effectBonus";
		
		// value
		private int _dayNum;
		
		// mc
		private NumPrice _numBonus;
		private Movie _checkMc;

		public ListUnitLoginBonus(Movie mc) : base( mc ) {
			this._numBonus = new NumPrice(this.mc.SearchMovieInstance( "numBonus" ));
			this._checkMc = this.mc.SearchMovieInstance( "checkMc" );
		}
		
		// ____________________________________________________________________________________________________ initarea
		
		public void init( int numDay, string bonusType, int bonusNum, bool isCheck ) {
			this.setTxt( this.TXT_day, numDay + "日目" );
			// A null bonusType means the day has no bonus, so the number is set to zero and hidden
			// instead of shown.
			if( bonusType != null ) {
				this._numBonus.setNum( bonusNum );
				this._numBonus.setIcon( bonusType );
			} else {
				this._numBonus.setNum( 0 );
				this._numBonus.setIcon( "materia" );
				this._numBonus.setVisible( false );
			}
			// Kept so the list can match this cell to the current day through getDayNum.
			this._dayNum = numDay;
			this._checkMc.Visible = isCheck;
		}
		
		public int getDayNum() {
			return this._dayNum;
		}
		
		public void checkTodayBonus() {
			ListUnitLoginBonus t = this;
			this.mc.AttachMovie(
				this.LINKAGE_EFFECT,
				"effect",
				-1,
				false,
				null,
				delegate( Movie m ) {
					m.x = t._checkMc.x;
					m.y = t._checkMc.y;
					// After a delay of 20 the effect hands over to _onCheck. The tween only delays
					// and changes no property.
					LWFTween
						.AddTween( m )
						.Delay( 20 )
						.OnComplete( delegate( Movie __ ) {
							t._onCheck();
						} )
						.Start();
				}
			);
		}
		
		private void _onCheck() {
			ListUnitLoginBonus t = this;
			this._checkMc.Visible = true;
			LWFTween
				.AddTween( this._checkMc )
				.Delay( 15 )
				.OnComplete( delegate( Movie __ ) {
					t.DispatchE( ListUnitLoginBonus.ON_CHECK );
				} )
				.Start();
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			if( this.mc[ "effect" ] != null ) {
				this.mc.DetachMovie( "effect" );
			}
			
			this._numBonus.finalize();
			this._numBonus = null;
			
			this._checkMc = null;
			
			base.finalize();
		}
	}
}
