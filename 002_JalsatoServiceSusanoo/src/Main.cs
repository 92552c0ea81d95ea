/*
 * Boots the game through a state machine that Update advances each frame. StateInit picks one of
 * two paths. On a new app version, a missing asset directory or terms not yet agreed, it installs
 * the first-priority bundled archives, initializes the engines, shows the agreement dialog if
 * needed, then the title, and installs every startup asset. Otherwise it initializes and shows the
 * title at once. Both paths meet in StateWaitAppInit, which runs Initialize until it is done,
 * creates Game and waits for the title tap; after that StateWaitGame runs the game each frame.
 * Flags kept in PlayerPrefs choose the path on the next launch.
 */
using System.Collections.Generic;
using System.IO;
using Jalsato.Ville;
using UnityEngine;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Eden;
using System.Collections;

namespace Jalsato.Service.Susanoo
{
	public class Main
	{
		/// <summary>
		/// Becomes true in StateWaitAppInit, just before Game is created.
		/// </summary>
		public bool IsInitialized
		{
			get{ return isInitialized; }
		}

		public string AppURL
		{
			get;
			set;
		}

		public bool ShouldHandleResume
		{
			get;
			set;
		}


		public Main ()
		{
			// Installed before anything else, so the agreement dialog and title can show. Each
			// entry must be a key in the startup asset list, or the dictionary lookup during
			// install throws KeyNotFoundException.
			firstPriorityFiles = new List<string> () {
				MasterFile.LOTTERY_WINDOW_PATH,
				MasterFile.INFORMATION_WINDOW_PATH,
				MasterFile.WINDOW_CSPG_PATH,
				MasterFile.FONT_PATH,
				MasterFile.UI_PATH_TITLE,
				MasterFile.UI_PATH_FIRST_AGREEMENT_DIALOG
			};

			ErrorEngine.Try (() => {
				initState ();
			});
		}

		public void Update ()
		{

			ErrorEngine.Try (() => {
				// While needRestart is set, the frame restarts instead of running any state.
				if (needRestart) {
					AnimalMain.Instance.Restart();
					return;
				}

				execState ();			
				// ShouldHandleResume is dropped once startup has finished or maintenance is on.
				if (IsInitialized || AnimalMain.Instance.IsMaintenance) {
					if (ShouldHandleResume) {
						ShouldHandleResume = false;
					}
				}
			});
			// Outside the state's Try, so a state that throws every frame still lets the error dialog show.
			ErrorEngine.Try (ErrorEngine.Update);
		}

		void initState ()
		{

			mStateMachine = new StateMachine ("Main");
			mStateMachine.Spawn (StateStart);
		}

		void execState ()
		{

			mStateMachine.Exec ();
		}

		void StateAppInit ()
		{

			susanooInitialize = new Initialize ();
			// Number of extra frames the title keeps showing after Initialize reports done: with
			// 20, the post-decrement check returns on 20 frames and goes on at the 21st.
			waitShowing100percent = 20;
			mStateMachine.SwitchTo (StateWaitAppInit);
		}

		void StateInit ()
		{

			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.orientation = ScreenOrientation.AutoRotation;

			UnityLWF.InitializeLWF ();
			// Any one of the three conditions forces a reinstall of the bundled first-priority
			// files.
			if (IsApplicationVersionChanged || AssetEmpty || !IsTermsAndConditionsAgreed) {
				mStateMachine.SwitchTo (StateInstallFirstPrioriryAssets);
			} else {
				Initialize ();
				ShowTitle ();
				mStateMachine.SwitchTo (StateAppInit);
			}
		}

		bool AssetEmpty {
			get {
				// An empty relative path gives the archive root, so a missing root directory
				// counts as no assets.
				return !Directory.Exists (ArchiveLoader.SharedInstance ().GetFullPath (string.Empty));
			}
		}

