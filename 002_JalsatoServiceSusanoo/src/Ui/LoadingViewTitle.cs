/*
 * Drives the title-screen loading panel, which has a percent number, a gauge bar, and a now/max
 * progression counter beside a state text. The constructor finds each part by name and blanks the
 * state text. init zeroes all parts and hides the counter. After that, setLoadingPercent and
 * setProgression update the parts as loading advances, and setProgression reveals the counter the
 * first time it is called.
 */
using TweenLWF;
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class LoadingViewTitle : ViewBase
    {
        string TXT_state = "txtState";
        private CatTitle _cat;
        private ProgressionTitle _progression;
        private NumDigit3 _numPercent;
        private GaugeBarNoTexture _gaugeBar;

        public LoadingViewTitle(Movie mc) : base(mc)
        {
            _progression = new ProgressionTitle(this.mc.SearchMovieInstance("progression", true));
            _numPercent = new NumDigit3(this.mc.SearchMovieInstance("numPercent", true));
            _gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar", true));
            setTxt(TXT_state, "");
        }
        
        public void init()
        {
            _numPercent.setNum(0);
            _gaugeBar.setParam(0, 100);
            _progression.setNum(0, 0);
            _progression.setVisible(false);
        }

        public void setLoadingPercent(float numPercent)
        {
            // The number shows the floored value while the gauge takes the raw float, so 42.7
            // displays 42 and fills the bar to 42.7 of 100.
            _numPercent.setNum(MathEx.Floor(numPercent));
            _gaugeBar.setParam(numPercent, 100);
        }

        public void setProgression(string state, int nowNum, int maxNum)
        {
            if (!_progression.getVisible()) _progression.setVisible(true);
            setTxt(TXT_state, state);
            _progression.setNum(nowNum, maxNum);
            // Moves the counter right by 20 for each character of the state text, starting from
            // -182; a 5-character state puts it at -82.
            _progression.setX(-182 + state.Length * 20);
        }

        public override void finalize()
        {
            _progression.finalize();
            _progression = null;

            _numPercent.finalize();
            _numPercent = null;

            _gaugeBar.finalize();
            _gaugeBar = null;

            base.finalize();
        }
    }
}
