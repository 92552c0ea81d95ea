/*
 * Ford's active skill is a barrier attached to the character. A demo callback plays the demo
 * effect, the barrier is raised after the skill epilogue and ended on death, and Destroy
 * unregisters it from the engine.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「フォード」(ファイター)
    /// </summary>
    public class BattleLordFord : BattleLord
    {
        /// <summary>
        /// アクティブスキルのバリア
        /// </summary>
        private FordBarrier barrier;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordFord() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            // The demo callback only plays the effect. The barrier itself is raised later, in
            // SkillEpilogue.
            character.SetSkillDemoFunc(SkillDemoHandler);

            // The barrier is parented to the character's GameObject, so it follows the lord, and
            // it is registered with the engine as a managed effect.
            barrier = Factory<FordBarrier>.Create("BARRIER", character.gameObject);
            barrier.Init(fieldObjectName, obj.id, coefficientOfPriority, skillEffectPlayer);
            mapEngine.AddManageEffect(barrier);
        }

        /// <summary>
        /// スキルデモ開始処理
        /// </summary>
        private void SkillDemoHandler()
        {
            skillEffectPlayer.PlayDemoFord();
        }

        /// <summary>
        /// 死亡処理
        /// </summary>
        protected override void Dead()
        {
            // Replaces the base death without calling it: it plays the character's death and
            // common effect directly, then ends the barrier.
            character.Dead();
            battleCommonEffectPlayer.PlayDead(isSuicide);
            barrier.PlayEnd();
        }

        /// <summary>
        /// アクティブスキルのエピローグ処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void SkillEpilogue(ref MapObject obj)
        {
            // The barrier starts only after the base epilogue has completed.
            base.SkillEpilogue(ref obj);
            barrier.Play();
        }

        /// <summary>
        /// マップの破棄処理
        /// </summary>
        public override void Destroy()
        {
            // Cleanup runs only when both the engine and the barrier exist. Nulling the barrier
            // makes a repeated Destroy skip this block, and base.Destroy then releases
            // skillEffectPlayer.
            if (mapEngine != null && barrier != null)
            {
                mapEngine.RemoveManageEffect(barrier);
                barrier.Destroy();
                barrier = null;
            }

            base.Destroy();
        }
    }
}
