/*
 * Map effect shown when the UI touches a field object. Init sizes and places the effect over the
 * object using its grid origin and master size, pulls it toward the viewer, and leaves it hidden
 * with playback pending. Appear and Disappear toggle its GameObject. Once loaded, each Update
 * restarts the sequence when it is dirty. On reaching the last frame it either destroys itself or
 * marks itself dirty again to loop, depending on the mode.
 */
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Service.Susanoo.Map;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// UIを触った時に演出するエフェクトクラス.
	/// </summary>
	public class LwfEffectForUI : LwfMapBase
	{
		/// <summary>UIエフェクトの再生モード</summary>
		private MapEffectForUI.Mode		mode;
		/// <summary>UIエフェクトの終了フレーム</summary>
		private int						endFrame;
		/// <summary>UIエフェクトの再生中か</summary>
		private bool					isActive;

		/// <summary>UIをタッチした対象オブジェクトの大きさ</summary>
		private int						objectSize;

		/// <summary>コンストラクタ</summary>
		public LwfEffectForUI()
			: base()
		{
		}

		/// <summary>初期化.</summary>
		public void Init(ref MapGameObject.Info info)
		{
			// Falls back to one cell and logs an error when the field object has no master entry.
			this.objectSize = 1;					// デフォは1マスで
			MasterFieldObject.Element master = MasterFieldObject.Get(info.fieldObjectId);
			if (master != null)
			{
				this.objectSize = master.Size;
			}
			else
			{
				ErrorEngine.LogError("No master data. fieldObjectId=" + info.fieldObjectId);
			}

			// The mesh is built from info.source as its only mesh source list.
			this.meshSources = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<LwfMesh.MeshSource>>() { { string.Empty, info.source } };

			var halfOffset = this.objectSize / 2.0f;
			// Centres the effect on the footprint. For example, size 2 at origin (5,5) is placed
			// from (4,4).
			var checkPosition = new Vector3(info.gridOriginX - halfOffset, info.gridOriginY - halfOffset, 0f);
			this.ApplyTransform(checkPosition, this.objectSize);

			// アニメより手前に表示しなきゃならない
			this.MoveToObjectOffsetPriority(-40.0f);

			// Defaults to destroying itself at the end. isDirty makes the first Update after
			// loading start playback, and isActive false keeps it hidden until Appear is called.
			this.mode = MapEffectForUI.Mode.EndDestroy;
			this.isDirty = true;
			this.isActive = false;
		}
		/// <summary>再生モードを変える.</summary>
		public void SetPlayMode(MapEffectForUI.Mode m)
		{
			this.mode = m;
		}

		/// <summary>アクティベート.</summary>
		public void Appear()
		{
			if (!this.isActive)
			{
				this.isActive = true;
				this.gameObject.SetActive(this.isActive);
			}
		}

		/// <summary>非アクティベート.</summary>
		public void Disappear()
		{
			if(this.isActive)
			{
				this.isActive = false;
				this.gameObject.SetActive(this.isActive);
			}
		}

		/// <summary>読み込み完了時の通知.</summary>
		protected override void OnLoad()
		{
			// FrameCount is only known after loading, so the last frame's index is taken here. Any
			// visibility chosen before the load is also applied now.
			base.OnLoad();

			// 終了フレーム
			this.endFrame = this.FrameCount() - 1;

			// アクティベート描画がオン
			this.gameObject.SetActive(this.isActive);
		}

		/// <summary>UI再生エフェクトを演出する.</summary>
		public override void Update()
		{
			// Nothing plays until loading has finished, but base.Update still runs on every call.
			if (this.initialized)
			{
				if(this.isDirty)
				{
					this.PlaySequence();
					this.isDirty = false;
				}

				// 終了フレームに達した
				if(this.PlaySequenceFrame >= this.endFrame)
				{
					this.OnLastFrame();
				}
			}
			base.Update();
		}

		/// <summary>演出終了時に呼ばれる.</summary>
		private void OnLastFrame()
		{
			switch (this.mode)
			{
				case MapEffectForUI.Mode.EndDestroy:		// 終了で破棄
				{
					this.Destroy();
				}
				break;

				case MapEffectForUI.Mode.Loop:				// ループする
				{
					// Looping works by setting isDirty, which makes the next Update call
					// PlaySequence again.
					this.isDirty = true;
				}
				break;
			}
		}
	}
}
