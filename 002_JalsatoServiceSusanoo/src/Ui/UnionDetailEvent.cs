/*
 * Event names raised by the union screens. UnionDetail dispatches PUSH_EDIT and PUSH_RESIGN on
 * their own, and the four PUSH_PLAYER_ names together with the chosen player's PlayerInfo.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class UnionDetailEvent
    {
        public const string PUSH_EDIT = "EDIT_UNION";
        public const string PUSH_RESIGN = "RESIGN_FROM_UNION";
        public const string PUSH_COMPLETE = "COMPLETE_UNION_CREATE";
        public const string PUSH_FLAG_SELECT = "FLAG_SELECT_UNION_CREATE";
        public const string PUSH_PLAYER_VISIT = "PLAYER_VISIT";
        public const string PUSH_PLAYER_APPOINT = "PLAYER_APPOINT";
        public const string PUSH_PLAYER_DEMOTION = "PLAYER_DEMOTION";
        public const string PUSH_PLAYER_EXCLUDE = "PLAYER_EXCLUDE";

    }
}
