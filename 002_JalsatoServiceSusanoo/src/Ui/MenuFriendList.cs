/*
 * Shows a friend's name in a pop-up and turns presses on its visit, union and invite buttons into
 * VISIT, UNION and INVITE events for the owner. The constructor finds all the buttons inside the
 * scrollMaskSet movie. init sets the name, wires only the allowed buttons, and plays one frame
 * label on both the menu and the mask set. finalize tears down all three buttons, whether or not
 * they were wired.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Pop-up menu for a friend in the friend list. The buttons dispatch VISIT, UNION or INVITE;
    /// the union and invite buttons are wired only when allowed.
    /// </summary>
    class MenuFriendList : ViewBase
    {
        public static string VISIT = "visit_MenuFriendList";
        public static string UNION = "union_MenuFriendList";
        public static string INVITE = "invite_MenuFriendList";
        private LWF.Movie _scrollMaskSet;
        private SubButton _btnVisit;
        private SubButton _btnUnion;
        private SubButton _btnInvite;
        private LWF.Movie _bg;

        public MenuFriendList(LWF.Movie mc) : base(mc)
        {
            this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
            this._btnVisit = new SubButton(_scrollMaskSet.SearchMovieInstance("btnVisitFriendList", true));
            this._btnUnion = new SubButton(_scrollMaskSet.SearchMovieInstance("btnUnionFriendList", true));
            this._btnInvite = new SubButton(_scrollMaskSet.SearchMovieInstance("btnInviteFriendList", true));
            this._bg = _scrollMaskSet.SearchMovieInstance("bg", true);
        }

        /// <summary>
        /// Labels as in the ranking menu: "showUnionLeader" with both buttons, "showVisitAndInvite"
        /// with one, "showVisitOnly" with none.
        /// </summary>
        public void init(string playerName, bool canInviteToUnion, bool hasUnion)
        {
            _bg.SetText("txtName", playerName);
            this._btnVisit.AddEH(SubButton.PRESS, () => this.DispatchE(MenuFriendList.VISIT));
            _btnVisit.init();
            // The union button is wired only when the friend has a union, and the invite button
            // only when the player may invite to a union; a button left unwired dispatches nothing
            // when pressed.
            if (hasUnion)
            {
                this._btnUnion.AddEH(SubButton.PRESS, () => this.DispatchE(MenuFriendList.UNION));
                _btnUnion.init();
            }
            if (canInviteToUnion)
            {
                this._btnInvite.AddEH(SubButton.PRESS, () => this.DispatchE(MenuFriendList.INVITE));
                _btnInvite.init();
            }
            // The label depends only on how many of the two flags are set: both gives
            // "showUnionLeader", exactly one (either flag) gives "showVisitAndInvite", none gives
            // "showVisitOnly".
            string label = canInviteToUnion && hasUnion ? "showUnionLeader" : (canInviteToUnion || hasUnion ? "showVisitAndInvite" : "showVisitOnly");
            this.mc.GotoAndPlay(label);
            // The outer menu and the mask set holding the buttons both play the label, so their
            // frames change together.
            this._scrollMaskSet.GotoAndPlay(label);
        }

        public override void finalize()
        {
            this._bg = null;
            // Every button gets ClearEH and finalize, including ones init left unwired; handlers
            // are cleared before finalize, and each reference is nulled afterwards.
            this._btnUnion.ClearEH(SubButton.PRESS);
            this._btnUnion.finalize();
            this._btnUnion = null;
            this._btnVisit.ClearEH(SubButton.PRESS);
            this._btnVisit.finalize();
            this._btnVisit = null;
            this._btnInvite.ClearEH(SubButton.PRESS);
            this._btnInvite.finalize();
            this._btnInvite = null;
            // The mask set is stopped before it is released, and base.finalize runs last, after
            // all the children are cleaned up.
            this._scrollMaskSet.Stop();
            this._scrollMaskSet = null;

            base.finalize();
        }
    }
}
