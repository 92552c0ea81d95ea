/*
 * A read-only snapshot of a stage's lobby information, set once in the constructor and exposed
 * through getters. Lobby._initStageAndChat passes every field, in constructor order, to
 * StageInfoLobby.init. Adding or reordering a field therefore means changing the constructor, its
 * getter and that call together.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//ステージデータクラス
	//--------------------------------------------------
	public class LobbyStage
	{
		//==================================================
		//変数
		//==================================================
		//ステージ名
		string stageName;
		//ダークロードかどうか
		bool isDarkLord;
		//ダメージ
		int damageNum;
		int damageLv;
		//マテリア、オーブ
		int materiaNum;
		int orbNum;
		//ルーン
		int numGetRune;
		int numAllRune;
		//クリア状態
		bool isClear;
		//ダークロード
		string darkLordName;
		int darkLordNowHP;
		int darkLordMaxHP;

		//==================================================
		//Getter
		//==================================================
		public string StageName
		{
			get { return this.stageName; }
		}

		public bool IsDarkLord
		{
			get { return this.isDarkLord; }
		}

		public int DamageNum
		{
			get { return this.damageNum; }
		}

		public int DamageLv
		{
			get { return this.damageLv; }
		}

		public int MateriaNum
		{
			get { return this.materiaNum; }
		}

		public int OrbNum
		{
			get { return this.orbNum; }
		}

		public int NumGetRune
		{
			get { return this.numGetRune; }
		}

		public int NumAllRune
		{
			get { return this.numAllRune; }
		}

		public bool IsClear
		{
			get { return this.isClear; }
		}

		public string DarkLordName
		{
			get { return this.darkLordName; }
		}

		public int DarkLordNowHP
		{
			get { return this.darkLordNowHP; }
		}

		public int DarkLordMaxHP
		{
			get { return this.darkLordMaxHP; }
		}

		//==================================================
		//コンストラクタ
		//==================================================
		public LobbyStage(string stageName, bool isDarkLord, int damageNum, int damageLv, int materiaNum, int orbNum, int numGetRune, int numAllRune, bool isClear, string darkLordName, int darkLordNowHP, int darkLordMaxHP)
		{
			// Parameters are stored one-to-one, in the same order as the arguments Lobby later
			// passes to StageInfoLobby.init.
			this.stageName = stageName;
			this.isDarkLord = isDarkLord;
			this.damageNum = damageNum;
			this.damageLv = damageLv;
			this.materiaNum = materiaNum;
			this.orbNum = orbNum;
			this.numGetRune = numGetRune;
			this.numAllRune = numAllRune;
			this.isClear = isClear;
			this.darkLordName = darkLordName;
			this.darkLordNowHP = darkLordNowHP;
			this.darkLordMaxHP = darkLordMaxHP;
		}
	}
}
