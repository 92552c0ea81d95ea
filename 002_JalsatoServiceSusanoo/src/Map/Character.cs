using UnityEngine;
using System;
using Jalsato.Ville;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using State = Jalsato.Service.Susanoo.SusanooPlugin.State;
using Jalsato.Service.Eden;
using Animation = Jalsato.Service.Susanoo.SusanooPlugin.Animation;

namespace Jalsato.Service.Susanoo.Map
{
  // 戦闘キャラクタークラス(城、村人以外)
  public class Character : FieldObject
  {
    protected uint fieldObjectId { get; private set; } // 対象物体のID
    protected string fieldObjectName { get; private set; } // 対象物体のLWF名
    protected MasterFieldObject.ObjectType fieldObjectType { get; private set; } // 対象物体の種別
    protected byte fieldObjectSize { get; private set; } // 対象物体のサイズ
    protected byte fieldObjectLayer { get; private set; } // 対象物体の階層
    /// <summary>
    /// Last direction sent to the mesh; UpdateAnimation replays a motion only when the newly
    /// computed direction or the snapshot animation differs from this and prevAnimation.
    /// </summary>
    private MeshCharacter.DirectionType prevDirection; // 前回の対象物体の描画方向
    protected MeshCharacter.DirectionType direction { get; private set; } // 対象物体の描画方向
    private SusanooPlugin.Animation prevAnimation; // 前回のアニメーション
    /// <summary>
    /// HP last pushed to the gauge; UpdateHp compares against it so the gauge is only told about
    /// real changes.
    /// </summary>
    protected int prevHp; // 前回のHP
    /// <summary>
    /// Position last sent to the mesh; the Update*Position methods move the mesh only when the
    /// snapshot differs from this.
    /// </summary>
    private Vector3 prevPosition; // 前回の位置

    protected MeshCharacter character = null; // 対象物体のメッシュ
    protected ColliderProgramObject collider = null; // 対象物体用の当たり判定付きプログラムオブジェクト
    protected MeshHpGauge hpGauge = null; // 対象物体のHPゲージ

    /// <summary>
    /// Fixed by CalculateTargetHitWorldPosition when an attack starts, then read later when the
    /// mesh calls back AttackHitHandler.
    /// </summary>
    private Vector3 targetHitWorldPosition; // 攻撃ヒットエフェクトの位置
    private bool isSpecialAttackMotion; // Attack2 による攻撃かどうか
    protected BattleCommonEffectPlayer battleCommonEffectPlayer = null;
    /// <summary>
    /// Set by CheckAttackerRangeType; stays false (melee) if that is never called.
    /// </summary>
    protected bool isRangeAttacker { get; private set; } // 遠距離攻撃ユニットかどうか
    protected bool isDarkCharacter { get; private set; }
    protected BattleOrnamentPlayer battleOrnamentPlayer { get; private set; }

    public Character() { }

    /// <summary>
    /// Standby and Scramble do nothing here, and StandbyOK returns true, so a plain Character never
    /// holds up a standby check.
    /// </summary>
    public virtual void Standby(ref MapObject obj)
    {
    }
    public virtual void Scramble(ref MapObject obj)
    {
    }
    public virtual bool StandbyOK()
    {
      return true;
    }

    public override void Init(MapEngine mapEngine, ref MapObject obj)
    {
      // CacheInfo runs inside InitCommon and sets fieldObjectType before the LORD check below. The
      // mesh must exist before InitHp hangs the collider on it, and only a LORD gets a collider
      // and HP gauge on this path.
      InitCommon(mapEngine, ref obj);
      InitMeshCharacter(ref obj);
      if(fieldObjectType == MasterFieldObject.ObjectType.LORD)
      {
        InitHp(false, ref obj);
      }
      InitPosition(ref obj);
      InitAnimation();
    }
    public override void Update(ref MapObject obj)
    {
      // Guarded the same way as Init, because this class's Init creates hpGauge only for a LORD.
      if(fieldObjectType == MasterFieldObject.ObjectType.LORD)
      {
        UpdateHp(ref obj);
      }
      UpdatePosition(ref obj);
      UpdateAnimation(ref obj);
    }
    protected void InitCommon(MapEngine mapEngine, ref MapObject obj)
    {
      base.Init(mapEngine, ref obj);
      CacheInfo(ref obj);
    }
    protected void InitCommon2(MapEngine mapEngine, ref MapObject obj)
    {
      // Runs only the base initialisation; callers that use this run CacheInfo themselves
      // afterwards.
      base.Init(mapEngine, ref obj);
    }

