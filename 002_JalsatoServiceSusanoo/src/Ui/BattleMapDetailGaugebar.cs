/*
 * Shows a current/maximum pair as a gauge bar with digit counters. The maximum counter is optional
 * and is placed just to the right of the current counter, at an offset chosen by how many
 * characters the current value has.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class BattleMapDetailGaugebar : ViewBase
    {
        private GaugeBarNoTexture _gaugeBar;
        private NumDigit8 _nowNum;
        private NumDigit8 _maxNum;
        private ListEx<float> _xArr;

        public BattleMapDetailGaugebar(Movie mc) : base(mc)
        {
            // Offsets indexed by the character count of the current value. That count is at least
            // 1, so entry 0 is never read.
            _xArr = new ListEx<float>{ 0.0F, 14.0F, 26.5F, 39.0F, 54.0F, 66.5F, 79.0F, 94.0F, 106.5F};
            _gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar"));
            _nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum"));

            // Clips without a "maxNum" child show only the bar and the current number, and
            // setGauge then skips the maximum.
            if(this.mc.SearchMovieInstance("maxNum") != null)
            {
                _maxNum = new NumDigit8(this.mc.SearchMovieInstance("maxNum"));
            }
        }

        public void setGauge(int numNow, int numMax)
        {
            _gaugeBar.setParam(numNow, numMax);

            _nowNum.setNum(numNow);

            if(_maxNum != null)
            {
                _maxNum.setNum(numMax);
                // Example: numNow 250 gives "250", length 3, offset 39.0, so maxNum sits 39 units
                // right of nowNum.
                string strNum = string.Empty + numNow;
                int digit = strNum.Length;
                _maxNum.setX(_nowNum.getX() + _xArr[digit]);
            }
        }

        public override void finalize()
        {
            _gaugeBar.finalize();
            _gaugeBar = null;

            _nowNum.finalize();
            _nowNum = null;

            if(_maxNum != null)
            {
                _maxNum.finalize();
                _maxNum = null;
            }
            base.finalize();
        }
    }
}
