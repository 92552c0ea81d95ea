/*
 * Runs the startup sequence as a state machine that is polled once per frame: the constructor
 * plays the opening BGM and spawns the machine at StateLogin, and each Update call executes
 * whichever state is current. The main path signs in to Google Play Games, authorizes QuaviNex
 * Payment, queries the xuid, authorizes the keyword filter, checks maintenance, registers
 * GrowthPush and fetches meta info. It then optionally connects to RTS, updates or loads master
 * data, and downloads or preloads assets before reaching StateDone. Most request states queue a
 * command or start a call, then switch to a paired wait state that polls a response object or a
 * flag set by a callback. Maintenance, wrong client versions and connection errors branch to
 * polling or dialog states, or throw SusanooException. Progress, ProgressMessage and Done report
 * how far the sequence has got.
 */
using System.Collections.Generic;
using UnityEngine;
using JalsatoServiceTracker;
using QuaviNex;
using Jalsato.Ville;


namespace Jalsato.Service.Susanoo
{
  /// <summary>
  /// 開始時の処理
  /// Master のダウンロード(あるなら 差分ダウンロード)を行う
  /// </summary> 
  public class Initialize
  {
    /// <summary>
    /// Converts the server's frame count into seconds before it is passed to the battle and waiting
    /// alerts; the division is integer, so frame 5430 becomes 90.
    /// </summary>
    private const int FRAME_RATE = 60;
    private const int BATTLE_TIME = 180; // 接続オプションのtimeoutにあわせて180秒で設定
    private const int MARGIN_TIME = 10; // 余裕を10秒設ける
    private const string ALERT_BATTLE_UI_NAME = "alertBattle";
    private const string ALERT_WAITING_UI_NAME = "alertWaiting";

    /// <summary>
    /// The environment handed to GrowthPush.Initialize in StateRegisterGrowthPush.
    /// </summary>
    private const GrowthPush.Environment GROWTH_PUSH_ENV = GrowthPush.Environment.Production;

    /// <summary>
    /// StateDefending and StateWaitPreviousBattle compare elapsed real time against this value; for
    /// example, with waitStartTime at 100.0 the retry to StateRtsConnect happens once
    /// realtimeSinceStartup reaches 110.0.
    /// </summary>
    private float WAIT_TIME_INIT_RTS = 10f; // 10秒待っても接続しない場合には切断したとみなす

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public Initialize()
    {
      // The BGM starts before the state machine exists, so it is already playing when the first
      // state runs.
      SusanooSoundEngine.GetInstance().PlayOpeningBGM();
      // ステートマシンを初期化する
      initState();
    }
    /// <summary>
    /// Backing field for SubProgressGoal; the Progress setter writes it directly so that it does
    /// not shift the start value the way the SubProgressGoal setter does.
    /// </summary>
    float subProgressGoal;

    //-------------------------- properties --------------------------

    public string ProgressMessage { get; private set; }
    /// <summary>
    /// Steps finished in the current phase; it is incremented by callbacks or copied from
    /// MasterLoader, and both setters of the progress range reset it to 0.
    /// </summary>
    public int SubProgressCurrent { get; private set; }
    /// <summary>
    /// Step count of the current phase; while it is 0 the Progress getter reports 0, whatever start
    /// value has been set.
    /// </summary>
    public int SubProgressTotal { get; private set; }

    public bool Done { get; private set; }
    /// <summary>
    /// Maps the current phase's step ratio linearly onto the range from SubProgressStart to
    /// SubProgressGoal. For example, after Progress = 0.1 and SubProgressGoal = 0.2 with 4 master
    /// categories, 2 received categories give 0.1 + 0.5 * 0.1 = 0.15.
    /// </summary>
    public float Progress
    {
      get
      {
        if (Done)
        {
          return 1f;
        }

        if (SubProgressTotal == 0)
        {
          return 0;
        }
        else
        {
          float x = (float)SubProgressCurrent / SubProgressTotal;
          return SubProgressStart + x * (SubProgressGoal - SubProgressStart);
        }
      }
      // Pins both ends of the range to one value, so the bar holds still there until a new goal is
      // set.
      private set
      {
        SubProgressStart = subProgressGoal = value;
        SubProgressCurrent = 0;
      }
    }
    /// <summary>
    /// Setting a new goal makes the old goal the new start, so consecutive phases chain without a
    /// jump: a goal of 0.3 after start 0.2, followed by a goal of 0.9, gives ranges of 0.2–0.3 and
    /// then 0.3–0.9.
    /// </summary>
    private float SubProgressGoal
    {
      get
      {
        return subProgressGoal;
      }
      set
      {
        SubProgressStart = subProgressGoal;
        SubProgressCurrent = 0;
        subProgressGoal = value;
      }
    }

    private float SubProgressStart { get; set; }

    /// <summary>
    /// 毎フレーム呼ばれる
    /// </summary>
    public void Update()
    {
      // 現在のステートをExecする
      execState();
    }

    /// <summary>
    /// 初期化時のステートを初期化する
    /// </summary>
    private void initState()
    {
      // ステートの準備
      mStateMachine = new global::Jalsato.Ville.StateMachine("Initialize");

      // StateLogin only forwards to the Game Center sign-in, so this is the entry point of the
      // whole chain.
      mStateMachine.Spawn(StateLogin); // ログイン処理
    }

    /// <summary>
    /// 現在のステートを実行する
    /// </summary>
    private void execState()
    {
      // Every state handler below runs from this call, once per Update, until StateDone calls
      // Exit.
      mStateMachine.Exec();
    }

