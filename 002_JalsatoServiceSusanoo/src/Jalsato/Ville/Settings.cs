/*
 * The private constructor, run by the first SharedInstance call, reads every switch from
 * PlayerPrefs once; after that the getters read only the cached fields. Each setter writes the
 * key, saves PlayerPrefs at once and caches the value it was given. Only AllowNotice has a side
 * effect beyond storage.
 */
using UnityEngine;
using Jalsato.Service.Susanoo;

namespace Jalsato.Ville
{
	/// <summary>
	/// Option switches of the player, kept in PlayerPrefs (1 = on, all on by default) and cached,
	/// since sound reads them every frame.
	/// </summary>
	public class Settings
	{
		private static Settings mInstance;

		public static Settings SharedInstance()
		{
			if (mInstance == null) {
				mInstance = new Settings();
			}
			return mInstance;
		}

		private bool mAllowBGM;
		private bool mAllowSE;
		private bool mAllowNotice;
		private bool mAllowRec;
		private bool mAllowRecCam;
		private bool mAllowRecMic;

		private Settings()
		{
			mAllowSE = load(SusanooConstants.PREFS_CONFIG_SE);
			mAllowBGM = load(SusanooConstants.PREFS_CONFIG_BGM);
			mAllowNotice = load(SusanooConstants.PREFS_CONFIG_NOTIFICATION);
			mAllowRec = load(SusanooConstants.PREFS_CONFIG_EVERYPLAY);
			mAllowRecCam = load(SusanooConstants.PREFS_CONFIG_EVERYPLAY_LIVE_CAM);
			mAllowRecMic = load(SusanooConstants.PREFS_CONFIG_EVERYPLAY_LIVE_MIC);
		}

		public bool AllowBGM { get { return mAllowBGM; } set { mAllowBGM = save(SusanooConstants.PREFS_CONFIG_BGM, value); } }
		public bool AllowSE { get { return mAllowSE; } set { mAllowSE = save(SusanooConstants.PREFS_CONFIG_SE, value); } }
		public bool AllowRec { get { return mAllowRec; } set { mAllowRec = save(SusanooConstants.PREFS_CONFIG_EVERYPLAY, value); } }
		public bool AllowRecCam { get { return mAllowRecCam; } set { mAllowRecCam = save(SusanooConstants.PREFS_CONFIG_EVERYPLAY_LIVE_CAM, value); } }
		public bool AllowRecMic { get { return mAllowRecMic; } set { mAllowRecMic = save(SusanooConstants.PREFS_CONFIG_EVERYPLAY_LIVE_MIC, value); } }

		public bool AllowNotice
		{
			get { return mAllowNotice; }
			set {
				// Compared before saving, so the push tag and local notices are updated only on a
				// real change, although the value is always written.
				bool changed = mAllowNotice != value;
				mAllowNotice = save(SusanooConstants.PREFS_CONFIG_NOTIFICATION, value);
				if (changed) {
					UpdateNotificationSetting();
				}
			}
		}

		/// <summary>
		/// Tells the push service whether the player allows notices and turns the scheduled local
		/// notices on or off to match.
		/// </summary>
		public void UpdateNotificationSetting()
		{
			// Sends "1" or "0" to match the cached switch, then turns local notices on or off. It
			// is public, so callers can resend the current state at any time.
			GrowthPush.SetTag(SusanooConstants.PUSH_TAG_ALLOW_PUSH, mAllowNotice ? "1" : "0");
			if (mAllowNotice) {
				LocalPushNotification.OptionOn();
			} else {
				LocalPushNotification.OptionOff();
			}
		}

		private static bool load(string pKey)
		{
			// A missing key defaults to 1, so every switch starts on, and any non-zero stored
			// value reads as on.
			return PlayerPrefs.GetInt(pKey, 1) != 0;
		}

		private static bool save(string pKey, bool pValue)
		{
			// Returns pValue so a setter can store and cache in one assignment.
			PlayerPrefs.SetInt(pKey, pValue ? 1 : 0);
			PlayerPrefs.Save();
			return pValue;
		}
	}
}
