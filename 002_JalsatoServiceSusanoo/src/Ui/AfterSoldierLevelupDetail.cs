/*
 * Shows the detail panel for a soldier level-up that is already under way: a countdown of the
 * remaining time and a price button that init disables and hides. RefreshLvUpData sends new values
 * through setTimeAndPrice, and finalize releases both child views before the base view.
 */
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
    class AfterSoldierLevelupDetail : ViewBase
    {
        public AfterSoldierLevelupDetail (Movie mc) : base(mc)
        {
            _restTimeView = new RestTimeView (this.mc.SearchMovieInstance("restTimeView"), false);
            _btnMake = new ButtonPrice (this.mc.SearchMovieInstance("btnMakeSoldierLevelupDetail"));
        }

        public static string ON_PRESS = "ON_PRESS_AfterSoldierLevelupDetail";
        /// <summary>
        /// Sets the countdown before the button is initialised, then leaves the button both
        /// disabled and invisible, so this panel takes no press.
        /// </summary>
        public void init(int restTime, int numPrice, string typePrice, bool isEnough)
        {
            setTimeAndPrice(restTime, numPrice, typePrice, isEnough);
            _btnMake.init ();
            this._btnMake.disable();
            this._btnMake.setVisible(false);
        }

        public void setTimeAndPrice(int restTime, int numPrice, string typePrice, bool isEnough)
        {
            // Passes restTime to the rest-time view's countdown.
            _restTimeView.timeCount (restTime, true);
        }

        public override void finalize()
        {
            _restTimeView.finalize ();
            _restTimeView = null;
            _btnMake.finalize ();
            _btnMake = null;
            base.finalize ();
        }

        RestTimeView _restTimeView;
        ButtonPrice _btnMake;

        public void RefreshLvUpData(int restTime, int crystalAmount, bool isEnough)
        {
            this.setTimeAndPrice (restTime, crystalAmount, "crystal", isEnough);
        }
    }
}