    /// <summary>
    /// Reached after master data has loaded; the version comparison is repeated here because
    /// StateLoadMaster also uses it to choose its progress goal.
    /// </summary>
    private void StateCheckDownloadAssets()
    {
      // アセットバージョンを比較して変わっていたらダウンロード、変わってない場合はプリロードだけ実施
      if (IsAssetVersionChanged())
      {
        mStateMachine.SwitchTo(StateStartAssetDownload);
      }
      else
      {
        mStateMachine.SwitchTo(StateStartAssetPreload);
      }
    }

    /// <summary>
    /// PlayerPrefs holds the version from the last completed asset download; any mismatch with the
    /// meta response, including a null from GetMasterAssetVersion, counts as changed.
    /// </summary>
    private bool IsAssetVersionChanged()
    {
      // アセットバージョンを比較して変わっていたらダウンロード、変わってない場合はプリロードだけ実施
      return PlayerPrefs.GetString("AssetVersion") != GetMasterAssetVersion();
    }

    /// <summary>
    /// Needs metaAll.response to be filled in, so it can only be called after StateWaitMeta has
    /// seen the response; it returns the version of the first entry whose master_category is 4, or
    /// null if there is none.
    /// </summary>
    private string GetMasterAssetVersion()
    {
      foreach (ServerAPI.ResponseBase<ServerAPI.MetaAll.Response>.MasterInfo masterInfo in metaAll.response.meta.master)
      {
        if (masterInfo.master_category == 4)
        {
          return masterInfo.version;
        }
      }
      return null;
    }

    /// <summary>
    /// Called only after a download finishes with NO_ERROR, so a failed download leaves the old
    /// version stored and the download runs again after the restart.
    /// </summary>
    private void SyncAssetVersion()
    {
      PlayerPrefs.SetString("AssetVersion", GetMasterAssetVersion());
      PlayerPrefs.Save();
    }

    /// <summary>
    /// メンテナンス中か確認
    /// </summary>
    private void StateCheckMaintenance()
    {
      // The flag is cleared so that StateMaintenance polls the server before any dialog is shown.
      if (AnimalMain.Instance.IsMaintenance)
      {
        maintenanceMessageChanged = false;
        mStateMachine.SwitchTo(StateMaintenance);
      }
      else
      {
        mStateMachine.SwitchTo(StateRegisterGrowthPush);
      }
    }

    /// <summary>
    /// メタ情報を確認
    /// </summary>
    private void StateCheckMeta()
    {
      // Either path ends in StateLoadMaster; Progress is set to 0.2 here only when the update
      // step, which would take the bar from 0.1 to 0.2 itself, is skipped.
      if (metaAll.response.ShouldUpdateMaster())
      {
        mStateMachine.SwitchTo(StateRequestMaster);
      }
      else
      {
        Progress = 0.2f;
        mStateMachine.SwitchTo(StateLoadMaster);
      }
    }

    /// <summary>
    /// new_app判定を行う
    /// </summary>
    private void StateCheckNewApp()
    {
      // Routes to the same next state as StateCheckMaintenance when the client version is
      // accepted.
      if (AnimalMain.Instance.IsWrongClientVersion)
      {
        mStateMachine.SwitchTo(StateShowNewApp);
      }
      else
      {
        mStateMachine.SwitchTo(StateRegisterGrowthPush);
      }
    }

    /// <summary>
    /// Only time is checked here; once the wait passes, a new RtsConnect is built because
    /// StateWaitRtsConnect cleared the old one.
    /// </summary>
    private void StateDefending()
    {
      if (Time.realtimeSinceStartup - this.waitStartTime >= this.WAIT_TIME_INIT_RTS)
      {
        mStateMachine.SwitchTo(StateRtsConnect);
      }
    }

    /// <summary>
    /// The showDefending flag stops repeated defending errors from adding a second alert;
    /// alertBattle is assigned in the AddUI callback, not when this method returns.
    /// </summary>
    private void ShowDefenseWindow(int nowFrame)
    {
      if (this.showDefending == false)
      {
        this.showDefending = true;
        ViewEngine.GetInstance().AddUI(ALERT_BATTLE_UI_NAME, _ =>
        {
          alertBattle = _ as Jalsato.Service.Susanoo.Ui.AlertBattle;
          alertBattle.init(nowFrame / FRAME_RATE, BATTLE_TIME, MARGIN_TIME);
        });
      }
    }

    /// <summary>
    /// Safe to call when nothing is shown, which lets the RTS success path call it every time.
    /// </summary>
    private void RemoveDefenseWindow()
    {
      if (this.showDefending == true)
      {
        ViewEngine.GetInstance().RemoveUI(ALERT_BATTLE_UI_NAME);
        this.showDefending = false;
      }
    }

    /// <summary>
    /// devのインストールチェック
    /// </summary>
    private void StateDevCheckInstall()
    {
      // ローカルに保持しているuuidをロードする, Loadに成功したら一度サーバからx_uidを取得して終了, ユーザIDの維持も確認, Fail したら次へ
      uuid = LoadUuid();
      // An empty or missing stored uuid means this device has not been installed yet, so a new one
      // is requested from the server.
      if (string.IsNullOrEmpty(uuid))
      {
        mStateMachine.SwitchTo(StateDevCheckMaintenanceForNewUser);
      }
      else
      {
        mStateMachine.SwitchTo(StateDevRequestXuid);
      }
    }

