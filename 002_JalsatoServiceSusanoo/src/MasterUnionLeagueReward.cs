/*
 * Holds reward rows for union leagues. Callers fetch a league's rewards with GetRewardsById, a
 * filter over All that keeps master order. Each row converts its quantity to int and, for rune
 * rewards only, resolves a display name through the rune and text masters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// マスタの構造 - Union View表示に必要なユニオンリーグ情報
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="master_id_presentable_item">Master identifier presentable item.</param>
	/// <param name="presentable_item_quantity">Presentable item quantity.</param>
	/// <param name="season_opened_at">Season opened at.</param>
	/// <param name="season_closed_at">Season closed at.</param>
	public class MasterUnionLeagueReward : MasterBase<uint, MasterUnionLeagueReward, MasterUnionLeagueReward.Element>
	{
		public const int MAX_REWARD_NUMBER = 3;
		public enum PresentType{
			NotClassified = 0,	// 未分類
			Materia       = 1,	// 魔素
			Orb           = 2,	// オーブ，他５種を別途定義
			Crystal       = 3,	// クリスタル
			UnionFlag     = 4,	// ユニオンフラッグ
			Rune          = 5,	// ルーン
			Ticket        = 6,	// チケット
			Decoration    = 7,	// 装飾品
		}

		public class Element{
			
			public uint Id { get; protected set; }
			public uint MasterUnionLeagueId { get; protected set; }
			public int IsOnlyTopLeague { get; protected set; }
			public uint TargetUnionRank { get; protected set; }
			public uint TargetMemberRank { get; protected set; }
			public uint PresentMasterTextId { get; protected set; }
			public PresentType PresentType { get; protected set; }
			public uint PresentMasterItemId { get; protected set; }
			public uint PresentQuantity { get; protected set; }
			public uint SeasonOpenedAt { get; protected set; }
			public uint SeasonClosedAt { get; protected set; }

			public bool IsRune()
			{
				return PresentType == PresentType.Rune;
			}
			/// <summary>
			/// Convert.ToInt32 throws OverflowException when the quantity exceeds int.MaxValue,
			/// rather than wrapping to a negative number.
			/// </summary>
			public int GetQuantity()
			{
				return Convert.ToInt32(PresentQuantity);
			}
			/// <summary>
			/// Returns null for any non-rune reward. For a rune it looks up the rune row by
			/// PresentMasterItemId, throws ArgumentException if that row is missing, and returns
			/// the text for the rune's Name id.
			/// </summary>
			public string GetName()
			{
				if(IsRune() == false){
					return null;
				}

				MasterFieldLordRune.Element rune = MasterFieldLordRune.Get(PresentMasterItemId);
				if(rune == null)	{
					throw new ArgumentException("invalid id " + PresentMasterItemId);
				}
				return MasterText.GetText (rune.Name);
			}
		}

		public MasterUnionLeagueReward () {}

		/// <summary>
		/// Returns an empty list, not null, when no row matches the league id.
		/// </summary>
		public static List<Element> GetRewardsById(uint masterUnionLeagueId) {

			List<Element> list = new List<Element> ();

			foreach (Element element in All) {
				if (element.MasterUnionLeagueId == masterUnionLeagueId) {
					list.Add (element);
				}
			}

			return list;
		}
	}
}
