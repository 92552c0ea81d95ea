/*
 * Camera singleton that parents added LWF objects under itself at its origin with unit scale. It
 * stays disabled until the first Add.
 */
using LWF;
using UnityEngine;
using Jalsato.Ville;

public class LWFCamera : MonoBehaviour {
	private static LWFCamera mInstance = null;
	private float mStageHeight;

	public static LWFCamera SharedInstance()
	{
		return mInstance;
	}

	public float stageHeight
	{
		get{return mStageHeight;}
	}

	void Awake()
	{
		mInstance = this;
		mStageHeight = 960.0f * 2.0f / 3.0f;
		// Half the screen height, using integer division, which makes one world unit span one
		// screen pixel. Example: a 1080-high screen gives 540.
		gameObject.camera.orthographicSize = Screen.height / 2;
		this.enabled = false;
	}

	public void Add(LWFObject pLWFObject)
	{
		Transform transform = pLWFObject.gameObject.transform;
		transform.parent = gameObject.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		this.enabled = true;
	}
}
