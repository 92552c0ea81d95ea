/*
 * Runs the seven-day login bonus popup. It lays out the view for phone or tablet, fades in the
 * bonus row and crystal counts, then asks the row to animate today's cell. The cell's finish
 * travels up as ListLoginBonusSeven.ON_CHECK and leaves here as LoginBonusSevenEvent.ON_CHECK.
 * onCompleteCheckBonus then shows either a navigation balloon first or the OK button directly, and
 * pressing OK raises LoginBonusSevenEvent.OK. init must follow the constructor, which hides the
 * parts that init reveals.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class LoginBonusSeven: ViewBase
	{
		private LWF.Movie _black;
		private LWF.Button _blackBtn;
		private SubButton _btnOK;
		
		
		private LWF.Movie _targetNavi;
		private NaviViewLoginBonusSeven _naviView;
		
		private ListLoginBonusSeven _list;
		
		private LWF.Movie _title;
		
		private CrystalInfoLoginBonusSeven _crystalInfo;
		
		private string LINKAGE_NAVI = "_loginBonusSeven_naviView";
		private float _width;
		private float _height;
		private int DEF_W = 960;
		
		private int DEF_H = 640;
		private int _nowDayNum;
		
		private bool _isTablet;
		
		public LoginBonusSeven(LWF.Movie mc, float width, float height, bool isTablet):base(mc)
		{
			this._black = this.mc.SearchMovieInstance("black", true);
			this._blackBtn = ButtonSearcher.search(this._black, "btn");
			this._title = this.mc.SearchMovieInstance("title", true);
			this._btnOK = new SubButton(this.mc.SearchMovieInstance("btnOKLoginBonusSeven", true));
			this._btnOK.setVisible(false);
			this._targetNavi = this.mc.SearchMovieInstance("targetNavi", true);
			this._crystalInfo = new CrystalInfoLoginBonusSeven(this.mc.SearchMovieInstance("crystalInfo", true));
			this._crystalInfo.setVisible(false);
			this._list = new ListLoginBonusSeven(this.mc.SearchMovieInstance("list", true));
			this._list.setVisible(false);
			
			this._isTablet = isTablet;
			if (isTablet) {
				// On tablet the view is drawn at 1.5x, so the logical size is the screen size
				// times about two thirds, keeping the layout in 960x640 terms.
				this.mc.scaleX = this.mc.scaleY = 1.5f;
				this._width = width * 0.666666f;
				this._height = height * 0.666666f;
			} else {
				this._width = width;
				this._height = height;
			}
			
			// Centres the 960x640 design on screen. For example, a 1136-wide phone gives (1136 -
			// 960) / 2 * 1 = 88.
			this.mc.x = (this._width - DEF_W) / 2 * this.mc.scaleX;
			this.mc.y = (this._height - DEF_H) / 2 * this.mc.scaleY;
			
			//黒幕配置
			this._black.scaleX = this._width / this._blackBtn.width * 2.0f;
			// The overlay is scaled to twice the logical size relative to its button and shifted
			// back by the view's offset, so it extends beyond the popup on every side.
			this._black.scaleY = this._height / this._blackBtn.height * 2.0f;
			this._black.x = -this.mc.x;
			this._black.y = -this.mc.y;
			this._black.alpha = 0.6f;
		}
		
		public void init(LoginBonus.BonusData[] bonusDataArr, int restDayNum, int nowDayNum, int numCrystalAll, int numCrystalPresent, int numCrystalBuy, string description)
		{
			this._list.init(bonusDataArr, restDayNum, description);
			
			this._crystalInfo.setCrystalNum(numCrystalAll, numCrystalPresent, numCrystalBuy);
			// OK stays disabled and hidden until _showBtnOK runs.
			this._btnOK.disable();
			this._nowDayNum = nowDayNum;
			
			this._title.GotoAndPlay(1);
			
			LoginBonusSeven self = this;
			
			this._list.setAlpha(0.0f);
			this._list.setVisible(true);
			// The row fades in over 6 after a delay of 8, and the crystal info over 6 after a
			// delay of 10. Only the second tween's completion starts the check, so the row has
			// finished fading by then.
			this._list.AddTween().Alpha(1).Duration(6).Delay(20 - 12).Start();
			
			this._crystalInfo.setAlpha(0.0f);
			this._crystalInfo.setVisible(true);
			this._crystalInfo.AddTween().Alpha(1).Duration(6).Delay(20 - 10).
				OnComplete(delegate(Movie __) {
					self._checkNowBonus();
				}).Start();
		}
		
		private void _checkNowBonus()
		{
			LoginBonusSeven self = this;
			
			this._list.AddEH(ListLoginBonusSeven.ON_CHECK, delegate{
					self._onCheck();	
				});
			
			this._list.AddTween().Delay(20 - 5).
				OnComplete(delegate(Movie __) {
					self._list.checkNowBonus(self._nowDayNum);
				}).Start();
		}
		
		private void _onCheck()
		{
			this.DispatchE(LoginBonusSevenEvent.ON_CHECK);
		}
		
		public void onCompleteCheckBonus(string bonusType, int bonusNum = 0, int limitDay = 0)
		{
			LoginBonusSeven self = this;
			// A null bonus type skips the balloon and shows OK at once.
			if(bonusType != null)
			{
				this._targetNavi.AttachMovie(this.LINKAGE_NAVI, "navi", -1, false, null,
				delegate(Movie a) {// onLoaded
					self._naviView = new NaviViewLoginBonusSeven(a);
					self._naviView.AddEH(NaviViewLoginBonusSeven.ON_SHOW_NAVI, delegate{
							self._showBtnOK();
						});
					self._naviView.init(bonusType, bonusNum, limitDay);
				},
				null,null,null,null);
			}
			else{
				this._showBtnOK();
			}
		}
		
		
		public void setCrystalNum(int numCrystalAll, int numCrystalPresent, int numCrystalBuy)
		{
			this._crystalInfo.setCrystalNum(numCrystalAll, numCrystalPresent, numCrystalBuy);
		}
		
		
		private void _showBtnOK()
		{
			LoginBonusSeven self = this;
			
			this._btnOK.setAlpha(0.0f);
			this._btnOK.setVisible(true);
			
			this._btnOK.AddEH(SubButton.PRESS, delegate {
					self._ok();	
				});
			this._btnOK.init();
			
			this._btnOK.AddTween().Alpha(1).Duration(6).Start();
		}
		
		private void _ok()
		{
			this.DispatchE(LoginBonusSevenEvent.OK);
		}
		
		public override void finalize ()
		{
			// The balloon exists only if onCompleteCheckBonus attached it for a non-null bonus
			// type.
			if(this._naviView != null)
			{
				this._naviView.ClearEH(NaviViewLoginBonusSeven.ON_SHOW_NAVI);
				this._naviView.finalize();
				this._targetNavi.DetachMovie("navi");
				this._naviView = null;
			}
			this._targetNavi = null;
			
			this._list.ClearEH(ListLoginBonusSeven.ON_CHECK);
			this._list.finalize();
			this._list = null;
			
			this._crystalInfo.finalize();
			this._crystalInfo = null;
			
			this._btnOK.ClearEH(SubButton.PRESS);
			this._btnOK.finalize();
			this._btnOK = null;
			
			this._title.Stop();
			this._title = null;
			
			base.finalize ();
		}
		
	}
}
