/*
 * A read-only record of one soldier entry (name, level and number used), fixed at construction.
 * Lobby.showSoldierDetail passes three lists of these, for lords, soldiers and union, on to the
 * soldier-detail panel.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//兵力情報データクラス
	//--------------------------------------------------
	public class LobbySoldierData
	{
		//==================================================
		//変数
		//==================================================
		string name;
		int lvNum;
		int useNum;

		//==================================================
		//Getter
		//==================================================
		public string Name
		{
			get { return this.name; }
		}

		public int LvNum
		{
			get { return this.lvNum; }
		}

		public int UseNum
		{
			get { return this.useNum; }
		}

		//==================================================
		//コンストラクタ
		//==================================================
		public LobbySoldierData(string name, int lvNum, int useNum)
		{
			this.name = name;
			this.lvNum = lvNum;
			this.useNum = useNum;
		}
	}
}