    protected void CacheInfo(ref MapObject obj)
    {
      // Name, type, size and layer are looked up once from the master table, so later checks read
      // these fields instead of repeating the lookups.
      fieldObjectId = obj.fieldObjectId;
      fieldObjectName = MasterFieldObject.GetLwfNameById(obj.fieldObjectId);
      fieldObjectType = MasterFieldObject.GetObjectTypeById(obj.fieldObjectId);
      fieldObjectSize = MasterFieldObject.GetSizeById(obj.fieldObjectId);
      fieldObjectLayer = MasterFieldObject.GetLayerById(obj.fieldObjectId);
    }

    protected void InitMeshCharacter(ref MapObject obj)
    {
      string name;
      // The mesh name is a type prefix plus the id: a WORKER with id 7 becomes "WORKER_7". Any
      // type not listed uses the SOLDIER_ prefix.
      switch(fieldObjectType)
      {
        case MasterFieldObject.ObjectType.SOLDIER: name = "SOLDIER_"; break;
        case MasterFieldObject.ObjectType.LORD : name = "LORD_"; break;
        case MasterFieldObject.ObjectType.WORKER : name = "WORKER_"; break;
        case MasterFieldObject.ObjectType.ALCHEMIST : name = "ALCHEMIST_"; break;
        default : name = "SOLDIER_"; break;
      }
      character = Factory<MeshCharacter>.Create(name + obj.fieldObjectId.ToString(), MapRootObject.Instance.gameObject);
      character.Init(ref obj);
    }

    protected void InitBattleCommonEffectPlayer()
    {
      // Needs character and isRangeAttacker set first. Summon and dead effects are always
      // prepared, melee units also get the hit effect, a LORD also gets the attack-motion effect,
      // and only id 504000 gets the suicide-bomb effect.
      battleCommonEffectPlayer = new BattleCommonEffectPlayer(character.gameObject, fieldObjectName, fieldObjectSize);
      battleCommonEffectPlayer.InitSummon();
      battleCommonEffectPlayer.InitDeadEffect();
      if(fieldObjectId == 504000)
      {
        battleCommonEffectPlayer.InitSuicideBombEffect();
      }
      if(!isRangeAttacker)
      {
        battleCommonEffectPlayer.InitAttackHit();
      }
      if(fieldObjectType == MasterFieldObject.ObjectType.LORD)
      {
        battleCommonEffectPlayer.InitAttackMotion();
      }
    }

    protected void InitBattleOrnamentPlayer()
    {
      battleOrnamentPlayer = new BattleOrnamentPlayer(character.gameObject, fieldObjectName, fieldObjectSize);
    }

    protected void InitHp(bool hpAlwaysDisplayed, ref MapObject obj)
    {
      // The collider hangs under the mesh, and the gauge hangs under the collider, so the gauge
      // follows the collider's object.
      collider = Factory<ColliderProgramObject>.Create("COLLIDER", character.gameObject);

      // One-time mode stays on for layer 1. On any other layer it is turned off for defenders and
      // for a LORD, so a defending unit on layer 2 gets false and an attacking non-LORD on layer 2
      // gets true.
      bool oneTimeMode = true;
      if(fieldObjectLayer != 1)
      {
        if(obj.IsDefense() || fieldObjectType == MasterFieldObject.ObjectType.LORD)
        {
          oneTimeMode = false;
        }
      }
      collider.Init(character, oneTimeMode);
      hpGauge = Factory<MeshHpGauge>.Create("HP_GAUGE", collider.gameObject);
      hpGauge.Init(hpAlwaysDisplayed, ref obj);
      // Seeding prevHp keeps the first UpdateHp from resending the starting HP.
      prevHp = obj.hp;
    }

