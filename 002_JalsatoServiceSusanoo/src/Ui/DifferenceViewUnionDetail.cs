/*
 * Shows a signed change in one of three text fields. A positive value gets an up arrow and the
 * amount, zero gets an equals sign, and a negative value gets a down arrow and its magnitude. When
 * the entry is new, all three fields are cleared and the "newMc" movie is shown instead.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
  class DifferenceViewUnionDetail : ViewBase
  {
    private LWF.Movie _newMc;

    private string TXT_equal = "txtEqual";
    private string TXT_down = "txtDown";
    private string TXT_up = "txtUp";

    public DifferenceViewUnionDetail(LWF.Movie mc) : base(mc)
    {
      _newMc = this.mc.SearchMovieInstance("newMc", true);
    }

    public void setDifference(int dNum, bool isNew = false)
    {
      // The new marker and the arrow texts never show at the same time.
      _newMc.Visible = isNew;
      if (!isNew)
      {
        if (dNum > 0)
        {
          setTxt(TXT_equal, string.Empty);
          setTxt(TXT_down, string.Empty);
          setTxt(TXT_up, "▲" + dNum);
        }
        else if (dNum == 0)
        {
          setTxt(TXT_equal, "=");
          setTxt(TXT_down, string.Empty);
          setTxt(TXT_up, string.Empty);
        }
        else
        {
          // The value is negated so the down label shows the magnitude, e.g. dNum -3 displays
          // "▼3".
          int num = -dNum;
          setTxt(TXT_equal, string.Empty);
          setTxt(TXT_down, "▼" + num);
          setTxt(TXT_up, string.Empty);
        }
      }
      else
      {
        setTxt(TXT_equal, string.Empty);
        setTxt(TXT_down, string.Empty);
        setTxt(TXT_up, string.Empty);
      }
    }

    public override void finalize()
    {
      _newMc = null;
    }
  }
}
