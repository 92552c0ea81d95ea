/*
 * Base class for map objects. It tracks status effects sent with each update and drives their
 * visual effects, and it offers shared helpers for position and facing angle. Init stores the
 * MapEngine. Derived types then create the trigger and hit objects, and only after that can
 * InitCondition build the ConditionEffectPlayer, because that player is attached to the hit
 * object. Each UpdateCondition merges the trigger bits gathered through SetStatusTriggerHistory
 * with the object's statusTrigger. It runs the Condition handlers against both statusFlag and the
 * flag word kept from the previous update, then clears the gathered bits. The handlers start or
 * stop effects and refresh protected state, such as isFreeze, isStan and the two speeds, which
 * derived types read.
 */
using Jalsato.Service.Eden;
using Jalsato.Ville;
using System.Linq;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// The abstract members supply identity, size, type and Unity objects, and the shared code
    /// below depends on them. For example, ConditionChangeSpeed reads GetFieldObjectType and
    /// ConditionHpDrain passes GetGameObject to the effect player.
    /// </summary>
    public abstract class FieldObject
    {
        public struct ShakeVolume
        {
            public const int SPRAK = 0;				//!<なし
            public const int FORD = 0;				//!<なし
            public const int LUKO = 5;				//!<とちょっと揺らります
            public const int TSUBAKI = 5;			//!<単体攻撃の場合、とちょっと揺らします。/ 範囲攻撃（cubeごと範囲を含めて）の場合、大きめ揺らします
            public const int KYZER = 5;				//!<とちょっと揺らります
            public const int FRAGA = 5;				//!<とちょっと揺らります
            public const int DAVIN = 5;				//!<とちょっと揺らります
            public const int RYZAC = 5;				//!<とちょっと揺らします
            public const int PALACE_BREAK = 5;		//!<非常に揺らります
            public const int NELFY = 20;			//!<文字が出るから、大きめ揺らします
        }



        // =====
        // 追加効果に関するステータスに対応する指定ビット
        private const ulong BIT_POWER_UP = 0x0001;
        /// <summary>
        /// Each BIT_ constant is a distinct single bit of a ulong. Handlers test them against
        /// statusFlag, which they read as an on/off level and compare with the previous update's
        /// word. They also test them against the merged trigger word, which they read as a one-shot
        /// event for that update.
        /// </summary>
        private const ulong BIT_POWER_DOWN = 0x0002;
        private const ulong BIT_DEFENCE_UP = 0x0004;
        private const ulong BIT_DEFENCE_DOWN = 0x0008;
        private const ulong BIT_MOVE_QUICK = 0x0010;
        private const ulong BIT_MOVE_SLOW = 0x0020;
        private const ulong BIT_ATTACK_QUICK = 0x0040;
        private const ulong BIT_ATTACK_SLOW = 0x0080;

        private const ulong BIT_FROZEN = 0x0100;

        private const ulong BIT_FIRED = 0x0200;
        private const ulong BIT_STAN = 0x0400;

        private const ulong BIT_HP_DRAIN = 0x0800;
        private const ulong BIT_RYZAC_MARK = 0x1000;

        private const ulong BIT_HEAL_SMALL = 0x2000;
        private const ulong BIT_HEAL_BIG = 0x4000;

        private const ulong BIT_KYZER_A_SKILL_HIT = 0x8000;
        private const ulong BIT_CRITICAL_HIT = 0x10000;

        private const ulong BIT_ATTACK_MISSED = 0x20000;

        private const ulong BIT_SKILL_GUARD = 0x40000;
        private const ulong BIT_SKILL_CHARGE = 0x80000;
        private const ulong BIT_COUNTER = 0x100000;

        private const ulong BIT_MORE_SKILL_CHARGE_TIME = 0x200000;
        private const ulong BIT_SUICIDE = 0x400000;

        private const ulong BIT_DAVIN_A_SKILL_HIT = 0x800000;

        private const ulong BIT_HIDE_TSUBAKI = 0x1000000;
        private const ulong BIT_ACTIVE_HIDE_TSUBAKI = 0x2000000;

        private const ulong BIT_BLOWN = 0x4000000;
        // =====

        protected MapEngine mapEngine { get; private set; }
        /// <summary>
        /// Handed to the ConditionEffectPlayer when InitCondition builds it.
        /// SetCoefficientOfPriority must therefore run before InitCondition for the value to reach
        /// the effects.
        /// </summary>
        protected float coefficientOfPriority { get; private set; }

        protected TriggerProgramObject trigger;
        protected HitProgramObject hit;
        /// <summary>
        /// One-shot trigger bits gathered by SetStatusTriggerHistory between updates.
        /// UpdateCondition merges them and then zeroes them, so each gathered bit is delivered to
        /// the handlers once.
        /// </summary>
        private ulong statusTriggerHistroy = 0;
        protected ConditionEffectPlayer conditionEffectPlayer;

        /// <summary>
        /// The statusFlag word from the last update that passed the change check in
        /// UpdateConditionSub. Handlers compare it bit by bit with the current word to detect
        /// effects that have just ended.
        /// </summary>
        private ulong prevStatusFlag = 0;

        protected float attackSpeed { get; private set; }
        /// <summary>
        /// Set true when ConditionChangeSpeed sees a new attack speed, and stays true until
        /// ChangedAttackSpeed clears it. This lets a derived type treat it as a one-time change
        /// notice.
        /// </summary>
        protected bool isTriggerChangeAttackSpeed { get; private set; }
        protected float moveSpeed { get; private set; }
        /// <summary>
        /// Same handshake as the attack flag, raised by ConditionChangeSpeed and cleared by
        /// ChangedMoveSpeed.
        /// </summary>
        protected bool isTriggerChangeMoveSpeed { get; private set; }
        protected bool isNeedChangeMotionSpeed = false;
        protected bool isAttackMissed { get; private set; }
        private bool isCriticalHit = false;
        protected bool isSuicide { get; private set; }
        protected bool isFreeze { get; private set; }
        protected bool isStan { get; private set; }
        protected bool isHiddenTsubaki { get; private set; }
        protected bool isKnockBack { get; private set; }

        protected FieldObject()
        {

        }

        public abstract bool IsBuilding();

        public abstract MeshGameObject GetMeshGameObject();

        public abstract GameObject GetGameObject();

        public abstract void Disappear();

        public abstract GameObject GetColliderGameObject();

        public abstract uint GetFieldObjectId();

        public abstract string GetFieldObjectName();

        public abstract MasterFieldObject.ObjectType GetFieldObjectType();

        public abstract byte GetFieldObjectSize();

        /// <summary>
        /// GetAngle reads mapEngine.FieldObjects to find the target, so an override that skips this
        /// base call leaves mapEngine unset.
        /// </summary>
        public virtual void Init(MapEngine mapEngine, ref SusanooPlugin.MapObject obj)
        {
            this.mapEngine = mapEngine;
        }

        public virtual void Update(ref SusanooPlugin.MapObject obj)
        {

        }

        /// <summary>
        /// Releases the condition effect player that InitCondition created for this object.
        /// </summary>
        public virtual void Destroy()
        {
            OrnamentPlayer.PlayerDestory(conditionEffectPlayer);
        }

        /// <summary>
        /// Creates the trigger object through the factory under the name TRIGGER, passing the
        /// parent's GameObject, then initialises it with the parent. GetOffsetPositionByTrigger
        /// reports no offset until this has run.
        /// </summary>
        protected virtual void InitTrigger(MeshFieldObject parentObject, ref SusanooPlugin.MapObject obj)
        {
            this.trigger = Factory<TriggerProgramObject>.Create("TRIGGER", parentObject.gameObject);
            this.trigger.Init(parentObject);
        }

        /// <summary>
        /// Returns false, with both offsets set to zero, when there is no trigger or its GameObject
        /// has been destroyed; the check uses Unity's overloaded null test. This lets callers tell
        /// a missing trigger apart from a real zero offset.
        /// </summary>
        public bool GetOffsetPositionByTrigger(out float offsetX, out float offsetY)
        {
            if (this.trigger != null && this.trigger.gameObject != null)
            {
                this.trigger.GetOffsetPosition(out offsetX, out offsetY);
                return true;
            }
            else
            {
                offsetX = 0.0f;
                offsetY = 0.0f;
                return false;
            }
        }

        /// <summary>
        /// Same contract as GetOffsetPositionByTrigger, but it reads the hit object instead.
        /// </summary>
        public bool GetOffsetPositionByHit(out float offsetX, out float offsetY)
        {
            if (this.hit != null && this.hit.gameObject != null)
            {
                this.hit.GetOffsetPosition(out offsetX, out offsetY);
                return true;
            }
            else
            {
                offsetX = 0.0f;
                offsetY = 0.0f;
                return false;
            }
        }

        /// <summary>
        /// Falls back to the world origin when the hit object is missing. A caller cannot tell that
        /// result apart from a hit object that really sits at the origin.
        /// </summary>
        public Vector3 GetWorldPositionOfHitProgramObject()
        {
            if (this.hit != null && this.hit.gameObject != null)
            {
                return this.hit.gameObject.transform.position;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Prefers the world positions of both hit objects. If the targetId is negative, or this
        /// object has no live hit object, it falls back to the grid-based angle from this object
        /// toward obj.target.
        /// </summary>
        protected float GetAngle(byte objectSize, ref SusanooPlugin.MapObject obj)
        {
            if (obj.targetId < 0 || this.hit == null || this.hit.gameObject == null)
            {
                return this.GetAngleCenterGridPositionToGridTarget(objectSize, ref obj);
            }
            // targetId is used directly as an index into mapEngine.FieldObjects. The slot it finds
            // may hold null, which the next check handles.
            FieldObject target = this.mapEngine.FieldObjects[obj.targetId];
            if (target == null || target.hit == null || target.hit.gameObject == null)
            {
                // gridTargetを角度計算に利用できなかった場合の対処
                return this.GetAngleCenterGridPositionToGridTarget(objectSize, ref obj);
            }
            // Both objects have live hit objects here, so their actual world positions give the
            // angle rather than the grid cells.
            return GetAngleByWorldPosition(this.hit.transform.position, target.hit.transform.position);
        }

        public static void GameObjectDestroy(LwfMesh obj)
        {
            if (obj != null)
            {
                obj.Destroy();
            }
        }

        protected void SetCoefficientOfPriority(float coef)
        {
            this.coefficientOfPriority = coef;
        }

        /// <summary>
        /// A master size of 0 is treated as 1, so an object without a usable size is still centred
        /// as a single cell.
        /// </summary>
        public Vector3 GetCenterGridPosition(ref SusanooPlugin.MapObject obj)
        {
            byte size = MasterFieldObject.GetSizeById(obj.fieldObjectId);
            if (size == 0)
            {
                size = 1;
            }
            return GetCenterGridPosition(obj.position, size);
        }

        /// <summary>
        /// Applies ReflectGridZ, then moves back by half the footprint on both axes and drops z.
        /// For example, size 2 at reflected (10,10) gives (9,9), and size 1 gives (9.5,9.5).
        /// </summary>
        public Vector3 GetCenterGridPosition(Vector3 gridPos, byte objectSize)
        {
            float subValue = objectSize / 2.0f;
            Vector3 reflected = MeshGameObject.ReflectGridZ(gridPos);
            return new Vector3(reflected.x - subValue, reflected.y - subValue, 0);
        }

        /// <summary>
        /// Converts both grid cells to world positions first, so the angle is measured on screen
        /// rather than in grid units.
        /// </summary>
        public static float GetAngleByGridPosition(Vector3 gridPosition, Vector3 gridTargetPosition)
        {
            Vector3 position = GridPosition.GridCordinateToPosition(gridPosition.x, gridPosition.y);
            Vector3 target = GridPosition.GridCordinateToPosition(gridTargetPosition.x, gridTargetPosition.y);
            return GetAngleByWorldPosition(position, target);
        }

        /// <summary>
        /// Measures the direction to the target against straight down, (0,-1). Vector2.Angle is
        /// unsigned (0 to 180), and here the cross product's z equals the direction's x, so a
        /// target to the left becomes 360 minus the angle. Traced: right gives 90, up gives 180,
        /// left gives 270 and straight down gives 0.
        /// </summary>
        public static float GetAngleByWorldPosition(Vector3 position, Vector3 target)
        {
            Vector2 from = new Vector2(0, -1);
            Vector2 to = new Vector2(target.x - position.x, target.y - position.y);
            float angle = Vector2.Angle(from, to);
            if (Vector3.Cross(new Vector3(from.x, from.y, 0), new Vector3(to.x, to.y, 0)).z < 0)
            {
                angle = 360 - angle;
            }
            return angle;
        }

        /// <summary>
        /// The start point is the object's reflected origin cell moved back by objectSize / 2 on
        /// both axes. The end point is obj.target passed through ReflectGridZ.
        /// </summary>
        public float GetAngleCenterGridPositionToGridTarget(byte objectSize, ref SusanooPlugin.MapObject obj)
        {
            float offset = objectSize / 2;
            Vector3 reflected = MeshGameObject.ReflectGridZ(obj.position);
            return GetAngleByGridPosition(new Vector3(reflected.x - offset, reflected.y - offset, 0), MeshGameObject.ReflectGridZ(obj.target));
        }

        /// <summary>
        /// ORs the bits in, so several calls before the next UpdateCondition accumulate rather than
        /// replace each other.
        /// </summary>
        public void SetStatusTriggerHistory(ulong histroy)
        {
            this.statusTriggerHistroy |= histroy;
        }

        public void ClearStatusTriggerHistory()
        {
            this.statusTriggerHistroy = 0;
        }

        // =====
        // 追加効果情報に関する処理
        protected void ChangedAttackSpeed()
        {
            // Acknowledges the change flagged by ConditionChangeSpeed, so a derived type does not
            // act on the same new speed twice.
            this.isTriggerChangeAttackSpeed = false;
        }

        protected void ChangedMoveSpeed()
        {
            this.isTriggerChangeMoveSpeed = false;
        }

        /// <summary>
        /// hit must already be assigned, because its GameObject hosts the effect player. The player
        /// is scaled for fieldObjectName, and then all cached condition state is reset.
        /// </summary>
        protected void InitCondition(string fieldObjectName)
        {
            this.conditionEffectPlayer = new ConditionEffectPlayer(this.hit.gameObject, fieldObjectName, this.coefficientOfPriority);
            this.conditionEffectPlayer.SetEffectScale(fieldObjectName);
            this.InitConditionSub();
        }

        /// <summary>
        /// Returns the cached condition state to neutral: both speeds to 1.0 and every flag to
        /// false. prevStatusFlag becomes 0, so the next update treats any flag that is set as newly
        /// begun.
        /// </summary>
        protected void InitConditionSub()
        {
            this.prevStatusFlag = 0;
            this.moveSpeed = 1.0f;
            this.isNeedChangeMotionSpeed = false;
            this.isTriggerChangeMoveSpeed = false;
            this.attackSpeed = 1.0f;
            this.isTriggerChangeAttackSpeed = false;
            this.isCriticalHit = false;
            this.isAttackMissed = false;
            this.isSuicide = false;
            this.isFreeze = false;
            this.isStan = false;
            this.isHiddenTsubaki = false;
            this.isKnockBack = false;

        }

        /// <summary>
        /// Merges the gathered triggers with this update's statusTrigger. For example, gathered
        /// 0x0001 and obj 0x2000 give 0x2001, so both power-up and small heal play. The gathered
        /// bits are then cleared even when the handlers were skipped.
        /// </summary>
        protected void UpdateCondition(ref SusanooPlugin.MapObject obj)
        {
            ulong triggerHistroy = this.statusTriggerHistroy | obj.statusTrigger;

            this.UpdateConditionSub(triggerHistroy, ref obj);

            this.ClearStatusTriggerHistory();
        }

        /// <summary>
        /// Skips every handler when there are no triggers and both the current and previous flag
        /// words are zero. A nonzero previous word still lets the handlers run, so they can see
        /// effects that ended this update.
        /// </summary>
        private void UpdateConditionSub(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            // 通常、変化はないはずなので、ステータスに変化があった場合のみ更新処理を実行する
            if (triggerHistroy != 0 || obj.statusFlag != 0 || this.prevStatusFlag != 0)
            {
                // パワーアップ
                this.ConditionPowerUp(triggerHistroy, ref obj);
                // パワーダウン
                this.ConditionPowerDown(triggerHistroy, ref obj);

                // ディフェンスアップ
                this.ConditionDefenseUp(triggerHistroy, ref obj);
                // ディフェンスダウン
                this.ConditionDefenseDown(triggerHistroy, ref obj);

                // 俊足・走速（ムーブスピードアップ、ムーブスピードダウン）
                this.ConditionChangeSpeed(triggerHistroy, ref obj);

                // 凍結
                this.ConditionFrozen(triggerHistroy, ref obj);

                // スタン
                this.ConditionStan(triggerHistroy, ref obj);

                // ライザックマーク（暗殺の印）
                this.ConditionRyzacMark(triggerHistroy, ref obj);

                // 回復小
                this.ConditionHealSmall(triggerHistroy);
                // 回復大
                this.ConditionHealBig(triggerHistroy);

                // カイザー・アクティブスキルヒット
                this.ConditionKyzerActiveSkillHit(triggerHistroy);

                // クリティカルヒット
                this.ConditionCriticalHit(ref obj);

                // アタックミス
                this.ConditionAttackMissed(ref obj);

                // 魔法攻撃力上昇
                this.ConditionSkillMoreChargeTime(triggerHistroy);

                // 自害
                this.ConditionSuicide(triggerHistroy);

                // デビン・アクティブスキルヒット
                this.ConditionDavinActiveSkillHit(triggerHistroy);

                // 吸血
                this.ConditionHpDrain(triggerHistroy, ref obj);

                // ツバキ隠れ
                this.ConditionHideTsubaki(triggerHistroy, ref obj);

                // 吹っ飛ばし
                this.ConditionKnockBack(ref obj);

                // Stored last so that every handler above compares against the previous update's
                // flags. If it were stored earlier, the handlers would compare the flags with
                // themselves and never detect an ending.
                this.prevStatusFlag = obj.statusFlag;
            }
        }

        // パワーアップ
        private void ConditionPowerUp(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            // Plays on the trigger bit and tells the player whether the effect was already on in
            // the previous update. For example, trigger 0x0001 with prevStatusFlag 0 calls
            // PlayPowerUp(false).
            if ((triggerHistroy & BIT_POWER_UP) != 0)
            {
                this.conditionEffectPlayer.PlayPowerUp((this.prevStatusFlag & BIT_POWER_UP) != 0);
            }
            // Stops only on the falling edge, meaning the bit was set in the previous update and
            // is clear now. A flag that stays set never reaches this call.
            if (((obj.statusFlag & BIT_POWER_UP) == 0) && (this.prevStatusFlag & BIT_POWER_UP) != 0)
            {
                this.conditionEffectPlayer.StopPowerUp();
            }
        }
        // パワーダウン
        private void ConditionPowerDown(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            if ((triggerHistroy & BIT_POWER_DOWN) != 0)
            {
                this.conditionEffectPlayer.PlayPowerDown((this.prevStatusFlag & BIT_POWER_DOWN) != 0);
            }
            // The same falling-edge rule as power-up, applied to the power-down bit.
            if (((obj.statusFlag & BIT_POWER_DOWN) == 0) && (this.prevStatusFlag & BIT_POWER_DOWN) != 0)
            {
                this.conditionEffectPlayer.StopPowerDown();
            }
        }

        // ディフェンスアップ
        private void ConditionDefenseUp(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            if ((triggerHistroy & BIT_DEFENCE_UP) != 0)
            {
                this.conditionEffectPlayer.PlayDefenseUp((this.prevStatusFlag & BIT_DEFENCE_UP) != 0);
            }
            if (((obj.statusFlag & BIT_DEFENCE_UP) == 0) && (this.prevStatusFlag & BIT_DEFENCE_UP) != 0)
            {
                this.conditionEffectPlayer.StopDefenseUp();
            }
        }

        // ディフェンスダウン
        private void ConditionDefenseDown(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            if ((triggerHistroy & BIT_DEFENCE_DOWN) != 0)
            {
                this.conditionEffectPlayer.PlayDefenseDown((this.prevStatusFlag & BIT_DEFENCE_DOWN) != 0);
            }
            // Unlike the power effects, the end of defence-down also plays a finishing effect
            // after stopping the looping one.
            if (((obj.statusFlag & BIT_DEFENCE_DOWN) == 0) && (this.prevStatusFlag & BIT_DEFENCE_DOWN) != 0)
            {
                this.conditionEffectPlayer.StopDefenseDown();
                this.conditionEffectPlayer.PlayFinishDefenseDown();
            }
        }

        // 俊足・走速（ムーブスピードアップ、ムーブスピードダウン）
        private void ConditionChangeSpeed(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            // Only the slow-movement bit drives an effect here; the speed values themselves come
            // from the plugin query below.
            if ((triggerHistroy & BIT_MOVE_SLOW) != 0)
            {
                this.conditionEffectPlayer.PlayMoveSlow((this.prevStatusFlag & BIT_MOVE_SLOW) != 0);
            }
            if (((obj.statusFlag & BIT_MOVE_SLOW) == 0) && (this.prevStatusFlag & BIT_MOVE_SLOW) != 0)
            {
                this.conditionEffectPlayer.StopMoveSlow();
            }

            // Only LORD and SOLDIER objects query their speeds. Other types keep the 1.0 values
            // set by InitConditionSub.
            if (this.GetFieldObjectType() == MasterFieldObject.ObjectType.LORD || this.GetFieldObjectType() == MasterFieldObject.ObjectType.SOLDIER)
            {
                float attackSpeed = 1;
                float moveSpeed = 1;
                // A negative result from the plugin is handled as an error, and both speeds fall
                // back to 1.
                if (SusanooPlugin.GetObjectSpeed(obj.id, ref attackSpeed, ref moveSpeed) < 0)
                {
                    attackSpeed = 1;
                    moveSpeed = 1;

                    // エラー対処
                }

                // The trigger is raised only on a real change. For example, a change from 1.0 to
                // 0.5 sets the flag, but a later 0.5 does not, because the cached value already
                // matches.
                if (attackSpeed != this.attackSpeed)
                {
                    this.attackSpeed = attackSpeed;
                    this.isTriggerChangeAttackSpeed = true;
                }

                if (moveSpeed != this.moveSpeed)
                {
                    this.moveSpeed = moveSpeed;
                    this.isTriggerChangeMoveSpeed = true;
                }
            }
        }

        // 凍結
        private void ConditionFrozen(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            // isFreeze follows statusFlag on every processed update, separately from the trigger
            // bit that starts the effect.
            this.isFreeze = false;
            if ((obj.statusFlag & BIT_FROZEN) != 0)
            {
                this.isFreeze = true;
            }
            if ((triggerHistroy & BIT_FROZEN) != 0)
            {
                this.conditionEffectPlayer.PlayFreeze((this.prevStatusFlag & BIT_FROZEN) != 0);
            }
            // When freezing ends, the looping effect is stopped and a finishing effect is played.
            if (((obj.statusFlag & BIT_FROZEN) == 0) && (this.prevStatusFlag & BIT_FROZEN) != 0)
            {
                this.conditionEffectPlayer.StopFreeze();
                this.conditionEffectPlayer.PlayFinishFreeze();
            }
        }

        // スタン
        private void ConditionStan(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            // Stun state is taken from statusFlag in the same level-driven way as freeze, but its
            // end plays no finishing effect.
            this.isStan = false;
            if ((obj.statusFlag & BIT_STAN) != 0)
            {
                this.isStan = true;
            }
            if ((triggerHistroy & BIT_STAN) != 0)
            {
                this.conditionEffectPlayer.PlayStan((this.prevStatusFlag & BIT_STAN) != 0);
            }
            if (((obj.statusFlag & BIT_STAN) == 0) && (this.prevStatusFlag & BIT_STAN) != 0)
            {
                this.conditionEffectPlayer.StopStan();
            }
        }

        // ヒット時の吸血
        private void ConditionHpDrain(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            // HP drain keeps no lasting state. Each trigger plays one effect, given this object's
            // GameObject and the current map object data.
            if ((triggerHistroy & BIT_HP_DRAIN) != 0)
            {
                this.conditionEffectPlayer.PlayHpDrain(this.GetGameObject(), ref obj);
            }
        }

        // ライザックマーク（暗殺の印）
        private void ConditionRyzacMark(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            if ((triggerHistroy & BIT_RYZAC_MARK) != 0)
            {
                this.conditionEffectPlayer.PlayRyzacMark((this.prevStatusFlag & BIT_RYZAC_MARK) != 0);
            }
            // The end of the mark both stops the effect and plays a finishing effect.
            if (((obj.statusFlag & BIT_RYZAC_MARK) == 0) && (this.prevStatusFlag & BIT_RYZAC_MARK) != 0)
            {
                this.conditionEffectPlayer.StopRyzacMark();
                this.conditionEffectPlayer.PlayFinishRyzacMark();
            }
        }

        // ヒール（小）
        private void ConditionHealSmall(ulong triggerHistroy)
        {
            // Heals are one-shot effects with no stop call; only the trigger word is read.
            if ((triggerHistroy & BIT_HEAL_SMALL) != 0)
            {
                this.conditionEffectPlayer.PlayHealSmall();
            }
        }

        // ヒール（大）
        private void ConditionHealBig(ulong triggerHistroy)
        {
            if ((triggerHistroy & BIT_HEAL_BIG) != 0)
            {
                this.conditionEffectPlayer.PlayHealBig();
            }
        }

        // カイザー・アクティブスキルヒット
        private void ConditionKyzerActiveSkillHit(ulong triggerHistroy)
        {
            if ((triggerHistroy & BIT_KYZER_A_SKILL_HIT) != 0)
            {
                this.conditionEffectPlayer.PlayKyzerActiveSkillHit();
            }
        }

        // クリティカルヒット
        private void ConditionCriticalHit(ref SusanooPlugin.MapObject obj)
        {
            // Read from statusFlag rather than the trigger word, and exposed through IsCritical.
            this.isCriticalHit = false;
            if ((obj.statusFlag & BIT_CRITICAL_HIT) != 0)
            {
                this.isCriticalHit = true;
            }
        }

        // アタックミス
        private void ConditionAttackMissed(ref SusanooPlugin.MapObject obj)
        {
            // Level-driven from statusFlag; derived types read isAttackMissed and no effect is
            // played here.
            this.isAttackMissed = false;
            if ((obj.statusFlag & BIT_ATTACK_MISSED) != 0)
            {
                this.isAttackMissed = true;
            }
        }

        // 魔法攻撃力上昇
        private void ConditionSkillMoreChargeTime(ulong triggerHistroy)
        {
            if ((triggerHistroy & BIT_MORE_SKILL_CHARGE_TIME) != 0)
            {
                this.conditionEffectPlayer.PlayMoreSkillChargeTime();
            }
        }

        // 自害
        private void ConditionSuicide(ulong triggerHistroy)
        {
            // Set from the trigger word, so it is true after an update that carried the bit. It
            // stays true until the next processed update that does not carry it.
            isSuicide = false;
            if ((triggerHistroy & BIT_SUICIDE) != 0)
            {
                this.isSuicide = true;
            }
        }

        // デビン・アクティブスキルヒット
        private void ConditionDavinActiveSkillHit(ulong triggerHistroy)
        {
            if ((triggerHistroy & BIT_DAVIN_A_SKILL_HIT) != 0)
            {
                this.conditionEffectPlayer.PlayDavinActiveSkillHit();
            }
        }

        private void ConditionHideTsubaki(ulong triggerHistroy, ref SusanooPlugin.MapObject obj)
        {
            // Hidden state follows statusFlag. The effect plays on the trigger, and no stop call
            // is made here when the flag clears.
            this.isHiddenTsubaki = false;
            if ((obj.statusFlag & BIT_HIDE_TSUBAKI) != 0)
            {
                this.isHiddenTsubaki = true;
            }

            if ((triggerHistroy & BIT_HIDE_TSUBAKI) != 0)
            {
                this.conditionEffectPlayer.PlayHideTsubaki();
            }
        }

        //  吹っ飛ばし
        private void ConditionKnockBack(ref SusanooPlugin.MapObject obj)
        {
            // Knock-back state is taken from the BIT_BLOWN bit of statusFlag, with no effect
            // played.
            this.isKnockBack = false;

            if ((obj.statusFlag & BIT_BLOWN) != 0)
            {
                this.isKnockBack = true;
            }
        }

        /// <summary>
        /// Reports the value as of the last processed update.
        /// </summary>
        public bool IsCritical()
        {
            return this.isCriticalHit;
        }
        // =====
    }
}
