/*
 * A read-only description of one lobby player, fixed at construction. Lobby.init passes lists of
 * these to the player view, and addUser, updateUser and addBlankUser pass single entries.
 * removeUser, setReady and setUnReady identify a player by playerId alone. Because isReady cannot
 * change on an existing object, readiness changes arrive through setReady and setUnReady.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//ユーザーデータクラス
	//--------------------------------------------------
	public class LobbyUserData
	{
		//==================================================
		//変数
		//==================================================
		//ユーザーID
		ulong playerId;
		//名前
		string userName;
		//本人かどうか
		bool isSelf;
		//準備状態かどうか
		bool isReady;
		//リーグ
		string leagueName;
		//グループ
		int lordNum;
		int soldierNum;
		int trophyNum;

		//==================================================
		//Getter
		//==================================================
		public ulong PlayerId
		{
			get { return this.playerId; }
		}

		public string UserName
		{
			get { return this.userName; }
		}

		public bool IsSelf
		{
			get { return this.isSelf; }
		}

		public bool IsReady
		{
			get { return this.isReady; }
		}

		public string LeagueName
		{
			get { return this.leagueName; }
		}

		public int LordNum
		{
			get { return this.lordNum; }
		}

		public int SoldierNum
		{
			get { return this.soldierNum; }
		}

		public int TrophyNum
		{
			get { return this.trophyNum; }
		}

		//==================================================
		//コンストラクタ
		//==================================================
		public LobbyUserData(ulong playerId, string userName, bool isSelf, bool isReady, string leagueName, int lordNum, int soldierNum, int trophyNum)
		{
			// playerId is the key that the Lobby's later per-player calls use.
			this.playerId = playerId;
			this.userName = userName;
			this.isSelf = isSelf;
			this.isReady = isReady;
			this.leagueName = leagueName;
			this.lordNum = lordNum;
			this.soldierNum = soldierNum;
			this.trophyNum = trophyNum;
		}
	}
}
