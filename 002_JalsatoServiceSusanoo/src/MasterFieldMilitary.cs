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
// *** auto generated from ../Master/data/04_FieldObject/FieldMilitary.csv ***
public class MasterFieldMilitary : MasterBase<uint, MasterFieldMilitary, MasterFieldMilitary.Element>
{
    /// <summary>
    /// Combat settings for one field object, linked through MasterFieldObjectId.
    /// MasterFieldMilitaryProjectileId refers to a MasterFieldMilitaryProjectile row. Only 1 and 2
    /// are listed for PriorityTarget, so any other value has no documented meaning.
    /// </summary>
    public class Element
    {
        /// <summary>
        /// フィールドオブジェクトマスタの主キー
        /// </summary>
        public uint MasterFieldObjectId { get; protected set; }
        /// <summary>
        /// どの対象を最初に攻撃するか
        /// 1 = 単一
        /// 2 =広範囲
        /// </summary>
        public byte PriorityTarget { get; protected set; }
        /// <summary>
        /// 撃墜弾マスタの主キー
        /// </summary>
        public uint MasterFieldMilitaryProjectileId { get; protected set; }
        /// <summary>
        /// 攻撃対象
        /// </summary>
        public byte AttackTarget { get; protected set; }
        /// <summary>
        /// 索敵範囲
        /// </summary>
        public ushort SearchRange { get; protected set; }
        /// <summary>
        /// 攻撃準備時間
        /// </summary>
        public byte AttackPreparation { get; protected set; }
        /// <summary>
        /// 攻撃モーション
        /// </summary>
        public byte AttackAnimation { get; protected set; }
        /// <summary>
        /// 攻撃アクション
        /// </summary>
        public byte AttackAction { get; protected set; }
        /// <summary>
        /// 進行度の重み
        /// </summary>
        public ushort FenceWeight { get; protected set; }
    }
}
}
