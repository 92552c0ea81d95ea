/*
 * Shows a building level as a NumDigit3 number and sets txtLv to a fixed label; finalize releases
 * the number display before the base view.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class BuildingDetailLevelView : ViewBase
    {
		private NumDigit3 _numLv;

		public BuildingDetailLevelView(LWF.Movie mc) : base(mc)
		{
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
		}

		public void init(int lv)
		{
			_numLv.setNum(lv);
			setTxt("txtLv", "レベル：");
		}

		public override void finalize()
		{
			_numLv.finalize();
			_numLv = null;
			base.finalize();
		}
	}
}
