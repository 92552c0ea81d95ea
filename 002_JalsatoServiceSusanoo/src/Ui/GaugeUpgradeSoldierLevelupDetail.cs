/*
 * Draws the level-up gauge as two bars measured against the same maximum: one for the current
 * value and one for the value after the upgrade. Two digit displays sit beside them, one for the
 * current number and one for the gain. setGauge fills all four and places the gain number after
 * the current number, using an offset table built in the constructor.
 */
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
    class GaugeUpgradeSoldierLevelupDetail : ViewBase
    {
        public GaugeUpgradeSoldierLevelupDetail(Movie mc) : base(mc)
        {
			_gaugeBar = new GaugeBarNoTexture (this.mc.SearchMovieInstance("gaugeBar"));
			// The same "gaugeBar" instance is kept as a raw Movie so that finalize can stop its
			// animation.
			_gaugeBarPlusBlink = this.mc.SearchMovieInstance("gaugeBarPlus");
			_gaugeBarPlus = new GaugeBarNoTexture (this.mc.SearchMovieInstance(
				"gaugeBarPlus"));
            _nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum"));
            _plusNum = new NumDigit8(this.mc.SearchMovieInstance("plusNum"));
			// Horizontal offsets for the gain number, indexed by how many characters the current
			// number prints as. The table covers lengths 0 to 8.
			_xArr = new ListEx<float> ();
			_xArr.Add(0);
			_xArr.Add(14);
			_xArr.Add(26.5f);
			_xArr.Add(39);
			_xArr.Add(54);
			_xArr.Add(66.5f);
			_xArr.Add(79);
			_xArr.Add(94);
			_xArr.Add(106.5f);
		}

        public void setGauge(int numNow, int numMax, int numPlus)
        {
			_gaugeBar.setParam (numNow, numMax);
			_gaugeBarPlus.setParam (numPlus,numMax);
			_nowNum.setNum (numNow);
			// Shows the difference numPlus - numNow, so numPlus is the total after the gain, not
			// the gain itself.
			_plusNum.setNum (numPlus - numNow);

			string numNowStr = "" + numNow;
			int numNowLength = numNowStr.Length;
			// Places the gain number after the current one. For example, numNow 250 prints as
			// three characters, so the gain number lands 39 to the right of _nowNum.
			_plusNum.setX (_nowNum.getX() + _xArr [numNowLength]);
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
			base.finalize ();
		}
			
		GaugeBarNoTexture _gaugeBar;
		Movie _gaugeBarPlusBlink;
		GaugeBarNoTexture _gaugeBarPlus;
		NumDigit8 _nowNum;
		NumDigit8 _plusNum;

		ListEx<float> _xArr;
    }
}
