/*
 * Lobby HP display where setHP feeds current and maximum HP to a bar gauge and the current value
 * to an eight-digit number. finalize releases both helpers before the base view.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class GaugeHPLobby : ViewBase
	{
		// mc
		private NumDigit8 _numHP;
		private GaugeBarNoTexture _gaugeBar;

		public GaugeHPLobby(Movie mc) : base( mc ) {
			this._gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance( "gaugebar" ));
			this._numHP = new NumDigit8(this.mc.SearchMovieInstance( "numHP" ) );
		}
		
		public void setHP( int nowHPNum, int maxHPNum ) {
			// The gauge gets both values but the number shows only the current one, so 250 of 1000
			// shows 250.
			this._gaugeBar.setParam( nowHPNum, maxHPNum );
			this._numHP.setNum( nowHPNum );
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			this._gaugeBar.finalize();
			this._gaugeBar = null;
			
			this._numHP.finalize();
			this._numHP = null;
			
			base.finalize();
		}
	}
}
