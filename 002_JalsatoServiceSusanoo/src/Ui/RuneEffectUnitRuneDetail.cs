/*
 * One rune-effect row: two icons chosen by target and effect keys, two text labels, and a value
 * shown either as an eight-digit number or a three-digit percent, never both at once.
 */
namespace Jalsato.Service.Susanoo.Ui{
	class RuneEffectUnitRuneDetail: ViewBase {
		private NumDigit8 _numValue;
		private NumDigit3 _numPercent;
		private LWF.Movie _targetIcon1;
		private LWF.Movie _targetIcon2;

		private int X_TXT = 80;
		private int TXT_PX = 18;


		public RuneEffectUnitRuneDetail(LWF.Movie mc):base(mc){
			_numValue     = new NumDigit8(this.mc.SearchMovieInstance("numValue", true));
			_numPercent   = new NumDigit3(this.mc.SearchMovieInstance("numPercent", true));
			_targetIcon1 = this.mc.SearchMovieInstance("targetIcon1", true);
			_targetIcon2 = this.mc.SearchMovieInstance("targetIcon2", true);
		}

		public void init(string target, string effect, string jTarget ,string jEffect, bool isPercent , int value){
			_attachLWF(_targetIcon1, "icon_rune." + target, "icon1", null, false);
			_attachLWF(_targetIcon2, "icon_rune." + effect, "icon2", null , false);
			setTxt("txt1", jTarget);
			setTxt("txt2", jEffect);
			if(isPercent){
				_numPercent.setNum(value);
				// The number is placed just after the effect text, counting TXT_PX per character
				// from X_TXT. A four-character effect text puts it at 80 + 18 * 4 = 152.
				_numPercent.setX(X_TXT + TXT_PX * jEffect.Length);
				_numValue.setVisible(false);
			}else{
				_numValue.setNum(value);
				_numValue.setX(X_TXT + TXT_PX * jEffect.Length);
				_numPercent.setVisible(false);
			}
		}

		public override void finalize(){
			// Each icon is detached only if something is attached under its instance name.
			if(_targetIcon1["icon1"] != null)_targetIcon1.DetachLWFObject("icon1");
			if(_targetIcon2["icon2"] != null)_targetIcon2.DetachLWFObject("icon2");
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
