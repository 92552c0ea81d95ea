/*
 * Read-only record of one union league, filled once by the constructor and exposed through
 * getter-only properties. HeaderRanking.initUnion reads it to build each union header, and
 * getNowLeagueId reads it to report the current league's id.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class UnionLeagueData
    {
        private uint leagueId;
        private string leagueName;
        private string leagueJName;
        private int trophyNumMin;
        private int trophyNumMax;
        private int bonusOrbNum;
        private int bonusMateriaNum;
        private int restTime;
        private bool isSelf;
        private bool isPreSelection3;

        /// <summary>
        /// Arguments are stored as given, with no checks; null strings stay null.
        /// </summary>
        public UnionLeagueData(uint leagueId, string leagueName, string leagueJName, int trophyNumMin, int trophyNumMax, int bonusOrbNum, int bonusMateriaNum, int restTime, bool isSelf, bool isPreSelection3)
        {
            this.leagueId = leagueId;
            this.leagueName = leagueName;
            this.leagueJName = leagueJName;
            this.trophyNumMin = trophyNumMin;
            this.trophyNumMax = trophyNumMax;
            this.bonusOrbNum = bonusOrbNum;
            this.bonusMateriaNum = bonusMateriaNum;
            this.restTime = restTime;
            this.isSelf = isSelf;
            this.isPreSelection3 = isPreSelection3;
        }



        /// <summary>
        /// The id that HeaderRanking.getNowLeagueId returns while this entry's header is current.
        /// </summary>
        public uint LeagueId
        {
            get
            {
                return leagueId;
            }
        }



        public string LeagueName
        {
            get
            {
                return leagueName;
            }
        }



        public string LeagueJName
        {
            get
            {
                return leagueJName;
            }
        }



        public int TrophyNumMin
        {
            get
            {
                return trophyNumMin;
            }
        }



        public int TrophyNumMax
        {
            get
            {
                return trophyNumMax;
            }
        }



        public int BonusOrbNum
        {
            get
            {
                return bonusOrbNum;
            }
        }



        public int BonusMateriaNum
        {
            get
            {
                return bonusMateriaNum;
            }
        }



        /// <summary>
        /// Passed unchanged to the union header's init along with the bonus numbers.
        /// </summary>
        public int RestTime
        {
            get
            {
                return restTime;
            }
        }



        public bool IsSelf
        {
            get
            {
                return isSelf;
            }
        }



        /// <summary>
        /// Passed to the union header's init as its last argument; TopUnionLeagueData forwards its
        /// own value to this constructor.
        /// </summary>
        public bool IsPreSelection3
        {
            get
            {
                return isPreSelection3;
            }
        }
    }
}
