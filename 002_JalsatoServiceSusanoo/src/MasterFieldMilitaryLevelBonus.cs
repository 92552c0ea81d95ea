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
// *** auto generated from ../Master/data/04_FieldObject/FieldMilitaryLevelBonus.csv ***
public class MasterFieldMilitaryLevelBonus : MasterBase<uint, MasterFieldMilitaryLevelBonus, MasterFieldMilitaryLevelBonus.Element>
{
    /// <summary>
    /// Bonus is a ushort, so a row can only add to a stat and never reduce it. BonusTarget picks
    /// the stat from codes 1 to 7.
    /// </summary>
    public class Element
    {
        public uint Id { get; protected set; }
        /// <summary>
        /// number
        /// </summary>
        public uint MasterFieldObjectLevelId { get; protected set; }
        /// <summary>
        /// ボーナス対象
        /// 1=Attack
        /// 2=AttackRate
        /// 3=AttackRange
        /// 4=MoveSpeed
        /// 5=MoveRange
        /// 6=BuildingRoShiFuTsu
        /// 7=FlyingRoShiFuTsu
        /// </summary>
        public byte BonusTarget { get; protected set; }
        /// <summary>
        /// 加えるボーナス
        /// </summary>
        public ushort Bonus { get; protected set; }
    }
}
}
