/*
 * Shows a military strength number with a matching gauge bar on another player's field, and keeps
 * both in step as values change.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 他人のフィールドでの軍事力です。
	/// </summary>
	internal class GaugeViewAnotherField : ViewBase
	{
		private NumDigit8 _num;
        private GaugeBarNoTexture _gaugeBar;
		
		public GaugeViewAnotherField(LWF.Movie mc) : base(mc)
        {
			_num = new NumDigit8(this.mc.SearchMovieInstance("num"));
			
			_gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gageBar"));
		}
		
		public void init(long nNum, long maxNum=0)
		{
			_num.setNum((int)nNum);
			
			// Without a positive maxNum the gauge maximum is the value itself, so init(300) fills
			// the bar and init(300, 1000) shows 300 of 1000.
			long n = maxNum>0 ? maxNum : nNum;
			
			_gaugeBar.setParam((int)nNum, (int)n);
		}
		
		public void numMinus(int minusNum)
		{
			_num.numPlus(-minusNum);
			
			_gaugeBar.numPlus(-minusNum);
		}
		
		public void numPlus(int plusNum)
		{
			_num.numPlus(plusNum);
			
			_gaugeBar.numPlus(plusNum);
		}

        public override void finalize()
        {
			_num.finalize();
            _num = null;

			_gaugeBar.finalize();
			_gaugeBar = null;

            base.finalize();
        }
    }
}