    protected void InitHpParame(ref MapObject obj)
    {
      // Only valid once hpGauge exists.
      hpGauge.InitParam(ref obj);
    }

    protected void InitHit(MeshFieldObject parentObject, ref MapObject obj)
    {
      // Uses the same one-time rule as InitHp, but the hit object is attached to the given parent
      // rather than to this character's mesh.
      hit = Factory<HitProgramObject>.Create("HIT", parentObject.gameObject);
      bool oneTimeMode = true;
      if(fieldObjectLayer != 1)
      {
        if(obj.IsDefense() || fieldObjectType == MasterFieldObject.ObjectType.LORD)
        {
          oneTimeMode = false;
        }
      }
      hit.Init(parentObject, oneTimeMode);
    }

    protected void InitPlayerSign(ref MapObject obj)
    {
      // Only the offense side gets a player sign. This needs battleOrnamentPlayer and collider to
      // be created first.
      if(obj.IsOffense())
      {
        battleOrnamentPlayer.InitPlayerSign(collider.gameObject, ref obj);
      }
    }

    protected void SetPlayerSign(ref MapObject obj)
    {
      if(obj.IsOffense())
      {
        // The cast requires mapEngine to be a MapEngineBattle; any other engine throws
        // InvalidCastException here.
        battleOrnamentPlayer.PlayPlayerSign(((MapEngineBattle)mapEngine).IsReplayOfDefense, ref obj);
      }
    }

    protected void InitPosition(ref MapObject obj)
    {
      // The coefficient set here is the one passed to this first Move. Seeding prevPosition stops
      // UpdatePosition from moving the mesh until the snapshot position changes.
      SetCoefficientOfPriority(0.5f);
      character.Move(obj.position, coefficientOfPriority);
      prevPosition = obj.position;
    }

    protected void InitBattleSoldierPosition(ref MapObject obj)
    {
      // The fall values must be rolled before use, because UpdateBattleSoldierPosition reads them
      // on an explosion death.
      InitFallTransformation();
      InitPosition(ref obj);
    }

    /// <summary>
    /// Fall target and scale for a DeadByExplosionDown death, rolled once per
    /// InitFallTransformation: X and Y from 0 to 44 and scale from 1 to 4, with both float bounds
    /// inclusive.
    /// </summary>
    float fallX = 0;
    float fallY = 0;
    float fallScale = 0;
    private void InitFallTransformation()
    {
      fallX = UnityEngine.Random.Range(0f, 44f);
      fallY = UnityEngine.Random.Range(0f, 44f);
      fallScale = UnityEngine.Random.Range(1f, 4f);
    }

    protected void InitAnimation()
    {
      // Both directions start at INIT, so any non-INIT direction computed later counts as a
      // change. Because prevAnimation becomes Idle, an Idle snapshot that keeps the same facing
      // replays nothing.
      direction = MeshCharacter.DirectionType.INIT;
      prevDirection = MeshCharacter.DirectionType.INIT;
      if(fieldObjectType == MasterFieldObject.ObjectType.LORD)
      {
        character.Idle(MeshCharacter.DirectionType.FL);
      }
      else
      {
        character.Idle();
      }
      prevAnimation = SusanooPlugin.Animation.Idle;
    }

    protected virtual void InitVisibility()
    {
    }

    protected void UpdateHp(ref MapObject obj)
    {
      if(obj.hp != prevHp)
      {
        hpGauge.ChangeHp(obj.hp);
        prevHp = obj.hp;
      }
    }

    protected virtual void UpdateVisibility(ref MapObject obj)
    {
    }

