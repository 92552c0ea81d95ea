/*
 * Shows an upgrade gauge: a base bar for the current value and a plus bar for the upgraded value
 * on the same scale, with the current number and the gain placed just after its digits.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class BuildingDetailGaugebarUpgrade : ViewBase
    {
		private GaugeBarNoTexture _gaugeBar;
		private LWF.Movie _gaugeBarPlusBlink;
		private GaugeBarNoTexture _gaugeBarPlus;
		private NumDigit8 _nowNum;
		private NumDigit8 _plusNum;

		private ListEx<float> _xArr;

		public BuildingDetailGaugebarUpgrade(LWF.Movie mc) : base(mc)
		{
			ListEx<float> list = new ListEx<float>();
			list.Add(0);
			list.Add(14.0f);
			list.Add(26.5f);
			list.Add(39.0f);
			list.Add(54.0f);
			list.Add(66.5f);
			list.Add(79.0f);
			list.Add(94.0f);
			list.Add(106.5f);

			_xArr = list;

			_gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar", true));
			// The "gaugeBarPlus" instance is kept both raw, so finalize can Stop it, and wrapped
			// as a gauge bar.
			_gaugeBarPlusBlink = this.mc.SearchMovieInstance("gaugeBarPlus", true);
			_gaugeBarPlus = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBarPlus", true));
			_nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
			_plusNum = new NumDigit8(this.mc.SearchMovieInstance("plusNum", true));
		}

		public void setGauge(int numNow, int numMax, int numPlus)
		{
			_gaugeBar.setParam(numNow, numMax);
			_gaugeBarPlus.setParam(numPlus, numMax);
			_nowNum.setNum(numNow);

			// The plus number shows the gain, e.g. now 3 and plus 5 display 2; its x offset comes
			// from _xArr by the character count of numNow, as in BuildingDetailGaugebar, so numNow
			// must fit in eight characters.
			_plusNum.setNum(numPlus-numNow);

			string str = string.Empty + numNow;
			int num = str.Length;

			_plusNum.setX(_nowNum.getX() + _xArr[num]);
        }

		public override void finalize()
		{
			_gaugeBar.finalize();
			_gaugeBar = null;
			_gaugeBarPlusBlink.Stop();
			_gaugeBarPlusBlink = null;
			_gaugeBarPlus.finalize();
			_gaugeBarPlus = null;
			_nowNum.finalize();
			_nowNum = null;
			_plusNum.finalize();
			_plusNum = null;
			base.finalize();
		}
	}
}
