/*
 * Resource facility in battle. When HP falls, ChangeHp measures how much stored resource was lost
 * and plays a spread effect scaled to that loss. Break adds a camera shake for two ids.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleResourceFacility : Building
	{
		public BattleResourceFacility()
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
			InitResourceInfoForBattle(ref obj);
			InitLevel(ref obj);
			InitPosition(ref obj);
			InitCondition(fieldObjectName);
			InitImprovementStateForBattle(ref obj);
			InitAnimation();
			// Field objects 100000 and 103000 skip the non-animation update mode that every other
			// id gets.
			if (fieldObjectId != 100000u && fieldObjectId != 103000u)
			{
				// 資源施設のみ、動作を替えたい
				SetNonAnimationUpdateMode();
			}
		}

		public override void Update(ref MapObject obj)
		{
			UpdateCondition(ref obj);
			UpdateHp(ref obj);
			UpdateAnimation(ref obj);
		}
		
		protected override void ChangeHp(ref MapObject obj)
		{
			int _hp = obj.hp;
			// Only an HP drop counts, and the resource lost since the last drop is compared with
			// the capacity.
			if (prevHp > _hp)
			{
				SetRemainResourceForBattle(ref obj);
				int damage = prevRemainResource - remainResource;
				// This is an integer percent of capacity. With a capacity of 1000, a loss of 950
				// gives 95 (largest spread), 500 gives 50 (medium spread), and 10 gives 1
				// (smallest spread, because damage is above 0).
				int remainRate = damage * 100 / resourceCapacity;
				
				if (remainRate >= 91)
				{
					battleCommonEffectPlayer.PlaySpreadResource(isMateriaResourceFacility, 2);
				}
				else if (remainRate >= 46)
				{
					battleCommonEffectPlayer.PlaySpreadResource(isMateriaResourceFacility, 1);
				}
				else if (damage > 0)
				{
					battleCommonEffectPlayer.PlaySpreadResource(isMateriaResourceFacility, 0);
				}
				// Stored so the next drop is measured from here.
				SetPrevRemainResource(remainResource);
			}
		}

		protected override void Break(ref MapObject obj)
		{
			building.Break();
			battleCommonEffectPlayer.PlayBreak();
			buildingOrnamentPlayer.StopUpgrade();
			if ((fieldObjectId == 100000u) || (fieldObjectId == 113000u))
			{
				MapCamera.Instance.StartShake(5);
			}
		}
	}
}