    protected void UpdatePosition(ref MapObject obj)
    {
      // Moves only when the position changed. The inherited isKnockBack flag selects knock-back
      // movement instead of the normal move.
      if(obj.position != prevPosition)
      {
        if(isKnockBack)
        {
          character.MoveKnockBack(obj.position, coefficientOfPriority);
        }
        else
        {
          character.Move(obj.position, coefficientOfPriority);
        }
        prevPosition = obj.position;
      }
    }

    protected void UpdateBattleSoldierPosition(ref MapObject obj)
    {
      if(obj.position != prevPosition)
      {
        // Same as UpdatePosition, except that an explosion death moves the mesh to the pre-rolled
        // fall X/Y, keeps the snapshot Z and rescales the mesh.
        if(obj.state == State.DeadByExplosionDown)
        {
          // 爆撃の死亡エフェクト用
          Vector3 fallPosition = new Vector3(fallX, fallY, obj.position.z);
          character.Move(fallPosition, coefficientOfPriority);
          character.Scaling(fallScale);
        }
        else
        {
          if(isKnockBack)
          {
            character.MoveKnockBack(obj.position, coefficientOfPriority);
          }
          else
          {
            character.Move(obj.position, coefficientOfPriority);
          }
        }
        prevPosition = obj.position;
      }
    }

    protected void UpdateAnimation(ref MapObject obj)
    {
      // Two passes follow. The first computes the facing for the current animation, and the second
      // replays the motion only if the facing or the animation changed. Animations missing from
      // the first switch (Prepare, AfterAttack, Emotion, Rest, Dead) keep the last direction.
      // StopAnimation is called on every update with the combined stun, freeze and knock-back
      // flags.
      character.StopAnimation(isStan || isFreeze || isKnockBack);
      switch(obj.animation)
      {
        case Animation.Jump:
        {
          // Jump fixes its facing only when the jump starts, while Walk recomputes every update so
          // the facing follows the path.
          if(prevAnimation != obj.animation)
          {
            direction = character.GetDirection(prevDirection, MeshGameObject.ReflectGridZ(obj.position), MeshGameObject.ReflectGridZ(obj.target));
          }
          break;
        }
        case Animation.Walk:
        {
          direction = character.GetDirection(prevDirection, MeshGameObject.ReflectGridZ(obj.position), MeshGameObject.ReflectGridZ(obj.target));
          break;
        }
        case Animation.Attack1:
        case Animation.Attack2:
        {
          // Facing is fixed at the start of the attack. If targetId indexes a live field object,
          // the target point is centered using that object's size; otherwise the raw target cell
          // is only Z-reflected.
          if(prevAnimation != obj.animation)
          {
            Vector3 targetPosition;
            if(mapEngine.FieldObjects.Length > obj.targetId && null != mapEngine.FieldObjects[obj.targetId])
            {
              targetPosition = MeshGameObject.GetGridCenterPosition(mapEngine.FieldObjects[obj.targetId].GetFieldObjectSize(), obj.target); // 既存プロトコルに合わせるためにターゲットにターゲットサイズを代入。プロトコル変更の影響があるため今回は無対応
            }
            else
            {
              targetPosition = MeshGameObject.ReflectGridZ(obj.target);
            }
            // The attacker's own position is also centered by its size, so a large unit aims from
            // its middle.
            direction = character.GetDirection(prevDirection, MeshGameObject.GetGridCenterPosition(fieldObjectSize, obj.position), (targetPosition));
          }
          break;
        }
        case Animation.Alchemy1:
        case Animation.Alchemy2:
        {
          direction = character.GetDirectionAlchemy(GetAngle(fieldObjectSize, ref obj), prevDirection);
          break;
        }
        case Animation.Action:
        {
          direction = character.GetDirectionAction(GetAngle(fieldObjectSize, ref obj), prevDirection);
          break;
        }
        case Animation.Idle :
        {
          // Only a LORD turns while idle; other units keep their last direction.
          if(fieldObjectType == MasterFieldObject.ObjectType.LORD)
          {
            direction = character.GetDirectionIdle(GetAngle(fieldObjectSize, ref obj), prevDirection);
          }
          break;
        }
        case Animation.SkillPrologue:
        case Animation.SkillAction:
        case Animation.SkillEpilogue:
        {
          direction = character.GetDirectionSkill(GetAngle(fieldObjectSize, ref obj), prevDirection);
          break;
        }
      }

      // Replaying only on a change keeps a motion from restarting every frame.
      if(direction != prevDirection || obj.animation != prevAnimation)
      {
        switch(obj.animation)
        {
          case Animation.Jump: Jump(); break;
          case Animation.Walk: Walk(); break;
          case Animation.Attack1: Attack1(ref obj); break;
          case Animation.Attack2: Attack2(ref obj); break;
          case Animation.Alchemy1: Alchemy1(); break;
          case Animation.Alchemy2: Alchemy2(); break;
          case Animation.Action: Action(); break;
          case Animation.Prepare: break;
          case Animation.AfterAttack: break;
          case Animation.Idle: Idle(); break;
          case Animation.Emotion: Emotion(); break;
          case Animation.Rest: Rest(); break;
          case Animation.Dead: Dead(); break;
          case Animation.SkillPrologue:
            // Skill phases replay only when the animation itself changes, so turning during a
            // skill phase does not restart it.
            if(obj.animation != prevAnimation)
            {
              SkillPrologue(ref obj);
            }
            break;
          case Animation.SkillAction:
            if(obj.animation != prevAnimation)
            {
              SkillAction();
            }
            break;
          case Animation.SkillEpilogue:
            if(obj.animation != prevAnimation)
            {
              SkillEpilogue(ref obj);
            }
            break;
        }

        // The prev values change only here, so a frame with no change keeps the old ones.
        prevAnimation = obj.animation;
        prevDirection = direction;
      }
    }

