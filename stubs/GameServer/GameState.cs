// Stands in for the game server's storage: master tables and players, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Reads the data folder: master_2.json and master_3.json (tables of master categories 2
	/// and 3), assets.txt (one archive path a line, the rows of master_asset, category 4, with
	/// the CDN's mesh archives and the icons of the master's field objects and leagues),
	/// player.json (the signed-in player; new_player.json for a new one), players/*.json (other
	/// players to visit and fight), union_chat.json (union chat records), campaigns.json (serial
	/// codes and the invitation reward) and MapEngine/ (the client's mesh tables, for the CDN).
	/// Commands change the players here; nothing is written back to the files.
	/// </summary>
	public class GameState
	{
		public readonly object Lock = new object();
		readonly Dictionary<int, string> masters = new Dictionary<int, string>();
		readonly Dictionary<int, string> versions = new Dictionary<int, string>();
		readonly string directory;

		public GameState(string directory)
		{
			this.directory = directory;
			SessionToken = Guid.NewGuid().ToString("N");
			masters[2] = File.ReadAllText(Path.Combine(directory, "master_2.json"));
			masters[3] = File.ReadAllText(Path.Combine(directory, "master_3.json"));
			List<string> names = Names(2, "master_field_object");
			Cdn = new Cdn(directory, names);
			List<string> assets = new List<string>(File.ReadAllLines(Path.Combine(directory, "assets.txt")));
			assets.AddRange(Cdn.MeshArchives);
			assets.AddRange(Icons(names, FieldObjectIcons));
			assets.AddRange(Icons(Names(3, "master_personal_league"), LeagueIcons));
			assets.AddRange(Icons(Names(3, "master_union_league"), UnionLeagueIcons));
			masters[4] = AssetMaster(Cdn, assets);
			foreach (KeyValuePair<int, string> master in masters) {
				versions[master.Key] = Hash(Encoding.UTF8.GetBytes(master.Value)).Substring(0, 8);
			}
			Player = JsonMapper.ToObject(File.ReadAllText(Path.Combine(directory, "player.json")));
			Others = new List<JsonData>();
			foreach (string file in Directory.GetFiles(Path.Combine(directory, "players"), "*.json")) {
				Others.Add(JsonMapper.ToObject(File.ReadAllText(file)));
			}
			JsonData chat = JsonMapper.ToObject(File.ReadAllText(Path.Combine(directory, "union_chat.json")));
			for (int i = 0; i < chat.Count; i++) {
				UnionChat.Add(chat[i]);
			}
			Campaigns = JsonMapper.ToObject(File.ReadAllText(Path.Combine(directory, "campaigns.json")));
			LastLoginTime = Now - 3600;
			NextId = 1000;
		}

		public string SessionToken { get; private set; }
		public Cdn Cdn { get; private set; }
		/// <summary>The signed-in player: the player/field/all reply without status and times.</summary>
		public JsonData Player { get; private set; }
		public List<JsonData> Others { get; private set; }
		/// <summary>Serial codes (prefix_code, serialcode, reward, used) and the invitation's reward.</summary>
		public JsonData Campaigns { get; private set; }
		/// <summary>The login before the current one (a login is the real-time init): battles since are new to the player.</summary>
		public long LastLoginTime { get; set; }
		long loginTime;
		/// <summary>Ids of new objects, battles, lobbies and unions.</summary>
		public ulong NextId { get; set; }
		public readonly Dictionary<ulong, JsonData> Lobbies = new Dictionary<ulong, JsonData>();
		/// <summary>The real-time server's push (group, code, json) to a player's connection; dropped for a player with none.</summary>
		public Action<ulong, ushort, uint, JsonData> Push { get; set; }
		/// <summary>Unions made by the real-time create command or edited by union/set, by id.</summary>
		public readonly Dictionary<ulong, JsonData> Unions = new Dictionary<ulong, JsonData>();
		/// <summary>Union chat records, each with its union_id, player_id and comment.</summary>
		public readonly List<JsonData> UnionChat = new List<JsonData>();
		/// <summary>Lobby chat records, each with its lobby_id.</summary>
		public readonly List<JsonData> LobbyChat = new List<JsonData>();
		/// <summary>lobby/player/invite requests: the lobby_id, host, field and player_ids invited.</summary>
		public readonly List<JsonData> LobbyInvites = new List<JsonData>();
		/// <summary>The solo battle begun and not yet ended: mode, field, defender id and the materia and orb of its map.</summary>
		public JsonData Battle { get; set; }
		/// <summary>The maintenance message; while set, calls but master/maintenance answer status 2.</summary>
		public string Maintenance { get; set; }
		/// <summary>meta/all leaves out www, as for a client version no longer accepted.</summary>
		public bool RefuseClient { get; set; }
		/// <summary>The error the real-time init answers (0: accepted).</summary>
		public int RtsInitError { get; set; }
		/// <summary>The day (1-7) of the seven-day login campaign the next player/field/all grants (0: none).</summary>
		public int LoginBonusDay { get; set; }

		/// <summary>
		/// The player's typed line "server NAME [VALUE]" (off clears): maintenance MESSAGE, refuse on,
		/// rtserror CODE, loginbonus DAY, review on, popup URL (conf.review, conf.popup_url), tutorial
		/// SCENE (7: cleared), player new (new_player.json), attack (the rival attacks the player's
		/// village now, RtsCommands.Attack), invite (union 3001 invites the player, Notices.Invite). The
		/// next answer shows it.
		/// </summary>
		public string Set(string name, string value)
		{
			bool on = value != null && value != "off";
			lock (Lock) {
				switch (name) {
				case "maintenance": Maintenance = on ? value : null; break;
				case "refuse": RefuseClient = on; break;
				case "rtserror": RtsInitError = on ? int.Parse(value) : 0; break;
				case "loginbonus": LoginBonusDay = on ? int.Parse(value) : 0; break;
				case "review": Player["conf"]["review"] = on; break;
				case "popup":
					Player["conf"]["popup_url"] = Json.Array();
					if (on) {
						Player["conf"]["popup_url"].Add(value);
					}
					break;
				case "tutorial":
					JsonData tutorial = Player["player"]["tutorial"];
					tutorial["scene_id"] = int.Parse(value);
					tutorial["cleared"] = (int)tutorial["scene_id"] >= 7;
					break;
				case "player":
					Player = JsonMapper.ToObject(File.ReadAllText(Path.Combine(directory, value + "_player.json")));
					break;
				case "attack":
					return "server attack: battle " + RtsCommands.Attack(this, Others[0]);
				case "invite":
					Notices.Invite(this, RtsCommands.Union(this, 3001));
					return "server invite: union 3001";
				default:
					return "unknown server state " + name;
				}
			}
			return "server " + name + " " + (value ?? "off");
		}

		/// <summary>A login: the one before it becomes the last login.</summary>
		public void Login()
		{
			if (loginTime != 0) {
				LastLoginTime = loginTime;
			}
			loginTime = Now;
		}

		public static long Now {
			get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
		}

		public IEnumerable<int> Categories { get { return masters.Keys; } }
		public string MasterJson(int category) { string s; masters.TryGetValue(category, out s); return s; }
		public string MasterVersion(int category) { string s; versions.TryGetValue(category, out s); return s; }

		public JsonData MasterTable(int category, string table)
		{
			return Json.Get(JsonMapper.ToObject(masters[category]), table);
		}

		public JsonData FindPlayer(ulong playerId)
		{
			if (Json.ULong(Player["player"], "player_id") == playerId) {
				return Player;
			}
			return Others.Find(p => Json.ULong(p["player"], "player_id") == playerId);
		}

		// The screens load an icon as the UI archive "ui/<kind>.<name_lwf>".
		static readonly string[] FieldObjectIcons = { "icon", "icon_s", "icon_all", "icon_big", "icon_all_shade", "icon_big_shade" };
		static readonly string[] LeagueIcons = { "iconLeague_s", "iconLeague_m", "iconLeague_l", "iconLeague_xl" };
		static readonly string[] UnionLeagueIcons = { "iconUnionLeague_m", "iconUnionLeague_l", "iconUnionLeague_xl" };

		List<string> Names(int category, string table)
		{
			List<string> names = new List<string>();
			JsonData rows = MasterTable(category, table);
			for (int i = 0; rows != null && i < rows.Count; i++) {
				names.Add(Json.Str(rows[i], "name_lwf"));
			}
			return names;
		}

		static IEnumerable<string> Icons(List<string> names, string[] kinds)
		{
			foreach (string kind in kinds) {
				foreach (string name in names) {
					yield return "ui/" + kind + "." + name;
				}
			}
		}

		public static string Hash(byte[] bytes)
		{
			using (SHA1 sha1 = SHA1.Create()) {
				return BitConverter.ToString(sha1.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
			}
		}

		/// <summary>
		/// Rows Id, Version, Path, Hash, Type, Locale: the hash is that of the archive the CDN
		/// serves for the path, so a client keeps an archive it already has.
		/// </summary>
		static string AssetMaster(Cdn cdn, List<string> lines)
		{
			JsonData table = Json.Array();
			uint id = 0;
			foreach (string line in lines) {
				string path = line.Trim();
				if (path.Length == 0 || path.StartsWith("#")) {
					continue;
				}
				id++;
				JsonData row = new JsonData();
				row["id"] = id;
				row["version"] = "1";
				row["path"] = path;
				row["hash"] = Hash(cdn.Placeholder(path));
				row["type"] = 0;
				row["locale"] = 0;
				table.Add(row);
			}
			JsonData all = new JsonData();
			all["master_asset"] = table;
			return all.ToJson();
		}

		/// <summary>Answer of one real-time command, or null for none.</summary>
		public JsonData RtsCommand(ushort type, ushort group, uint code, ulong playerId, JsonData request, Action<ushort, uint, JsonData> push)
		{
			lock (Lock) {
				return RtsCommands.Answer(this, type, group, code, playerId, request, push);
			}
		}
	}
}
