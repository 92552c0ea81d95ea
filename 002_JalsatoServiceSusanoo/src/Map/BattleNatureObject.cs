/*
 * Nature object in battle. Init builds it once and Update does nothing, so its look stays fixed
 * after Init.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleNatureObject : Building
	{
		public BattleNatureObject()
			: base()
		{
		}

		public override void Init(MapEngine mapEngine, ref MapObject obj)
		{
			InitCommon(mapEngine, ref obj);
			InitMeshBuilding(ref obj);
			InitBattleCommonEffectPlayer();
			InitLevel(ref obj);
			InitPosition(ref obj);
			InitAnimation();

			// 旗の召喚
			if (obj.fieldObjectId == 111000u)
			{
				InitUnionFlagForBattle(ref obj);
				InitRugs(ref obj);
				battleCommonEffectPlayer.InitSummon();
				battleCommonEffectPlayer.PlaySummon();
			}

			SetNonAnimationUpdateMode();
		}
		
		public override void Update(ref MapObject obj)
		{
		}
	}
}
