/*
 * Init takes the starting grid point and reads the target from obj.position once, so later moves
 * of the object are not followed. Play records the start time and flags the sequence to start on
 * the next initialized Update. Each later Update moves the effect along the line by elapsed time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Energy that flies from a drained grid point to the draining unit and calls back on
	/// arrival, then hides.
	/// </summary>
	public class MeshHpDrainEnergy : MeshOrnament
	{
		private const string PREFAB_NAME = "EF_ryzac_skillP_energy";
		private const float FLIGHT_TIME = 0.5f;

		private Vector3 from;
		private Vector3 to;
		private Action onArrive;
		private float startTime = -1f;
		private bool updateAnimationFlag;

		public void Init(Vector3 gridPosition, Action onArrive, ref SusanooPlugin.MapObject obj)
		{
			meshSources = new Dictionary<string, List<MeshSource>> { { string.Empty, EffectSourcesOf(PREFAB_NAME) } };
			from = gridPosition;
			to = obj.position;
			this.onArrive = onArrive;
			SetGridPosition(from, 1.0f);
			SetPriority(-178.0f);
		}

		public void Play()
		{
			startTime = Time.time;
			updateAnimationFlag = true;
		}

		public override void Update()
		{
			if (initialized && updateAnimationFlag) {
				updateAnimationFlag = false;
				PlaySequence(null, 0, null);
			}
			if (startTime >= 0) {
				// Fraction of FLIGHT_TIME elapsed, held to 0–1. For example, 0.25 s after Play t
				// is 0.5, halfway between from and to.
				float t = Mathf.Clamp((Time.time - startTime) / FLIGHT_TIME, 0f, 1f);
				SetGridPosition(Vector3.Lerp(from, to, t), 1.0f);
				SetPriority(-178.0f);
				if (t >= 1f) {
					// startTime is reset before hiding and calling onArrive, so arrival fires only
					// once.
					startTime = -1f;
					gameObject.SetActive(false);
					if (onArrive != null) {
						onArrive();
					}
				}
			}
			base.Update();
		}
	}
}
