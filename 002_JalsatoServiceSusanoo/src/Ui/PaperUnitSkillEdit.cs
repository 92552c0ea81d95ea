/*
 * Displays a skill effect as a fixed card rather than a button. The card shows the effect name,
 * the bonus in plain or percent form and the skill-point cost, with an overlay movie marking cards
 * that are not selected.
 */
using Jalsato;
using LWF;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class PaperUnitSkillEdit : ViewBase
  {
    private NumDigit3 _numSP;
    private NumDigit3Percent _numPlusPercent;
    private NumDigit3Percent _numPlus;
    private Movie _disablePaper;
    public PaperUnitSkillEdit(Movie mc)
      : base(mc)
    {
      this._numPlus = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlus", true));
      this._numPlusPercent = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlusPercent", true));
      this._numSP = new NumDigit3(this.mc.SearchMovieInstance("numSP", true));
      this._disablePaper = this.mc.SearchMovieInstance("disablePaper", true);
    }
    public void init(string skillEffectStr, float plusNum, bool isPercent, int needSkillPoint, bool isSelected)
    {
      this.setTxt("txtEffectName", skillEffectStr);
      this._numPlus.setNum(plusNum);
      this._numPlusPercent.setNum(plusNum);
      // The same value goes to both bonus widgets, and isPercent decides which one is visible.
      this._numPlus.setVisible(!isPercent);
      this._numPlusPercent.setVisible(isPercent);
      this._numSP.setNum(needSkillPoint);
      // The overlay shows only when isSelected is false. UnitScrollSkillEdit.init builds cards
      // only for selected effects, so the cards it makes keep the overlay hidden.
      this._disablePaper.Visible = !isSelected;
    }
    public override void finalize()
    {
      this._numPlus.finalize();
      this._numPlus = (NumDigit3Percent) null;
      this._numPlusPercent.finalize();
      this._numPlusPercent = (NumDigit3Percent) null;
      this._numSP.finalize();
      this._numSP = (NumDigit3) null;
      base.finalize();
    }
  }
}
