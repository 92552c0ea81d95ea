using System;
using System.Collections.Generic;
using UnityEngine;
using LWF.Format;

namespace Jalsato.Ville
{
	/// <summary>
	/// Lwf base.
	/// </summary>
	public class LwfBase : LwfBlinkableObject
	{
		/// <summary>
		/// The m parent.
		/// </summary>
		protected LWFObject mParent;
		/// <summary>
		/// The m target movie name.
		/// </summary>
		protected string mTargetMovieName;
		/// <summary>
		/// The m attach name.
		/// </summary>
		protected string mAttachName;
		/// <summary>
		/// The m root dir.
		/// </summary>
		protected string mRootDir = string.Empty;
		/// <summary>
		/// The m asset format.
		/// </summary>
		protected string mAssetFormat = string.Empty;
		/// <summary>
		/// Lwf -> world
		/// </summary>
		public static readonly float PIXEL_HEIGHT_TO_WORLD = 0.01f;
		/// <summary>
		/// The default z rate.
		/// </summary>
		public static readonly float DEFAULT_Z_RATE = 0.0001f;
		/// <summary>
		/// Used only for child LWFs; a root is always scaled by PIXEL_HEIGHT_TO_WORLD instead.
		/// </summary>
		private float mScaling = 1f;
		/// <summary>
		/// The m r.
		/// </summary>
		protected float mR = 1f;
		/// <summary>
		/// The m g.
		/// </summary>
		protected float mG = 1f;
		/// <summary>
		/// The m b.
		/// </summary>
		protected float mB = 1f;
		/// <summary>
		/// The m a.
		/// </summary>
		protected float mA = 1f;
		private bool mUseBoxCollider = true;
		private bool mEnabledOnBecameInvisible = true;

		private BoxCollider mBoxCollider;
		/// <summary>
		/// The m callback queue.
		/// </summary>
		protected List<Action> mCallbackQueue;
		/// <summary>
		/// The m collider press action.
		/// </summary>
		protected Action<object> mColliderPressAction;
		/// <summary>
		/// The m collider release action.
		/// </summary>
		protected Action<object> mColliderReleaseAction;

		/// <summary>
		/// Gets the collider press action.
		/// </summary>
		/// <value>The collider press action.</value>
		public Action<object> ColliderPressAction {
			get {
				return mColliderPressAction;
			}
			set {
				mColliderPressAction = value;
			}
		}

		/// <summary>
		/// Gets the collider release action.
		/// </summary>
		/// <value>The collider release action.</value>
		public Action<object> ColliderReleaseAction {
			get {
				return mColliderReleaseAction;
			}
			set {
				mColliderReleaseAction = value;
			}
		}
		/// <summary>
		/// Sets a value indicating whether this <see cref="Jalsato.Ville.LwfBase"/> enabled on became invisible.
		/// </summary>
		/// <value><c>true</c> if enabled on became invisible; otherwise, <c>false</c>.</value>
		public bool EnabledOnBecameInvisible {
			set {
				mEnabledOnBecameInvisible = value;
			}
		}
			
		/// <summary>
		/// Initializes a new instance of the <see cref="Jalsato.Ville.LwfBase"/> class.
		/// </summary>
		public LwfBase()
		{
			mCallbackQueue = new List<Action>();
		}

		private void InitInternal(string pAssetName, LWFObject pParent = null, string pTargetMovieName = null, string pAttachName = null, float pZOffset = 0, bool pUseBoxCollider = true)
		{
			this.mParent = pParent;
			this.mTargetMovieName = pTargetMovieName;
			this.mAttachName = pAttachName;
			this.mUseBoxCollider = pUseBoxCollider;
			string path = mRootDir + pAssetName;
			float zRate = DEFAULT_Z_RATE;
			// A root uses DEFAULT_Z_RATE; a child takes its parent factory's zRate, or 1 when the
			// parent has no factory.
			if (mParent != null) {
				if (mParent.factory != null) {
					zRate = mParent.factory.zRate;
				} else {
					zRate = 1f;
				}
			}
			LWFCamera lwfCamera = LWFCamera.SharedInstance ();
			// Falls back to Camera.main when no shared LWFCamera exists.
			Camera cameraObject = lwfCamera != null ? lwfCamera.gameObject.camera : Camera.main;
			Camera cameraObject2 = cameraObject;
			base.Init (path, 
				pZOffset, 
				zRate, 
				0, 
				cameraObject2,
				mParent == null,
				null, 
				postLoadCallback
			);
		}

