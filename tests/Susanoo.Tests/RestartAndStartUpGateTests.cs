/*
 * Drives the whole game through restarts and checks which start-up states it passes on the way
 * back home. Each test sets up a condition (a server line, a cleared PlayerPrefs key, a damaged
 * file, an authorization failure), restarts, and waits for the state-machine lines the program
 * logs. Lines records a position in the log, and Has looks only at lines printed after it, so most
 * tests take a fresh mark just before the step they check. BackHome ends every test by walking the
 * title screen back to Home, so the next test starts at home again.
 */
using System;
using System.IO;
using System.Linq;
using LWF.Host;
using UnityEngine;
using Xunit;

namespace Susanoo.Tests
{
    // Error dialog and restart, first-run rules, start-up gates, master and asset update.
    // Each test restarts the game and brings it back to the home screen.
    [Collection("Play 90")]
    public class RestartAndStartUpGateTests
    {
        /// <summary>
        /// The log line of the building state machine's wait state, taken as the sign that the home
        /// screen is running again.
        /// </summary>
        const string Home = "[StateMachine:Building] StateWait";

        [Fact]
        public void AnErrorShowsAPopupWhoseEndRestartsTheGameToTheTitle()
        {
            Game game = AtHome();
            Lines log = Lines.Mark();
            // Back from the background, player/update/all finds the server in maintenance.
            game.Line("server maintenance Back at noon");
            UnityEngine.Host.Player.Pause(true);
            UnityEngine.Host.Player.Pause(false);
            // ShowEnd and then Done are fired in the order the popup raises them; maintenance is
            // switched off between them, so the start that follows can get past the server check.
            game.Fire("PopupWindow", "ShowEnd");
            game.Line("server maintenance off");
            game.Fire("PopupWindow", "Done");
            game.Until(() => log.Has("[StateMachine:Main] StateAppInit"), 300);
            // The maintenance seen before the restart is checked first; its end restarts once more.
            BackHome(game, log);
            Assert.True(log.Has("[StateMachine:Initialize] StateMaintenance"));
            Assert.False(log.Has("[StateMachine:Main] StateStartAgreementDialog"));
        }

        // An error while the start-up assets install shows the IMGUI alert; its OK restarts the game.
        [Fact]
        public void AnErrorBeforeTheUiIsReadyShowsAnAlertWhoseOkRestarts()
        {
            Game game = AtHome();
            // An empty ApplicationVersion makes the restart install the first-priority assets,
            // which opens the window in which the exception below is raised.
            PlayerPrefs.SetString("ApplicationVersion", "");
            Lines log = Restart();
            game.Until(() => log.Has("[StateMachine:Main] StateInstallFirstPrioriryAssets"), 300);
            // Logging an exception while the install runs raises the alert, whose text is the
            // exception's type followed by its message.
            Debug.LogException(new InvalidOperationException("Broken"));
            game.Until(() => UnityEngine.Host.Player.Gui.Any(g => g.Owner == "Alert" && g.Text == "System.InvalidOperationException: Broken"), 30);
            // A fresh mark, so the StateStart awaited below is the one caused by the OK and not
            // one from the restart just made.
            log = Lines.Mark();
            UnityPlayer.Commands.Run(game.Host, new[] { "gui", "OK" });
            // The alert is hidden as soon as the OK command runs, before any further frame.
            Assert.False(Alert.SharedInstance().visible);
            game.Until(() => log.Has("[StateMachine:Main] StateStart"), 30);
            BackHome(game, log);
        }

        [Fact]
        public void TenMinutesWithoutATouchAtHomeEndInTheErrorPopupAndARestart()
        {
            Game game = AtHome();
            // One frame with Fire1 held counts as a touch, so the idle count starts from here.
            UnityEngine.Host.Player.SetButton("Fire1", true);
            game.Frames(1);
            UnityEngine.Host.Player.SetButton("Fire1", false);
            Lines log = Lines.Mark();
            int frames = 0;
            // At one second per frame, the frame count equals seconds of game time, so 600 to 700
            // frames means the timeout came between 600 and 700 s.
            UnityEngine.Host.Player.FrameTime = 1f;
            try
            {
                // ++frames > 0 is always true; it is there only to count each time the condition
                // is checked.
                Assert.True(Unpaced(() => ++frames > 0 && LwfHost.Events("PopupWindow").Contains("OkPress"), 700));
            }
            finally
            {
                // The finally puts the usual 0.033 s frame back even when the assert fails, so
                // later tests do not run at one second a frame.
                UnityEngine.Host.Player.FrameTime = 0.033f;
            }
            Assert.InRange(frames, 600, 700);
            game.Fire("PopupWindow", "OkPress");
            game.Fire("PopupWindow", "Done");
            BackHome(game, log);
        }

