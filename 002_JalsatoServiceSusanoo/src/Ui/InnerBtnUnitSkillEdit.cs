/*
 * Fills in the text and numbers inside a skill-edit button: the effect name, the bonus amount and
 * the skill-point cost. Each value is written to a pair of widgets, and visibility decides which
 * one of each pair shows.
 */
using Jalsato;
using LWF;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class InnerBtnUnitSkillEdit : ViewBase
  {
    private NumDigit3 _numSPred;
    private NumDigit3 _numSP;
    private NumDigit3Percent _numPlusPercent;
    private NumDigit3Percent _numPlus;
    public InnerBtnUnitSkillEdit(Movie mc)
      : base(mc)
    {
      this._numPlus = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlus", true));
      this._numPlusPercent = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlusPercent", true));
      this._numSP = new NumDigit3(this.mc.SearchMovieInstance("numSP", true));
      this._numSPred = new NumDigit3(this.mc.SearchMovieInstance("numSPred", true));
    }
    public void init(string skillEffectStr, float plusNum, bool isPercent, int needSkillPoint, int nowSkillPoint)
    {
      this.setTxt("txtEffectName", skillEffectStr);
      this._numPlus.setNum(plusNum);
      this._numPlusPercent.setNum(plusNum);
      // Both bonus widgets hold the same value, and only one is shown: the percent one when
      // isPercent is true.
      this._numPlus.setVisible(!isPercent);
      this._numPlusPercent.setVisible(isPercent);
      this._numSP.setNum(needSkillPoint);
      this._numSPred.setNum(needSkillPoint);
      // The cost counts as met when the need does not exceed nowSkillPoint. Need 5 with 5 shows
      // numSP; need 5 with 3 shows numSPred instead.
      bool boo = needSkillPoint <= nowSkillPoint;
      this._numSP.setVisible(boo);
      this._numSPred.setVisible(!boo);
    }
    public override void finalize()
    {
      this._numPlus.finalize();
      this._numPlus = (NumDigit3Percent) null;
      this._numPlusPercent.finalize();
      this._numPlusPercent = (NumDigit3Percent) null;
      this._numSP.finalize();
      this._numSP = (NumDigit3) null;
      this._numSPred.finalize();
      this._numSPred = (NumDigit3) null;
      base.finalize();
    }
  }
}
