/*
 * Holds the gameplay video recording state as a lazily created ScriptableObject singleton. It
 * tracks the id of the last uploaded video and whether the recording modal is open. It turns that
 * id into a shareable URL, sets up face-cam permission and preview placement through the recording
 * plugin's static API, and chooses a recording mode from the player's settings flags. Plugin
 * callbacks reach the private delegate methods, which update the stored video id and modal flag
 * that the public members read.
 */
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
	public class RecordingWrapper : ScriptableObject {
		private const int MAXIMUM_RECORD_LENGTH = 4;
		private const int FACE_CAM_GAP_FROM_LEFT = 7;
		/// <summary>
		/// The expression evaluates to 90, which is used as the preview's Y offset from the
		/// top-left origin.
		/// </summary>
		private const int FACE_CAM_GAP_FROM_TOP = 160 - 70;
		public static string EVERY_PLAY_URI = "https://everyplay.com/videos/";

		public enum RecordingSetting{
			NoRecording,
			NoLiveCam,
			LiveCam,
			LiveCamAudioOnly
		}

		private static RecordingWrapper instance;
		private RecordingSetting setting;

		private int videoId;
		private bool modalOpened;
		
		private RecordingWrapper() {

		}

		public bool ModalOpened {
			get {
				return modalOpened;
			}
			set {
				modalOpened = value;
			}
		}

		public static RecordingWrapper Instance {
			get {
				if (instance == null) {
					// CreateInstance is used rather than the private constructor because Unity
					// creates ScriptableObjects. Defaults are set here: no recording, and -1 as
					// the marker for "nothing uploaded yet".
					instance = ScriptableObject.CreateInstance<RecordingWrapper> ();
					instance.setting = RecordingSetting.NoRecording;
					instance.videoId = -1;
				}
				return instance;
			}
		}
		public static void Destroy() {
			if (instance == null) {
				return;
			}
			instance = null;
		}

		/// <summary>
		/// Stores the id of the finished upload, which GetLastPostUrl turns into a URL.
		/// </summary>
		void UploadDidCompleteDelegate(int videoId) {
			this.videoId = videoId;
		}
		void WasClosedDelegate() {
			ModalOpened = false;
		}
		void CheckForRecordingPermission(bool granted) {
		}
		
		public string GetLastPostUrl() {
			// Before any upload completes, videoId is still -1, so no URL is produced.
			if (videoId == -1) {
				return null;
			}
			return RecordingWrapper.EVERY_PLAY_URI + videoId.ToString();
		}

		void SetRecording(bool enable) {
		}

		public void SetPermission() {
			// Permission is only requested when the device supports both face-cam video and audio.
			// If either is missing, nothing is changed.
			if (!Everyplay.FaceCamIsVideoRecordingSupported () || !Everyplay.FaceCamIsAudioRecordingSupported ()) {
				return;
			}
			// The preview origin and offsets are set only on this path, so they are applied only
			// while permission has not yet been granted.
			if (!Everyplay.FaceCamIsRecordingPermissionGranted ()) {
				Everyplay.FaceCamRequestRecordingPermission ();
				Everyplay.FaceCamSetPreviewOrigin (Everyplay.FaceCamPreviewOrigin.TopLeft);
				Everyplay.FaceCamSetPreviewPositionX (FACE_CAM_GAP_FROM_LEFT);
				Everyplay.FaceCamSetPreviewPositionY (FACE_CAM_GAP_FROM_TOP);
			}
		}
		
		void SetFaceCam(bool isAudioOnly) {
		}

		void SetRecordingSetting() {
		}

		/// <summary>
		/// Each flag is checked in order, and the first disallowed one decides the result. With
		/// AllowRec true, AllowRecMic true and AllowRecCam false, the result is LiveCamAudioOnly.
		/// With AllowRec false, the result is NoRecording whatever the other two flags say.
		/// </summary>
		RecordingSetting GetRecordingSetting() {
			if (!Settings.SharedInstance().AllowRec) {
				return RecordingSetting.NoRecording;
			} else if (!Settings.SharedInstance().AllowRecMic) {
				return RecordingSetting.NoLiveCam;
			} 
			if (!Settings.SharedInstance().AllowRecCam) {
				return RecordingSetting.LiveCamAudioOnly;
			} else {
				return RecordingSetting.LiveCam;
			}
		}

		public bool IsRecording() {
			return false;
		}
		
		public void StartRecording() {
		}
		
		public void StopRecording() {
		}

		public bool IsRecordingSupported() {
			return false;
		}

		public bool IsFaceCamSupported() {
			return false;
		}

		public void SetMetaData(int destructionRate) {
			Everyplay.SetMetadata ("Destruction Rate", destructionRate);
		}

		public void OpenPostVideo() {
		}

		public void OpenPlayVideo() {
		}
	}
}
