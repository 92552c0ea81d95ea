/*
 * Looping area effect. Init binds the effect player, parents both area effects to this object and
 * reads the radius. Play starts the effects, Update replays them on every loop, and Stop only ends
 * the replaying.
 */
using UnityEngine;
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using ActiveSkillStatus = Jalsato.Service.Susanoo.SusanooPlugin.ActiveSkillStatus;

namespace Jalsato.Service.Susanoo.Map
{
	public class FragaArea : Effect
	{
		private const float LOOP_DURATION = 1f;

		float prevTime;

		SkillEffectPlayer skillEffectPlayer;
		float radius;
		bool isPlay;
		
		public FragaArea()
			: base()
		{
		}

		public void Init(string fieldObjectName, float coefOfPriority, SkillEffectPlayer effectPlayer, ref MapObject obj)
		{
			Init(coefOfPriority);
			skillEffectPlayer = effectPlayer;
			skillEffectPlayer.SetParentFragaSlowArea(this.gameObject);
			skillEffectPlayer.SetParentFragaSlowAreaSub(this.gameObject);

			radius = 1f;
			// A negative result falls back to a radius of 1.
			if (SusanooPlugin.GetPassiveSkillRadius(obj.id, ref radius) < 0)
			{
				radius = 1f;
			}
		}

		public void Play()
		{
			skillEffectPlayer.PlayFragaSlowArea(radius);
			skillEffectPlayer.PlayFragaSlowAreaSub(radius);
			
			prevTime = Time.realtimeSinceStartup;
			isPlay = true;
		}

		public void Stop()
		{
			isPlay = false;
		}



		public override void Update()
		{
			if (initialized == true &&
			    isPlay == true)
			{
				// Real time ignores time scale. The loop shortens as the frame-rate ratio grows;
				// for example, it is 0.5 seconds at ratio 2.
				if (Time.realtimeSinceStartup - prevTime >= LOOP_DURATION / MapRootObject.Instance.GameFrameRateRatio)
				{
					Play();
				}
			}
		}
		
		/// <summary>
		/// The effect player is released and cleared before the base cleanup, so a second Destroy
		/// skips it.
		/// </summary>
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
