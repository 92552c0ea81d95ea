/*
 * Drives a two-layer gauge. The base bar shows the current value against the maximum, and a second
 * bar plus a number show an added amount, with that number placed just after the current-value
 * digits. setGauge is the only entry point, and finalize releases all four child views before the
 * base.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class GaugeLordDetailUnit: ViewBase
	{
		private GaugeBarNoTexture _gaugeBar;
		private GaugeBarNoTexture _gaugeBarPlus;
		
		private NumDigit8 _nowNum;
		private NumDigit8 _plusNum;
		private ListEx<float> _xArr;
			
		
		public GaugeLordDetailUnit(LWF.Movie mc) : base (mc)
		{
			// These offsets are indexed by the character count of the current value. Nine entries
			// cover string lengths up to eight.
			ListEx<float> e = new ListEx<float>();
			e.Add(0);
			e.Add(14);
			e.Add(26.5f);
			e.Add(39);
			e.Add(54);
			e.Add(66.5f);
			e.Add(79);
			e.Add(94);
			e.Add(106.5f);
			this._xArr = e;
			
			this._gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar", true));
			this._gaugeBarPlus = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBarPlus", true));
			this._nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
			this._plusNum = new NumDigit8(this.mc.SearchMovieInstance("plusNum", true));
			
		}
		
		public void setGauge(int numNow, int numMax, int numPlus = 0)
		{
			this._gaugeBar.setParam(numNow, numMax);
			this._gaugeBarPlus.setParam(numPlus, numMax);
			
			this._nowNum.setNum(numNow);
			// Example: numNow 40 and numPlus 55 set the plus number to 15 at nowNum's x plus 26.5,
			// because "40" has length 2.
			if(numPlus != numNow) {
				this._plusNum.setNum(numPlus - numNow);
				
				string nowNum = "" + numNow;
				int numLen = nowNum.Length;
				this._plusNum.setX(this._nowNum.getX() + _xArr[numLen]);
				this._gaugeBarPlus.setVisible(true);
				this._plusNum.setVisible(true);
			}
			else{
				this._gaugeBarPlus.setVisible(false);
				this._plusNum.setNum(0);
				this._plusNum.setVisible(false);
			}
		}
		
		public override void finalize ()
		{
			this._gaugeBar.finalize();
			this._gaugeBar = null;
			
			this._gaugeBarPlus.finalize();
			this._gaugeBarPlus = null;
			
			this._nowNum.finalize();
			this._nowNum = null;
			
			this._plusNum.finalize();
			this._plusNum = null;

			base.finalize ();
		}
		
		
	}
}
