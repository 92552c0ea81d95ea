/*
 * Meteor-then-fire skill effect. PlayMeteor plays the meteor at the skill position and starts a
 * timer. Update shakes the camera once, then starts the fire if the skill is still active and
 * replays it on a fixed loop until the skill ends. The skill sound starts with the first fire and
 * stops at the end. All waits are in real seconds divided by the game frame-rate ratio.
 */
using UnityEngine;
using Jalsato.Ville;
using ActiveSkillStatus = Jalsato.Service.Susanoo.SusanooPlugin.ActiveSkillStatus;

namespace Jalsato.Service.Susanoo.Map
{
	public class NelfyMeteorAndFire : Jalsato.Service.Susanoo.Map.Effect
	{
		private const float FIRE_APPEAR_TIME = 0.5f;
		
		private const float METEOR_SHAKE_TIME = 0.5f;
		
		private const float FIRE_LOOP_DURATION = 1.6f;
		
		SkillEffectPlayer skillEffectPlayer;

		float prevTime;
		bool isPlay, isShake;
		int mapObjectId;
		bool goToLeft, isPlayFire;

		
		public NelfyMeteorAndFire()
			: base()
		{
		}

		/// <summary>
		/// Init only logs a failed status read and resets the flags.
		/// </summary>
		public void Init(string fieldObjectName, int mapObjId, float coefOfPriority, SkillEffectPlayer effectPlayer)
		{
			Init(coefOfPriority);
			skillEffectPlayer = effectPlayer;
			mapObjectId = mapObjId;

			ActiveSkillStatus activeSkillStatus = new ActiveSkillStatus();
			if (SusanooPlugin.GetActiveSkillStatus(mapObjectId, ref activeSkillStatus) < 0)
			{
				ErrorEngine.LogError("Failure GetActiveSkillStatus. ID = " + mapObjectId.ToString());
			}

			// goToLeft is never set to true in this class, so the meteor always uses the same
			// direction.
			goToLeft = false;
			isPlay = false;
			isShake = false;
			isPlayFire = false;
		}

		public void PlayMeteor()
		{
			ActiveSkillStatus activeSkillStatus = new ActiveSkillStatus();
			SusanooPlugin.GetActiveSkillStatus(mapObjectId, ref activeSkillStatus);

			skillEffectPlayer.PlayNelfyMeteor(activeSkillStatus.position, goToLeft);
			prevTime = Time.realtimeSinceStartup;
			isPlay = true;
		}
		
		public override void Update()
		{
			if (initialized == true && isPlay == true)
			{
				float diffTime = Time.realtimeSinceStartup - prevTime;
				if (isPlayFire == false)
				{
					// The shake and the fire both wait 0.5 seconds, so they happen on the same
					// call with the shake first; at ratio 2 that wait is 0.25 seconds.
					if (isShake == false && diffTime >= METEOR_SHAKE_TIME / MapRootObject.Instance.GameFrameRateRatio)
					{
						MapCamera.Instance.StartShake(20);
						isShake = true;
					}

					if (diffTime >= FIRE_APPEAR_TIME / MapRootObject.Instance.GameFrameRateRatio)
					{
						ActiveSkillStatus activeSkillStatus = new ActiveSkillStatus();
						SusanooPlugin.GetActiveSkillStatus(mapObjectId, ref activeSkillStatus);
						// If the skill ended before the fire appears, playback stops without the
						// sound ever starting.
						if (activeSkillStatus.active == true)
						{
							skillEffectPlayer.PlayNelfyFire(activeSkillStatus.radius, activeSkillStatus.position, gameObject);
							// Restarting the timer makes the 1.6-second loop count from this fire.
							prevTime = Time.realtimeSinceStartup;
							isPlayFire = true;
							SoundUtil.PlaySkillSE2(603000u);
						}
						else
						{
							isPlay = false;
						}
					}
				}
				else
				{
					if (Time.realtimeSinceStartup - prevTime >= FIRE_LOOP_DURATION / MapRootObject.Instance.GameFrameRateRatio)
					{
						ActiveSkillStatus activeSkillStatus = new ActiveSkillStatus();
						SusanooPlugin.GetActiveSkillStatus(mapObjectId, ref activeSkillStatus);
						if (activeSkillStatus.active == true)
						{
							skillEffectPlayer.PlayNelfyFire(activeSkillStatus.radius, activeSkillStatus.position, gameObject);
							prevTime = Time.realtimeSinceStartup;
						}
						else
						{
							// This is the only place in the class that stops the sound started
							// with the first fire.
							isPlay = false;
							SoundUtil.StopSkillSE2(603000u, true);
						}
					}
				}
			}
		}
		
		public override void Destroy()
		{
			if (skillEffectPlayer != null)
			{
				OrnamentPlayer.PlayerDestory(skillEffectPlayer);
			}
			skillEffectPlayer = null;

			base.Destroy();
		}
	}
}
