/*
 * Builds a league header for the union ranking screen from a movie clip, and turns horizontal
 * swipes on its base button into left or right navigation events. The constructor looks up every
 * child clip once, and init fills them: background frame, league icon, remaining-time timer, bonus
 * numbers and league name. A touch is handled as a two-step handshake: _onPress records the start
 * X and swaps in a RELEASE handler, then _onRelease compares the end X, dispatches and swaps PRESS
 * back. finalize must run last, because it releases what init attached.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class HeaderUnitUnionRanking : ViewBase
    {

        /// <summary>
        /// These event names are dispatched through DispatchE, and they differ from the same events
        /// in HeaderUnitUnionTopRanking by their suffix.
        /// </summary>
        public static string GO_LEFT = "GO_LEFT_HeaderUnitUnionRanking";
        public static string GO_RIGHT = "GO_RIGHT_HeaderUnitUnionRanking";
        public static string ON_INFO = "ON_INFO_HeaderUnitUnionRanking";
        private SubButton _btnInfo;
        private LWF.Button _baseBtn;
        private NumDigit8 _numMateria;
        private NumDigit8 _numOrb;

        private LWF.Movie _targetLeague;
        private LWF.Movie _bg;

        private RestTimeView _restTimeView;
        private LWF.Movie _noneLine;

        /// <summary>
        /// Holds touchX as it was at press time. _onRelease subtracts it from the release position
        /// to measure the swipe.
        /// </summary>
        private float _firstX;
        private string TXT_LeagueName = "txtLeagueName";
        private LWF.Movie _selfMc;

        public HeaderUnitUnionRanking(LWF.Movie mc) : base(mc)
        {
            _btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoRanking", true));
            _baseBtn = ButtonSearcher.search(this.mc, "baseBtn");
            _restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true),false);
            _numMateria = new NumDigit8(this.mc.SearchMovieInstance("numMateria", true));
            _numOrb = new NumDigit8(this.mc.SearchMovieInstance("numOrb", true));
            _noneLine = this.mc.SearchMovieInstance("noneLine", true);

            _targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
            _bg = this.mc.SearchMovieInstance("bg", true);
            
            _selfMc = this.mc.SearchMovieInstance("selfMc", true);
        }

        /// <summary>
        /// When isPreSelection3 is set, the background goes to the "preSelection_edge" frame rather
        /// than the frame named after leagueName. The league icon is still attached from leagueName
        /// in either case.
        /// </summary>
        public void init(string leagueName, string leagueJName, int bonusOrbNum, int bonusMateriaNum, int restTime, bool isSelf, bool isPreSelection3 = false)
        {
            if (!isPreSelection3)
            {
                _bg.GotoAndStop(leagueName);
            }
            else
            {
                _bg.GotoAndStop("preSelection_edge");
            }

            _selfMc.Visible = isSelf;

            _attachLWF(_targetLeague, "iconUnionLeague_l."+leagueName, "league");

            // For a positive time, the timer counts down and noneLine is hidden. Otherwise the
            // timer is given 1, hidden, and noneLine keeps its current visibility.
            if (restTime > 0)
            {
                _restTimeView.timeCount(restTime);
                _noneLine.Visible = false;
            }
            else
            {
                _restTimeView.timeCount(1);
                _restTimeView.setVisible(false);
            }
            _numMateria.setNum(bonusMateriaNum);
            _numOrb.setNum(bonusOrbNum);

            setTxt(TXT_LeagueName, leagueJName);

            _btnInfo.AddEH(SubButton.PRESS, () => this._onInfo());
            _btnInfo.init();

            _baseBtn.AddEH(LWF.ButtonEvent.PRESS, () => this._onPress());
        }

        /// <summary>
        /// Applies the same rule as init for later updates of the remaining time. A positive value
        /// starts the count and hides noneLine, while zero or less hides the timer.
        /// </summary>
        public void setRestTime(int restTime)
        {
            if (restTime > 0)
            {
                _restTimeView.timeCount(restTime);
                _noneLine.Visible = false;
            }
            else
            {
                _restTimeView.timeCount(1);
                _restTimeView.setVisible(false);
            }
        }

        /// <summary>
        /// Only one of the PRESS and RELEASE handlers is registered at a time. A second press
        /// therefore cannot overwrite _firstX before the release is handled.
        /// </summary>
        private void _onPress()
        {
            _baseBtn.ClearEH(LWF.ButtonEvent.PRESS);
            _firstX = this.touchX;
            _baseBtn.AddEH(LWF.ButtonEvent.RELEASE, () => this._onRelease());
        }

        private void _onRelease()
        {
            _baseBtn.ClearEH(LWF.ButtonEvent.RELEASE);
            float diffX = this.touchX - _firstX;
            // A move of more than 10 in either direction counts as a swipe, and a move of exactly
            // ±10 or less dispatches nothing. For example, a press at 100 and a release at 85
            // gives diffX = -15, which dispatches GO_LEFT.
            if (diffX > 10 || diffX < -10)
            {
                if (this.touchX < _firstX)
                {
                    this.DispatchE(GO_LEFT);
                }
                else
                {
                    this.DispatchE(GO_RIGHT);
                }
            }
            _baseBtn.AddEH(LWF.ButtonEvent.PRESS, () => this._onPress());
        }


        /// <summary>
        /// Clears the PRESS handlers before dispatching ON_INFO and registers a single one again
        /// afterwards.
        /// </summary>
        private void _onInfo()
        {
            _btnInfo.ClearEH(SubButton.PRESS);
            this.DispatchE(ON_INFO);
            _btnInfo.AddEH(SubButton.PRESS, () => this._onInfo());
        }


        /// <summary>
        /// Both PRESS and RELEASE are cleared, since either may be registered depending on whether
        /// a touch is in progress. The "league" object attached in init is detached before the
        /// references are dropped.
        /// </summary>
        public override void finalize()
        {
            _targetLeague.DetachLWFObject("league");

            _baseBtn.ClearEH(LWF.ButtonEvent.PRESS);
            _baseBtn.ClearEH(LWF.ButtonEvent.RELEASE);
            this._baseBtn = null;

            _btnInfo.ClearEH(SubButton.PRESS);
            this._btnInfo = null;

            _bg.Stop(); this._bg = null;

            _restTimeView.finalize(); _restTimeView = null;

            _numMateria.finalize(); _numMateria = null;
            _numOrb.finalize(); _numOrb = null;

            _noneLine = null;
            _selfMc = null;


            base.finalize();
        }
    }
}
