/*
 * Wraps one player-league header movie: init fills its background, league icon, trophy range,
 * bonus numbers and name, and wires its info button and swipe area. A press on baseBtn records the
 * touch x and swaps in a release handler. The release compares the new x, dispatches GO_LEFT or
 * GO_RIGHT for a drag of more than 10 units, and then swaps the press handler back. HeaderRanking
 * listens for these events and for ON_INFO.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class HeaderUnitRanking : ViewBase
    {
        public static string GO_LEFT = "GO_LEFT_HeaderUnitRanking";

        public static string GO_RIGHT = "GO_RIGHT_HeaderUnitRanking";

        public static string ON_INFO = "ON_INFO_HeaderUnitRanking";

        private SubButton _btnInfo;

        private LWF.Button _baseBtn;

        private string TXT_LeagueName;

        private NumDigit8 _numMateria;

        private NumDigit8 _numOrb;

        private NumDigit8 _numTrophyMin;

        private NumDigit8 _numTrophyMax;

        /// <summary>
        /// Horizontal offsets that place the max-trophy number after the min-trophy number, indexed
        /// by the character count of the min value; there are nine entries, indexes 0 to 8.
        /// </summary>
        private ListEx<float> _xArr;

        private LWF.Movie _targetLeague;

        private LWF.Movie _bg;

        private LWF.Movie _a_extra;

        private float _firstX;

        private LWF.Movie _selfMc;

        public HeaderUnitRanking(LWF.Movie mc)
			: base(mc)
        {
            TXT_LeagueName = "txtLeagueName";
            ListEx<float> listEx = new ListEx<float>();
            ((System.Collections.Generic.List<float>)listEx).Add(0.0f);
            ((System.Collections.Generic.List<float>)listEx).Add(12.5f);
            ((System.Collections.Generic.List<float>)listEx).Add(25.0f);
            ((System.Collections.Generic.List<float>)listEx).Add(37.5f);
            ((System.Collections.Generic.List<float>)listEx).Add(52.5f);
            ((System.Collections.Generic.List<float>)listEx).Add(65.0f);
            ((System.Collections.Generic.List<float>)listEx).Add(77.5f);
            ((System.Collections.Generic.List<float>)listEx).Add(92.5f);
            ((System.Collections.Generic.List<float>)listEx).Add(104.5f);
            _xArr = listEx;
            _btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoRanking", true));
            _baseBtn = ButtonSearcher.search(this.mc, "baseBtn");
            _numMateria = new NumDigit8(this.mc.SearchMovieInstance("numMateria", true));
            _numOrb = new NumDigit8(this.mc.SearchMovieInstance("numOrb", true));
            _numTrophyMin = new NumDigit8(this.mc.SearchMovieInstance("numTrophyMin", true));
            _numTrophyMax = new NumDigit8(this.mc.SearchMovieInstance("numTrophyMax", true));
            _a_extra = this.mc.SearchMovieInstance("a_extra", true);
            _targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
            _bg = this.mc.SearchMovieInstance("bg", true);
            _selfMc = this.mc.SearchMovieInstance("selfMc", true);
        }



        /// <summary>
        /// Adds the info and press handlers without clearing any earlier ones.
        /// </summary>
        public void init(string leagueName, string leagueJName, int trophyNumMin, int trophyNumMax, int bonusOrbNum, int bonusMateriaNum, bool isSelf, bool isPreSelection3 = false)
        {
            if (!isPreSelection3)
            {
                // leagueName is used both as a frame label of _bg and to build the icon linkage
                // "iconLeague_l." + leagueName.
                _bg.GotoAndStop(leagueName);
            }
            else
            {
                _bg.GotoAndStop("preSelection_edge");
            }
            _selfMc.Visible = isSelf;
            _attachLWF(_targetLeague, "iconLeague_l." + leagueName, "league", null, false);
            _numTrophyMin.setNum(trophyNumMin);
            _numTrophyMax.setNum(trophyNumMax);
            // A max of 0 hides the max number and shows _a_extra in its place.
            if (trophyNumMax == 0)
            {
                _numTrophyMax.setVisible(false);
                _a_extra.SetVisible(true);
            }
            else
            {
                _numTrophyMax.setVisible(true);
                _a_extra.SetVisible(false);
            }
            // The offset is looked up by the length of the min value as text: 1500 gives "1500",
            // length 4, so the max number goes 52.5 right of the min number. A negative value
            // counts its minus sign, and more than 8 characters indexes past the nine offsets and
            // throws.
            string text = string.Empty + trophyNumMin;
            int length = text.Length;
            _numTrophyMax.setX(_numTrophyMin.getX() + _xArr[length]);
            // _a_extra follows the max number's x whether or not that number is visible.
            _a_extra.x = _numTrophyMax.getX() + 4.5f;
            _numMateria.setNum(bonusMateriaNum);
            _numOrb.setNum(bonusOrbNum);
            setTxt(TXT_LeagueName, leagueJName);
            HeaderUnitRanking self = this;
            _btnInfo.AddEH(SubButton.PRESS, delegate
            {
                self._onInfo();
            });
            _btnInfo.init();
            _baseBtn.AddEH(LwfButtonEvent.PRESS, delegate
            {
                self._onPress();
            });
        }

        /// <summary>
        /// Records where the touch started and replaces the press handler with a release handler,
        /// so only one of the two is bound at a time.
        /// </summary>
        private void _onPress()
        {
            _baseBtn.ClearEH(LwfButtonEvent.PRESS);
            _firstX = touchX;
            HeaderUnitRanking self = this;
            _baseBtn.AddEH(LwfButtonEvent.RELEASE, delegate
            {
                self._onRelease();
            });
        }

        /// <summary>
        /// A move of more than 10 either way counts as a swipe. A press at 300 and release at 280
        /// gives -20 and dispatches GO_LEFT, while a release at 305 gives 5 and dispatches nothing.
        /// Either way the press handler is bound again afterwards.
        /// </summary>
        private void _onRelease()
        {
            _baseBtn.ClearEH(LwfButtonEvent.RELEASE);
            float num = touchX - _firstX;
            if (num > 10f || num < -10f)
            {
                if (touchX < _firstX)
                {
                    DispatchE(GO_LEFT);
                }
                else
                {
                    DispatchE(GO_RIGHT);
                }
            }
            HeaderUnitRanking self = this;
            _baseBtn.AddEH(LwfButtonEvent.PRESS, delegate
            {
                self._onPress();
            });
        }

        /// <summary>
        /// Unbinds itself while ON_INFO is dispatched and binds a single handler back afterwards.
        /// </summary>
        private void _onInfo()
        {
            _btnInfo.ClearEH(SubButton.PRESS);
            DispatchE(ON_INFO);
            HeaderUnitRanking self = this;
            _btnInfo.AddEH(SubButton.PRESS, delegate
            {
                self._onInfo();
            });
        }

        /// <summary>
        /// Detaches the icon that init attached under the name "league" and clears every handler
        /// that init and the press cycle may have bound.
        /// </summary>
        public override void finalize()
        {
            _targetLeague.DetachLWFObject("league");
            _baseBtn.ClearEH(LwfButtonEvent.PRESS);
            _baseBtn.ClearEH(LwfButtonEvent.RELEASE);
            _baseBtn = null;
            _btnInfo.ClearEH(SubButton.PRESS);
            _btnInfo = null;
            _bg.Stop();
            _bg = null;
            _numMateria.finalize();
            _numMateria = null;
            _numOrb.finalize();
            _numOrb = null;
            _numTrophyMin.finalize();
            _numTrophyMin = null;
            _numTrophyMax.finalize();
            _numTrophyMax = null;
            _selfMc = null;
            base.finalize();
        }
    }
}
