/*
 * Shows rune progress in a fixed row of ten slot clips, found by the names unit1 to unit10 and
 * kept in that order in _unitArr. init sets each slot's state from two counts, and finalize stops
 * every slot.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneGetViewLobby : ViewBase
	{
		// mc
		private Movie _unit1;
		private Movie _unit2;
		private Movie _unit3;
		private Movie _unit4;
		private Movie _unit5;
		private Movie _unit6;
		private Movie _unit7;
		private Movie _unit8;
		private Movie _unit9;
		private Movie _unit10;
		private ListEx<Movie> _unitArr;

		public RuneGetViewLobby(Movie mc) : base( mc ) {
			this._unit1 = this.mc.SearchMovieInstance( "unit1" );
			this._unit2 = this.mc.SearchMovieInstance( "unit2" );
			this._unit3 = this.mc.SearchMovieInstance( "unit3" );
			this._unit4 = this.mc.SearchMovieInstance( "unit4" );
			this._unit5 = this.mc.SearchMovieInstance( "unit5" );
			this._unit6 = this.mc.SearchMovieInstance( "unit6" );
			this._unit7 = this.mc.SearchMovieInstance( "unit7" );
			this._unit8 = this.mc.SearchMovieInstance( "unit8" );
			this._unit9 = this.mc.SearchMovieInstance( "unit9" );
			this._unit10 = this.mc.SearchMovieInstance( "unit10" );
			RuneGetViewLobby t = this;
			ListEx<Movie> list = new ListEx<Movie>();
			list.Add( t._unit1 );
			list.Add( t._unit2 );
			list.Add( t._unit3 );
			list.Add( t._unit4 );
			list.Add( t._unit5 );
			list.Add( t._unit6 );
			list.Add( t._unit7 );
			list.Add( t._unit8 );
			list.Add( t._unit9 );
			list.Add( t._unit10 );
			t._unitArr = list;
		}

		// ____________________________________________________________________________________________________ initarea

		public void init( int numGetRune, int numAllRune ) {
			for( int i = 0, len = this._unitArr.Length; i < len; i++ ) {
				Movie unit = this._unitArr[i];
				// Slots below numAllRune are shown, the first numGetRune on the get frame and the
				// rest on yet. Remaining slots are stopped and hidden. For numGetRune 3 and
				// numAllRune 5, slots 0 to 2 show get, 3 and 4 show yet, and 5 to 9 are hidden.
				// Counts above ten are capped by the ten slots.
				if( i < numAllRune ) {
					unit.Visible = true;
					if( i < numGetRune ) {
						unit.GotoAndStop( "get" );
					} else {
						unit.GotoAndStop( "yet" );
					}
				} else {
					unit.Stop();
					unit.Visible = false;
				}
			}
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			for( int i = 0, len = this._unitArr.Length; i < len; i++ ) {
				Movie unit = this._unitArr[i];
				unit.Stop();
				unit = null;
			}
			
			base.finalize();
		}
	}
}