		bool IsApplicationVersionChanged {
			get {
				// PlayerPrefs returns an empty string for a missing key, so a first launch also
				// counts as a changed version.
				return PlayerPrefs.GetString ("ApplicationVersion") != "1.1.2080";
			}
		}

		void SyncApplicationVersion ()
		{
			// Written only after every startup asset has installed, so an interrupted install runs
			// again on the next launch.
			PlayerPrefs.SetString ("ApplicationVersion", "1.1.2080");
			PlayerPrefs.Save ();
		}

		void ClearAssetVersion ()
		{
			PlayerPrefs.SetString ("AssetVersion", string.Empty);
			PlayerPrefs.Save ();
		}

		bool IsTermsAndConditionsAgreed {
			get {
				// A missing key reads as 0, so terms count as not agreed until
				// AgreeTermsAndConditions stores 1.
				return PlayerPrefs.GetInt ("AgreementPassed") != 0;
			}
		}

		void AgreeTermsAndConditions ()
		{
			PlayerPrefs.SetInt ("AgreementPassed", 1);
			PlayerPrefs.Save ();
		}

		void ShowTitle ()
		{
			ViewEngine.GetInstance ().AddUI ("title", (c) => {
				title = c as Title;
				title.init ();
			});
		}

		/// <summary>
		/// Installs every listed entry, first-priority files included, then waits for the
		/// downloader to go idle.
		/// </summary>
		void StateInstallAllStartUpAssets ()
		{

			foreach (string path in startUpAssets.Keys) {				
				installFromStartUpAssets (path, startUpAssets [path]);			
			}
			mStateMachine.SwitchTo(StateWaitAllStartUpAssetsInstalled);

		}

		void StateInstallFirstPrioriryAssets ()
		{
			// The stored asset version is blanked before the bundled archives are reinstalled.
			ClearAssetVersion ();
			createStartUpAssetList ();
			foreach (string item in firstPriorityFiles) {
				installFromStartUpAssets (item, startUpAssets [item]);
			}

			mStateMachine.SwitchTo (StateWaitInstallingFirstPriorityAssets);
		}

		/// <summary>
		/// Built once and cached. Each list file is appended after a newline with CRLF turned into
		/// LF. Each non-empty line must read "key,hash": a line without a comma throws
		/// IndexOutOfRangeException, and a repeated key throws ArgumentException from
		/// Dictionary.Add. For example, "ui/a,h1" maps "ui/a" to "h1".
		/// </summary>
		void createStartUpAssetList ()
		{

			if (startUpAssets != null)
				return;

			startUpAssets = new Dictionary <string, string> ();
			string buffer = string.Empty;
			foreach (string path in Constants.STARTUP_ASSETS_LIST_PATH) {
				buffer += "\n" + FileUtility.ReadText (path).Replace ("\r\n", "\n");
			}

			string[] lines = buffer.Split ('\n');
			foreach (string line in lines) {
				if (line.Length <= 0)
					continue;

				string[] elements = line.Split (',');
				string key = elements [0];
				string value = elements [1];
				startUpAssets.Add (key, value);
			}
		}

		void installFromStartUpAssets (string path, string fileHash)
		{

			string archivePath = ArchiveLoader.SharedInstance ().GetFullPath (path) + ".arc";
			string stem = Path.GetFileNameWithoutExtension (path);
			string stemHash = startUpAssets [path];
			string srcPath = SrcAssetURL (path);
			// The completion callback is empty, so callers learn of completion only by polling
			// ArchiveDownloader.IsIdle.
			ArchiveDownloader.SharedInstance ().Download (
				path,	//	first
				srcPath,
				fileHash,
				(string filepath, ArchiveDownloader.STATUS status) => {
			},
				true);

		}

		/// <summary>
		/// For example, path "ui/a" becomes streamingAssetsPath + "/common/ui/a.bytes".
		/// </summary>
		string SrcAssetURL (string path)
		{

			string ret = Path.Combine (
				Application.streamingAssetsPath,
				"common/" + path
			) + ".bytes";

			return ret;
		}

