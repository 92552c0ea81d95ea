/*
 * Shows a popup menu for a ranking entry, with a visit button and optional union and union-invite
 * buttons. All three buttons and the name background sit inside the scrollMaskSet clip. init wires
 * the buttons that apply and then plays a label on the root clip and one on scrollMaskSet, both
 * chosen from the same two flags. initUnion is a separate setup that shows only the union button.
 * A press on a button re-dispatches it as VISIT, UNION or UNION_INVITE for the owner to handle.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class PlayerMenuRanking : ViewBase
    {

        public static string VISIT = "visit_PlayerMenuRanking";
        public static string UNION = "union_PlayerMenuRanking";
        public static string UNION_INVITE = "unionInvite_PlayerMenuRanking";
        private LWF.Movie _scrollMaskSet;
        private SubButton _btnVisit;
        private SubButton _btnUnion;
        private SubButton _btnUnionInvite;
        private LWF.Movie _bg;


        public PlayerMenuRanking(LWF.Movie mc) : base(mc)
        {
            // The buttons are searched inside scrollMaskSet rather than the root clip, so they
            // take part in its animation.
            this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
            this._btnVisit = new SubButton(_scrollMaskSet.SearchMovieInstance("btnVisitBattleLog", true));
            this._btnUnion = new SubButton(_scrollMaskSet.SearchMovieInstance("btnUnionBattleLog", true));
            this._btnUnionInvite = new SubButton(_scrollMaskSet.SearchMovieInstance("btnUnionInviteBattleLog", true));
            this._bg = _scrollMaskSet.SearchMovieInstance("bg", true);
        }

        /// <summary>
        /// The visit button is wired on every call. The union button is wired only when the ranker
        /// belongs to a union, and the invite button only when canInviteToUnion is true. Buttons
        /// left unwired get no PRESS handler and are not init'ed.
        /// </summary>
        public void init(string playerName, bool canInviteToUnion, bool rankerIsBelongToUnion)
        {
            _bg.SetText("txtName", playerName);
            this._btnVisit.AddEH(SubButton.PRESS, () => this._visit());
            _btnVisit.init();
            if(rankerIsBelongToUnion)
            {
                this._btnUnion.AddEH(SubButton.PRESS, () => this._showUnion());
                _btnUnion.init();
            }
            if(canInviteToUnion)
            {
                this._btnUnionInvite.AddEH(SubButton.PRESS, () => this._showUnionInvite());
                _btnUnionInvite.init();
            }
            // The root clip and scrollMaskSet can receive different labels for the same flags, so
            // the two helpers are called separately.
            this.mc.GotoAndPlay(this._getMcLabelName(canInviteToUnion,rankerIsBelongToUnion));
            this._scrollMaskSet.GotoAndPlay(this._getScrollMaskSetLabelName(canInviteToUnion, rankerIsBelongToUnion));
        }

        /// <summary>
        /// Sets the menu up for a union entry: the text shows the union name, visit and invite are
        /// disabled and hidden, and only the union button is wired. The root clip plays
        /// "showVisitOnly" while scrollMaskSet plays "showUnion".
        /// </summary>
        public void initUnion(string unionName)
        {
            _bg.SetText("txtName", unionName);

            _btnVisit.disable();
            _btnVisit.setVisible(false);

            this._btnUnion.AddEH(SubButton.PRESS, () => this._showUnion());

            _btnUnion.init();

            this.mc.GotoAndPlay("showVisitOnly");
            this._scrollMaskSet.GotoAndPlay("showUnion");

            _btnUnionInvite.disable();
            _btnUnionInvite.setVisible(false);
        }

        /// <summary>
        /// Maps (canInviteToUnion, rankerIsBelongToUnion) to a label for the root clip: (true,
        /// true) gives "showUnionLeader", (true, false) gives "showVisitAndInvite", (false, true)
        /// also gives "showVisitAndInvite", and (false, false) gives "showVisitOnly".
        /// </summary>
        private string _getMcLabelName(bool canInviteToUnion, bool rankerIsBelongToUnion)
        {
            if(canInviteToUnion)
            {
                if(rankerIsBelongToUnion)
                {
                    return "showUnionLeader";
                }
                else
                {
                    return "showVisitAndInvite";
                }
            }
            else
            {
                if(rankerIsBelongToUnion)
                {
                    return "showVisitAndInvite";
                }
                else
                {
                    return "showVisitOnly";
                }
            }
        }

        /// <summary>
        /// Matches _getMcLabelName except for (false, true), which returns "show" here instead of
        /// "showVisitAndInvite".
        /// </summary>
        private string _getScrollMaskSetLabelName(bool canInviteToUnion, bool rankerIsBelongToUnion)
        {
            if (canInviteToUnion)
            {
                if (rankerIsBelongToUnion)
                {
                    return "showUnionLeader";
                }
                else
                {
                    return "showVisitAndInvite";
                }
            }
            else
            {
                if (rankerIsBelongToUnion)
                {
                    return "show";
                }
                else
                {
                    return "showVisitOnly";
                }
            }
        }

        private void _visit()
        {
            this.DispatchE(PlayerMenuRanking.VISIT);
        }
        private void _showUnion()
        {
            this.DispatchE(PlayerMenuRanking.UNION);
        }

        private void _showUnionInvite()
        {
            this.DispatchE(PlayerMenuRanking.UNION_INVITE);
        }


        /// <summary>
        /// PRESS is cleared on all three buttons whether or not init wired them, and each button is
        /// finalized before its reference is dropped.
        /// </summary>
        public override void finalize()
        {
            this._bg = null;
            this._btnUnion.ClearEH(SubButton.PRESS);
            this._btnUnion.finalize();
            this._btnUnion = null;
            this._btnVisit.ClearEH(SubButton.PRESS);
            this._btnVisit.finalize();
            this._btnVisit = null;
            this._btnUnionInvite.ClearEH(SubButton.PRESS);
            this._btnUnionInvite.finalize();
            this._btnUnionInvite = null;
            this._scrollMaskSet.Stop();
            this._scrollMaskSet = null;
            
            base.finalize();
        }
    }
}
