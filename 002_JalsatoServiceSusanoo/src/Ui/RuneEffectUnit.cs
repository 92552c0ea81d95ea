/*
 * Draws one rune effect row: two icons attached from "icon_rune." assets, a name built from the
 * two text parts, and a number placed just after that name. init shows either the percent digits
 * or the plain digits and hides the other. finalize detaches whichever icons were attached and
 * finalizes both digit displays.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	public class RuneEffectUnit : ViewBase
	{
		/// <summary>
		/// The number's x position is X_TXT plus TXT_PX for each name character. For example, a
		/// 4-character name puts the number at 77 + 19 * 4 = 153.
		/// </summary>
		private int X_TXT = 77;
		private int TXT_PX = 19;

		private NumDigit8 _numValue;
		private NumDigit3 _numPercent;

		private LWF.Movie _targetIcon1;
		private LWF.Movie _targetIcon2;
		
		public RuneEffectUnit(LWF.Movie mc)
			: base(mc)
		{
			_numValue = new NumDigit8(this.mc.SearchMovieInstance("numValue", recursive: true));
			_numPercent = new NumDigit3(this.mc.SearchMovieInstance("numPercent", recursive: true));

			_targetIcon1 = this.mc.SearchMovieInstance("targetIcon1", recursive: true);
			_targetIcon2 = this.mc.SearchMovieInstance("targetIcon2", recursive: true);
		}

		public void init(string target, string effect,
		                 string jTarget, string jEffect,
		                 bool isPercent, int value)
		{
			_attachLWF( _targetIcon1, "icon_rune."+target, "icon1");
			_attachLWF( _targetIcon2, "icon_rune."+effect, "icon2");

			// The name's character count, not its rendered width, decides where the number goes.
			string name = jTarget+jEffect;
			setTxt( "txt", name );
			
			if (isPercent)
			{
				_numPercent.setNum(value);
				_numPercent.setX(X_TXT + TXT_PX * name.Length);
				_numValue.setVisible(false);
			}
			else
			{
				_numValue.setNum(value);
				_numValue.setX(X_TXT + TXT_PX * name.Length);
				_numPercent.setVisible(false);
			}
			
		}
		

		override public void finalize()
		{
			if (_targetIcon1["icon1"]!= null)
			{
				_targetIcon1.DetachLWFObject("icon1");
			}
			
			if (_targetIcon2["icon2"]!= null)
			{
				_targetIcon2.DetachLWFObject("icon2");
			}
			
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
