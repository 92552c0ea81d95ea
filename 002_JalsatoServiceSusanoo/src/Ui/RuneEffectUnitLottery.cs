/*
 * Fills in one rune effect row in the lottery result panel. It attaches the target and effect
 * icons and sets their texts. It then shows the value in either the plain or the percent number
 * display, hiding the other one.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneEffectUnitLottery : ViewBase
	{
		private NumDigit3 _numValue;
		private NumDigit3 _numPercent;
		private Movie _targetIcon1;
		private Movie _targetIcon2;
		private int X_TXT;
		private int TXT_PX;

		public RuneEffectUnitLottery(Movie mc) : base(mc)
		{
			_numValue = new NumDigit3(this.mc.SearchMovieInstance("numValue"));
			_numPercent = new NumDigit3(this.mc.SearchMovieInstance("numPercent"));
			_targetIcon1 = this.mc.SearchMovieInstance("targetIcon1");
			_targetIcon2 = this.mc.SearchMovieInstance("targetIcon2");
			X_TXT = 80;
			TXT_PX = 18;
		}

		/// <summary>
		/// The number is placed just after the effect text, using 18 units per character from x 80.
		/// Example: a 4-character jEffect puts it at 80 + 18 × 4 = 152.
		/// </summary>
		public void init(string target, string effect, string jTarget, string jEffect, bool isPercent, int value)
		{
			_attachLWF(_targetIcon1, "icon_rune."+target, "icon1");
			_attachLWF(_targetIcon2, "icon_rune."+effect, "icon2");
			setTxt("txt1", jTarget);
			setTxt("txt2", jEffect);
			if (isPercent)
			{
				_numPercent.setNum(value);
				_numPercent.setX(X_TXT + TXT_PX * jEffect.Length);
				_numValue.setVisible(false);
			}
			else
			{
				_numValue.setNum(value);
				_numValue.setX(X_TXT + TXT_PX * jEffect.Length);
				_numPercent.setVisible(false);
			}
		}

		public override void finalize()
		{
			// The icons are detached by the same names used in init, "icon1" and "icon2".
			if (_targetIcon1["icon1"] != null) { _targetIcon1.DetachLWFObject("icon1"); }
			if (_targetIcon2["icon2"] != null) { _targetIcon2.DetachLWFObject("icon2"); }
			_targetIcon1 = null;
			_targetIcon2 = null;
			_numPercent.finalize();
			_numPercent = null;
			_numValue.finalize();
			_numValue = null;
			base.finalize();
		}
	}
}