		/// <summary>
		/// Init the specified pAssetId, pParent, pTargetMovieName, pAttachName, pZOffset and pUseBoxCollider.
		/// </summary>
		/// <param name="pAssetId">P asset identifier.</param>
		/// <param name="pParent">P parent.</param>
		/// <param name="pTargetMovieName">P target movie name.</param>
		/// <param name="pAttachName">P attach name.</param>
		/// <param name="pZOffset">P z offset.</param>
		/// <param name="pUseBoxCollider">If set to <c>true</c> p use box collider.</param>
		public virtual void Init(int pAssetId, LWFObject pParent = null, string pTargetMovieName = null, string pAttachName = null, float pZOffset = 0, bool pUseBoxCollider = true)
		{
			// mAssetFormat needs a {0} placeholder: format "ui/{0}" with id 12 gives "ui/12",
			// loaded from mRootDir + "ui/12".
			InitInternal (string.Format (mAssetFormat, pAssetId), pParent, pTargetMovieName, pAttachName, pZOffset, pUseBoxCollider);
		}

		/// <summary>
		/// Init the specified pAssetName, pParent, pTargetMovieName, pAttachName, pZOffset and pUseBoxCollider.
		/// </summary>
		/// <param name="pAssetName">P asset name.</param>
		/// <param name="pParent">P parent.</param>
		/// <param name="pTargetMovieName">P target movie name.</param>
		/// <param name="pAttachName">P attach name.</param>
		/// <param name="pZOffset">P z offset.</param>
		/// <param name="pUseBoxCollider">If set to <c>true</c> p use box collider.</param>
		public virtual void Init(string pAssetName, LWFObject pParent = null, string pTargetMovieName = null, string pAttachName = null, float pZOffset = 0, bool pUseBoxCollider = true)
		{
			InitInternal (string.Format (mAssetFormat, pAssetName), pParent, pTargetMovieName, pAttachName, pZOffset, pUseBoxCollider);
		}

		/// <summary>
		/// Adds the action.
		/// </summary>
		/// <param name="pAction">P action.</param>
		public void AddAction(Action pAction)
		{
			// Queued actions run once, after loading or after the next AttachToParentAt, and are
			// then dropped.
			mCallbackQueue.Add (pAction);
		}

		private void postLoadCallback(LWFObject obj)
		{
			// Targets under "_root.Pane.List." are never attached here; every other target is
			// attached as soon as loading finishes.
			if ((mParent != null) && (mTargetMovieName != null) &&
				(mTargetMovieName.StartsWith ("_root.Pane.List.") == false))
			{
				mParent.AttachLWF (mTargetMovieName,
					this, 
					mAttachName
				);
			}
			// Scale and colour are applied before the collider and the queued actions, so those
			// actions see the final look.
			applyParams();
			if (mUseBoxCollider) {
				loadProgramObjectCollider ();
			}
			// Callbacks run in the order they were added. They must not call AddAction, since
			// adding to the list while it is enumerated throws.
			foreach (Action item in mCallbackQueue) {
				item();
			}
			mCallbackQueue.Clear();
		}

		private void applyParams()
		{
			// Before loading, SetScale and SetColor only store their values; postLoadCallback
			// applies them.
			if (lwf == null) {
				return;
			}
			// root LWF Object, scale(PIXEL_HEIGHT_TO_WORLD) only once
			if (mParent == null) {
				lwf.property.ScaleTo(PIXEL_HEIGHT_TO_WORLD, PIXEL_HEIGHT_TO_WORLD);
			} else {
				lwf.property.ScaleTo(mScaling, mScaling);
			}
			applyColor();
		}

		/// <summary>
		/// Applies the color.
		/// </summary>
		protected virtual void applyColor ()
		{
			lwf.rootMovie.SetColorTransform (new LWF.ColorTransform (mR, mG, mB, mA));
		}

		/// <summary>
		/// Attaches to parent at.
		/// </summary>
		/// <returns>The to parent at.</returns>
		/// <param name="pTargetMovieNameInParent">P target movie name in parent.</param>
		public bool AttachToParentAt(string pTargetMovieNameInParent)
		{
			// Returns false when already attached to that target or not loaded yet. mParent must
			// be set. The GameObject name is used as the attach name, not mAttachName.
			if (mTargetMovieName == pTargetMovieNameInParent || lwf == null) {
				return false;
			}
			DetachFromParent ();
			mTargetMovieName = pTargetMovieNameInParent;
			mParent.AttachLWF (mTargetMovieName, this, name, -1, false, null, delegate(LWFObject l) {
				return false;
			});
			foreach (Action item in mCallbackQueue) {
				item();
			}
			mCallbackQueue.Clear();
			return true;
		}
		/// <summary>
		/// Detachs from parent.
		/// </summary>
		public void DetachFromParent()
		{
			// No-op unless currently attached to a loaded parent.
			if (mTargetMovieName == null || lwf == null || lwf.parent == null) {
				return;
			}
			mParent.DetachLWF (mTargetMovieName, this);
			mTargetMovieName = null;
		}

