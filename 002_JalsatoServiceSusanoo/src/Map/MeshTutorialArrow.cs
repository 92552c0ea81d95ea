/*
 * Tutorial arrow built from one path-table row under an empty key, with priority 0. Play sets a
 * flag that the next Update after initialization turns into a PlaySequence call with no sequence
 * or mesh name. Move sets the grid position with coefficient 1 and puts priority 0 back, and
 * MoveOffset shifts the arrow relative to its object. Stop calls Destroy instead of clearing the
 * flag.
 */
using UnityEngine;
using Jalsato.Ville;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Map
{
    public class MeshTutorialArrow : MeshOrnament
    {

        #region operates

		// animation play
		private bool updateAnimationFlag = false;

        #endregion

        #region init frame

		public MeshTutorialArrow() : base() {}

		public void Init(string name)
        {
			string arcPath  = MapEngine.meshSourcesPathTable[name]["arc"].ToString();
			string texPath  = MapEngine.meshSourcesPathTable[name]["texture"].ToString();
			string meshPath = MapEngine.meshSourcesPathTable[name]["mesh"].ToString();
			meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>
			{
				{string.Empty, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)}}
			};

			SetInvokerFlag(true);
			SetPriority(0.0f);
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
				// Null names play the default sequence and mesh.
				PlaySequence(null, 0, null);
				updateAnimationFlag = false;
			}
		}

		#endregion LoadAndUpdate

		#region operate

		public void Move(Vector3 gridPos)
		{
            SetGridPosition(gridPos, 1.0f);
			// Priority is put back to 0 after every move, following SetGridPosition.
			SetPriority(0.0f);
		}

		public void MoveOffset(float offsetX, float offsetY)
		{
			MoveToObjectOffsetGridPositionXY(offsetX, offsetY);
		}

		public void Play()
		{
			updateAnimationFlag = true;
		}

		public void Stop()
		{
			// Unlike the other ornaments' Stop, this destroys the arrow instead of clearing
			// updateAnimationFlag.
			Destroy();
		}

		#endregion
    }
}
