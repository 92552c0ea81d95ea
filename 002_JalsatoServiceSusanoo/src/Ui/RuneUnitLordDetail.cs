/*
 * Shows one equipped rune in the lord detail panel: its icon, looked up as "rune_s." plus the id,
 * and its current and maximum counts. init hides and disables the info button. finalize detaches
 * the icon before releasing the child views.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui {
	class RuneUnitLordDetail : ViewBase {
		SubButton _btnInfo;
		public static string PRESS_INFO = "PRESS_INFO_RuneUnitLordDetail";
		NumDigit3 _numMax;
		NumDigit3 _numNow;
		Movie _target;
		public RuneUnitLordDetail(Movie mc) : base(mc) {
			_btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoLordDetailRune", true));
			_numMax = new NumDigit3(this.mc.SearchMovieInstance("numMax", true));
			_numNow = new NumDigit3(this.mc.SearchMovieInstance("numNow", true));
			_target = this.mc.SearchMovieInstance("target", true);
		}
		public void init(string runeID, int numNow, int numMax) {
			_attachLWF(_target, "rune_s." + runeID, "rune");
			_numNow.setNum(numNow);
			_numMax.setNum(numMax);
			_btnInfo.setVisible(false);
			_btnInfo.disable();
		}
		public override void finalize () {
			_target.DetachLWFObject("rune");
			_target = null;
			_btnInfo.finalize();
			_btnInfo = null;
			_numMax.finalize();
			_numMax = null;
			_numNow.finalize();
			_numNow = null;
			base.finalize ();
		}
	}
}
