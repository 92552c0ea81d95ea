/*
 * Holds the data for the after-level-up panel and builds the soldier level-up screen: a scroll
 * list of soldiers plus a before or after overlay, depending on whether a level-up is running.
 * init attaches the scroll movie, and its callback _addedScroll creates the SoldierLevelupScroll.
 * That callback forwards the scroll's eight training press events under the same names and
 * disables the button of the soldier now levelling. init also shows one overlay according to
 * isLevelup. RefreshOnLevelUp repeats that choice with new data, and RefreshRestTime pushes
 * countdown updates into the after overlay. _showBefore and _showAfter each tear down the other
 * first.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Read-only bundle of what AfterLevelupSoldier.init displays; the values are fixed at
    /// construction.
    /// </summary>
    public class LevelupData {
        private string soldierName;
        private string soldierNameJ;
        private int nowLV;
        private int nextLV;
        private int maxLV;
        private int restTime;

        public LevelupData (
            string soldierName, string soldierNameJ, 
            int nowLV, 
            int nextLV, 
            int maxLV, 
            int restTime
        ) {
            this.soldierName = soldierName;
            this.soldierNameJ = soldierNameJ;
            this.nowLV = nowLV;
            this.nextLV = nextLV;
            this.maxLV = maxLV;
            this.restTime = restTime;
        }

        public string SoldierName {
            get {
                return soldierName;
            }
        }

        public string SoldierNameJ {
            get {
                return soldierNameJ;
            }
        }

        public int NowLV {
            get {
                return nowLV;
            }
        }

        public int NextLV {
            get {
                return nextLV;
            }
        }

        public int MaxLV {
            get {
                return maxLV;
            }
        }

        public int RestTime {
            get {
                return restTime;
            }
        }
    }
}

namespace Jalsato.Service.Susanoo.Ui
{
using LWF;

internal class SoldierLevelup : ViewBase {
    private BeforeLevelupSoldier _beforeLevelup;
    /// <summary>
    /// Assigned only inside the attach callback of _showAfter, and null again after _hideAfter.
    /// </summary>
    public AfterLevelupSoldier _afterLevelup;
    private Movie _targetScroll;
    private SoldierLevelupScroll _scroll;



    /// <summary>
    /// Linkage names of the two overlays; they are attached as children named before and after, and
    /// the hide methods detach them by those names.
    /// </summary>
    private string LINKAGE_BEFORE = "_soldierLevelup_beforeLevelup";
    private string LINKAGE_AFTER = "_soldierLevelup_afterLevelup";

    

    /// <summary>
    /// Size and tablet flag are kept only to pass to SoldierLevelupScroll when _addedScroll creates
    /// it.
    /// </summary>
    private float _width;
    private float _height;
    private bool _isTablet;

    public SoldierLevelup (Movie mc, float width, float height, bool isTablet) : base(mc) {

        _targetScroll = this.mc.SearchMovieInstance("targetScroll", true);
        _width = width;
        _height = height;
        _isTablet = isTablet;

    }

    /// <summary>
    /// Fixed offset the view is moved to at the end of init.
    /// </summary>
    public Point getMcPoint() {
        return new Point(-424, -255);
    }

    public void init(ListEx<SoldierLevelupData> soldierLevelupDataArr, bool isLevelup, LevelupData lvUpData)
    {



        // _scroll exists only once this callback has run; setBtnDisableSheet and
        // removeBtnDisableSheet check for null, while RefreshOnLevelUp and finalize assume it
        // exists.
        _attachLWF(_targetScroll, "soldierLevelupScroll", "soldierLevelupScroll", () => {_addedScroll(soldierLevelupDataArr, isLevelup, lvUpData);});
        if (!isLevelup) {
            _showBefore();
        }
        else
        {
            _showAfter(lvUpData);
        }

        this.setX(this.getMcPoint().x);
        this.setY(this.getMcPoint().y);
    }


    public void RefreshRestTime(int restTime, int crystalAmount, bool isEnough)
    {
        // Assumes the after overlay is present, that is, isLevelup was true on the last show.
        _afterLevelup.RefreshLvUpData(restTime, crystalAmount, isEnough);
    }



    public void RefreshOnLevelUp(ListEx<SoldierLevelupData> soldierLevelupDataArr, bool isLevelup, LevelupData lvUpData)
    {
        // Scroll position is given in parent coordinates as the view's x plus the anchor's x; for
        // example -424 + 30 = -394 once init has moved the view.
        _scroll.init(soldierLevelupDataArr, this.mc.x + _targetScroll.x, this.mc.y + _targetScroll.y);

        // A button is disabled only when a level-up is running and its data is present.
        if (isLevelup && lvUpData != null)
        {
            setBtnDisableSheet(lvUpData.SoldierName);
        }


        if (!isLevelup){
            _showBefore();
        } else{
            _showAfter(lvUpData);
        }
    }


    /// <summary>
    /// Builds the scroll once its movie is attached and relays each training press outward under an
    /// identical event name.
    /// </summary>
    private void _addedScroll (ListEx<SoldierLevelupData> soldierLevelupDataArr, bool isLevelup, LevelupData levelupData = null) {
        _scroll = new SoldierLevelupScroll(_targetScroll["soldierLevelupScroll"], _width, _height, _isTablet);
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_FIGHTER", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_FIGHTER"); });
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_ELF", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_ELF"); });
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_CAT", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_CAT"); });
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_OGRE", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_OGRE"); });
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_ELEMENT", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_ELEMENT"); });
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_HARPY", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_HARPY"); });
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_KNIGHT", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_KNIGHT"); });
        _scroll.AddEH("ON_PRESS_TRAINING_SOLDIER_DRAGON", () => { DispatchE("ON_PRESS_TRAINING_SOLDIER_DRAGON"); });
        _scroll.init(soldierLevelupDataArr, this.mc.x + _targetScroll.x, this.mc.y + _targetScroll.y);

        if (isLevelup && levelupData != null) {
            setBtnDisableSheet(levelupData.SoldierName);
        }
    }
        
//----------------------------------------
//  Before LevelUp
//----------------------------------------
    private void _showBefore () {
        // Any after overlay is removed first so the two overlays do not overlap.
        _hideAfter();
        this.mc.AttachMovie(LINKAGE_BEFORE, "before", -1, false, null,(Movie mc) => {
            _beforeLevelup = new BeforeLevelupSoldier(mc);
        });
    }

    private void _hideBefore () {
        if (_beforeLevelup != null) {
            // The wrapper is finalized before its movie is detached and the reference cleared.
            _beforeLevelup.finalize();
            this.mc.DetachMovie("before");
            _beforeLevelup = null;
        }
    }

//----------------------------------------
//  After LevelUp
//----------------------------------------
    private void _showAfter (LevelupData lvUpData) {
        _hideBefore();
        // The overlay is built and filled inside the attach callback, so lvUpData is captured by
        // the lambda.
        this.mc.AttachMovie(LINKAGE_AFTER, "after", -1, false, null, (Movie mc) => {
            _afterLevelup = new AfterLevelupSoldier(mc);
            _afterLevelup.init(lvUpData);
        });
    }

    private void _hideAfter () {
        if (_afterLevelup != null) {
            _afterLevelup.finalize();
            this.mc.DetachMovie("after");
            _afterLevelup = null;
        }
    }

    public void setBtnDisableSheet(string nowLvUpSoldierName)
    {
        if (_scroll != null)
        {
            _scroll.setBtnDisableSheet(nowLvUpSoldierName);
        }
    }

    public void removeBtnDisableSheet()
    {
        if (_scroll != null)
        {
            _scroll.removeBtnDisableSheet();
        }
    }

    /// <summary>
    /// Overlays are removed first, then the scroll is finalized and its movie detached; _scroll
    /// must already exist here.
    /// </summary>
    public override void finalize () {
        _hideBefore();
        _hideAfter();

        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_FIGHTER");
        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_ELF");
        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_CAT");
        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_OGRE");
        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_ELEMENT");
        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_HARPY");
        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_KNIGHT");
        _scroll.ClearEH("ON_PRESS_SOLDIER_LEVELUP_DRAGON");
        _scroll.finalize();

        _targetScroll.DetachLWFObject("soldierLevelupScroll");
        _scroll = null;
        _targetScroll = null;

        base.finalize();
    }
}
}
