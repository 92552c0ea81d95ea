/*
 * Toggles a debug flag: a right mouse click, or five or more fingers landing together, flips Show,
 * and OnGUI applies Skin only while Show is set.
 */
using Jalsato.Ville;
using UnityEngine;
#pragma warning disable 219

public class DebugInfo : MonoBehaviour
{
	public string LastEvent = string.Empty;
	public string DebugTime = string.Empty;
	
	public GUISkin Skin;
	public Vector2 scrollPosition;

	public bool Show;
	private bool mInTap = false;

	public DebugInfo()
	{
	}

	private void Update()
	{
		// mInTap limits touches to one toggle each, and it clears only when every finger lifts;
		// the fingers count only on the first frame any touch appears.
		if (mInTap)
		{
			if (Input.touchCount == 0)
			{
				mInTap = false;
			}
		}
		else
		{
			if (Input.touchCount > 0)
			{
				mInTap = true;

				if (Input.touchCount > 4)
				{
					Show = !Show;
				}
			}
		}

		if (Input.GetMouseButtonDown(1))
		{
			Show = !Show;
		}
	}

	private void OnGUI()
	{
		if (Show)
		{
			GUI.skin = Skin;
		}
	}
}
