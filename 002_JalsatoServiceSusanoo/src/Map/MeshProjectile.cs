/*
 * Projectile effect that plays one animation and hides itself when it reaches the last frame. Init
 * registers, for each key of MapEngine.projectileEffectTable, a base mesh source and an "add_"
 * mesh source for the effect named by that key's type column. Play starts the sequence at once if
 * loading is done, or else queues it for the first Update after initialization. Standby hides the
 * object, or defers hiding until OnLoad if it has not loaded yet. Move, Scaling, ScalingY and
 * Rotation are thin wrappers over the base class.
 */
using UnityEngine;
using Jalsato.Ville;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Map
{
	public class MeshProjectile : MeshOrnament
	{
		#region operates

		private string animationMeshName;
		/// <summary>
		/// Index of the last frame, FrameCount() - 1; with 12 frames it is 11.
		/// </summary>
		private int endFrame;

		private bool updateAnimationFlag = false;

		private bool standby = false;

		#endregion

		#region init frame

		public MeshProjectile() : base() {}

		public void Init(string type)
		{
			meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>();
			string arcPath;
			string texPath;
			string meshPath;
			string arcPath2;
			string texPath2;
			string meshPath2;
			foreach(string key in MapEngine.projectileEffectTable.Keys)
			{
				// The effect name for this key and type selects the row of
				// effectMeshSourcesPathTable.
				name = MapEngine.projectileEffectTable[key][type].ToString();
				arcPath  = MapEngine.effectMeshSourcesPathTable[name]["arc"].ToString();
				texPath  = MapEngine.effectMeshSourcesPathTable[name]["texture"].ToString();
				meshPath = MapEngine.effectMeshSourcesPathTable[name]["mesh"].ToString();
				arcPath2  = MapEngine.effectMeshSourcesPathTable[name]["add_arc"].ToString();
				texPath2  = MapEngine.effectMeshSourcesPathTable[name]["add_texture"].ToString();
				meshPath2 = MapEngine.effectMeshSourcesPathTable[name]["add_mesh"].ToString();
				// Every key gets two sources, the base set and the "add_" set, in that order.
				meshSources.Add(key, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath), new LwfMesh.MeshSource(arcPath2, texPath2, meshPath2)});
			}
		}

		#endregion

		#region PlayAnimation

		public void Play(string meshName)
		{
			animationMeshName = meshName;

			// Before initialization the request is only flagged, and UpdateAnimation replays it
			// with the latest animationMeshName.
			if(initialized) {
				PlaySequence(null, 0, animationMeshName);
				endFrame = FrameCount() - 1;
			}
			else
				updateAnimationFlag = true;
		}

		#endregion Play

		#region NextFrame

		public void Refresh()
		{
			RefreshMesh();
			// Clearing the flag also cancels any Play that is still queued.
			updateAnimationFlag = false;
		}

		#endregion NextFrame

		#region change pos, rot, scale

		public void Move(Vector3 gridPos, float coefOfPriority, Vector3 offset)
		{
			// Grid position first, then the world offset, then the fixed Z from the same priority
			// coefficient.
			SetGridPosition(gridPos, coefOfPriority);
			OffsetWorldPosition(offset.x, offset.y);
			SetFixedZ(coefOfPriority);
		}

		public void InitParam()
		{
			gameObject.transform.localPosition = new Vector3(0.0f,0.0f,0.0f);
			Scaling(1.0f);
			Rotation(0.0f);
		}

		public void Scaling(float scale)
		{
			SetScale(scale);
		}

		public void ScalingY(float scaleY)
		{
			SetScaleY(scaleY);
		}

		public void Rotation(float angle)
		{
			SetRotation(angle);
		}

		#endregion

		#region Appear / Disappear / standby

		public void Appear()
		{
			if(!gameObject.activeSelf)
				gameObject.SetActive( true );
		}

		public void Disappear()
		{
			if(gameObject.activeSelf)
				gameObject.SetActive( false );
		}

		public void Standby()
		{
			// Reset first so that a call after loading leaves no deferred hide behind.
			standby = false;
			if(initialized)
				gameObject.SetActive( false );
			else
				standby = true;
		}

		public bool StandbyOK()
		{
			return initialized;
		}

		#endregion

		#region LoadAndUpdate

		protected override void OnLoad()
		{
			base.OnLoad();

			// endFrame is set again at load because FrameCount is only known once the meshes are
			// loaded.
			endFrame = FrameCount() - 1;
			// standby
			if(standby)
			{
				gameObject.SetActive( false );
				standby = false;
			}
		}

		public override void Update()
		{
			if(initialized) {
				UpdateAnimation();
				UpdateSub();
			}
			base.Update();
		}

		private void UpdateAnimation()
		{
			if(updateAnimationFlag) {
				PlaySequence(null, 0, animationMeshName);
				endFrame = FrameCount() - 1;
				updateAnimationFlag = false;
			}
		}

		private void UpdateSub()
		{
			// Hides the projectile once the playing sequence reaches endFrame; it stays inactive
			// until Appear is called.
			if(isPlayingSequence && PlaySequenceFrame >= endFrame)
				Disappear();
		}

		#endregion LoadAndUpdate
	}
}
