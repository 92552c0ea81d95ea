/*
 * Funnels errors from Unity's log callback, unhandled AppDomain exceptions and wrapped actions
 * into one handler that writes to HockeyApp's disk log. On the first fatal error, the handler also
 * queues a dialog that restarts the app. Handlers on any thread only append delegates to
 * ForegroundAction under lockAction, and Update later runs and clears them. Init hooks the
 * callbacks, and Start clears the busy flag so a later error can show a dialog again. Log defers
 * trace output the same way, while LogError and LogWarning write straight to disk.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using Jalsato.Service.Susanoo;
using UnityEngine;

namespace Jalsato.Ville
{
    public class ErrorEngine
    {
        public delegate void ErrorHandlingDelegator(System.Object pData);
        public delegate void ExternalDebugLogHandler(string logString, string stackTrace, LogType type);

        /// <summary>
        /// Receives only LogType.Log entries; OnHandleLogCallback filters everything else out.
        /// </summary>
        private static ExternalDebugLogHandler externalDebugLogHandler;

        /// <summary>
        /// Set by the first HandleException and left true until Start runs. While it is true,
        /// further errors are only logged with a "BUSY:" prefix, so at most one error dialog is
        /// queued.
        /// </summary>
        private static bool isBusy = false;
        private static System.Object lockAction = new System.Object();
        /// <summary>
        /// A multicast delegate: several Log and error delegates can pile up between Update calls,
        /// then run in order and are cleared together.
        /// </summary>
        private static Action ForegroundAction = null;

        public static bool IsBusy { get { return isBusy; } }

        /**
         * 通常起動でのエラー検知を再開する
         */
        public static void Start()
        {
            // Start resets state but does not undo the handlers hooked in Init.
            externalDebugLogHandler = null;
            isBusy = false;
            ForegroundAction = null;
        }

        public static void Init()
        {
            HockeyApp.StartHockeyManager();
            // Unhandled AppDomain exceptions are only written to disk and never raise a dialog;
            // see OnHandleUnresolvedException.
            AppDomain.CurrentDomain.UnhandledException += OnHandleUnresolvedException;
            Application.RegisterLogCallback(OnHandleLogCallback);
        }

        public static void RegisterLogCallBack(ExternalDebugLogHandler logCallBack)
        {
            externalDebugLogHandler = logCallBack;
        }

        public static void UnRegisterLogCallBack()
        {
            externalDebugLogHandler = null;
        }

        public static IEnumerator SendLogs()
        {
            return HockeyApp.SendLogs();
        }

        public static void Update()
        {
            lock (lockAction)
            {
                if (ForegroundAction != null) {
                    // Runs while holding the same lock producers take, so other threads that queue
                    // work block until the queued delegates finish.
                    ForegroundAction();
                    ForegroundAction = null;
                }
            }
        }

        //
        // InvocationExceptionは除外して、報告
        //
        public static void Try(Action pAction)
        {
            try
            {
                try
                {
                    pAction();
                }
                catch (TargetInvocationException ex)
                {
                    // Code invoked through reflection wraps its exception, so the inner one is
                    // rethrown and the handler sees the real cause.
                    throw ex.InnerException;
                }
            }
            catch (Exception ex)
            {
                // Try never rethrows: every exception ends in HandleException and the caller
                // continues.
                HandleException(ex);
            }
        }        

        public static void OnHandleLogCallback(string logString, string stackTrace, LogType type)
        {
            // invoke any external callbacks that have been
            // attached to the debug logger
            if (externalDebugLogHandler != null && type == LogType.Log)
            {
                // The external handler sees the stack trace exactly as Unity passed it, before the
                // fallback below.
                externalDebugLogHandler(logString, stackTrace, type);
            }

            if (String.IsNullOrEmpty(stackTrace))
            {
                // The captured trace starts inside this callback, not at the code that logged.
                StackTrace st = new StackTrace(true);
                stackTrace = st.ToString();
            }

            switch (type)
            {
                case LogType.Assert:
                case LogType.Exception:
                    // Assert and Exception entries become fatal errors built from the message text
                    // only; Error and Warning are just written to disk; plain Log entries end
                    // here.
                    HandleException(new Exception(logString));
                    break;
                case LogType.Error:
                case LogType.Warning:
                    HockeyApp.WriteLogToDisk("UNHANDLED:" + logString, stackTrace);
                    break;
                default:
                    break;
            }
        }

        public static void OnHandleUnresolvedException(object sender, UnhandledExceptionEventArgs args)
        {
            // Exception objects that are not Exception instances are ignored.
            if (args == null 
                || args.ExceptionObject == null 
                || !(args.ExceptionObject is Exception))
                return;

            Exception ex = (Exception)args.ExceptionObject;

            // The disk entry records the exception's Source, not its Message.
            HockeyApp.WriteLogToDisk("UNRESOLVED:" + ex.Source, ex.StackTrace);
        }

        public static void Fatal(Exception e)
        {
            HandleException(e);
        }

        private static void HandleException(Exception e)
        {
            try
            {
                lock (lockAction)
                {
                    // A SusanooException supplies its own user message, log prefix and AutoClose
                    // flag. Any other exception shows a fixed master-text message.
                    SusanooException se = e as SusanooException;

                    // これ以上ノックアウト画面を展開しない
                    if (isBusy == true)
                    {
                        // For a SusanooException the entry reads Log + ":" + Message; for any
                        // other exception, just Message.
                        string log = se == null ? e.Message : se.Log + ":" + se.Message;
                        HockeyApp.WriteLogToDisk("BUSY: " + log, e.StackTrace);
                        return;
                    }

                    // Set before queuing, so a second error arriving before Update runs is logged
                    // as BUSY instead of queuing a second dialog.
                    isBusy = true;

                    // 例外が発生したスレッドとは別スレッドであるメインスレッドで実行
                    ForegroundAction += delegate
                    {
                        // Once startup assets are ready, the popup from Dialog is used; otherwise
                        // a plain Alert shows the raw exception message. Both restart the app on
                        // dismissal.
                        if (AnimalMain.Instance.StartupAssetsReady == true)
                        {
                            string message = se == null ? MasterText.GetText(180000000u) : se.Message;
                            Dialog(message, se == null ? false : se.AutoClose);
                        }
                        else
                        {
                            // 起動アニメがなく直接ダイアログを出すとき
                            bool autoReturn = false;
                            Alert.SharedInstance().Show(e.Message, autoReturn ? 2.5F : 0F, delegate {
                                AnimalMain.Instance.Restart();
                            });
                        }

                        // The disk log is written on the same thread that runs Update, right after
                        // the dialog is requested.
                        HockeyApp.WriteLogToDisk(se == null ? e.Message : se.Log + ":" + se.Message, e.StackTrace);
                    };
                }
            }
            // ひどい状態の可能性がありますが、リトライボタンは設置しません。
            catch (Exception ee)
            {
                // A failure inside the handler itself is only logged.
                HockeyApp.WriteLogToDisk("ANOTHER EXCEPTION: " + ee.Message, ee.StackTrace);
            }
        }

        private static void Dialog(string message, bool autoClose)
        {
            // Removes the splash object and any open popup, and re-enables interaction so the new
            // popup can be tapped.
            RemoveSplash();

            // AutoClose picks SHOW_END instead of SHOW_OK.
            LwfPopupWindow.Label label = autoClose ? LwfPopupWindow.Label.SHOW_END : LwfPopupWindow.Label.SHOW_OK;
            ViewEngine engine = ViewEngine.GetInstance();
            engine.HidePopup();
            engine.AllowInteraction();
            engine.ShowPopup(
                LwfPopupWindow.WindowType.L,
                LwfPopupWindow.BackgroundType.NORMAL,
                label,
                message,
                String.Empty,
                String.Empty,
                String.Empty,
                0, 0, 0, 0, 0, 0,
                null, null,
                delegate {
                    // Dismissing the popup restarts the app.
                    AnimalMain.Instance.Restart();
                }
            );
        }

        public static void Log(string format, params object[] args)
        {
            // メインスレッドで実行
            var message = makeMessage(format, args);

            // The message is formatted on the calling thread; SusanooDebugLog only receives it
            // when Update runs.
            lock (lockAction)
            {
                ForegroundAction += delegate
                {
                    SusanooDebugLog.Instance.LogTrace(message);
                };
            }
        }

        public static void LogError(string format, params object[] args)
        {
            var message = makeMessage(format, args);
            // Capturing with file info includes this method's own frame at the top of the trace.
            StackTrace st = new StackTrace(true);
            HockeyApp.WriteLogToDisk("ERROR:" + message, st.ToString());
        }

        public static void LogWarning(string format, params object[] args)
        {
            var message = makeMessage(format, args);
            StackTrace st = new StackTrace(true);
            HockeyApp.WriteLogToDisk("WARNING:" + message, st.ToString());
        }

        private static string getTime()
        {
            return DateTime.Now.ToString();
        }

        private static string makeMessage(string format, params object[] args)
        {
            // With no arguments, the format string is returned unformatted, so braces in plain
            // text are safe. For example, Log("{0}%", 5) produces "5%", but Log("a {b}") logs "a
            // {b}" as is.
            if (args.Length > 0)
                return string.Format(format, args);
            else
                return format;
        }

        private static void RemoveSplash()
        {
            // GameObject.Find only returns active objects; Destroy takes effect at the end of the
            // frame.
            GameObject splash = GameObject.Find("Splash");
            if (splash != null) {
                UnityEngine.Object.Destroy(splash);
            }
        }
    }
}
