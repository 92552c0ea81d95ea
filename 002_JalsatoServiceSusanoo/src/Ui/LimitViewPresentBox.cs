/*
 * Shows remaining time as one number plus a unit label (day, hour, minute or none) on an LWF
 * movie. setLimit picks the largest whole unit that is at least 1.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 時間プレゼント画面
	/// </summary>
	class LimitViewPresentBox : ViewBase
	{
		NumDigit3 _numRest;
		Movie _hourDay;

		public LimitViewPresentBox(Movie mc) : base(mc)
		{
			this._numRest = new NumDigit3(this.mc.SearchMovieInstance("numRest"));
			this._hourDay = this.mc.SearchMovieInstance("hourDay");
		}

		public void setLimit(bool isNoLimit, int numMinute = 0)
		{
			// With no limit, the label goes to "none" and the number is set to 0 and hidden.
			if (isNoLimit == true)
			{
				this._hourDay.GotoAndStop("none");
				this._numRest.setNum(0);
				this._numRest.setVisible(false);
			}
			else
			{
				// Integer division truncates before Floor runs. For example, 1500 minutes gives 1
				// day, and 90 minutes gives 0 days and 1 hour.
				int numDay = (int)MathEx.Floor(numMinute / 24 / 60);
				int numHour = (int)MathEx.Floor(numMinute / 60);

				if (numDay > 0)
				{
					this._hourDay.GotoAndStop("day");
					this._numRest.setNum(numDay);
				}
				else if (numHour > 0)
				{
					this._hourDay.GotoAndStop("hour");
					this._numRest.setNum(numHour);
				}
				else
				{
					this._hourDay.GotoAndStop("minute");
					this._numRest.setNum(numMinute);
				}

				this._numRest.setVisible(true);
			}
		}

		/// <summary>
		/// The label movie is stopped before its reference is dropped, then the number and the base
		/// are released.
		/// </summary>
		public override void finalize()
		{
			this._hourDay.Stop();
			this._hourDay = null;

			this._numRest.finalize();
			this._numRest = null;

			base.finalize();
		}
	}
}
