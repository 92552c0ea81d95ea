/*
 * Shows one gauge bar with its current value and, only if the movie holds a "maxNum" instance, the
 * maximum placed right after the current number's digits.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class BuildingDetailGaugebar : ViewBase
	{
		private GaugeBarNoTexture _gaugeBar;
		private NumDigit8 _nowNum;
		private NumDigit8 _maxNum;

		/// <summary>
		/// Offset of maxNum from nowNum, indexed by the character count of numNow: 123 has 3
		/// characters, so maxNum goes 39 to the right; lengths 0 to 8 are covered, sign included.
		/// </summary>
		private ListEx<float> _xArr;

		public BuildingDetailGaugebar(LWF.Movie mc) : base(mc)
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
			_nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
			if (this.mc.SearchMovieInstance("maxNum", true) != null)
			{
				_maxNum = new NumDigit8(this.mc.SearchMovieInstance("maxNum", true));
			}
		}

		public void setGauge(int numNow, int numMax)
		{
			_gaugeBar.setParam(numNow, numMax);
			_nowNum.setNum(numNow);

			if (_maxNum != null)
			{
				_maxNum.setNum(numMax);

				string str = string.Empty + numNow;
				int num = str.Length;

				_maxNum.setX(_nowNum.getX() + _xArr[num]);
			}
		}

		public override void finalize()
		{
			_gaugeBar.finalize();
			_gaugeBar = null;
			_nowNum.finalize();
			_nowNum = null;

			if (_maxNum != null)
			{
				_maxNum.finalize();
				_maxNum = null;
			}
			base.finalize();
		}
	}
}
