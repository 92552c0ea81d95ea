using System;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Susanoo.Ui;

/// <summary>
/// The orthographic camera that looks at the map root (tagged as the main camera; the UI has its
/// own LWFCamera). It keeps the view inside the map, glides to targets, shakes, and zooms in on a
/// lord during an active-skill prologue.
/// </summary>
public class MapCamera : MonoBehaviour
{
	private const float CAMERA_Z = -100f;
	/// <summary>Cells of the map (the grid runs 0..MAP_CELLS on both axes).</summary>
	private const float MAP_CELLS = 44f;
	private const float SHAKE_DURATION = 0.5f;
	private const float SHAKE_UNIT = 0.01f;
	private const float ACTIVE_SKILL_SIZE = 2.5f;
	private const float ACTIVE_SKILL_DARK_SIZE = 2.0f;
	private const float ACTIVE_SKILL_DURATION = 0.3f;

	private static MapCamera sInstance;

	private Camera mCamera;
	private CameraData model;
	// glide (Move)
	private bool moving;
	private Vector3 moveFrom, moveTo;
	private float sizeFrom, sizeTo;
	private float moveStart, moveDuration;
	private Action moveEnd;
	// shake: applied as an offset on top of the base position
	private Vector3 basePosition;
	private float shakeIntensity;
	private float shakeEnd;
	// active skill
	private bool inActiveSkill;
	private Vector3 positionBeforeSkill;
	private float sizeBeforeSkill;

	public static MapCamera Instance
	{
		get
		{
			// A destroyed camera compares equal to null, so a scene reload makes a new one.
			if (sInstance == null) {
				GameObject obj = new GameObject("MapCamera");
				sInstance = obj.AddComponent<MapCamera>();
			}
			return sInstance;
		}
	}

	public new Camera camera
	{
		get
		{
			if (mCamera == null) {
				mCamera = gameObject.AddComponent<Camera>();
				mCamera.orthographic = true;
				mCamera.orthographicSize = DefaultSize();
				gameObject.tag = "MainCamera";
				basePosition = HomePosition();
				transform.position = basePosition;
			}
			return mCamera;
		}
	}

	/// <summary>Cleared by InitCameraEffect and set by StartShake(…, true).</summary>
	public bool IsForceShake { get; set; }

	/// <summary>
	/// Creates the camera (depth orders it against the UI camera) and puts it on the home view.
	/// </summary>
	public void Init(int depth)
	{
		camera.depth = depth;
		InitCameraEffect();
		InitCameraPosition();
	}

	/// <summary>
	/// The camera model is the player's saved view (the zoom is saved on every pinch); the home
	/// view returns to it. A position at the origin means none was saved, and the map centre is
	/// used.
	/// </summary>
	public void InitCameraModel()
	{
		PresentationCameraModel pcm = PresentationCameraModel.Get();
		model = pcm != null && pcm.Current != null ? pcm.Current : new CameraData();
		if (model.Position == Vector3.zero) {
			model.Position = HomePosition();
		}
		model.OrthographicSize = Mathf.Clamp(model.OrthographicSize, ClientCapability.MAP_MIN_ORTHOGRAPHIC_SIZE, ClientCapability.MAP_MAX_ORTHOGRAPHIC_SIZE);
		InitCameraPosition();
	}

	public void TerminateCameraModel()
	{
		model = null;
		moving = false;
		moveEnd = null;
		InitCameraEffect();
	}

	/// <summary>Back to the home view: the model when there is one, else the map centre.</summary>
	public void InitCameraPosition()
	{
		moving = false;
		moveEnd = null;
		camera.orthographicSize = model != null ? model.OrthographicSize : DefaultSize();
		basePosition = model != null ? model.Position : HomePosition();
		AdjustScreenBounds();
	}

	/// <summary>Stops shake and active-skill zoom; used when a map is made or destroyed.</summary>
	public void InitCameraEffect()
	{
		shakeIntensity = 0;
		shakeEnd = 0;
		IsForceShake = false;
		if (inActiveSkill) {
			inActiveSkill = false;
			camera.orthographicSize = sizeBeforeSkill;
			basePosition = positionBeforeSkill;
		}
		ApplyPosition();
	}

	/// <summary>Glides to a world position (x and y are used) in duration seconds.</summary>
	public void Move(Vector3 target, float duration, Action onEnd)
	{
		Move(target, camera.orthographicSize, duration, onEnd);
	}

	public void Move(Vector3 target, float zoom, float duration, Action onEnd)
	{
		moveFrom = basePosition;
		moveTo = new Vector3(target.x, target.y, CAMERA_Z);
		sizeFrom = camera.orthographicSize;
		sizeTo = zoom;
		moveStart = Time.time;
		moveDuration = duration;
		moveEnd = onEnd;
		moving = true;
		if (duration <= 0) {
			UpdateMove();
		}
	}

