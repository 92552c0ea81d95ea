/*
 * Exchange-rate table: each row maps a FromValue to a ToValue within one ExchangeType. OnLoad
 * indexes rows by (type, FromValue) and builds a reverse ToValue-to-FromValue map for
 * DarklordidToLordid rows. The static helpers read those maps or re-scan All through GetRate. Most
 * lookups go through GetToValueByTypeAndFromValue, which falls back to the nearest lower FromValue
 * present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterExchange :
	MasterBase<uint, MasterExchange, MasterExchange.Element>
{
	/// <summary>
	/// Both maps are null until OnLoad runs and are rebuilt from scratch on every load.
	/// </summary>
	public static Dictionary<Tuple<ExchangeType, long>, long>  toValueByFromValueAndType;
	public static Dictionary<long, long> lordIdByDarkLordId;

	public enum ExchangeType : byte
	{
	    MateriaToCrystal = 0,
	    OrbToCrystal = 1,
	    TimeToCrystal = 2,
	    CrystalToCash = 3,
	    TrapToSellPrice = 4,
	    PalaceLevelToPvpMateria = 5,
	    SkillPointToCrystal = 6,
	    DecorationToSellPrice = 7,
	    BlacksmithToRune = 8,
	    DestructionRateToOffenseStar = 9,
	    DestructionRateToDefenseStar = 10,
	    UpgradeCancelToRefund = 11,
	    RuneRepairCancelToRefund = 12,
	    AlchemistHouseToConstructionPricePercent = 13,
	    DarklordidToLordid = 14,
	    RuneExpandLevelToRuneCapacity = 15,
	    TrophyLayerToTrophyNumber = 16,
	}

	public class Element
	{
		public uint Id { get; protected set; }
		public ExchangeType Type { get; protected set; }
		public long FromValue { get; protected set; }
		public long ToValue { get; protected set; }
	}

	public override void OnLoad()
	{
		toValueByFromValueAndType = new Dictionary<Tuple<ExchangeType, long>, long>();
		lordIdByDarkLordId = new Dictionary<long, long>();

		foreach (var r in All) {
			var key = new Tuple<ExchangeType, long>(r.Type, r.FromValue);
			// A repeated (type, FromValue) pair is only logged; the row met later in All's order
			// overwrites the earlier value.
			if (toValueByFromValueAndType.ContainsKey(key)) {
				ErrorEngine.LogError("duplicated entry. " + r);
			}
			toValueByFromValueAndType[key] = r.ToValue;
			if (r.Type == ExchangeType.DarklordidToLordid) {
				// Reverse map for GetDarkLordIdFromLordId. If two rows share a ToValue, the later
				// one wins.
				lordIdByDarkLordId [r.ToValue] = r.FromValue;
			}
		}
	}

	public static List<Element> GetRate(ExchangeType type)
	{
		List<Element> ret = new List<Element>();

		foreach (var element in All) {
			if (element.Type == type) {
				ret.Add(element);
			}
		}
		// Sorted ascending by FromValue so the star helpers can treat rows as rising thresholds.
		// Each call builds a new list.
		ret.Sort((left, right) => left.FromValue.CompareTo(right.FromValue));
		return ret;
	}

	/// <summary>
	/// 鍛冶屋数からルーン数を得る
	/// </summary>
	static public int GetRuneNum(int numBlacksmith)
	{
		// Counts above the maximum that MasterFieldObjectNumAvailable returns for 108000 are
		// rejected before the lookup.
		int maxNumBlacksmith = MasterFieldObjectNumAvailable.GetMaximumAvailableNum(108000);
		if (numBlacksmith > maxNumBlacksmith)
			throw new System.ArgumentException("too many blacksmith " + numBlacksmith);

		return GetToValueByTypeAndFromValue(ExchangeType.BlacksmithToRune, numBlacksmith);
	}

	/// <summary>
	/// ルーン容量拡張レベルからルーン収納容量を得る
	/// </summary>
	static public int GetRuneExpandNum(uint runeExpandLevelId)
	{
		return GetToValueByTypeAndFromValue(ExchangeType.RuneExpandLevelToRuneCapacity, runeExpandLevelId);
	}

	static public int GetAlchemistHousePriceFactor(int numAlchemistHouse)
	{
		return GetToValueByTypeAndFromValue(ExchangeType.AlchemistHouseToConstructionPricePercent, numAlchemistHouse);
	}

	static public int GetTrophyNumber(int trophyLevel)
	{
		// Levels below 1 give 0 without touching the table.
		if (trophyLevel < 1)
			return 0;

		return GetToValueByTypeAndFromValue(ExchangeType.TrophyLayerToTrophyNumber, trophyLevel);
	}

	static private int GetToValueByTypeAndFromValue(ExchangeType type, long fromValue)
	{
		// Recursion stops at the nearest lower FromValue present. With no entry at or below the
		// request, it reaches -1 and throws. Example: with BlacksmithToRune rows at 0 and 3, a
		// request for 5 tries 5, then 4, then 3, and returns that row's ToValue. Each missing step
		// adds one recursion level, and the long result is cast to int.
		if (fromValue < 0)
			throw new System.ArgumentException("invalid type " + type + " fromValue " + fromValue);
		
		var key = new Tuple<ExchangeType, long> (type, fromValue);
		long result = 0;

		if (!toValueByFromValueAndType.TryGetValue (key, out result)) {
			result = GetToValueByTypeAndFromValue (type, fromValue - 1);
		}
		return (int)result;
	}

	/// <summary>
	/// 指定された攻撃評価から攻撃星条件を得る
	/// </summary>
	static public int GetStarConditionFromDestructionRate(int destructionRate, bool offense = true)
	{
		var exchangeType = offense ? ExchangeType.DestructionRateToOffenseStar : ExchangeType.DestructionRateToDefenseStar;

		var starConditions = GetRate(exchangeType);
		int starCondition = 0;
		for (int i = 0; i < starConditions.Count; ++i) {
			// The last threshold not above the rate wins. Example: thresholds 50, 80 and 100
			// giving 1, 2 and 3 stars; rate 85 returns 2, and rate 40 returns the initial 0.
			if (destructionRate >= starConditions [i].FromValue) {
				starCondition = (int)starConditions [i].ToValue;
			}
		}
		return starCondition;
	}

	static public List<int> GetStarConditions(bool offense = true)
	{
		var exchangeType = offense ? ExchangeType.DestructionRateToOffenseStar : ExchangeType.DestructionRateToDefenseStar;

		var starConditions = GetRate(exchangeType);
		var ret = new List<int> ();
		for (int i = 0; i < starConditions.Count; ++i) {
			ret.Add((int)starConditions[i].FromValue);
		}
		return ret; 
	}

	/// <summary>
	/// 攻略で勝った時トロフィー数獲得
	/// </summary>
	/// <param name="destructionRate">攻略結果、破壊度</param>
	/// <param name="win">攻略で勝った時得られるトロフィー数</param>
	/// <param name="lose">攻略で負けた時得られるトロフィー数</param>
	/// <returns>獲得トロフィー数</returns>
	static public int GetOffenseTrophy(int destructionRate, int win, int lose)
	{
		// Always reads the offense table. Integer division rounds down: win 10 gives 3 for one
		// star and 6 for two.
		int starCondition = GetStarConditionFromDestructionRate(destructionRate);
		switch (starCondition) {
		case 0:
			return lose;
		case 1:
			return win / 3;
		case 2:
			return win * 2 / 3;
		case 3:
			return win;
		default:
			ErrorEngine.LogWarning ("unexpected # of stars " + starCondition);
			return 0;
		}
	}

	/// <summary>
	/// ダークロードIDから領主IDを取得する
	/// </summary>
	/// <param name="darkLordId">ダークロードID</param>
	/// <returns>領主ID</returns>
	static public int GetLordIdFromDarkLordId(uint darkLordId)
	{
		// A darkLordId above int.MaxValue turns negative in the cast and makes the lookup throw.
		return GetToValueByTypeAndFromValue (ExchangeType.DarklordidToLordid, (int)darkLordId);
	}

	/// <summary>
	/// 領主IDからダークロードIDを取得する
	/// </summary>
	/// <param name="lordId">領主ID</param>
	/// <returns>ダークロードID</returns>
	static public uint GetDarkLordIdFromLordId(uint lordId)
	{
		long darkLordId;
			
		// An unknown id is logged and returned unchanged rather than failing.
		if (lordIdByDarkLordId.TryGetValue(lordId, out darkLordId) == false) {
			ErrorEngine.LogWarning("invalid lordId " + lordId);
			return lordId;
		}
		return (uint)darkLordId;
	}
}
}
