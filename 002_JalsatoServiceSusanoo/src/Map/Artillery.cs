/*
 * Controls an artillery building on the home map. Init runs the building setup steps once, and
 * each Update call refreshes state from the shared MapObject in a fixed order. UpdateRotation adds
 * an idle random spin, which is kept across calls in three fields and turns the building one step
 * per call.
 */
using System;
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using Animation = Jalsato.Service.Susanoo.SusanooPlugin.Animation;
using ImprovementState = Jalsato.Service.Susanoo.UserData.Map.MapObject.State;

namespace Jalsato.Service.Susanoo.Map
{
	public class Artillery : Building
	{
		/// <summary>
		/// These track the spin's direction, whether a spin is running, and how many steps are
		/// left. All three are set together when a spin starts.
		/// </summary>
		bool isClockwise;
		bool exeRandomRotation;
		int rotateCount;

		public Artillery()
			: base()
		{
		}

		public override void Init(MapEngine mapEngine, ref MapObject obj)
		{
			
			InitCommon(mapEngine, ref obj);
			InitMeshBuilding(ref obj);
			InitBuildingOrnamentPlayer();
			InitRugs(ref obj);
			InitImprovementStateForBuilding(ref obj);
			InitSelectedOrFloatingStateForBuilding(ref obj);
			InitHp(isDispable: false, obj: ref obj);
			InitRotation(ref obj);
			InitLevel(ref obj);
			InitPosition(ref obj);
			InitAnimation();
			SetNonAnimationUpdateMode();
		}
		
		public override void Update(ref MapObject obj)
		{
			UpdateImprovementStateForBuilding(ref obj);
			UpdateSelectedOrFloatingStateForBuilding(ref obj);
			UpdateBalloon(ref obj);
			UpdateIdleEffect(ref obj);
			UpdateHp(ref obj);
			UpdateLevel(ref obj);
			UpdatePosition(ref obj);
			UpdateAnimation(ref obj);
			UpdateRotation(ref obj);
			UpdateRugs(ref obj);
		}
		
		protected override void UpdateRotation(ref MapObject obj)
		{
			// 砲兵マスのみに適用
			if ((fieldObjectAttribute & MasterFieldObject.Attribute.CanRotateArtillery) != 0)
			{
				// A dead artillery keeps its last facing.
				if (obj.animation == Animation.Dead)
				{
					return;
				}
				// No spin starts or continues while the building is being built or upgraded.
				if (prevImprovementState != ImprovementState.Building && prevImprovementState != ImprovementState.Upgrading)
				{
					if (exeRandomRotation == false)
					{
						// Integer Range excludes the max, so r runs from 0 to 999 and a spin
						// starts with odds of 2 in 1000 per call. An r of 0 turns clockwise and an
						// r of 1 turns the other way.
						int r = UnityEngine.Random.Range(0, 1000);
						if (r == 0 || r == 1)
						{
							exeRandomRotation = true;
							// With equal bounds, integer Range returns that bound, so every spin
							// lasts 10 steps.
							rotateCount = UnityEngine.Random.Range(10, 10);
							isClockwise = r == 0;
						}
					}
					else
					{
						// Rotation indices run from 1 to 48 and wrap: clockwise, 48 becomes 1, and
						// counterclockwise, 1 becomes 48.
						int rotation = prevRotation;
						if (isClockwise == true)
						{
							rotation++;
							if (rotation > 48)
							{
								rotation = 1;
							}
						}
						else
						{
							rotation--;
							if (rotation < 1)
							{
								rotation = 48;
							}
						}
						building.ChangeRotation(rotation);
						SetPrevRotation(rotation);
						rotateCount--;
						if (rotateCount <= 0)
						{
							exeRandomRotation = false;
						}
					}
				}
			}
		}
	}
}
