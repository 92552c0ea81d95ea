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
// *** auto generated from ../Master/data/04_FieldObject/FieldLordSkillTierUnlock.csv ***
public class MasterFieldLordSkillTierUnlock : MasterBase<uint, MasterFieldLordSkillTierUnlock, MasterFieldLordSkillTierUnlock.Element>
{
    /// <summary>
    /// One unlock condition for a lord skill tier. RequirementType decides how RequirementId and
    /// RequirementLevel are read, so changing the type of a row means reinterpreting both.
    /// RequirementNum stays 1 for field-object conditions and counts the required skills for skill
    /// conditions.
    /// </summary>
    public class Element
    {
        public uint Id { get; protected set; }
        /// <summary>
        /// FieldObjectId
        /// </summary>
        public uint FieldObjectId { get; protected set; }
        /// <summary>
        /// どの段階のロードスキルを解放するか
        /// </summary>
        public byte TierLevel { get; protected set; }
        /// <summary>
        /// 条件の種類 1=fieldObject 2=skill
        /// </summary>
        public byte RequirementType { get; protected set; }
        /// <summary>
        /// 条件ID 1=RequirementType:1 master field object id RequirementType:2 master skill id
        /// </summary>
        public uint RequirementId { get; protected set; }
        /// <summary>
        /// 条件：ロードの場合=ロードレベル; スキルの場合：スキルレベル
        /// </summary>
        public byte RequirementLevel { get; protected set; }
        /// <summary>
        /// 条件の数 1=RequirementType:1 個数は必ず1に設定します。 RequirementType:2 開放に必要なスキルの数
        /// </summary>
        public uint RequirementNum { get; protected set; }
    }
    public MasterFieldLordSkillTierUnlock() {}
}
}
