/*
 * Converts game quantities (materia, orbs, time, skill points, traps, palace level, facilities,
 * refunds) using rate tables from MasterExchange. Each public method fetches its table on every
 * call. Convert interpolates piecewise-linearly between rows, and CrystalToCashDecimal splits an
 * amount into tiers recursively. The remaining methods need either one row or an exact FromValue
 * match, and they throw ApplicationException when the master data does not fit.
 */
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.UserData {
public class Converter {
	public Converter(){}
	
	/// <summary>
	/// Expects rows in ascending FromValue order. Zero returns 0, and any source at or below the
	/// first FromValue returns the first ToValue. Otherwise it interpolates on the first segment
	/// whose upper bound reaches the source, and the last segment extends past the end. For
	/// example, with rows 10→1 and 110→11, source 60 gives (60-10)/(100/10)+1 = 6.
	/// </summary>
	static long Convert(long source, List<MasterExchange.Element> rate)
	{
		if (source == 0) {
			return 0;
		}
		if (source <= rate[0].FromValue) {
			return rate[0].ToValue;
		}
		for (int i = 1; i < rate.Count; ++i) {
			if (source <= rate[i].FromValue || i == rate.Count -1) {
				// Uses decimal arithmetic and rounds half away from zero, so 5.5 becomes 6.
				return (long)Math.Round( (decimal)(source - rate[i-1].FromValue) / ( (decimal)(rate[i].FromValue - rate[i-1].FromValue)/(decimal)(rate[i].ToValue - rate[i-1].ToValue) ) + (decimal)rate[i-1].ToValue, MidpointRounding.AwayFromZero);
			}
		}
		// Reached only when the table has a single row and the source is above that row's
		// FromValue.
		throw new ApplicationException("unexpected conversion. source=" + source + ", type=" + rate[0].Type);
	}
	
	// マテリアからクリスタルに変換
	public static long MateriaToCrystal(long materia)
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.MateriaToCrystal);
		return Convert(materia, rate);
	}
	
	// オーブからクリスタルに変換
	public static long OrbToCrystal(long orb)
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.OrbToCrystal);
		return Convert(orb, rate);
	}
	
	// 時間からクリスタルに変換
	public static long TimeToCrystal(long seconds)
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.TimeToCrystal);
		return Convert(seconds, rate);
	}

	// スキルポイントからクリスタルに変換
	public static long SkillPointToCrystal(long skillPoint)
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.SkillPointToCrystal);
		return Convert(skillPoint, rate);
	}
	
	/// <summary>
	/// Scans tiers from the top and takes the first tier whose lower neighbour's FromValue,
	/// doubled, is below the amount. It adds that tier's ToValue and recurses on the remainder,
	/// ending at 0 or below. With rows 10→1 and 100→8, 250 becomes 8+8+8 = 24, and 15 becomes 1+1 =
	/// 2.
	/// </summary>
	static decimal CrystalToCashDecimal(long crystal, List<MasterExchange.Element> rate = null)
	{
		if (rate == null) {
			rate = MasterExchange.GetRate(MasterExchange.ExchangeType.CrystalToCash);
		}
		if (crystal <= 0) {
			return 0;
		}
		for (int i = rate.Count-1; i > 0; --i) {
			if (crystal > rate[i-1].FromValue * 2) {
				return rate[i].ToValue + CrystalToCashDecimal(crystal - rate[i].FromValue, rate);
			}
		}
		return rate[0].ToValue + CrystalToCashDecimal(crystal - rate[0].FromValue, rate);
	}

	// トラップからマテリアに変換
	public static int TrapToMateria(uint masterFieldObjectId)
	{
		// The price is read from the trap's level-1 upgrade row, which must exist and have
		// ResourceType 0; the rate table must hold exactly one row.
		var id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(masterFieldObjectId, 1);
		var masterFieldObjectLevelUpgrade = MasterFieldObjectLevelUpgrade.Get(id);
		if (masterFieldObjectLevelUpgrade == null)
		{
			throw new ArgumentException("no master for " + id);
		}
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.TrapToSellPrice);
		if (rate.Count != 1) {
			throw new ApplicationException("unexpected # of records " + rate.Count);
		}
		if (masterFieldObjectLevelUpgrade.ResourceType != 0){
			throw new ApplicationException("unexpected resource type " + masterFieldObjectLevelUpgrade.ResourceType);
		}
		// Divides the upgrade quantity by both FromValue and ToValue, then floors: 1000/2/5 gives
		// 100.
		double ret = (double)masterFieldObjectLevelUpgrade.ResourceQuantity /(double)rate[0].FromValue/(double)rate[0].ToValue;
		return (System.Convert.ToInt32(Math.Floor(ret)));
	}

  /* palace level to materia */
  public static int PalaceLevelToMateria(ushort palaceFieldObjectLevel) {
    var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.PalaceLevelToPvpMateria);
    if (rate == null || rate.Count == 0) {
      throw new ApplicationException("invalid master for palaceFieldObjectlevel " + palaceFieldObjectLevel);
    }
    // Needs an exact FromValue match on the level; there is no interpolation between levels.
    var data = rate.Find(i => i.FromValue == palaceFieldObjectLevel);
    if (data == null) {
      throw new ApplicationException("no record found in master for level "+palaceFieldObjectLevel);
    }
    return System.Convert.ToInt32(data.ToValue);
  }

	// ルーンたくレベルとルーン替換え枚数の変換
	// numBlacksmithes: ルーン鍛錬の施設レベル
	public static int BlacksmithToRune(int numBlacksmithes)
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.BlacksmithToRune);
		var data = rate.Find(i => i.FromValue == numBlacksmithes);
		
		if (data == null)
		{
			throw new ApplicationException("no exchange for blacksmith " + numBlacksmithes);
		}
		return System.Convert.ToInt32(data.ToValue);
	}
	
	// 施設建設キャンセル時の返却素材の計算
	public static int UpgradeCancelToRefund(int price)
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.UpgradeCancelToRefund);
		if (rate.Count != 1) {
			throw new ApplicationException("no exchange for upgrade cancel");
		}
		// Scales the price by ToValue/FromValue, multiplying first: ToValue 1, FromValue 2 and
		// price 300 give 150.
		return System.Convert.ToInt32(rate[0].ToValue * price / rate[0].FromValue);
	}
	
	// 施設建設キャンセル時の返却素材の有効係数を計算
	public static int UpgradeCancelToRefundRate()
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.UpgradeCancelToRefund);
		if (rate.Count != 1) {
			throw new ApplicationException("no exchange for upgrade cancel");
		}
		// Expresses the same ratio as a whole percentage with the fraction dropped, so 1/2 gives
		// 50.
		return (int)((float)rate[0].ToValue / (float)rate[0].FromValue * 100f);
	}
	
	// ルーン修繕キャンセル時の返却素材の計算
	public static int RuneRepairCancelToRefund(int price)
	{
		var rate = MasterExchange.GetRate(MasterExchange.ExchangeType.RuneRepairCancelToRefund);
		if (rate.Count != 1) {
			throw new ApplicationException("no exchange for repair rune cancel");
		}
		// Same formula as the upgrade refund, but read from the rune-repair table.
		return System.Convert.ToInt32(rate[0].ToValue * price / rate[0].FromValue);
	}
}
}
