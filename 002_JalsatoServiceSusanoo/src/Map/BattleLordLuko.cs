/*
 * Luko's active skill only registers a demo callback that plays Luko's demo effect through the
 * shared effect player.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「ルッコ」(クレリック)
    /// </summary>
    public class BattleLordLuko : BattleLord
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordLuko() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            // No effect object is created, so there is nothing to clean up on Destroy.
            character.SetSkillDemoFunc(SkillDemoHandler);
        }

        /// <summary>
        /// スキルデモ開始処理
        /// </summary>
        private void SkillDemoHandler()
        {
            skillEffectPlayer.PlayDemoLuko();
        }
    }
}