    /// <summary>
    /// 新規ユーザーのためにメンテナンス画面を確認する
    /// </summary>
    private void StateDevCheckMaintenanceForNewUser()
    {
      if (AnimalMain.Instance.IsMaintenance)
      {
        // Same handling as StateCheckMaintenance, but a user without a uuid continues to the
        // install request instead of GrowthPush.
        maintenanceMessageChanged = false;
        mStateMachine.SwitchTo(StateMaintenance);
      }
      else
      {
        mStateMachine.SwitchTo(StateDevRequestInstall);
      }
    }

    private void StateDevRequestInstall()
    {
      // The command object is kept in a field so that the wait state can poll its response.
      devInstall = new Jalsato.Service.Susanoo.ServerAPI.DevInstall();
      Jalsato.Service.Susanoo.SusanooCommunicationEngine.GetInstance().AddCommand(devInstall);
      mStateMachine.SwitchTo(StateDevRequestInstallWait);
    }

    private void StateDevRequestInstallWait()
    {
      if (devInstall.response != null)
      {
        // Any other status stores the returned uuid, so StateDevCheckInstall finds it on later
        // runs and goes straight to the xuid request.
        if (devInstall.response.status != 2)
        {
          this.uuid = devInstall.response.uuid;

          SaveUuid(this.uuid);

          mStateMachine.SwitchTo(StateDevRequestXuid);
        }
        // Error 2 は Retry では復帰出来ないので以下のつなぎの処理をスルーして落とす
      }
    }

    private void StateDevRequestXuid()
    {
      // Used both for a freshly installed uuid and for one loaded from PlayerPrefs.
      CommandDevXuid(this.uuid);
      mStateMachine.SwitchTo(StateDevRequestXuidWait);
    }

    private void CommandDevXuid(string uuid)
    {
      devXuid = new Jalsato.Service.Susanoo.ServerAPI.DevXuid();

      devXuid.request.uuid = uuid;

      Jalsato.Service.Susanoo.SusanooCommunicationEngine.GetInstance().AddCommand(this.devXuid);
    }

    /// <summary>
    /// A response that is missing or not successful keeps the machine in this state, so it is
    /// polled again on every frame.
    /// </summary>
    private void StateDevRequestXuidWait()
    {
      if (devXuid.response != null && devXuid.response.Success)
      {
        // The x_uid becomes both the communication engine's player id and AnimalMain's UserId,
        // which GrowthPush later uses as a tag.
        Jalsato.Service.Susanoo.SusanooCommunicationEngine.GetInstance().SetPlayerId(devXuid.response.x_uid);
        AnimalMain.Instance.UserId = devXuid.response.x_uid;

        mStateMachine.SwitchTo(StateCheckMaintenance);
      }
    }

    /// <summary>
    /// 終了
    /// </summary>
    private void StateDone()
    {
      // Done makes the Progress getter return 1 no matter what the sub-progress values are.
      this.Done = true;
      mStateMachine.Exit();
    }

    /// <summary>
    /// Check XuID for QuaviNex
    /// </summary>
    private void StateGGLCheckXuid()
    {
      // Passes straight through; it runs one frame after StateGGLLoginWait.
      mStateMachine.SwitchTo(StateGGLQueryXuid);
    }

    /// <summary>
    /// KeywordFilter Login
    /// </summary>
    private void StateGGLKeywordFilterLogin()
    {
      // The callbacks set gglKeywordFilterLoginDone, which the wait state polls.
      GGLKeywordFilterLogin();
      mStateMachine.SwitchTo(StateGGLKeywordFilterLoginWait);
    }

    private void GGLKeywordFilterLogin()
    {
      // Get custom authorization parameters
      string customKey = "KEYWORD_FILTER_CUSTOM_KEY";
      // The key, secret and empty parameter dictionary are passed to
      // KeywordFilter.Service.InitializeService below before Authorize runs.
      string customSecret = "KEYWORD_FILTER_CUSTOM_SECRET";
      var customParameters = new Dictionary<string, string>();

      // request url encoded json string with xuid
      string requestString = "{\"xuid\":\"" + xuid + "\"}";

      // Depends on xuid having been set by GGLQueryXuid; the value is concatenated into the JSON
      // as a decimal string.
      System.Action successCallback = () => { gglKeywordFilterLoginDone = true; };
      System.Action<int, string> failureCallback = (code, message) =>
      {
        string errorMessage = string.Format("QuaviNex : Moderation : Authorize Failure ({0} {1})", code, message);

        // Code 14 shows an OK popup with the moderation UUID appended when one is available, and
        // throws only when OK is pressed; every other code throws at once from inside the
        // callback. In both cases the done flag stays false, so the wait state never advances.
        if (code == 14)
        {
          // GL-897: In the case of failure, Moderation UUID is displayed below the error message.
          string uuid = QuaviNex.KeywordFilter.Service.GetUUID();
          ViewEngine.GetInstance().ShowPopup
          (
            LwfPopupWindow.WindowType.S,
            LwfPopupWindow.BackgroundType.NORMAL,
            LwfPopupWindow.Label.SHOW_OK,
            MasterText.GetText(MasterText.TEXT_ID.GGL_LOGIN_ERROR) + (uuid == null ? string.Empty : "\nModeration ID : " + uuid)
          ,
            string.Empty,
            string.Empty,
            string.Empty,
            0,
            0,
            0, 0, 0, 0, null, null, null,
            () =>
            {
              throw new SusanooException(errorMessage, false);
            },
            null,
            null
          );
        }
        else
        {
          throw new System.InvalidOperationException(errorMessage);
        }
      };
      KeywordFilter.Service.InitializeService(customKey, customSecret, customParameters);
      KeywordFilter.Service.Authorize(requestString, successCallback, failureCallback);
    }

