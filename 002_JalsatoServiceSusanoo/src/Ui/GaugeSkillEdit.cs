/*
 * Draws a skill point gauge as a bar and two numbers, and places the max number to the right of
 * the current one by an offset chosen from the current number's digit count.
 */
using Jalsato;
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
	internal class GaugeSkillEdit : ViewBase {

		private GaugeBarNoTexture _gaugeBar;
		private NumDigit8 _nowNum;
		private NumDigit8 _maxNum;
		
		/// <summary>
		/// Indexed by the character count of the current number, so that number's text must have at
		/// most 8 characters.
		/// </summary>
		private ListEx<float> _xArr = new ListEx<float>() {
			0f,
			14f,
			27.25f,
			40.75f,
			57.75f,
			71f,
			84.50f,
			101.50f,
			114.25f,
		};
		
		public GaugeSkillEdit(LWF.Movie mc) : base(mc) {
			this._gaugeBar = new GaugeBarNoTexture(mc.SearchMovieInstance("gaugeBar", true));
			this._nowNum = new NumDigit8(mc.SearchMovieInstance("nowNum", true));
			this._maxNum = new NumDigit8(mc.SearchMovieInstance("maxNum", true));
		}
		
		public void setGauge(int numNow, int numMax) {
			this._gaugeBar.setParam(numNow, numMax);
			this._nowNum.setNum(numNow);
			this._maxNum.setNum(numMax);
			var nowStr = string.Empty+numNow;
			// Example: numNow 250 gives "250", of length 3, so maxNum sits 40.75 right of nowNum.
			var maxStrLength = nowStr.Length;
			this._maxNum.setX(this._nowNum.getX() + this._xArr[maxStrLength]);
		}
		
		public override void finalize() {
			this._gaugeBar.finalize();
			this._gaugeBar = null;
			this._nowNum.finalize();
			this._nowNum = null;
			this._maxNum.finalize();
			this._maxNum = null;
			
			base.finalize();
		}
	}
}
