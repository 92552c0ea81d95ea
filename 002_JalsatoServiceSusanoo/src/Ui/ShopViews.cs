/*
 * Builds the shop screen's header, genre buttons and footer agreement panel on top of LWF movie
 * clips, and turns button presses into named events raised with DispatchE. HeaderBg stretches its
 * background to a given width and raises BACK_SHOP or CLOSE_SHOP. ShopTitleView owns a HeaderBg
 * and passes its close event on to its own listeners. BtnGenre runs a show, press and hide
 * animation cycle and reports a press when its hide animation finishes. AgreementViewShop shows
 * crystal balances and raises one event per footer button. Each view expects its constructor, then
 * init (or initTreasure/initOther), then finalize.
 */
using System;

namespace Jalsato.Service.Susanoo.Ui {
	// -----------------------------------------------------------------------------------
	/// ViewBase
	// -----------------------------------------------------------------------------------
	#region ViewBase

	internal class HeaderBg : ViewBase {
		private SubButton _btnBack;
		private SubButton _btnClose;

		private LWF.Movie _center;
		private LWF.Movie _right;
		private LWF.Movie _left;

		private float WIDTH_R = 9f;
		private float WIDTH_C = 10f;
		private float X_BTNCLOSE = -55f;

		/// <summary>
		/// Lays the header out for the given width: the right piece sits at width, and the center
		/// piece is scaled to fill the gap up to WIDTH_R before it. For example, width 100 with
		/// center.x 5 gives scaleX (100 - 9 - 5) / 10 = 8.6, and the close button goes at 100 - 55
		/// = 45.
		/// </summary>
		public HeaderBg(LWF.Movie mc, float width, bool isTablet) : base(mc) {
			_center = this.mc.SearchMovieInstance("center");
			_right = this.mc.SearchMovieInstance("right");
			_left = this.mc.SearchMovieInstance("left");

			_btnBack = new SubButton(this.mc.SearchMovieInstance("btnBackShopMain"));
			_btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseShopMain"));

			_right.x = width;
			_center.scaleX = (width - WIDTH_R - _center.x) / WIDTH_C;
			_btnClose.setX(width + X_BTNCLOSE);
		}

		/// <summary>
		/// While true, back and close presses return early and leave their handlers attached, so a
		/// later press can still go through once this is reset.
		/// </summary>
		public bool DontClose {
			get;
			set;
		}

		/// <summary>
		/// With isShowBack false the back button is disabled and hidden and gets no handler; the
		/// close button is always wired.
		/// </summary>
		public void init(bool isShowBack = false) {
			if(!isShowBack) {
				_btnBack.disable();
				_btnBack.setVisible(false);
			} else {
				_btnBack.AddEH(SubButton.PRESS, () => {
					_back();
				});
				_btnBack.init();
			}

			_btnClose.AddEH(SubButton.PRESS, () => {
				_close();
			});
			_btnClose.init();
		}

		/// <summary>
		/// The press handler is removed before dispatching, so one header only raises BACK_SHOP
		/// once.
		/// </summary>
		private void _back() {
			if(DontClose) {
				return;
			}

			_btnBack.ClearEH(SubButton.PRESS);

			DispatchE("BACK_SHOP");
		}

		/// <summary>
		/// Same single-shot pattern as _back, for CLOSE_SHOP.
		/// </summary>
		private void _close() {
			if(DontClose) {
				return;
			}

			_btnClose.ClearEH(SubButton.PRESS);

			DispatchE("CLOSE_SHOP");
		}

		#region IDisposable
		
		/// <summary>
		/// Handlers are cleared before each button's own finalize so that no closure into this view
		/// stays on a button.
		/// </summary>
		public override void finalize() {
			_center = null;
			_right = null;
			_left = null;

			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.finalize();
			_btnBack = null;

			_btnClose.ClearEH(SubButton.PRESS);
			_btnClose.finalize();
			_btnClose = null;

			base.finalize();
		}

		#endregion IDisposable
	}