    private void StateGGLKeywordFilterLoginWait()
    {
      if (gglKeywordFilterLoginDone)
      {
        // The word-list download is started but not awaited, and its outcome is only logged, so
        // the machine moves on to the maintenance check in the same frame.
        GGLKeywordFilterDownloadWordList();
        mStateMachine.SwitchTo(StateCheckMaintenance);
      }
    }

    private void GGLKeywordFilterDownloadWordList()
    {
      // Both callbacks only log, so failing to update the word list never stops startup.
      KeywordFilter.Service.UpdateKeywordList(() =>
      {
        global::Jalsato.Ville.ErrorEngine.Log("QuaviNex : Moderation : Updated word list");
      }, (code, message) =>
      {
        global::Jalsato.Ville.ErrorEngine.Log("QuaviNex : Moderation : Failed to update word list\n" + code + " " + message);
      });
    }

    /// <summary>
    /// Login QuaviNex
    /// </summary>
    private void StateGGLLogin()
    {
      // The result arrives through callbacks that set gglLoginDone and gglLoginResultCode.
      GGLLogin();
      mStateMachine.SwitchTo(StateGGLLoginWait);
    }

    /// <summary>
    /// Static, so Payment.initialize runs once per process even if more than one Initialize
    /// instance is created; only authorize is repeated.
    /// </summary>
    private static bool gglInitialized = false;
    private void GGLLogin()
    {
      // Get custom authorization parameters
      string customKey = "PAYMENT_CUSTOM_KEY";
      string customSecret = "PAYMENT_CUSTOM_SECRET";
      var customParameters = new Dictionary<string, string>();
      // request string in 'open id access token' format
      string requestString = string.Empty; // no-op.

      System.Action successCallback = () =>
      {
        // The result code is reset to 0 so that a stale 10006 is not read by the wait state.
        gglLoginResultCode = 0;
        gglLoginDone = true;
      };
      System.Action<int, string> failureCallback = (code, message) =>
      {
        string errorMessage = string.Format("QuaviNex : Authorize Failure ({0} {1})", code, message);
        // The code is stored before the switch, but only case 10006 also sets gglLoginDone, so it
        // is the only failure that lets StateGGLLoginWait move on.
        gglLoginResultCode = code;

        switch (code)
        {
          // Shows the Payment UUID under the login error text and throws from the popup's OK
          // callback; until then the wait state keeps polling.
          case 14:
            string uuid = QuaviNex.Payment.getUUID();
            ViewEngine.GetInstance().ShowPopup
            (
              LwfPopupWindow.WindowType.S,
              LwfPopupWindow.BackgroundType.NORMAL,
              LwfPopupWindow.Label.SHOW_OK,
              MasterText.GetText(MasterText.TEXT_ID.GGL_LOGIN_ERROR) + (uuid == null ? string.Empty : "\nID : " + uuid)
            ,
              string.Empty,
              string.Empty,
              string.Empty,
              0,
              0,
              0, 0, 0, 0, null, null, null,
              () =>
              {
                throw new SusanooException(errorMessage, true);
              },
              null,
              null
            );
            break;
          // Sets only the done flag, so StateGGLLoginWait reads 10006 from gglLoginResultCode and
          // switches to StateMaintenance.
          case 10006:
            gglLoginDone = true;
            break;
          default:
            throw new SusanooException(MasterText.GetText(MasterText.TEXT_ID.COMMON_CAPTION) , errorMessage, true);
        }
      };
      if (!gglInitialized)
      {
        Payment.initialize(customKey, customSecret, customParameters);
        gglInitialized = true;
      }
      Payment.authorize(requestString, successCallback, failureCallback);
    }

    private void StateGGLLoginWait()
    {
      if (gglLoginDone)
      {
        // 10006 is the only failure code that reaches here; a success has left the code at 0.
        if (gglLoginResultCode == 10006)
        {
          mStateMachine.SwitchTo(StateMaintenance);
        }
        else
        {
          mStateMachine.SwitchTo(StateGGLCheckXuid);
        }
      }
    }

    /// <summary>
    /// Query XuID for QuaviNex
    /// </summary>
    private void StateGGLQueryXuid()
    {
      GGLQueryXuid();
      mStateMachine.SwitchTo(StateGGLQueryXuidWait);
    }

    private void GGLQueryXuid()
    {
      System.Action<Xuid> successCallback = (response) =>
      {
        // System.Convert.ToUInt64 throws on text that is not a valid unsigned 64-bit number, so a
        // malformed xuid fails inside the callback and the done flag stays false.
        xuid = System.Convert.ToUInt64(response.getXuid());
        gglQueryXuidDone = true;
        // ServiceTracker receives the xuid as the original string, while the rest of the class
        // uses the parsed ulong.
        ServiceTrackerLogin(response.getXuid());
      };
      System.Action<int, string> failureCallback = (code, message) =>
      {
        string errorMessage = string.Format("QuaviNex : QueryXuid Failure ({0} {1})", code, message);
        throw new System.InvalidOperationException(errorMessage);
      };
      // The last argument is the retry count passed to Payment; a final failure throws
      // InvalidOperationException from the callback.
      Payment.queryXUserIdWithRetry(successCallback, failureCallback, 3);
    }

    /// <summary>
    /// serviceTracker Login
    /// </summary>
    private void ServiceTrackerLogin(string userId)
    {
      ServiceTracker.SetUserId(userId);
    }


