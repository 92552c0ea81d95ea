/*
 * Holds per-level combat stats for military field objects, one row per field object level id, and
 * provides static getters that turn a level id into a single stat. Each getter fetches the row
 * with Get. On a null row it logs an error through ErrorEngine and returns 0, so a caller gets the
 * same 0 for a missing row as for a stat stored as 0. The ammo getter first resolves the level's
 * field object through MasterFieldObjectLevel and accepts only the rapid ray.
 */
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
/// <summary>
/// マスタデータの種類とそれぞれのマスタデータを扱うクラスの定義
/// マスタデータ作成時はbeingにBEのスプレッドシートから取得したデータを入れて
/// GenerateMaster.exeを起動してAsset/SusarioEngine/MasterData下に生成されたソース
/// を使ってマスタの足りないデータを別々生成してください。
/// </summary>
/// <example>
/// マスターデータの使い方
/// MasterElement data を取得：MasterElement.Get(primary_index);
/// 全てのデータを取得：MasterElement.All;
/// 検索条件に有ったデータを取得：MasterElement.Find( ... Linq条件 ... )
/// また、where以下の条件にはLinqが使用できます。
/// <example>
// *** auto generated from ../Master/data/04_FieldObject/FieldMilitaryLevel.csv ***
public class MasterFieldMilitaryLevel : MasterBase<uint, MasterFieldMilitaryLevel, MasterFieldMilitaryLevel.Element>
{
    /// <summary>
    /// One row of the level table. The setters are protected, so code outside Element and its
    /// subclasses can only read these values.
    /// </summary>
    public class Element
    {
        /// <summary>
        /// MasterFieldObjectLevelのMasterFieldObjectLevelIdに依存
        /// </summary>
        public uint MasterFieldObjectLevelId { get; protected set; }
        /// <summary>
        /// 攻撃力
        /// </summary>
        public ushort AttackPoint { get; protected set; }
        /// <summary>
        /// 最小射程範囲
        /// </summary>
        public ushort MinimumAttackRange { get; protected set; }
        /// <summary>
        /// 射程範囲
        /// </summary>
        public ushort AttackRange { get; protected set; }
        /// <summary>
        /// 攻撃範囲
        /// </summary>
        public ushort AttackArea { get; protected set; }
        /// <summary>
        /// 攻撃速度
        /// </summary>
        public ushort AttackSpeed { get; protected set; }
        /// <summary>
        /// 移動速度
        /// </summary>
        public ushort MoveSpeed { get; protected set; }
    }
    
    /// <summary>
    /// 	get攻撃力
    /// </summary>
    public static ushort GetAttackPointByFieldObjectLevelId(uint fieldObjectLevelId)
    {
    	// The argument goes to Get as the row key, so passing a field object id instead of a level
    	// id by mistake finds no row and ends in the 0 branch.
    	Element data = Get(fieldObjectLevelId);
    	if (data == null)
    	{
    		ErrorEngine.LogError("Data Not Found: field_object_level_Id: " + fieldObjectLevelId);
    		// Zero is the fallback for every getter in this class, and none of them throws on
    		// missing data.
    		return 0;
    	}
    	return data.AttackPoint;
    }

    /// <summary>
    /// 	get最低射程範囲
    /// </summary>
    public static ushort GetMinimumAttackRangeByFieldObjectLevelId(uint fieldObjectLevelId)
    {
    	Element data = Get(fieldObjectLevelId);
    	if (data == null)
    	{
    		ErrorEngine.LogError("Data Not Found: field_object_level_Id: " + fieldObjectLevelId);
    		return 0;
    	}
    	return data.MinimumAttackRange;
    }

    /// <summary>
    /// 	get射程範囲
    /// </summary>
    public static ushort GetAttackRangeByFieldObjectLevelId(uint fieldObjectLevelId)
    {
    	Element data = Get(fieldObjectLevelId);
    	if (data == null)
    	{
    		ErrorEngine.LogError("Data Not Found: field_object_level_Id: " + fieldObjectLevelId);
    		return 0;
    	}
    	return data.AttackRange;
    }

    /// <summary>
    /// 	get移動速度
    /// </summary>
    public static ushort GetMoveSpeedByFieldObjectLevelId(uint fieldObjectLevelId)
    {
    	Element data = Get(fieldObjectLevelId);
    	if (data == null)
    	{
    		ErrorEngine.LogError("Data Not Found: field_object_level_Id: " + fieldObjectLevelId);
    		return 0;
    	}
    	return data.MoveSpeed;
    }

	/// <summary>
    /// 速射砲の弾数を取得する
    /// </summary>
    public static ushort GetAmmoByFieldObjectLevelId(uint fieldObjectLevelId)
	{
        // This guard runs before the row lookup. Any level whose field object id is not
        // ID_RAPID_RAY logs an error and yields 0, even when a row exists for that level id.
        if (MasterFieldObjectLevel.GetFieldObjectIdById(fieldObjectLevelId) != MasterFieldObject.ID_RAPID_RAY)
        {
            ErrorEngine.LogError("Try getting ammo not for rapidray: field_object_level_Id: " + fieldObjectLevelId);
            return 0;
        }
		Element data = Get(fieldObjectLevelId);
		if (data == null)
		{
			ErrorEngine.LogError("Data Not Found: field_object_level_Id: " + fieldObjectLevelId);
			return 0;
		}
		return data.MoveSpeed;
	}

}
}
