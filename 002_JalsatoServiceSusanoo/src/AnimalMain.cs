/*
 * Runs the app's top-level loop as a Unity component. Start creates the service main object and
 * publishes this component as Instance, and each Update forwards a frame to that object. A restart
 * is asked for with Restart, which only sets RESERVED; the next Update runs RestartNow, which
 * tears down singletons, caches and views and then reloads scene 0, where a fresh instance runs
 * Start again. Touches and resumes go through CheckRestart, which reserves a restart when more
 * than rebootIntervalSec has passed since the last one. Several flags are static so they outlast
 * the scene reload.
 */
using System;
using System.Collections.Generic;
using LWF;
using UnityEngine;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.Ui;

public class AnimalMain : MonoBehaviour {

    /// <summary>
    /// NONE is normal running; RESERVED means the teardown will run on the next Update; RESTARTING
    /// means the teardown is done and Update ignores frames until the reloaded scene creates a new
    /// instance.
    /// </summary>
    private enum RESTARTING_STATE {
        NONE,
        RESERVED,
        RESTARTING
    }

    public const String MAIN_DATABASE_ENGINE				= "Dictionary";
    public const String PRESENTATION_DATABASE_ENGINE        = "Dictionary";

	/// <summary>
	/// Static, so it survives the reload. RestartForServerRequest sets it and only
	/// RequestRestartingIsOK clears it, so a second server-requested restart before that call is
	/// ignored.
	/// </summary>
	private static bool isRestertedForServerRequest = false;

    public static AnimalMain Instance = null;


	private Jalsato.Service.Susanoo.Main mMain;
	private int rebootIntervalSec;
	private float lastUserInteractedTime = 0;

	private RESTARTING_STATE restartingState                    = RESTARTING_STATE.NONE;
	private bool             inPause                            = false;
	private string           serverURL;
	public bool	   StartupAssetsReady {get; set;}

	private ulong  userId                                       = 0;
	public  string APIRoot                                      { get; set; }
    public  string CDNRoot                                      { get; set; }
	public  float  TouchedTime                                  { get; set; }
    private long   lastLoginTime                                = 0;

	/// <summary>
	/// Every assignment also starts ErrorEngine.SendLogs as a coroutine on this component.
	/// </summary>
	public  ulong              UserId                           { get{return this.userId;} set{this.userId = value; StartCoroutine(Jalsato.Ville.ErrorEngine.SendLogs());}}
	public  Jalsato.Service.Susanoo.UserData.Data UserData         { get; set; }
    public  long               LastLoginTime                    { get{return this.lastLoginTime;} set{this.lastLoginTime = value;}}

	public void RestartForServerRequest() {
		if (isRestertedForServerRequest) return;
		isRestertedForServerRequest = true;
		this.Restart();
	}
	public void RequestRestartingIsOK() {
		isRestertedForServerRequest = false;
	}

	public bool IsRestertedForServerRequest{ get { return isRestertedForServerRequest; } }

	public string	   ServerURL                                { get{return serverURL;} set{serverURL = value;} }
	public string      AssetURL                                 { get; set; }

	/// <summary>
	/// Write-only. Start assigns 1800, so a value set before Start is overwritten.
	/// </summary>
	public int         RebootInterval                           { set{rebootIntervalSec = value;} }
	public int         ShopCheckInterval                        { get; set; }

	private static bool isMaintenance                           = false;
	public  bool       IsMaintenance                            { get{return isMaintenance;} set{isMaintenance=value;} }

	private static bool isWrongClientVersion                    = false;
	private static string applicationDownloadURL                = null;

	/// <summary>
	/// Write-only. Assigning any value, null included, marks the client version as wrong, and
	/// nothing here clears that flag.
	/// </summary>
	public  string     NeedUpdateApplicationFrom                { set{isWrongClientVersion = true; applicationDownloadURL=value;} }
	public  bool       IsWrongClientVersion                     { get{return isWrongClientVersion;} }
	public  string     ApplicationDownloadURL                   { get{return applicationDownloadURL;} }

	public void ResumeHandled() {
		this.mMain.ShouldHandleResume = false;
	}

	public bool ShouldHandleResume { get{ return this.mMain.ShouldHandleResume; } }

	public string AppURL {
		get{ return this.mMain.AppURL; }
		set{ this.mMain.AppURL = value; }
	}

	/// <summary>
	/// Does not tear down at once: the work runs at the start of the next Update. Calls made once
	/// the teardown has begun are ignored.
	/// </summary>
	public void Restart() {
		if( this.restartingState == RESTARTING_STATE.RESTARTING )	{
			return;
		}
		this.restartingState = RESTARTING_STATE.RESERVED;
	}


	/// <summary>
	/// Static, so ErrorEngine.Init runs only in the first Start of the process and not after scene
	/// reloads.
	/// </summary>
	private static bool FirstStart = true;

