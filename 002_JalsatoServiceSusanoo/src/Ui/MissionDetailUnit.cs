/*
 * One condition row showing its text, a clear mark and a now/max counter, and able to play an
 * effect. MissionDetail recycles rows, so initialize overwrites each shown field for every new
 * condition.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui {
	class MissionDetailUnit : ViewBase {

		string LINKAGE_EFFECT	= "_missionDetail_effect";

		private LWF.Movie _clear;
		private NumDigit8 _numNow;
		private NumDigit8 _numMax;
		
		private LWF.Movie _target;
		
		private ListEx<float> _xArr;
		
		public MissionConditions data;

		public MissionDetailUnit(LWF.Movie mc) : base(mc) {
			// Offsets from the max counter's x, indexed by the digit count of max, that place the
			// now counter to its left.
			_xArr = new ListEx<float>{	0,	33,	47,	60.5f,	77.5f,	90.5f,	103,	121,	133.5f	};
			
			_clear	= this.mc.SearchMovieInstance("clear", true);
			
			_numNow	= new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
			_numMax	= new NumDigit8(this.mc.SearchMovieInstance("maxNum", true));
			
			_target	= this.mc.SearchMovieInstance("target", true);
		}
		
		public void initialize(MissionConditions data) {
			this.data = data;
			
			this.setTxt("txtDetail", data.text);
			this._clear.Visible = data.clear;
			
			_numNow.setNum(data.now);
			_numMax.setNum(data.max);
			
			// Example: max 250 has 3 characters, so the now counter sits 60.5 left of the max
			// counter; 9 or more characters leave its x unchanged.
			String maxText = data.max.ToString();
			int length = maxText.Length;
			if(_xArr.Length > length) {
				this._numNow.setX(_numMax.getX() - _xArr[length]);
			}
			
		}
		
		/// <summary>
		/// Attaches the effect under the fixed instance name "effect".
		/// </summary>
		public void showEffect() {
			_target.AttachMovie(LINKAGE_EFFECT, "effect", -1, false);
		}
		
		public override void finalize() {
			
			_clear = null;
			
			_numNow.finalize();
			_numNow = null;
			
			_numMax.finalize();
			_numMax = null;
			base.finalize ();
		}
	}
	
}
