/*
 * Plays frame-by-frame mesh animation. PlaySequence picks a starting frame for each Data entry
 * stored under a mesh name, loads that frame's mesh into the matching meshFilters slot and assigns
 * its material. Update then moves each slot along its frame's next link at a wall-clock rate.
 * current[j] pairs with meshFilters[j] and meshRenderers[j] by index. Meshes come from the shared
 * LwfMeshResourceCache and are counted in loadedMeshInfos so ReleaseAll can return them, while
 * meshes or materials the cache does not retain are destroyed when replaced. Start must run before
 * PlaySequence, because current is created there.
 */
using Jalsato.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato {
namespace Ville {
	public class LwfAnimatingMesh : LwfMesh
	{
		private float lastAnimationUpdatedTime;
		public float interval;
		/// <summary>
		/// One frame per active mesh slot; index j here is also the index into meshFilters and
		/// meshRenderers.
		/// </summary>
		private List<FrameInfo> current;
		protected bool initialized = false;
		private bool isMotionStop = false;

		/// <summary>
		/// Number of Retain calls per MeshInfo; ReleaseAll calls UnloadMesh once for each counted
		/// retain.
		/// </summary>
		private Dictionary<MeshInfo, int> loadedMeshInfos;
		/// <summary>
		/// Set by OnLoad so the next Update seeds lastAnimationUpdatedTime instead of measuring
		/// from an old or zero time.
		/// </summary>
		private bool firstUpdate = false;

		protected bool isInvoker { get; private set; }
		protected HashSet<string> retainEvents;
		/// <summary>
		/// Per-instance speed factor, multiplied with the map's GameFrameRateRatio to shorten the
		/// frame interval.
		/// </summary>
		protected float frameRateRatio = 1.0f;

		public LwfAnimatingMesh()
			: base()
		{
		}

		protected void SetFreeze()
		{
			isFreeze = true;
		}
		
		private bool isChangeSequence = false;
		private bool isFreeze = false;

		
		private void Retain(MeshInfo meshInfo)
		{
			int reference = 0;
			if (!this.loadedMeshInfos.TryGetValue(meshInfo, out reference))
				reference = 0;
			this.loadedMeshInfos[meshInfo] = reference + 1;
		}
		
		private bool IsRetain(MeshInfo meshInfo)
		{
			return this.loadedMeshInfos.ContainsKey(meshInfo);
		}
		
		/// <summary>
		/// Removes the entry whatever its count; callers here follow it with a single UnloadMesh.
		/// </summary>
		private void Release(MeshInfo meshInfo)
		{
			if (this.loadedMeshInfos.ContainsKey(meshInfo))
				this.loadedMeshInfos.Remove(meshInfo);
		}
		
		/// <summary>
		/// Returns every counted mesh to the cache, then destroys any renderer material or filter
		/// mesh the cache does not report as retained.
		/// </summary>
		private void ReleaseAll()
		{
			if (this.loadedMeshInfos != null) {
				foreach (KeyValuePair<MeshInfo, int> pair in this.loadedMeshInfos) {
					MeshInfo meshInfo = pair.Key;
					int releaseCount = pair.Value;
					for (int i = 0; i < releaseCount; i++)
						LwfMeshResourceCache.SharedInstance().UnloadMesh(meshInfo);
				}
				this.loadedMeshInfos = new Dictionary<MeshInfo, int>();
			}
			
			if (this.meshRenderers != null)
			for (int i = 0, n = this.meshRenderers.Length; i < n; i++) {
				if (this.meshRenderers[i] != null && !LwfMeshResourceCache.SharedInstance().IsRetained(this.meshRenderers[i].sharedMaterial))
					Material.Destroy(this.meshRenderers[i].sharedMaterial);
			}
			
			if (this.meshFilters != null)
			for (int i = 0, n = this.meshFilters.Length; i < n; i++) {
				if (this.meshFilters[i] != null && !LwfMeshResourceCache.SharedInstance().IsRetained(this.meshFilters[i].sharedMesh))
					Mesh.Destroy(this.meshFilters[i].sharedMesh);
			}
		}

		/// <summary>
		/// アニメーションがほぼ終了状態だとTrue
		/// </summary>
		protected void SetMotionStopFlag(bool flag)
		{
			isMotionStop = flag;
		}

		/// <summary>
		/// アニメーションのイベント情報だけ取得したい場合はInvokerを使用
		/// </summary>
		protected void SetInvokerFlag(bool flag)
		{
			isInvoker = flag;
		}

		/// <summary>
		/// スタート時はアニメーション情報リストを初期化する
		/// </summary>
		public override void Start()
		{
			this.current = new List<FrameInfo>();
			this.loadedMeshInfos = new Dictionary<MeshInfo, int>();

			this.retainEvents = new HashSet<string>();

			base.Start();
		}

		public void RefreshMesh()
		{
			this.ReleaseAll();
		}
		public override void Destroy()
		{
			// Cleared before releasing so Update returns early and stops touching the released
			// meshes.
			this.initialized = false;
			this.ReleaseAll();
			base.Destroy();
		}

		/// <summary>
		/// ロード時にはフラグを初期化する
		/// </summary>
		protected override void OnLoad()
		{
			base.OnLoad();
			this.initialized = true;
			firstUpdate = true;
		}

		/// <summary>
		/// アニメーションの処理
		/// </summary>
		public override void Update()
		{
			base.Update();
			// A frozen object still runs while isChangeSequence is set by PlaySequence; the final
			// step below clears it.
			if (!initialized || ((isFreeze && !isChangeSequence) || current == null || current.Count == 0)) return;

			var time = Time.realtimeSinceStartup;
			// Seconds per frame after speed scaling, e.g. interval 1/30 s with frameRateRatio 2
			// and game ratio 1 gives about 0.0167 s.
			var corrected = interval / (frameRateRatio * Service.Susanoo.Map.MapRootObject.Instance.GameFrameRateRatio);
			if (firstUpdate) {
				// Backdating by one interval makes the first Update after loading see one frame
				// already due.
				lastAnimationUpdatedTime = time - corrected;
				firstUpdate = false;
			}
			
			var elapsed = time - lastAnimationUpdatedTime;
			var steps = 0;
			if (elapsed >= corrected) {
				// Whole frames due, e.g. elapsed 0.05 s at 1/30 s per frame gives 1 step; the
				// leftover 0.0167 s carries over because only corrected*steps is added below.
				steps = (int)(elapsed / corrected);
			}
			lastAnimationUpdatedTime += corrected * steps;

			// The clock has already moved on, so frames due while motion is stopped or the map is
			// inactive are dropped, not caught up later.
			if (isMotionStop || ( ! isInvoker && ! Service.Susanoo.Map.MapRootObject.Instance.Active)) return;

			for (int i = 0; i < steps; i++) {
				for (int j = 0; j < this.current.Count; j++) {
					// A frame whose next is itself is a held frame, so that slot does not change.
					if (this.current[j] == this.current[j].next)
						continue;

					// Before advancing, destroy the old mesh if the cache does not retain it,
					// otherwise return it to the cache when not in battle.
					if (!LwfMeshResourceCache.SharedInstance().IsRetained(this.meshFilters[j].sharedMesh))
						Mesh.Destroy(this.meshFilters[j].sharedMesh);
					else if ( ! Service.Susanoo.Map.MapRootObject.Instance.IsBattle && this.IsRetain(this.current[j].meshInfo)) {
						this.Release(this.current[j].meshInfo);
						LwfMeshResourceCache.SharedInstance().UnloadMesh(this.current[j].meshInfo);
					}

					this.current[j] = this.current[j].next;

					this.RetainEvents(this.current[j].events);

					// Earlier steps only walk the frame chain and collect events; only the last
					// step loads a mesh, so skipping several frames costs one load per slot.
					if (i == steps - 1) {
						this.Retain(this.current[j].meshInfo);
						this.meshFilters[j].sharedMesh = LwfMeshResourceCache.SharedInstance().LoadMesh(this.current[j].meshInfo);
						isChangeSequence = false;
					}
				}
			}
		}
		
		/// <summary>
		/// アクティブ/非アクティブの時間の記録開始
		/// </summary>
		protected override void Awake()
		{
			this.LastActivateTime = 0;
			isDisable = false;
			this.firstUpdate = false;
		}
		/// <summary>
		/// アクティブされた
		/// </summary>
		protected override void OnEnable()
		{
			if (isDisable) {
				float duration = Time.realtimeSinceStartup - LastActivateTime;
				// Shifts the clock by the time spent disabled, so the animation resumes at the
				// frame it left instead of jumping ahead.
				lastAnimationUpdatedTime += duration;
				isDisable = false;
			}
		}
		
		private float LastActivateTime;
		private bool isDisable = false;
		
		/// <summary>
		/// 非アクティブになった記録
		/// </summary>
		protected override void OnDisable()
		{
			isDisable = true;
			this.LastActivateTime = Time.realtimeSinceStartup;
		}

		protected override void OnApplicationPause(bool pauseStatus)
		{
			// Events gathered before a pause are discarded.
			if (pauseStatus) this.retainEvents.Clear();
			base.OnApplicationPause(pauseStatus);
		}

		protected void SetFrameRateRatio(float ratio)
		{
			// Zero or negative ratios are ignored, which keeps the division in Update finite.
			if (ratio > 0)
				frameRateRatio = ratio;
		}

		protected void ResetFrameRateRatio()
		{
			this.frameRateRatio = 1.0f;
		}

		protected bool isPlayingSequence { get; private set; }
		/// <summary>
		/// A null meshName replays defaultName, and a given one becomes the new default; the first
		/// Data entry's frame rate sets interval for all slots.
		/// </summary>
		public virtual void PlaySequence(string sequenceName=null, int frameNo=0, string meshName=null)
		{
			if (!isAlive) return ;
			if (meshName == null)
				meshName = defaultName;
			else
				defaultName = meshName;

			Data[] mesh = null;
			
			if (!this.data.TryGetValue(meshName, out mesh)) {
				ErrorEngine.LogError("[LWFAnimatingMesh] can't find mesh name:" + meshName);
				return;
			}
			
			this.interval = 1.0f / mesh[0].renderedMesh.FrameRate;
			
			// Outside battle, the old frames' meshes go back to the cache before current is
			// replaced.
			if ( ! Service.Susanoo.Map.MapRootObject.Instance.IsBattle && this.current != null) {
				for (int i = 0; i < this.current.Count; i++) {
					if (this.IsRetain(this.current[i].meshInfo)) {
						this.Release(this.current[i].meshInfo);
						LwfMeshResourceCache.SharedInstance().UnloadMesh(this.current[i].meshInfo);
					}
				}
			}

			this.current.Clear();
			
			int meshIndex = 0;
			for (; meshIndex < mesh.Length; meshIndex++) {
					
				this.isPlayingSequence = true;
				this.isChangeSequence = true;
				var datum = mesh[meshIndex];
				var info = datum.renderedMesh.GetFrame(sequenceName, frameNo);
				datum.renderedMesh.SetDefaultSequenceName(sequenceName);
				this.current.Add(info);
				
				// A missing material is only logged; a missing frame or MeshInfo clears current
				// and returns, so slots filled earlier stay visible but Update no longer animates
				// them.
				if (info == null || info.meshInfo == null || datum.material == null) {
					ErrorEngine.LogError("[LWFAnimatingMesh] mesh null : " + meshName);
					if (info == null || info.meshInfo == null) {
						this.current.Clear();
						return;
					}
				}
				
				if (!LwfMeshResourceCache.SharedInstance().IsRetained(this.meshFilters[meshIndex].sharedMesh))
					Mesh.Destroy (this.meshFilters[meshIndex].sharedMesh);
				
				Retain(info.meshInfo);
				this.meshFilters[meshIndex].sharedMesh = LwfMeshResourceCache.SharedInstance().LoadMesh(info.meshInfo);
				
				if (!LwfMeshResourceCache.SharedInstance().IsRetained(this.meshRenderers[meshIndex].sharedMaterial))
					Material.Destroy (this.meshRenderers[meshIndex].sharedMaterial);
				
				this.meshRenderers[meshIndex].sharedMaterial = datum.material;
				this.meshRenderers[meshIndex].enabled = true;
			}
			
			// Slots beyond this mesh's Data count are hidden, not destroyed.
			for (; meshIndex < meshRenderers.Length; meshIndex++) {
				this.meshRenderers[meshIndex].enabled = false;
			}
			
			// Only slot 0's events are recorded for the starting frame.
			if (this.current.Count > 0) {
				RetainEvents(this.current[0].events);
			}
		}
		
		public virtual int FrameCount(string sequenceName=null, string meshName=null)
		{
			if (meshName == null)
				meshName = defaultName;
			Data[] mesh = null;
			
			if (!this.data.TryGetValue(meshName, out mesh)) {
				ErrorEngine.LogError("[LWFAnimatingMesh] can't find mesh name:" + meshName);
				return 0;
			}
			// Counts frames from the first Data entry only, and returns 0 when the mesh name is
			// unknown.
			return mesh [0].renderedMesh.GetFrameCount(sequenceName);
		}
		
		public bool ContainCurrentMeshEvent(string name)
		{
			if (current == null || current.Count <= 0)
				return false;
			// Only slot 0's events are checked, as in GetCurrentMeshEvents and PlaySequenceFrame.
			var index = System.Array.IndexOf(current[0].events, name);
			if (index < 0)
				return false;
			return true;
		}
		
		public bool GetCurrentMeshEvents(out string[] events)
		{
			events = null;
			if (current == null || current.Count <= 0)
				return false;
			events = current[0].events;
			return true;
		}
		
		public bool GetMeshProgramObject(out MeshProgramObject result, string label, string sequenceName=null,
				string meshName=null, int frameNo=0)
		{
			RenderedMesh renderedMesh = null;
			Data[] mesh = null;
			result = null;
			
			if (meshName == null)
				meshName = defaultName;
			// Returns false whenever no default name has been set, even when meshName is passed.
			if (defaultName == null)
				return false;

			if (!this.data.TryGetValue (meshName, out mesh)) {
				ErrorEngine.LogError("[LWFAnimatingMesh] can't find mesh name:" + meshName);
				return false;
			}
			
			renderedMesh = mesh [0].renderedMesh;
			
			if (!renderedMesh.GetMeshProgramObject(out result, label, sequenceName, frameNo))
				return false;
			return true;
		}
		
		private bool ContainCurrentMeshProgramObject(string label)
		{
			// Slot 0 must exist, have program objects enabled, and contain the label.
			if (this.current == null || this.current.Count <= 0 ||
				!this.current [0].programObjects.enable ||
				!this.current [0].programObjects.programObjects.ContainsKey(label)) {
				return false;
			}
			return true;
		}
		
		public bool GetCurrentMeshProgramObject(string label, out MeshProgramObject pObj)
		{
			if (!ContainCurrentMeshProgramObject(label)) {
				pObj = null;
				return false;
			}
			pObj = this.current [0].programObjects.programObjects [label];
			return true;
		}
		
		/// <summary>
		/// 再生中のフレーム数を取得する
		/// </summary>
		public int PlaySequenceFrame
		{
			get
			{
				if (this.current == null || this.current.Count <= 0)
					return 0;
				return this.current [0].frameNumber;
			}
		}

		private void RetainEvents(string[] events)
		{
			foreach (var e in events) {
				this.retainEvents.Add(e);
			}
		}
		public bool Initialized()
		{
			return this.initialized;
		}
	}
}
}
