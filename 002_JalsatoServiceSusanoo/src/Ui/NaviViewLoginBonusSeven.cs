/*
 * Shows the navigation balloon with the bonus amount and its type icon. init registers a handler
 * for the movie's own "onShowNaviView" event and plays from frame 1. When the timeline raises that
 * event, _onShow removes the handler, stops the movie and raises ON_SHOW_NAVI, which
 * LoginBonusSeven uses to reveal its OK button.
 */
using LWF;
using TweenLWF;
namespace Jalsato.Service.Susanoo.Ui
{
	internal class NaviViewLoginBonusSeven : ViewBase
	{
		public static string ON_SHOW_NAVI = "ON_SHOW_NaviViewLoginBonusSeven";
		
		private LWF.Movie _hukidasi;
		private string ON_SHOW = "onShowNaviView";
		private string TXT_CrystalExp = "txtCrystalExp";
		private NumPrice _numBonus;
	 	
		public NaviViewLoginBonusSeven(LWF.Movie mc) : base (mc)
		{
			this._hukidasi = mc.SearchMovieInstance("hukidasi", true);
			
			this._numBonus = new NumPrice(this._hukidasi.SearchMovieInstance("numBonus", true));
		}
		
		public void init(string bonusType, int bonusNum, int limitDay = 0)
		{
			this._numBonus.setNum(bonusNum);
			this._numBonus.setIcon(bonusType);
			
			if(bonusType == "crystal" && limitDay != 0)
			{
				this._hukidasi.SetText(TXT_CrystalExp, string.Empty);
			}
			else{
				this._hukidasi.SetText(TXT_CrystalExp, string.Empty);
			}
			
			
			NaviViewLoginBonusSeven self = this;
			
			this.lwfSetEventHandler(self.ON_SHOW, delegate(Movie m, LWF.Button b) {
					self._onShow();
				});
			
			this.mc.GotoAndPlay(1);
		}
		
		private void _onShow()
		{
			// Removing the handler first makes the notification fire once per init.
			this.lwfClearEventHandler(this.ON_SHOW);
			this.mc.Stop();
			this.DispatchE(NaviViewLoginBonusSeven.ON_SHOW_NAVI);
		
		}
		
		public override void finalize ()
		{
			this.lwfClearEventHandler(this.ON_SHOW);
			
			this.mc.Stop();
			this._numBonus.finalize();
			this._numBonus = null;
			this._hukidasi = null;
			
			base.finalize ();
		}
	}
}
