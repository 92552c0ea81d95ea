/*
 * Nelfy's active skill is a meteor-and-fire effect built at spawn and parented to the map root.
 * The character's demo callback plays the demo effect, and its meteor callback plays the meteor.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「ネルフィ」(ネクロマンサー)
    /// </summary>
    public class BattleLordNelfy : BattleLord
    {
        /// <summary>
        /// アクティブスキルの炎球
        /// </summary>
        private NelfyMeteorAndFire activeSkill;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordNelfy() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            // Parented to the map root, not the character, and registered with the engine. It
            // receives the skillEffectPlayer created in Scramble.
            activeSkill = Factory<NelfyMeteorAndFire>.Create("NELFY_ACTIVE_SKILL", MapRootObject.Instance.gameObject);
            activeSkill.Init(fieldObjectName, obj.id, coefficientOfPriority, skillEffectPlayer);
            mapEngine.AddManageEffect(activeSkill);

            character.SetSkillDemoFunc(SkillDemoHandler);
            // Uses a meteor-specific callback instead of the skill-action callback that the other
            // lords use.
            character.SetSkillMeteorFunc(SkillMeteor);
        }

        /// <summary>
        /// スキルデモ開始
        /// </summary>
        private void SkillDemoHandler()
        {
            skillEffectPlayer.PlayDemoNelfy();
        }

        /// <summary>
        /// アクティブスキルのエフェクト再生
        /// </summary>
        private void SkillMeteor()
        {
            activeSkill.PlayMeteor();
        }
    }
}
