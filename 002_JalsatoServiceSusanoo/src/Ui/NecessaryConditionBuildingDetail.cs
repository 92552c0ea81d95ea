/*
 * Shows a required building condition beside a level change: before and after levels, the building
 * name in conditionTxt, and the required level placed after the name.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class NecessaryConditionBuildingDetail : ViewBase
	{
		private NumDigit3 _numLVCondition;
		private NumDigit3 _numLVAfter;
		private NumDigit3 _numLVBefore;

		private int DEF_X = 533;

		string TXT_condition = "conditionTxt";

		public NecessaryConditionBuildingDetail(LWF.Movie mc) : base(mc)
		{
			_numLVCondition = new NumDigit3(this.mc.SearchMovieInstance("numLVCondition", true));
			_numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter", true));
			_numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore", true));
		}

		public void init(int nowLv, int nextLv, string buildName, int lvNum)
		{
			_numLVBefore.setNum(nowLv);
			_numLVAfter.setNum(nextLv);
			setTxt(TXT_condition, buildName);
			_numLVCondition.setNum(lvNum);
			int len = buildName.Length;

			// The required level shifts 24 per name character from 533, so a 3-character name puts
			// it at 605; buildName must not be null since its Length is read.
			_numLVCondition.setX(DEF_X + 24 * len);
		}

		public override void finalize()
		{
			_numLVAfter.finalize();
			_numLVAfter = null;
			_numLVBefore.finalize();
			_numLVBefore = null;
			_numLVCondition.finalize();
			_numLVCondition = null;
			base.finalize();
		}
	}
}