    protected void UpdateMotionSpeed(ref MapObject obj)
    {
      // Applies attackSpeed to attack motions, moveSpeed to walk and jump, and 1 to everything
      // else, but only when a speed change was triggered or one is still pending. Example:
      // moveSpeed 1.2 and attackSpeed 1.0 during an attack leave isNeedChangeMotionSpeed true, so
      // the next Walk gets 1.2.
      if(isTriggerChangeAttackSpeed || isTriggerChangeMoveSpeed || isNeedChangeMotionSpeed)
      {
        if(obj.animation == Animation.Attack1 || obj.animation == Animation.Attack2)
        {
          character.ChangeMotionSpeed(attackSpeed); // 攻撃モーションには攻撃速度を適用
          ChangedAttackSpeed();
          isNeedChangeMotionSpeed = moveSpeed != attackSpeed; // 攻撃速度と移動速度が異なる場合は、移動モーション再生時に速度変更する
        }
        else if(obj.animation == Animation.Walk || obj.animation == Animation.Jump)
        {
          character.ChangeMotionSpeed(moveSpeed); // 移動モーションには移動速度を適用
          ChangedMoveSpeed();
          isNeedChangeMotionSpeed = moveSpeed != attackSpeed; // 攻撃速度と移動速度が異なる場合は、移動モーション再生時に速度変更する
        }
        else
        {
          character.ChangeMotionSpeed(1f);
          isNeedChangeMotionSpeed = moveSpeed != attackSpeed || moveSpeed != 1f;
        }
      }
    }

    /// <summary>
    /// Motion hooks called from UpdateAnimation with the freshly computed direction; subclasses
    /// override them to add effects.
    /// </summary>
    protected virtual void Jump()
    {
      character.Jump(direction);
    }

    protected virtual void Walk()
    {
      character.Walk(direction);
    }

    protected virtual void Idle()
    {
      // Only a LORD idles toward the computed direction; other units use the mesh's default idle.
      if(fieldObjectType == MasterFieldObject.ObjectType.LORD)
      {
        character.Idle(direction);
      }
      else
      {
        character.Idle();
      }
    }

