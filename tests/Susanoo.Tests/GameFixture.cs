using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville.LitJson;
using Xunit;
using Xunit.Abstractions;

namespace Susanoo.Tests
{
    // Masters and the starter player from the server stand-in's data files, through the program's loaders.
    public class GameFixture : IDisposable
    {
        public static readonly string DataDir = FindData();

        static readonly List<UnityEngine.GameObject> created = new List<UnityEngine.GameObject>();
        readonly string playerPath = UnityEngine.Host.Player.PersistentDataPath;
        readonly string filePath = Jalsato.Ville.FileUtility.persistentDataPath;
        readonly bool paced = UnityEngine.Host.Player.Paced;
        readonly AnimalMain main = AnimalMain.Instance;

        public GameFixture()
        {
            UnityEngine.Host.Player.PersistentDataPath = Path.Combine(Path.GetTempPath(), "susanoo-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            DeleteData();
            Jalsato.Ville.FileUtility.persistentDataPath = UnityEngine.Host.Player.PersistentDataPath;
            UnityEngine.Host.Player.Paced = false;
            Directory.CreateDirectory(UnityEngine.Host.Player.PersistentDataPath);
            Sdk.JavaStandIns.RegisterAll();
            LoadMasters();
        }

        // Puts back what it changed in the process the whole-game tests (Game.cs) share.
        public void Dispose()
        {
            foreach (var go in created)
            {
                UnityEngine.Object.Destroy(go);
            }
            created.Clear();
            AnimalMain.Instance = main;
            SusanooCommunicationEngine.DestroyInstance();
            UnityEngine.Host.Player.RunFrame();
            DeleteData();
            UnityEngine.Host.Player.PersistentDataPath = playerPath;
            Jalsato.Ville.FileUtility.persistentDataPath = filePath;
            UnityEngine.Host.Player.Paced = paced;
        }

        static void DeleteData()
        {
            try
            {
                Directory.Delete(UnityEngine.Host.Player.PersistentDataPath, true);
            }
            catch (IOException)
            {
            }
        }

        // The server's master tables, optionally edited (table name, row id, column, value), saved and loaded as at start-up.
        public static void LoadMasters(params object[] edits)
        {
            JsonData fields = JsonMapper.ToObject(File.ReadAllText(Path.Combine(DataDir, "master_2.json")));
            JsonData shop = JsonMapper.ToObject(File.ReadAllText(Path.Combine(DataDir, "master_3.json")));
            for (int i = 0; i < edits.Length; i += 4)
            {
                JsonData table = fields[(string)edits[i]] ?? shop[(string)edits[i]];
                JsonData row = null;
                for (int r = 0; r < table.Count; r++)
                {
                    if ((long)table[r]["id"] == Convert.ToInt64(edits[i + 1]))
                    {
                        row = table[r];
                    }
                }
                if (row == null)
                {
                    row = JsonMapper.ToObject("{}");
                    row["id"] = Convert.ToInt64(edits[i + 1]);
                    table.Add(row);
                }
                string text = edits[i + 3] as string;
                row[(string)edits[i + 2]] = text != null ? (JsonData)text : Convert.ToInt64(edits[i + 3]);
            }
            MasterLoader.Save(2, fields.ToJson(), "1");
            MasterLoader.Save(3, shop.ToJson(), "1");
            MasterLoader.LoadAll();
        }

        public const long Now = 1700000000;

        // The starter player with the conf the server adds (Rest.cs), edited by the test.
        public static string PlayerJson(Action<JsonData> edit = null)
        {
            JsonData json = JsonMapper.ToObject(File.ReadAllText(Path.Combine(DataDir, "player.json")));
            json["conf"]["mode"] = "building";
            json["conf"]["last_login_time"] = Now;
            json["conf"]["server_time"] = Now;
            if (edit != null)
            {
                edit(json);
            }
            return json.ToJson();
        }

        public static Data NewData(Action<JsonData> edit = null)
        {
            return Data.Load(PlayerJson(edit));
        }

        // The home field as Building.InitPlayerField makes it: Data.Load, then the building engine on the same json.
        public static Data NewField(Action<JsonData> edit = null)
        {
            string json = PlayerJson(edit);
            Data data = Data.Load(json);
            Main(data);
            data.SetBuildingEngine(new BuildingEngine(json, false));
            return data;
        }

        // The map object with that field_layout_id in the player json.
        public static JsonData Object(JsonData json, int layoutId)
        {
            JsonData objects = json["map"]["objects"];
            for (int i = 0; i < objects.Count; i++)
            {
                if ((int)objects[i]["field_layout_id"] == layoutId)
                {
                    return objects[i];
                }
            }
            JsonData added = JsonMapper.ToObject(objects[0].ToJson());
            added["field_layout_id"] = layoutId;
            added["x"] = 2 + 4 * (layoutId % 10);
            added["y"] = 2 + 4 * (layoutId / 10);
            objects.Add(added);
            return added;
        }

        // AnimalMain as the program reads it (Instance, UserData, APIRoot), on an inactive object so its start-up does not run.
        public static AnimalMain Main(Data data)
        {
            var go = new UnityEngine.GameObject("AnimalMain");
            go.SetActive(false);
            created.Add(go);
            AnimalMain.Instance = go.AddComponent<AnimalMain>();
            AnimalMain.Instance.UserData = data;
            return AnimalMain.Instance;
        }

        // Runs frames until done (background threads and sockets answer in wall-clock time), at most 20 s.
        public static void RunUntil(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 20)
            {
                UnityEngine.Host.Player.RunFrame();
                System.Threading.Thread.Sleep(2);
            }
            Assert.True(done());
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

    // Tests that edit master rows put the server's tables back afterwards.
    public abstract class EditedMasters : IDisposable
    {
        protected EditedMasters(params object[] edits)
        {
            GameFixture.LoadMasters(edits);
        }

        public virtual void Dispose()
        {
            GameFixture.LoadMasters();
        }
    }

    // The rule tests share one process with the game that Game.cs starts once; they run before the tests
    // that play it (collections "Play NN").
    [CollectionDefinition("Rules")]
    public class RulesCollection : ICollectionFixture<GameFixture>
    {
    }
}
