/*
 * Trap in battle. Init adds a trap effect player and rugs and, unlike the other battle buildings
 * here, does not set non-animation update mode. Break, Attack and Prepare map battle events onto
 * the trap mesh and its effects.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleTrap : Building
	{
		public BattleTrap()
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
			InitTrapEffectPlayer();
			InitRugs(ref obj);
			InitHp(false, ref obj);
			InitLevel(ref obj);
			InitPosition(ref obj);
			InitCondition(fieldObjectName);
			InitAnimation();
		}

		public override void Update(ref MapObject obj)
		{
			UpdateCondition(ref obj);
			UpdateTrapRugs(ref obj);
			UpdateHp(ref obj);
			UpdateAnimation(ref obj);
			UpdateRugs(ref obj);
		}
		
		protected override void Break(ref MapObject obj)
		{
			building.BreakTrap();
			// Ids 400000, 401000 and 405000 each get their own effect, and any other id only shows
			// the broken trap.
			switch (obj.fieldObjectId)
			{
			case 400000u:
				trapEffectPlayer.PlayBomb();
				break;
			case 401000u:
				trapEffectPlayer.PlayBigBomb();
				break;
			case 405000u:
				trapEffectPlayer.PlayBlow();
				break;
			}
		}

		protected override void Attack(ref MapObject obj)
		{
			building.Fire();
			// Id 405000 plays the blow effect both when it fires and when it breaks.
			if (obj.fieldObjectId == 405000u)
			{
				// 吹っ飛ばし演出
				trapEffectPlayer.PlayBlow();
			}
		}
		
		protected override void Prepare()
		{
			building.Appear();
		}
	}
}
