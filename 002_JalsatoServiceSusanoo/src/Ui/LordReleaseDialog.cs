/*
 * Shows a dialog announcing a newly available lord. The constructor finds the child clips, sizes
 * the dimmed backdrop to the screen, and leaves the clip hidden, transparent and enlarged. init
 * fills in the icon, name, type and header, wires the close button and the optional shop button,
 * then tweens the clip in and attaches a particle effect when the tween ends. Button presses reach
 * listeners as LordReleaseDialogEvent strings through DispatchE, and finalize clears the handlers
 * and detaches the attached icon and effect.
 */
using System;
using LWF;
using TweenLWF;
using Jalsato.Service.Susanoo.Tutorial;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class LordReleaseDialog : ViewBase
	{
		private static readonly string LINKAGE_EFFECT = "_lordReleaseDialog__effect_effectParticle";
		private static readonly string TXT_exp = "txtExp";

		private Movie _black;
		
		private Button _btn;

		private SubButton _btnClose;
		
		private SubButton _btnGoShop;

		private Movie _header;

		private Movie _nameMc;

		private Movie _targetChara;

		private Movie _magicCircle;

		private Movie _typeBg;

		private float _mcScale;

		private float _width;

		private float _height;

		public LordReleaseDialog(Movie mc, float width, float height, bool isTablet)
			: base(mc)
		{
			_black = this.mc.SearchMovieInstance("black");
			_btn = ButtonSearcher.search(_black, "btn");

			_btnClose = new SubButton(mc: this.mc.SearchMovieInstance("btnCloseLordReleaseDialog"));
			_btnGoShop = new SubButton(mc: this.mc.SearchMovieInstance("btnGoShopLordReleaseDialog"));

            _nameMc = this.mc.SearchMovieInstance("nameMc");
            _targetChara = this.mc.SearchMovieInstance("targetChara");
            _magicCircle = this.mc.SearchMovieInstance("magicCircle");
            _typeBg = this.mc.SearchMovieInstance("typeBg");
            _header = this.mc.SearchMovieInstance("header");

			// On tablets _width is about two thirds of the screen and the clip is scaled by 1.5,
			// so _width * _mcScale comes back to roughly the screen size; for example, width 1536
			// gives a _width of about 1024.
			if (isTablet)
			{
				_mcScale = 1.5f;

				_width = width * 0.666666f;
				_height = height * 0.666666f;

				// The backdrop starts at minus _width / _height from the centred clip origin and
				// is scaled to twice that size relative to _btn, so it reaches the screen edges on
				// both sides.
				_black.x = -MathEx.Floor(_width);
				_black.y = -MathEx.Floor(_height);
				_black.scaleX = (_width / _btn.width) * 2;
				_black.scaleY = (_height / _btn.height) * 2;
			}
			else
			{
				_mcScale = 1.0f;
				_width = width;
				_height = height;

				_black.x = -MathEx.Floor(_width);
				_black.y = -MathEx.Floor(_height);
				_black.scaleX = (_width / _btn.width) * 2;
				_black.scaleY = (_height / _btn.height) * 2;
			}

			// The clip origin sits at the screen centre, and the backdrop offsets above and the
			// effect offsets in _addEffect are measured from it.
			this.mc.x = width / 2.0f;
			this.mc.y = height / 2.0f;

			_black.alpha = ViewBase.BLACK_FRONT_ALPHA;
			this.mc.alpha = 0.0f;
			// The clip starts at _mcScale divided by BLACK_FRONT_ALPHA, and the tween in init
			// brings it back to _mcScale while alpha goes from 0 to 1.
			this.mc.scaleX = this.mc.scaleY = _mcScale / ViewBase.BLACK_FRONT_ALPHA;
			this.mc.Visible = false;
		}

		#region implemented abstract members of ViewBase

		public override void finalize()
		{
			_btnClose.ClearEH(SubButton.PRESS);
			_btnClose.finalize();
			_btnClose = null;
			
			_btnGoShop.ClearEH(SubButton.PRESS);
			_btnGoShop.finalize();
			_btnGoShop = null;

			// The effect is attached only when the tween in init completes, so a dialog closed
			// before then has no "effect" child to detach.
			if (mc["effect"] != null)
			{
				mc.DetachMovie("effect");
			}

			_targetChara.DetachLWFObject("icon");
			_targetChara = null;
			
			_btn = null;
			_black = null;

			_magicCircle.Stop();
			_magicCircle = null;
			
			_typeBg.Stop();
			_typeBg = null;
			
			_nameMc.Stop();
			_nameMc = null;
			
			_header.Stop();
			_header = null;

			base.finalize();
		}

		#endregion

		/// <summary>
		/// Call once after construction, because the dialog stays invisible until this runs.
		/// lordName serves both as the suffix of the icon linkage and as a frame label of _nameMc,
		/// and lordType as a frame label of _typeBg, so each must match labels in the LWF data.
		/// </summary>
		public void init(string lordName, string lordType, bool isPurchase = false, bool shouldShowShopBtn = false)
		{
			// The tutorial CloseLord event fires before CLOSE is dispatched.
			Action onPressCloseBtn = () =>
			{
				TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.CloseLord);
				_close();
			};

			_btnClose.AddEH(SubButton.PRESS, onPressCloseBtn);

			_btnClose.init();

			if (shouldShowShopBtn)
			{
				Action onPressGoToShopBtn = () =>
				{
					_goShop();
				};
				
				_btnGoShop.AddEH(SubButton.PRESS, onPressGoToShopBtn);
				_btnGoShop.init();
			}
			else
			{
				// Without the flag, the shop button gets no handler and is only hidden.
				_btnGoShop.setVisible(false);
			}

			_typeBg.GotoAndStop(lordType);

			_attachLWF(_targetChara, "icon_all." + lordName, "icon");
			_nameMc.GotoAndStop(lordName);

			// isPurchase false selects the "release" header frame and true selects "buy", each
			// paired with its own fixed explanation text.
			if (!isPurchase)
			{
				_header.GotoAndStop("release");
				setTxt(TXT_exp, "新しいロードがショップで購入可能になりました");
			}
			else
			{
				_header.GotoAndStop("buy");
				setTxt(TXT_exp, "新しいロードを選択できるようになりました");
			}

			mc.Visible = true;

			// The pop-in lasts 6 frames after a 1-frame delay, with Back.Out easing settling on
			// _mcScale.
			LWFTween.AddTween(tweenTarget: mc).Alpha(finalValue: 1.0f).ScaleX(finalValue: _mcScale).ScaleY(finalValue: _mcScale).Duration(frame: 6).Delay(frame: 1).SetEasing(easeFunction: TweenLWF.Tween.Easing.Back.Out).OnComplete((Action<Movie>)((__) =>
			{
				_addEffect();
			})).Start();
		}

		private void _addEffect()
		{
			// The clip is attached under the name "effect" that finalize looks for, and the
			// callback offsets it by (-440, -370) from the dialog centre.
			mc.AttachMovie(
				LINKAGE_EFFECT,
				"effect",
				-1,
				false,
				null,
				_ =>
				{
					_.x = -440.0f;
					_.y = -370.0f;
				});
		}
		
		private void _goShop()
		{
			DispatchE(LordReleaseDialogEvent.GO_SHOP);
		}

		private void _close()
		{
			DispatchE(LordReleaseDialogEvent.CLOSE);
		}
	}

	/// <summary>
	/// These are the event names that LordReleaseDialog dispatches: CLOSE from the close button,
	/// and GO_SHOP from the shop button when it is shown.
	/// </summary>
	internal class LordReleaseDialogEvent
	{
		public const string CLOSE = "CLOSE_LordReleaseDialogEvent";
		public const string GO_SHOP = "GO_SHOP_LordReleaseDialogEvent";
	}
}
