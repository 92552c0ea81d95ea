/*
 * Shows a calendar date as eight single-digit elements found by instance name in an LWF movie:
 * four for the year, two for the month and two for the day. The constructor looks up each digit
 * element once. setDate turns each number into decimal text, left-pads the month and day to two
 * characters, and writes the digits from the rightmost character onward. finalize releases each
 * digit element and then the base view.
 */
using System;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 日付プレゼント画面
	/// </summary>
	class DateViewPresentBox : ViewBase
	{
		/// <summary>
		/// The suffix gives the place value: 1 is the ones digit, 10 the tens digit, and so on.
		/// </summary>
		DigitNum _numYear1;
		DigitNum _numYear10;
		DigitNum _numYear100;
		DigitNum _numYear1000;

		DigitNum _numMonth1;
		DigitNum _numMonth10;

		DigitNum _numDay1;
		DigitNum _numDay10;

		public DateViewPresentBox(Movie mc) : base(mc)
		{
			this._numYear1 = new DigitNum(this.mc.SearchMovieInstance("numYear1"));
			this._numYear10 = new DigitNum(this.mc.SearchMovieInstance("numYear10"));
			this._numYear100 = new DigitNum(this.mc.SearchMovieInstance("numYear100"));
			this._numYear1000 = new DigitNum(this.mc.SearchMovieInstance("numYear1000"));

			this._numMonth1 = new DigitNum(this.mc.SearchMovieInstance("numMonth1"));
			this._numMonth10 = new DigitNum(this.mc.SearchMovieInstance("numMonth10"));

			this._numDay1 = new DigitNum(this.mc.SearchMovieInstance("numDay1"));
			this._numDay10 = new DigitNum(this.mc.SearchMovieInstance("numDay10"));
		}

		/// <summary>
		/// Example: (2024, 3, 7) sets the year digits to 4, 2, 0, 2 from ones to thousands, the
		/// month to "03" and the day to "07". The year is not padded, so nYear needs at least four
		/// decimal digits for every index to fall inside the string.
		/// </summary>
		public void setDate(int nYear, int nMonth, int nDay)
		{
			string szYear = "" + nYear;
			int nLYear = szYear.Length;

			for (int i = 0; i < 4; i++)
			{
				// The list orders the digit elements from ones upward, so index i picks the
				// element for the i-th character counted from the right.
				ListEx<DigitNum> lst = new ListEx<DigitNum>();
				lst.Add(this._numYear1);
				lst.Add(this._numYear10);
				lst.Add(this._numYear100);
				lst.Add(this._numYear1000);

				DigitNum numDigit = lst[i];
				// k counts back from the last character. For "2024", i = 0 gives k = 3, the '4'.
				int k = nLYear - i - 1;
				int nNumber = Int32.Parse(szYear.Substring(k, 1));
				numDigit.setNum(nNumber);
			}

			string szMonth = "" + nMonth;
			int nLMonth = szMonth.Length;
			// Padding makes the tens digit show 0 for months 1 to 9. A value with more than two
			// digits shows only its last two.
			if (nLMonth < 2)
			{
				szMonth = "0" + szMonth;
				nLMonth++;
			}

			for (int i = 0; i < 2; i++)
			{
				ListEx<DigitNum> lst = new ListEx<DigitNum>();
				lst.Add(this._numMonth1);
				lst.Add(this._numMonth10);

				DigitNum numDigit = lst[i];
				int k = nLMonth - i - 1;
				int nNumber = Int32.Parse(szMonth.Substring(k, 1));
				numDigit.setNum(nNumber);
			}

			string szDay = "" + nDay;
			int nLDay = szDay.Length;
			if (nLDay < 2)
			{
				szDay = "0" + szDay;
				nLDay++;
			}

			for (int i = 0; i < 2; i++)
			{
				ListEx<DigitNum> lst = new ListEx<DigitNum>();
				lst.Add(this._numDay1);
				lst.Add(this._numDay10);

				DigitNum numDigit = lst[i];
				int k = nLDay - i - 1;
				int nNumber = Int32.Parse(szDay.Substring(k, 1));
				numDigit.setNum(nNumber);
			}
		}

		/// <summary>
		/// Each digit element is finalized and its field set to null, so the view can't be used
		/// after this call. The base is finalized last.
		/// </summary>
		public override void finalize()
		{
			this._numDay1.finalize();
			this._numDay1 = null;

			this._numDay10.finalize();
			this._numDay10 = null;

			this._numMonth1.finalize();
			this._numMonth1 = null;

			this._numMonth10.finalize();
			this._numMonth10 = null;

			this._numYear1.finalize();
			this._numYear1 = null;

			this._numYear10.finalize();
			this._numYear10 = null;

			this._numYear100.finalize();
			this._numYear100 = null;

			this._numYear1000.finalize();
			this._numYear1000 = null;

			base.finalize();
		}
	}
}
