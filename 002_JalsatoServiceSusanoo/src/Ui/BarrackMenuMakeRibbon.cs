/*
 * Ribbon under an item in production: a crystal price button that calls back when pressed, and a
 * remaining-time display.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 生産中のアイテムの下についている時間表示
	/// </summary>
	internal class BarrackMenuMakeRibbon : ViewBase
	{
		private ButtonPrice _btn;
		private RestTimeView _totalTime;

		public BarrackMenuMakeRibbon(LWF.Movie mc) : base(mc)
		{
			_btn = new ButtonPrice (this.mc.SearchMovieInstance("btnMake"));
			_totalTime = new RestTimeView (this.mc.SearchMovieInstance("restTime"), false);
		}
		
		public override void finalize()
		{
			_btn.ClearEH (SubButton.PRESS);
			_btn.finalize ();
			_btn = null;

			_totalTime.finalize ();
			_totalTime = null;
		}

		
		public void initialize(int numCrystal, int totalTime, System.Action onShortenClick = null, bool isEnoughCrystal = true)
		{
			_btn.init ();
			// The callback is checked on each press, so a null onShortenClick leaves a button that
			// does nothing.
			_btn.AddEH (SubButton.PRESS, ()=>{
				if(onShortenClick != null) { onShortenClick(); }
			});

			setTotalTime (totalTime);
			setNumPrice(numCrystal, isEnoughCrystal);
		}
		
		public void setTotalTime(int value)
		{
			_totalTime.timeCount (value);
		}
		
		public void setNumPrice(float value, bool isEnoughCrystal = true)
		{
			// The button toggles only when the price crosses zero: 0 disables it and any other
			// value re-enables it; the price is then truncated to int, e.g. 2.7 shows as 2.
			if (_btn.isEnabled() && value == 0.0f)
			{
				_btn.disable();
			}
			else if (! _btn.isEnabled() && value != 0.0f)
			{
				_btn.enable();
			}
			_btn.setPrice("crystal", (int)value, isEnoughCrystal);
		}
	}
}
