/*
 * Builds a centred confirmation dialog that shows a message, the crystal cost as a negative change
 * and the current balance, and turns its button taps into dispatched events. The constructor finds
 * the child movies, scales for tablets and leaves the dialog hidden and transparent. init then
 * registers the button handlers, fills in the texts and plays the pop-in tween. Each handler
 * checks TutorialEngine and ViewEngine state at tap time, so a tap made while the tutorial is busy
 * or input is blocked is dropped instead of dispatched.
 */
namespace Jalsato.Service.Susanoo.Ui {
using UnityEngine;
using TweenLWF;
using LWF;

/**
 * 石消費ダイアログ
 */
internal class CrystalConsumptionDialog : ViewBase {
    private NumDigit8PlusMinus _numCrystalConsumption;
    private NumDigit8 _numCrystalBalance;
    private Movie _message;
    private Movie _crystalInfo;

    private Movie _black;
    private Movie _yesButton;
    private Movie _noButton;

    /// <summary>
    /// Final display scale: 1.0 normally and 1.5 on tablets. init tweens the dialog up to this
    /// value.
    /// </summary>
    private float _mcScale = 1.0f; 

    public CrystalConsumptionDialog(Movie mc, float width, float height, bool isTablet) : base(mc) {
        _numCrystalConsumption = new NumDigit8PlusMinus(this.mc.SearchMovieInstance("numCrystalConsumption"));
        _numCrystalBalance = new NumDigit8(this.mc.SearchMovieInstance("numCrystal"));
        _message = this.mc.SearchMovieInstance("message");
        _crystalInfo = this.mc.SearchMovieInstance("crystalInfo");

        _black = this.mc.SearchMovieInstance("black");
        _yesButton = this.mc.SearchMovieInstance("btnYes");
        _noButton = this.mc.SearchMovieInstance("btnNo");
        if ( isTablet ) {
            _mcScale = 1.5f;
        }
        setX(width / 2);
        setY(height / 2);
        this.mc.alpha = 0.0f;
        // The dialog starts transparent and smaller than its final size, at _mcScale times
        // BLACK_FRONT_ALPHA, so the tween in init can fade it in and grow it.
        this.mc.scaleY = this.mc.scaleX = _mcScale*BLACK_FRONT_ALPHA;
        _black.x = -4096.0f;
        _black.y = -4096.0f;
        _black.scaleX = 163.84f;
        _black.scaleY = 163.84f;
        _black.alpha = BLACK_FRONT_ALPHA;
        this.mc.Visible = false;
    }

    public void init(string txt, int numConsumption, int numBalance, int numBuy, int numPresent) {
        var self = this;
        // 閉じるボタン
        lwfSetEventHandler("onButtonClose", (m, b)=>{
            if ( TutorialEngine.Instance.IsBusy ) {
                return;
            }
            OnTap();
            self.DispatchE(CrystalConsumptionDialogEvent.CLOSE);
        });
        // はいボタン
        lwfSetEventHandler("onButtonYes", (m, b)=>{
            // Yes is not gated on TutorialEngine.IsBusy, and it reports ConfirmCrystalUse to the
            // tutorial before dispatching. While interaction is blocked, it only puts its button
            // back on the ENABLED frame.
            if ( ViewEngine.GetInstance().IsInteractionBlocked ) {
                _yesButton.GotoAndStop("ENABLED");
                return;
            }
            TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.ConfirmCrystalUse);
            OnTap();
            self.DispatchE(CrystalConsumptionDialogEvent.YES);
        });
        // いいえボタン
        lwfSetEventHandler("onButtonNo", (m, b)=>{
            if ( TutorialEngine.Instance.IsBusy ) {
                return;
            }
            if ( ViewEngine.GetInstance().IsInteractionBlocked ) {
                _noButton.GotoAndStop("ENABLED");
                return;
            }
            OnTap();
            self.DispatchE(CrystalConsumptionDialogEvent.NO);
        });
        // 法定通貨で購入ボタン
        lwfSetEventHandler("onButtonLaw", (m, b)=>{
            if ( TutorialEngine.Instance.IsBusy ) {
                return;
            }
            OnTap();
            // Both answer buttons are reset to ENABLED and input is blocked under the key
            // CrystalConsumption before LAW is dispatched. While that block lasts, the yes and no
            // handlers above reject taps.
            _noButton.GotoAndStop("ENABLED");
            _yesButton.GotoAndStop("ENABLED");
            ViewEngine.GetInstance().BlockInteraction("CrystalConsumption", false, 0.5f);
            self.DispatchE(CrystalConsumptionDialogEvent.LAW);
        });

        _message.SetText("txt", txt);
        // The cost is shown negated: numConsumption 30 appears as -30 on the plus/minus display.
        _numCrystalConsumption.setNum(-numConsumption);
        _numCrystalBalance.setNum(numBalance);

        mc.Visible = true;
        var tween = LWFTween.AddTween(mc);
        // Tweens alpha to 1 and scale up to _mcScale after a delay of 1, using Back.Out easing,
        // which overshoots slightly before settling.
        tween.Alpha(1.0f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6);
        tween.Delay(1);
        tween.SetEasing(Tween.Easing.Back.Out);
        tween.Start();
    }

    public override void finalize() {
        // Clears the handlers stored under the four event names, then runs the base teardown.
        lwfClearEventHandler(CrystalConsumptionDialogEvent.CLOSE);
        lwfClearEventHandler(CrystalConsumptionDialogEvent.YES);
        lwfClearEventHandler(CrystalConsumptionDialogEvent.NO);
        lwfClearEventHandler(CrystalConsumptionDialogEvent.LAW);
        base.finalize();
    }
}

}
