/*
 * General facility in battle, set up and updated like the other battle buildings. On break it
 * plays the break effect and stops the upgrade ornament.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleGeneralFacility : Building
	{
		public BattleGeneralFacility()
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
			InitLevel(ref obj);
			// Only field object 110000 gets the union flag. Update checks the same id, so the flag
			// is refreshed only where it was set up.
			if (obj.fieldObjectId == 110000u)
			{
				InitUnionFlagForBattle(ref obj);
			}
			InitPosition(ref obj);
			InitCondition(fieldObjectName);
			InitImprovementStateForBattle(ref obj);
			InitAnimation();
			SetNonAnimationUpdateMode();
		}

		public override void Update(ref MapObject obj)
		{
			UpdateCondition(ref obj);
			UpdateHp(ref obj);
			if (obj.fieldObjectId == 110000u)
			{
				UpdateUnionFlagForBattle(ref obj);
			}
			UpdateAnimation(ref obj);
		}
		
		protected override void Break(ref MapObject obj)
		{
			building.Break();
			battleCommonEffectPlayer.PlayBreak();
			buildingOrnamentPlayer.StopUpgrade();
		}
	}
}
