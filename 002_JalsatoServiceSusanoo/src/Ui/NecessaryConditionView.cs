/*
 * Shows an unlock requirement as a building name plus a level number.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class NecessaryConditionView:ViewBase
	{
		NumDigit3 _numLv;
		public NecessaryConditionView(LWF.Movie mc):base(mc)
		{
			this._numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
		}

		public void init(string buildName, int lvNum)
		{
			this.setTxt("txtName", buildName);
			this._numLv.setNum(lvNum);
			// A level of 0 hides the number; SetNecessaryCondition in BtnShowcase passes 0 for
			// lord-id requirements.
			if (lvNum == 0) {
				this._numLv.setVisible(false);
			}
		}

		public override void finalize()
		{
			this._numLv.finalize();
			this._numLv = null;
			base.finalize();
		}
	}
}