        /// <summary>The game at home, with the player pointed at the game's data again (other tests may move it).</summary>
        static Game AtHome()
        {
            Game game = Game.AtHome();
            UnityEngine.Host.Player.PersistentDataPath = Jalsato.Ville.FileUtility.persistentDataPath;
            return game;
        }

        static void BackHome(Game game, Lines log)
        {
            // Waits up to 900 frames for the initialize state machine to finish, then 30 frames
            // before pressing the title's button; the start event then leads back to Home.
            game.Until(() => log.Has("[StateMachine:Initialize] StateDone"), 900);
            game.Frames(30);
            game.Press("title", "_root.btn");
            game.Fire("title", "gameStartTitle");
            game.Until(() => log.Has(Home), 900);
        }

        static Lines Restart()
        {
            // The mark is taken before Restart, so lines the restart prints straight away are
            // counted.
            Lines log = Lines.Mark();
            AnimalMain.Instance.Restart();
            return log;
        }

        /// <summary>Runs frames without waiting for the wall clock, for the game's minute-long timers.</summary>
        static bool Unpaced(Func<bool> condition, int maxFrames)
        {
            // The finally restores pacing even when RunUntil throws, so one failing test does not
            // leave the player unpaced for the others.
            UnityEngine.Host.Player.Paced = false;
            try
            {
                return UnityEngine.Host.Player.RunUntil(condition, maxFrames);
            }
            finally
            {
                UnityEngine.Host.Player.Paced = true;
            }
        }

        static string Label(string lwf, string movie)
        {
            // Returns the value of the first label of that LWF whose key ends with the movie name.
            return LwfHost.Labels(lwf).FirstOrDefault(l => l.Key.EndsWith(movie)).Value;
        }

        [Fact]
        public void AnInterruptedInstallIsRedoneAtTheNextStart()
        {
            Game game = AtHome();
            // Clearing ApplicationVersion and deleting one installed archive leave the state of an
            // install that stopped partway.
            string archive = ArchiveLoader.SharedInstance().GetFullPath("Susanoo/ui/alertBattle.arc");
            PlayerPrefs.SetString("ApplicationVersion", "");
            File.Delete(archive);
            Lines log = Restart();
            BackHome(game, log);
            Assert.True(log.Has("[StateMachine:Main] StateInstallFirstPrioriryAssets"));
            Assert.True(File.Exists(archive));
            // The install ends by storing the application version again.
            Assert.Equal("1.1.2080", PlayerPrefs.GetString("ApplicationVersion"));
        }

        [Fact]
        public void OnlyStartAgreesToTheTerms()
        {
            Game game = AtHome();
            // Zero clears the stored agreement, so the restart shows the first-run terms dialog.
            PlayerPrefs.SetInt("AgreementPassed", 0);
            Lines log = Restart();
            game.Tap("firstAgreementDialog", "btnAgreementFirstAgreementDialog");
            // The agreement button only opens an information page, which is waited for here; the
            // stored flag stays 0 until Start is tapped.
            game.Until(() => LwfHost.Names().Any(n => n.Contains("Information")), 300);
            Assert.Equal(0, PlayerPrefs.GetInt("AgreementPassed"));
            game.Tap("firstAgreementDialog", "btnStartFirstAgreementDialog");
            Assert.Equal(1, PlayerPrefs.GetInt("AgreementPassed"));
            BackHome(game, log);
        }

