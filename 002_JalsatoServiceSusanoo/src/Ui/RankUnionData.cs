/*
 * One row of a union ranking, laid out like RankData but with leader name, member counts and a
 * dismissed flag. Values are fixed after construction except Prev, Next and Y, which start as null
 * and 0 and can be set to chain and position rows. isUpLine and isDownLine are private, set to
 * false in the constructor and never assigned again here, so IsUpLine and IsDownLine always return
 * false.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	#region ユニオンリーグデータ作成用クラス
	public class RankUnionData
	{
        private ulong unionId;          // ユニオンID
        private int rankNum;            // 順位
        private int differenceNum;      // 順位の差<xx位前へ>で出す
        /// <summary>
        /// Only stored and returned; this type does not use it to change any other value.
        /// </summary>
        private bool isDismissed;       // ユニオンが解散したかどうか
        private bool isNewRankIn;       // NEW>として出す
        private string leaderName;      // 名前
        private string flagName;        // 国旗
        private string unionName;       // 稲妻
        private int nowMemberNum;       // 現在の加入人数
        private int maxMemberNum;       // 加入人数上限
		private int trophyNum;          // トロフィー数

		private bool isUpLine;			// 自分の上にラインとして表示

		private bool isSelf;			// 自分が所属しているユニオンか
		private bool isDownLine;		// 自分の下にラインとして表示

        /// <summary>
        /// isSelf defaults to false. There are no parameters for the two line flags; both start as
        /// false.
        /// </summary>
        public RankUnionData(ulong unionId, int rankNum, int differenceNum, bool isDismissed, bool isNewRankIn, string leaderName, string flagName, string unionName, int nowMemberNum, int maxMemberNum, int trophyNum, bool isSelf = false)
		{
			this.unionId = unionId;
			this.rankNum = rankNum;
			this.differenceNum = differenceNum;
			this.isDismissed = isDismissed;
			this.isNewRankIn = isNewRankIn;

			this.leaderName = leaderName;
			this.flagName = flagName;
			this.unionName = unionName;

			this.nowMemberNum = nowMemberNum;
			this.maxMemberNum = maxMemberNum;
			this.trophyNum = trophyNum;

			this.isUpLine = false;
			this.isDownLine = false;
			this.isSelf = isSelf;

            this.Prev = null;
            this.Next = null;
            this.Y = 0;
		}

		public ulong UnionId
		{
			get { return this.unionId; }
        }

		public int RankNum
		{
			get { return this.rankNum; }
		}

		public int DifferenceNum
		{
			get { return this.differenceNum; }
		}

		public bool IsDismissed
		{
			get { return this.isDismissed; }
		}

		public bool IsNewRankIn
		{
			get { return this.isNewRankIn; }
		}

		public string LeaderName
		{
			get { return this.leaderName; }
		}

		public string FlagName
		{
			get { return this.flagName; }
		}

		public string UnionName
		{
			get { return this.unionName; }
		}

		public int NowMemberNum
		{
			get { return this.nowMemberNum; }
		}

		public int MaxMemberNum
		{
			get { return this.maxMemberNum; }
		}

		public int TrophyNum
		{
			get { return this.trophyNum; }
		}

		public bool IsUpLine
		{
			get { return this.isUpLine; }
		}

		public bool IsSelf
		{
			get { return this.isSelf; }
		}

		public bool IsDownLine
		{
			get { return this.isDownLine; }
		}

        /// <summary>
        /// Nothing here keeps Prev and Next consistent, so code that links rows must set both
        /// directions itself.
        /// </summary>
        public RankUnionData Prev { get; set; }
		public RankUnionData Next { get; set; }
		public float Y { get; set; }
	}
	#endregion
}
