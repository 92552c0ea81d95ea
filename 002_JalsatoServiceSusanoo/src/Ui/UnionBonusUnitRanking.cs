/*
 * Shows one union bonus as either a rune graphic or a crystal count. init picks the mode and hides
 * the other mode's parts, and finalize detaches the rune only if one was attached.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class UnionBonusUnitRanking : ViewBase
    {
        private NumDigit8 _numCrystal;
        private LWF.Movie _iconCrystal;
        private LWF.Movie _runeBg;


        public UnionBonusUnitRanking(LWF.Movie mc)
            : base(mc)
        {
            _numCrystal = new NumDigit8(this.mc.SearchMovieInstance("numCrystal", true));
            _iconCrystal = this.mc.SearchMovieInstance("iconCrystal", true);
            _runeBg = this.mc.SearchMovieInstance("runeBg", true);
        }

        public void init(bool   isRune,
                         string runeName,
                         int    crystalNum = 0
        )
        {
            // Rune mode zeroes and hides the crystal digits and icon, then attaches the "rune_s."
            // asset directly onto this view's movie as "rune".
            if (isRune)
            {
                _numCrystal.setNum(0);
                _numCrystal.setVisible(false);
                _iconCrystal.Visible = false;
                _attachLWF(mc, "rune_s." + runeName, "rune", null);
            }
            else
            {
                // Crystal mode shows crystalNum, which is 0 when omitted, and hides the rune
                // background.
                _numCrystal.setNum(crystalNum);
                _runeBg.Visible = false;
            }
        }

        override public void finalize()
        {
            _numCrystal.finalize();
            _numCrystal = null;

            if (mc["rune"] != null)
            {
                mc.DetachLWFObject("rune");
            }
            _iconCrystal = null;
            _runeBg = null;

            base.finalize();
        }
    }
}
