namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 生産中データの数値
	/// </summary>
	public class BarrackSoldierMakeData
	{
		/// <summary>
		/// FieldObjectId
		/// </summary>
		public uint fieldObjectId;
		
		/// <summary>
		/// 名前
		/// </summary>
		public string name;
		
		/// <summary>
		/// 作成数
		/// </summary>
		public int numMake;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="fieldObjectId">FieldObjectId</param>
		/// <param name="name"> 名前</param>
		/// <param name="numMake">作成数</param>
		public BarrackSoldierMakeData(uint fieldObjectId, string name, int numMake)
		{
			this.fieldObjectId= fieldObjectId;
			this.name = name;
			this.numMake = numMake;
		}
		
		/// <summary>
		/// リスト内の値を取得します
		/// </summary>
		/// <param name="list">リスト</param>
		public static int GetValue(ListEx<BarrackSoldierMakeData> list)
		{
			// Sums the master Value times numMake over the list, e.g. 5×3 plus 10×2 gives 35. An
			// empty list gives 0. Each fieldObjectId is looked up in MasterFieldObject.
			int value = 0;
			foreach (BarrackSoldierMakeData data in list)
			{
				MasterFieldObject.Element mf = MasterFieldObject.Get (data.fieldObjectId);
				value += mf.Value * data.numMake;
			}
			
			return value;
		}
	}
}
