/*
 * Rune table: each row gives a rune's rarity, usage count, prices, repair time, magic points and
 * up to three effect ids. The stat helpers resolve those ids through MasterFieldLordRuneEffect and
 * sum what each effect contributes, so that table must be loaded before they run.
 */
using System;
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordRune :
	MasterBase<uint, MasterFieldLordRune, MasterFieldLordRune.Element>
{
	public enum RarityRank : byte
	{
	    Low = 0,
	    LowPlus = 1,
	    High = 2,
	    HighPlus = 3,
	    Master = 4,
	    MasterPlus = 5,
	}
	public static string GetRarityIconName(RarityRank rarity)
	{
		// Maps each rarity to its icon name; a value outside the six members throws.
		switch (rarity) {
		case RarityRank.Low: 
			return "low";
		case RarityRank.LowPlus:
			return "lowPlus";
		case RarityRank.High: 
			return "high";
		case RarityRank.HighPlus: 
			return "highPlus";
		case RarityRank.Master:
			return "master";
		case RarityRank.MasterPlus: 
			return "masterPlus";
		default:
			throw new System.ArgumentException("Invalid rarity " + rarity);
		}
	}
	/// <summary>
	/// Followed by 1, 2 or 3, it spells the Effect1 to Effect3 property names.
	/// </summary>
	public const string EFFECT_PROPERTY_PREFIX = "Effect";

	public class Element
	{
		public uint Id { get; protected set; }
		public uint Name { get; protected set; }
		public uint Description { get; protected set; }
		public string Icon { get; protected set; }
		public RarityRank Rarity { get; protected set; }
		public byte UsageCount { get; protected set; }
		public ushort SellPrice { get; protected set; }
		public ushort RepairPrice { get; protected set; }
		public uint RepairTime { get; protected set; }
		public uint MagicPoint { get; protected set; }
		public ushort MagicPointBonusFactor { get; protected set; }
		public uint Effect1 { get; protected set; }
		public uint Effect2 { get; protected set; }
		public uint Effect3 { get; protected set; }

		public int GetHpMaxToIncrease(int baseHp)
		{
			int r = 0;

			// Ids with no row are skipped, so only effects that resolve are counted. Example:
			// baseHp 2000 with a Ratio effect of 100 and a Point effect of 50 gives 200 + 50 =
			// 250.
			var e1 = MasterFieldLordRuneEffect.Get(Effect1);
			if (e1 != null) {
				r += e1.GetHpMaxToIncrease(baseHp);
			}
			var e2 = MasterFieldLordRuneEffect.Get(Effect2);
			if (e2 != null) {
				r += e2.GetHpMaxToIncrease(baseHp);
			}
			var e3 = MasterFieldLordRuneEffect.Get(Effect3);
			if (e3 != null) {
				r += e3.GetHpMaxToIncrease(baseHp);
			}
			return r;
		}

		public int GetDamageToIncreaseForEquippedLord(int baseDamage)
		{
			int r = 0;

			// Same summation as GetHpMaxToIncrease, but each effect also needs its target row
			// loaded.
			var e1 = MasterFieldLordRuneEffect.Get(Effect1);

			if (e1 != null) {
				r += e1.GetDamageToIncreaseForEquippedLord(baseDamage);
			}
			var e2 = MasterFieldLordRuneEffect.Get(Effect2);
			if (e2 != null) {
				r += e2.GetDamageToIncreaseForEquippedLord(baseDamage);
			}
			var e3 = MasterFieldLordRuneEffect.Get(Effect3);
			if (e3 != null) {
				r += e3.GetDamageToIncreaseForEquippedLord(baseDamage);
			}
			return r;
		}
	}
}

}
