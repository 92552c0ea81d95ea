using System;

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
// *** auto generated from ../Master/data/04_FieldObject/FieldMilitaryProjectile.csv ***
public class MasterFieldMilitaryProjectile
    : MasterBase<uint, MasterFieldMilitaryProjectile, MasterFieldMilitaryProjectile.Element>
{
    /// <summary>
    /// Projectile settings used by MasterFieldMilitary. OrbitType starts at 0, unlike the 1-based
    /// codes in the other tables. Speed is a ushort, so its range is 0 to 65535.
    /// </summary>
    public class Element
    {
        public uint Id { get; protected set; }
        /// <summary>
        /// 0=Single
        /// 1=Multiple
        /// </summary>
        public byte OrbitType { get; protected set; }
        /// <summary>
        /// 速度
        /// </summary>
        public ushort Speed { get; protected set; }
    }
}
}
