namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Event names the friend list dispatches to its window. A friend's actions reuse the ranking
    /// names, with the player or union id as the second argument.
    /// </summary>
    internal class FriendListEvent
    {
        public static string INVITE = "INVITE_FRIEND_LIST";
        public static string VISIT_PLAYER = RankingEvent.VISIT_PLAYER;
        public static string SHOW_UNION = RankingEvent.SHOW_UNION;
        public static string UNION_INVITE = RankingEvent.UNION_INVITE;
    }
}