	/// <summary>
	/// 商店ジャンルボタン
	/// </summary>
	internal class BtnGenre : ViewBase {
		private LWF.Button _btn;
		private bool _isPush;

		private LWF.Movie _newMc;

		/// <summary>
		/// Suffixed with the clip name in the constructor, so each genre button listens for its own
		/// LWF events, e.g. ON_SHOW plus the clip name.
		/// </summary>
		private string SHOW = "ON_SHOW";
		private string HIDE = "ON_HIDE";

		private bool enable = true;

		public BtnGenre(LWF.Movie mc) : base(mc) {
			_btn = ButtonSearcher.search(this.mc, "btn");
			_newMc = this.mc.SearchMovieInstance("newMc");

			SHOW += this.mc.name;
			HIDE += this.mc.name;
		}

		public static string PRESS = "PRESS_BTNGENRE";
		public static string ON_HIDE = "ON_HIDE_BTNGENRE";

		/// <summary>
		/// An auto-property that starts false, so presses are ignored until the caller sets it
		/// true; the private enable field does not feed it.
		/// </summary>
		public bool Enable {
			get;
			set;
		}
		// -----------------------------------------------------------------------------------
		//  Method
		// -----------------------------------------------------------------------------------
		/// <summary>
		///  初期化
		/// </summary>
		public void init() {
			// Resets the pushed flag and leaves the clip stopped and hidden until show is called.
			_isPush = false;

			mc.Stop();
			mc.Visible = false;
			_newMc.Visible = false;
		}

		public void setNew(bool isNew) {
			_newMc.Visible = isNew;
		}

		/// <summary>
		/// The press handler is attached only when the SHOW event fires at the end of the "show"
		/// animation, so the button cannot be pressed while it is animating in.
		/// </summary>
		public void show() {
			mc.Visible = true;
			lwfSetEventHandler(SHOW, (m, b) => {
				_onShow();
			});
			mc.GotoAndPlay("show");
		}

		/// <summary>
		/// Lets code trigger the same path as a tap, including the Enable check.
		/// </summary>
		public void programCalledOnPress() {
			_onPress();
		}

		private void _onShow() {
			lwfClearEventHandler(SHOW);
			mc.GotoAndStop("def");

			_btn.AddEH(LwfButtonEvent.PRESS, () => {
				_onPress();
			});
		}

		/// <summary>
		/// Blocks input under the "Shop_BtnGenre" key, raises PRESS at once, then plays "press";
		/// the same key is unlocked only when that animation's HIDE event arrives.
		/// </summary>
		private void _onPress() {
			if(!Enable) {
				return;
			}

			ViewEngine.GetInstance().BlockInteraction("Shop_BtnGenre",false, 0f);

			_isPush = true;

			_btn.ClearEH(LwfButtonEvent.PRESS);

			DispatchE(PRESS);

			lwfSetEventHandler(HIDE, (m, b) => {
				_onHide();
				ViewEngine.GetInstance().UnlockInteraction("Shop_BtnGenre", true);
			});
			mc.GotoAndPlay("press");
		}

		/// <summary>
		/// A pushed button ignores hide so its press animation is not replaced; unpushed buttons
		/// play "hide" without raising ON_HIDE.
		/// </summary>
		public void hide() {
			if(_isPush) {
				return;
			}

			lwfSetEventHandler(HIDE, (m, b) => {
				_onHide();
			});
			mc.GotoAndPlay("hide");
		}

		/// <summary>
		/// ON_HIDE is raised only for the pressed button, after it has stopped on its "onHide"
		/// frame.
		/// </summary>
		private void _onHide() {
			lwfClearEventHandler(HIDE);
			mc.GotoAndStop("onHide");

			if(_isPush) {
				DispatchE(ON_HIDE);
			}
		}
		
		public override void finalize() {
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_btn = null;

			_newMc = null;

			lwfClearEventHandler(SHOW);
			lwfClearEventHandler(HIDE);

			// Returns the clip to its first frame so it can be reused from a known state.
			mc.GotoAndStop(1);

			base.finalize();
		}
	}

