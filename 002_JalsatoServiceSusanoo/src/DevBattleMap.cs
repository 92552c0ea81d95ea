/*
 * Draws a "Development Mode" button at the screen's top-right edge, just below an 80-unit title
 * band, and calls the action passed to SetCallback when it is tapped.
 */
using UnityEngine;

public class DevBattleMap : MonoBehaviour
{
	const int BUTTON_WIDTH = 200;
	const int BUTTON_HEIGHT = 40;
	const int TITLE_HEIGHT = 80;
	System.Action onDevModeTappedCallback;

	public DevBattleMap ()
	{

	}

	public void SetCallback (System.Action dev)
	{
		onDevModeTappedCallback = dev;
	}

	void OnGUI ()
	{
		int width = Screen.width;

		if (GUI.Button (new Rect(width - BUTTON_WIDTH, TITLE_HEIGHT, BUTTON_WIDTH, BUTTON_HEIGHT), "Development Mode")) {
			onDevModeTappedCallback ();
		}		
	}
}
