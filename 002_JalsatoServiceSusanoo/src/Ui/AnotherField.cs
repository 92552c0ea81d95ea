/*
 * Shows another player's field from named children of one LWF movie: a back button, two extra
 * buttons, a trophy counter, and union and user name rows. The constructor places the buttons from
 * the screen size, init fills in data and wires events, and finalize releases each child. Back
 * presses and the union row's ON_INFO are re-dispatched as AnotherFieldEvent names.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 他人のフィールド表示ビューです。
	/// </summary>
	internal class AnotherField : ViewBase
	{
        private SubButton _btnBack;
		private SubButton _btnInviteUnion;
		private SubButton _btnRanking;
		private TrophyViewAnotherField _trophyView;
		private NameViewAnotherField _unionNameView;
		private NameViewAnotherField _userNameView;
        private float _height;

        public AnotherField(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _btnBack = new SubButton(this.mc.SearchMovieInstance("btnBackHomeAnotherField"));
			_btnInviteUnion = new SubButton(this.mc.SearchMovieInstance("btnInviteUnionAnotherField"));
			_btnRanking = new SubButton(this.mc.SearchMovieInstance("btnRankingAnotherField"));
			_trophyView = new TrophyViewAnotherField(this.mc.SearchMovieInstance("trophyView"));
			_unionNameView = new NameViewAnotherField(this.mc.SearchMovieInstance("unionNameView"), true);
			_userNameView = new NameViewAnotherField(this.mc.SearchMovieInstance("userNameView"), false);
			
			float aWidth, aHeight;
			// On tablets the movie is scaled by 1.5, so the layout works in a two-thirds size;
			// e.g. a width of 1536 gives Floor(1023.998976) = 1023, which scales back to about
			// 1534.
			if (isTablet)
			{
				aWidth = MathEx.Floor(width * 0.666666f);
				aHeight = MathEx.Floor(height * 0.666666f);
				this.mc.scaleX = this.mc.scaleY = 1.5f;
			}
			else
			{
                aWidth = width;
				aHeight = height;
			}
			
            // Positions are offsets from the bottom and right edges of that layout size, so the
            // buttons follow those edges on any screen size; the back button keeps its authored X.
            _btnBack.setY(aHeight - 75);
			_btnInviteUnion.setX(aWidth - 219);
			_btnInviteUnion.setY(aHeight - 52);
			_btnRanking.setX(aWidth - 96);
			_btnRanking.setY(aHeight - 158);
            _height = aHeight;
        }
        
        public void init(string userName, string leagueName, string unionName, string flagName, ushort trophyNum, bool isUnionLeader)
        {
			_userNameView.init(userName, leagueName);
			
			_unionNameView.AddEH(NameViewAnotherField.ON_INFO, () => {
				DispatchE(AnotherFieldEvent.SHOW_UNION_INFO);
			});
			_unionNameView.init(unionName, flagName);
			
			_trophyView.init(trophyNum);
			
			// Both buttons are disabled and hidden and get no PRESS handler in this class, so they
			// raise no events here.
			_btnInviteUnion.disable();
			_btnInviteUnion.setVisible(false);
			
			_btnRanking.disable();
			_btnRanking.setVisible(false);
			
            _btnBack.AddEH(SubButton.PRESS, () => {
				DispatchE(AnotherFieldEvent.BACK_HOME);
            });
            _btnBack.init();
        }

        public override void finalize()
        {
            // Each child has its handlers cleared before it is finalized, then its reference is
            // nulled; base.finalize runs last, after all children.
            _btnBack.ClearEH(SubButton.PRESS);
            _btnBack.finalize();
            _btnBack = null;
			
			_btnInviteUnion.ClearEH(SubButton.PRESS);
            _btnInviteUnion.finalize();
            _btnInviteUnion = null;
			
			_btnRanking.ClearEH(SubButton.PRESS);
            _btnRanking.finalize();
            _btnRanking = null;
			
			_userNameView.finalize();
            _userNameView = null;
			
			_unionNameView.ClearEH(NameViewAnotherField.ON_INFO);
			_unionNameView.finalize();
            _unionNameView = null;

            _trophyView.finalize();
            _trophyView = null;
			
            base.finalize();
        }
    }
}
