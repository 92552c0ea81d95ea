/*
 * Draws a price of up to eight decimal digits, with two separator dots and a currency icon. Each
 * digit slot is a DigitNum bound to a named instance. setNum spreads the number's characters over
 * the slots from the rightmost one, hides the slots it does not use, picks which dots to show from
 * the digit count, and jumps the icon to the frame named by type. The frame of the whole movie is
 * also chosen by the digit count, presumably to shift the layout.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    class PriceNumView : ViewBase
    {
        /// <summary>桁6</summary>
        private DigitNum _num1 = null;
        /// <summary>桁5</summary>
        private DigitNum _num10 = null;
        /// <summary>桁4</summary>
        private DigitNum _num100 = null;
        /// <summary>ドット1</summary>
        private Movie _dot1 = null;
        /// <summary>桁3</summary>
        private DigitNum _num1000 = null;
        /// <summary>桁3</summary>
        private DigitNum _num10000 = null;
        /// <summary>桁2</summary>
        private DigitNum _num100000 = null;
        /// <summary>ドット2</summary>
        private Movie _dot2 = null;
        /// <summary>桁1</summary>
        private DigitNum _num1000000 = null;
        /// <summary>桁0</summary>
        private DigitNum _num10000000 = null;
        /// <summary>アイコン</summary>
        private Movie _icon = null;

        public PriceNumView(Movie mc) : base(mc)
        {
            this._num1 = new DigitNum(this.mc.SearchMovieInstance("num1"));
            this._num10 = new DigitNum(this.mc.SearchMovieInstance("num10"));
            this._num100 = new DigitNum(this.mc.SearchMovieInstance("num100"));
            this._dot1 = this.mc.SearchMovieInstance("dot1");
            this._num1000 = new DigitNum(this.mc.SearchMovieInstance("num1000"));
            this._num10000 = new DigitNum(this.mc.SearchMovieInstance("num10000"));
            this._num100000 = new DigitNum(this.mc.SearchMovieInstance("num100000"));
            this._dot2 = this.mc.SearchMovieInstance("dot2");
            this._num1000000 = new DigitNum(this.mc.SearchMovieInstance("num1000000"));
            this._num10000000 = new DigitNum(this.mc.SearchMovieInstance("num10000000"));
            this._icon = this.mc.SearchMovieInstance("icon");
        }

        /// <summary>
        /// 数値をつける。
        /// </summary>
        /// <param name="nNum">数値</param>
        public void setNum(int nNum, string type)
        {
            // The decimal string of the number drives the layout: its length selects the movie
            // frame and the dot visibility, and each character fills one slot.
            var num = "" + nNum;
            int len = num.Length;
            mc.GotoAndStop(len);

            // Slots are ordered from the ones digit upward, so list index i holds the digit i
            // places from the right.
            var listDigitNum = new ListEx<DigitNum> { this._num1, this._num10, this._num100, this._num1000, this._num10000, this._num100000, this._num1000000, this._num10000000 };
            DigitNum digitNum;
            int digitCount = 8;
            for (int i = 0; i < digitCount; i++)
            {
                digitNum = listDigitNum[i];

                // Example: 12345 has len 5. i = 0 reads character 4 ('5') into _num1, i = 4 reads
                // '1' into _num10000, and i = 5 to 7 give negative indexes, so those slots are
                // hidden.
                int charIndex = len - i - 1;

                if (charIndex < 0)
                {
                    digitNum.setVisible(false);
                    continue;
                }

                int digit = int.Parse(num.Substring(charIndex, 1));

                digitNum.setNum(digit);
                digitNum.setVisible(true);
            }

            // Four to six digits show only dot1 and seven or more show both. So 12345 gets dot1,
            // and 1234567 gets both dots.
            if (len >= 7)
            {
                this._dot1.Visible = true;
                this._dot2.Visible = true;

            }
            else if (len < 7 && len >= 4)
            {
                this._dot1.Visible = true;
                this._dot2.Visible = false;
            }
            else
            {
                this._dot1.Visible = false;
                this._dot2.Visible = false;

            }
            // type is used directly as the icon's frame label.
            this._icon.GotoAndStop(type);

            mc.GotoAndStop(len);
        }

        /// <summary>
        /// Children are finalized before the references are cleared; the dot movies are only
        /// dropped, while the icon is stopped first.
        /// </summary>
        public override void finalize()
        {
            this._num10000000.finalize();
            this._num1000000.finalize();
            this._num100000.finalize();
            this._num10000.finalize();
            this._num1000.finalize();
            this._num100.finalize();
            this._num10.finalize();
            this._num1.finalize();
            this._num10000000 = null;
            this._num1000000 = null;
            this._num100000 = null;
            this._num10000 = null;
            this._num1000 = null;
            this._num100 = null;
            this._num10 = null;
            this._num1 = null;
            this._dot1 = null;
            this._dot2 = null;
            this._icon.Stop();
            this._icon = null;
            base.finalize();
        }
    }
}
