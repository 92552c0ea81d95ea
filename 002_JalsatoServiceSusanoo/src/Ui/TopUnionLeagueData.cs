
/*
 * Union league record for the top league: everything UnionLeagueData holds plus a list of
 * UnionBonus entries, which HeaderRanking.initUnion passes along with the other fields to the top
 * header's init.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class TopUnionLeagueData : UnionLeagueData
    {
        private ListEx<UnionBonus> bonusDataArr;

        public TopUnionLeagueData(uint leagueId, string leagueName, string leagueJName, int trophyNumMin, int trophyNumMax, int bonusOrbNum, int bonusMateriaNum, int restTime, bool isSelf, bool isPreSelection3, ListEx<UnionBonus> bonusDataArr)
            : base(leagueId, leagueName, leagueJName, trophyNumMin, trophyNumMax, bonusOrbNum, bonusMateriaNum, restTime, isSelf, isPreSelection3)
        {
            this.bonusDataArr = bonusDataArr;
        }

        /// <summary>
        /// Returns the list passed to the constructor itself, so any change to it is seen by every
        /// holder.
        /// </summary>
        public ListEx<UnionBonus> BonusDataArr
        {
            get
            {
                return bonusDataArr;
            }
        }

        /// <summary>
        /// Immutable bonus entry holding a rune flag, a rune name and a crystal count, all set only
        /// by its constructor.
        /// </summary>
        public class UnionBonus
        {
            private bool isRune;
            private string runeName;
            private int crystalNum;

            public UnionBonus(bool isRune, string runeName, int crystalNum)
            {
                this.isRune = isRune;
                this.runeName = runeName;
                this.crystalNum = crystalNum;
            }

            public bool IsRune
            {
                get
                {
                    return isRune;
                }
            }

            public string RuneName
            {
                get
                {
                    return runeName;
                }
            }

            public int CrystalNum
            {
                get
                {
                    return crystalNum;
                }
            }
        }
    }
}
