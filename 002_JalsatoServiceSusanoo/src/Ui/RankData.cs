/*
 * One row of a player ranking, plus the bundle sent when a ranking is refreshed. RankData keeps
 * its player values fixed after construction. It also has settable Prev, Next and Y values, which
 * let rows be chained and given a vertical position; the constructor starts these as null and 0.
 * RankRefreshData wraps a list of RankData with total counts and flags about the player's own row,
 * and every one of these can be replaced through setters.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	#region リーグデータ作成用クラス
	public class RankData
	{
        private ulong playerId;          // プレイヤーID
        private ulong unionId;           // ユニオンID
		
        private int rankNum;             // 順位
        private int differenceNum;       // 順位の差<xx位前へ>で出す
        private bool isNewRankIn;        // NEW>として出す

        private string playerName;       // 名前
        private string flagName;         // 国旗
        private string unionName;        // 稲妻
		
        private int attackNum;           // 攻撃数
		private int defenseNum;          // 防衛数
		private int trophyNum;           // トロフィー数
		
        private bool doesBelongToUnion;      // 現在ユニオンに入っているかどうか
		private bool doesBelongToSameUnion;  // 同じユニオンに所属しているかどうか
		/// <summary>
		/// Defaults to false when the constructor argument is left out.
		/// </summary>
		private bool isSelf;
        
		/// <summary>
		/// Copies the fixed values. The link and position properties are reset explicitly rather
		/// than taken as arguments.
		/// </summary>
		public RankData(ulong playerId, ulong unionId, int rankNum, int differenceNum, bool isNewRankIn, string playerName, string flagName, string unionName, int attackNum, int defenseNum, int trophyNum, bool doesBelongToUnion, bool doesBelongToSameUnion, bool isSelf = false)
		{
			this.playerId = playerId;
			this.unionId = unionId;
			this.rankNum = rankNum;
			this.differenceNum = differenceNum;
			this.isNewRankIn = isNewRankIn;

			this.playerName = playerName;
			this.flagName = flagName;
			this.unionName = unionName;

			this.attackNum = attackNum;
			this.defenseNum = defenseNum;
			this.trophyNum = trophyNum;

			this.doesBelongToUnion = doesBelongToUnion;
			this.doesBelongToSameUnion = doesBelongToSameUnion;
			this.isSelf = isSelf;

            // Prev, Next and Y are the only mutable parts of a row. Nothing here keeps Prev and
            // Next consistent with each other, so whoever links rows must set both sides.
            this.Prev = null;
            this.Next = null;
            this.Y = 0;
		}

		public ulong PlayerId
		{
			get { return this.playerId; }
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

		public bool IsNewRankIn
		{
			get { return this.isNewRankIn; }
		}

		public string PlayerName
		{
			get { return this.playerName; }
		}

		public string FlagName
		{
			get { return this.flagName; }
		}

		public string UnionName
		{
			get { return this.unionName; }
		}
		

		public int AttackNum
		{
			get { return this.attackNum; }
		}
		

		public int DefenseNum
		{
			get { return this.defenseNum; }
		}

		public int TrophyNum
		{
			get { return this.trophyNum; }
		}

		public bool DoesBelongToUnion
		{
			get { return this.doesBelongToUnion; }
		}

		public bool DoesBelongToSameUnion
		{
			get { return this.doesBelongToSameUnion; }
		}

		public bool IsSelf
		{
			get { return this.isSelf; }
		}

        public RankData Prev { get; set; }
		public RankData Next { get; set; }
		/// <summary>
		/// Y is a float with no unit or range checks; the constructor starts it at 0.
		/// </summary>
		public float Y { get; set; }
	}
	#endregion

	#region ランキング内順位登録用クラス
	/// <summary>
	/// Carries a ranking page together with its counts and flags about the player's own row. All
	/// properties have setters, so one instance can be updated in place.
	/// </summary>
	public class RankRefreshData
	{
        private ListEx<RankData> rankDataArr;           // ランキングデータの配列
        private int numAllRankin;           // 全ランキングインしている人数
        private int numNowRank;             // 現在のランキング上位人数
        private bool isSelfRankin;          // 自分がランキング内に存在するか
        private bool isShowSelfRank;        // 自分の順位を表示するボタンを出すか
        /// <summary>
        /// The default of 0 looks the same as a real first position, so read it together with
        /// IsSelfRankin and IsShowSelfRank.
        /// </summary>
        private int selfRankArrNum;         // 自分が表示しているランキングの配列上の順位
		
		/// <summary>
		/// isShowSelfRank and selfRankArrNum are optional and default to false and 0.
		/// </summary>
		public RankRefreshData( ListEx<RankData> rankDataArr, int numAllRankin, int numNowRank, bool isSelfRankin, bool isShowSelfRank = false, int selfRankArrNum = 0)
		{
			this.rankDataArr = rankDataArr;
			this.numAllRankin = numAllRankin;
			this.numNowRank = numNowRank;
			this.isSelfRankin = isSelfRankin;

			this.isShowSelfRank = isShowSelfRank;
			this.selfRankArrNum = selfRankArrNum;
		}

		public ListEx<RankData> RankDataArr
		{
			get { return this.rankDataArr; }
			set { this.rankDataArr = value; }
		}

		public int NumAllRankin
		{
			get { return this.numAllRankin; }
			set { this.numAllRankin = value; }
		}

		public int NumNowRank
		{
			get { return this.numNowRank; }
			set { this.numNowRank = value; }
		}
		
		public bool IsSelfRankin
		{
			get { return this.isSelfRankin; }
			set { this.isSelfRankin = value; }
		}

		public bool IsShowSelfRank
		{
			get { return this.isShowSelfRank; }
			set { this.isShowSelfRank = value; }
		}

		public int SelfRankArrNum
		{
			get { return this.selfRankArrNum; }
			set { this.selfRankArrNum = value; }
		}
	}
	#endregion
}
