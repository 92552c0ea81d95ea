/*
 * Displays one purchase-log row. The constructor finds the digit displays and fixes the year at
 * four digits and the month and day at two. init fills the purpose text, the date and both
 * amounts, and records id, the log index that CrystalPurchaseLog uses to keep rows ordered and to
 * find neighbours to add while scrolling. finalize releases each digit display, stops the state
 * movie and then runs the base teardown.
 */
namespace Jalsato.Service.Susanoo.Ui {

using LWF;

/* 石購入ログ詳細
 */
internal class DetailCrystalPurchaseLog : ViewBase {
    private NumDigitMulti _numYear;
    private NumDigitMulti _numMonth;
    private NumDigitMulti _numDay;
    private NumDigit8PlusMinus _numPurchase;
    private NumDigit8PlusMinus _numPresent;
    private Movie _state;
    public int id {get; private set;}

    public DetailCrystalPurchaseLog(Movie mc) : base(mc) {
        _numYear = new NumDigitMulti(this.mc.SearchMovieInstance("numYear"));
        _numMonth = new NumDigitMulti(this.mc.SearchMovieInstance("numMonth"));
        _numDay = new NumDigitMulti(this.mc.SearchMovieInstance("numDay"));
        _numPurchase = new NumDigit8PlusMinus(this.mc.SearchMovieInstance("numPurchase"));
        _numPresent = new NumDigit8PlusMinus(this.mc.SearchMovieInstance("numPresent"));
        _numYear.init(4);
        _numMonth.init(2);
        _numDay.init(2);
        this._state = this.mc.SearchMovieInstance("state");
    }

    public void init(int id, int year, int month, int day, string txtPurpose, int purchase, int present) {
        setTxt("txtPurpose", txtPurpose);
        this.id = id;
        _numYear.setNum(year);
        _numMonth.setNum(month);
        _numDay.setNum(day);
        _numPurchase.setNum(purchase);
        _numPresent.setNum(present);
        // Either amount being negative selects the "minus" frame. For example, purchase 100 with
        // present -5 shows "minus", and only when both are zero or above is "plus" shown.
        if ( purchase < 0 || present < 0 ) {
            _state.GotoAndStop("minus");
        } else {
            _state.GotoAndStop("plus");
        }
    }

    public override void finalize() {
        _numDay.finalize();
        _numDay = null;
        _numMonth.finalize();
        _numMonth = null;
        _numPresent.finalize();
        _numPresent = null;
        _numPurchase.finalize();
        _numPurchase = null;
        _numYear.finalize();
        _numYear = null;
        _state.Stop();
        _state = null;
        base.finalize();
    }
}
 
}
