using Jalsato.Service.Susanoo.UserData;
using Jalsato.Ville;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Event type names dispatched by TreasureLottery. SHOW_RUNE_INFO is sent as an object array
	/// holding the type, the rune list and the index.
	/// </summary>
	class TreasureLotteryEvent
	{
		/// <summary>
		/// ルーン情報表示時の遷移。
		///
		/// @see EventManager.ListenerDelegate.type
		/// </summary>
		public static readonly string SHOW_RUNE_INFO = "SHOW_RUNE_INFO_TreasureLotteryEvent"; //$NON-NLS-0$

		/// <summary>
		/// 宝箱オープン時の遷移。
		///
		/// @see EventManager.ListenerDelegate.type
		/// </summary>
		public static readonly string OPEN_TREASURE_BOX = "OPEN_TREASURE_BOX_TreasureLotteryEvent"; //$NON-NLS-0$

		/// <summary>
		/// ルーン抽出結果が「出力する」の時。
		///
		/// @see EventManager.ListenerDelegate.type
		/// </summary>
		public static readonly string RUNE_GET = "RUNE_GET_TreasureLotteryEvent"; //$NON-NLS-0$

		/// <summary>
		/// Sent when the player takes the prize and moves on to the next box.
		/// </summary>
		public static readonly string RUNE_GET_AND_NEXT = "RUNE_GET_AND_NEXT_TreasureLotteryEvent"; //$NON-NLS-0$

		/// <summary>
		/// ルーン宝箱もう一度に「オーブ」
		/// </summary>
		public static readonly string LOTTERY_ORB = "LOTTERY_ORB_TreasureLotteryEvent"; //$NON-NLS-0$

		/// <summary>
		/// ルーン宝箱もう一度に「クリスタル」
		/// </summary>
		public static readonly string LOTTERY_CRYSTAL = "LOTTERY_CRYSTAL_TreasureLotteryEvent"; //$NON-NLS-0$
	}
}