    private void StateGGLQueryXuidWait()
    {
      if (gglQueryXuidDone)
      {
        // Same pair of assignments as the dev path in StateDevRequestXuidWait, so later states do
        // not depend on which login path ran.
        Jalsato.Service.Susanoo.SusanooCommunicationEngine.GetInstance().SetPlayerId(xuid);
        AnimalMain.Instance.UserId = xuid;

        mStateMachine.SwitchTo(StateGGLKeywordFilterLogin);
      }
    }

    /// <summary>
    /// Runs over many frames: the first call starts the asynchronous load and sets up the progress
    /// range, and later calls wait for IsLoading to clear. If assets will be downloaded, the goal
    /// is 0.3 so the download can fill the range up to 0.9; otherwise loading alone takes the bar
    /// to 0.9.
    /// </summary>
    private void StateLoadMaster()
    {
      if (masterLoadStarted == false)
      {
        MasterLoader.MasterLoadAllAsync();
        masterLoadStarted = true;

        ProgressMessage = "Loading data";
        SubProgressTotal = MasterLoader.MaxLoadAllStep;
        if (IsAssetVersionChanged()) SubProgressGoal = 0.3f;
        else SubProgressGoal = 0.9f;
      }
      else if (MasterLoader.IsLoading == false)
      {
        // Destroy runs before the background exception is checked and rethrown, so the loader is
        // released on both outcomes.
        MasterLoader.Destroy();
        if (MasterLoader.ExceptionInBackGround != null)
        {
          throw MasterLoader.ExceptionInBackGround;
        }
        
        mStateMachine.SwitchTo(StateCheckDownloadAssets);
      }

      // Runs on every call, including the first, so the bar follows MasterLoader's step counter
      // directly.
      SubProgressCurrent = MasterLoader.CurrentLoadAllStep;
    }



    /// <summary>
    /// ログイン
    /// </summary>
    private void StateLogin()
    {
      // Pass-through state that begins the chain; the dev install states are not reached from it.
      mStateMachine.SwitchTo(StateLoginGameCenter);
    }


    private string LoadUuid()
    {
      // PlayerPrefs.GetString returns an empty string when the key is missing, which
      // StateDevCheckInstall treats as not installed.
      return PlayerPrefs.GetString("uuid");
    }


    private void SaveUuid(string id)
    {
      PlayerPrefs.SetString("uuid", id);
      // Save writes the uuid to disk immediately.
      PlayerPrefs.Save();
    }


    /// <summary>
    /// GameCenterにサインインする
    /// </summary>
    private void StateLoginGameCenter()
    {
      LoginGameCenter();

      // The switch does not wait for the Authenticate callback, so Play Games sign-in runs in
      // parallel with the QuaviNex login.
      mStateMachine.SwitchTo(StateGGLLogin);
    }

    /// <summary>
    /// GameCenterにサインインする
    /// </summary>
    private void LoginGameCenter()
    {
      // AOS用 ログイン先がiOs GameCenterになったままだと AOSタイトルなのに iOS側に表示されてしまう為...
      // GPGSにログイン先を変更する
      GooglePlayGames.PlayGamesPlatform.Activate();

      // Stored values 0 (never tried) and 1 (last attempt succeeded) lead to Authenticate; after a
      // failure the stored 2 skips authentication on later launches.
      int googlePlayFirstAuthenticateTried = PlayerPrefs.GetInt("GooglePlayFirstAuthenticateTried", 0);
      if(googlePlayFirstAuthenticateTried == 0 || googlePlayFirstAuthenticateTried == 1){
        // 認証を行う, 最初の起動で一度しか通らない
        UnityEngine.Social.localUser.Authenticate((bool success) =>
        {
          global::Jalsato.Ville.ErrorEngine.Log("GPGS Authenticatication: " + (success ? "succeed!" : "failed!"));
          if(success){
            // 認証に成功した場合ここで Saveしておく, 成功したら何回でも失敗しても問題ないため2回目は予約しない
            PlayerPrefs.SetInt("GooglePlayFirstAuthenticateTried", 1);
          }else{
            // 認証に失敗した場合は次回もう一度だけ認証してみる
            PlayerPrefs.SetInt("GooglePlayFirstAuthenticateTried", 2);
          }
        }
        );
      }
    }

    /// <summary>
    /// Stays in this state until maintenance ends. A changed message routes through the dialog
    /// state and back; otherwise the server is polled when no response has been received yet or 60
    /// seconds of Time.time have passed since the last one.
    /// </summary>
    private void StateMaintenance()
    {
      if (maintenanceMessageChanged)
      {
        mStateMachine.SwitchTo(StateShowMaintenanceDialog);
      }
      // 前のメンテナンス時間から１分経過している場合は更新して確認する
      else if (0 == maintenanceLastPollingTime || 60 < Time.time - maintenanceLastPollingTime)
      {
        Jalsato.Service.Susanoo.ServerAPI.MasterMaintenance cmd = new Jalsato.Service.Susanoo.ServerAPI.MasterMaintenance();

        cmd.onReceive = (string json) =>
        {
          // The timestamp is set when a response arrives, so the 60-second interval runs from the
          // last reply, not from the request.
          maintenanceLastPollingTime = Time.time;

          Jalsato.Service.Susanoo.ServerAPI.MasterMaintenance.Response response = cmd.ToObject(json);
          if (response.is_in_maintenance)
          {
            // メンテナンス情報を表示する
            if (response.message != maintenanceMessage)
            {
              maintenanceMessage = response.message;
              maintenanceMessageChanged = true;
            }
          }
          else if (AnimalMain.Instance != null)
          {
            // When maintenance has ended, the flag is cleared and the whole app restarts instead
            // of resuming the state machine.
            AnimalMain.Instance.IsMaintenance = false;
            AnimalMain.Instance.Restart();
          }
        };

        Jalsato.Service.Susanoo.SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
      }
    }

