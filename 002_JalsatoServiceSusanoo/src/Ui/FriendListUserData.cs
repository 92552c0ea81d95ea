namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//フレンドリストのユーザーデータクラス
	//--------------------------------------------------
	public class FriendListUserData
	{
		ulong playerId;
		int id;
		string iconUser;
		string iconLeague;
		string iconFlag;
		string userName;
		string unionName;
		ulong unionId;
		int trophyNum;
		bool enabled;
		bool isNew;

		public ulong PlayerId { get { return this.playerId; } }

		/// <summary>
		/// Position in the server's list; also the key of the row's profile picture.
		/// </summary>
		public int Id { get { return this.id; } }

		/// <summary>
		/// URL of the profile picture (empty when there is none).
		/// </summary>
		public string IconUser { get { return this.iconUser; } }

		public string IconLeague { get { return this.iconLeague; } }

		/// <summary>
		/// Null when the friend has no union flag.
		/// </summary>
		public string IconFlag { get { return this.iconFlag; } }

		public string UserName { get { return this.userName; } }
		public string UnionName { get { return this.unionName; } }
		public ulong UnionId { get { return this.unionId; } }
		public int TrophyNum { get { return this.trophyNum; } }

		/// <summary>
		/// False for a friend who cannot be invited to the lobby.
		/// </summary>
		public bool Enabled { get { return this.enabled; } }

		public bool IsNew { get { return this.isNew; } }

		public FriendListUserData(ulong playerId, int id, string iconUser, string iconLeague, string iconFlag, string userName, string unionName, ulong unionId, int trophyNum, bool enabled, bool isNew)
		{
			this.playerId = playerId;
			this.id = id;
			this.iconUser = iconUser;
			this.iconLeague = iconLeague;
			this.iconFlag = iconFlag;
			this.userName = userName;
			this.unionName = unionName;
			this.unionId = unionId;
			this.trophyNum = trophyNum;
			this.enabled = enabled;
			this.isNew = isNew;
		}
	}
}
