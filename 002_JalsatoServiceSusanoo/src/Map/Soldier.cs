/*
 * Soldier that behaves as a plain map character when isBattle is false and as a battle soldier
 * when it is true. Scramble, or Standby, which also prepares the mesh, creates the mesh, hit,
 * trigger, effect players and HP gauge. Init then adapts these pieces to one MapObject. In battle
 * mode Update adds condition, HP and motion-speed updates to the position and animation steps.
 * Attacks register a hit callback, and id 512000 gets a separate handler.
 */
using UnityEngine;
using Jalsato.Ville;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
  // 兵士
  public class Soldier : Character
  {
    public bool isBattle;

    public Soldier() {}

    // InitとScrambleの中はどこでも呼べるように処理がかぶらないように心がける
    // Scrambleはここだけでいい
    public override void Scramble(ref MapObject obj)
    {

      InitMeshForBattleSoldier();
      InitHitForBattleSoldier(); // Hitの初期化はMeshの初期化より後に行う必要がある
      InitTriggerForBattleSoldier();
      InitBattleCommonEffectPlayerForBattleSoldier();
      InitConditionForBattleSoldier();

      // Runs last because the gauge hangs under the collider created here.
      InitHpForBattleSoldier(ref obj); 
    }

    public override void Standby(ref MapObject obj)
    {
      // Builds everything through Scramble and then asks the mesh to prepare itself; StandbyOK
      // reports when the mesh is ready.
      Scramble(ref obj);
      character.Standby();
    }
    public override bool StandbyOK()
    {
      return character.StandbyOK();
    }

    // 兵士のメッシュ取得
    private void InitMeshForBattleSoldier()
    {
      // Unlike Character.InitMeshCharacter, the name here is the fixed "SOLDIER"; Init renames the
      // object at the end.
      character = Factory<MeshCharacter>.Create("SOLDIER", MapRootObject.Instance.gameObject);
      character.InitBattleSoldier();
    }
    
    // 兵士用プログラムオブジェクト取得
    private void InitHitForBattleSoldier()
    {
      hit = Factory<HitProgramObject>.Create("HIT", character.gameObject);
      // The hit object starts in one-time mode; SetHitBattleSoldier adjusts it for each object.
      hit.Init(character, true);
    }
    
    private void InitTriggerForBattleSoldier()
    {
      trigger = Factory<TriggerProgramObject>.Create("TRIGGER", character.gameObject);
      trigger.Init(character);
    }
    
    private void InitBattleCommonEffectPlayerForBattleSoldier()
    {
      // No object is cached yet, so the player is created with an empty name and scale 1, and
      // every soldier gets the suicide-bomb effect here.
      battleCommonEffectPlayer = new BattleCommonEffectPlayer(character.gameObject, string.Empty, 1.0f);
      battleCommonEffectPlayer.InitSoldierSummon();
      battleCommonEffectPlayer.InitSoldierAttackHit();
      battleCommonEffectPlayer.InitSoldierDeadEffect();
      battleCommonEffectPlayer.InitSuicideBombEffect();
    }
    
    // 兵士用
    private void InitConditionForBattleSoldier()
    {
      // Attached to the hit object, so it follows the hit object. Its scale is set later from the
      // cached name in SetConditionForBattleSoldier.
      conditionEffectPlayer = new ConditionEffectPlayer(hit.gameObject, string.Empty, 1.0f);
    }
    
    // 兵士用
    private void InitHpForBattleSoldier(ref MapObject obj)
    {
      collider = Factory<ColliderProgramObject>.Create("COLLIDER", character.gameObject);
      collider.Init(character, true); // 兵士は最初から設定しておく

      // HP
      hpGauge = Factory<MeshHpGauge>.Create("HP_GAUGE", collider.gameObject);
      // Only the gauge's display mode is set here; its parameters for the actual unit come from
      // SetHpForBattleSoldier.
      hpGauge.Init(false, ref obj);
    }

    public override void Init(MapEngine mapEngine, ref MapObject obj)
    {
      // Both branches call character.SetMeshName, so the mesh must already exist from Scramble or
      // Standby. In battle mode CacheInfo must come before the layer checks, and
      // CheckAttackerRangeType must come before SetTriggerBattleSoldier, which reads
      // isRangeAttacker.
      if(!isBattle)
      {
        InitCommon2(mapEngine, ref obj);
        CacheInfo(ref obj);
        character.SetMeshName(ref obj);
        InitTransform();
        InitPosition(ref obj);
        InitAnimation();
      }
      else
      {
        InitCommon2(mapEngine, ref obj);
        CacheInfo(ref obj);
        character.SetMeshName(ref obj);
        CheckAttackerRangeType(ref obj);
        SetHitBattleSoldier(ref obj);
        SetTriggerBattleSoldier(ref obj);
        InitTransform();
        SetHpForBattleSoldier(ref obj);
        InitBattleSoldierPosition(ref obj);
        SetConditionForBattleSoldier();
        InitAnimation();
        Summon();
      }
      character.Appear(); // これをしないと出現して違う位置にいたモーションを始めたタイミングで移動してしまう。

      // The object name uses obj.id, so each Init renames it for the current unit.
      character.gameObject.name = "SOLDIER_" + obj.id;
    }

    private void SetHitBattleSoldier(ref MapObject obj)
    {
      // Same one-time rule as Character.InitHp, applied to the hit object that already exists.
      bool oneTimeMode = true;
      if(fieldObjectLayer != 1)
      {
        if(obj.IsDefense() || fieldObjectType == MasterFieldObject.ObjectType.LORD)
        {
          oneTimeMode = false;
        }
      }
      hit.SetOneTimeMode(oneTimeMode);
    }

    private void SetTriggerBattleSoldier(ref MapObject obj)
    {
      // Hides the trigger object for melee units other than id 512000.
      if(!isRangeAttacker && obj.fieldObjectId != 512000) // 魔導師は弾撃ってないけど...
      {
        trigger.gameObject.SetActive(false);
      }
    }

    protected void SetConditionForBattleSoldier()
    {
      conditionEffectPlayer.SetEffectScale(fieldObjectName);
      InitConditionSub();
    }

    private void SetHpForBattleSoldier(ref MapObject obj)
    {
      bool oneTimeMode = true;
      if(fieldObjectLayer != 1)
      {
        if(obj.IsDefense() || fieldObjectType == MasterFieldObject.ObjectType.LORD)
        {
          oneTimeMode = false;
        }
      }
      collider.SetOneTimeMode(oneTimeMode);

      InitHpParame(ref obj);
      // Seeding prevHp keeps the first UpdateHp from resending the starting HP.
      prevHp = obj.hp;
    }

    public override void Update(ref MapObject obj)
    {
      if(!isBattle)
      {
        base.Update(ref obj);
      }
      else
      {
        // Battle mode skips the base class's LORD check and always updates HP, because every
        // battle soldier has a gauge.
        UpdateBattleSoldierPosition(ref obj);
        UpdateCondition(ref obj);
        UpdateHp(ref obj);
        UpdateAnimation(ref obj);
        UpdateMotionSpeed(ref obj);
      }
    }

    protected override void Attack1(ref MapObject obj)
    {
      character.Attack1(direction);
      // The motion type is recorded before SetAttackHit so the hit effect knows Attack1 from
      // Attack2.
      SetAttackMotionType(ref obj);
      SetAttackHit(ref obj);
    }

    protected override void Attack2(ref MapObject obj)
    {
      character.Attack2(direction);
      SetAttackMotionType(ref obj);
      SetAttackHit(ref obj);
    }

    protected override void Dead()
    {
      // The death effect plays with the isSuicide flag; on a suicide the mesh disappears instead
      // of playing the death motion.
      battleCommonEffectPlayer.PlayDead(isSuicide);
      if ( isSuicide )
      {
        character.Disappear();
      }
      else
      {
        character.Dead();
      }
    }

    protected override void SetAttackHit(ref MapObject obj)
    {
      if (!isRangeAttacker && !isAttackMissed)
      {
        CalculateTargetHitWorldPosition(ref obj);

        // 魔導師の特別処理
        if(obj.fieldObjectId == 512000)
        {
          character.SetAttackHitFunc(DarkMageAttackHitHandler);
        }
        else
        {
          character.SetAttackHitFunc(AttackHitHandler);
        }
      }
    }
   
    protected void InitTransform()
    {
      // Resets the local position and scale, which an explosion death's Scaling may have changed.
      character.gameObject.transform.localPosition = Vector3.zero;
      // スケール
      character.gameObject.transform.localScale = Vector3.one;
    }

    // 魔導師特別処理
    private void DarkMageAttackHitHandler()
    {
      // Plays the muzzle effect at the trigger position when a trigger object exists, then the
      // normal hit effect.
      if(trigger != null && trigger.gameObject != null) // trigger.gameObject は自動経路が無効のため pathsystem でのみ non-null
      {
        battleCommonEffectPlayer.PlayDarkMageMuzzle(trigger.gameObject.transform.position);
      }
      AttackHitHandler();
    }

  } // クラス Soldier

} // 名前空間 Jalsato.Service.Susanoo.Map