	internal class ShopTitleView : ViewBase {
		private LWF.Movie _title;
		private HeaderBg _headerBg;

		public ShopTitleView(LWF.Movie mc, float width, bool isTablet = false) : base(mc) {
			_title = this.mc.SearchMovieInstance("title");
			// Centers the title across the given width.
			_title.x = width / 2;

			_headerBg = new HeaderBg(this.mc.SearchMovieInstance("headerBg"), width, isTablet);
		}

		public bool DontClose {
			get {
				return _headerBg.DontClose;
			}
			set {
				_headerBg.DontClose = value;
			}
		}

		/// <summary>
		/// The back button is disabled here, so only CLOSE_SHOP is relayed to this view's
		/// listeners.
		/// </summary>
		public void init() {
			_headerBg.AddEH("CLOSE_SHOP", () => {
				_close();
			});
			_headerBg.init(false);
		}

		/// <summary>
		/// Detaches from the header before re-raising, matching the header's single-shot close.
		/// </summary>
		private void _close() {
			_headerBg.ClearEH("CLOSE_SHOP");

			DispatchE("CLOSE_SHOP");
		}



		#region IDisposable
		
		public override void finalize() {
			// Clears BACK_SHOP as well, even though init never registers it.
			_headerBg.ClearEH("BACK_SHOP");
			_headerBg.ClearEH("CLOSE_SHOP");
			_headerBg.finalize();
			_headerBg = null;

			_title = null;

			base.finalize();
		}
		
		#endregion IDisposable
	}

	#endregion ViewBase
	// -----------------------------------------------------------------------------------



	// -----------------------------------------------------------------------------------
	/// AgreementView
	// -----------------------------------------------------------------------------------
	#region AgreementView

	internal class AgreementViewShop : ViewBase {
		public const string AGE = "AGE_Agreement";
		public const string HISTORY = "HISTORY_Agreement";
		public const string INQUIRY = "INQUIRY_Agreement";
		public const string CURRENCY = "CURRENCY_Agreement";
		public const string LAW = "LAW_Agreement";

		private SubButton _btnInquiry;
		private SubButton _btnHistory;
		private SubButton _btnAgeVerification;
		private SubButton _btnCurrency;
		private SubButton _btnLaw;

		private LWF.Movie _crystalInfo;

		public AgreementViewShop(LWF.Movie mc, float width) : base(mc) {
			_btnAgeVerification = new SubButton(this.mc.SearchMovieInstance("btnAgeVerificationShop"));
			_btnCurrency = new SubButton(this.mc.SearchMovieInstance("btnCurrencyShop"));
			_btnHistory = new SubButton(this.mc.SearchMovieInstance("btnHistoryShop"));
			_btnInquiry = new SubButton(this.mc.SearchMovieInstance("btnInquiryShop"));
			_btnLaw = new SubButton(this.mc.SearchMovieInstance("btnLawShop"));
			_crystalInfo = this.mc.SearchMovieInstance("crystalInfo");
			// Anchors the balance panel 249 units in from the right edge; a width of 1136 puts it
			// at x 887.
			_crystalInfo.x = width - 249;
		}

		/// <summary>
		/// Shows the "crystal" frame with all five buttons wired. The age-verification button is
		/// always given a handler and initialized, then disabled when the flag is false.
		/// </summary>
		public void initTreasure(int crystalNum, int crystalBuyNum, int crystalPresentNum, bool showAgeVerificationButton) {
			mc.GotoAndStop("crystal");
			// Prefixing with string.Empty turns each count into its decimal text.
			_crystalInfo.SetText("txtCrystal", string.Empty + crystalNum);
			_crystalInfo.SetText("txtCrystalBuy", string.Empty + crystalBuyNum);
			_crystalInfo.SetText("txtCrystalPresent", string.Empty + crystalPresentNum);

			_btnAgeVerification.AddEH(SubButton.PRESS, () => {
				_ageVerification();
			});
			_btnAgeVerification.init();

			if(!showAgeVerificationButton) {
				_btnAgeVerification.disable();
			}

			_btnCurrency.AddEH(SubButton.PRESS, () => {
				_currency();
			});
			_btnCurrency.init();

			_btnHistory.AddEH(SubButton.PRESS, () => {
				_history();
			});
			_btnHistory.init();

			_btnInquiry.AddEH(SubButton.PRESS, () => {
				_inquiry();
			});
			_btnInquiry.init();

			_btnLaw.AddEH(SubButton.PRESS, () => {
				_law();
			});
			_btnLaw.init();
		}

