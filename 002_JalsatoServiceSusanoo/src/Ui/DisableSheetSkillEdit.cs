/*
 * Shows a level number on the sheet that UnitScrollSkillEdit lays over a disabled row; init sets
 * the digits.
 */
using Jalsato;
using LWF;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class DisableSheetSkillEdit : ViewBase
  {
    private NumDigit3 _numLv;
    public DisableSheetSkillEdit(Movie mc)
      : base(mc)
    {
      this._numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
    }
    public void init(int numLv)
    {
      this._numLv.setNum(numLv);
    }
    public override void finalize()
    {
      this._numLv.finalize();
      this._numLv = (NumDigit3) null;
      base.finalize();
    }
  }
}
