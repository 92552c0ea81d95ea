/*
 * Places the experience text panel at x 53 on construction; init moves it to y 447 when isUnder is
 * set, else 294, then sets txtExp.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class BuildingDetailDetailExp : ViewBase
    {
		private int XX = 53;
		private int YY_UNDER = 447;
		private int YY_TOP = 294;

		public BuildingDetailDetailExp(LWF.Movie mc) : base(mc)
		{
			this.mc.x = XX;
		}

		public void init(bool isUnder, string exp)
		{
			if (isUnder)
			{
				mc.y = YY_UNDER;
			}
			else 
			{
				mc.y = YY_TOP;
			}

			setTxt("txtExp", exp);
		}
	}
}