	private void RestartNow() {
		Jalsato.Service.Eden.Interaction.DestroyInstance();
        Jalsato.Service.Susanoo.UserData.Player.CheckedInvadedLog = false;

		// Set before the teardown so that Update stops forwarding frames. Only a new instance's
		// Start sets it back to NONE.
		this.restartingState = RESTARTING_STATE.RESTARTING;
		GL.Clear(true,true,Color.black);

		Jalsato.Ville.WebViewEngine.Instance.Destroy();
		// The tutorial's Update would add its open tip to the ViewEngine made after DestroyInstance below.
		Jalsato.Service.Susanoo.TutorialEngine.Instance.enabled = false;

		MapCamera.Instance.TerminateCameraModel();
		LWFObject.ResetStaticVariables();
		LwfIntegration.ResetStaticVariables();

		Jalsato.Ville.CommandEngine.DestroyInstance();
		DatabaseInspector.DestroyInstance();
		TimeLibrary.DestroyInstance();
		SoundEngine.DestroyInstance();

        //lwfUIのリソースキャッシュは、メモリ消費が高いということで、
        //切り替えのタイミングで強制アンロードする。
        ViewEngine.GetInstance().DestroyAll();
        ViewEngine.DestroyInstance();
        Jalsato.Ville.LwfHandler.DestroyInstance();
        ArchiveCache.SharedInstance().Clear();
        LWFCachedObject.ClearCache();
        LWF.UnityRenderer.ResourceCache.SharedInstance().UnloadAll();

		Jalsato.Ville.AnimalDatabaseConnector.DestroyAll();
		// Called after the caches and connectors above are released, so the assets they held can
		// be freed.
		Resources.UnloadUnusedAssets();

		//Susanooトップレベルのシングルトンを削除
		Jalsato.Service.Susanoo.MasterLoader.Destroy();
		Jalsato.Service.Susanoo.Rts.DestroyInstance();
		Jalsato.Service.Susanoo.RecordingWrapper.Destroy();
		Jalsato.Service.Susanoo.Moderation.Destroy();
		Jalsato.Service.Susanoo.Ui.Transition.GetInstance().Destroy();
		Jalsato.Service.Susanoo.Map.UnusedAssetsUnloader.SharedInstance().Destroy();
		Jalsato.Service.Susanoo.SusanooDebugLog.Destroy();
		Jalsato.Service.Susanoo.Map.MapEngine.Reset();
        Jalsato.Service.Susanoo.SusanooCommunicationEngine.DestroyInstance();

		// The references are cleared before scene 0 reloads; the AnimalMain in that scene rebuilds
		// everything in its Start.
		this.StartupAssetsReady = false;
		this.mMain = null;
		AnimalMain.Instance = null;
		Application.LoadLevel(0);
	}

	private void Start() {
		Application.targetFrameRate = Jalsato.Ville.ClientCapability.FRAMERATE_FOR_INTERACTIVE;
        this.rebootIntervalSec = 1800;
        this.ShopCheckInterval = 60;
        this.lastUserInteractedTime = Time.realtimeSinceStartup;
		this.restartingState = RESTARTING_STATE.NONE;
		this.StartupAssetsReady = false;
		Jalsato.Ville.FileUtility.persistentDataPath = Application.persistentDataPath;
        this.mMain = new Jalsato.Service.Susanoo.Main();
        AnimalMain.Instance = this;
		// Keeps the first two characters of the language code, so "ja-JP" becomes "ja". A code
		// shorter than two characters throws.
		ArchiveLoader.SharedInstance().language = Jalsato.Ville.LanguageUtil.CurrentCode.Substring(0, 2);
        ArchiveLoader.SharedInstance().deviceType = Jalsato.Ville.ClientCapability.ArchiveType();

        Jalsato.Ville.ErrorEngine.Start();
        if (FirstStart) {
        	Jalsato.Ville.ErrorEngine.Init();
        	FirstStart = false;
     	}
	}

	private void Update() {
		if( this.restartingState == RESTARTING_STATE.RESTARTING ) {return;}
		if( this.restartingState == RESTARTING_STATE.RESERVED ) {
			this.RestartNow();
			return;
		}

		if(this.mMain != null){this.mMain.Update();}

		//再起動予約が合った場合は、タッチしても再起動を止めない。
		if(this.inPause == false && Input.touchCount > 0 ){
			// Each touch refreshes the idle timer through CheckRestart. No check runs while the
			// app is paused.
			this.CheckRestart();
		}
	}

	private void OnApplicationQuit () {
	}

	private void OnApplicationPause(bool pIsPause){
		this.inPause = pIsPause;
		if(pIsPause){
			Pause();
		}
		else {
			Resume();
		}
	}

	private void OnDestroy() {
	    AnimalMain.Instance = null;
		// The database connectors are destroyed only if the main object has finished initializing.
		if(this.mMain != null && this.mMain.IsInitialized)
		{
			Jalsato.Ville.AnimalDatabaseConnector.DestroyAll();
		}
	}

	private void Pause(){
		TimeLibrary.GetInstance().Stop();
	}

	private void Resume(){
		TimeLibrary.GetInstance().Start();
        // Resume unlocks the LOGIN interaction lock and flags the resume for the main object,
        // which stays flagged until ResumeHandled clears it. It then runs the idle check.
        ViewEngine.GetInstance().UnlockInteraction(Jalsato.Service.Eden.EdenConstants.LOGIN, true);
        if(this.mMain != null){this.mMain.ShouldHandleResume = true;}
        this.CheckRestart();
	}

	/// <summary>
	/// Example: last interaction at 100 s, now 2000 s, interval 1800 s. 1900 &gt; 1800, so a
	/// restart is reserved. The comparison is strict, and the timestamp is updated either way.
	/// </summary>
	private void CheckRestart(){
		float nowTime = Time.realtimeSinceStartup;
		if(nowTime - this.lastUserInteractedTime > rebootIntervalSec){
			this.Restart();
		}
		this.lastUserInteractedTime = nowTime;
	}
}