        [Fact]
        public void MaintenanceWaitsPollingEveryMinuteAndItsEndRestarts()
        {
            Game game = AtHome();
            game.Line("server maintenance Back at noon");
            Lines log = Restart();
            // Waits up to 600 frames for the dialog state; the 10 frames after it let the alert
            // draw before its header is read.
            game.Until(() => log.Has("[StateMachine:Initialize] StateShowMaintenanceDialog"), 600);
            game.Frames(10);
            Assert.True(LwfHost.Shown("alertWaiting"));
            Assert.Equal("maintenance", Label("alertWaiting", "header"));
            // A changed message reaches the dialog with the next poll, a minute later.
            log = Lines.Mark();
            game.Line("server maintenance Back at one");
            // At 0.033 s a frame, 900 frames are about 30 s, short of the minute between polls, so
            // the dialog state must not come again yet; the 1500 frames after that pass the
            // minute.
            Assert.False(Unpaced(() => log.Has("[StateMachine:Initialize] StateShowMaintenanceDialog"), 900));
            Assert.True(Unpaced(() => log.Has("[StateMachine:Initialize] StateShowMaintenanceDialog"), 1500));
            log = Lines.Mark();
            game.Line("server maintenance off");
            // Once maintenance is off, the next poll ends the wait by restarting the app from
            // StateAppInit.
            Assert.True(Unpaced(() => log.Has("[StateMachine:Main] StateAppInit"), 2100));
            BackHome(game, log);
        }

        [Fact]
        public void AClientTheServerNoLongerAcceptsWaitsOnTheUpdateScreen()
        {
            Game game = AtHome();
            game.Line("server refuse on");
            Lines log = Restart();
            // The link button on the update screen opens the server's install address, which is
            // checked among the URLs the player opened.
            game.Tap("alertWaiting", "btnLinkAndroid");
            Assert.Equal("update", Label("alertWaiting", "header"));
            Assert.Contains(game.Host.Server.Url + "install", UnityEngine.Host.Player.OpenedUrls);
            // After 100 frames the real-time connect state has still not been logged, which shows
            // start-up is held on the update screen.
            game.Frames(100);
            Assert.False(log.Has("[StateMachine:Initialize] StateRtsConnect"));
            // With refusal off, a new restart is needed to leave the update screen.
            game.Line("server refuse off");
            log = Restart();
            BackHome(game, log);
        }

        [Fact]
        public void APreviousBattleStillRunningIsWaitedForAndRetried()
        {
            Game game = AtHome();
            // The real-time server answers the connect with the previous-battle code until
            // rtserror is switched off.
            game.Line("server rtserror " + Jalsato.Service.Susanoo.SusanooConstants.CONNECT_ERROR_PREVIOUS_BATTLE);
            Lines log = Restart();
            game.Until(() => log.Has("[StateMachine:Initialize] StateWaitPreviousBattle"), 600);
            game.Frames(10);
            Assert.Equal("battle", Label("alertWaiting", "header"));
            game.Line("server rtserror off");
            // Once the code is cleared, the retry passes the connect and reaches the meta check.
            Assert.True(Unpaced(() => log.Has("[StateMachine:Initialize] StateCheckMeta"), 600));
            BackHome(game, log);
            Assert.False(LwfHost.Shown("alertWaiting"));
        }

        [Fact]
        public void AnOutdatedClientVersionOnTheRealTimeServerIsFatal()
        {
            Game game = AtHome();
            game.Line("server rtserror " + Jalsato.Service.Susanoo.SusanooConstants.CONNECT_ERROR_BAD_CLIENT_VERSION);
            Lines log = Restart();
            // The outdated-version code ends in the error popup rather than a wait; the code is
            // cleared before Done, so the restart that follows the popup can connect.
            game.Fire("PopupWindow", "OkPress");
            game.Line("server rtserror off");
            game.Fire("PopupWindow", "Done");
            Assert.False(log.Has("[StateMachine:Initialize] StateCheckMeta"));
            log = Lines.Mark();
            BackHome(game, log);
        }

        [Fact]
        public void AuthorizeFailure14ShowsTheIdAndRestarts()
        {
            Game game = AtHome();
            // Authorization failure code 14 is set on the payment plugin before the restart; it is
            // cleared after the first OK, so the restart the error leads to can log in.
            Sdk.Java.UnityPluginPayment.SetAuthorizeFailure("14");
            Lines log = Restart();
            game.Fire("PopupWindow", "OkPress");
            Sdk.Java.UnityPluginPayment.SetAuthorizeFailure(null);
            game.Fire("PopupWindow", "Done");
            // OK raises the login error, which ends in the error popup and a restart.
            game.Fire("PopupWindow", "Done");
            Assert.False(log.Has("[StateMachine:Initialize] StateGGLQueryXuid"));
            log = Lines.Mark();
            BackHome(game, log);
        }