		void StateShowTitle ()
		{

			ShowTitle ();
			mStateMachine.SwitchTo (StateInstallAllStartUpAssets);
		}

		void StateStart ()
		{

			ClientCapability.Init ();

			mStateMachine.YieldTo (StateInit);
		}

		void StateStartAgreementDialog ()
		{

			FirstAgreementDialog firstAgreementDialog;

			ViewEngine.GetInstance ().AddUI ("firstAgreementDialog", (c) => {
				firstAgreementDialog = c as FirstAgreementDialog;
				firstAgreementDialog.init ();
			});

			mStateMachine.SwitchTo (StateWaitAgreementDialog);
		}

		/// <summary>
		/// Information views opened from the dialog close on Close or Escape; Start stores the
		/// agreement and moves on to the title.
		/// </summary>
		void StateWaitAgreementDialog ()
		{

			EventInfo ti;
			while (ViewEngine.GetInstance().TryPopEvent ("Common.Information", out ti)) {
				switch (ti.Name) {
					case "ClosePress":
					case "EscapePress":
						ViewEngine.GetInstance ().RemoveView ("Common.Information", false);
						break;

					default:
						break;
				}
			}

			while (ViewEngine.GetInstance().TryPopEvent ("firstAgreementDialog", out ti)) {
				switch (ti.Name) {
					case "AGREEMENT_FirstAgreementDialogEvent":
						Hashtable showParam = new Hashtable ();
						showParam ["open_url"] = "http://publisher.example/terms.html"; 
						ViewEngine.GetInstance ().AddView ("Common.Information", showParam, -1, null);
						break;
					case "PRIVACY_FirstAgreementDialogEvent":
						Hashtable showParam2 = new Hashtable ();
						showParam2["open_url"] = "http://publisher.example/privacypolicy.html";
						ViewEngine.GetInstance().AddView("Common.Information", showParam2, -1, null);
						break;
					case "START_FirstAgreementDialogEvent":
						ViewEngine.GetInstance ().RemoveUI ("firstAgreementDialog");
						AgreeTermsAndConditions ();
						mStateMachine.SwitchTo (StateShowTitle);
						break;
					default:
						break;
				}
			}
		}

		void StateWaitAllStartUpAssetsInstalled ()
		{
			ArchiveDownloader ad = ArchiveDownloader.SharedInstance ();
			if (ad.IsIdle ()) {
				SyncApplicationVersion();
				mStateMachine.SwitchTo (StateAppInit);
			}
		}

		void StateWaitAppInit ()
		{
			// The player info overlay is created once, and only after a positive user id exists.
			if (showPlayerInfo && AnimalMain.Instance.UserId > 0) {
				playerInfo = new GameObject ("player_info");
				var pi = playerInfo.AddComponent<PlayerInfo>();
				pi.SetPlayerId(AnimalMain.Instance.UserId);
				pi.SetClientId("1.1.2080");
				showPlayerInfo = false;
			}

			susanooInitialize.Update ();
			// The title reference is set by ShowTitle's callback, so it may still be null here.
			if (title != null) {
				title.setProgression(susanooInitialize.ProgressMessage, susanooInitialize.SubProgressCurrent, susanooInitialize.SubProgressTotal);
				title.setLoadingPercent(susanooInitialize.Progress * 100.0f);
			}
			if (susanooInitialize.Done) {
				// The post-decrement counts down the frames set in StateAppInit before
				// tap-to-start appears.
				if (waitShowing100percent-- > 0)
					return;

				isInitialized = true;

				game = new Game();
				MapCamera.Instance.InitCameraModel();

				title.showTapToStart();
				mStateMachine.SwitchTo(StateWaitTouch);
			}
		}

