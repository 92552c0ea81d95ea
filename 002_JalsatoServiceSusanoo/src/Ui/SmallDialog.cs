/*
 * Shows a centred message box with close, yes and no buttons over a dimming backdrop. The
 * constructor positions, scales and hides it. init wires the buttons, sets the text and reveals
 * it, and each press becomes one of the SmallDialogEvent names for listeners.
 */
using Jalsato;
using LWF;
using System;
using UnityEngine;
namespace Jalsato.Service.Susanoo.Ui
{
  internal class SmallDialog : ViewBase
  {
    private Movie _message;
    private Movie _black;
    private float _mcScale = 1f;
    public SmallDialog(Movie mc, float width, float height, bool isTablet)
      : base(mc)
    {
      // Tablets get a 1.5 scale; every other device keeps 1.
      if (isTablet)
        this._mcScale = 1.5f;
      this.setX(width / 2f);
      this.setY(height / 2f);
      this.mc.scaleX = this.mc.scaleY = this._mcScale;
      this.mc.Visible = false;
      this._message = this.mc.SearchMovieInstance("message", true);
      this._black = this.mc.SearchMovieInstance("black", true);
      // The backdrop's origin moves to -4096,-4096 in dialog space and the backdrop is enlarged
      // 163.84 times, before the dialog's own scale applies.
      this._black.x = -4096f;
      this._black.y = -4096f;
      this._black.scaleX = 163.84f;
      this._black.scaleY = 163.84f;
      this._black.alpha = BLACK_FRONT_ALPHA;
    }
    public void init(string txt)
    {
      // Each handler calls OnTap before dispatching, so no event can fire until init has
      // registered the handlers.
      this.lwfSetEventHandler("onButtonClose", (System.Action<Movie, Button>) ((m, b) =>
      {
        this.OnTap();
        this.DispatchE("CLOSE_SmallDialogEvent");
      }));
      this.lwfSetEventHandler("onButtonYes", (System.Action<Movie, Button>) ((m, b) =>
      {
        this.OnTap();
        this.DispatchE("YES_SmallDialogEvent");
      }));
      this.lwfSetEventHandler("onButtonNo", (System.Action<Movie, Button>) ((m, b) =>
      {
        this.OnTap();
        this.DispatchE("NO_SmallDialogEvent");
      }));
      this._message.SetText("txt", txt);
      this.mc.Visible = true;
    }
    public override void finalize()
    {
      this.lwfClearEventHandler("CLOSE_SmallDialogEvent");
      this.lwfClearEventHandler("YES_SmallDialogEvent");
      this.lwfClearEventHandler("NO_SmallDialogEvent");
      base.finalize();
    }
  }
}
