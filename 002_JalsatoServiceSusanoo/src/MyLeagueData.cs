/// <summary>
/// Two read-only records hold display values: one for the player's own league standing, one for the
/// standing of the player's union. Each constructor copies its arguments into private fields, and
/// getters return them unchanged. Nothing is checked or derived, so nulls, negative counts or
/// mismatched values pass through exactly as given. MyUnionLeagueData replaces the player name with
/// a leader name, and the attack and defense counts with member counts. It also adds two flags for
/// drawing the entry as an upper or lower boundary line.
/// </summary>
public class MyLeagueData
{
	#region 自分のリーグデータ作成用クラス

    private string leagueName;      // リーグ名
    private int rankNum;            // リーグ内の自分の順位
    private int differenceNum;      // 順位の差<xx位前へ>で出す
    private bool isNewRankIn;       // NEW>として出す
    private string playerName;      // 名前
    private string flagName;        // 国旗
    private string unionName;       // 稲妻
    private int attackNum;          // 攻撃ができる回数
    private int defenseNum;         // 防衛ができる回数
    private int trophyNum;          // トロフィーの数
	
    /// <summary>
    /// Stores every argument as is, in the same order as the fields. No field can change
    /// afterwards, so a changed standing needs a new instance.
    /// </summary>
    public MyLeagueData(string leagueName, int rankNum, int differenceNum, bool isNewRankIn, string playerName, string flagName, string unionName, int attackNum, int defenseNum, int trophyNum)
	{
		this.leagueName = leagueName;
		this.rankNum = rankNum;
		this.differenceNum = differenceNum;
		this.isNewRankIn = isNewRankIn;
		this.playerName = playerName;
		this.flagName = flagName;
		this.unionName = unionName;
		this.attackNum = attackNum;
		this.defenseNum = defenseNum;
        this.trophyNum = trophyNum;
	}
	
    //get

	public string LeagueName
	{
		get { return this.leagueName; }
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

	#endregion
}


/// <summary>
/// Same idea as MyLeagueData for the union's entry in a union league. Several getters share their
/// names with MyLeagueData, but they are separate types with no common base.
/// </summary>
public class MyUnionLeagueData
{
	#region 自分のユニオンリーグデータ作成用クラス

    private string leagueName;      // リーグ名
    private int rankNum;            // リーグ内の自分の順位
    private int differenceNum;      // 順位の差<xx位前へ>で出す
    private bool isNewRankIn;       // NEW>として出す
    private string leaderName;      // 名前
    private string flagName;        // 国旗
    private string unionName;       // 稲妻
    /// <summary>
    /// Neither count is checked against the other, so nowMemberNum may exceed maxMemberNum if the
    /// caller passes it that way.
    /// </summary>
    private int nowMemberNum;       // 現在の加入人数
    private int maxMemberNum;       // 加入人数上限
    private int trophyNum;          // トロフィーの数
    private bool isUpLine;          // リーグ内順位の上側ラインとして表示
    private bool isDownLine;        // リーグ内順位の下側ラインとして表示

	
   /// <summary>
   /// Assigns all twelve arguments directly. Unlike RankUnionData, the two line flags come from the
   /// caller here rather than starting as false.
   /// </summary>
   public MyUnionLeagueData(string leagueName, int rankNum, int differenceNum, bool isNewRankIn, string leaderName, string flagName, string unionName, int nowMemberNum, int maxMemberNum, int trophyNum, bool isUpLine, bool isDownLine)
	{
		this.leagueName = leagueName;
		this.rankNum = rankNum;
		this.differenceNum = differenceNum;
		this.isNewRankIn = isNewRankIn;
		this.leaderName = leaderName;
		this.flagName = flagName;
		this.unionName = unionName;
		this.nowMemberNum = nowMemberNum;
		this.maxMemberNum = maxMemberNum;
		this.trophyNum = trophyNum;
		this.isUpLine = isUpLine;
		this.isDownLine = isDownLine;
	}

    //get

	public string LeagueName
	{
		get { return this.leagueName; }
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

	/// <summary>
	/// IsUpLine and IsDownLine are independent flags, so both or neither may be true.
	/// </summary>
	public bool IsUpLine
	{
		get { return this.isUpLine; }
	}

	public bool IsDownLine
	{
		get { return this.isDownLine; }
	}
	#endregion
}
