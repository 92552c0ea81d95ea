/*
 * Spawns one-shot trap effects under the player's parent: each of the three Play methods builds a
 * new centered MeshEffect from its own prefab, plays it at once and registers it in the inherited
 * createOrnaments list. No reference is kept and no sound is played, so repeated calls create
 * separate instances.
 */
namespace Jalsato.Service.Susanoo.Map
{
	using UnityEngine;

	/// <summary>
	/// トラップエフェクトプレイヤー
	/// </summary>
	public class TrapEffectPlayer : OrnamentPlayer
	{
		#region Constructor
		public TrapEffectPlayer(GameObject parent, string fieldObjectName, float parentSize) : base(parent, fieldObjectName, parentSize)
		{
		}
		#endregion


		#region ボム
		public void PlayBomb()
		{
			const string prefabName = "EF_trap_bomb_start";

			MeshEffect eff = Factory<MeshEffect>.Create("EF_BOMB", parent);
			// Unlike the skill effects, traps use the Center position mode and are neither delayed
			// nor reparented.
			eff.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Center, -198f, parentFieldObjectSize, 1, false, true);
			eff.Play(0);

			createOrnaments.Add(eff);
		}
		#endregion


		#region ビッグボム
		public void PlayBigBomb()
		{
			const string prefabName = "EF_trap_big_bomb_start";
			MeshEffect eff = Factory<MeshEffect>.Create("EF_BIG_BOMB", parent);
			eff.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Center, -198f, parentFieldObjectSize, 1, false, true);
			eff.Play(0);

			createOrnaments.Add(eff);
		}
		#endregion


		#region ブロウ
		public void PlayBlow()
		{
			const string prefabName = "EF_trap_blow_start";
			MeshEffect eff = Factory<MeshEffect>.Create("EF_BLOW", parent);
			eff.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Center, -198f, parentFieldObjectSize, 1, false, true);
			eff.Play(0);

			createOrnaments.Add(eff);
		}
		#endregion
	}
}
