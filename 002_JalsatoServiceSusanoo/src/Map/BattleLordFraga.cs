/*
 * Fraga combines an active skill made of demo callbacks with a passive cold area that runs from
 * spawn until death. The active skill plays a demo effect and then a frozen effect sized by the
 * skill radius, with camera shake. The area is parented to the character, started and registered
 * in InitPassiveSkill, stopped on death and unregistered on Destroy.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「フラガ」(ソーサラー)
    /// </summary>
    public class BattleLordFraga : BattleLord
    {
        /// <summary>
        /// アクティブスキル時のカメラの揺れの強さ
        /// </summary>
        private const int SHAKE_INTENSITY_FRAGA_ACTIVE = 5;

        /// <summary>
        /// パッシブスキルの冷気エリア
        /// </summary>
        private FragaArea fragaArea;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordFraga() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            // Two callbacks are set. The start plays the demo and the end plays the freeze and
            // shake.
            character.SetSkillDemoFunc(SkillDemoHandler);
            character.SetSkillDemoEndFunc(SkillDemoEndHandler);
        }

        /// <summary>
        /// スキルデモ開始処理
        /// </summary>
        private void SkillDemoHandler()
        {
            // The radius comes from the activeSkillStatus that InitActiveSkillCommon2 loaded
            // before this hook was registered.
            skillEffectPlayer.PlayDemoFraga(activeSkillStatus.radius);
        }

        /// <summary>
        /// スキルデモ終了処理
        /// </summary>
        private void SkillDemoEndHandler()
        {
            // The frozen effect uses the same radius as the demo. The shake uses intensity 5 and
            // passes true, where Kyzer and Ryzac pass false.
            skillEffectPlayer.PlayFragaFrozen(activeSkillStatus.radius);
            MapCamera.Instance.StartShake(SHAKE_INTENSITY_FRAGA_ACTIVE, true);
        }

        /// <summary>
        /// パッシブスキルの初期化
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitPassiveSkill(ref MapObject obj)
        {
            // Unlike the active skill, the area starts playing at once during Init and keeps
            // running. It is parented to the character so it moves with the lord.
            fragaArea = Factory<FragaArea>.Create("FRAGA_AREA", character.gameObject);
            fragaArea.Init(fieldObjectName, coefficientOfPriority, skillEffectPlayer, ref obj);
            fragaArea.Play();
            mapEngine.AddManageEffect(fragaArea);
        }

        /// <summary>
        /// 死亡処理
        /// </summary>
        protected override void Dead()
        {
            // The area is stopped before the base death runs, which cancels the attack motion and
            // plays the death effects.
            fragaArea.Stop();
            base.Dead();
        }

        /// <summary>
        /// マップの破棄処理
        /// </summary>
        public override void Destroy()
        {
            // Cleanup runs only when both the engine and the area exist. Nulling the area guards
            // against a repeated Destroy, and base.Destroy runs last.
            if (mapEngine != null && fragaArea != null)
            {
                mapEngine.RemoveManageEffect(fragaArea);
                fragaArea.Destroy();
                fragaArea = null;
            }

            base.Destroy();
        }
    }
}
