/*
 * Battle mode on top of the plugin: the constructor reads the init JSON, hands the plugin the
 * object buffer, then the projectile and stock unit buffers, and builds the map engine from what
 * the plugin filled in. The RtsClient callbacks only queue commands, left players and the end
 * answer under lockObj, and Update applies the queues on its own thread before it steps. After
 * every plugin call, status is read again, so Frame, IsFinished and the getters reflect the last
 * step. The expected order is construct, StartBattle, Update each frame, SendEndBattleCommand,
 * GetResult, then Destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// The plugin in battle mode. The battle init data (its "map" and "conf") goes to the plugin,
	/// the battle map is built from the plugin's buffers and brought up to date every frame. Once
	/// started, every Update steps the plugin by one frame (unless the tutorial holds it); units,
	/// lord skills, chat and pointers put by the player go to the plugin and are mirrored to the
	/// real-time server (a multiplayer battle applies them only when the server echoes them). The
	/// battle ends when the plugin reports it, the time is up or the player quits.
	/// </summary>
	public class BattleEngine : SusanooPlugin
	{
		/// <summary>Player colours in battle (the colour bits of MapObject.team).</summary>
		public enum BattlePlayerColor
		{
			/// <summary>
			/// The members take the plugin's own colour values, so AddUnit can OR a colour straight
			/// into Team.Offense.
			/// </summary>
			Green = SusanooPlugin.Color.Green,
			Blue = SusanooPlugin.Color.Blue,
			Yellow = SusanooPlugin.Color.Yellow,
			Pink = SusanooPlugin.Color.Pink,
		}

		/// <summary>
		/// Capacity of the projectile buffer; the same length goes to the plugin and to the map
		/// engine each frame.
		/// </summary>
		private const int MAX_PROJECTILES = 512;
		private const int MAX_STOCK_UNITS = 64;
		/// <summary>
		/// Used only when conf has no end_frame; it is converted to frames, e.g. 180 s at 30 fps
		/// gives an endFrame of 5400.
		/// </summary>
		private const int DEFAULT_BATTLE_SECONDS = 180;
		/// <summary>
		/// PutUnitForMulti treats a put of this field object as the union gate and sends a union
		/// request instead of a unit.
		/// </summary>
		private const uint UNION_GATE_ID = 111000;

		/// <summary>
		/// Every slot is filled with a placeholder of id -1 before Init, and the plugin gets a
		/// reference to the first element together with the length.
		/// </summary>
		protected readonly MapObject[] buffer = new MapObject[MAX_OBJECTS_MULTIBATTLE];
		protected readonly ProjectileObject[] projectiles = new ProjectileObject[MAX_PROJECTILES];
		private readonly StockUnit[] stockUnits = new StockUnit[MAX_STOCK_UNITS];
		protected readonly Battle.Info info;
		protected readonly ulong playerId;
		private readonly RtsClient rts;
		/// <summary>
		/// The frame at which time runs out; IsFinished, GetTimeLeft and SendEndBattleCommand
		/// compare Frame with it.
		/// </summary>
		private readonly int endFrame;
		/// <summary>
		/// 0 when conf lacks the key, in which case GetOffenseUnitCost is 0 from the start.
		/// </summary>
		private readonly int offenseCostLimit;
		/// <summary>
		/// Ids from players.offense; GetResult reports on each of them, plus the local player.
		/// </summary>
		private readonly List<ulong> offensePlayers = new List<ulong>();
		protected MapEngineBattle mapEngine;
		protected Status status;
		protected bool started;
		/// <summary>
		/// Set only by QuitBattle; it ends the battle in IsFinished and makes the reported end
		/// state FinishedUserQuitted.
		/// </summary>
		private bool quitted;
		/// <summary>
		/// Counts the steps this client has actually run, and is sent with the plugin frame in
		/// every server update.
		/// </summary>
		private int appFrame;
		/// <summary>
		/// Sum of the master Value of the units the local player put; GetOffenseUnitCost subtracts
		/// it from the limit.
		/// </summary>
		private int costUsed;
		private int putUnitNumber;
		/// <summary>
		/// Guards the two queues and endBattleCommandResponse, which the RtsClient callbacks write
		/// and Update and the getter read.
		/// </summary>
		private readonly object lockObj = new object();
		private string endBattleCommandResponse;
		private readonly Queue<RtsClient.MultiUpdateCommand> receivedCommands = new Queue<RtsClient.MultiUpdateCommand>();
		private readonly Queue<ulong> leftPlayers = new Queue<ulong>();
		/// <summary>
		/// Player id to colour; ColorOf gives Green for any id missing here.
		/// </summary>
		private readonly Dictionary<ulong, BattlePlayerColor> colors = new Dictionary<ulong, BattlePlayerColor>();
		/// <summary>
		/// Per owner, units keyed by NameLwf, or by the id as a decimal string, with how many were
		/// put; GetResult and CountUnits read it.
		/// </summary>
		private readonly Dictionary<ulong, Dictionary<string, SoldierData>> usedUnits = new Dictionary<ulong, Dictionary<string, SoldierData>>();
		/// <summary>
		/// Owners whose ReleaseUnionUnits call succeeded; a set, so a second release adds nothing.
		/// </summary>
		private readonly HashSet<ulong> unionCommitted = new HashSet<ulong>();
		private Action<ulong> otherPlayerSurrenderFunc;
		private BattleCharaSelector charaSelector;

		/// <summary>
		/// A tutorial battle runs as player 1 rather than as the signed-in user.
		/// </summary>
		public BattleEngine(string initData, RtsClient rts, Battle.Info info)
			: this(initData, rts, info, info.IsTutorialBattle() ? 1ul : AnimalMain.Instance.UserId)
		{
		}

		protected BattleEngine(string initData, RtsClient rts, Battle.Info info, ulong playerId)
		{
			this.rts = rts;
			this.info = info;
			this.playerId = playerId;
			for (int i = 0; i < buffer.Length; i++) {
				buffer[i] = new MapObject(-1, 0, State.Idle, 0, Animation.Idle, 0, 0, 0u, 0, Vector3.zero, Vector3.zero, -1, 0, 0, 0ul, 0ul, 0ul);
			}

			JsonData json = JsonMapper.ToObject(initData);
			JsonData conf = json["conf"];
			// The frame rate is clamped to at least 1, so the fallback endFrame cannot come out as
			// 0.
			int frameRate = Math.Max(1, GetFrameRate());
			endFrame = conf != null && conf["end_frame"] != null ? (int)conf["end_frame"] : DEFAULT_BATTLE_SECONDS * frameRate;
			offenseCostLimit = conf != null && conf["offense_cost_limit"] != null ? (int)conf["offense_cost_limit"] : 0;
			JsonData offense = json["players"] != null ? json["players"]["offense"] : null;
			// Every offense player starts Green; InitBattleChatColorInfo may later give them other
			// colours.
			for (int i = 0; offense != null && i < offense.Count; i++) {
				ulong id = (ulong)offense[i]["player_id"];
				offensePlayers.Add(id);
				colors[id] = BattlePlayerColor.Green;
			}

			// The plugin reads the defence map from "map"; data that carries it only under the
			// defending player gets it copied up.
			if (json["map"] == null && json["players"] != null && json["players"]["defense"] != null && json["players"]["defense"]["map"] != null) {
				json["map"] = json["players"]["defense"]["map"];
				// The JSON is encoded again so the string passed to Init carries the copied map.
				initData = json.ToJson();
			}
			// A negative result is only logged; construction goes on with whatever the plugin left
			// in the buffer.
			int result = Init(initData, buffer.Length, ref buffer[0], playerId);
			if (result < 0) {
				ErrorEngine.LogError("[BattleEngine] SU_Init failed: " + result);
			}
			SetProjectileBuffer(projectiles.Length, ref projectiles[0]);
			SetStockUnitBuffer(playerId, stockUnits.Length, ref stockUnits[0]);
			// Must run before the map engine is built, since that takes status.numObjects as the
			// count of live objects.
			RefreshStatus();
			mapEngine = new MapEngineBattle(MAX_OBJECTS_MULTIBATTLE, info.GetFieldId(), info.IsReplay() && !info.IsOFFENSE(),
				buffer, status.numObjects, projectiles, projectiles.Length);

			// Replays and a missing client register nothing. A multiplayer battle queues every
			// update and leaver, while PvP and NPC battles listen only for the end answer.
			if (rts != null && !info.IsReplay()) {
				if (info.IsMultiBattle()) {
					rts.OnReceivedMultiBattleEnded = json2 => EndBattleCommandResponse = json2;
					rts.OnReceivedMultiUpdated = command => { lock (lockObj) { receivedCommands.Enqueue(command); } };
					rts.OnReceivedMultiLeft = id => { lock (lockObj) { leftPlayers.Enqueue(id); } };
				} else if (info.IsPvpBattle()) {
					rts.OnReceivedPvpEnd = json2 => EndBattleCommandResponse = json2;
				} else {
					rts.OnReceivedNpcEnd = json2 => EndBattleCommandResponse = json2;
				}
			}
		}

		/// <summary>The server's answer to the end battle command (null until it comes).</summary>
		public string EndBattleCommandResponse
		{
			// Both accessors lock because the setter is called from the RtsClient callback.
			get { lock (lockObj) { return endBattleCommandResponse; } }
			private set { lock (lockObj) { endBattleCommandResponse = value; } }
		}

		/// <summary>Set while the tutorial (or the app) is paused; the battle does not advance.</summary>
		public bool TutorialPause { get; set; }

		public bool IsFinished
		{
			// The time limit counts only after StartBattle; e.g. with endFrame 5400 the battle is
			// finished once Frame reaches 5400, whatever state the plugin reports.
			get { return quitted || status.state != Status.State.InBattle || (started && Frame >= endFrame); }
		}

		public int NumOffenseUnitsCommitted
		{
			// The larger of the plugin's count and the local count; e.g. plugin 3 and local 5 give
			// 5.
			get { return Math.Max(status.numOffenseUnitsCommitted, putUnitNumber); }
		}

		protected int Frame
		{
			get { return status.frame; }
		}

		/// <summary>
		/// Fills a fresh Status and replaces the field whole, so no value from an older read
		/// carries over.
		/// </summary>
		protected void RefreshStatus()
		{
			Status s = new Status();
			GetStatus(ref s);
			status = s;
		}

		#region state
		public bool WasInitializedAllFieldObjects()
		{
			return mapEngine != null && mapEngine.WasInitializedAllFieldObjects();
		}

		public void SetCharaSelectUI(BattleCharaSelector ui)
		{
			charaSelector = ui;
		}

		/// <summary>
		/// Until this runs, Update never steps the plugin and the time limit is not applied.
		/// </summary>
		public void StartBattle()
		{
			started = true;
			mapEngine.HideTerritory();
		}

		public int GetCurrentEnemyMateria() { return status.numMaterias; }
		public int GetCurrentEnemyOrbs() { return status.numOrbs; }
		public int GetCurrentDestructionRate() { return status.destructionRate; }
		public int GetTrophiesOnWin() { return status.numTrophiesToGainOnWin; }
		public int GetTrophiesOnLose() { return status.numTrophiesToGainOnLose; }
		public int GetPutUnitNumber() { return putUnitNumber; }

		public int GetTotalTimeInSeconds()
		{
			// Integer seconds: 5400 frames at 30 fps gives 180.
			return endFrame / Math.Max(1, GetFrameRate());
		}

		public int GetTimeLeft()
		{
			// Truncates down, e.g. 50 frames left at 30 fps reads 1; after the end it stays 0.
			return Math.Max(0, endFrame - Frame) / Math.Max(1, GetFrameRate());
		}

		/// <summary>The unit cost still available to the player.</summary>
		public int GetOffenseUnitCost()
		{
			return Math.Max(0, offenseCostLimit - costUsed);
		}

		/// <summary>
		/// Declared with new, so a call made through a SusanooPlugin reference runs only the base
		/// method and leaves quitted unset.
		/// </summary>
		public new void QuitBattle()
		{
			base.QuitBattle();
			quitted = true;
		}

		/// <summary>Tells the real-time server the frame and state the battle ended with.</summary>
		public void SendEndBattleCommand()
		{
			if (rts == null) {
				return;
			}
			// The time limit kept here ends the battle while the plugin may still report it running.
			Status.State ended = status.state == Status.State.InBattle && started && Frame >= endFrame ? Status.State.FinishedTimerExpired : status.state;
			// Quitting outranks any state the plugin or the timer gives.
			uint state = (uint)(quitted ? Status.State.FinishedUserQuitted : ended);
			if (info.IsMultiBattle()) {
				rts.MultiEnd(Frame, state);
			} else if (info.IsPvpBattle()) {
				rts.PvpEnd(Frame, state);
			} else {
				rts.NpcEnd(Frame, state);
			}
		}
		#endregion

		#region player actions
		/// <summary>
		/// The unit is put locally first, and a negative id from AddUnit stops here, so the
		/// selector and the server hear only of units the plugin accepted.
		/// </summary>
		public void PutSoldier(float x, float y, uint fieldObjectId, int level)
		{
			Vector3 position = new Vector3(x, y, 0);
			if (AddUnit(playerId, fieldObjectId, level, position) < 0) {
				return;
			}
			// A solo battle counts the unit off the selected button here (a multiplayer battle's
			// controller does it when it asks the server).
			if (charaSelector != null) {
				charaSelector.putChara();
			}
			if (rts == null || info.IsReplay() || info.IsTutorialBattle()) {
				return;
			}
			if (info.IsPvpBattle()) {
				// Only Team.Offense goes to the server; the colour bits are added by each
				// receiving AddUnit.
				rts.PvpUpdateAddObject(Frame, appFrame, (int)Team.Offense, fieldObjectId, level, ref position);
			} else {
				rts.NpcUpdateAddObject(Frame, appFrame, (int)Team.Offense, fieldObjectId, level, ref position);
			}
		}

		public void PutUnionUnits(float x, float y)
		{
			Vector3 position = new Vector3(x, y, 0);
			// Nothing is counted or sent when the plugin refuses the release.
			if (!ReleaseUnion(playerId, position)) {
				return;
			}
			if (charaSelector != null) {
				charaSelector.putChara();
			}
			if (rts == null || info.IsReplay() || info.IsTutorialBattle()) {
				return;
			}
			if (info.IsPvpBattle()) {
				rts.PvpUpdateAddUnion(Frame, appFrame, ref position);
			} else {
				rts.NpcUpdateAddUnion(Frame, appFrame, ref position);
			}
		}

		/// <summary>
		/// Multiplayer: the unit is only requested from the server and shown as waiting; it is
		/// put when the server sends it back.
		/// </summary>
		public void PutUnitForMulti(float x, float y, uint fieldObjectId, int level, string name)
		{
			// Without a client, nothing is put, not even locally.
			if (rts == null) {
				return;
			}
			Vector3 position = new Vector3(x, y, 0);
			if (fieldObjectId == UNION_GATE_ID) {
				// The gate request gets no standby marker; the union appears when the AddUnion
				// echo reaches Apply.
				rts.MultiUpdateAddUnion(Frame, appFrame, ref position);
				return;
			}
			// The returned event id keys the standby marker, and Apply deletes it when the server
			// echoes the AddObject for this player.
			uint eventId = rts.MultiUpdateAddObject(Frame, (int)Team.Offense, fieldObjectId, level, ref position);
			mapEngine.PutStandbyUnit(eventId, fieldObjectId, level, x, y);
		}

		public void ActivateSkill(uint fieldObjectId)
		{
			// In a multiplayer battle the skill fires only in Apply, when the echo comes back,
			// which also hides the selector's wait effect.
			if (info.IsMultiBattle()) {
				if (rts != null) {
					rts.MultiUpdateLordSkill(Frame, fieldObjectId);
				}
				return;
			}
			ActivateLordSkill(playerId, fieldObjectId);
			if (rts == null || info.IsReplay() || info.IsTutorialBattle()) {
				return;
			}
			if (info.IsPvpBattle()) {
				rts.PvpUpdateLordSkill(Frame, appFrame, fieldObjectId);
			} else {
				rts.NpcUpdateLordSkill(Frame, appFrame, fieldObjectId);
			}
		}

		public void EmergeTerritory()
		{
			mapEngine.EmergeTerritory();
		}

		/// <summary>The player is green; the others get blue, yellow and pink in turn.</summary>
		public void InitBattleChatColorInfo(List<ulong> otherPlayersId)
		{
			BattlePlayerColor[] others = { BattlePlayerColor.Blue, BattlePlayerColor.Yellow, BattlePlayerColor.Pink };
			colors[playerId] = BattlePlayerColor.Green;
			for (int i = 0; i < otherPlayersId.Count; i++) {
				// Colours wrap: a fourth other player gets Blue again after Blue, Yellow and Pink.
				colors[otherPlayersId[i]] = others[i % others.Length];
			}
		}

		public void SetOtherPlayerSurrenderFunc(Action<ulong> func)
		{
			otherPlayerSurrenderFunc = func;
		}

		public void ShowBattleChatMessage(ulong senderId, uint messageId)
		{
			Vector3 position = Vector3.zero;
			// With a client in a multiplayer battle, the comment is shown only when echoed through
			// Apply, and senderId is not used.
			if (info.IsMultiBattle() && rts != null) {
				rts.MultiUpdateAddComment(Frame, messageId, ref position);
			} else {
				Comment(senderId, ref position, messageId);
			}
		}

		public void PutBattlePointer(ulong senderId, float x, float y)
		{
			Vector3 position = new Vector3(x, y, 0);
			if (info.IsMultiBattle() && rts != null) {
				rts.MultiUpdateAddPointer(Frame, ref position);
			} else {
				ShowPointer(senderId, position);
			}
		}

		public void ShowTutorialMarker(Vector3 target, bool many)
		{
			// A scale of 2 marks many targets and 1 a single one.
			mapEngine.PutTutorialPointer(target.x, target.y, many ? 2f : 1f);
		}

		public void HideTutorialMarker()
		{
			mapEngine.DeleteTutorialPointer();
		}
		#endregion

		#region plugin side
		private BattlePlayerColor ColorOf(ulong id)
		{
			BattlePlayerColor color;
			return colors.TryGetValue(id, out color) ? color : BattlePlayerColor.Green;
		}

		/// <summary>Puts a unit of a player; counts it for the result and tells the tutorial.</summary>
		protected int AddUnit(ulong owner, uint fieldObjectId, int level, Vector3 position)
		{
			// e.g. an owner coloured Blue puts units as Offense with the Blue bits set, which the
			// map engine can draw by colour.
			Team team = (Team)((int)Team.Offense | (int)ColorOf(owner));
			int id = AddObject(owner, team, fieldObjectId, level, ref position);
			if (id < 0) {
				return id;
			}
			MasterFieldObject.Element master = MasterFieldObject.Get(fieldObjectId);
			// Without a master entry, the key is the id string and the unit costs 0.
			string name = master != null ? master.NameLwf : fieldObjectId.ToString();
			Dictionary<string, SoldierData> units;
			if (!usedUnits.TryGetValue(owner, out units)) {
				units = new Dictionary<string, SoldierData>();
				usedUnits[owner] = units;
			}
			SoldierData used;
			// A repeat of the same name only raises the count; the level stays the one of the
			// first put.
			if (units.TryGetValue(name, out used)) {
				used.setNum(used.getNum() + 1);
			} else {
				units[name] = new SoldierData(name, level, 1, master != null ? master.Value : 0);
			}
			// Only the local player's units count toward putUnitNumber, cost and the tutorial;
			// e.g. two units of Value 5 raise costUsed by 10.
			if (owner == playerId) {
				putUnitNumber++;
				costUsed += master != null ? master.Value : 0;
				TutorialEngine.Instance.Event(Tutorial.Event.AddUnit, id);
			}
			return id;
		}

		protected bool ReleaseUnion(ulong owner, Vector3 position)
		{
			// Any non-zero result from the plugin counts as a failure.
			if (ReleaseUnionUnits(owner, ref position) != 0) {
				return false;
			}
			unionCommitted.Add(owner);
			return true;
		}

		protected void ShowPointer(ulong owner, Vector3 position)
		{
			AddPointer(owner, ref position);
			// The plugin records the pointer, and the map draws it in the owner's colour.
			mapEngine.PutBattlePointer(ColorOf(owner), position);
		}

		/// <summary>Applies a unit, union, skill, chat or pointer event of a player.</summary>
		protected void Apply(RtsClient.MultiUpdateCommand command)
		{
			Vector3 position = command.position;
			// Event codes not listed here are dropped without effect.
			switch (command.eventCode) {
			case RtsClient.BattleUpdateEventCode.AddObject:
				AddUnit(command.playerId, command.masterFieldObjectId, command.level, position);
				if (command.playerId == playerId && info.IsMultiBattle()) {
					mapEngine.DeleteStandbyUnit(command.eventId);
				}
				break;
			case RtsClient.BattleUpdateEventCode.AddUnion:
				ReleaseUnion(command.playerId, position);
				break;
			case RtsClient.BattleUpdateEventCode.LordSkill:
				ActivateLordSkill(command.playerId, command.masterFieldObjectId);
				if (command.playerId == playerId && charaSelector != null) {
					charaSelector.HideSkillWaitEffect(command.masterFieldObjectId);
				}
				break;
			case RtsClient.BattleUpdateEventCode.AddComment:
				Comment(command.playerId, ref position, command.commentId);
				break;
			case RtsClient.BattleUpdateEventCode.AddPointer:
				ShowPointer(command.playerId, position);
				break;
			}
		}

		/// <summary>Steps the plugin one frame unless the tutorial holds this frame.</summary>
		protected bool Step()
		{
			// A held frame runs no step, does not advance appFrame, and returns false so Update
			// sends nothing.
			if (TutorialEngine.Instance.ShouldSkip(Tutorial.Event.BattleUpdate, Frame)) {
				return false;
			}
			base.Update();
			appFrame++;
			// Read here so the tutorial event and SendUpdate see the frame just stepped.
			RefreshStatus();
			TutorialEngine.Instance.Event(Tutorial.Event.BattleUpdate, Frame);
			return true;
		}

		public override void Update()
		{
			// Server commands are applied before the step, so they take effect in this frame; the
			// surrender callback runs while the lock is held.
			lock (lockObj) {
				while (receivedCommands.Count > 0) {
					Apply(receivedCommands.Dequeue());
				}
				while (leftPlayers.Count > 0) {
					ulong left = leftPlayers.Dequeue();
					if (otherPlayerSurrenderFunc != null) {
						otherPlayerSurrenderFunc(left);
					}
				}
			}
			if (started && !IsFinished && !TutorialPause && Step()) {
				SendUpdate();
			}
			// Read again and drawn every frame, even when paused, finished or held, so the map
			// follows commands applied above.
			RefreshStatus();
			mapEngine.Update(buffer, status.numObjects, projectiles, projectiles.Length);
		}

		/// <summary>Sends queued multiplayer events each frame, and the frame every second.</summary>
		private void SendUpdate()
		{
			if (rts == null || info.IsReplay() || info.IsTutorialBattle()) {
				return;
			}
			// While MultiUpdateAddObjectByQ reports queued events sent, this frame's periodic
			// update is skipped.
			if (info.IsMultiBattle() && rts.MultiUpdateAddObjectByQ(Frame, appFrame) > 0) {
				return;
			}
			// Only whole seconds pass: at 30 fps, frames 30, 60 and 90 send an update.
			if (Frame % Math.Max(1, GetFrameRate()) != 0) {
				return;
			}
			if (info.IsMultiBattle()) {
				rts.MultiUpdate(Frame, appFrame);
			} else if (info.IsPvpBattle()) {
				rts.PvpUpdate(Frame, appFrame);
			} else {
				rts.NpcUpdate(Frame, appFrame);
			}
		}

		public new void Destroy()
		{
			// Each callback is cleared, including ones this engine never set, so the client no
			// longer calls into it.
			if (rts != null && !info.IsReplay()) {
				rts.OnReceivedMultiBattleEnded = null;
				rts.OnReceivedMultiUpdated = null;
				rts.OnReceivedMultiLeft = null;
				rts.OnReceivedPvpEnd = null;
				rts.OnReceivedNpcEnd = null;
			}
			if (mapEngine != null) {
				mapEngine.Destroy();
				mapEngine = null;
			}
			// As with QuitBattle, new hides the base method, and a call through a base reference
			// skips the cleanup above.
			base.Destroy();
		}
		#endregion

		/// <summary>
		/// The plugin's figures, and per offense player the units used; the destruction is shared
		/// among the players by the number of units each put.
		/// </summary>
		public BattleResult GetResult()
		{
			RefreshStatus();
			BattleResult result = new BattleResult();
			result.inflictedDamage = status.destructionRate;
			result.remainingMateria = status.numMaterias;
			result.remainingOrbs = status.numOrbs;
			result.numTreasureBoxes = status.numTreasureBoxes;
			result.trophiesToGainOnWin = status.numTrophiesToGainOnWin;
			result.trophiesToGainOnLose = status.numTrophiesToGainOnLose;
			// The local player is added if absent, so the player's own units are always reported.
			List<ulong> players = new List<ulong>(offensePlayers);
			if (!players.Contains(playerId)) {
				players.Add(playerId);
			}
			int total = 0;
			foreach (ulong id in players) {
				total += CountUnits(id);
			}
			foreach (ulong id in players) {
				ListEx<SoldierData> lords = new ListEx<SoldierData>();
				ListEx<SoldierData> soldiers = new ListEx<SoldierData>();
				Dictionary<string, SoldierData> units;
				if (usedUnits.TryGetValue(id, out units)) {
					foreach (SoldierData unit in units.Values) {
						uint fieldObjectId;
						// A unit is a lord only when its name maps back to a field object id
						// marked as lord; id-string names and a missing map count as soldiers.
						bool lord = MasterFieldObject.idByNameLwf != null && MasterFieldObject.idByNameLwf.TryGetValue(unit.getName(), out fieldObjectId) && MasterFieldObject.IsLord(fieldObjectId);
						(lord ? lords : soldiers).Add(unit);
					}
				}
				result.usedLords[id] = lords;
				result.usedSoldiers[id] = soldiers;
				result.unionUnitsCommitted[id] = unionCommitted.Contains(id);
				// e.g. rate 90 with players of 2 and 4 units gives 30 and 60; integer division
				// truncates, so 50 split 1 of 3 gives 16, and no units at all gives 0.
				result.destructionRate[id] = players.Count == 1 ? status.destructionRate : total > 0 ? status.destructionRate * CountUnits(id) / total : 0;
			}
			return result;
		}

		/// <summary>
		/// Adds the counts of every name the player used; an unknown id gives 0.
		/// </summary>
		private int CountUnits(ulong id)
		{
			int count = 0;
			Dictionary<string, SoldierData> units;
			if (usedUnits.TryGetValue(id, out units)) {
				foreach (SoldierData unit in units.Values) {
					count += unit.getNum();
				}
			}
			return count;
		}
	}
}
