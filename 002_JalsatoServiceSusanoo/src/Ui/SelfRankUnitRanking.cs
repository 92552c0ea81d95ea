/*
 * Fills the player's own row in a player ranking: league icon, rank, rank change, player and union
 * names, an optional flag, and attack, defense and trophy counts. init attaches the league icon
 * every time but the flag only for a non-null name, so finalize detaches the league directly and
 * checks for the flag first. GetRankNum returns the rank init stored.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class SelfRankUnitRanking : ViewBase
    {
        private NumDigit8 _numTrophy;
        private NumDigit3 _numDefense;
        private NumDigit3 _numAttack;
        private LWF.Movie _targetFlag;
        private DifferenceViewRanking _difference;
        private NumDigit8 _numRank;
        private LWF.Movie _targetLeague;


        private string TXT_unionName = "txtUnionName";
        private string TXT_playerName = "txtPlayerName";

        private int _selfRankNum;


        public SelfRankUnitRanking(LWF.Movie mc)
            : base(mc)
        {
            _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy", true));
            _numDefense = new NumDigit3(this.mc.SearchMovieInstance("numDefense", true));
            _numAttack = new NumDigit3(this.mc.SearchMovieInstance("numAttack", true));
            _targetFlag = this.mc.SearchMovieInstance("targetFlag", true);
            _difference = new DifferenceViewRanking(this.mc.SearchMovieInstance("difference", true));
            _numRank = new NumDigit8(this.mc.SearchMovieInstance("numRank", true));
            _targetLeague = this.mc.SearchMovieInstance("targetLeague", true);
        }

        public void init(string leagueName,
                         int    rankNum,
                         int    differenceNum,
                         bool   isNewRankIn,
                         string playerName,
                         string flagName,
                         string unionName,
                         int    attackNum,
                         int    defenseNum,
                         int    trophyNum
        )
        {
            // リーグ.
            _attachLWF(_targetLeague, "iconLeague_m." + leagueName, "league", null);

            // Rank 0 is still written here; the check further down hides the digits for it.
            _numRank.setNum(rankNum);

            _difference.setDifference(differenceNum, isNewRankIn);

            setTxt(TXT_playerName, playerName);

            setTxt(TXT_unionName, unionName);

            // 旗.
            if (flagName != null)
            {
                // Uses the small "flag_s." asset. A null flagName leaves the slot empty, which is
                // why finalize checks before detaching.
                _attachLWF(_targetFlag, "flag_s." + flagName, "flag", null);
            }

            _numAttack.setNum(attackNum);

            // Rank 0 hides the rank digits; any other rank leaves their visibility unchanged.
            if (rankNum == 0)
            {
                _numRank.setVisible(false);
            }

            // Kept for GetRankNum, which returns 0 for an unranked player.
            _selfRankNum = rankNum;
            _numDefense.setNum(defenseNum);
            _numTrophy.setNum(trophyNum);
        }

        override public void finalize()
        {
            // The flag exists only when init received a flag name, so its presence is checked
            // before detaching.
            if (_targetFlag["flag"] != null)
            {
                _targetFlag.DetachLWFObject("flag");
            }

            _numAttack.finalize();
            _numAttack = null;
            _difference.finalize();
            _difference = null;
            _numDefense.finalize();
            _numDefense = null;
            _numRank.finalize();
            _numRank = null;
            _numTrophy.finalize();
            _numTrophy = null;
            _targetLeague.DetachLWFObject("league");

            _targetFlag = null;
            _targetLeague = null;

            base.finalize();
        }

        public int GetRankNum()
        {
            return _selfRankNum;
        }

    }
}
