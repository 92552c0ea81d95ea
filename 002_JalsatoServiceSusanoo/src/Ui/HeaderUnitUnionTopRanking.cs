/*
 * Builds the header for the top union league ranking. It has the same swipe navigation, timer and
 * bonus display as the ordinary union header, plus three bonus balloons and a stored league id.
 * The constructor resolves the child clips, including the three UnionBonusUnitRanking units, which
 * it puts in a fixed-order list. init copies one bonus entry into each unit by index. Press and
 * release handlers alternate on the base button, so each touch produces at most one GO_LEFT or
 * GO_RIGHT. finalize clears the handlers, detaches the league icon and finalizes the child views.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    class HeaderUnitUnionTopRanking : ViewBase
    {

        /// <summary>
        /// These are the event names for this header, and the suffix keeps them apart from
        /// HeaderUnitUnionRanking's events.
        /// </summary>
        public static string GO_LEFT = "GO_LEFT_HeaderUnitUnionTopRanking";
        public static string GO_RIGHT = "GO_RIGHT_HeaderUnitUnionTopRanking";
        public static string ON_INFO = "ON_INFO_HeaderUnitUnionTopRanking";
        private SubButton _btnInfo;
        private LWF.Button _baseBtn;
        private NumDigit8 _numMateria;
        private NumDigit8 _numOrb;

        private LWF.Movie _targetLeague;
        private LWF.Movie _bg;

        private RestTimeView _restTimeView;
        private LWF.Movie _noneLine;

        private UnionBonusUnitRanking _bonusUnit1;
        private UnionBonusUnitRanking _bonusUnit2;
        private UnionBonusUnitRanking _bonusUnit3;
        /// <summary>
        /// This list holds the same three units as the fields, in order 1, 2, 3. The init loop
        /// addresses units by position through it.
        /// </summary>
        private ListEx<UnionBonusUnitRanking> _bonusUnitArr;

        private float _firstX;
        private string TXT_LeagueName = "txtLeagueName";
        /// <summary>
        /// The league id is set only by init and read back through LeagueId, so it stays 0 until
        /// init runs.
        /// </summary>
        private uint _leagueId;
        private LWF.Movie _selfMc;

        public uint LeagueId
        {
            get { return _leagueId; }
        }

        public HeaderUnitUnionTopRanking(LWF.Movie mc) : base(mc)
        {
            _btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoRanking", true));
            _baseBtn = ButtonSearcher.search(this.mc, "baseBtn");
            _restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView", true),false);

            _bonusUnit1 = new UnionBonusUnitRanking(this.mc.SearchMovieInstance("bonusUnit1", true));
            _bonusUnit2 = new UnionBonusUnitRanking(this.mc.SearchMovieInstance("bonusUnit2", true));
            _bonusUnit3 = new UnionBonusUnitRanking(this.mc.SearchMovieInstance("bonusUnit3", true));
            _bonusUnitArr = new ListEx<UnionBonusUnitRanking> { _bonusUnit1, _bonusUnit2, _bonusUnit3 };

            _numMateria = new NumDigit8(this.mc.SearchMovieInstance("numMateria", true));
            _numOrb = new NumDigit8(this.mc.SearchMovieInstance("numOrb", true));
            _noneLine = this.mc.SearchMovieInstance("noneLine", true);

            _targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
            _bg = this.mc.SearchMovieInstance("bg", true);
            
            _selfMc = this.mc.SearchMovieInstance("selfMc", true);
        }

        /// <summary>
        /// bonusDataArr must hold at least three entries, and only indexes 0 to 2 are read. The
        /// background frame comes from leagueName unless isPreSelection3 selects
        /// "preSelection_edge". isSelf controls the selfMc highlight.
        /// </summary>
        public void init(uint leagueId, string leagueName, string leagueJName, int bonusOrbNum, int bonusMateriaNum, int restTime, ListEx<TopUnionLeagueData.UnionBonus> bonusDataArr, bool isSelf, bool isPreSelection3 = false)
        {
            _leagueId = leagueId;
            if (!isPreSelection3)
            {
                _bg.GotoAndStop(leagueName);
            }
            else
            {
                _bg.GotoAndStop("preSelection_edge");
            }

            _selfMc.Visible = isSelf;

            _attachLWF(_targetLeague, "iconUnionLeague_l." + leagueName, "league");

            // A remaining time of zero or less still gives the timer 1 before hiding it. noneLine
            // is hidden only when there is a positive time.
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

            // The loop runs a fixed three times. Bonus entry i goes to unit i, passing its rune
            // flag, rune name and crystal count. Entries past the third are ignored.
            for (int i = 0; i < 3; i++)
            {
                UnionBonusUnitRanking balloonBonusUnit = _bonusUnitArr[i];

                TopUnionLeagueData.UnionBonus balloonBonusData = bonusDataArr[i];
                balloonBonusUnit.init(balloonBonusData.IsRune, balloonBonusData.RuneName, balloonBonusData.CrystalNum);
            }
            _numMateria.setNum(bonusMateriaNum);
            _numOrb.setNum(bonusOrbNum);

            setTxt(TXT_LeagueName, leagueJName);

            _btnInfo.AddEH(SubButton.PRESS, () => this._onInfo());
            _btnInfo.init();

            _baseBtn.AddEH(LWF.ButtonEvent.PRESS, () => this._onPress());
        }

        /// <summary>
        /// This is the update path for the countdown, and it uses the same positive versus
        /// non-positive rule as init.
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
        /// Swapping PRESS out for RELEASE means the start X recorded here stays fixed until the
        /// matching release.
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
            // The threshold is 10 in either direction. For example, a start of 200 and an end of
            // 230 gives diffX = 30 and GO_RIGHT, while an end of 205 gives 5, which dispatches
            // nothing. PRESS is registered again in every case.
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
        /// ON_INFO is dispatched with the PRESS handlers cleared, and one handler is added back
        /// afterwards.
        /// </summary>
        private void _onInfo()
        {
            _btnInfo.ClearEH(SubButton.PRESS);
            this.DispatchE(ON_INFO);
            _btnInfo.AddEH(SubButton.PRESS, () => this._onInfo());
        }


        /// <summary>
        /// Both touch events are cleared because a touch may have been mid-way when the view is
        /// torn down. Each bonus unit is finalized before the list that refers to them is dropped.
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

            _bonusUnit1.finalize(); _bonusUnit1 = null;
            _bonusUnit2.finalize(); _bonusUnit2 = null;
            _bonusUnit3.finalize(); _bonusUnit3 = null;
            _bonusUnitArr = null;

            _numMateria.finalize(); _numMateria = null;
            _numOrb.finalize(); _numOrb = null;

            _noneLine = null;

            _selfMc = null;


            base.finalize();
        }
    }
}
