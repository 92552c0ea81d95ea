/*
 * Shows three crystal counts (total, present and bought) by writing each integer as text into its
 * named text field of the wrapped movie. finalize only hands off to the base class.
 */
using LWF;
using TweenLWF;
namespace Jalsato.Service.Susanoo.Ui
{
	internal class CrystalInfoLoginBonusSeven : ViewBase
	{
		private string TXT_crystalAll = "txtCrystalAll";
		private string TXT_crystalPresent = "txtCrystalPresent";
		private string TXT_crystalBuy = "txtCrystalBuy";
	 	
		public CrystalInfoLoginBonusSeven(LWF.Movie mc) : base (mc)
		{
		}
		
		public void setCrystalNum(int numCrystalAll, int numCrystalPresent, int numCrystalBuy)
		{
			this.setTxt(this.TXT_crystalAll, string.Empty + numCrystalAll);
			this.setTxt(this.TXT_crystalPresent, string.Empty + numCrystalPresent);
			this.setTxt(this.TXT_crystalBuy, string.Empty + numCrystalBuy);
		}
		
		public override void finalize ()
		{
			base.finalize ();
		}
	}
}
