/*
 * A star toggle. init sets the starting favorite state and registers the press handler. Each press
 * flips the state, shows or hides the star to match, then dispatches PRESS so a listener can read
 * getIsFavorite.
 */
namespace Jalsato.Service.Susanoo.Ui {
	class BtnStarRuneDetail: ViewBase {
		private LWF.Button _btn;
		private LWF.Movie _star;

		private bool _isFavorite;

		public BtnStarRuneDetail(LWF.Movie mc):base(mc){
			_btn   = ButtonSearcher.search(this.mc, "btn");
			_star = this.mc.SearchMovieInstance("star", true);
		}
		public static string PRESS = "PRESS_STAR_RUNEDETAIL"; 
		public void init(bool isFavorite){
			_isFavorite = isFavorite;
			_star.Visible = _isFavorite;

			_btn.AddEH(LwfButtonEvent.PRESS, () => _onPress());
		}
		
		private void _onPress(){
			_isFavorite = !_isFavorite;
			_star.Visible = _isFavorite;
			DispatchE(PRESS);
		}

		public bool getIsFavorite(){
			return _isFavorite;
		}

		public override void finalize() {
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_btn = null;
			_star = null;
			base.finalize();
		}

	}

}
