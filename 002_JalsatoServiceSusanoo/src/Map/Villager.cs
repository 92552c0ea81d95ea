/*
 * Villager that moves and animates like a Character but does nothing on attack or death
 * animations, with no HP gauge, and its transparency driven by the snapshot's typeSpecific value.
 */
using UnityEngine;
using Jalsato.Ville;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
  // 村人
  public class Villager : Character
  {
    private int prevAlpha;

    public Villager() {}

    public override void Init(MapEngine mapEngine, ref MapObject obj)
    {
      InitCommon(mapEngine, ref obj);
      InitMeshCharacter(ref obj);
      InitVisibility();
      InitPosition(ref obj);
      InitAnimation();
    }

    protected override void InitVisibility()
    {
      // Starts fully opaque, so a snapshot value of 100 causes no alpha change.
      prevAlpha = 100;
    }

    public override void Update(ref MapObject obj)
    {
      UpdateVisibility(ref obj);
      UpdatePosition(ref obj);
      UpdateAnimation(ref obj);
    }

    protected override void UpdateVisibility(ref MapObject obj)
    {
      if(obj.typeSpecific != prevAlpha)
      {
        // アルファ値は 0 ～ 100 でサーバーから値が送られる
        prevAlpha = obj.typeSpecific;
        // An out-of-range value is logged and treated as fully opaque: 40 gives alpha 0.4, while
        // 150 logs an error and gives 1.0.
        if(prevAlpha < 0 || 100 < prevAlpha)
        {
          ErrorEngine.LogError("Alpha is less 0 or over 100. ID = " + obj.id);
          prevAlpha = 100;
        }
        character.ChangeAlpha((float)(((float)prevAlpha) * 0.01f));
      }
    }

    /// <summary>
    /// The attack and death hooks are empty, so those animations change no motion for a villager.
    /// </summary>
    protected override void Attack1(ref MapObject obj)
    {}

    protected override void Attack2(ref MapObject obj)
    {}

    protected override void Dead()
    {}

  } // クラス Villager

} // 名前空間 Jalsato.Service.Susanoo.Map
