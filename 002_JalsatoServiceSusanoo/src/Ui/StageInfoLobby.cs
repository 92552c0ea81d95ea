/*
 * Shows one stage's lobby summary: name, runes, damage level, materia and orb counts, clear mark,
 * and either a dark lord portrait with HP gauge or a castle image. It also owns the Info, Ready
 * and Leave buttons, where Ready and Leave swap with each other. _onReady hides Ready, shows Leave
 * and dispatches ON_READY, while _onLeave reverses that and dispatches ON_LEAVE unless reached
 * through OnLeave. Both guards read the local player's ready flag from
 * AnimalMain.Instance.UserData, not from any field here.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui
{
    class StageInfoLobby : ViewBase
    {
        private SubButton _btnInfo;
        private SubButton _btnReady;
        private SubButton _btnLeave;
        private RuneGetViewLobby _runeGetView;
        private GaugeDamageLobby _gaugeDamage;
        private LWF.Movie _damageView;
        private NumPrice _numOrb;
        private NumPrice _numMateria;
        private LWF.Movie _newMc;
        private LWF.Movie _targetGauge;
        private GaugeHPLobby _gaugeHP;
        private LWF.Movie _targetDarkLord;
        private LWF.Movie _clearMc;

        /// <summary>
        /// Looks up every child movie by name once; init fills them.
        /// </summary>
        public StageInfoLobby(LWF.Movie mc) : base(mc)
        {
            _btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoLobby", true));
            _btnReady = new SubButton(this.mc.SearchMovieInstance("btnReadyLobby", true));
            _btnLeave = new SubButton(this.mc.SearchMovieInstance("btnLeaveLobby", true));
            _runeGetView = new RuneGetViewLobby(this.mc.SearchMovieInstance("runeGetView", true));
            _gaugeDamage = new GaugeDamageLobby(this.mc.SearchMovieInstance("gaugeDamage", true));
            _damageView = this.mc.SearchMovieInstance("damageView", true);
            _numOrb = new NumPrice(this.mc.SearchMovieInstance("numOrb", true));
            _numMateria = new NumPrice(this.mc.SearchMovieInstance("numMateria", true));
            _newMc = this.mc.SearchMovieInstance("newMc", true);
            _targetGauge = this.mc.SearchMovieInstance("targetGauge", true);
            _targetDarkLord = this.mc.SearchMovieInstance("targetDarkLord", true);
            _clearMc = this.mc.SearchMovieInstance("clearMc", true);
        }

        private string LINKAGE_GAUGE_HP = "_lobby__stageInfo_gaugeHPDarkLord";

        private string LINKAGE_CASTLE = "_lobby__stageInfo_castle";

        public static string ON_INFO = "ON_INFO_StageInfoLobby";

        public static string ON_READY = "ON_READY_StageInfoLobby";

        public static string ON_LEAVE = "ON_LEAVE_StageInfoLobby";

        /// <summary>
        /// darkLordName, darkLordNowHP and darkLordMaxHP are read only when isDarkLord is true;
        /// damageLv is used as the frame number of _damageView.
        /// </summary>
        public void init(string stageName, bool isDarkLord, int damageNum, int damageLv, 
                         int materiaNum, int orbNum, int numGetRune, int numAllRune, bool isClear, string darkLordName = null, int darkLordNowHP = 0, int darkLordMaxHP = 0)
        {

            var self = this;
            setTxt("txtStageName", stageName);
            _runeGetView.init(numGetRune, numAllRune);
            _gaugeDamage.init(damageNum);
            _damageView.GotoAndStop(damageLv);
            _numMateria.setIcon("materia");
            _numMateria.setNum(materiaNum);
            _numOrb.setIcon("orb");
            _numOrb.setNum(orbNum);
            _clearMc.Visible = isClear;
            if (isDarkLord)
            {
                // The portrait LWF is named "icon_all_shade." plus darkLordName and attached as
                // "stageImage", the name finalize detaches.
                _attachLWF(_targetDarkLord, "icon_all_shade." + darkLordName, "stageImage");
                LWF.Movie gaugeTarget = _targetGauge;
                // The gauge exists only after its movie loads, so _gaugeHP stays null until this
                // callback runs; finalize checks for that.
                Action<LWF.Movie> onGaugeLoad = delegate (LWF.Movie gaugeMc)
                {
                    self._gaugeHP = new GaugeHPLobby(gaugeMc);
                    self._gaugeHP.setHP(darkLordNowHP, darkLordMaxHP);
                };

                gaugeTarget.AttachMovie(LINKAGE_GAUGE_HP, "gaugeHP", -1, false, null, onGaugeLoad, null, null, null, null);
                // The clear mark sits at y 107.5 with a dark lord and at 120.5 with a castle.
                _clearMc.y = 107.5f;
            }
            else
            {
                _targetDarkLord.AttachMovie(LINKAGE_CASTLE, "stageImage", -1, false, null, null, null, null, null, null);
                _clearMc.y = 120.5f;
            }

            _btnInfo.AddEH(SubButton.PRESS, () =>
            {
                self._onInfo();
            });
            _btnInfo.init();
            _btnReady.AddEH(SubButton.PRESS, () =>
            {
                self._onReady();
            });

            _btnReady.init();
            // Leave starts disabled and hidden and appears only after Ready is pressed.
            _btnLeave.disable();
            _btnLeave.setVisible(false);
        }

        public void setNew(bool isNew)
        {
            _newMc.Visible = isNew;
        }

        /// <summary>
        /// Enables the info button and dispatches ON_INFO; ChangeInfoButtonState lets callers
        /// enable or disable it from outside.
        /// </summary>
        private void _onInfo()
        {
            _btnInfo.enable();
            DispatchE(ON_INFO);
        }

        public void ChangeInfoButtonState(bool enable)
        {
            if (enable)
            {
                _btnInfo.enable();
            }
            else
            {
                _btnInfo.disable();
            }
        }

        /// <summary>
        /// Restores the Ready button without dispatching ON_LEAVE; like _onLeave it does nothing
        /// unless UserData reports the player as ready.
        /// </summary>
        public void OnLeave()
        {
            _onLeave(false);
        }

        /// <summary>
        /// Returns at once when UserData already marks the player ready; the ready flag itself is
        /// not set here.
        /// </summary>
        private void _onReady()
        {
            if (AnimalMain.Instance.UserData.IsMyselfReady())
            {
                // Do nothing
                return;
            }
            // Removing Ready's handler stops a second press from dispatching ON_READY again.
            _btnReady.ClearEH(SubButton.PRESS);
            _btnReady.disable();
            _btnReady.setVisible(false);
            var self = this;
            _btnLeave.AddEH(SubButton.PRESS, delegate
            {
                self._onLeave();
            });
            _btnLeave.enable();
            _btnLeave.setVisible(true);
            DispatchE(ON_READY);
        }

        /// <summary>
        /// Mirror of _onReady, allowed only while UserData says the player is ready.
        /// </summary>
        private void _onLeave(bool shouldDispatch = true)
        {
            if (false == AnimalMain.Instance.UserData.IsMyselfReady())
            {
                // Dont do anything
                return;
            }
            _btnLeave.ClearEH(SubButton.PRESS);
            _btnLeave.disable();
            _btnLeave.setVisible(false);
            var self = this;
            // Ready's old handler is cleared before a new one is added, so repeated Ready/Leave
            // cycles keep one handler.
            _btnReady.ClearEH(SubButton.PRESS);
            _btnReady.AddEH(SubButton.PRESS, delegate
            {
                self._onReady();
            });
            _btnReady.enable();
            _btnReady.setVisible(true);
            if (shouldDispatch)
            {
                DispatchE(ON_LEAVE);
            }
        }

        public override void finalize()
        {
            _btnInfo.ClearEH(SubButton.PRESS);
            _btnInfo.finalize();
            _btnInfo = null;
            _btnReady.ClearEH(SubButton.PRESS);
            _btnReady.finalize();
            _btnReady = null;
            _damageView.Stop();
            _damageView = null;
            _gaugeDamage.finalize();
            _gaugeDamage = null;
            _numMateria.finalize();
            _numMateria = null;
            _numOrb.finalize();
            _numOrb = null;
            _runeGetView.finalize();
            _runeGetView = null;
            _newMc = null;
            // stageImage is detached only when it is present under _targetDarkLord.
            if (_targetDarkLord["stageImage"] != null)
            {
                _targetDarkLord.DetachLWFObject("stageImage");
            }

            _targetDarkLord = null;
            // _gaugeHP is set only by the dark lord load callback, so castle stages skip this.
            if (_gaugeHP != null)
            {
                _gaugeHP.finalize();
                _targetGauge.DetachLWFObject("gaugeHP");
                _gaugeHP = null;
            }

            _clearMc = null;
            base.finalize();
        }
    }
}
