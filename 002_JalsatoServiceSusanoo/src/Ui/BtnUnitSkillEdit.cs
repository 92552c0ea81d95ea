/*
 * Wraps one selectable skill-effect button. It keeps the EffectData it was built from and passes
 * that data's fields to an InnerBtnUnitSkillEdit for display. It reports its bounds and plays
 * press or release frames, and callers read the data back through getData.
 */
using Jalsato;
using LWF;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class BtnUnitSkillEdit : ViewBase
  {
    private Movie _btnMc;
    private Button _btn;
    private InnerBtnUnitSkillEdit _inner;
    private EffectData _data;
    public BtnUnitSkillEdit(Movie mc)
      : base(mc)
    {
      this._btnMc = this.mc.SearchMovieInstance("btnMc", true);
      this._btn = ButtonSearcher.search(this._btnMc, "btn");
      this._inner = new InnerBtnUnitSkillEdit(this.mc.SearchMovieInstance("inner", true));
    }
    public void init(EffectData effectData)
    {
      this._data = effectData;
      this._inner.init(effectData.SkillEffectStr, effectData.PlusNum, effectData.IsPercent, effectData.NeedSkillPoint, effectData.NowSkillPoint);
      this.mc.GotoAndStop("def");
    }
    public SizeData getSize()
    {
      // The bounds are the movie's origin plus the button's size scaled by btnMc. For example, x
      // 100, button width 200 and scaleX 0.5 give an x span of 100 to 200, and the y span is built
      // the same way.
      return new SizeData((float) this.mc.x, (float) this.mc.x + (float) this._btn.width * this._btnMc.scaleX, (float) this.mc.y, (float) this.mc.y + (float) this._btn.height * this._btnMc.scaleY);
    }
    public void press()
    {
      this.mc.GotoAndPlay("press");
    }
    public void release()
    {
      this.mc.GotoAndPlay("release");
    }
    public object getData()
    {
      return (object) this._data;
    }
    public override void finalize()
    {
      this._btn = (Button) null;
      this._btnMc = (Movie) null;
      this._inner.finalize();
      this._inner = (InnerBtnUnitSkillEdit) null;
      base.finalize();
    }
  }
}