    private void StateRegisterGrowthPush()
    {
      // All GrowthPush setup runs inside ErrorEngine.Try, with the switch to the meta request
      // placed after it. player_id comes from the UserId set at login, and union_id is always "0".
      ErrorEngine.Try(() =>
      {
        bool enablePushNotification = false;
        GrowthPush.Initialize(0, "GROWTH_PUSH_SECRET", GROWTH_PUSH_ENV, enablePushNotification, "GROWTH_PUSH_SENDER_ID");
        GrowthPush.ClearBadge();
        GrowthPush.TrackEvent("Launch");
        GrowthPush.SetTag("player_id", AnimalMain.Instance.UserId.ToString());
        int dummyUnionId = 0;
        GrowthPush.SetTag("union_id", dummyUnionId.ToString());

        Jalsato.Ville.Settings.SharedInstance().UpdateNotificationSetting();
      });
      
      mStateMachine.SwitchTo(StateRequestMeta);
    }

    /// <summary>
    /// Progress is 0.1 at this point (set in StateWaitMeta), so this phase moves the bar from 0.1
    /// to 0.2 across one step per category.
    /// </summary>
    void StateRequestMaster()
    {
      ProgressMessage = "Updating data";
      SubProgressGoal = 0.2f;
      SubProgressTotal = updateMasterCategories.Count;
      CommandMasterAll();
      mStateMachine.SwitchTo(StateWaitMaster);
    }

    private void CommandMasterAll()
    {
      // One MasterAll command is queued per category; the dictionary maps each category to the
      // version sent in its request.
      foreach (int key in updateMasterCategories.Keys)
      {
        Jalsato.Service.Susanoo.ServerAPI.MasterAll cmd = new Jalsato.Service.Susanoo.ServerAPI.MasterAll();
        cmd.request.master_category = key;
        cmd.request.type = ArchiveLoader.SharedInstance().deviceType;

        cmd.request.version = updateMasterCategories[key];
        cmd.request.client_version = "1.1.2080";
        cmd.request.language = 0; // 多言語対応時に使用可否を入れる
        // cmd is declared inside the loop, so each callback captures its own command. Every reply
        // saves the data, advances progress and removes its category; StateWaitMaster waits for
        // the dictionary to become empty.
        cmd.onReceive = (response) =>
        {
          MasterLoader.Save(cmd.request.master_category, response, cmd.request.version);
          SubProgressCurrent++;
          updateMasterCategories.Remove(cmd.request.master_category);
        };
        Jalsato.Service.Susanoo.SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
      }
    }

    private void StateRequestMeta()
    {
      CommandMetaAll();
      mStateMachine.SwitchTo(StateWaitMeta);
    }

    private void CommandMetaAll()
    {
      // The command is kept in metaAll because later states read its response for the RTS
      // endpoint, the master categories and the asset version.
      metaAll = new Jalsato.Service.Susanoo.ServerAPI.MetaAll(false);

      Jalsato.Service.Susanoo.SusanooCommunicationEngine.GetInstance().AddCommand(metaAll);
    }

    private void StateRtsConnect()
    {
      // Built only when no connection exists; the error paths in StateWaitRtsConnect null it, so a
      // retry builds a new one from the same meta response.
      if (rtsConnect == null)
      {
        rtsConnect = new RtsConnect(Rts.SharedInstance().RtsMain, metaAll.response.rts.host, metaAll.response.rts.port, metaAll.response.rts.session_token);
      }

      mStateMachine.SwitchTo(StateWaitRtsConnect);
    }

    private void StateShowMaintenanceDialog()
    {
      // alertWaiting is assigned in the AddUI callback, so until that callback runs, a second
      // message change could add the UI again.
      if (alertWaiting == null)
      {
        ViewEngine.GetInstance().AddUI(ALERT_WAITING_UI_NAME, _ =>
        {
          alertWaiting = _ as Jalsato.Service.Susanoo.Ui.AlertWaiting;
          alertWaiting.initMaintenance(this.maintenanceMessage);
        });
      }
      else
      {
        alertWaiting.ChangeMaintenanceMessage(this.maintenanceMessage);
      }

      // Clearing the flag before returning to StateMaintenance lets polling resume on the next
      // frame.
      maintenanceMessageChanged = false;

      mStateMachine.SwitchTo(StateMaintenance);
    }

    private void StateShowNewApp()
    {
      ViewEngine.GetInstance().AddUI(ALERT_WAITING_UI_NAME, _ => 
      { 
        Jalsato.Service.Susanoo.Ui.AlertWaiting alertWaiting = _ as Jalsato.Service.Susanoo.Ui.AlertWaiting;
        alertWaiting.initWrongAppVersion(MasterText.GetText(MasterText.TEXT_ID.CLIENT_VERSION_ERROR_DOWNLOAD_THE_LATEST)); 
      });

      // StateWaitForever never switches state, so startup stops here and only the store button
      // remains active.
      mStateMachine.SwitchTo(StateWaitForever);
    }

