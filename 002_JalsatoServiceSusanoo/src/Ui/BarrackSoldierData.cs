namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 生産できる兵士のデータ
	/// </summary>
	public class BarrackSoldierData
	{
		/// <summary>
		/// 名前
		/// </summary>
		public string name;

		/// <summary>
		/// コストとなる数値
		/// </summary>
		public int numPrice;
		
		/// <summary>
		/// コスト　通貨か道具か
		/// </summary>
		public string typePrice;
		
		/// <summary>
		/// 生産できる数
		/// </summary>
		public int numMake;
		
		/// <summary>
		/// レベル
		/// </summary>
		public int numLv;
		
		/// <summary>
		/// 必要兵士レベル
		/// </summary>
		public int requiredLevel;

		/// <summary>
		/// 兵士の生産に必要なマテリアが足りているか
		/// </summary>
		public bool hasEnoughMateria;

		/// <summary>
		/// 兵士が開放済みか
		/// </summary>
		public bool isUnLock;
		
		/// <summary>
		/// 最大所持数に達しているかどうか
		/// </summary>
		public bool isOverCapacity;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="name">名前</param>
		/// <param name="numPrice">コスト</param>
		/// <param name="typePrice">コストの通貨か道具か</param>
		/// <param name="numMake">生産できる数</param>
		/// <param name="numLv">レベル</param>
		/// <param name="requiredLevel">必要兵士レベル</param>
		/// <param name="isUnLock">開放済みかどうか</param>
		public BarrackSoldierData(string name, int numPrice, string typePrice, int numMake, int numLv, int requiredLevel, bool hasEnoughMateria, bool isUnLock, bool isOverCapacity)
		{
			// Copies each argument unchanged, with no checks. Callers supply the price, counts and
			// levels already worked out. The three flags are stored separately, so a view can tell
			// locked, short of materia and over capacity apart.
			this.name = name;
			this.numPrice = numPrice;
			this.typePrice = typePrice;
			this.numMake = numMake;
			this.numLv = numLv;
			this.requiredLevel = requiredLevel;
			this.hasEnoughMateria = hasEnoughMateria;
			this.isUnLock = isUnLock;
			this.isOverCapacity = isOverCapacity;
		}
	}
}
