/*
 * Full-screen tutorial popup with close and OK buttons. The constructor sizes a backing "black"
 * clip to cover the screen, centers the popup and hides it at zero alpha. init wires the buttons
 * to TutorialEvent names and tweens the popup in. On tablets the popup is drawn at 1.5 scale, so
 * the backing size is divided by 1.5 (× 0.666666) to still match the screen once scaled.
 */
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class Tutorial : ViewBase
	{
		private LWF.Movie _black;
		private LWF.Button _btn;
		private SubButton _btnClose;
		private SubButton _btnOK;
		private LWF.Movie _targetNavi;
		private float _mcScale;
		private float _width;
		private float _height;
		public Tutorial(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_black = this.mc.SearchMovieInstance("black");
			_btn = ButtonSearcher.search(_black, "btn");
			_btnClose = new Jalsato.Service.Susanoo.Ui.SubButton(this.mc.SearchMovieInstance("btnCloseTutorial"));
			_btnOK = new Jalsato.Service.Susanoo.Ui.SubButton(this.mc.SearchMovieInstance("btnOKTutorial"));
			if (this.mc.SearchMovieInstance("targetNavi") != null)
			{
				_targetNavi = this.mc.SearchMovieInstance("targetNavi");
				_attachLWF(_targetNavi, "icon_all.navi", "navi");
			}

			if (isTablet)
			{
				_mcScale = 1.5f;
				_width = width * 0.666666f;
				_height = height * 0.666666f;
				// The backing starts at minus the width and height from the popup's center. It is
				// scaled so its button spans twice that, covering the whole screen around the
				// center.
				_black.x = (float)-MathEx.Floor(_width);
				_black.y = (float)-MathEx.Floor(_height);
				_black.scaleX = _width / this._btn.width * 2f;
				_black.scaleY = _height / this._btn.height * 2f;
			}
			else
			{
				_mcScale = 1;
				_width = width;
				_height = height;
				_black.x = (float)-MathEx.Floor(_width);
				_black.y = (float)-MathEx.Floor(_height);
				_black.scaleX = _width / this._btn.width * 2f;
				_black.scaleY = _height / this._btn.height * 2f;
			}

			this.mc.x = width / 2;
			this.mc.y = height / 2;
			_black.alpha = BLACK_FRONT_ALPHA;
			this.mc.alpha = 0;
			// Starts larger than the final scale by a factor of 1 / BLACK_FRONT_ALPHA. The tween
			// in init shrinks it back to _mcScale.
			this.mc.scaleX = this.mc.scaleY = _mcScale / BLACK_FRONT_ALPHA;
			this.mc.Visible = false;
		}

		public void init()
		{
			var self = this;
			_btnClose.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, () =>
			{
				self.DispatchE(TutorialEvent.CLOSE);
			});
			_btnClose.init();
			_btnOK.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, () =>
			{
				self.DispatchE(TutorialEvent.OK);
			});
			_btnOK.init();

			this.mc.Visible = true;
			// Fades alpha to 1 and scales to _mcScale with Back.Out easing, which overshoots
			// slightly before settling.
			LWFTween.AddTween(mc).Alpha(1f).ScaleX(_mcScale).ScaleY(_mcScale).Duration(6).Delay(1).SetEasing(Tween.Easing.Back.Out).Start();
		}

		public override void finalize()
		{
			_btnClose.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
			_btnClose.finalize();
			_btnClose = null;
			_btnOK.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
			_btnOK.finalize();
			_btnOK = null;
			// The navi icon exists only when the "targetNavi" instance was found in the
			// constructor.
			if (_targetNavi != null)
			{
				if (_targetNavi["navi"] != null) { _targetNavi.DetachLWFObject("navi"); }
				_targetNavi = null;
			}
			base.finalize();
		}
	}
}
