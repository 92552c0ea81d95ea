/*
 * Shows a rank change in one of three text fields (up, down or equal), or shows the new-entry mark
 * instead. Each branch of setDifference writes all three fields, so a reused view keeps no stale
 * text.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class DifferenceViewRanking : ViewBase
    {
        private LWF.Movie _newMc;
        private string    TXT_equal = "txtEqual";
        private string    TXT_down = "txtDown";
        private string    TXT_up = "txtUp";

        public DifferenceViewRanking(LWF.Movie mc)
            : base(mc)
        {
            _newMc = this.mc.SearchMovieInstance("newMc", true);
        }

        public void setDifference(int  dNum,
                                  bool isNew = false
        )
        {
            _newMc.Visible = isNew;

            // The sign picks the field: 5 shows "▲5" in txtUp, 0 shows "=", and -3 is negated to
            // show "▼3" in txtDown.
            if (! isNew)
            {
                if (dNum > 0)
                {
                    setTxt(TXT_equal, string.Empty);
                    setTxt(TXT_down, string.Empty);
                    setTxt(TXT_up, "▲" + dNum);
                }
                else
                if (dNum == 0)
                {
                    setTxt(TXT_equal, "=");
                    setTxt(TXT_down, string.Empty);
                    setTxt(TXT_up, string.Empty);
                }
                else
                {
                    int num = -dNum;
                    setTxt(TXT_equal, string.Empty);
                    setTxt(TXT_down, "▼" + num);
                    setTxt(TXT_up, string.Empty);
                }
            }
            else
            {
                // A new entry blanks all three fields, so only the newMc mark shows.
                setTxt(TXT_equal, string.Empty);
                setTxt(TXT_down, string.Empty);
                setTxt(TXT_up, string.Empty);
            }
        }

        override public void finalize()
        {
            _newMc = null;
        }
    }
}
