using UnityEngine;

namespace Jalsato.Ville
{
	/// <summary>
	/// Renderer of the "collider" program object of an LWF: it draws nothing and stands for the
	/// box collider the program object lays out, which stays enabled while the renderer lives.
	/// </summary>
	public class ColliderRenderer : LWF.Renderer
	{
		private BoxCollider collider;
		private LWF.UnityRenderer.Factory factory;

		public ColliderRenderer(LWF.LWF lwf, BoxCollider collider, LWF.UnityRenderer.Factory factory)
			: base(lwf)
		{
			this.collider = collider;
			this.factory = factory;
		}

		public BoxCollider Collider
		{
			get { return collider; }
		}

		public override void Destruct()
		{
			collider = null;
			factory = null;
			base.Destruct();
		}
	}
}
