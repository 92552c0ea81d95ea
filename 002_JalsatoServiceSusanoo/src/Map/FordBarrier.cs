/*
 * Plays a barrier skill effect while the plugin reports the skill as active. Play starts it only
 * if the skill is active, and Update replays the loop every LOOP_DURATION scaled by the frame-rate
 * ratio. It ends the effect when the skill stops or PlayEnd is called.
 */
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
	public class FordBarrier : Effect
	{

		private const float LOOP_DURATION = 1.8f;

		private float prevTime = 0;

		public FordBarrier()
		{
		}

		public void Init(string fieldObjectName, int mapObjId, float coefOfPriority, SkillEffectPlayer effectPlayer)
		{
			Init(coefOfPriority);
			skillEffectPlayer = effectPlayer;
			this.mapObjectId = mapObjId;
			SusanooPlugin.ActiveSkillStatus param = new SusanooPlugin.ActiveSkillStatus();

			// On failure an error is logged and the default radius is kept.
			if (SusanooPlugin.GetActiveSkillStatus(this.mapObjectId, ref param) < 0) {
				ErrorEngine.LogError("Failure GetActiveSkillStatus. ID = " + this.mapObjectId);
			}
			this.radius = param.radius;
			isPlayEnd = false;
		}

		public void Play()
		{
			isPlayEnd = false;
			SusanooPlugin.ActiveSkillStatus param = new SusanooPlugin.ActiveSkillStatus();
			SusanooPlugin.GetActiveSkillStatus(mapObjectId, ref param);
			if (param.active) {
				MapCamera.Instance.StartShake((int) eCharacterShake.SHAKE_NONE, false);
				skillEffectPlayer.PlayFordBarrier(radius, gameObject);
				prevTime = Time.realtimeSinceStartup;
				isPlay = true;
			}
		}

		public void PlayEnd()
		{
			// The guard makes the end effect play at most once per Play, whether PlayEnd or Update
			// gets there first.
			if (isPlay && !isPlayEnd) {
				skillEffectPlayer.StopFordBarrier();
				skillEffectPlayer.PlayFordBarrierEnd(radius);
				isPlayEnd = true;
				isPlay = false;
			}
		}

		public override void Update()
		{
			if (initialized && isPlay) {
				SusanooPlugin.ActiveSkillStatus param = new SusanooPlugin.ActiveSkillStatus();
				SusanooPlugin.GetActiveSkillStatus(mapObjectId, ref param);
				if (param.active) {
					// Example: at ratio 2 the loop replays every 0.9 s instead of 1.8 s.
					if (Time.realtimeSinceStartup - prevTime >= LOOP_DURATION / MapRootObject.Instance.GameFrameRateRatio) {
						skillEffectPlayer.PlayFordBarrier(radius, gameObject);
						prevTime = Time.realtimeSinceStartup;
					}
				} else {
					skillEffectPlayer.StopFordBarrier();
					skillEffectPlayer.PlayFordBarrierEnd(radius);
					isPlayEnd = true;
					isPlay = false;
				}
			}
		}

		public override void Destroy()
		{
			if (skillEffectPlayer != null) {
				OrnamentPlayer.PlayerDestory(skillEffectPlayer);
			}
			
			skillEffectPlayer = null;
			base.Destroy();
		}

		SkillEffectPlayer skillEffectPlayer;

		float radius;
		bool isPlay = false;
		
		int mapObjectId;

		bool isPlayEnd;
	}
}
