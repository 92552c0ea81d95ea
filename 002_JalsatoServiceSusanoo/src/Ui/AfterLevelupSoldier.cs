/*
 * Shows a soldier's state once a level-up is under way: the soldier frame, the levels before and
 * after the level-up with the cap, and a countdown of the remaining time. The constructor looks up
 * each named child movie once. init fills them all from a LevelupData. setRestTime and
 * RefreshLvUpData later redraw only the countdown. finalize releases each part before the base
 * view.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
internal class AfterLevelupSoldier : ViewBase {
    private LWF.Movie _soldier;
    private NumDigit3 _numLVMax;
    private NumDigit3 _numLVAfter;
    private NumDigit3 _numLVBefore;

    private RestTimeView _restTimeView;

    public AfterLevelupSoldier(LWF.Movie mc) : base(mc){
        _soldier = this.mc.SearchMovieInstance("soldier", true);
        _numLVMax = new NumDigit3(this.mc.SearchMovieInstance("numLVMax", true));
        _numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter", true));
        _numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore", true));

        _restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true), false);
    }

    public void init (LevelupData lvUpData) {

        // The soldier name is used as the frame label to stop on, so the movie needs a label for
        // each soldier shown.
        _soldier.GotoAndStop(lvUpData.SoldierName);
        // The same countdown call is reused by setRestTime, so later updates go through the same
        // path as the first draw.
        _restTimeView.timeCount(lvUpData.RestTime, true);

        _numLVBefore.setNum(lvUpData.NowLV);
        _numLVAfter.setNum(lvUpData.NextLV);
        _numLVMax.setNum(lvUpData.MaxLV);

        setTxt("txtSoldierName", lvUpData.SoldierNameJ);
    }

    public void setRestTime (int restTime) {
        _restTimeView.timeCount(restTime, true);
    }

    public override void finalize() {
        _numLVMax.finalize();
        _numLVMax = null;
        
        _numLVAfter.finalize();
        _numLVAfter = null;
        
        _numLVBefore.finalize();
        _numLVBefore = null;
        
        _restTimeView.finalize();
        _restTimeView = null;

        // The soldier movie is stopped before its reference is dropped and the base view is
        // finalized.
        _soldier.Stop();
        _soldier = null;

        base.finalize();
    }

    /// <summary>
    /// Redraws the countdown through setRestTime, the same call init makes.
    /// </summary>
    public void RefreshLvUpData(int restTime, int crystalAmount, bool isEnough)
    {
        setRestTime(restTime);
    }
}
}