		/// <summary>
		/// Idle timeout: holding Fire1 refreshes TouchedTime. If the last touch was at 100 s and
		/// the clock reads 701 s, then diff is 601 &gt; 600 and a SusanooException is thrown into
		/// the ErrorEngine.Try in Update.
		/// </summary>
		void StateWaitGame ()
		{
			float time = AnimalMain.Instance.TouchedTime;
			if (Input.GetButton ("Fire1")) {
				AnimalMain.Instance.TouchedTime = Time.realtimeSinceStartup;
			} else if(time > 0) {
				float diff = Time.realtimeSinceStartup - time;
				if (diff > 600f) {
					Rts.DestroyInstance();
					throw new SusanooException(MasterText.GetText(111000003u), false);
				}
			}
			game.Update ();
		}

		void InitializeLegacy ()
		{

			// Both connectors are fetched under the same name, "Dictionary".
			var avd = AnimalDatabaseConnector.GetInstance ("Dictionary");
			var pvd = AnimalDatabaseConnector.GetInstance ("Dictionary");
			
			CommonPresentationmodelInitializer.Initialize (pvd);
			PresentationmodelInitializer.Initialize (pvd);

			CommandEngine.GetInstance ().Initialize ();
			LwfHandler.GetInstance ().SetCommandEngine (CommandEngine.GetInstance ());
			ViewEngine.GetInstance ().SetPresentationDB (pvd.GetDatabase ());
			AnimalMain.Instance.StartupAssetsReady = true;
		}

		void Initialize ()
		{

			InitializeLegacy ();

			UnityLWF.InitializeBitmapFont ("Susanoo/font");

			ViewEngine.GetInstance().Initialize ();
		}

		void StateWaitInstallingFirstPriorityAssets ()
		{

			// The engines are initialized only after every first-priority install has finished.
			if (ArchiveDownloader.SharedInstance ().IsIdle ()) {
				Initialize ();
				if (IsTermsAndConditionsAgreed) {
					mStateMachine.SwitchTo (StateShowTitle);
				} else {
					mStateMachine.SwitchTo (StateStartAgreementDialog);
				}
			}
		}

		void StateWaitTouch ()
		{
			EventInfo ti;
			// Pops at most one title event per frame, while the game keeps updating below.
			if (ViewEngine.GetInstance().TryPopEvent ("title", out ti)) {
				switch (ti.Name) {
					case "PRESS_GOOGLE_PLAY_TITLE":
						if (AnimalMain.Instance.UserData != null) {
							AnimalMain.Instance.UserData.OpenGooglePlayGameServices(false);
						}
						break;
					case "PRESS_GOOGLE_PLAY_TITLE_ACHIEVEMENT":
						if (AnimalMain.Instance.UserData != null) {
							AnimalMain.Instance.UserData.OpenGooglePlayGameServices(true);
						}
						break;
					case "ON_SHOW_BLACK_TITLE":
						Toast.SharedInstance().ClearMessages();
						UnityEngine.Object.Destroy(playerInfo);
						// The title is removed, and game.TitleClosed set, only when the fade to
						// black calls back; the state switch and the touch-time reset happen right
						// away.
						Transition.GetInstance().StartBlack(() => {
							ViewEngine.GetInstance ().RemoveUI ("title");
							game.TitleClosed = true;
						});
						mStateMachine.SwitchTo(StateWaitGame);
						AnimalMain.Instance.TouchedTime = Time.realtimeSinceStartup;
						break;
				}
			}

			game.Update ();
		}

		StateMachine mStateMachine;
		bool needRestart = false;

		bool isInitialized = false;

		int waitShowing100percent;

		Initialize susanooInitialize;

		List<string> firstPriorityFiles;
		Dictionary <string, string> startUpAssets;

		Game game;
		bool showPlayerInfo = true;
		GameObject playerInfo;
		Title title;

		static bool applicationNeedUpdate = false;

		static string applicationStoreURL = string.Empty;
	}
}
