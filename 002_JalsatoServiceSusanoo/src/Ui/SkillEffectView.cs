/*
 * Draws one skill effect line, made of a name, a base number with one decimal place and an
 * optional change number, with NumDigit4SkillDetail rendering the base number. setNum in that
 * class multiplies the value by 10 and floors it, then spreads the resulting digits over a tenths
 * slot and four integer slots from the right. The movie frame is chosen by the digit count, and
 * the dot and tenths slot are shown only for non-zero values.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    class DetailEffectSkillDetail : ViewBase
    {
        private NumDigit4SkillDetail _numBase = null;
        private NumDigit3Percent _numPlusPercent = null;
        private NumDigit3Percent _numPlus = null;

        public DetailEffectSkillDetail(Movie mc) : base(mc)
        {
            this._numPlus = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlus"));
            this._numPlusPercent = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlusPercent"));
            this._numBase = new NumDigit4SkillDetail(this.mc.SearchMovieInstance("numBase"));

        }

        /// <summary>
        /// Both change views receive the same value; the visibility lines below then keep at most
        /// one of them on screen.
        /// </summary>
        public void init(SkillDetailEffectData skillEffect)
        {

            this.setTxt("txtEffectName", skillEffect.SkillEffectStr);
            this._numBase.setNum(skillEffect.SkillBaseNum);
            this._numPlus.setNum(skillEffect.SkillChangeNum);
            this._numPlusPercent.setNum(skillEffect.SkillChangeNum);


            // A zero change hides both views; otherwise IsPercent decides whether the percent view
            // or the plain view is shown.
            this._numPlusPercent.setVisible(skillEffect.IsPercent && skillEffect.SkillChangeNum != 0);
            this._numPlus.setVisible(!skillEffect.IsPercent && skillEffect.SkillChangeNum != 0);


        }

        #region Finalize

        public override void finalize()
        {
            this._numPlus.finalize();
            this._numPlus = null;

            this._numPlusPercent.finalize();
            this._numPlusPercent = null;
            this._numBase.finalize();
            this._numBase = null;

            base.finalize();
        }

        #endregion Finalize
    }

    class NumDigit4SkillDetail : ViewBase
    {
        private DigitNum _num1000;
        private DigitNum _num100;
        private DigitNum _num10;
        private DigitNum _num1;

        private Movie _dot;
        private DigitNum _num01;

        public NumDigit4SkillDetail(Movie mc) : base(mc)
        {
            this._num1 = new DigitNum(this.mc.SearchMovieInstance("num1"));
            this._num10 = new DigitNum(this.mc.SearchMovieInstance("num10"));
            this._num100 = new DigitNum(this.mc.SearchMovieInstance("num100"));
            this._num1000 = new DigitNum(this.mc.SearchMovieInstance("num1000"));
            this._num01 = new DigitNum(this.mc.SearchMovieInstance("num01"));
            this._dot = this.mc.SearchMovieInstance("dot");
        }

        /// <summary>
        /// Values of 10000 or more hide the whole movie and return; the rest of the method never
        /// sets mc.Visible.
        /// </summary>
        public void setNum(float nNum)
        {
            if (nNum >= 10000)
            {
                //なにもない
                this.mc.Visible = false;
                return;
            }
            this._dot.Visible = nNum != 0;
            this._num01.setVisible(nNum != 0);

            // Scaling by 10 turns the first decimal place into the last digit. Example: 12.34
            // becomes 123, so the movie goes to frame 2, '3' fills the tenths slot, '2' the ones
            // slot and '1' the tens slot, while the hundreds and thousands slots are hidden,
            // showing 12.3.
            int nNumWithOutPoint = MathEx.Floor(nNum * 10);

            var num = "" + nNumWithOutPoint;
            int len = num.Length;
            mc.GotoAndStop(len == 0 ? 0 : len - 1);

            // The tenths slot comes first, so list index i holds the digit i places from the right
            // of the scaled value.
            var listDigitNum = new ListEx<DigitNum> { this._num01, this._num1, this._num10, this._num100, this._num1000 };
            DigitNum digitNum;
            int digitCount = 5;
            for (int i = 0; i < digitCount; i++)
            {
                digitNum = listDigitNum[i];

                int charIndex = len - i - 1;

                // Missing digits at index 0 or 1 are drawn as 0 instead of hidden. Example: 0.5
                // scales to "5", so the ones slot shows 0, giving 0.5, and a value of 0 shows a
                // single 0 with the dot and tenths slot hidden.
                if (charIndex < 0)
                {
                    //ゼロ対応
                    if (i < 2)
                    {
                        digitNum.setNum(0);
                    }
                    else
                    {
                        digitNum.setVisible(false);
                    }
                    continue;
                }

                int digit = int.Parse(num.Substring(charIndex, 1));

                digitNum.setNum(digit);
            }
        }

        #region Finalize

        public override void finalize()
        {
            this._num1.finalize();
            this._num1 = null;

            this._num10.finalize();
            this._num10 = null;

            this._num100.finalize();
            this._num100 = null;

            this._num1000.finalize();
            this._num1000 = null;

            this._num01.finalize();
            this._num01 = null;
            this._dot = null;

            base.finalize();
        }

        #endregion Finalize
    }
}
