// Stand-in for the Unity player: sets the data folders, starts the server stand-in, loads the scene and runs its frames.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// What the Unity player did for the game: the scene's objects (AnimalMain, LWFCamera, Splash),
    /// the frame loop and the per-frame drivers the scene called. Used by Program and by the tests.
    /// </summary>
    public class Host
    {
        /// <summary>The API root the code names (MetaAll, MasterMaintenance, DevInstall, DevXuid).</summary>
        public const string FixedApiRoot = "https://game-api.example/";

        public GameServer.Server Server { get; private set; }
        public string ServerUrl { get; private set; }

        public Host(string persistentDataPath, string serverUrl)
        {
            // Mono can deadlock when two threads run Regex's class initialisation at once (the archive
            // worker and the main thread at the first archive load); the player runs it first.
            new Regex("^(.*):(\\d+)(\\.[a-z]+)$", RegexOptions.IgnoreCase).Match(string.Empty);
            string assets = FindAssets();
            Directory.CreateDirectory(persistentDataPath);
            UnityEngine.Host.Player.PersistentDataPath = persistentDataPath;
            UnityEngine.Host.Player.StreamingAssetsPath = Path.Combine(assets, "StreamingAssets");
            UnityEngine.Host.Player.ResourcesPath = Path.Combine(assets, "Resources");
            if (serverUrl == null)
            {
                this.Server = new GameServer.Server();
                this.Server.Start(0);
                serverUrl = this.Server.Url;
            }
            this.ServerUrl = serverUrl.TrimEnd('/') + "/";
            Redirect.Target = this.ServerUrl;
            WebRequest.RegisterPrefix(FixedApiRoot, Redirect.Instance);
            Sdk.JavaStandIns.RegisterAll();
            UnityEngine.Host.Player.SceneLoader = LoadScene;
            // The player's first frame loads the scene; after frames have run (tests) it loads now.
            if (Time.frameCount > 0)
            {
                LoadScene();
            }
            // Frames run in real time, as on the device, so the server's replies arrive within the
            // game's own time limits.
            UnityEngine.Host.Player.Paced = true;
        }

        public void RunFrames(int frames)
        {
            UnityEngine.Host.Player.RunFrames(frames);
        }

        public void Stop()
        {
            if (this.Server != null)
            {
                this.Server.Stop();
            }
        }

        /// <summary>The scene: the camera the UI draws with, the splash and the game's root driver.</summary>
        static void LoadScene()
        {
            GameObject camera = new GameObject("LWFCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<LWFCamera>();
            new GameObject("Splash").AddComponent<Splash>();
            new GameObject("AnimalMain").AddComponent<AnimalMain>();
            new GameObject("SceneDrivers").AddComponent<SceneDrivers>();
        }

        /// <summary>The folder 002_JalsatoServiceSusanoo/Assets, found above the program's own folder.</summary>
        static string FindAssets()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            for (; dir != null; dir = dir.Parent)
            {
                string assets = Path.Combine(dir.FullName, "002_JalsatoServiceSusanoo", "Assets");
                if (Directory.Exists(assets))
                {
                    return assets;
                }
            }
            throw new DirectoryNotFoundException("002_JalsatoServiceSusanoo/Assets");
        }

        /// <summary>Sends requests for the fixed API root to the server in use (a setting, the code's URL stays).</summary>
        class Redirect : IWebRequestCreate
        {
            public static readonly Redirect Instance = new Redirect();
            public static string Target;

            public WebRequest Create(Uri uri)
            {
                return WebRequest.Create(Target + uri.PathAndQuery.TrimStart('/'));
            }
        }
    }

    /// <summary>
    /// The per-frame drivers the scene called after AnimalMain.Update: the UI input and LWF driver
    /// (Interaction, started again after each restart) and the game timers.
    /// </summary>
    public class SceneDrivers : MonoBehaviour
    {
        Jalsato.Service.Eden.Interaction started;

        void LateUpdate()
        {
            if (AnimalMain.Instance == null)
            {
                return;
            }
            Jalsato.Service.Eden.Interaction interaction = Jalsato.Service.Eden.Interaction.Instance;
            if (interaction != this.started)
            {
                this.started = interaction;
                interaction.Start();
            }
            interaction.Update();
            TimeLibrary.GetInstance().Step();
        }
    }
}
