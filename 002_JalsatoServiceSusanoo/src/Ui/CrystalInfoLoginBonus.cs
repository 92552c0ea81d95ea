/*
 * Shows the three crystal counts of the login bonus screen as plain text in named text fields of
 * the wrapped clip. setCrystalNum can be called again to refresh them.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class CrystalInfoLoginBonus : ViewBase
	{
		private string TXT_crystalAll = "txtCrystalAll";
		private string TXT_crystalPresent = "txtCrystalPresent";
		private string TXT_crystalBuy = "txtCrystalBuy";

		public CrystalInfoLoginBonus(Movie mc) : base( mc ) {}

		public void setCrystalNum( int numCrystalAll, int numCrystalPresent, int numCrystalBuy ) {
			// Each count is written as its decimal text, so 1200 appears as 1200.
			this.setTxt( this.TXT_crystalAll, string.Empty + numCrystalAll );
			this.setTxt( this.TXT_crystalPresent, string.Empty + numCrystalPresent );
			this.setTxt( this.TXT_crystalBuy, string.Empty + numCrystalBuy );
		}

		// ____________________________________________________________________________________________________ finalize

		public override void finalize() {
			base.finalize();
		}
	}
}