        [Fact]
        public void AuthorizeFailure10006IsMaintenance()
        {
            Game game = AtHome();
            // Code 10006 leads to the maintenance state rather than to an error popup; clearing it
            // lets the game come back home.
            Sdk.Java.UnityPluginPayment.SetAuthorizeFailure("10006");
            Lines log = Restart();
            game.Until(() => log.Has("[StateMachine:Initialize] StateMaintenance"), 600);
            Sdk.Java.UnityPluginPayment.SetAuthorizeFailure(null);
            log = Lines.Mark();
            BackHome(game, log);
        }

        [Fact]
        public void AnOutdatedMasterIsReloaded()
        {
            Game game = AtHome();
            // Storing master 3 with the version old makes the local copy differ from the server's,
            // so start-up requests that master again.
            Jalsato.Service.Susanoo.MasterLoader.Save(3, "{}", "old");
            Lines log = Restart();
            BackHome(game, log);
            Assert.True(log.Has("[StateMachine:Initialize] StateRequestMaster"));
            Assert.Equal(game.Host.Server.State.MasterVersion(3), Jalsato.Service.Susanoo.MasterLoader.GetVersion(3));
        }

        [Fact]
        public void AssetsDownloadAgainOnlyWhereTheStoredHashDiffers()
        {
            Game game = AtHome();
            string kept = ArchiveLoader.SharedInstance().GetFullPath("Susanoo/ui/shop.arc");
            string stale = ArchiveLoader.SharedInstance().GetFullPath("Susanoo/ui/optionMain.arc");
            // The .meta file next to an archive holds its hash; it is kept here to compare after
            // the download.
            string hash = File.ReadAllText(stale + ".meta");
            DateTime keptWritten = File.GetLastWriteTimeUtc(kept);
            // A wrong hash and an empty archive for optionMain, together with a blank
            // AssetVersion, make start-up check the assets again; shop.arc keeps its matching
            // hash.
            File.WriteAllText(stale + ".meta", "stale");
            File.WriteAllBytes(stale, new byte[0]);
            PlayerPrefs.SetString("AssetVersion", "");
            Lines log = Restart();
            BackHome(game, log);
            Assert.True(log.Has("[StateMachine:Initialize] StateStartAssetDownload"));
            Assert.False(log.Has("[StateMachine:Initialize] StateRequestMaster"));
            Assert.Equal(hash, File.ReadAllText(stale + ".meta"));
            Assert.NotEmpty(File.ReadAllBytes(stale));
            // The unchanged write time shows that shop.arc, whose hash matched, was not written
            // again.
            Assert.Equal(keptWritten, File.GetLastWriteTimeUtc(kept));
            Assert.NotEqual("", PlayerPrefs.GetString("AssetVersion"));
        }

        [Fact]
        public void AFailedAssetDownloadRestarts()
        {
            Game game = AtHome();
            string blocked = ArchiveLoader.SharedInstance().GetFullPath("Susanoo/ui/optionMain.arc");
            // A directory in the archive's place makes writing the downloaded file fail.
            File.Delete(blocked);
            Directory.CreateDirectory(blocked);
            PlayerPrefs.SetString("AssetVersion", "");
            Lines log = Restart();
            game.Until(() => log.Has("[StateMachine:Initialize] StateWaitAssetDownload"), 1200);
            log = Lines.Mark();
            game.Until(() => log.Has("[StateMachine:Main] StateStart"), 600);
            // AssetVersion stays blank after the failure, so the next start checks the assets
            // again.
            Assert.Equal("", PlayerPrefs.GetString("AssetVersion"));
            // With the directory gone, the start that follows the failure downloads the archive,
            // which the final File.Exists confirms.
            Directory.Delete(blocked);
            BackHome(game, log);
            Assert.True(File.Exists(blocked));
        }

        /// <summary>Lines the program prints from the moment of Mark on.</summary>
        sealed class Lines
        {
            readonly Game game;
            readonly int mark;

            Lines(Game game)
            {
                this.game = game;
                // The mark is the log position when this Lines is made; Has searches only the
                // lines logged after it.
                mark = game.LogMark();
            }

            public static Lines Mark()
            {
                // The mark is taken in Game.Current, the game these tests drive.
                return new Lines(Game.Current);
            }

            public bool Has(string line)
            {
                return game.LoggedSince(mark, line);
            }
        }
    }
}
