/*
 * Shows a pair of three-digit counters, current and maximum, inside one progression movie; setNum
 * writes both at once, and finalize releases them before the base class.
 */
using TweenLWF;
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class ProgressionTitle : ViewBase
    {
        private NumDigit3 _numMax;
        private NumDigit3 _numNow;

        public ProgressionTitle(Movie mc) : base(mc)
        {
            _numNow = new NumDigit3(this.mc.SearchMovieInstance("numNow", true));
            _numMax = new NumDigit3(this.mc.SearchMovieInstance("numMax", true));
        }

        /// <summary>
        /// Title.setProgression divides both values by 10 when the maximum exceeds 999, before they
        /// reach here.
        /// </summary>
        public void setNum(int nowNum, int maxNum)
        {
            _numNow.setNum(nowNum);
            _numMax.setNum(maxNum);
        }

        public override void finalize()
        {
            _numMax.finalize();
            _numMax = null;

            _numNow.finalize();
            _numNow = null;

            base.finalize();
        }
    }
}
