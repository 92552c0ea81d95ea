/*
 * Pairs a number with a gauge bar. init sets the number and the gauge from a current value and a
 * maximum. finalize releases both children before the base.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class ShopGaugeView : ViewBase
	{
		private NumDigit8 _num = null;
		private GaugeBarNoTexture _gaugeBar = null;
		public ShopGaugeView(Movie mc) : base(mc)
		{
			this._num = new NumDigit8(this.mc.SearchMovieInstance ("num"));
			this._gaugeBar = new GaugeBarNoTexture (this.mc.SearchMovieInstance ("gaugeBar"));
		}

		public void init(int nowNum, int maxNum){
			this._num.setNum (nowNum);
			this._gaugeBar.setParam (nowNum, maxNum);
		}

		public override void finalize()
		{
			this._num.finalize();
			this._num = null;
			this._gaugeBar.finalize ();
			this._gaugeBar = null;

			base.finalize();
		}

		/// <summary>
		/// Only the number is refreshed here; the gauge keeps the values from the last init call.
		/// </summary>
		public void Update(int pNum){
			this._num.setNum (pNum);
		}
	}
}
