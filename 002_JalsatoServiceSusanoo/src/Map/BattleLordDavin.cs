/*
 * Davin's active skill is an arrow-rain effect built at spawn, registered with the map engine and
 * fired from the character's skill-action callback. Its epilogue adds an end effect before the
 * shared base epilogue.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「ダヴィン」(アサシン)
    /// </summary>
    public class BattleLordDavin : BattleLord
    {
        /// <summary>
        /// アクティブスキルの矢の雨
        /// </summary>
        private DavinArrowRain arrowRain;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordDavin() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            // The arrow rain is parented to the map root object, not the character, and receives
            // the shared skillEffectPlayer, which Scramble has to have created already.
            arrowRain = Factory<DavinArrowRain>.Create("DAVIN_ARROW_RAIN", MapRootObject.Instance.gameObject);
            arrowRain.Init(fieldObjectName, character.gameObject, obj.id, coefficientOfPriority, skillEffectPlayer);
            mapEngine.AddManageEffect(arrowRain);

            // Hooked to the skill-action callback, so the rain plays each time the character
            // reaches its action phase.
            character.SetSkillActionFunc(SkillActionHandler);
        }

        /// <summary>
        /// アクティブスキルのアクション開始
        /// </summary>
        private void SkillActionHandler()
        {
            arrowRain.Play();
        }

        /// <summary>
        /// アクティブスキルのエピローグ処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void SkillEpilogue(ref MapObject obj)
        {
            // The Davin end effect plays first. The base epilogue then cancels any attack motion
            // and finishes the skill.
            skillEffectPlayer.PlaySkillEndDavin();
            base.SkillEpilogue(ref obj);
        }
    }
}
