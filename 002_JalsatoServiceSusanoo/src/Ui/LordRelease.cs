/*
 * Shows a popup when a lord is released. The constructor finds the child movies, stops and hides
 * the mask, stops the background effect, and scales and centers the whole movie for the screen.
 * init loads the lord's name frame, type background and icons, then plays the movie. Two named
 * events drive the rest: "showLordAndEffect" starts the lord effect, mask, background effect and
 * sound once, and "onShowLordRelease" enables the OK and shop buttons, which dispatch
 * LordReleaseEvent names. finalize clears both handlers and detaches the icons attached in init.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
//	===========================================================
//	Class	: LordRelease
//	Date	: 2013/06/04
//	Summary	: 領主解放時のポップアップ
//	===========================================================
	internal class LordRelease : ViewBase
	{
		private SubButton _btnOK;
		private SubButton _btnGoShop;
		 
		private LWF.Movie _nameMc;
		private LordAndEffect _lordAndEffect;
		
		private LWF.Movie _lordShade;
		private LWF.Movie _target;
		
		private LWF.Movie _typeBg;
		
		private LWF.Movie _lordMask;
		private LWF.Movie _targetM;
		private LWF.Movie _effectBack;
		
		private LWF.Button _btn;
		
		private float _width;
		private float _height;
		
		private bool _isTablet;
		
		private int DEF_W = 1136;
		private int DEF_H = 640;
		
		/// <summary>
		/// This is 1.0 on phones and 1.5 on tablets; the layout is designed at DEF_W by DEF_H.
		/// </summary>
		private float _mcScale = 1.0f;

		public LordRelease (LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			this._btn = ButtonSearcher.search(this.mc, "btn");
			this._btnOK = new SubButton(this.mc.SearchMovieInstance("btnOKLordRelease", true));
			this._btnGoShop = new SubButton(this.mc.SearchMovieInstance("btnGoShopLordRelease", true));
			this._nameMc = this.mc.SearchMovieInstance("nameMc", true);
			this._lordAndEffect = new LordAndEffect(this.mc.SearchMovieInstance("lordAndEffect", true));
			this._lordShade = this.mc.SearchMovieInstance("lordShade", true);
			this._target = this._lordShade.SearchMovieInstance("target", true);
			this._typeBg = this.mc.SearchMovieInstance("typeBg", true);
			this._lordMask = this.mc.SearchMovieInstance("lordMask", true);
			this._targetM = this._lordMask.SearchMovieInstance("target", true);
			this._lordMask.Stop();
			this._lordMask.Visible = false;
			this._effectBack = this.mc.SearchMovieInstance("effectBack", true);
			this._effectBack.Stop();
			
			this._isTablet = isTablet;
			if(isTablet){
				this._mcScale = 1.5f;
			}
			// Width and height are converted to movie units, and the offset centers the 1136 by
			// 640 layout: a tablet width of 2048 gives (2048 / 1.5 − 1136) / 2 × 1.5 = 172.
			this._width = width / this._mcScale;
			this._height = height / this._mcScale;
			this.mc.scaleY = this.mc.scaleX = this._mcScale;
			this.setX( ((this._width - DEF_W) / 2) * this._mcScale);
			this.setY( ((this._height - DEF_H) / 2) * this._mcScale);
		}
		
		public void init(string lordName, string lordType)
		{
			LordRelease self = this;
			// The buttons stay disabled until the "onShowLordRelease" event, so presses during the
			// intro animation do nothing.
			this._btnOK.disable();
			this._btnGoShop.disable();
			this._typeBg.GotoAndStop(lordType);
			// The shade icon and the masked icon are attached under "icon" and "lord1"; finalize
			// detaches them by these names.
			this._attachLWF(this._target, "icon_all_shade."+ lordName, "icon", null, false);
			this._nameMc.GotoAndStop(lordName);
			this._lordAndEffect.init(lordName);
			this._attachLWF(this._targetM, "icon_all."+ lordName, "lord1", null, false);
			this.lwfSetEventHandler("showLordAndEffect", (LWF.Movie m, LWF.Button b)=>{
				// The handler removes itself first, so the effect and sound start only once even
				// if the event is raised again.
				self.lwfClearEventHandler("showLordAndEffect");
				self._lordAndEffect.show();
				self._effectBack.GotoAndPlay(1);
				self._lordMask.GotoAndPlay(1);
				self._lordMask.Visible = true;
				SusanooSoundEngine.GetInstance().Play(438002);
			});
			this.lwfSetEventHandler("onShowLordRelease", (LWF.Movie m, LWF.Button b)=>{
				self._btnSet();
			});
			this.mc.GotoAndPlay(1);
		}
		
		private void _btnSet()
		{
			LordRelease self = this;
			// Clearing the event first stops a second "onShowLordRelease" from adding another
			// press handler to each button.
			this.lwfClearEventHandler("onShowLordRelease");
			
			this._btnOK.AddEH(SubButton.PRESS, 
			                  ()=>{
				self.DispatchE(LordReleaseEvent.OK);
			});
			this._btnOK.enable();
			this._btnGoShop.AddEH(SubButton.PRESS, 
			                      ()=>{
				self.DispatchE(LordReleaseEvent.GO_SHOP);
			});
			this._btnGoShop.enable();
			
			
		}
		
		public override void finalize ()
		{
			// Both handlers are cleared here as well, because the popup can be closed before
			// either event has been raised.
			this.lwfClearEventHandler("showLordAndEffect");
			
			this.lwfClearEventHandler("onShowLordRelease");
			
			this._btnOK.ClearEH(SubButton.PRESS);
			this._btnOK.finalize();
			this._btnOK = null;
			
			this._btnGoShop.ClearEH(SubButton.PRESS);
			this._btnGoShop.finalize();
			this._btnGoShop = null;
			
			this._nameMc.Stop();
			this._nameMc = null;
			
			this._lordAndEffect.finalize();
			this._lordAndEffect = null;
			
			this._target.DetachLWFObject("icon");
			this._target = null;
			this._lordShade = null;
			
			this._typeBg.Stop();
			this._typeBg = null;
			
			this._btn = null;
			
			this._effectBack.Stop();
			this._effectBack = null;
			
			this._targetM.DetachLWFObject("lord1");
			this._targetM = null;
			this._lordMask.Stop();
			this._lordMask = null;
			
			base.finalize ();
		}
	}
	
	/// <summary>
	/// Event names dispatched by LordRelease when the OK button or the shop button is pressed.
	/// </summary>
	internal class LordReleaseEvent{
		public const string OK = "CLOSE_LordReleaseEvent";
		public const string GO_SHOP = "GO_SHOP_LordReleasegEvent";
	}
	
//	===========================================================
//	Class	: LordAndEffect
//	Date	: 2013/06/04
//	===========================================================
	internal class LordAndEffect : ViewBase
	{
		private LWF.Movie _target1;
		private LWF.Movie _target2;
		
		/// <summary>
		/// The effect stays stopped and hidden until show is called, so init only loads the two
		/// icons.
		/// </summary>
		public LordAndEffect (LWF.Movie mc) : base(mc)
		{
			this._target1 = this.mc.SearchMovieInstance("target1", true);
			this._target2 = this.mc.SearchMovieInstance("target2", true);
			this.mc.Stop();
			this.setVisible(false);
		}
		
		public void init(string lordName)
		{
			this._attachLWF(this._target1, "icon_all."+ lordName, "lord2", null, false);
			this._attachLWF(this._target2, "icon_all."+ lordName, "lord3", null, false);
		}
		
		public void show()
		{
			this.setVisible(true);
			this.mc.GotoAndPlay(1);
		}
		
		
		public override void finalize()
		{
			this._target1.DetachLWFObject("lord2");
			this._target2.DetachLWFObject("lord3");
			this._target1 = null;
			this._target2 = null;
			
			base.finalize();						
		}
	}
}
