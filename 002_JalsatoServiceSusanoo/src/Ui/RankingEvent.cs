/*
 * Event names for the ranking screen; each value is the constant's own name plus "_RankingEvent",
 * which keeps them distinct from same-named events such as HeaderRanking.SHOW_INFO.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class RankingEvent
    {
        public const string SHOW_RANKING_LEAGUE = "SHOW_RANKING_LEAGUE_RankingEvent";
        public const string SHOW_OTHER_RANK = "SHOW_OTHER_RANK_RankingEvent";
        public const string SHOW_SELF_RANK = "SHOW_SELF_RANK_RankingEvent";
        public const string SHOW_INFO = "SHOW_INFO_RankingEvent";
        public const string VISIT_PLAYER = "VISIT_PLAYER_RankingEvent";
        public const string SHOW_UNION = "SHOW_UNION_RankingEvent";
        public const string UNION_INVITE = "UNION_INVITE_RankingEvent";
    }
}
