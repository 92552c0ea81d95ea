/*
 * Displays a current value against a maximum, as a bar plus an eight-digit number.
 */
using Jalsato;
using LWF;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class GaugeSoldierDetailUnit : ViewBase
  {
    private GaugeBarNoTexture _gaugeBar;
    private NumDigit8 _nowNum;
    public GaugeSoldierDetailUnit(Movie mc)
      : base(mc)
    {
      this._gaugeBar = new GaugeBarNoTexture(this.mc.SearchMovieInstance("gaugeBar", true));
      this._nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum", true));
    }
    public void setGauge(int numNow, int numMax)
    {
      // Only the bar receives numMax; the number widget shows numNow alone, so both widgets agree
      // on the current value.
      this._gaugeBar.setParam(numNow, numMax);
      this._nowNum.setNum(numNow);
    }
    public override void finalize()
    {
      this._gaugeBar.finalize();
      this._gaugeBar = (GaugeBarNoTexture) null;
      this._nowNum.finalize();
      this._nowNum = (NumDigit8) null;
      base.finalize();
    }
  }
}
