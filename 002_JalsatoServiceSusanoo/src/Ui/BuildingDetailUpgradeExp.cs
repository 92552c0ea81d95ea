/*
 * Shows a level change as two NumDigit3 numbers, the current level in numLVBefore and the next in
 * numLVAfter; finalize releases both before the base view.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class BuildingDetailUpgradeExp : ViewBase
	{
		private NumDigit3 _numLVBefore;
		private NumDigit3 _numLVAfter;

		public BuildingDetailUpgradeExp(LWF.Movie mc) : base(mc)
		{
			_numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter", true));
			_numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore", true));
		}

		public void init(int nowLv, int nextLv)
		{
			_numLVBefore.setNum(nowLv);
			_numLVAfter.setNum(nextLv);
		}

		public override void finalize()
		{
			_numLVAfter.finalize();
			_numLVAfter = null;
			_numLVBefore.finalize();
			_numLVBefore = null;
			base.finalize();
		}
	}
}
