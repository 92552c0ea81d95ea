/*
 * Kyzer's active skill is made of callbacks: a demo effect, then an action effect sized by the
 * skill radius with a camera shake. A Kyzer end effect plays before the shared epilogue.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「カイザー」(ウォーリアー)
    /// </summary>
    public class BattleLordKyzer : BattleLord
    {
        /// <summary>
        /// アクティブスキル時のカメラの揺れの強さ
        /// </summary>
        private const int SHAKE_INTENSITY_KYZNER_ACTIVE = 5;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordKyzer() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            // Both callbacks are set here. They read skillEffectPlayer and activeSkillStatus when
            // they fire, not now.
            character.SetSkillDemoFunc(SkillDemoHandler);
            character.SetSkillActionFunc(SkillActionHandler);
        }

        /// <summary>
        /// スキルデモ開始処理
        /// </summary>
        private void SkillDemoHandler()
        {
            skillEffectPlayer.PlayDemoKyzer();
        }

        /// <summary>
        /// アクティブスキル発動開始処理
        /// </summary>
        private void SkillActionHandler()
        {
            // The effect size comes from the radius loaded in InitActiveSkillCommon2. The shake
            // uses intensity 5 with false as the second argument.
            skillEffectPlayer.PlayActionKyzer(activeSkillStatus.radius);
            MapCamera.Instance.StartShake(SHAKE_INTENSITY_KYZNER_ACTIVE, false);
        }

        /// <summary>
        /// アクティブスキルのエピローグ処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void SkillEpilogue(ref MapObject obj)
        {
            // The end effect plays before the base epilogue cancels attack motion and ends the
            // skill.
            skillEffectPlayer.PlaySkillEndKyzer();
            base.SkillEpilogue(ref obj);
        }
    }
}