    protected virtual void Attack1(ref MapObject obj)
    {
      character.Attack1(direction);
    }

    protected virtual void Attack2(ref MapObject obj)
    {
      character.Attack2(direction);
    }

    protected virtual void Alchemy1()
    {
      character.Alchemy1(direction);
    }

    protected virtual void Alchemy2()
    {
      character.Alchemy2(direction);
    }

    protected virtual void Action()
    {
      character.Action(direction);
    }

    protected virtual void Dead()
    {
      character.Dead();
    }

    protected virtual void Emotion()
    {
      character.Emotion();
    }

    protected virtual void Rest()
    {
      character.Rest();
    }

    protected virtual void SkillPrologue(ref MapObject obj)
    {
      character.SkillPrologue(direction);
    }

    protected virtual void SkillAction()
    {
      character.SkillAction(direction);
    }

    protected virtual void SkillEpilogue(ref MapObject obj)
    {
      character.SkillEpilogue(direction);
    }

    protected void InitSummon()
    {
      battleCommonEffectPlayer.InitSummon();
    }

    protected void Summon()
    {
      battleCommonEffectPlayer.PlaySummon();
    }

    protected virtual void SetAttackHit(ref MapObject obj)
    {
      // For a melee attack that did not miss, the hit point is fixed now and AttackHitHandler is
      // registered on the mesh to play the hit effect later. Ranged units and misses get no hit
      // effect here.
      if (!isRangeAttacker && !isAttackMissed)
      {
        CalculateTargetHitWorldPosition(ref obj);
        character.SetAttackHitFunc(AttackHitHandler);
      }
    }

    protected void AttackHitHandler()
    {
      // IsCritical is read when the mesh fires the callback, not when the attack started.
      battleCommonEffectPlayer.PlayAttackHit(targetHitWorldPosition, IsCritical(), isSpecialAttackMotion);
    }

    protected void CalculateTargetHitWorldPosition(ref MapObject obj)
    {
      Vector3 targetLocalPosition;
      // The target point comes from the target unit's hit object when targetId indexes a live
      // object, and otherwise from the target grid cell.
      if(obj.targetId >= 0 && mapEngine.FieldObjects.Length > obj.targetId && mapEngine.FieldObjects[obj.targetId] != null)
      {
        // ユニットターゲット
        targetLocalPosition = mapEngine.FieldObjects[obj.targetId].GetWorldPositionOfHitProgramObject();
      }
      else
      {
        // グリッドターゲット
        targetLocalPosition = GridPosition.GridCordinateToPosition(obj.target.x, obj.target.y, 0f, 0.5678788f);
      }

      float xDifference = character.gameObject.transform.position.x - targetLocalPosition.x;
      float yDifference = character.gameObject.transform.position.y - targetLocalPosition.y;

      // Adds a random offset of up to half the distance toward the attacker on X and Y. With the
      // attacker at x=4 and the target at x=0, xOffset falls in 0..2, so the effect lands between
      // x=0 and x=2. Z is kept from the target.
      float xOffset = UnityEngine.Random.Range(0f, xDifference/2.0f);
      float yOffset = UnityEngine.Random.Range(0f, yDifference/2.0f);

      targetHitWorldPosition = new Vector3(targetLocalPosition.x + xOffset, targetLocalPosition.y + yOffset, targetLocalPosition.z);
    }

    protected void CheckAttackerRangeType(ref MapObject obj)
    {
      isRangeAttacker = false;
      // The unit counts as ranged only when a level row exists for its id and level (a non-zero
      // row id) and that row's attack range is non-zero; with no row it stays melee. The level is
      // narrowed to ushort.
      uint fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(obj.fieldObjectId, (ushort)obj.level);
      if(fieldObjectLevelId != 0)
      {
        ushort attackRange = MasterFieldMilitaryLevel.GetAttackRangeByFieldObjectLevelId(fieldObjectLevelId);
        isRangeAttacker = attackRange != 0;
      }
    }

