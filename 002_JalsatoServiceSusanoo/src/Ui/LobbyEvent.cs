/*
 * Holds the event names that Lobby dispatches to its owner. Each value is the member name with
 * "_LobbyEvent" appended, so every constant here is a distinct string.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//ロビークラス
	//ロビークラスのイベント
	//--------------------------------------------------
	class LobbyEvent
	{
		//==================================================
		//定数
		//==================================================
		public const string INVITE_FRIEND = "INVITE_FRIEND_LobbyEvent";
		public const string INVITE_UNION = "INVITE_UNION_LobbyEvent";
		/// <summary>
		/// Dispatched with the player ID as an extra argument.
		/// </summary>
		public const string SHOW_SOLDIER_DETAIL = "SHOW_SOLDIER_DETAIL_LobbyEvent";
		public const string SHOW_INFO_STAGE = "SHOW_INFO_STAGE_LobbyEvent";
		public const string READY = "READY_LobbyEvent";
		public const string LEAVE = "LEAVE_LobbyEvent";
		public const string INPUT_CHAT = "INPUT_CHAT_LobbyEvent";
		/// <summary>
		/// Dispatched with the message text as an extra argument.
		/// </summary>
		public const string SEND_CHAT = "SEND_CHAT_LobbyEvent";
	}
}