		/// <summary>
		/// Sets the scale.
		/// </summary>
		/// <param name="pScale">P scale.</param>
		public void SetScale (float pScale)
		{
			mScaling = pScale;
			applyParams ();
		}
		/// <summary>
		/// Sets the color.
		/// </summary>
		/// <param name="pColor">P color.</param>
		public void SetColor (Color pColor)
		{
			mR = pColor.r;
			mG = pColor.g;
			mB = pColor.b;
			mA = pColor.a;
			applyParams ();
		}

		/// <summary>
		/// Raises the became visible event.
		/// </summary>
		private void OnBecameVisible()
		{
			enabled = true;
		}

		/// <summary>
		/// Raises the became invisible event.
		/// </summary>
		private void OnBecameInvisible()
		{
			// Off-screen objects disable this component unless EnabledOnBecameInvisible was set to
			// false.
			if (!mEnabledOnBecameInvisible)
			{
				return;
			}
			enabled = false;
		}

		private void loadProgramObjectCollider()
		{
			if (lwf == null) {
				return;
			}
			// Only a program object named "collider" produces a tap area; without one, none is
			// made.
			int progId = lwf.SearchProgramObjectId("collider");
			if( progId == -1 ) {
				return;
			}
			ProgramObject prog = lwf.data.programObjects[ progId ];
			
			int matIndex = prog.matrixId;
			LWF.Translate translate = null;
			// Only a plain translate entry is handled; when the high bit is set, the index refers
			// to another kind of matrix and no collider is built.
			if ((matIndex & unchecked( (int) 0x80000000 )) == 0) {
				translate = lwf.data.translates[ matIndex ];
			} else {
				return;
			}

			float colliderWidth = prog.width * PIXEL_HEIGHT_TO_WORLD;
			float colliderHeight = prog.height * PIXEL_HEIGHT_TO_WORLD;
				
			// LWF y grows downward, so y is negated; with the half height added below, the centre
			// ends at -(ty + h/2) * 0.01. Example: tx 10, ty 20, w 200, h 100 gives centre (1.1,
			// -0.7) and size (2, 1).
			float ox = (translate.translateX + prog.width / 2f) * PIXEL_HEIGHT_TO_WORLD;
			float oy = -(translate.translateY + prog.height) * PIXEL_HEIGHT_TO_WORLD;

			// Reused when this method runs again, so only one BoxCollider is added per GameObject.
			if (mBoxCollider == null) {
				mBoxCollider = gameObject.AddComponent<BoxCollider> ();
			}
			
			oy += colliderHeight / 2f;

			mBoxCollider.center = new Vector3 (ox, oy, 0f);
			mBoxCollider.size = new Vector3 (colliderWidth, colliderHeight, 0f);
			lwf.SetProgramObjectConstructor ("collider", delegate(LWF.ProgramObject programObject, int objId, int width, int height) {
				return new ColliderRenderer(lwf, mBoxCollider, factory);
			});
		}
		/// <summary>
		/// Determines whether this instance has collider.
		/// </summary>
		/// <returns><c>true</c> if this instance has collider; otherwise, <c>false</c>.</returns>
		public bool HasCollider ()
		{
			return mBoxCollider != null ? true : false;
		}
		/// <summary>
		/// Collider this instance.
		/// </summary>
		public BoxCollider Collider()
		{
			return mBoxCollider;
		}

		/// <summary>
		/// Colliders the pressed.
		/// </summary>
		/// <returns><c>true</c>, if pressed was collidered, <c>false</c> otherwise.</returns>
		public bool ColliderPressed()
		{
			// Returns whether a handler ran; the handler receives this object.
			if (mColliderPressAction != null) {
				mColliderPressAction(this);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Colliders the released.
		/// </summary>
		/// <returns><c>true</c>, if released was collidered, <c>false</c> otherwise.</returns>
		public bool ColliderReleased()
		{
			if (mColliderReleaseAction != null) {
				mColliderReleaseAction(this);
				return true;
			}
			return false;
		}
	}
}
