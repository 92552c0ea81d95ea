/*
 * Treasure box in battle, summoned with an effect at Init; Update does nothing.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleTreasureBox : Building
	{
		public BattleTreasureBox()
			: base()
		{
		}

		public override void Init(MapEngine mapEngine, ref MapObject obj)
		{
			// 防衛リプレイでは出てこないらしい
			if (MapRootObject.Instance.IsReplayOfDefense == false)
			{
				// In a defense replay none of this runs, so the box gets no mesh, rugs or effects.
				InitCommon(mapEngine, ref obj);
				InitMeshBuilding(ref obj);
				InitBattleCommonEffectPlayer();
				InitRugs(ref obj);
				InitLevel(ref obj);
				InitPosition(ref obj);
				InitAnimation();
				battleCommonEffectPlayer.InitSummon();
				battleCommonEffectPlayer.PlaySummon();
				SetNonAnimationUpdateMode();
			}
		}
		
		public override void Update(ref MapObject obj)
		{
		}
	}
}