		/// <summary>
		/// Builds the CDN root from the first two parts of the version string: "1.1.2080" splits to
		/// 1, 1 and 2080, giving CDNRoot + "1_1/ja_JP/" + the archive type. One download entry is
		/// queued per MasterAsset element, saved under "Susanoo/" + its path and checked against
		/// its hash.
		/// </summary>
		private void StateStartAssetDownload()
    {
      assetDownloadDone = false;

      string masterAssetCDNRoot = null;

      string[] version = "1.1.2080".Split(new char[] { '.' });

      masterAssetCDNRoot = AnimalMain.Instance.CDNRoot + version[0] + "_" + version[1] + "/" + MasterAsset.Locales.ja_JP.ToString() + "/" + Jalsato.Ville.ClientCapability.ArchiveType();

      // マスターアセットバージョンから、ダウンロード対象のリストを作成する
      List<ArchiveDownloader.DownloadArgument> downloadList = new List<ArchiveDownloader.DownloadArgument>();

      // The total is counted up in the loop, and the goal is set after SubProgressStart takes the
      // previous goal, normally 0.3 from StateLoadMaster.
      this.SubProgressTotal = 0;
      this.SubProgressGoal = 0.9f;

      foreach (MasterAsset.Element masterAssetElement in MasterAsset.All)
      {
        this.SubProgressTotal++;

        var arg = new ArchiveDownloader.DownloadArgument("Susanoo/" + masterAssetElement.Path, masterAssetCDNRoot + "/" + masterAssetElement.Path, masterAssetElement.Hash);
        downloadList.Add(arg);
      }

      this.ProgressMessage = "Loading Assets";

      ArchiveDownloader.SharedInstance().Downloads(
        downloadList,
        (ArchiveDownloader.STATUS status) =>
        {
          result = status;
          assetDownloadDone = true;
        },
        (int done, int all) =>
        {
          // The done and all arguments are ignored; each progress callback adds one step against
          // the element count.
          this.SubProgressCurrent++;
        }
      );

      mStateMachine.SwitchTo(StateWaitAssetDownload);
    }

    private void StateStartAssetPreload()
    {
      // Preloading runs after both a successful download and an unchanged version, so every path
      // to StateDone passes through it.
      global::Jalsato.Service.Susanoo.Map.MapEngine.InitCommonInfo();
      mStateMachine.SwitchTo(StateWaitAssetPreload);
    }

    private void StateWaitAssetDownload()
    {
      if (assetDownloadDone)
      {
        if (result == ArchiveDownloader.STATUS.NO_ERROR)
        {
          SyncAssetVersion();
          mStateMachine.SwitchTo(StateStartAssetPreload);
        }
        else
        {
          // A failed download restarts the app, leaving the stored asset version untouched, so the
          // next run downloads again.
          AnimalMain.Instance.Restart();
        }
      }
    }

		private void StateWaitAssetPreload()
		{
			// アセットのプリロードが終わったら次に進む
			if (global::Jalsato.Service.Susanoo.Map.MapEngine.IsFinishPreloadCommon())
			{
				// The sound plays once, as the machine leaves the last waiting state.
				SusanooSoundEngine.GetInstance().Play(6);

				mStateMachine.SwitchTo(StateDone);
			}
		}

    private void StateWaitForever()
    {
      EventInfo eventInfo;
      // Drains every queued event from the waiting alert each frame; only the store event is
      // handled, and it opens the download URL.
      while (ViewEngine.GetInstance().TryPopEvent(ALERT_WAITING_UI_NAME, out eventInfo))
      {
        switch (eventInfo.Name)
        {
          case "GO_STORE_AlertWaitingEvent":
            Application.OpenURL(AnimalMain.Instance.ApplicationDownloadURL);
            break;
        }
      }
    }
		
    private void StateWaitMaster()
    {
      // Becomes true once every MasterAll callback has removed its category; if a reply never
      // comes, the machine waits here.
      if (updateMasterCategories.Count == 0)
      {
        mStateMachine.SwitchTo(StateLoadMaster);
      }
    }

    private void StateWaitMeta()
    {
      // Maintenance is checked before the response, so a maintenance reply routes to polling even
      // when no response body is present.
      if (metaAll.IsMaintenance)
      {
        mStateMachine.SwitchTo(StateMaintenance);
        return;
      }
      if (metaAll.response != null)
      {
        if (metaAll.response.IsClientVersionWrong)
        {
          mStateMachine.SwitchTo(StateShowNewApp);
          return;
        }
        // Fixes the bar at 0.1; the getter still reports 0 until a phase sets SubProgressTotal.
        Progress = 0.1f;

        // The trailing slash added here is relied on by the CDN path built in
        // StateStartAssetDownload.
        AnimalMain.Instance.APIRoot = metaAll.response.www.url + "/";
        AnimalMain.Instance.CDNRoot = metaAll.response.cdn.url + "/";

        // The same dictionary is emptied by CommandMasterAll's callbacks.
        updateMasterCategories = metaAll.response.updateMasterCategories;

        // With RTS enabled, StateCheckMeta is reached only after a successful connection.
        if (SusanooConstants.USE_RTS_CONNECTION)
        {
          mStateMachine.SwitchTo(StateRtsConnect);
        }
        else
        {
          mStateMachine.SwitchTo(StateCheckMeta);
        }
      }
    }

    private void StateWaitPreviousBattle()
    {
      if (Time.realtimeSinceStartup - this.waitStartTime >= this.WAIT_TIME_INIT_RTS)
      {
        mStateMachine.SwitchTo(StateRtsConnect);
      }
    }

    /// <summary>
    /// Guarded by showPreviousBattleWindow so that repeated errors of this kind show only one
    /// alert.
    /// </summary>
    private void ShowPreviousBattleWindow(int nowFrame)
    {
      if (this.showPreviousBattleWindow == false)
      {
        this.showPreviousBattleWindow = true;
        ViewEngine.GetInstance().AddUI(ALERT_WAITING_UI_NAME, _ =>
        {
          alertWaiting = _ as Jalsato.Service.Susanoo.Ui.AlertWaiting;
          alertWaiting.initBattle(MasterText.GetText(MasterText.TEXT_ID.CONNECTING_TO_BATTLE), nowFrame / FRAME_RATE, BATTLE_TIME, MARGIN_TIME);
        });
      }
    }

