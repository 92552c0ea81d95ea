/*
 * Builds the client-side player state (map, config, player and battle log) from a login JSON
 * payload and connects it to the building engine and to server commands. Load constructs these
 * parts in dependency order and subscribes to resource changes. SetBuildingEngine must then be
 * called once to give map objects their engine ids and bind alchemist houses to their targets;
 * alchemist allocation and FindById depend on those ids. Entering a paid battle debits materia
 * locally, and crystal for any shortfall, before the start command is queued with before and after
 * balances. Chat, replay and move requests go through the shared communication engine, and their
 * callbacks parse the JSON reply and update donations or union units before calling the caller
 * back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jalsato.Ville;		
using Jalsato.Ville.LitJson;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.ServerAPI;
using Facebook;

namespace Jalsato.Service.Susanoo.UserData
{
	public partial class Data
	{
		private const string LOGIN_PERMISSIONS = "email,publish_actions";
		private const string GET_FRIENDS_ENDPOINT = "me/friends?fields=installed,picture";
		private const string GET_PERMISSIONS_ENDPOINT = "me/permissions";
		private const uint PLAYER_LEVEL = 10;

		private const byte TYPE_MATERIA = 0;    
		private const byte TYPE_ORB = 1;    
		private const byte TYPE_CRYSTAL = 2;    
		private const byte TYPE_HARD_CURRENCY = 3;
		private const long USE_INTERVAL = 86400;
		private const float APPEAR_BALLOON_PERCENT = 0.5f;
		private const int MAX_REWARD_NUMBER = 3;
		private const uint DEFAULT_UNION_LEAGUE_ID = 1;
		private const uint UNION_NAME_MAX_LENGTH = 14;
		private const uint UNION_DESCRIPTION_MAX_LENGTH = 66;
		private const ulong UNION_JOIN_WAITING_ID = ulong.MaxValue;

		/// <summary>
		/// Static, so every Data instance shares it, including one created by a later Load.
		/// </summary>
		private static FacebookState facebookState = FacebookState.NotInitialized;
		private bool cachedCodeDataSuccess = false;
		private bool isSendingCode = false;
		private bool gpgsAuthenticating = false;

		private List<Map.AlchemistHouse> alchemistHouseList = new List<Map.AlchemistHouse>();
		/// <summary>
		/// Entries line up by index with the TYPE_ byte constants above, so
		/// TypePayment[TYPE_CRYSTAL] is "crystal".
		/// </summary>
		private readonly string[] TypePayment = { "materia", "orb", "crystal", "HC" };

		private ListEx<Ui.FriendListUserData> cachedFriends = null;
		public Data.ChangeAlchemistHandler changeAlchemistHandler;
		private Player player = null;
		private Map map = null;
		private Conf conf = null;
		private BattleLog battleLog = null;
		private ShopData shopData = null;
		private long lastUpdate = 0;
		public Data.LobbyChat lobbyChat = new Data.LobbyChat();
		private BuildingEngine buildingEngine = null;
		private Dictionary<uint, ServerAPI.Mission.Status> missionCache = null;
		public Data.LobbyInfo.AddUser addUser;
		public Data.LobbyInfo.UpdateUser updateUser;
		public Data.LobbyInfo.RemoveUser removeUser;
		public Data.LobbyInfo.SetReady setReady;
		public Data.LobbyInfo.UnsetReady unsetReady;
		public Data.GoToBattle goToBattle;
		public Data.DismissLobby dismissLobby;
		private Data.LobbyInfo lobbyInfo = null;
		private Action<MyLeagueData> onReceiveMyLeague_ = null;
		private Action<Ui.RankRefreshData> onReceiveRankData = null;
		private int REINFORCEMENT_ELAPSE = 20 * 60;
		/// <summary>
		/// Keyed by the donation's target player id and rebuilt on each GetUnionChat reply that has
		/// a nonzero union_id; if an id repeats in a reply, the last quantity wins.
		/// </summary>
		public readonly Dictionary<ulong, uint> donations = new Dictionary<ulong, uint>();
		private List<Data.Borders> borders = new List<Borders>();
		private int selfRanking = 0;
		private uint displayingLeagueId = 0;
		private uint displayingUnionLeagueId = 0;
		private HashSet<int> tappedFullMateriaMineList = new HashSet<int>();
		private Data.CampaignType campaignType = Data.CampaignType.NotClassified;
		private SerialCodeData cachedCodeData = null;
		private List<ulong> toastedMsgId = new List<ulong>();
		private string unionUpdateMessage;
		public Jalsato.Service.Susanoo.UserData.BudgeNumberChange budgeNumberChange;
		public Jalsato.Service.Susanoo.UserData.ShopNewNumberChange shopNewNumberChange;

		/// <summary>
		/// Materia, Orb and Crystal read straight through to player, which stays null until Load
		/// assigns it.
		/// </summary>
		public Materia Materia
		{
			get { return player.materia; }
		}
		public Orb Orb
		{
			get { return player.orb; }
		}
		public Crystal Crystal
		{
			get { return player.crystal; }
		}

		public Data ()
		{
		}

		/// <summary>
		/// The order matters: the map is built first because the Player constructor takes it, and
		/// the battle log comes after the player because it reads the player's id and name.
		/// map.OnLoad runs only once all three exist.
		/// </summary>
		public static Data Load(string json)
		{
			JsonData jsonData = JsonMapper.ToObject(json);

			Data userData = new Data ();
			userData.map = new Map (jsonData ["map"]);
			userData.conf = new Conf (jsonData ["conf"]);
			userData.player = new Player(jsonData["player"], userData.map);
			userData.battleLog = new BattleLog(jsonData["battle_log"], userData.GetPlayerId(), userData.GetPlayerName());
			userData.map.OnLoad ();

			// Storage limits come from the map's summed capacities and are set before the change
			// handlers are subscribed.
			userData.player.materia.SetLimit (userData.map.CountSumMateria ());
			userData.player.orb.SetLimit (userData.map.CountSumOrb ());

			userData.player.materia.changeEvent += userData.OnMateriaChange;
			userData.player.orb.changeEvent += userData.OnOrbChange;

			userData.InitRune();

			userData.SetMasterToLords();

			userData.SetSoldierReadyNotification();

			// Leaderboard and achievement updates run only in "building" mode. This comparison is
			// case-sensitive, unlike the one in IsVisitMode.
			if(userData.conf.mode == "building")
			{
				userData.UpdateLeaderboardAndTrophies();
				userData.UpdateAchievementsMap();
				userData.UpdateAchievementsPalaceLevel();
				userData.UpdateAchievementsLeague();
			}

			return userData;
		}

		/// <summary>
		/// Only the first engine is kept, and any later call returns without effect. Each map
		/// object's (x, y) position is looked up in the engine. An object with no match gets a
		/// logged error and keeps its previous id.
		/// </summary>
		public void SetBuildingEngine(BuildingEngine buildingEngine)
		{
			if (this.buildingEngine != null)
			{
				return;
			}

			this.buildingEngine = buildingEngine;
			// must fillize building engine id.
			foreach(Map.MapObject mapObject in map.objects)
			{
				Vector3 pos = new Vector3((float)mapObject.x, (float)mapObject.y, 0.0f);
				var id = buildingEngine.GetIdByPosition(ref pos);
				if (id < 0)
				{
					ErrorEngine.LogError("cannot find map object for field_layout_id="+mapObject.field_layout_id);
					continue;
				}
				mapObject.SetId(id);
			}
			// Runs after every SetId so that FindById and the id lookups in alchemist allocation
			// see the engine ids.
			map.UpdateIdLookup();
			// Alchemist targets are resolved by field_layout_id, so this step does not depend on
			// an engine id being found for the target.
			InitAlchemistList();
			player.materia.Refresh();
			player.orb.Refresh();
			// A pending unit upgrade puts the training center into UnitUpgrading with the server's
			// end time.
			if (player.unit_upgrade_info != null)
			{
				Map.MapObject trainingCensor = map.GetTrainingCenter();
				trainingCensor.SetState(Map.MapObject.State.UnitUpgrading);
				trainingCensor.SetEndTime(player.unit_upgrade_info.end_time);
			}
		}

		/// <summary>
		/// Passes the engine stored by SetBuildingEngine, which is null before that call.
		/// </summary>
		public void DeployUnits()
		{
			SetPluginLord();
			player.DeploySoldier(buildingEngine);
		}

		/// <summary>
		/// Reports (idle houses, total houses) to the handler. For example, with three houses and
		/// one of them assigned a target, the handler receives (2, 3).
		/// </summary>
		private void UpdateAlchemist()
		{
			if (changeAlchemistHandler != null)
			{
				changeAlchemistHandler(CountIdleAlchemist(), alchemistHouseList.Count);
			}
		}

		private int CountIdleAlchemist()
		{
			int count = 0;
			foreach (Map.AlchemistHouse alchemistHouse in alchemistHouseList)
			{
				if (alchemistHouse.Target == null)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Rebuilds the house list and then restores each saved assignment. A
		/// target_field_layout_id of 0 means the house has no target, and a nonzero id that matches
		/// no map object throws.
		/// </summary>
		private void InitAlchemistList()
		{
			UpdateAlchemistList();
			foreach (Map.AlchemistHouse house in alchemistHouseList)
			{
				if (house.target_field_layout_id != 0)
				{
					Map.MapObject target = map.objects.Find(i => i.field_layout_id == house.target_field_layout_id);
					if (target == null) throw new InvalidOperationException("no target for alchemist house " + house);
					house.SetTarget(target);
				}
			}
			UpdateAlchemist();
		}

		/// <summary>
		/// Clears the list and refills it with every map object that is an AlchemistHouse, then
		/// notifies the handler with the new counts.
		/// </summary>
		private void UpdateAlchemistList()
		{
			alchemistHouseList.Clear();
			foreach (Map.MapObject b in map.objects)
			{
				if ((b as Map.AlchemistHouse) != null)
				{
					alchemistHouseList.Add(b as Map.AlchemistHouse);
				}
			}
			UpdateAlchemist();
		}

		/// <summary>
		/// The engine picks the house by the target's engine id. A negative result, or an id that
		/// is not in alchemistHouseList, throws before any state changes.
		/// </summary>
		private Map.AlchemistHouse AllocateAlchemist(Map.MapObject target) {
			int houseId = buildingEngine.AllocateAlchemist(target.id);
			if (houseId < 0) throw new InvalidOperationException("no alchemist to allocate for " + target);
			Map.AlchemistHouse house = alchemistHouseList.Find(i => i.id == houseId);
			if (house == null) throw new InvalidOperationException("no alchemist house for id " + houseId);
			house.SetTarget(target);
			UpdateAlchemist();
			return house;
		}

		private void ReleaseAlchemist(Map.MapObject target) {
			// Matches by reference to the target object. The local house is freed before the
			// engine slot, and then the handler is notified.
			Map.AlchemistHouse house = alchemistHouseList.Find(i => i.Target == target);
			if (house == null) throw new InvalidOperationException("no alchemist house whose alchemist is working for " + target);
			house.Free();
			buildingEngine.FreeAlchemist(house.id);
			UpdateAlchemist();
		}

		/// <summary>
		/// The first pass skips houses working on nature objects. If that pass finds no free house
		/// but does find a busy non-nature target, that target is returned. Only when every busy
		/// house is on a nature object does a second pass run over all types. For example, with two
		/// houses both clearing nature objects, the first pass leaves target null and the second
		/// pass picks the cheaper one. If no target is found even then, the method throws.
		/// </summary>
		private bool HasFreeAlchemistInternal(out uint crystalToFree, out Map.MapObject target)
		{
			bool result = HasFreeAlchemistInternal(out crystalToFree, out target, (MasterFieldObject.ObjectType?)MasterFieldObject.ObjectType.NATURE_OBJECT);
			if (result) return true;
			// if all alchemist is busy about nature object, this method will be called again to seek targets in total.
			if (target != null) return result;
			result = HasFreeAlchemistInternal(out crystalToFree, out target, null);
			if (target == null) throw new System.InvalidOperationException("no alchemist");
			return result;
		}

		/// <summary>
		/// Returns true as soon as any house has no target; in that case target is null and
		/// crystalToFree is 0. Otherwise it picks the busy object with the lowest
		/// RequiredCrystalToFinishState. Idle objects, objects of exceptionType and objects whose
		/// end_time is not after the server time are skipped. crystalToFree stays uint.MaxValue if
		/// nothing qualifies.
		/// </summary>
		private bool HasFreeAlchemistInternal(out uint crystalToFree, out Map.MapObject target, MasterFieldObject.ObjectType? exceptionType)
		{
			target = null;
			crystalToFree = 0;
			uint minimum = uint.MaxValue;
			long serverTime = GetServerTime();
			foreach (Map.AlchemistHouse house in alchemistHouseList)
			{
				Map.MapObject mapObject = house.Target;
				if (mapObject == null) return true;
				if (exceptionType != null && (mapObject.masterFieldObject.Type == (MasterFieldObject.ObjectType)exceptionType)) continue;
				if (mapObject.state == Map.MapObject.State.Idle) continue;
				if (!(mapObject.end_time > serverTime)) continue;
				uint required = RequiredCrystalToFinishState(mapObject);
				if (minimum > required)
				{
					minimum = required;
					target = mapObject;
				}
			}
			crystalToFree = minimum;
			return false;
		}

		/// <summary>
		/// Passing 0 for both ids makes RequestPvpBattle take the paid PvP path.
		/// </summary>
		public void RequestRandomBattle(RtsClient rts, out long timeoutSchedule, Action<string> func)
		{
			ulong targetPlayerId = 0;
			ulong battleId = 0;
			RequestPvpBattle(rts, targetPlayerId, battleId, out timeoutSchedule, func);
		}

		public void RequestRevengeBattle(RtsClient rts, ulong targetPlayerId, ulong battleId, out long timeoutSchedule, Action<string> func)
		{
			RequestPvpBattle(rts, targetPlayerId, battleId, out timeoutSchedule, func);
		}

		/// <summary>
		/// If either id is 0, the battle is paid PvP; only when both are nonzero is it a free
		/// revenge battle. Balances are debited before anything is sent. When the RTS connection is
		/// off, timeoutSchedule is 0 and no command is queued, but the debit has already happened.
		/// </summary>
		private void RequestPvpBattle(RtsClient rts, ulong targetPlayerId, ulong battleId, out long timeoutSchedule, Action<string> func)
		{
			long materiaBefore, materiaAfter, orbBefore, orbAfter, crystalBefore, crystalAfter;
			if (targetPlayerId == 0 || battleId == 0)
			{
				EnterPvpBattleMode(out materiaBefore, out materiaAfter, out orbBefore, out orbAfter, out crystalBefore, out crystalAfter);
			}
			else
			{
				EnterRevengeBattleMode(out materiaBefore, out materiaAfter, out orbBefore, out orbAfter, out crystalBefore, out crystalAfter);
			}

			if (SusanooConstants.USE_RTS_CONNECTION)
			{
				timeoutSchedule = Rts.GetTimeoutTime(0);
				var command = new RtsBattlePlayerStart();
				command.request.target_player_id = targetPlayerId;
				command.request.client_data.event_time = GetServerTime();
				command.request.client_data.materia_before = materiaBefore;
				command.request.client_data.materia_after = materiaAfter;
				command.request.client_data.orb_before = orbBefore;
				command.request.client_data.orb_after = orbAfter;
				command.request.client_data.crystal_before = crystalBefore;
				command.request.client_data.crystal_after = crystalAfter;
				command.request.client_data.revenge_battle_id = battleId;
				command.onReceivedPvp = func;
				SusanooCommunicationEngine.GetInstance().AddCommand(command);
			}
			else
			{
				timeoutSchedule = 0;
			}
		}

		/// <summary>
		/// The price is derived from the palace level, and enough is true when the price is less
		/// than or equal to the current materia.
		/// </summary>
		public void CanPurchasePvp(out int price, out bool enough)
		{
			price = Converter.PalaceLevelToMateria(map.GetPalaceLevel());
			enough = price <= player.materia.Value;
		}

		/// <summary>
		/// Before and after values start equal, so untouched resources report no change. If materia
		/// falls short, all of it is spent and the remainder is converted to a crystal cost. For
		/// example, with a price of 1000 and 600 materia, materia drops to 0 and crystal drops by
		/// MateriaToCrystal(400). Orb is never changed here.
		/// </summary>
		public void EnterPvpBattleMode(out long materiaBefore, out long materiaAfter, out long orbBefore, out long orbAfter
		                                               , out long crystalBefore, out long crystalAfter)
		{
			int price;
			bool isEnough;
			CanPurchasePvp(out price, out isEnough);

			materiaBefore = materiaAfter = player.materia.Value;
			orbBefore = orbAfter = player.orb.Value;
			crystalBefore = crystalAfter = player.crystal.Value;
			if (!isEnough)
			{
				// insufficient materia is avoided below, but check it here for safety.
				if (price <= player.materia.Value) throw new InvalidOperationException("Player can pay pvp battle cost");
				int lackMateria = (int)Converter.MateriaToCrystal(price - player.materia.Value);
				player.materia.Subtract(player.materia.Value);
				materiaAfter = player.materia.Value;
				player.crystal.Subtract(lackMateria);
				crystalAfter = player.crystal.Value;
			}
			else
			{
				player.materia.Subtract(price);
				materiaAfter = player.materia.Value;
			}
		}

		/// <summary>
		/// Revenge battles cost nothing, so each before value equals its after value.
		/// </summary>
		public void EnterRevengeBattleMode(out long materiaBefore, out long materiaAfter, out long orbBefore, out long orbAfter
		                                                   , out long crystalBefore, out long crystalAfter)
		{
			materiaBefore = materiaAfter = player.materia.Value;
			orbBefore = orbAfter = player.orb.Value;
			crystalBefore = crystalAfter = player.crystal.Value;
		}

		public ReplayMode replayMode { get; set; }

		public ListEx<BattleLogData> GetBattleLogData(bool isAttackLog)
		{
			return isAttackLog ? battleLog.OffenseLog : battleLog.DefenseLog;
		}

		/// <summary>
		/// Only the offense log is searched. The outputs are never null: when the battle or ally is
		/// missing, or an ally array is null, an empty list is returned in its place.
		/// </summary>
		public void GetBattleUnitData(ulong playerId, ulong battleId, out ListEx<BattleLogUnitData> lordDataArr, out ListEx<BattleLogUnitData> soldierDataArr, out ListEx<BattleLogUnitData> unionDataArr)
		{
			lordDataArr = new ListEx<BattleLogUnitData>();
			soldierDataArr = new ListEx<BattleLogUnitData>();
			unionDataArr = new ListEx<BattleLogUnitData>();

			BattleLogData log = battleLog.OffenseLog.Find(l => l.battleId == battleId);
			if (log == null) return;
			BattleLogAllyData ally = log.battleLogAllyData.Find(a => a.playerId == playerId);
			if (ally == null) return;

			lordDataArr = ally.lordDataArr != null ? ally.lordDataArr : lordDataArr;
			soldierDataArr = ally.soldierDataArr != null ? ally.soldierDataArr : soldierDataArr;
			unionDataArr = ally.unionDataArr != null ? ally.unionDataArr : unionDataArr;
		}

		#region Multi
		/// <summary>
		/// Returns one entry per ally in the matching offense battle, or an empty list if the
		/// battle id is not in the offense log.
		/// </summary>
		public ListEx<MultiBattleLogData> GetMultiBattleLogData(ulong battleId)
		{
			var multiBattleLogDataList = new ListEx<MultiBattleLogData>();

			BattleLogData log = battleLog.OffenseLog.Find(l => l.battleId == battleId);
			if (log == null) return multiBattleLogDataList;

			foreach (var ally in log.battleLogAllyData)
			{
				MultiBattleLogData multiBattleLogData = new MultiBattleLogData();
				multiBattleLogData.isSelf = (ally.playerId == GetPlayerId());			// 自分の情報かどうか
				multiBattleLogData.playerId = ally.playerId;							// プレイヤーID
				multiBattleLogData.percentNum = ally.destructionRate;					// 破壊率
				multiBattleLogData.userName = ally.userName;							// ユーザ名
				multiBattleLogDataList.Add(multiBattleLogData);
			}

			return multiBattleLogDataList;
		}
		#endregion

		#region Replay
		/// <summary>
		/// The offense log is checked first and then the defense log. The attack flag passed to
		/// onReceive tells the caller which log matched. An id found in neither log throws before
		/// any request is queued.
		/// </summary>
		public void RequestReplayData(ulong battleId, Action<string, bool> onReceive)
		{
			bool attack = true;
			BattleLogData log = battleLog.OffenseLog.Find(d => (d.battleId == battleId));
			if (log == null)
			{
				attack = false;
				log = battleLog.DefenseLog.Find(d => (d.battleId == battleId));
			}
			if (log == null) throw new ArgumentException("no battle log for " + battleId);

			var command = new BattlePlayerReplay();
			command.request.battle_id = battleId;
			command.onReceive = (json) =>
			{
				if (onReceive != null)
				{
					onReceive(json, attack);
				}
			};
			SusanooCommunicationEngine.GetInstance().AddCommand(command);
		}
		#endregion

		/// <summary>
		/// The static Player.CheckedInvadedLog makes this report only once. The flag is set before
		/// scanning, so a call that finds nothing still suppresses later checks. Defense entries
		/// with battleTime at or after the last login are collected and their trophy changes
		/// summed; for example, -10 and -5 give -15. result is filled even when the list is empty,
		/// and the method returns true only if at least one entry was found.
		/// </summary>
		public bool IsInvaded(out AlertBattleResultData result)
		{
			result = null;

			if (Player.CheckedInvadedLog) return false;
			Player.CheckedInvadedLog = true;

			ListEx<InvadedData> data = new ListEx<InvadedData>();
			int tropheyResult = 0;
			foreach(BattleLogData battleLogData in battleLog.DefenseLog)
			{
				if (battleLogData.battleTime < conf.lastLoginTime) continue;
				InvadedData invadedData = new InvadedData();
				invadedData.enemyName = battleLogData.enemyName;
				invadedData.enemyTrophy = battleLogData.trophyNum;
				invadedData.invadedTime = battleLogData.battleTime;
				data.Add(invadedData);
				tropheyResult += battleLogData.resultTrophyNum;
			}

			result = new AlertBattleResultData();
			result.invadedData = data;
			result.playerResultTrophy = tropheyResult;

			return data.Count > 0;
		}

		#region Login Bonus & Lost Data
		public bool IsLoginDuration7()
		{
			// True only when the duration is exactly 7.
			return player.campaign.login.meta.duration == 7 ? true : false;
		}

		public string GetLoginBonusDescription()
		{
			return player.campaign.login.meta.description;
		}

		/// <summary>
		/// Throws when there is no campaign. When there is no login campaign, the outputs stay
		/// null, 0 and 0. The array is sized by duration, and IsCorrectFormat checks that duration
		/// against the reward count before the array is filled.
		/// </summary>
		public void GetLoginRewardData(out LoginBonus.BonusData[] bonusDataArr, out int restDayNum, out int nowDayNum)
		{
			bonusDataArr = null;
			restDayNum = 0;
			nowDayNum = 0;
			Player.Campaign campaign = player.campaign;
			if (campaign == null) throw new ArgumentException("[login bonus] there is no login bonus data");
			if (campaign.login != null)
			{
				if (!campaign.login.meta.IsCorrectFormat())
				{
					throw new ArgumentException("[login bonus] duration count ("+campaign.login.meta.duration+") is not same as rewards count ("+campaign.login.meta.rewards.Count+")");
				}

				int pos = 0;
				bonusDataArr = new LoginBonus.BonusData[ campaign.login.meta.duration ];

				nowDayNum = campaign.login.progress.login_sum;
				restDayNum = campaign.login.meta.duration - nowDayNum;
				foreach (var reward in campaign.login.meta.rewards)
				{
					// Day numbers are 1-based, and a day is flagged as received only when it comes
					// before today. With login_sum 3 and duration 7, restDayNum is 4, days 1 and 2
					// are flagged, and day 3 is not.
					bonusDataArr[pos] = new LoginBonus.BonusData(
						pos+1, reward.TypeToString(), reward.quantity, pos < nowDayNum-1);
					pos++;
				}
			}
		}

		/**
		* ログインボーナスとして指定されているアイテムリストからタイプを抜き出す
		* 
		*/
		public void GetTodayLoginRewardInfo(out string bonusType, out int bonusNum, out int limitDay)
		{
			// The type and quantity come from progress, not from the meta reward list. limitDay is
			// 180 only for crystal rewards and 0 otherwise, and all outputs keep their defaults
			// when there is no login campaign.
			bonusType = null;
			bonusNum = 0;
			limitDay = 0;
			Player.Campaign.Login login = player.campaign.login;
			if (login == null) return;
			bonusType = login.progress.TypeToString();
			bonusNum = login.progress.quantity;
			if (login.progress.type == Data.RewardType.Crystal)
			{
				limitDay = 180;
			}
		}

		/**
		* ログインボーナスの取得キャンペーンにデータが入っているか?
		* 
		*/
		public bool IsLoginBonusTarget()
		{
			return (player.campaign.login != null);
		}

		/// <summary>
		/// After this, IsLoginBonusTarget returns false and GetTodayLoginRewardInfo returns its
		/// defaults.
		/// </summary>
		public void ClearPlayerCampaignLoginData()
		{
			player.campaign.login = null;
		}
		#endregion

		#region Alliance

		#region Alliance Chat
		/// <summary>
		/// Replaces the player's union units completely, but only when the payload carries them; a
		/// null value leaves the current units in place.
		/// </summary>
		private void AddUnionUnitsIfNecessary(Jalsato.Ville.LitJson.JsonData unionUnits)
		{
			if(unionUnits != null)
			{
				player.union_unit.Clear();
				player.AddUnionUnits(unionUnits);
			}
		}

		/// <summary>
		/// offset and limit are passed back to onReceive so the caller can match each reply to its
		/// request. When union_id is 0, no records are parsed, donations is left untouched, and the
		/// callback receives an empty list.
		/// </summary>
		public void GetUnionChat(uint offset, uint limit, OnUnionChatDataReceiveByRange onReceive)
		{
			UnionChatRangeGet cmd = new UnionChatRangeGet();
			cmd.request.offset = offset;
			cmd.request.limit = limit;
			cmd.onReceive = delegate(string payload)
			{
				JsonData jsonData = JsonMapper.ToObject(payload);
				UnionChatData unionChatData = UnionChatData.Load(jsonData);
				List<ChatData> chatDataList = new List<ChatData>();
				if (unionChatData.union_id != 0)
				{
					for (int i = 0; i < jsonData["record"].Count; i++)
					{
						JsonData chat = jsonData["record"][i];
						ChatData chatData = ChatData.Load(chat);
						chatDataList.Add(chatData);
					}
					// Cleared before refilling so that players missing from this reply do not keep
					// stale quantities.
					donations.Clear();
					if (jsonData["donations"] != null)
					{
						for (int i = 0; i < jsonData["donations"].Count; i++)
						{
							JsonData donation = jsonData["donations"][i];
							DonationData donationData = DonationData.Load(donation);
							donations[donationData.target_player_id] = donationData.quantity;
						}
					}
				}
				onReceive(unionChatData, chatDataList, offset, limit);
			};
			SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
		}

		/// <summary>
		/// A null or empty comment fails at once without a server call. Otherwise moderation checks
		/// the text asynchronously; a rejection reports false, and the error message is not passed
		/// on. An accepted comment is sent, and it counts as success only if the reply's union_id
		/// is nonzero.
		/// </summary>
		public void CommentUnionChat(string comment, Action<bool> onReceive)
		{
			if (string.IsNullOrEmpty(comment))
			{
				onReceive(false);
				return;
			}

			Moderation.Instance.ValidateWord(comment, delegate(bool success, string errorMessage)
			{
				if(success)
				{
					UnionChatAdd chatCmd = new UnionChatAdd();
					chatCmd.request.comment = comment;
					chatCmd.onReceive = delegate (string payload)
					{
						JsonData jsonData = JsonMapper.ToObject(payload);
						if ((ulong)jsonData["union_id"] != 0)
						{
							onReceive(true);
						}
						else
						{
							onReceive(false);
						}
					};
					SusanooCommunicationEngine.GetInstance().AddCommand(chatCmd);
				}
				else
				{
					onReceive(false);
				}
			});
		}

		/// <summary>
		/// Since uses UnionChatNewGet and Before uses UnionChatOldGet, both anchored on the record
		/// identified by the timestamp and player id.
		/// </summary>
		public void GetUnionChatSince(ulong timeStamp, ulong playerId, uint limit, OnUnionChatDataReceiveByTime onReceive)
		{
			GetUnionChatInternal(true, timeStamp, playerId, limit, onReceive);
		}

		public void GetUnionChatBefore(ulong timeStamp, ulong playerId, uint limit, OnUnionChatDataReceiveByTime onReceive)
		{
			GetUnionChatInternal(false, timeStamp, playerId, limit, onReceive);
		}

		/// <summary>
		/// Parses records the same way as GetUnionChat but leaves donations alone. Each
		/// reinforcement_update entry that carries union_unit replaces the player's union units, so
		/// the last such entry in the reply wins. The anchor and limit are passed back to the
		/// callback.
		/// </summary>
		private void GetUnionChatInternal(bool isNew, ulong timeStamp, ulong playerId, uint limit, OnUnionChatDataReceiveByTime onReceive)
		{
			UnionChatGetBase cmd;
			if (isNew)
			{
				cmd = new UnionChatNewGet();
			}
			else
			{
				cmd = new UnionChatOldGet();
			}
			cmd.request.base_record_microtime = timeStamp;
			cmd.request.base_record_player_id = playerId;
			cmd.request.limit = limit;
			cmd.onReceive = delegate(string payload)
			{
				JsonData jsonData = JsonMapper.ToObject(payload);
				UnionChatData unionChatData = UnionChatData.Load(jsonData);
				List<ChatData> chatDataList = new List<ChatData>();
				List<ReinforcementData> reinforcementDataList = new List<ReinforcementData>();
				if (unionChatData.union_id != 0)
				{
					for (int i = 0; i < jsonData["record"].Count; i++)
					{
						JsonData chat = jsonData["record"][i];
						ChatData chatData = ChatData.Load(chat);
						chatDataList.Add(chatData);
					}
					if (jsonData["reinforcement_update"] != null)
					{
						for (int i = 0; i < jsonData["reinforcement_update"].Count; i++)
						{
							JsonData reinforcement = jsonData["reinforcement_update"][i];
							ReinforcementData reinforcementData = ReinforcementData.Load(reinforcement);
							reinforcementDataList.Add(reinforcementData);
							AddUnionUnitsIfNecessary(reinforcement["union_unit"]);
						}
					}
				}
				onReceive.Invoke(unionChatData, chatDataList, reinforcementDataList, timeStamp, playerId, limit);
			};
			SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
		}
		#endregion Alliance Chat

		#endregion
		/// <summary>
		/// Returns 0 when there is no current season.
		/// </summary>
		public uint GetSeasonId()
		{
			if (conf.current_season == null)
			{
				return 0;
			}
			return conf.current_season.id;
		}

		/// <summary>
		/// Compares case-insensitively, unlike the "building" check in Load.
		/// </summary>
		public bool IsVisitMode()
		{
			return conf.mode.ToLower()=="visit";
		}

		public Map.MapObject FindFieldObject(int mapObjectId)
		{
			return map.FindById(mapObjectId);
		}

		public Map.MapObject Palace
		{
			get
			{
				return map.Palace;
			}
		}

		/// <summary>
		/// Returns the first materia mine in map object order and throws if the map has none.
		/// </summary>
		public Map.MapObject GetMateriaMine()
		{
			foreach(Map.MapObject mapObject in map.objects)
			{
				if (mapObject.masterFieldObject.IsMateriaMine()) return mapObject;
			}
			throw new System.InvalidOperationException("no materia mine");
		}

		/**
	 * slideストロークによりユーザーがフィールドオブジェクトを移動させた時にサーバに通知する。
	 * @param mapObjectId 移動したmapObjectのid
	 * @param grid 移動位置（見た目の中心のグリッド（右肩）)
	 */
		public void MoveFieldObject(int mapObjectId, Grid grid)
		{
			Map.MapObject target = map.FindById(mapObjectId);
			if (target == null) throw new System.ArgumentException("invalid map object id " + mapObjectId);
			map.Move(mapObjectId, grid.x, grid.y);

			PlayerFieldObjectLayoutMove cmd = new PlayerFieldObjectLayoutMove();
			cmd.Add(target);
			SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
		}

		/// <summary>
		/// Forwards to AddFieldObjectInternal with 0 as its final argument and returns its Error
		/// unchanged.
		/// </summary>
		public Error AddFieldObject(int mapObjectId, uint masterFieldObjectId, Grid grid)
		{
			return AddFieldObjectInternal(mapObjectId, masterFieldObjectId, grid, 0);
		}

	}
}