	/// <summary>A drag of delta pixels moves the map with the finger.</summary>
	public void TranslateCameraByScreenPos(Vector2 delta)
	{
		float unitsPerPixel = camera.orthographicSize * 2f / Math.Max(1, Screen.height);
		TranslateCameraByWorldPos(new Vector3(delta.x * unitsPerPixel, delta.y * unitsPerPixel, 0));
	}

	public void TranslateCameraByWorldPos(Vector3 delta)
	{
		basePosition -= new Vector3(delta.x, delta.y, 0);
		AdjustScreenBounds();
	}

	/// <summary>
	/// Clamps the zoom to the device limits and keeps the view centre over the map.
	/// </summary>
	public void AdjustScreenBounds()
	{
		float size = Mathf.Clamp(camera.orthographicSize, ClientCapability.MAP_MIN_ORTHOGRAPHIC_SIZE, ClientCapability.MAP_MAX_ORTHOGRAPHIC_SIZE);
		if (!inActiveSkill) {
			camera.orthographicSize = size;
		}
		Vector3 min = new Vector3(-MAP_CELLS * GridPosition.HALF_WIDTH, 0, 0);
		Vector3 max = new Vector3(MAP_CELLS * GridPosition.HALF_WIDTH, 2 * MAP_CELLS * GridPosition.HALF_HEIGHT, 0);
		basePosition = new Vector3(Mathf.Clamp(basePosition.x, min.x, max.x), Mathf.Clamp(basePosition.y, min.y, max.y), CAMERA_Z);
		ApplyPosition();
	}

	/// <summary>
	/// A shake without force is ignored while the map is halted (lord skill prologue).
	/// </summary>
	public void StartShake(int intensity, bool force = false)
	{
		if (!force && !MapRootObject.Instance.Active) {
			return;
		}
		shakeIntensity = Mathf.Max(shakeIntensity, intensity);
		shakeEnd = Time.time + SHAKE_DURATION;
		if (force) {
			IsForceShake = true;
		}
	}

	/// <summary>Zooms in on the lord whose skill prologue starts.</summary>
	public void StartActiveSkill(bool isDark, Vector3 target)
	{
		if (!inActiveSkill) {
			positionBeforeSkill = basePosition;
			sizeBeforeSkill = camera.orthographicSize;
		}
		inActiveSkill = true;
		Move(target, isDark ? ACTIVE_SKILL_DARK_SIZE : ACTIVE_SKILL_SIZE, ACTIVE_SKILL_DURATION, null);
	}

	/// <summary>
	/// Ends the zoom; with returnToPrevious the view goes back to where it was before the skill,
	/// otherwise it stays on the lord at the previous zoom.
	/// </summary>
	public void EndActiveSkill(bool returnToPrevious)
	{
		if (!inActiveSkill) {
			return;
		}
		inActiveSkill = false;
		Move(returnToPrevious ? positionBeforeSkill : basePosition, sizeBeforeSkill, ACTIVE_SKILL_DURATION, null);
	}

	private void Update()
	{
		if (moving) {
			UpdateMove();
		}
		ApplyPosition();
	}

	private void UpdateMove()
	{
		float t = moveDuration > 0 ? Mathf.Clamp((Time.time - moveStart) / moveDuration, 0f, 1f) : 1f;
		basePosition = Vector3.Lerp(moveFrom, moveTo, t);
		camera.orthographicSize = sizeFrom + (sizeTo - sizeFrom) * t;
		if (t >= 1f) {
			moving = false;
			AdjustScreenBounds();
			Action end = moveEnd;
			moveEnd = null;
			if (end != null) {
				end();
			}
		}
	}

	private void ApplyPosition()
	{
		Vector3 offset = Vector3.zero;
		if (shakeIntensity > 0) {
			if (Time.time >= shakeEnd || (!IsForceShake && !MapRootObject.Instance.Active)) {
				shakeIntensity = 0;
				IsForceShake = false;
			} else {
				float amount = shakeIntensity * SHAKE_UNIT * (shakeEnd - Time.time) / SHAKE_DURATION;
				offset = new Vector3(UnityEngine.Random.Range(-amount, amount), UnityEngine.Random.Range(-amount, amount), 0);
			}
		}
		transform.position = basePosition + offset;
	}

	private static Vector3 HomePosition()
	{
		Vector3 centre = GridPosition.GridCordinateToPosition(MAP_CELLS / 2, MAP_CELLS / 2);
		return new Vector3(centre.x, centre.y, CAMERA_Z);
	}

	private static float DefaultSize()
	{
		return Mathf.Clamp(new CameraData().OrthographicSize, ClientCapability.MAP_MIN_ORTHOGRAPHIC_SIZE, ClientCapability.MAP_MAX_ORTHOGRAPHIC_SIZE);
	}
}
