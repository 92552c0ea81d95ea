/*
 * Defines the master table of mission clear rewards, where each row links a mission to a reward
 * kind, an item, a count and a text entry. GetRewardsForMasterMissionId collects the rows of one
 * mission.
 */
namespace Jalsato.Service.Susanoo
{
	using Jalsato.Ville;

	/// <summary>
	/// マスターデータ→ミッションクリア報酬
	/// テーブル仕様: （ID,ミッションID,報酬の種類,ワールドアイテムID,報酬の数,文字列データのマスタのID)
	/// </summary>
	public class MasterMissionReward : MasterBase<uint, MasterMissionReward, MasterMissionReward.Element>
	{
		/// <summary>
		/// Stored as a byte, with numbering starting at 1: Orb is 2 and Decoration is 8, and 0
		/// names no member.
		/// </summary>
		public enum RewardType : byte
		{
			Materia = 1,
			Orb,
			Crystal,
			UnionFlag,
			Rune,
			LordMagicBookOfAnnihilations,
			Ticket,
			Decoration
		}

		#region Element
		public class Element
		{
			public uint Id { get; protected set; }
			public uint MasterMissionId { get; protected set; }
			public RewardType Type { get; protected set; }
			public uint MasterItemId { get; protected set; }
			public uint Quantity { get; protected set; }
			public uint MasterTextId { get; protected set; }
		}
		#endregion

		/// <summary>
		/// Scans the whole of All in table order, so the cost grows with the full table and not
		/// with the number of matches. A null condition keeps every row of the mission. When
		/// nothing matches, the result is an empty list rather than null.
		/// </summary>
		public static ListEx<Element> GetRewardsForMasterMissionId(uint masterMissionId, System.Func<Element, bool> condition = null)
		{
			ListEx<Element> list = new ListEx<Element>();
			foreach (Element data in All)
			{
				if (data.MasterMissionId == masterMissionId)
				{
					if (condition == null || (condition != null && condition(data)))
					{
						list.Add(data);
					}
				}
			}
			return list;
		}
	}
}
