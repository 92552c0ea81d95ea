/*
 * Tsubaki replaces the base visibility handling with two passes per Update. The first hides the
 * lord while isHiddenTsubaki is set. The second pulses the alpha up and down while the active
 * skill runs. The fields carry last tick's values, so each change is acted on only at its edges.
 * When the skill ends, an end effect plays and full opacity returns.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using ActiveSkillStatus = Jalsato.Service.Susanoo.SusanooPlugin.ActiveSkillStatus;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 領主「ツバキ」(バーバリアン)
    /// </summary>
    public class BattleLordTsubaki : BattleLord
    {
        /// <summary>
        /// アルファ値変化幅
        /// </summary>
        private const float ALPAH_GRADATION = 0.006f;

        /// <summary>
        /// アルファ値最大値
        /// </summary>
        private const float ALPAH_MAX = 0.6f;

        /// <summary>
        /// アルファ値最小値
        /// </summary>
        private const float ALPAH_MIN = 0f;

        /// <summary>
        /// 前回アクティブスキル発動済みかどうか
        /// </summary>
        private bool isPrevSkillActivate;

        /// <summary>
        /// 前回アルファ値(増加、減少共通)
        /// </summary>
        private float prevAlpha;

        /// <summary>
        /// アルファ値を増やすか減らすかの判定(true=増加)
        /// </summary>
        private bool addAlpah;

        /// <summary>
        /// 前回領主非表示かどうか
        /// </summary>
        private bool prevHideCondition;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleLordTsubaki() : base()
        {
        }

        /// <summary>
        /// アクティブスキルの初期処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void InitActiveSkill(ref MapObject obj)
        {
            // Only a demo callback is set. The pulse is driven from UpdateVisibility, not from a
            // callback.
            character.SetSkillDemoFunc(SkillDemoHandler);
        }

        /// <summary>
        /// スキルデモ開始処理
        /// </summary>
        private void SkillDemoHandler()
        {
            skillEffectPlayer.PlayDemoTsubaki();
        }

        /// <summary>
        /// 表示補助の初期化
        /// </summary>
        protected override void InitVisibility()
        {
            // Overrides the base initialisation: the skill starts inactive, the pulse rises from
            // 0, and the lord is treated as not previously hidden.
            isPrevSkillActivate = false;
            prevAlpha = 0;
            addAlpah = true;
            prevHideCondition = false;
        }

        /// <summary>
        /// 表示状態の更新
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void UpdateVisibility(ref MapObject obj)
        {
            // The skill pass runs second, so while the skill is active its alpha replaces the 0
            // set by the hidden pass.
            UpdateVisibilityByCondition(ref obj);
            UpdateVisibilityByActiveSkill(ref obj);
        }

        /// <summary>
        /// 通常時の表示状態
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        private void UpdateVisibilityByCondition(ref MapObject obj)
        {
            // Sets alpha 0 on every hidden tick, but restores 1 only on the first tick after
            // hiding ends. This leaves the skill pass free to set the alpha on other ticks.
            if (isHiddenTsubaki)
            {
                character.ChangeAlpha(ALPAH_MIN);
            }
            else
            {
                if (prevHideCondition)
                {
                    character.ChangeAlpha(1f);
                }
            }
            prevHideCondition = isHiddenTsubaki;
        }

        /// <summary>
        /// アクティブスキル発動時の表示状態
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        private void UpdateVisibilityByActiveSkill(ref MapObject obj)
        {
            // Reloads the status on every Update and overwrites the shared field. On failure it
            // returns early and leaves isPrevSkillActivate unchanged, so edge detection picks up
            // again on the next successful read.
            activeSkillStatus = new ActiveSkillStatus();
            if (SusanooPlugin.GetActiveSkillStatus(obj.id, ref activeSkillStatus) < 0)
            {
                return;
            }
            if (activeSkillStatus.active)
            {
                // When the skill has just started, the pulse restarts from ALPAH_MIN.
                if (!isPrevSkillActivate)
                {
                    prevAlpha = ALPAH_MIN;
                }
                // Worked trace: starting at 0 the alpha goes 0.006, 0.012 and so on, reaching the
                // 0.6 cap after about 100 ticks. The direction then flips and it falls by 0.006
                // back to 0, then rises again.
                float additional = ALPAH_GRADATION;
                if (!addAlpah)
                {
                    additional = -ALPAH_GRADATION;
                }
                float currentAlpha = prevAlpha + additional;
                // Both checks clamp and reverse direction, so the alpha never leaves the range 0
                // to 0.6.
                if (currentAlpha >= ALPAH_MAX)
                {
                    currentAlpha = ALPAH_MAX;
                    addAlpah = false;
                }
                else if (currentAlpha <= ALPAH_MIN)
                {
                    currentAlpha = ALPAH_MIN;
                    addAlpah = true;
                }
                character.ChangeAlpha(currentAlpha);
                prevAlpha = currentAlpha;
            }
            else
            {
                // When the skill has just ended, the end effect plays, full opacity returns, and
                // the ramp is reset so the next activation rises from 0.
                if (isPrevSkillActivate)
                {
                    skillEffectPlayer.PlaySkillEndTsubaki();
                    character.ChangeAlpha(1f);
                    prevAlpha = 0;
                    addAlpah = true;
                }
            }
            isPrevSkillActivate = activeSkillStatus.active;
        }
    }
}
