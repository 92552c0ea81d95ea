/*
 * Builds JSON start-up documents for a battle engine and for a building mode, and provides a
 * MonoBehaviour that holds debug settings and on-screen aids. BattleUserData.ToJson makes a list
 * of placeholder users with a fixed set of stock and union entries. InitData.Battle and
 * InitData.Building wrap a caller's map JSON with a "conf" object whose log file sits under
 * Application.persistentDataPath, and Battle also adds one such user. SusanooHelper is looked up
 * by its GameObject name and forwards Pause to whatever ReplayEngine has been assigned. It also
 * labels a 44 by 44 grid in OnGUI and writes the init data plus a battle trace to a file.
 */
using Jalsato.Service.Eden;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace Jalsato.Service.Susanoo
{
    /// <summary>
    /// JsonMapper writes the public fields under their own names, so renaming a field changes the
    /// JSON key the engine receives.
    /// </summary>
    class BattleUserData
    {
        public class StockUnit
        {
            public int field_object_id;
            public int level;
            public int quantity;
            public StockUnit(int fieldObjectId, int level, int quantity)
            {
                field_object_id = fieldObjectId;
                this.level = level;
                this.quantity = quantity;
            }
        }

        public class UnionUnitInfo
        {
            public int field_object_id;
            public int level;
            public UnionUnitInfo(int fieldObjectId, int level)
            {
                field_object_id = fieldObjectId;
                this.level = level;
            }
        }

        public ulong user_id;
        public List<StockUnit> unit;
        public List<UnionUnitInfo> union;

        public BattleUserData(ulong userId)
        {
            user_id = userId;
            unit = new List<StockUnit>();
            union = new List<UnionUnitInfo>();
        }

        public static string ToJson(ulong userId, int numUsers)
        {
            var userDataList = new List<BattleUserData>();
            
            for (var i = 0; i < numUsers; ++i)
            {
                // User ids are multiples of userId: with userId 7 and numUsers 3 the users get 7,
                // 14 and 21. Both sides are cast to ulong before multiplying, and a numUsers of
                // zero or less yields an empty list.
                var userData = new BattleUserData((ulong)(i + 1) * (ulong)userId);
                userData.unit.Add(new StockUnit(500000, 1, 999));
                userData.unit.Add(new StockUnit(501000, 1, 999));
                userData.unit.Add(new StockUnit(502000, 1, 999));
                userData.unit.Add(new StockUnit(503000, 1, 999));
                userData.unit.Add(new StockUnit(504000, 1, 999));
                userData.unit.Add(new StockUnit(505000, 1, 999));
                userData.unit.Add(new StockUnit(506000, 1, 999));
                userData.unit.Add(new StockUnit(507000, 1, 999));
                userData.unit.Add(new StockUnit(605000, 1, 1));
                userData.unit.Add(new StockUnit(609000, 1, 1));
                userData.unit.Add(new StockUnit(604000, 1, 1));
                // The union list gets five identical entries, all with the same id and level 1.
                userData.union.Add(new UnionUnitInfo(500000, 1));
                userData.union.Add(new UnionUnitInfo(500000, 1));
                userData.union.Add(new UnionUnitInfo(500000, 1));
                userData.union.Add(new UnionUnitInfo(500000, 1));
                userData.union.Add(new UnionUnitInfo(500000, 1));
                userDataList.Add(userData);
            }

            // Serialized as a JSON array holding one object per user.
            return JsonMapper.ToJson(userDataList);
        }
    }

    class InitData
    {
        private const string battleLogFileName = "battle.log";
        private const string buildingLogFileName = "building.log";
        public InitData()
        {

        }

        public static string Battle(ulong userId, string map)
        {
            JsonData json = new JsonData();
            // map is parsed here so it nests as an object rather than a quoted string, which means
            // it must be valid JSON text.
            json["map"] = JsonMapper.ToObject(map);
            JsonData conf = new JsonData();
            conf["end_frame"] = 10800;
            conf["offense_cost_limit"] = 999;
            conf["log_file"] = GetLogPath() + battleLogFileName;
            json["conf"] = conf;

            // With one user the only id is (0 + 1) * userId, so the user entry carries the
            // caller's id unchanged.
            var userData = BattleUserData.ToJson(userId, 1);
            // Parsed back so "user" holds the array itself instead of its JSON text.
            json["user"] = JsonMapper.ToObject(userData);
            return json.ToJson();
        }

        public static string Building(string map)
        {
            JsonData json = new JsonData();
            json["map"] = JsonMapper.ToObject(map);
            JsonData conf = new JsonData();
            conf["log_file"] = GetLogPath() + buildingLogFileName;
            // Building mode gets no end frame, cost limit or user data, only the map, the log path
            // and this mode value.
            conf["mode"] = "building";
            json["conf"] = conf;
            return json.ToJson();
        }

        private static string GetLogPath()
        {
            // The trailing separator lets callers append a bare file name.
            return Application.persistentDataPath + Path.DirectorySeparatorChar;
        }
    }

    public class SusanooHelper : MonoBehaviour
    {
        public const string GameObjectName = "SusanooHelper";

        public bool OverridePlayerId { get; set; }
        public int PlayerId { get; set; }

        public bool DisplayGrid { get; set; }

        public bool DebugMode { get; set; }

        public string Server { get; set; }

        public bool EnableRTS { get; set; }

        public int BattleSpeed { get; set; }

        public bool OverrideReplayData { get; set; }

        private string replayData;

        public string ReplayData
        {
            // The stored value is kept while OverrideReplayData is false; readers simply see an
            // empty string until it is switched on.
            get { return OverrideReplayData ? replayData : string.Empty; }
            set { replayData = value; }
        }

        public void CheatTutorial()
        {
            if (AnimalMain.Instance.UserData != null)
            {
                AnimalMain.Instance.UserData.Tutorial.CheatTutorial();
            }
        }

        public ReplayEngine replayEngine { get; set; }

        public bool Pause
        {
            get
            {
                // Without an assigned engine, Pause reads false and setting it does nothing.
                if (replayEngine == null) return false;
                return replayEngine.Pause;
            }
            set
            {
                if (replayEngine != null)
                {
                    replayEngine.Pause = value;
                }
            }
        }

        public static SusanooHelper GetInstance()
        {
            // Returns null when no active GameObject has that name.
            var obj = GameObject.Find(GameObjectName);
            if (obj != null)
            {
                return obj.GetComponent<SusanooHelper>();
            }
            return null;
        }

        void OnGUI()
        {
            if (DisplayGrid)
            {
                // The font shrinks as the camera zooms out: orthographicSize 5 gives 24 / 5 = 4.8,
                // rounded up to 5. Camera.main must exist here.
                var fontSize = Mathf.CeilToInt(24f / Camera.main.orthographicSize);
                var style = new GUIStyle();
                style.fontSize = fontSize;
                style.fontStyle = FontStyle.Bold;
                style.alignment = TextAnchor.MiddleCenter;
                for (var y = 0; y < 44; y++)
                {
                    for (var x = 0; x < 44; x++)
                    {
                        var worldPos = new GridPosition(x, y).ToPosition();
                        // The cell's world position is raised by a fixed y offset before it is
                        // projected to the screen.
                        var screenPos = Camera.main.WorldToScreenPoint(new Vector3(worldPos.x, worldPos.y + 0.1419697f, 0));
                        // Screen coordinates start at the bottom left and GUI coordinates at the
                        // top left, so y is flipped against Screen.height.
                        var guiPos = GUIUtility.ScreenToGUIPoint(new Vector2(screenPos.x, Screen.height - screenPos.y));
                        // A 100 by 20 rect centred on the point holds the "x,y" label.
                        GUI.Label(new Rect(guiPos.x - 50, guiPos.y - 10, 100, 20), x + "," + y, style);
                    }
                }
            }
        }

        public void SaveBattleInit(string init, string message)
        {
            // message must be JSON with a "trace" member, and only that member is kept.
            var battle = JsonMapper.ToObject(message);
            var trace = battle["trace"];
            // The file is assembled by joining strings, so init must already be JSON text for the
            // result to parse.
            var json = "{\"init_data\":" + init + ",\"trace\":" + trace.ToJson() + "}";
            var path = Application.persistentDataPath + "/battle.log";
            // Opening a StreamWriter on a path replaces any existing file, and the using block
            // flushes and closes it.
            using(var writer = new StreamWriter(path))
            {
                writer.Write(json);
            }
        }
    }
}
