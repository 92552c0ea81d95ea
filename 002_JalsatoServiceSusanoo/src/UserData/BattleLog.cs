/*
 * Wraps one battle-log JSON payload and turns its "offense" and "defense" arrays into
 * BattleLogData lists, building each list only the first time its property is read. MakeList walks
 * each entry and resolves unit, union-flag, league and world-field names through master tables.
 * For "battle_abyss_gate" entries it also builds a per-player ally list, and it judges win or loss
 * from the star rating derived from the destruction rate. The payload and the player's own id and
 * name are stored at construction and read whenever a list is built. GetBattleLogNewNum counts new
 * defense entries until Check marks the log as seen; after that it returns 0.
 */
using System;
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.UserData {
public class BattleLog {
	ulong selfPlayerId;
	string selfName;
	ListEx<BattleLogData> offenseLog;
	ListEx<BattleLogData> defenseLog;
	/// <summary>
	/// Raw payload for both lists; it must hold an array under "offense" or "defense" by the time
	/// the matching property is first read.
	/// </summary>
	JsonData data;
	
	public BattleLog(JsonData data, ulong selfPlayerId, string selfName)
	{
		IsChecked = false;
		this.selfPlayerId = selfPlayerId;
		this.selfName = selfName;
		this.data = data;
	}
	
	public ListEx<BattleLogData> OffenseLog
	{
		get
		{
			// Built on the first read and cached, so later reads return the same list object.
			if (offenseLog == null) {
				offenseLog = MakeList ("offense");
			}
			return offenseLog;
		}
	}
	
	public ListEx<BattleLogData> DefenseLog
	{
		get
		{
			if (defenseLog == null) {
				defenseLog = MakeList ("defense");
			}
			return defenseLog;
		}
	}
	
	public bool IsChecked { get; private set; }
	
	ListEx<BattleLogData> MakeList(string key)
	{
		var log = data[key];
		var ret = new ListEx<BattleLogData>()
		{
		};
		// Only the exact key "offense" counts as attacking; DidWin uses this to pick its win rule.
		var isOffense = key == "offense";
		for (int i=0;i<log.Count;++i) {
			var log_i = log[i];
			var enemy = log_i["enemy"];
			// These lists are also handed to MakeAllyList as the player's own entry, so the battle
			// entry and the ally entry share the same list objects.
			var lordDataArr = MakeUnitList(log_i["lord"]);
			var soldierDataArr = MakeUnitList(log_i["unit"]);
			var unionDataArr = new ListEx<BattleLogUnitData> ();
			// When union_unit is true, one pseudo-unit for the union flag is added. It uses the
			// default flag id unless the entry carries a nonzero union_master_field_object_id.
			var isExistsUnionData = (bool)log_i["union_unit"];
			if (isExistsUnionData) {
				var defaultFieldId = MasterUnionFlag.GetDefaultId ();
				if (log_i ["union_master_field_object_id"] != null && (uint)log_i ["union_master_field_object_id"] != 0) {
					defaultFieldId = (uint)log_i ["union_master_field_object_id"];
				}
				var unionNameLwf = MasterUnionFlag.GetNameLwfById(defaultFieldId);
				unionDataArr.Add (MakeUnionInfo (unionNameLwf));
			}
			
			// Only abyss-gate entries get an ally list; every other mode leaves it null.
			var battleLogAllyData = (string)log_i["mode"] == "battle_abyss_gate" ? MakeAllyList (log_i["member"], selfPlayerId, selfName, (int)log_i["individual_destruction_rate"], lordDataArr, soldierDataArr, unionDataArr) : null;
			var destructionRate = (int)log_i["destruction_rate"];
			var masterUnionFlagId = (uint)enemy["union_master_field_object_id"];
			var unionFlagElem = MasterUnionFlag.Get(masterUnionFlagId);
			// A flag id with no master row yields an empty name rather than an error; the league
			// lookup below does the same.
			var nameLwf = unionFlagElem == null ? string.Empty : unionFlagElem.NameLwf;
			
			var personalLeagueId = (uint)enemy["personal_league_id"];
			var personalLegueElem = MasterPersonalLeague.Get (personalLeagueId);
			var personalLegueName = personalLegueElem == null ? String.Empty : personalLegueElem.NameLwf;
			var trophyNum = (int)enemy["player_trophy"];
			// A negative trophy count is logged and clamped to 0, so the displayed value never
			// drops below zero.
			if (trophyNum < 0) {
				ErrorEngine.LogError("negative trophy " + trophyNum);
				trophyNum = 0;
			}
			
			string enemyName = null;
			// If the enemy carries master_world_field_id, its display name comes from that world
			// field's master text instead of player_name.
			if (enemy ["master_world_field_id"] != null) {
				uint masterWorldFieldId = (uint)enemy ["master_world_field_id"];
				MasterWorldField.Element elem = MasterWorldField.Get (masterWorldFieldId);
				enemyName = MasterText.GetText (elem.Name);
			}
				
			// damageLv is the star count plus one, so 0 stars gives level 1 and 3 stars gives
			// level 4.
			var battleLogData = new BattleLogData()
			{
				battleId = (ulong)log_i["battle_id"],
				isWin = DidWin(destructionRate, isOffense, (string)log_i["mode"] == "battle_abyss_gate"),
				playerId = (ulong)enemy["player_id"],
				enemyName = (enemyName != null) ? enemyName : (string)enemy["player_name"],
				playerLeague = personalLegueName,
				unionName = (string)enemy["union_name"],
				unionFlag = nameLwf,
				trophyNum = trophyNum,
				resultOrbNum = (int)log_i["orb"],
				resultMateriaNum = (int)log_i["materia"],
				resultTrophyNum = (int)log_i["trophy_obtained"],
				lordDataArr = lordDataArr,
				soldierDataArr = soldierDataArr,
				unionDataArr = unionDataArr,
				battleLogAllyData = battleLogAllyData,
				damageNum = destructionRate,
				damageLv = GetStar(destructionRate) + 1,
				battleTime = (int)log_i["start_time"],
				isEnableReplay = (bool)log_i["replay_available"],
				isEnableRevenge = (bool)log_i["can_revenge"],
				isMulti = (string)log_i["mode"] == "battle_abyss_gate",
			};
			ret.Add(battleLogData);
		}
		// Comparing right against left sorts by start_time in descending order, newest first:
		// times 100, 300, 200 become 300, 200, 100.
		ret.Sort((left, right) => right.battleTime.CompareTo(left.battleTime));
		return ret;
	}

	ListEx<BattleLogUnitData> MakeUnitList(JsonData data)
	{
		var ret = new ListEx<BattleLogUnitData> ();
		for (int i = 0; i < data.Count; ++i) {
			var json = data [i];
			var masterFieldObjectId = (uint)json ["master_field_object_id"];
			var level = (int)json ["field_object_level"];
			// A missing quantity counts as one unit used.
			var num = (json ["quantity"] == null ? 1 : (int)json ["quantity"]);
			var log = new BattleLogUnitData () {
				name = MasterFieldObject.Get (masterFieldObjectId).NameLwf,
				lvNum = level,
				useNum = num,
			};
			ret.Add (log);
		}
		return ret;
	}
	
	/// <summary>
	/// Represents the union flag as a unit entry with fixed level 1 and count 1, so it can sit in
	/// the same list type as lords and soldiers.
	/// </summary>
	BattleLogUnitData MakeUnionInfo(string nameLwf)
	{
		var log = new BattleLogUnitData () {
			name = nameLwf,
			lvNum = 1,
			useNum = 1,
		};
		return log;
	}

	/// <summary>
	/// The player's own entry comes first, with the individual destruction rate and the caller's
	/// lists, including the union pseudo-unit. Each member then follows in JSON order with an empty
	/// union list.
	/// </summary>
	ListEx<BattleLogAllyData> MakeAllyList(JsonData data, ulong selfPlayerId, string selfPlayerName, int selfDestructionRate, ListEx<BattleLogUnitData> selfLordData, ListEx<BattleLogUnitData> selfSoldierData, ListEx<BattleLogUnitData> selfUnitData)
	{
		var battleLogAllyData = new ListEx<BattleLogAllyData> ();
		var logSelf = new BattleLogAllyData () {
			playerId = selfPlayerId,
			lordDataArr = selfLordData,
			soldierDataArr = selfSoldierData,
			unionDataArr = selfUnitData,
			destructionRate = selfDestructionRate,
			userName = selfPlayerName,
		};
		battleLogAllyData.Add (logSelf);
		
		for (int i = 0; i < data.Count; ++i) {
			var json = data [i];
			var playerId = (ulong)json ["player_id"];
			var individual_destruction_rate = (int)json ["individual_destruction_rate"];
			var name = (string)json ["name"];
			var lordArr = MakeUnitList (json ["lord"]);
			var soldierArr = MakeUnitList (json ["unit"]);
			var noUnionArr = new ListEx<BattleLogUnitData> ();
			var log = new BattleLogAllyData () {					
				playerId = playerId,
				lordDataArr = lordArr,
				soldierDataArr = soldierArr,
				unionDataArr = noUnionArr,
				destructionRate = individual_destruction_rate,
				userName = name,
			};
			battleLogAllyData.Add (log);
		}
		return battleLogAllyData;
	}
	
	/// <summary>
	/// Solo offense wins with at least one star, multi offense only with exactly 3, and defense
	/// wins only when the attacker earned 0 stars. For example, 2 stars is a win for solo offense,
	/// a loss for multi offense and a loss for defense.
	/// </summary>
	bool DidWin(int destruction, bool offense, bool isMulti)
	{
		var star = GetStar(destruction);
		if (offense) {
			if(isMulti){
				return (star == 3);
			}else{
				return star > 0;
			}
		} else {
			return star == 0;
		}
	}

	int GetStar(int destruction)
	{
		return MasterExchange.GetStarConditionFromDestructionRate(destruction, true);
	}

	// ログ新着を調べる
	public int GetBattleLogNewNum(long lastLoginTime)
	{
		// すでにcheck済みなら0を返す
		if (IsChecked) {
			return 0;
		}
		int ret = 0;
		// Only defense entries are counted, and reading DefenseLog here builds that list if it was
		// not built yet.
		foreach (var defenseLog in DefenseLog) {
			if (defenseLog.IsNew(lastLoginTime)) {
				++ret;
			}
		}
		return ret;
	}

	// 確認済みマーク
	public void Check()
	{
		IsChecked = true;
	}
}

} // namespace Jalsato.Service.Susanoo.UserData
