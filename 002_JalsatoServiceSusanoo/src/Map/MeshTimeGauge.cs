/*
 * Gauge ornament that shows a percentage as one frame of a "gauge@" sequence. Init registers one
 * mesh source from the path table under an empty key, offsets the gauge by the field object's size
 * and sets priority 0. UpdateGauge clamps the value to 0..100 with a warning and flags a replay
 * only when the stored value differs; the next Update after initialization plays the matching
 * frame.
 */
using UnityEngine;
using Jalsato.Ville;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Map
{
    public class MeshTimeGauge : MeshOrnament
    {

        #region operates

		private int percent;
		private bool updateAnimationFlag;

        private string animationSequenceName
		{ 
			get
			{
				// Labels are percent plus one: 0 gives "gauge@1" and 100 gives "gauge@101".
				return "gauge@" + (percent + 1).ToString();
			} 
		}

        #endregion

        #region init frame

		public MeshTimeGauge() : base() {}

		public void Init(byte fieldObjectSize, string name)
        {
			string arcPath  = MapEngine.meshSourcesPathTable[name]["arc"].ToString();
			string texPath  = MapEngine.meshSourcesPathTable[name]["texture"].ToString();
			string meshPath = MapEngine.meshSourcesPathTable[name]["mesh"].ToString();
			meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>
			{
				{string.Empty, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)}}
			};
			
			float offsetXY = fieldObjectSize;
			// -1 makes the first UpdateGauge with any value other than -1 trigger a replay.
			percent = -1;
			MoveToObjectOffsetGridPositionXY(offsetXY, offsetXY);
			SetPriority(0.0f);
        }

        #endregion

		#region operate

		public void UpdateGauge(int newPercent)
		{
			// The comparison uses the raw value, so with 100 stored, a call with 150 clamps to 100
			// and flags the same frame again.
			if(percent != newPercent)
			{
				if(newPercent < 0)
				{
					ErrorEngine.LogWarning("achivement percent is negative value. " + newPercent);
					newPercent = 0;
				}
				else if(newPercent > 100)
				{
					ErrorEngine.LogWarning("achivement percent is over 100. " + newPercent);
					newPercent = 100;
				}
				percent = newPercent;
				updateAnimationFlag = true;
			}
		}

		#endregion

        #region LoadAndUpdate

        public override void Update()
        {
			if(initialized)
				UpdateAnimation();
			base.Update();
        }

		private void UpdateAnimation()
		{
			if(updateAnimationFlag) {
				PlaySequence(animationSequenceName, 0, null);
				updateAnimationFlag = false;
			}
		}
		#endregion LoadAndUpdate
    }
}
