/*
 * Shows the level-up detail for one soldier: current, next and max levels, three upgrade gauges,
 * the soldier icon and a magic circle, with one of two button panels attached on top. initBefore
 * sets the idle state and attaches the before panel, whose press becomes a level-up request event.
 * initAfter plays the level-up circle, adds the effect movie and attaches the after panel, whose
 * press becomes a use-crystal event. setTimeAndPrice and RefreshView update the after panel.
 * finalize releases whichever panels, gauges, digits and effect exist before the base view.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
internal class SoldierLevelupDetail : ViewBase {
    private LWF.Movie _magicCircle;
    private LWF.Movie _targetChara;
    private NumDigit3 _numLVBefore;
    private NumDigit3 _numLVAfter;
    private NumDigit3 _numLVAfterLimit;
    private NumDigit3 _numLVMax;
    private LWF.Movie _targetEffect;

    /// <summary>
    /// Each gauge receives now, max and next values through _setGauge.
    /// </summary>
    private GaugeUpgradeSoldierLevelupDetail _gaugeUpgradeDamage;
    private GaugeUpgradeSoldierLevelupDetail _gaugeUpgradeHP;
    private GaugeUpgradeSoldierLevelupDetail _gaugeUpgradeCost;

    private BeforeSoldierLevelupDetail _beforeView;
    private AfterSoldierLevelupDetail _afterView;

    /// <summary>
    /// Linkage of the effect movie, attached only by initAfter; finalize checks that it is there
    /// before detaching it.
    /// </summary>
    private string LINKAGE_EFFECT = "_soldierLevelupDetail__magicCircle_effect";
    private string LINKAGE_BEFORE = "_soldierLevelupDetail_BeforeLevelup";
    private string LINKAGE_AFTER = "_soldierLevelupDetail_afterLevelup";

    public SoldierLevelupDetail(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
    {

        _targetChara = this.mc.SearchMovieInstance("targetChara", true);
        _numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore", true));
        _numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter", true));
        _numLVAfterLimit = new NumDigit3(this.mc.SearchMovieInstance("numLVAfterLimit", true));
        _numLVMax = new NumDigit3(this.mc.SearchMovieInstance("numLVMax", true));

        _magicCircle = this.mc.SearchMovieInstance("magicCircle", true);
        _targetEffect = this.mc.SearchMovieInstance("targetEffect", true);

        _gaugeUpgradeCost = new GaugeUpgradeSoldierLevelupDetail(this.mc.SearchMovieInstance("gaugeCost", true));
        _gaugeUpgradeHP = new GaugeUpgradeSoldierLevelupDetail(this.mc.SearchMovieInstance("gaugeHP", true));
        _gaugeUpgradeDamage = new GaugeUpgradeSoldierLevelupDetail(this.mc.SearchMovieInstance("gaugeDamage", true));
    }

    public LWF.Point getMcPoint()
    {
        return new LWF.Point(-414, -256);
    }

    public void initBefore(SoldierLevelupDetailData lvUpDetailData)
    {

        _setGauge(lvUpDetailData.NumNowDamage, lvUpDetailData.NumNowHP, lvUpDetailData.NumNowCost, lvUpDetailData.NumNextDamage, lvUpDetailData.NumNextHP, lvUpDetailData.NumNextCost, lvUpDetailData.NumMaxDamage, lvUpDetailData.NumMaxHP, lvUpDetailData.NumMaxCost);

        // At max level the after value is the cap itself and the limit digits are shown instead of
        // the normal after digits. Example: NowLV 10, MaxLV 10 puts 10 in the limit digits and
        // hides the after digits; NowLV 3, NextLV 4 shows 4 and hides the limit digits.
        if (!lvUpDetailData.IsMaxLV) {
            _numLVAfter.setNum(lvUpDetailData.NextLV);
            _numLVAfterLimit.setNum(lvUpDetailData.NextLV);
            _numLVAfterLimit.setVisible(false);
        } else {
            _numLVAfter.setNum(lvUpDetailData.MaxLV);
            _numLVAfterLimit.setNum(lvUpDetailData.MaxLV);
            _numLVAfter.setVisible(false);
        }
        _numLVBefore.setNum(lvUpDetailData.NowLV);
        _numLVMax.setNum(lvUpDetailData.MaxLV);

        // Attached under the name icon, which finalize detaches.
        _attachLWF(_targetChara, "icon_all." + lvUpDetailData.SoldierName, "icon", null);

        // Frame def is the idle circle; initAfter plays levelup instead.
        _magicCircle.GotoAndStop("def");
        
        // The before panel is created, wired and filled only after its movie is attached, inside
        // this callback.
        this.mc.AttachMovie(LINKAGE_BEFORE, "before", -1, false, null, (Movie mc) => {
            _beforeView = new BeforeSoldierLevelupDetail(mc);
            _beforeView.AddEH(BeforeSoldierLevelupDetail.ON_PRESS, () => { _onPressLevelup(); });
            _beforeView.init(lvUpDetailData.NowLV, lvUpDetailData.NextLV, lvUpDetailData.MaxLV, lvUpDetailData.IsMaxLV, lvUpDetailData.RestTime, lvUpDetailData.NumPrice, lvUpDetailData.TypePrice, lvUpDetailData.IsEnough, lvUpDetailData.Unlock, lvUpDetailData.ConditionBuildName, lvUpDetailData.ConditionBuildLv);
        });

        this.setX(this.getMcPoint().x);
        this.setY(this.getMcPoint().y);
    }


    private void _onPressLevelup()
    {
        // Same string as SoldierLevelupDetailEvent.ON_PRESS_LEVELUP_BUTTON, so listeners can use
        // either.
        DispatchE("ON_PRESS_LEVELUP_BUTTON_SoldierLevelupDetail");
    }

    public void initAfter(SoldierLevelupDetailData lvUpDetailData)
    {

        _setGauge(lvUpDetailData.NumNowDamage, lvUpDetailData.NumNowHP, lvUpDetailData.NumNowCost, lvUpDetailData.NumNextDamage, lvUpDetailData.NumNextHP, lvUpDetailData.NumNextCost, lvUpDetailData.NumMaxDamage, lvUpDetailData.NumMaxHP, lvUpDetailData.NumMaxCost);

        // initAfter does not check IsMaxLV, so the after digits show NextLV and the limit digits
        // are hidden.
        _numLVAfter.setNum(lvUpDetailData.NextLV);
        _numLVAfterLimit.setNum(lvUpDetailData.NextLV);
        _numLVAfterLimit.setVisible(false);
        _numLVBefore.setNum(lvUpDetailData.NowLV);
        _numLVMax.setNum(lvUpDetailData.MaxLV);

        _attachLWF(_targetChara, "icon_all." + lvUpDetailData.SoldierName, "icon", null);

        // Starts the levelup animation where initBefore holds the def frame.
        _magicCircle.GotoAndPlay("levelup");

        _targetEffect.AttachMovie(LINKAGE_EFFECT, "effect");


        // As in initBefore, the panel exists only once the attach callback has run.
        this.mc.AttachMovie(LINKAGE_AFTER, "after", -1, false, null, (Movie mc) => {
            _afterView = new AfterSoldierLevelupDetail(mc);
            _afterView.AddEH(AfterSoldierLevelupDetail.ON_PRESS, () => { _onPressUseCrystal(); });
            _afterView.init(lvUpDetailData.RestTime, lvUpDetailData.NumPrice, lvUpDetailData.TypePrice, lvUpDetailData.IsEnough);
        });


        this.setX(this.getMcPoint().x);
        this.setY(this.getMcPoint().y);
    }

    private void _onPressUseCrystal()
    {
        // Same string as SoldierLevelupDetailEvent.ON_PRESS_USE_CRYSTAL_BUTTON.
        DispatchE("ON_PRESS_USE_CRYSTAL_BUTTON_SoldierLevelupDetail");
    }

    public void setTimeAndPrice (int restTime, int numPrice, string typePrice, bool isEnough) {
        // Does nothing until the after panel exists, that is, until initAfter's attach callback
        // has run.
        if (_afterView != null) {
            _afterView.setTimeAndPrice(restTime, numPrice, typePrice, isEnough);
        }
    }

    /// <summary>
    /// The gauges take now, max, next, so each triple is reordered from this method's parameter
    /// order.
    /// </summary>
    private void _setGauge (int numNowDamage, int numNowHP, int numNowCost, int numNextDamage, int numNextHP, int numNextCost, int numMaxDamage, int numMaxHP, int numMaxCost) {

        _gaugeUpgradeDamage.setGauge(numNowDamage, numMaxDamage, numNextDamage);
        _gaugeUpgradeHP.setGauge(numNowHP, numMaxHP, numNextHP);
        _gaugeUpgradeCost.setGauge(numNowCost, numMaxCost, numNextCost);
    }

    /****
     * 終了処理
     */
    public override void finalize (){

        // Each panel is unhooked, finalized and detached only if it was created; both may exist if
        // initBefore and initAfter were both called.
        if (_afterView != null) {
            _afterView.ClearEH(AfterSoldierLevelupDetail.ON_PRESS);
            _afterView.finalize();
            this.mc.DetachMovie("after");
            _afterView = null;
        }
        if (_beforeView != null) {
            _beforeView.ClearEH(BeforeSoldierLevelupDetail.ON_PRESS);
            _beforeView.finalize();
            this.mc.DetachMovie("before");
            _beforeView = null;
        }


        _gaugeUpgradeDamage.finalize();
        _gaugeUpgradeDamage = null;

	    _gaugeUpgradeHP.finalize();
        _gaugeUpgradeHP = null;

	    _gaugeUpgradeCost.finalize();
        _gaugeUpgradeCost = null;
        
        _numLVAfter.finalize();
        _numLVAfter = null;

        _numLVAfterLimit.finalize();
        _numLVAfterLimit = null;

        _numLVBefore.finalize();
        _numLVBefore = null;

        _numLVMax.finalize();
        _numLVMax = null;

        _targetChara.DetachLWFObject("icon");
        


        // The effect is attached only by initAfter, so its presence is checked first.
        if (this._targetEffect["effect"] != null) {
            _targetEffect.DetachMovie("effect");
        }

        _targetEffect = null;

        _magicCircle.Stop();
        _magicCircle = null;

        base.finalize();
    }

    public void RefreshView(int restTime, int crystalAmount, bool isEnough)
    {
        // Unlike setTimeAndPrice, this assumes the after panel exists.
        _afterView.RefreshLvUpData(restTime, crystalAmount, isEnough);
    }
}
}
