using System;
using System.IO;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville.LitJson;
using Xunit;

namespace Susanoo.Tests
{
    // Masters and the starter player from the server stand-in's data files, through the program's loaders.
    public class GameFixture
    {
        public static readonly string DataDir = FindData();

        public GameFixture()
        {
            UnityEngine.Host.Player.PersistentDataPath = Path.Combine(Path.GetTempPath(), "susanoo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(UnityEngine.Host.Player.PersistentDataPath);
            Sdk.JavaStandIns.RegisterAll();
            LoadMasters();
        }

        public static void LoadMasters()
        {
            MasterLoader.Save(2, File.ReadAllText(Path.Combine(DataDir, "master_2.json")), "1");
            MasterLoader.Save(3, File.ReadAllText(Path.Combine(DataDir, "master_3.json")), "1");
            MasterLoader.LoadAll();
        }

        public const long Now = 1700000000;

        // The starter player with the conf the server adds (Rest.cs), edited by the test before Data.Load.
        public static Data NewData(Action<JsonData> edit = null)
        {
            JsonData json = JsonMapper.ToObject(File.ReadAllText(Path.Combine(DataDir, "player.json")));
            json["conf"]["mode"] = "building";
            json["conf"]["last_login_time"] = Now;
            json["conf"]["server_time"] = Now;
            if (edit != null)
            {
                edit(json);
            }
            return Data.Load(json.ToJson());
        }

        static string FindData()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "stubs", "GameServer", "Data");
                if (Directory.Exists(path))
                {
                    return path;
                }
            }
            throw new DirectoryNotFoundException("stubs/GameServer/Data");
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
