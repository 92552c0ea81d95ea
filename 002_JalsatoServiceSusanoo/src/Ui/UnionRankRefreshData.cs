
/*
 * Read-only bundle of values for refreshing a union ranking list: a flag, the list of
 * RankUnionData rows, several counts and the self-rank fields, all set once by the constructor.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class UnionRankRefreshData
    {
        /// <summary>
        /// Every value is stored as given; nothing here relates the counts to each other or to the
        /// row list.
        /// </summary>
        private bool isAggregate;
        private ListEx<RankUnionData> rankUnionDataArr;
        private int numUpLine;
        private int numDownLine;
        private int numAllRankin;
        private int numNowRank;
        private bool isSelfRankin;
        private bool isShowSelfRank;
        private int selfRankArrNum;

        /// <summary>
        /// isShowSelfRank and selfRankArrNum are optional and default to false and 0, so omitting
        /// selfRankArrNum yields 0, which cannot be told apart from an explicit 0.
        /// </summary>
        public UnionRankRefreshData(bool isAggregate, ListEx<RankUnionData> rankUnionDataArr, int numUpLine, int numDownLine, int numAllRankin, int numNowRank, bool isSelfRankin, bool isShowSelfRank = false, int selfRankArrNum = 0)
        {
            this.isAggregate = isAggregate;
            this.rankUnionDataArr = rankUnionDataArr;
            this.numUpLine = numUpLine;
            this.numDownLine = numDownLine;
            this.numAllRankin = numAllRankin;
            this.numNowRank = numNowRank;
            this.isSelfRankin = isSelfRankin;
            this.isShowSelfRank = isShowSelfRank;
            this.selfRankArrNum = selfRankArrNum;
        }



        public bool IsAggregate
        {
            get
            {
                return isAggregate;
            }
        }



        /// <summary>
        /// Returns the list reference given to the constructor, so the caller and every reader
        /// share one list.
        /// </summary>
        public ListEx<RankUnionData> RankUnionDataArr
        {
            get
            {
                return rankUnionDataArr;
            }
        }



        public int NumUpLine
        {
            get
            {
                return numUpLine;
            }
        }



        public int NumDownLine
        {
            get
            {
                return numDownLine;
            }
        }



        public int NumAllRankin
        {
            get
            {
                return numAllRankin;
            }
        }



        public int NumNowRank
        {
            get
            {
                return numNowRank;
            }
        }



        public bool IsSelfRankin
        {
            get
            {
                return isSelfRankin;
            }
        }



        public bool IsShowSelfRank
        {
            get
            {
                return isShowSelfRank;
            }
        }



        public int SelfRankArrNum
        {
            get
            {
                return selfRankArrNum;
            }
        }
    }
}
