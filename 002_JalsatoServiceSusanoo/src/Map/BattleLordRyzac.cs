/*
 * Ryzac's active skill plays a demo effect sized by the skill radius, and shakes the camera at the
 * start of the epilogue.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「ライザック」(ペインター)
    /// </summary>
    public class BattleLordRyzac : BattleLord
    {
        /// <summary>
        /// アクティブスキル時のカメラの揺れの強さ
        /// </summary>
        private const int SHAKE_INTENSITY_RYZAC_ACTIVE = 5;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordRyzac() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            character.SetSkillDemoFunc(SkillDemoHandler);
        }

        /// <summary>
        /// スキルデモ開始処理
        /// </summary>
        private void SkillDemoHandler()
        {
            // The radius comes from the activeSkillStatus loaded in InitActiveSkillCommon2.
            skillEffectPlayer.PlayDemoRyzac(activeSkillStatus.radius);
        }

        /// <summary>
        /// スキルのエピローグ処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void SkillEpilogue(ref MapObject obj)
        {
            // The shake starts before the base epilogue cancels attack motion and ends the skill.
            // It uses intensity 5 with false.
            MapCamera.Instance.StartShake(SHAKE_INTENSITY_RYZAC_ACTIVE, false);
            base.SkillEpilogue(ref obj);
        }
    }
}
