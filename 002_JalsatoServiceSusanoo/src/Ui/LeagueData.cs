/*
 * One league tier as a read-only record: its id, English and Japanese names, trophy range, orb and
 * materia rewards, and whether the player is in it now. All values are set once in the constructor
 * and read through getters, with no checks or derived values.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	#region リーグデータ作成用クラス
	public class LeagueData
	{
        private uint leagueId;                        // リーグID
        private string leagueName;                    // リーグ名
        private string leagueJName;                   // リーグ日本語名
        /// <summary>
        /// trophyNumMin is not checked against trophyNumMax; both are kept as passed.
        /// </summary>
        private int trophyNumMin;                     // トロフィー数最低値
        private int trophyNumMax;                     // トロフィー数最大値
        private int bonusOrbNum;                      // 報酬：オーブ数
        private int bonusMateriaNum;                  // 報酬：マテリア数
        private bool isSelf;                          // 現在自分が所属しているリーグか否か
        /// <summary>
        /// Stored and returned as given; no code in this type reads it.
        /// </summary>
        private bool isPreSelection3;
        
        /// <summary>
        /// Copies all nine arguments into fields unchanged.
        /// </summary>
        public LeagueData(uint leagueId, string leagueName, string leagueJName, int trophyNumMin, int trophyNumMax, int bonusOrbNum, int bonusMateriaNum, bool isSelf, bool isPreSelection3)
		{

			this.leagueId = leagueId;
			this.leagueName = leagueName;
			this.leagueJName = leagueJName;
			this.trophyNumMin = trophyNumMin;
			this.trophyNumMax = trophyNumMax;
			this.bonusOrbNum = bonusOrbNum;
			this.bonusMateriaNum = bonusMateriaNum;
			this.isSelf = isSelf;
		    this.isPreSelection3 = isPreSelection3;
		}
		
        //get

		public uint LeagueId
		{
			get { return this.leagueId; }
		}

        // リーグ名
		public string LeagueName
		{
			get { return this.leagueName; }
		}

        public string LeagueJName
        {
            get { return this.leagueJName; }
        }

        // 最低値
		public int TrophyNumMin
		{
			get { return this.trophyNumMin; }
		}

        // 最大値
		public int TrophyNumMax
		{
			get { return this.trophyNumMax; }
		}

        // オーブ数
        public int BonusOrbNum
        {
            get { return this.bonusOrbNum; }
        }

        // マテリア数
		public int BonusMateriaNum
		{
			get { return this.bonusMateriaNum; }
		}

        // 現在所属しているか
		public bool IsSelf
		{
			get { return this.isSelf; }
		}

        public bool IsPreSelection3
		{
			get { return this.isPreSelection3; }
		}

	}
	#endregion
}
