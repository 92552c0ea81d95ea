using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// An effect placed in a UI movie as a program object ("EF_..._UI"): its own LWF, the entry of
	/// that name in the UI's archive, played on a game object of that name under the UI. At its
	/// end frame (OffsetEndFrame frames before the last) it is destroyed, loops or stops, by
	/// endMode. Alive until Destroy.
	/// </summary>
	public class LwfUIEffect : LWFExObject
	{
		public enum EndFrameMode
		{
			Destroy,
			Loop,
			Stop,
		}

		public EndFrameMode endMode = EndFrameMode.Destroy;
		public int OffsetEndFrame;

		public bool Alive
		{
			get { return isAlive && !destroyed; }
		}

		private bool destroyed;

		/// <summary>
		/// What the UI LWF builds for the program object: it starts the effect.
		/// </summary>
		public class Renderer : LWF.Renderer
		{
			private LwfUIEffect effect;

			public Renderer(LWFObject owner, string archivePath, string name, LWF.LWF lwf) : base(lwf != null ? lwf : owner.lwf)
			{
				GameObject gameObject = new GameObject(name);
				gameObject.transform.parent = owner.gameObject.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				effect = gameObject.AddComponent<LwfUIEffect>();
				LWFExObject ownerEx = owner as LWFExObject;
				effect.Init(name, 0f, 1f, 0, ownerEx != null ? ownerEx.mCamera : null, true);
				effect.mArchivePath = archivePath;
			}

			public override void Destruct()
			{
				if (effect != null && effect.Alive) {
					effect.Destroy();
				}
				effect = null;
			}
		}

		public override void Update()
		{
			base.Update();
			if (!Alive || lwf == null || lwf.rootMovie == null) {
				return;
			}
			if (lwf.rootMovie.currentFrame < lwf.data.movies[0].frames - OffsetEndFrame) {
				return;
			}
			switch (endMode) {
			case EndFrameMode.Destroy:
				Destroy();
				break;
			case EndFrameMode.Stop:
				lwf.rootMovie.Stop();
				break;
			}
		}

		public void Destroy()
		{
			destroyed = true;
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
