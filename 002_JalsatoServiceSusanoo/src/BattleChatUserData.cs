/// <summary>
/// Read-only snapshot of one battle participant given to the chat views: player id, display name,
/// icon name and trophy count, all fixed at construction.
/// </summary>
public class BattleChatUserData
{
	private string userName;
	private string userIconName;
	private int trophyNum;

	public BattleChatUserData(ulong playerId, string userName, string userIconName, int trophyNum)
	{
		this.PlayerId       = playerId;
		this.userName       = userName;
		this.userIconName   = userIconName;
		this.trophyNum      = trophyNum;
	}

	public string UserName
	{
		get { return userName; }
	}

	public string UserIconName
	{
		get { return userIconName; }
	}

	public int TrophyNum
	{
		get { return trophyNum; }
	}

	/// <summary>
	/// PlayerId is the key that the Surrender methods of the chat views match against.
	/// </summary>
	public ulong PlayerId
	{
		get; private set;
	}
}
