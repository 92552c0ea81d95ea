/*
 * Lobby damage display that pairs a three-digit number with a bar gauge, both found by instance
 * name at construction. init shows one value on both, and finalize releases the two helpers before
 * the base view.
 */
using LWF;
using TweenLWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class GaugeDamageLobby : ViewBase
	{
		// mc
		private NumDigit3 _numPercent;
		private GaugeBarNoTexture _gaugeBar;

		public GaugeDamageLobby(Movie mc) : base( mc ) {
			this._numPercent = new NumDigit3( this.mc.SearchMovieInstance( "numPercent" ) );
			this._gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance( "gaugeBar" ) );
		}
		
		// ____________________________________________________________________________________________________ initarea
		
		public void init( int damageNum ) {
			
			this._numPercent.setNum( damageNum );
			// The gauge maximum is fixed at 100, so damageNum is measured against 100 and 40 gives
			// 40 of 100.
			this._gaugeBar.setParam( damageNum, 100f );
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			this._numPercent.finalize();
			this._numPercent = null;
			
			this._gaugeBar.finalize();
			this._gaugeBar = null;
			
			base.finalize();
		}
	}
}