    private void RemovePreviousBattleWindow()
    {
      if (this.showPreviousBattleWindow == true)
      {
        ViewEngine.GetInstance().RemoveUI(ALERT_WAITING_UI_NAME);
        this.showPreviousBattleWindow = false;
      }
    }

    private void StateWaitRtsConnect()
    {
      // RtsConnect is advanced by hand each frame; nothing below is read until Done is set.
      rtsConnect.Update();

      if (!rtsConnect.Done)
      {
        return;
      }

      if (rtsConnect.InitResponse.status == SusanooConstants.CONNECT_STATUS_SUCCESS)
      {
        // Both alert windows are removed only on success; while retries keep failing they stay on
        // screen.
        AnimalMain.Instance.LastLoginTime = rtsConnect.InitResponse.last_login_time;
        RemoveDefenseWindow();
        RemovePreviousBattleWindow();
        mStateMachine.SwitchTo(StateCheckMeta);
      }
      else
      {
        switch (rtsConnect.InitResponse.error)
        {
          case SusanooConstants.CONNECT_ERROR_DEFENDING:
            // For the two retryable errors, the RTS instance is destroyed, an alert is shown and
            // the wait clock starts; the connection is then cleared so that StateRtsConnect builds
            // a new one after the wait.
            Jalsato.Service.Susanoo.Rts.DestroyInstance();
            ShowDefenseWindow(rtsConnect.InitResponse.frame);
            waitStartTime = Time.realtimeSinceStartup;
            rtsConnect = null;
            mStateMachine.SwitchTo(StateDefending);
            break;
          case SusanooConstants.CONNECT_ERROR_PREVIOUS_BATTLE:
            Jalsato.Service.Susanoo.Rts.DestroyInstance();
            ShowPreviousBattleWindow(rtsConnect.InitResponse.frame);
            waitStartTime = Time.realtimeSinceStartup;
            rtsConnect = null;
            mStateMachine.SwitchTo(StateWaitPreviousBattle);
            break;
          // This error and every error below destroy the RTS instance and throw, so startup does
          // not continue from them.
          case SusanooConstants.CONNECT_ERROR_BAD_CLIENT_VERSION:
            Jalsato.Service.Susanoo.Rts.DestroyInstance();
            throw new Jalsato.Service.Susanoo.SusanooException(MasterText.GetText(MasterText.TEXT_ID.CLIENT_VERSION_ERROR_DOWNLOAD_THE_LATEST), false);
          case SusanooConstants.CONNECT_ERROR_INVALID_STATUS:
          case SusanooConstants.CONNECT_ERROR_INVALID_USER_ID:
          case SusanooConstants.CONNECT_ERROR_INVALID_SESSION:
          case SusanooConstants.CONNECT_ERROR_ALREADY_FINISHED:
            Jalsato.Service.Susanoo.Rts.DestroyInstance();
            throw new Jalsato.Service.Susanoo.SusanooException(MasterText.GetText(MasterText.TEXT_ID.GAME_DATA_ERROR_DETAIL), false);
          default:
            Jalsato.Service.Susanoo.Rts.DestroyInstance();
            throw new Jalsato.Service.Susanoo.SusanooException(MasterText.GetText(MasterText.TEXT_ID.GAME_DATA_ERROR_DETAIL), false);
        }
      }
    }

    /// <summary>
    /// Holds UInt64.MaxValue until GGLQueryXuid parses the real value.
    /// </summary>
    private ulong xuid = System.UInt64.MaxValue;

    bool showDefending = false;
    /// <summary>
    /// Set from realtimeSinceStartup when a retryable RTS error occurs, and read by both retry wait
    /// states.
    /// </summary>
    float waitStartTime;
    global::Jalsato.Ville.StateMachine mStateMachine;
    Jalsato.Service.Susanoo.Ui.AlertBattle alertBattle;
    Jalsato.Service.Susanoo.Ui.AlertWaiting alertWaiting;
    string uuid;
    Jalsato.Service.Susanoo.ServerAPI.DevInstall devInstall;
    Jalsato.Service.Susanoo.ServerAPI.DevXuid devXuid;

    bool gglKeywordFilterLoginDone = false;
    bool gglLoginDone = false;
    int gglLoginResultCode = 0;
    bool gglQueryXuidDone = false;

    bool masterLoadStarted = false;
    /// <summary>
    /// Set by the maintenance poll's callback and cleared by the states that enter or leave the
    /// dialog.
    /// </summary>
    bool maintenanceMessageChanged;
    string maintenanceMessage;
    /// <summary>
    /// Zero means no maintenance reply has been received yet, which makes StateMaintenance poll at
    /// once.
    /// </summary>
    float maintenanceLastPollingTime = 0;
    Jalsato.Service.Susanoo.ServerAPI.MetaAll metaAll;
    RtsConnect rtsConnect;

    bool assetDownloadDone = false;
    /// <summary>
    /// Written by the download completion callback before assetDownloadDone is set, and read only
    /// once that flag is true.
    /// </summary>
    ArchiveDownloader.STATUS result = ArchiveDownloader.STATUS.NO_ERROR;
    Dictionary<int, string> updateMasterCategories;

    /// <summary>
    /// Tracks the previous-battle alert separately from alertWaiting, which the maintenance dialog
    /// also uses.
    /// </summary>
    bool showPreviousBattleWindow = false;
  }
  
}
