// Stand-in for the Everyplay SDK (Everyplay): a device without a face camera; metadata is kept for the next recording.
using System.Collections.Generic;

public static class Everyplay
{
	public enum FaceCamPreviewOrigin { TopLeft }

	static readonly Dictionary<string, object> metadata = new Dictionary<string, object>();

	public static bool FaceCamIsVideoRecordingSupported() { return false; }
	public static bool FaceCamIsAudioRecordingSupported() { return false; }
	public static bool FaceCamIsRecordingPermissionGranted() { return false; }
	public static void FaceCamRequestRecordingPermission() { }
	public static void FaceCamSetPreviewOrigin(FaceCamPreviewOrigin origin) { }
	public static void FaceCamSetPreviewPositionX(int x) { }
	public static void FaceCamSetPreviewPositionY(int y) { }
	public static void SnapshotRenderbuffer() { }

	public static void SetMetadata(string key, object value)
	{
		metadata[key] = value;
	}
}
