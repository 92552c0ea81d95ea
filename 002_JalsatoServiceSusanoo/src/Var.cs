/*
 * Collects the string keys the battle flow uses in one place. These are the view names of the
 * battle screens, aliases of the event names those screens dispatch, and the member names read
 * from the battle init data. The event constants only re-export constants of Ui.BattleEvent,
 * Ui.BattleChatEvent and Ui.BattleResultMainEvent. Because everything here is const, the value is
 * copied into each caller at compile time.
 */
namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Names shared by the battle controller: the battle screens with their events, and the keys of
	/// the battle init data.
	/// </summary>
	public static class Var
	{
		public static class View
		{
			public const string BATTLE_CHARA_SELECTOR = "battleCharaSelector";
			public const string BATTLE_PARAMETER = "battleParameter";
			public const string BATTLE_AFTER = "battleAfter";
			public const string BATTLE = "battle";
			public const string BATTLE_CHAT = "battleChat";
			public const string BATTLE_START = "battleStart";
			public const string BATTLE_RESULT_MAIN = "battleResultMain";

			/// <summary>
			/// Being const, these require the Ui event names they copy to be compile-time constants
			/// as well; a changed value reaches a caller only when that caller is rebuilt.
			/// </summary>
			public const string EVENT_BACK_HOME_BATTLE = Ui.BattleEvent.BACK_HOME;
			public const string EVENT_NEXT_SEARCH_BATTLE = Ui.BattleEvent.NEXT_SEARCH;

			public const string OPEN_BATTLE_CHAT_EVENT = Ui.BattleChatEvent.OPEN;
			public const string CONTRIBUTE_BATTLE_CHAT_EVENT = Ui.BattleChatEvent.CONTRIBUTE;
			public const string PRESS_TAB_BATTLE_CHAT_EVENT = Ui.BattleChatEvent.PRESS_TAB;
			public const string PRESS_POINTER_BATTLE_CHAT_EVENT = Ui.BattleChatEvent.PRESS_POINTER;

			public const string EVENT_BACK_HOME_BATTLE_RESULT_MAIN = Ui.BattleResultMainEvent.BACK_HOME;
			public const string EVENT_TREASURE_BATTLE_RESULT_MAIN = Ui.BattleResultMainEvent.TREASURE;
			public const string EVENT_SHARE_MOVIE_BATTLE_RESULT_MAIN = Ui.BattleResultMainEvent.SHARE_MOVIE;
		}

		public static class BattleInitialize
		{
			/// <summary>
			/// Each value must match its member name in the battle init data exactly, in snake
			/// case, or the lookup of that member finds nothing.
			/// </summary>
			public const string STATUS = "status";
			public const string CONF = "conf";
			public const string MODE = "mode";
			public const string OFFENSE_COST_LIMIT = "offense_cost_limit";
			public const string PLAYERS = "players";
			public const string OFFENSE = "offense";
			public const string DEFENSE = "defense";
			public const string PLAYER_ID = "player_id";
			public const string PLAYER_NAME = "player_name";
			public const string TROPHY = "trophy";
			public const string PERSONAL_LEAGUE_ID = "personal_league_id";
			public const string MASTER_UNION_LEAGUE_ID = "master_union_league_id";
			public const string UNION_MASTER_FIELD_OBJECT_ID = "union_master_field_object_id";
			public const string UNIT = "unit";
			public const string UNION_UNIT = "union_unit";
			public const string MASTER_FIELD_OBJECT_ID = "master_field_object_id";
			public const string FIELD_OBJECT_LEVEL = "field_object_level";
			public const string QUANTITY = "quantity";
		}
	}
}
