/*
 * Shows the detail panel for a soldier before it levels up. init picks one of three states:
 * maximum level, locked by a building condition, or ready to upgrade. Each state attaches its own
 * child movie under mc. The locked and ready states wrap that movie in a child view, which is
 * created in the attach callback. Pressing the price button dispatches ON_PRESS, and finalize
 * detaches whichever child exists and releases the timer and button.
 */
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
    class BeforeSoldierLevelupDetail : ViewBase
    {
        public BeforeSoldierLevelupDetail (Movie mc) : base(mc)
        {
            _restTimeView = new RestTimeView (this.mc.SearchMovieInstance("restTimeView"), false);
            _btnPrice = new ButtonPrice (this.mc.SearchMovieInstance ("btnPriceSoldierLevelupDetail"));
        }

        public static string ON_PRESS = "ON_PRESS_BeforeSoldierLevelupDetail";
        public void init(int nowLV, int nextLV, int maxLV, bool isMaxLV, int restTime, int numPrice, string typePrice, bool isEnough, bool isUnLock, string conditionBuildName = null, int conditionBuildLv = 0)
        {
            _restTimeView.timeCount (restTime, true);
            _btnPrice.setPrice (typePrice, numPrice, isEnough);
            // The press handler is added before the state is known. The max-level and locked
            // branches clear it again, so the hidden, disabled button cannot dispatch ON_PRESS.
            _btnPrice.AddEH(SubButton.PRESS,()=>{this._onPress();});
            _btnPrice.init ();
            if (isMaxLV == true)
            {
                _restTimeView.setVisible(false);
                _btnPrice.ClearEH(SubButton.PRESS);
                _btnPrice.disable();
                _btnPrice.setVisible(false);
                // At maximum level the price button is replaced by the limit element attached as
                // "lvMax", and the level-up text is emptied.
                mc.AttachMovie(LINKAGE_EL, "lvMax");
                setTxt("txtLevelUp", string.Empty);
            }
            else
            {
                if (isUnLock == false)
                {
                    _btnPrice.ClearEH(SubButton.PRESS);
                    _btnPrice.disable();
                    _btnPrice.setVisible(false);
                    // The condition view is built inside the attach callback, so
                    // _necessaryCondition stays null until the callback runs. conditionBuildName
                    // must not be null here, because the child reads its Length.
                    mc.AttachMovie(LINKAGE_NC, "necessaryCondition", -1, false, null, (Movie a) =>
                    {
                        _necessaryCondition = new NecessaryConditionSoldierLevelupDetail(a);
                        _necessaryCondition.init(nowLV, nextLV, conditionBuildName, conditionBuildLv);
                    });
                }
                else
                {
                    mc.AttachMovie(LINKAGE_UE, "upgradeExp", -1, false, null, (Movie a) =>
                    {
                        _upgradeExp = new UpgradeExpSoldierLevelupDetail(a);
                        _upgradeExp.init(nowLV, nextLV);
                    });
                }
            }
        }
        private void _onPress()
        {
            this.DispatchE(ON_PRESS);
        }

        public override void finalize()
        {
            _restTimeView.finalize();
            _restTimeView = null;
            // init attaches only one of lvMax, necessaryCondition or upgradeExp, so each one is
            // detached only when it is present.
            if (mc["lvMax"] != null) { mc.DetachMovie("lvMax"); }
            if (_necessaryCondition != null) 
            {
                _necessaryCondition.finalize();
                mc.DetachMovie("necessaryCondition");
                _necessaryCondition = null;
            }
            if (_upgradeExp != null)
            {
                _upgradeExp.finalize();
                mc.DetachMovie("upgradeExp");
                _upgradeExp = null;
            }
            _btnPrice.ClearEH(SubButton.PRESS);
            _btnPrice.finalize();
            _btnPrice = null;
            base.finalize();
        }
        RestTimeView _restTimeView;
        NecessaryConditionSoldierLevelupDetail _necessaryCondition;
        UpgradeExpSoldierLevelupDetail _upgradeExp;
        ButtonPrice _btnPrice;
        string LINKAGE_NC = "_soldierLevelupDetail__beforeLevelup_necessaryCondition";
        string LINKAGE_UE = "_soldierLevelupDetail__beforeLevelup_upgradeExp";
        string LINKAGE_EL = "_soldierLevelupDetail__beforeLevelup_expLimit";
    }
}
