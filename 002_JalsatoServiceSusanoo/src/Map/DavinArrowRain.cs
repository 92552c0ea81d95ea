/*
 * Plays an arrow-rain skill effect and shakes the camera weakly. Init reads the skill's radius and
 * repeat count from the plugin. Each Play starts the animations and queues one shake start time
 * 0.6 s ahead. Update runs the queued shakes in order as each becomes due, and stops playing after
 * the shake whose index reaches repeat - 1.
 */
using UnityEngine;
using System.Collections.Generic;

using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
	public class DavinArrowRain : Effect
	{
		private const float START_SHAKE_DELAY = 0.6f;
		private const float SHAKE_DELAY = 0.2f;

		private float prevTime = 0;

		public DavinArrowRain()
		{
		}

		public void Init(string fieldObjectName, GameObject parent, int mapObjId, float coefOfPriority, SkillEffectPlayer effectPlayer)
		{
			Init(coefOfPriority);
			this.skillEffectPlayer = effectPlayer;
			this.mapObjectId = mapObjId;
			SusanooPlugin.ActiveSkillStatus param = new SusanooPlugin.ActiveSkillStatus();
			
			// On failure an error is logged, but Init carries on with the default-constructed
			// status values.
			if (SusanooPlugin.GetActiveSkillStatus(this.mapObjectId, ref param) < 0) {
				ErrorEngine.LogError("Failure GetActiveSkillStatus. ID = " + this.mapObjectId);
			}
			this.radius = param.radius;
			// For example, repeat 3 gives 2, so the third queued shake ends play.
			lastShakeNumber = param.repeat - 1;
			shakeCounter = 0;
			startTimeList = new List<float>();
		}

		public void Play()
		{
			skillEffectPlayer.PlayActionDavinFire();
			skillEffectPlayer.PlayActionDavin(radius);
			startTimeList.Add(Time.realtimeSinceStartup + START_SHAKE_DELAY);
			isPlay = true;
		}

		public override void Update()
		{
			if (initialized && isPlay) {
				while (shakeCounter < startTimeList.Count) {
					// A shake is due SHAKE_DELAY / GameFrameRateRatio after its queued time; at
					// ratio 1 that is 0.8 s after Play, and at ratio 2 it is 0.7 s.
					if (Time.realtimeSinceStartup - startTimeList[shakeCounter] >= SHAKE_DELAY / MapRootObject.Instance.GameFrameRateRatio) {
						MapCamera.Instance.StartShake((int) eCharacterShake.SHAKE_WEAK, false);

						if (lastShakeNumber <= shakeCounter) {
							isPlay = false;
							break;
						}
						shakeCounter++;
					} else {
						break;
					}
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

		int shakeCounter;
		int lastShakeNumber;
		List<float> startTimeList;
		SkillEffectPlayer skillEffectPlayer;

		float radius;
		int repeat;
		bool isPlay = false;
		
		int mapObjectId;
	}
}
