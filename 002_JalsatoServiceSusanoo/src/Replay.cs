/*
 * Plays back a recorded battle, driven by a StateMachine that advances one step each time the
 * owner calls Update. The states run in this order: request the replay JSON, wait for it and a
 * loading transition, build the replay HUD and preload lords, create the ReplayEngine once
 * preloading ends, then end the transition once every field object is initialized. After that the
 * engine is stepped and HUD changes are pushed, and finally the result screen is shown. UI event
 * handlers only set the homePressed and replayPressed flags, which the waiting states poll. Done
 * turns true only after teardown in AfterTreatment.
 */
using Jalsato.Service.Susanoo.Map;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo
{
	public class Replay
	{
		/// <summary>
		/// Values parsed once from the replay JSON. They set up the HUD and serve as baselines for
		/// the result screen's arithmetic.
		/// </summary>
		public class UiInitData
		{
			public string defenseUserName;

			public string defenseLeagueName;

			/// <summary>
			/// Sum of the materia quantities in static field objects whose player_id equals
			/// offenseId.
			/// </summary>
			public int defenseMateria;

			public int defenseOrb;

			public int offenseMateria;

			public int offenseOrb;

			/// <summary>
			/// Set equal to the defense totals, while the offense counts start at zero.
			/// </summary>
			public int offenseMaxMateria;

			public int offenseMaxOrb;

			public string attackUserName;

			public string attackLeagueName;

			/// <summary>
			/// Battle length in seconds, taken from the last trace frame and rounded up.
			/// </summary>
			public int time;

			public int numDefenseTreasureBoxes;
		}

		private const string ABYS_GATE_MODE = "battle_abyss_gate";

		private BattleReplay battleReplay;

		private ulong battleId;

		/// <summary>
		/// Set by the HUD and result-screen handlers and polled by StateWaitReplay and
		/// StateWaitResult.
		/// </summary>
		private bool homePressed;

		private bool replayPressed;

		private Replay.UiInitData data;

		/// <summary>
		/// Last destruction rate sent to the HUD. It is reset to 0 before each playback so the
		/// first change is reported against zero.
		/// </summary>
		private int destructionRate;

		/// <summary>
		/// Together with defenseMateria and defenseOrb below, this holds the values the HUD
		/// currently shows, so only changes are sent each tick.
		/// </summary>
		private int time;

		private int defenseMateria;

		private int defenseOrb;

		private Battle.Info info;

		private StateMachine mStateMachine;

		/// <summary>
		/// Stays null until the request callback runs, and StateWaitReplayData waits on it. It is
		/// kept and parsed again when the user asks for another replay.
		/// </summary>
		private string replayData;

		private JsonData players;

		/// <summary>
		/// Player whose materia and orbs are counted. It defaults to the local player and is
		/// replaced with an offense entry's id when viewing a defense replay.
		/// </summary>
		private ulong offenseId;

		public bool Done { get; private set; }

		private ReplayEngine replayEngine;

		public Replay(ulong battleId)
		{
			this.battleId = battleId;
			// Only queues StateStart; nothing runs until the first Update.
			this.initState();
		}

		public void Update()
		{
			this.execState();
		}

		private void InitUi()
		{
			// Each forward press cycles the speed 1 → 2 → 4 → 1. The first press moves speedIndex
			// to 1, giving 2x. speedIndex lives in the closure and starts over each time InitUi
			// runs.
			List<int> speedList = new List<int>
			{
				1,
				2,
				4
			};
			int speedIndex = 0;
			this.homePressed = false;
			// Copies the starting totals so StateWaitReplay can compute per-tick drops from them.
			this.defenseMateria = this.data.defenseMateria;
			this.defenseOrb = this.data.defenseOrb;
			this.time = this.data.time;
			ViewEngine.GetInstance().ChangeUI("battleReplay", delegate(object c)
			{
				// battleReplay is set only when the view is ready, and StateWaitReplay skips
				// engine updates while it is null.
				this.battleReplay = (c as BattleReplay);
				this.battleReplay.init(this.data.defenseUserName, this.data.defenseLeagueName, this.data.defenseMateria, this.data.defenseOrb, this.data.offenseMateria, this.data.offenseOrb, this.data.offenseMaxMateria, this.data.offenseMaxOrb, this.data.attackUserName, this.data.attackLeagueName, this.data.time);
				this.battleReplay.AddEH("BACK_HOME_BattleReplayEvent", delegate
				{
					this.homePressed = true;
				});
				this.battleReplay.AddEH("FORWARD_BattleReplayEvent", delegate
				{
					speedIndex = (speedIndex + 1) % speedList.Count;
					int speed = speedList[speedIndex];
					// The map's frame-rate ratio and the engine's speed both take the new
					// multiplier.
					MapRootObject.Instance.GameFrameRateRatio = (float)speed;
					this.replayEngine.Speed = speed;
					this.battleReplay.setNumForward(speed);
				});
			});
			MapRootObject.Instance.IsReplay = true;
		}

		private void initState()
		{
			this.mStateMachine = new StateMachine("Replay");
			this.mStateMachine.Spawn(new Action(this.StateStart));
		}

		private void execState()
		{
			this.mStateMachine.Exec();
		}

		private void StateDone()
		{
			// Re-runs each tick, starting the transition with AfterTreatment as its callback,
			// until the transition reports loading; then the state machine exits.
			Transition.GetInstance().Start(new Action(this.AfterTreatment), false);
			bool isNowLoading = Transition.GetInstance().IsNowLoading();
			if (isNowLoading)
			{
				this.mStateMachine.Exit();
			}
		}

		private void AfterTreatment()
		{
			// Teardown order: remove both screens, clear the replay flag, unload lords, destroy
			// the engine, and only then set Done.
			ViewEngine.GetInstance().RemoveUI("battleReplay");
			ViewEngine.GetInstance().RemoveUI("battleReplayResult");
			MapRootObject.Instance.IsReplay = false;
			MapEngine.UnloadBattleLord();
			this.Destroy();
			this.Done = true;
		}

		private void Destroy()
		{
			// Restores normal speed. The null check lets Destroy run again after OneMoreReplay has
			// already destroyed the engine.
			MapRootObject.Instance.GameFrameRateRatio = 1f;
			if (this.replayEngine != null)
			{
				this.replayEngine.Destroy();
				this.replayEngine = null;
			}
		}

		private void StateRequestReplayData()
		{
			// The state switches to StateWaitReplayData right after this call, not inside the
			// callback. The offense argument tells whether the replay is of the local player's
			// attack.
			AnimalMain.Instance.UserData.RequestReplayData(this.battleId, delegate(string json, bool offense)
			{
				this.replayData = json;
				this.data = new Replay.UiInitData();
				JsonData replayJson = JsonMapper.ToObject(json);
				JsonData initData = replayJson["init_data"];
				this.players = initData["players"]["offense"];
				JsonData defense = initData["players"]["defense"];
				this.info = this.GetBattleInfo(this.replayData);
				this.offenseId = AnimalMain.Instance.UserData.GetPlayerId();
				// NPC or multi battles with a master field id take the defense name from master
				// text. Otherwise the defense player's name is used.
				if ((this.info.IsNpcBattle() || this.info.IsMultiBattle()) && defense["master_world_field_id"] != null)
				{
					uint masterId = (uint)defense["master_world_field_id"];
					this.data.defenseUserName = MasterText.GetText(MasterWorldField.GetNameById(masterId));
				}
				else
				{
					this.data.defenseUserName = (string)defense["player_name"];
					if (!offense)
					{
						// The loop leaves offenseId holding the id of the last offense entry.
						for (int i = 0; i < this.players.Count; i++)
						{
							JsonData offensePlayer = this.players[i];
							this.offenseId = (ulong)offensePlayer["player_id"];
						}
					}
				}
				this.data.defenseLeagueName = this.GetLeagueName((uint)defense["personal_league_id"]);
				JsonData map = initData["map"];
				JsonData staticFieldObjects = map["static_field_object"];
				this.data.defenseMateria = 0;
				this.data.defenseOrb = 0;
				// Example: materia entries of 100 and 50 for offenseId plus 30 for another player
				// give defenseMateria 150.
				for (int j = 0; j < staticFieldObjects.Count; j++)
				{
					JsonData fieldObject = staticFieldObjects[j];
					JsonData materiaMulti = fieldObject["materia_multi"];
					if (materiaMulti != null)
					{
						for (int k = 0; k < materiaMulti.Count; k++)
						{
							JsonData materia = materiaMulti[k];
							if ((ulong)materia["player_id"] == this.offenseId)
							{
								this.data.defenseMateria += (int)materia["quantity"];
							}
						}
					}
					JsonData orbMulti = fieldObject["orb_multi"];
					if (orbMulti != null)
					{
						for (int l = 0; l < orbMulti.Count; l++)
						{
							JsonData orb = orbMulti[l];
							if ((ulong)orb["player_id"] == this.offenseId)
							{
								this.data.defenseOrb += (int)orb["quantity"];
							}
						}
					}
				}
				this.data.numDefenseTreasureBoxes = (int)defense["treasure_box_num"];
				// In an offense replay, the entry matching offenseId supplies the attacker name.
				// In a defense replay, every entry matches, so the last one wins.
				for (int m = 0; m < this.players.Count; m++)
				{
					JsonData player = this.players[m];
					ulong playerId = (ulong)player["player_id"];
					if (!offense || playerId == this.offenseId)
					{
						this.data.attackUserName = (string)player["player_name"];
						this.data.attackLeagueName = this.GetLeagueName((uint)player["personal_league_id"]);
						this.data.offenseMateria = 0;
						this.data.offenseMaxMateria = this.data.defenseMateria;
						this.data.offenseOrb = 0;
						this.data.offenseMaxOrb = this.data.defenseOrb;
					}
				}
				JsonData trace = replayJson["trace"];
				JsonData lastTrace = trace[trace.Count - 1];
				int frame = (int)lastTrace["frame"];
				// Example: a last frame of 1805 at 60 fps gives 30.08, rounded up to 31 seconds.
				this.data.time = (int)Math.Ceiling((float)frame / SusanooPlugin.GetFrameRate());
			});
			this.mStateMachine.SwitchTo(new Action(this.StateWaitReplayData));
		}

		/// <summary>
		/// Returns an empty string when the league id has no master entry.
		/// </summary>
		private string GetLeagueName(uint id)
		{
			MasterPersonalLeague.Element element = MasterPersonalLeague.Get(id);
			string result;
			if (element == null)
			{
				result = string.Empty;
			}
			else
			{
				result = element.NameLwf;
			}
			return result;
		}

		private void StateShowResult()
		{
			this.homePressed = false;
			this.replayPressed = false;
			ViewEngine.GetInstance().ChangeUI("battleReplayResult", delegate(object c)
			{
				BattleResult result = this.replayEngine.GetResult();
				// The star count is the star condition plus one. The trophy delta shown is the
				// negated offense trophy.
				int stars = MasterExchange.GetStarConditionFromDestructionRate(this.destructionRate, true) + 1;
				int offenseTrophy = MasterExchange.GetOffenseTrophy(this.destructionRate, result.trophiesToGainOnWin, result.trophiesToGainOnLose);
				int trophiesToDelta = -offenseTrophy;
				BattleReplayResult battleReplayResult = c as BattleReplayResult;
				// Multi battles get one row per offense player, with a union flag name only for
				// players whose union units were committed.
				if (this.info.IsMultiBattle())
				{
					ListEx<BattleResultMultiUserData> multiUserData = new ListEx<BattleResultMultiUserData>();
					for (int i = 0; i < this.players.Count; i++)
					{
						JsonData player = this.players[i];
						ulong playerId = (ulong)player["player_id"];
						bool isMe = playerId == AnimalMain.Instance.UserId;
						string playerName = (string)player["player_name"];
						ushort trophiesOnFinish = (ushort)player["trophy"];
						uint unionFlagId = (uint)player["union_master_field_object_id"];
						string unionFlagName = null;
						if (result.unionUnitsCommitted[playerId])
						{
							unionFlagName = MasterUnionFlag.GetNameLwfById(unionFlagId);
						}
						BattleResultMultiUserData element = new BattleResultMultiUserData(playerId, playerName, isMe, result.destructionRate[playerId], result.usedLords[playerId], result.usedSoldiers[playerId], unionFlagName);
						((List<BattleResultMultiUserData>)multiUserData).Add(element);
					}
					// At 100% destruction the remaining materia and orbs show as 0, and the whole
					// defense totals count as taken.
					bool fullDestruction = this.destructionRate == 100;
					battleReplayResult.initMulti(fullDestruction ? 0 : result.remainingMateria, fullDestruction ? 0 : result.remainingOrbs, trophiesToDelta, 0, fullDestruction ? this.data.defenseMateria : (this.data.defenseMateria - result.remainingMateria), fullDestruction ? this.data.defenseOrb : (this.data.defenseOrb - result.remainingOrbs), offenseTrophy, result.numTreasureBoxes, true, false, this.destructionRate, stars, multiUserData);
				}
				else
				{
					// Single battles read only the first offense entry. The star value uses the +1
					// variant only for offense replays.
					JsonData player = this.players[0];
					ulong playerId = (ulong)player["player_id"];
					uint unionFlagId = (uint)player["union_master_field_object_id"];
					bool isOffense = AnimalMain.Instance.UserData.replayMode == UserData.Data.ReplayMode.OFFENSE;
					battleReplayResult.init(result.remainingMateria, result.remainingOrbs, trophiesToDelta, this.data.numDefenseTreasureBoxes, this.data.defenseMateria - result.remainingMateria, this.data.defenseOrb - result.remainingOrbs, offenseTrophy, result.numTreasureBoxes, isOffense, this.info.IsPvpBattle(), this.destructionRate, isOffense ? stars : MasterExchange.GetStarConditionFromDestructionRate(this.destructionRate, false), result.usedLords[playerId], result.usedSoldiers[playerId], result.unionUnitsCommitted[playerId] ? MasterUnionFlag.GetNameLwfById(unionFlagId) : null);
				}
				battleReplayResult.AddEH(BattleReplayResultEvent.BACK_HOME, delegate
				{
					this.homePressed = true;
				});
				battleReplayResult.AddEH(BattleReplayResultEvent.REPLAY, delegate
				{
					this.replayPressed = true;
				});
			});
			// Switches at once; the result-screen handlers set the flags later.
			this.mStateMachine.SwitchTo(new Action(this.StateWaitResult));
		}

		private void StateStart()
		{
			this.mStateMachine.SwitchTo(new Action(this.StateRequestReplayData));
		}

		private void StateStartReplay()
		{
			// Keeps the loading transition up until the engine reports all field objects
			// initialized.
			bool notAllInitialized = !this.replayEngine.WasInitializedAllFieldObjects();
			if (!notAllInitialized)
			{
				Transition.GetInstance().End();
				this.mStateMachine.SwitchTo(new Action(this.StateWaitReplay));
			}
		}

		private void StateWaitReplay()
		{
			// The method continues past this switch in the same tick, so the engine can still be
			// updated once after finishing or after home is pressed.
			bool isFinished = this.replayEngine.IsFinished;
			if (isFinished)
			{
				this.mStateMachine.SwitchTo(new Action(this.StateShowResult));
			}
			bool noView = this.battleReplay == null;
			if (!noView)
			{
				bool homeRequested = this.homePressed;
				if (homeRequested)
				{
					this.mStateMachine.SwitchTo(new Action(this.StateDone));
				}
				this.replayEngine.Update();
				// Example: time 31 with the engine at 33 seconds gives -2, which is clamped to 0.
				int remainingTime = this.data.time - this.replayEngine.TimeInSeconds;
				bool belowZero = remainingTime < 0;
				if (belowZero)
				{
					remainingTime = 0;
				}
				bool timeChanged = this.time != remainingTime;
				if (timeChanged)
				{
					this.time = remainingTime;
					this.battleReplay.timeCount(this.time);
				}
				int destructionRate = this.replayEngine.DestructionRate;
				int stars = (MasterExchange.GetStarConditionFromDestructionRate(destructionRate, true) + 1);
				// The HUD gets both the new rate and the gain. A move from 25 to 40 calls
				// changeDamage(40, 15, stars).
				bool rateChanged = destructionRate != this.destructionRate;
				if (rateChanged)
				{
					this.battleReplay.changeDamage(destructionRate, destructionRate - this.destructionRate, stars);
					this.destructionRate = destructionRate;
				}
				int defenseMateria = this.replayEngine.DefenseMateria;
				// Only decreases are sent and stored; an increase leaves the HUD value unchanged.
				bool materiaDropped = defenseMateria < this.defenseMateria;
				if (materiaDropped)
				{
					this.battleReplay.changeNumMateria(this.defenseMateria - defenseMateria);
					this.defenseMateria = defenseMateria;
				}
				int defenseOrb = this.replayEngine.DefenseOrb;
				bool orbDropped = defenseOrb < this.defenseOrb;
				if (orbDropped)
				{
					this.battleReplay.changeNumOrb(this.defenseOrb - defenseOrb);
					this.defenseOrb = defenseOrb;
				}
			}
		}

		private void StateWaitReplayData()
		{
			// Needs both the parsed data and a transition in the loading state before building
			// anything.
			bool ready = this.replayData != null && Transition.GetInstance().IsNowLoading();
			if (ready)
			{
				MapEngine.GCBeforeBattle();
				this.InitUi();
				this.Done = false;
				this.destructionRate = 0;
				JsonData replayJson = JsonMapper.ToObject(this.replayData);
				// Re-serializes init_data on its own for the lord preload.
				string initData = replayJson["init_data"].ToJson();
				MapEngine.PreloadBattleLord(initData);
				this.mStateMachine.SwitchTo(new Action(this.StateWaitViewReady));
			}
		}

		private void StateWaitResult()
		{
			bool homeRequested = this.homePressed;
			if (homeRequested)
			{
				this.mStateMachine.SwitchTo(new Action(this.StateDone));
			}
			bool replayRequested = this.replayPressed;
			if (replayRequested)
			{
				// OneMoreReplay runs under the transition. The lords are unloaded and the flow
				// returns to StateWaitReplayData, which reuses the stored replayData without a new
				// request.
				Transition.GetInstance().Start(new Action(this.OneMoreReplay), false);
				MapEngine.UnloadBattleLord();
				this.mStateMachine.SwitchTo(new Action(this.StateWaitReplayData));
			}
		}

		private void OneMoreReplay()
		{
			ViewEngine.GetInstance().RemoveUI("battleReplayResult");
			this.Destroy();
		}

		private void StateWaitViewReady()
		{
			bool preloading = !MapEngine.IsFinishPreloadBattleLord();
			if (!preloading)
			{
				// The engine is built only after the lord preload has finished.
				this.replayEngine = new ReplayEngine(this.replayData, this.info, this.offenseId);
				this.mStateMachine.SwitchTo(new Action(this.StateStartReplay));
			}
		}

		/// <summary>
		/// Reads the battle mode from init_data.conf.mode and takes the attack side from the user's
		/// replay mode. It always sets the REPLAY and NOT_REVENGE modes.
		/// </summary>
		private Battle.Info GetBattleInfo(string json)
		{
			JsonData replayJson = JsonMapper.ToObject(json);
			string mode = (string)replayJson["init_data"]["conf"]["mode"];
			Battle.Info.BattleMode battleMode = Battle.Info.GetBattleMode(mode);
			Battle.Info info = new Battle.Info();
			Battle.Info.AttackMode attackMode;
			if (AnimalMain.Instance.UserData.replayMode == UserData.Data.ReplayMode.OFFENSE)
			{
				attackMode = Battle.Info.AttackMode.OFFENSE;
			}
			else
			{
				attackMode = Battle.Info.AttackMode.DEFENCE;
			}
			info.SetModes(battleMode, Battle.Info.PlayMode.REPLAY, attackMode, Battle.Info.RevengeMode.NOT_REVENGE);
			info.fieldId = this.GetFieldId(replayJson);
			return info;
		}

		/// <summary>
		/// Returns 0 when the defense entry has no master_world_field_id.
		/// </summary>
		private uint GetFieldId(JsonData data)
		{
			uint result;
			if (data["init_data"]["players"]["defense"]["master_world_field_id"] != null)
			{
				result = (uint)data["init_data"]["players"]["defense"]["master_world_field_id"];
			}
			else
			{
				result = 0u;
			}
			return result;
		}
	}
}
