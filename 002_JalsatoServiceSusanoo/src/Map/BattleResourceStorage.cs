/*
 * Resource storage in battle. It inherits the facility's HP-drop spread effect and break, and adds
 * a volume that is set at Init and refreshed each Update between HP and animation. Unlike its
 * parent, it enters non-animation update mode for every id.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
	public class BattleResourceStorage : BattleResourceFacility
	{
		public BattleResourceStorage()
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
			InitVolume(ref obj);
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
			UpdateVolume(ref obj);
			UpdateAnimation(ref obj);
		}
	}
}
