using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Battle and skill effect made of one or more effect prefabs (each a main and an additive
	/// mesh). Play starts it (after an optional delay) on the first Update after loading; the end
	/// is the last frame minus the end offset.
	/// </summary>
	public class MeshEffect : MeshOrnament
	{
		public enum PlayMode
		{
			/// <summary>Plays once and hides.</summary>
			OneTime,
			/// <summary>Plays once and hides; kept to be played again.</summary>
			OneTimeReuse,
			Loop,
			/// <summary>Plays the prefabs in turn; the last one loops.</summary>
			LastOneLoop,
		}

		public enum PlayPositionMode
		{
			Center,
			Bottom,
		}

		private PlayMode playMode;
		private float priority;
		private float parentSize;
		private bool relativePriority;
		private int[] endOffsets;
		private int meshCount;
		private int meshIndex;
		private int endFrame;
		private bool playRequested;
		private float playTime;

		public void Init(string prefabName, PlayMode mode, PlayPositionMode posMode, float priority, float parentSize,
			int endOffset = 1, bool isInvoker = false, bool relativePriority = true)
		{
			Init(new string[] { prefabName }, mode, posMode, priority, parentSize, new int[] { endOffset }, isInvoker, relativePriority);
		}

		/// <summary>
		/// isInvoker keeps the effect running while the map is halted (skill cut-ins);
		/// relativePriority false puts it at a fixed depth instead of relative to the parent.
		/// </summary>
		public void Init(string[] prefabNames, PlayMode mode, PlayPositionMode posMode, float priority, float parentSize,
			int[] endOffsets, bool isInvoker = false, bool relativePriority = true)
		{
			meshSources = new Dictionary<string, List<MeshSource>>();
			for (int i = 0; i < prefabNames.Length; i++) {
				meshSources.Add(i.ToString(), EffectSourcesOf(prefabNames[i]));
			}
			meshCount = prefabNames.Length;
			playMode = mode;
			this.priority = priority;
			this.parentSize = parentSize;
			this.relativePriority = relativePriority;
			this.endOffsets = endOffsets;
			SetInvokerFlag(isInvoker);
			if (posMode == PlayPositionMode.Center) {
				MoveToObjectCenterPosition(parentSize);
			}
			SetPriorty();
		}

		/// <summary>Applies the depth again (after a move or a change of parent).</summary>
		public void SetPriorty()
		{
			if (relativePriority) {
				SetPriority(priority);
			} else {
				SetFixedZ(priority);
			}
		}

		public void Play(float delay = 0f)
		{
			meshIndex = 0;
			playRequested = true;
			playTime = Time.realtimeSinceStartup + delay;
		}

		public void Appear()
		{
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}
		}

		public void Disappear()
		{
			if (gameObject.activeSelf) {
				gameObject.SetActive(false);
			}
		}

		public void Move(Vector3 gridPosition)
		{
			SetGridPosition(gridPosition, parentSize);
			SetPriorty();
		}

		public void MoveWorldPosition(Vector3 worldPosition)
		{
			transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
		}

		public void Scaling(float scale)
		{
			SetScale(scale);
		}

		public void ChangeParent(GameObject newParent)
		{
			transform.parent = newParent.transform;
		}

		public override void Update()
		{
			if (initialized) {
				if (playRequested && Time.realtimeSinceStartup >= playTime) {
					playRequested = false;
					StartMesh();
				} else if (isPlayingSequence && !playRequested && PlaySequenceFrame >= endFrame) {
					OnLastFrame();
				}
			}
			base.Update();
		}

		private void StartMesh()
		{
			string key = meshIndex.ToString();
			if (!HasMesh(key)) {
				return;
			}
			PlaySequence(null, 0, key);
			int offset = endOffsets != null && meshIndex < endOffsets.Length ? endOffsets[meshIndex] : 1;
			endFrame = FrameCount(null, key) - offset;
		}

		private void OnLastFrame()
		{
			switch (playMode) {
			case PlayMode.Loop:
				StartMesh();
				break;
			case PlayMode.LastOneLoop:
				if (meshIndex < meshCount - 1) {
					meshIndex++;
				}
				StartMesh();
				break;
			default:
				// The mesh stays on its last frame until played again; the effect is hidden.
				endFrame = int.MaxValue;
				Disappear();
				break;
			}
		}
	}
}
