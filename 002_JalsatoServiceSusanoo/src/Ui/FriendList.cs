/*
 * Builds the friends window from its scroll list and invite button. It passes the list's visit,
 * union and invite-to-union events on under FriendListEvent names, with the id taken from the
 * current event's arguments, and dispatches INVITE when the invite button is pressed. finalize
 * removes the handlers that init added.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Friends window: the scrolling friend list and the invite-campaign button. The list's visit,
    /// union and invite requests are passed on as FriendListEvent events.
    /// </summary>
    public class FriendList : ViewBase
    {
        private ScrollListFriendList _scroll;
        private SubButton _btnInvite;

        public FriendList(Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _scroll = new ScrollListFriendList(this.mc.SearchMovieInstance("scrollListFriendList", true), width, height, isTablet);
            _btnInvite = new SubButton(this.mc.SearchMovieInstance("btnInviteFriendList", true));
        }

        public void init(ListEx<FriendListUserData> userDataArr, string bannerName, ulong myUnionId, bool canInviteToUnion)
        {
            _scroll.AddEH(ScrollListFriendList.VISIT, () => forward(FriendListEvent.VISIT_PLAYER));
            _scroll.AddEH(ScrollListFriendList.UNION, () => forward(FriendListEvent.SHOW_UNION));
            _scroll.AddEH(ScrollListFriendList.UNION_INVITE, () => forward(FriendListEvent.UNION_INVITE));
            _scroll.init(userDataArr, bannerName, myUnionId, canInviteToUnion);

            _btnInvite.AddEH(SubButton.PRESS, () => DispatchE(FriendListEvent.INVITE));
            _btnInvite.init();
        }

        /// <summary>
        /// The list's event carries the id as its second argument.
        /// </summary>
        private void forward(string eventName)
        {
            // Movie.args holds the arguments of the event being handled, so this only works inside
            // the list's handler; index 0 is not passed on.
            DispatchEventE(new object[] { eventName, Movie.args[1] });
        }

        public override void finalize()
        {
            // Each handler is cleared before its owner is finalized and the reference is dropped.
            _scroll.ClearEH(ScrollListFriendList.VISIT);
            _scroll.ClearEH(ScrollListFriendList.UNION);
            _scroll.ClearEH(ScrollListFriendList.UNION_INVITE);
            _scroll.finalize();
            _scroll = null;
            _btnInvite.ClearEH(SubButton.PRESS);
            _btnInvite.finalize();
            _btnInvite = null;
            base.finalize();
        }
    }
}
