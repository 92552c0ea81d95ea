/*
 * A soldier detail card that shows a name, a level, three stat gauges, several text fields and an
 * icon. It turns horizontal swipes on its base button into BACK or NEXT events. Swiping works by
 * swapping handlers: a PRESS handler records the starting touch x and switches to a RELEASE
 * handler. The RELEASE handler measures the distance and either dispatches an event or re-arms
 * PRESS. The left and right limit flags, fixed at construction, stop the event toward that edge so
 * the card stays armed there.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
internal class SoldierDetailUnit : ViewBase {
    private LWF.Button _btnBase;
    private GaugeSoldierDetailUnit _gaugeHP;
    private GaugeSoldierDetailUnit _gaugeDamage;
    private GaugeSoldierDetailUnit _gaugePrice;
    private NumDigit3 _numLv;
    private LWF.Movie _iconTarget;

    /// <summary>
    /// Touch x captured on press; compared with touchX on release.
    /// </summary>
    private float _firstX;

    /// <summary>
    /// Half-width of the dead band: a release within 50 units either way counts as a tap, not a
    /// swipe.
    /// </summary>
    private float SWIPE_DISTANCE = 50F;

    private bool _isRightLimit;

    private bool _isLeftLimit;

    private string _soldierName;

    public SoldierDetailUnit(LWF.Movie mc, bool isLeftLimit = false, bool isRightLimit = false) : base(mc){
        _btnBase = ButtonSearcher.search(this.mc, "btnBase");
        _gaugeDamage = new GaugeSoldierDetailUnit(this.mc.SearchMovieInstance("gaugeDamage", true));
        _gaugeHP = new GaugeSoldierDetailUnit(this.mc.SearchMovieInstance("gaugeHP", true));
        _gaugePrice = new GaugeSoldierDetailUnit(this.mc.SearchMovieInstance("gaugePrice", true));
        _numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
        _iconTarget = this.mc.SearchMovieInstance("iconTarget", true);
        _isLeftLimit = isLeftLimit;
        _isRightLimit = isRightLimit;
    }

    /// <summary>
    /// Fills every display field, attaches the soldier's icon, then arms swipe detection; no swipe
    /// is detected until this has run.
    /// </summary>
    public void init (
        string soldierName, string soldierJName, 
        int lvNum,
        int numNowDamage, int numMaxDamage, int numNowHP, int numMaxHP, int numNowPrice, int numMaxPrice, 
        string priority, string damageType, string attackType, string moveType, int numSpace, string makingTime, string exp
    ){
        _soldierName = soldierName;
        setTxt("txtName", soldierJName);
        _numLv.setNum(lvNum);
        _gaugeDamage.setGauge(numNowDamage, numMaxDamage);
        _gaugeHP.setGauge(numNowHP, numMaxHP);
        _gaugePrice.setGauge(numNowPrice, numMaxPrice);
        setTxt("txtPriority", priority);
        setTxt("txtDamageType", damageType);
        setTxt("txtAttackType", attackType);
        setTxt("txtMoveType", moveType);
        setTxt("txtSpace", "" + numSpace);
        setTxt("txtMakingTime", makingTime);
        setTxt("txtExp", exp);

        // The icon name is built as icon_all.<soldierName> and attached under the name icon, which
        // finalize detaches.
        _attachLWF(_iconTarget, "icon_all." + soldierName, "icon", null);

        _checkSwipe();
    }

    public string getSoldierName() {
        return _soldierName;
    }

//---------------------------------------------------
// Swipe
//---------------------------------------------------

    public void checkSwipe () {
        // Lets a caller re-arm swipe detection after a BACK or NEXT dispatch, which leaves no
        // handler attached.
        _checkSwipe();
    }

    private void _checkSwipe () {
        _btnBase.AddEH(LwfButtonEvent.PRESS, () => { _startSwipe(); });
    }

    private void _startSwipe () {
        initTouchScale();

        // PRESS is cleared so further presses during the drag neither restart the swipe nor stack
        // handlers.
        _btnBase.ClearEH(LwfButtonEvent.PRESS);

        _firstX = touchX;

        _btnBase.AddEH(LwfButtonEvent.RELEASE, () => { _endSwipe(); });
    }

    private void _endSwipe () {
        _btnBase.ClearEH(LwfButtonEvent.RELEASE);
        
        // Positive means the finger moved right. Example: press at 100 and release at 170 gives
        // 70, past 50, so BACK; release at 130 gives 30 and re-arms; release at 20 gives -80, so
        // NEXT. A distance of exactly 50 or -50 counts as a swipe.
        float distance = touchX - _firstX;

        if (distance < SWIPE_DISTANCE && distance > -SWIPE_DISTANCE) {
            _checkSwipe();
        } else {
            if (distance > 0) {

                // At the left limit a rightward swipe is dropped and the card re-arms instead.
                if (!_isLeftLimit) {
                    // After a dispatch no handler is re-armed; swipes stay inactive until
                    // checkSwipe is called.
                    DispatchE(SoldierDetailEvent.BACK);
                } else {
                    _checkSwipe();
                }

            } else {

                // At the right limit a leftward swipe is dropped and the card re-arms instead.
                if (!_isRightLimit) {
                    DispatchE(SoldierDetailEvent.NEXT);
                } else {
                    _checkSwipe();
                }

            }
        }
    }

//---------------------------------------------------
//  終了処理
//---------------------------------------------------
    public override void finalize () {
        // Both events are cleared because finalize may run mid-swipe with either handler attached.
        _btnBase.ClearEH(LwfButtonEvent.PRESS);
        _btnBase.ClearEH(LwfButtonEvent.RELEASE);
        _btnBase = null;
        
        _numLv.finalize();
        _numLv = null;

        _gaugeDamage.finalize();
        _gaugeDamage = null;

        _gaugeHP.finalize();
        _gaugeHP = null;

        _gaugePrice.finalize();
        _gaugePrice = null;

        // Removes the icon attached by init under the same name.
        _iconTarget.DetachLWFObject("icon");

        base.finalize();
    }
}
}