		public void hideAgeVerificationButton() {
			if(_btnAgeVerification != null) {
				_btnAgeVerification.setVisible(false);
			}
		}

		/// <summary>
		/// Shows the "other" frame: the balance panel is hidden and only the history and inquiry
		/// buttons are wired, while the rest are disabled and hidden.
		/// </summary>
		public void initOther(int crystalNum, int crystalBuyNum, int crystalPresentNum) {
			mc.GotoAndStop("other");

			_crystalInfo.SetText("txtCrystal", string.Empty + crystalNum);
			_crystalInfo.SetText("txtCrystalBuy", string.Empty + crystalBuyNum);
			_crystalInfo.SetText("txtCrystalPresent", string.Empty + crystalPresentNum);

			_crystalInfo.Visible = false;

			_btnAgeVerification.disable();
			_btnAgeVerification.setVisible(false);

			_btnCurrency.disable();
			_btnCurrency.setVisible(false);

			_btnHistory.AddEH(SubButton.PRESS, () => {
				_history();
			});
			_btnHistory.init();

			_btnInquiry.AddEH(SubButton.PRESS, () => {
				_inquiry();
			});
			_btnInquiry.init();

			_btnLaw.disable();
			_btnLaw.setVisible(false);
		}
		
		/// <summary>
		/// Returns without doing anything once finalize has nulled the panel, so late balance
		/// updates after teardown are harmless.
		/// </summary>
		public void updateBalance(int crystalNum, int crystalBuyNum, int crystalPresentNum) {
			if(_crystalInfo == null) {
				return;
			}

			_crystalInfo.SetText("txtCrystal", string.Empty + crystalNum);
			_crystalInfo.SetText("txtCrystalBuy", string.Empty + crystalBuyNum);
			_crystalInfo.SetText("txtCrystalPresent", string.Empty + crystalPresentNum);
		}



		private void _ageVerification() {
			DispatchE(AGE);
		}

		private void _currency() {
			DispatchE(CURRENCY);
		}

		private void _history() {
			DispatchE(HISTORY);
		}

		private void _inquiry() {
			DispatchE(INQUIRY);
		}

		private void _law() {
			DispatchE(LAW);
		}



		#region IDisposable
		
		/// <summary>
		/// Clears and finalizes all five buttons, including ones initOther left unwired. The fields
		/// are nulled afterwards, which the null check in hideAgeVerificationButton relies on.
		/// </summary>
		public override void finalize() {
			_btnAgeVerification.ClearEH(SubButton.PRESS);
			_btnAgeVerification.finalize();
			_btnAgeVerification = null;

			_btnCurrency.ClearEH(SubButton.PRESS);
			_btnCurrency.finalize();
			_btnCurrency = null;

			_btnHistory.ClearEH(SubButton.PRESS);
			_btnHistory.finalize();
			_btnHistory = null;

			_btnInquiry.ClearEH(SubButton.PRESS);
			_btnInquiry.finalize();
			_btnInquiry = null;

			_btnLaw.ClearEH(SubButton.PRESS);
			_btnLaw.finalize();
			_btnLaw = null;

			_crystalInfo = null;

			base.finalize();
		}
		
		#endregion IDisposable

	}
	#endregion AgreementView
	// -----------------------------------------------------------------------------------
}
