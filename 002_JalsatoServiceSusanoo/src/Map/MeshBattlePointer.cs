using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Marker put on the battle map by a player (or by the tutorial). Without loop it hides after
	/// one play; Play shows it again.
	/// </summary>
	public class MeshBattlePointer : MeshOrnament
	{
		private bool loop;
		private bool updateAnimationFlag;
		private int endFrame;

		public void Init(string name, bool loop)
		{
			meshSources = new Dictionary<string, List<MeshSource>> { { string.Empty, MeshSourcesOf(name) } };
			this.loop = loop;
			SetInvokerFlag(loop);
		}

		public void Move(Vector3 gridPosition)
		{
			SetGridPosition(gridPosition, 1.0f);
			SetPriority(-30.0f);
		}

		/// <summary>Moves to the centre of an object of size cells standing at gridPosition.</summary>
		public void MoveCenterPosition(Vector3 gridPosition, float size)
		{
			Move(gridPosition);
			MoveToObjectCenterPosition(size);
		}

		public void Scale(float scale)
		{
			SetScale(scale);
		}

		public void Play()
		{
			gameObject.SetActive(true);
			updateAnimationFlag = true;
		}

		public override void Update()
		{
			if (initialized) {
				if (updateAnimationFlag) {
					updateAnimationFlag = false;
					PlaySequence(null, 0, null);
					endFrame = FrameCount() - 1;
				} else if (!loop && isPlayingSequence && PlaySequenceFrame >= endFrame) {
					gameObject.SetActive(false);
				}
			}
			base.Update();
		}
	}
}
