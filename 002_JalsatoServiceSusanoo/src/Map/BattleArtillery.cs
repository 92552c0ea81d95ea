/*
 * Battle version of the artillery, which also sets up hit and trigger areas and the condition.
 * Each Update runs condition, HP, animation and then rotation. Break shows the destroyed mesh,
 * plays the break effect and stops the upgrade ornament.
 */
using System;
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Animation = Jalsato.Service.Susanoo.SusanooPlugin.Animation;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleArtillery : Building
	{
		public BattleArtillery()
			: base()
		{
		}

		public override void Init(MapEngine mapEngine, ref MapObject obj)
		{
			InitCommon(mapEngine, ref obj);
			InitMeshBuilding(ref obj);
			InitHit(building, ref obj);
			InitTrigger(building, ref obj);
			InitBattleCommonEffectPlayer();
			InitBuildingOrnamentPlayer();
			InitHp(isDispable: false, obj: ref obj);
			InitRotation(ref obj);
			InitLevel(ref obj);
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
			UpdateAnimation(ref obj);
			UpdateRotation(ref obj);
		}
		
		protected override void Break(ref MapObject obj)
		{
			building.Break();
			battleCommonEffectPlayer.PlayBreak();
			buildingOrnamentPlayer.StopUpgrade();
		}
		
		protected override void UpdateRotation(ref MapObject obj)
		{
			// 砲兵マスは準備中のみ回転するので
			if (obj.animation == Animation.Prepare && (fieldObjectAttribute & MasterFieldObject.Attribute.CanRotateArtillery) != 0)
			{
				// The turret aims only while in the Prepare animation and with the rotating
				// artillery attribute. The angle comes from the object's size and state, and the
				// building turns it into a rotation index starting from the previous one.
				float angle = GetAngle(fieldObjectSize, ref obj);

				int rotation = building.CalculateRotation(prevRotation, angle, ref obj);
				// Changing only on a difference avoids re-applying the same facing on every call.
				if (prevRotation != rotation)
				{
					building.ChangeRotation(rotation);
					SetPrevRotation(rotation);
				}
			}
		}
	}
}
