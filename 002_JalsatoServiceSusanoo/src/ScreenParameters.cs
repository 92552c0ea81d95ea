/// <summary>
/// Touch parameters in virtual screen units (640 high).
/// </summary>
public static class ScreenParameters
{
	/// <summary>
	/// A touch that moves less than this from where it started is still a tap, not a drag.
	/// </summary>
	public const float DragStartThreshold = 10f;
}
