/*
 * Fills the union header from a MyUnion.UnionInfo: text fields, a trophy count drawn by a
 * NumDigit8, and a flag icon attached into "targetFlag" under the name "flag_l." plus the
 * flagName. init must run after construction. finalize stops the flag movie, releases the digit
 * display and then calls the base finalize.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
    class HeaderUnionUnionDetail : ViewBase
  {
    private LWF.Movie _targetFlag;
    private NumDigit8 _numUnionTrophy;

    public HeaderUnionUnionDetail(LWF.Movie mc)  : base(mc)
    {
      _numUnionTrophy = new NumDigit8(this.mc.SearchMovieInstance("numUnionTrophy", true));

      _targetFlag = this.mc.SearchMovieInstance("targetFlag", true);
    }

    public void init(MyUnion.UnionInfo unionInfo)
    {
      this._setUnionInfo(unionInfo);

      this._attachLWF(this._targetFlag, "flag_l." + unionInfo.flagName, "icon");
    }

    private void _setUnionInfo(MyUnion.UnionInfo unionInfo)
    {
      // Concatenating with string.Empty turns id into the string that setTxt takes.
      this.setTxt("txtUnionId", string.Empty + unionInfo.id);
      this.setTxt("txtUnionName", unionInfo.name);
      this.setTxt("txtUnionExplanation", unionInfo.explanation);
      this.setTxt("txtUnionStyle", unionInfo.style);
      this.setTxt("txtUnionTalk", unionInfo.talk);
      this.setTxt("txtUnionJoin", unionInfo.join);
      this._numUnionTrophy.setNum(unionInfo.trophy);
    }

    public override void finalize()
    {
      this._targetFlag.Stop();
      this._targetFlag = null;

      this._numUnionTrophy.finalize();
      this._numUnionTrophy = null;

      base.finalize();
    }
  }
}
