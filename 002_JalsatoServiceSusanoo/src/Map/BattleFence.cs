/*
 * Fence in battle. Init sets up mesh, hit, effects, HP, fence type, level, position and condition,
 * and each Update refreshes condition, HP, fence type and animation in that order. On break it
 * shows the broken mesh and plays the common break effect.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleFence : Building
	{
		public BattleFence()
			: base()
		{
		}
		
		public override void Init(MapEngine mapEngine, ref MapObject obj)
		{
			InitCommon(mapEngine, ref obj);
			InitMeshBuilding(ref obj);
			InitHit(building, ref obj);
			InitBattleCommonEffectPlayer();
			InitBuildingOrnamentPlayer();
			InitHp(isDispable: false, obj: ref obj);
			InitFenceType(ref obj);
			InitLevel(ref obj);
			InitPosition(ref obj);
			InitCondition(fieldObjectName);
			InitAnimation();
			SetNonAnimationUpdateMode();
		}
		
		public override void Update(ref MapObject obj)
		{
			UpdateCondition(ref obj);
			UpdateHp(ref obj);
			UpdateFenceType(ref obj);
			UpdateAnimation(ref obj);
		}

		protected override void Break(ref MapObject obj)
		{
			building.Break();
			battleCommonEffectPlayer.PlayBreak();
		}
	}
}