    protected void CheckDarkCharacter(ref MapObject obj)
    {
      var attribute = MasterFieldObject.GetAttributeById(obj.fieldObjectId);
      // Only the DarkUnit bit of the attribute flags is tested, so other bits set alongside it do
      // not matter.
      isDarkCharacter = (MasterFieldObject.Attribute.DarkUnit & attribute) != 0;
    }

    protected void SetAttackMotionType(ref MapObject obj)
    {
      // Must run before SetAttackHit, so the hit effect and SetAttackMotion see whether this is
      // Attack2.
      isSpecialAttackMotion = obj.animation == Animation.Attack2;
    }

    // 遠距離攻撃ユニットかどうかだけでなくスキルによる攻撃・通常攻撃どちらかによっても呼び出し箇所を変えている。
    // 遠距離攻撃ユニットはAction時に、それ以外はAttack開始時に、それぞれ呼び出している。
    protected void SetAttackMotion()
    {
      // Plays only for melee units, passing the current direction's name to the effect player.
      if (!isRangeAttacker)
      {
        battleCommonEffectPlayer.PlayAttackMotion(character.DirectionTypeToString(direction), isSpecialAttackMotion);
      }
    }

    protected void CancelAttackMotion()
    {
      if (!isRangeAttacker)
      {
        battleCommonEffectPlayer.StopAttackMotion();
      }
    }

    // 城かどうか
    public override bool IsBuilding()
    {
      return false;
    }  

    // 対象物体のシーンオブジェクト取得
    public override GameObject GetGameObject()
    {
      // Returns the map root when no mesh exists, so callers still get an object before the mesh
      // is created.
      if (character != null)
      {
        return character.gameObject;
      }
      else
      {
        return MapRootObject.Instance.gameObject;
      }
    }

    // 対象物体のコライダーを持つシーンオブジェクト取得
    public override GameObject GetColliderGameObject()
    {
      // Characters created without InitHp have no collider and fall back to the map root.
      if (collider != null)
      {
        return collider.gameObject;
      }
      else
      {
        return MapRootObject.Instance.gameObject;
      }
    }

    // 対象物体のIDを取得
    public override uint GetFieldObjectId()
    {
      return fieldObjectId;
    }

    // 対象物体の名前を取得
    public override string GetFieldObjectName()
    {
      return fieldObjectName;
    }
    
    // 対象物体の種別取得
    public override MasterFieldObject.ObjectType GetFieldObjectType()
    {
      return fieldObjectType;
    }

    // 対象物体のサイズ取得
    public override byte GetFieldObjectSize()
    {
      return fieldObjectSize;
    }

    // 対象物体に対応したメッシュを取得
    public override MeshGameObject GetMeshGameObject()
    {
      return character;
    }

    public override void Disappear()
    {
      if(character != null)
      {
        character.Disappear();
      }
    }

    protected override void InitTrigger(MeshFieldObject parentObject, ref MapObject obj)
    {
      // Only ranged units and id 512000 get the base trigger; all others skip it.
      if(isRangeAttacker || obj.fieldObjectId == 512000) // 魔導師は弾撃ってないけど...
      {
        base.InitTrigger(parentObject, ref obj);
      }
    }

    public void Refresh()
    {
      // Assumes the mesh already exists; it is hidden and then refreshed.
      character.Disappear();
      character.Refresh();
    }

    // 解体指示
    public override void Destroy()
    {      
      // The mesh is refreshed before teardown. Then the collider, gauge and mesh objects are
      // destroyed, both effect players are released, and base cleanup runs last.
      if (character != null)
      {
        character.Refresh();
      }

      UnityEngine.Object.Destroy(collider);
      GameObjectDestroy(hpGauge);
      GameObjectDestroy(character);

      OrnamentPlayer.PlayerDestory(battleCommonEffectPlayer);
      OrnamentPlayer.PlayerDestory(battleOrnamentPlayer);
      base.Destroy();
    }
  }
}
