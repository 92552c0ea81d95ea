/*
 * Fills the player's union row in a union ranking: union league icon, rank, rank change, leader
 * and union names, an optional medium flag, current and maximum member counts, trophies, and an
 * up, down or normal marker. It follows the player row's layout, with member counts in place of
 * attack and defense plus the extra marker movie. finalize detaches what init attached and stops
 * the marker.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class SelfRankUnitUnionRanking : ViewBase
    {
        private NumDigit8 _numTrophy;
        private NumDigit3 _numMax;
        private NumDigit3 _numNow;
        private LWF.Movie _targetFlag;
        private DifferenceViewRanking _difference;
        private NumDigit8 _numRank;
        private LWF.Movie _targetLeague;
        private LWF.Movie _upDown;

        private string TXT_unionName = "txtUnionName";
        private string TXT_leaderName = "txtLeaderName";

        private int _selfRankNum;


        public SelfRankUnitUnionRanking(LWF.Movie mc)
            : base(mc)
        {
            _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy", true));
            _numMax = new NumDigit3(this.mc.SearchMovieInstance("numMax", true));
            _numNow = new NumDigit3(this.mc.SearchMovieInstance("numNow", true));
            _targetFlag = this.mc.SearchMovieInstance("targetFlag", true);
            _difference = new DifferenceViewRanking(this.mc.SearchMovieInstance("difference", true));
            _numRank = new NumDigit8(this.mc.SearchMovieInstance("numRank", true));
            _targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
            _upDown = this.mc.SearchMovieInstance("upDown", true);
        }

        public void init(string leagueName,
                         int    rankNum,
                         int    differenceNum,
                         bool   isNewRankIn,
                         string leaderName,
                         string flagName,
                         string unionName,
                         int    nowMemberNum,
                         int    maxMemberNum,
                         int    trophyNum,
                         bool   isUpLine,
                         bool   isDownLine
        )
        {
            // リーグ.
            _attachLWF(_targetLeague, "iconUnionLeague_m." + leagueName, "league", null);

            // Stored before the display calls. Unlike the player row, rank 0 does not hide the
            // rank digits here.
            _selfRankNum = rankNum;

            _numRank.setNum(rankNum);

            _difference.setDifference(differenceNum, isNewRankIn);

            setTxt(TXT_leaderName, leaderName);

            setTxt(TXT_unionName, unionName);

            // 旗.
            if (flagName != null)
            {
                // Uses the "flag_m." asset. A null flagName leaves the slot empty, and finalize
                // checks for this before detaching.
                _attachLWF(_targetFlag, "flag_m." + flagName, "flag", null);
            }

            _numMax.setNum(maxMemberNum);

            _numNow.setNum(nowMemberNum);

            _numTrophy.setNum(trophyNum);

            // isUpLine wins when both flags are true, and with neither the marker rests on
            // "normal". For example, up false and down true shows "down".
            if (isUpLine)
            {
                _upDown.GotoAndStop("up");
            }
            else if (isDownLine)
            {
                _upDown.GotoAndStop("down");
            }
            else
            {
                _upDown.GotoAndStop("normal");
            }
        }

        override public void finalize()
        {
            if (_targetFlag["flag"] != null)
            {
                _targetFlag.DetachLWFObject("flag");
            }

            _numMax.finalize();
            _numMax = null;
            _difference.finalize();
            _difference = null;
            _numNow.finalize();
            _numNow = null;
            _numRank.finalize();
            _numRank = null;
            _numTrophy.finalize();
            _numTrophy = null;
            _targetLeague.DetachLWFObject("league");

            _targetFlag = null;
            _targetLeague = null;
            // The marker is stopped before its reference is dropped, so its timeline stops
            // playing.
            _upDown.Stop();
            _upDown = null;

            base.finalize();
        }

        public int GetRankNum()
        {
            return _selfRankNum;
        }
    }
}
