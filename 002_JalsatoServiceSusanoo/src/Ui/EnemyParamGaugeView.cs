/*
 * Pairs a digit counter with a gauge bar and changes both by the same amount. numMinus is numPlus
 * with the sign flipped. init sets both to the start value, and maxNum bounds only the bar.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class EnemyParamGaugeView : ViewBase
    {
        private NumDigit8 _num;

        private GaugeBarNoTexture _gaugeBar;

        public EnemyParamGaugeView(Movie mc) : base(mc)
        {
            _num = new NumDigit8(this.mc.SearchMovieInstance("num"));
            _gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gageBar"));
        }

        public void init(int nNum, int maxNum)
        {
            _num.setNum(nNum);
            _gaugeBar.setParam(nNum, maxNum);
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
