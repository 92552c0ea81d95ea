/*
 * Event names this screen dispatches to its listeners for joining, searching, tapping a union row,
 * text input and visiting a player.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class UnionJoinEvent
	{

		public const string PUSH_JOIN		= "JOIN_IN_UNION";
		public const string PUSH_SEARCH		= "SEARCH_UNION_JOIN";
		public const string PUSH_UNION_UNIT	= "PUSH_UNION_UNIT_UNION_JOIN";
		public const string PUSH_TXT_INPUT	= "PUSH_TXT_INPUT_UNION_JOIN";
		public const string PUSH_PLAYER_VISIT	= "visit_PlayerMenuUnionJoinDetail";
	}
}
