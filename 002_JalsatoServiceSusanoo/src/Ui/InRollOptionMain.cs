/*
 * Runs the scrolling body of the options screen: thirteen buttons indexed by BtnTypeOptionMain
 * value. Sound, BGM, notice and recording each have an on/off pair of which only one is shown,
 * alongside a recording-detail button and four linked-account buttons. It handles no input itself;
 * the owning screen passes touch coordinates to onPress and then releaseBtn, and reads
 * getDispatchEventName only after releaseBtn returns true. Visibility is always derived from the
 * flag fields through _isVisible, so a changed flag shows on screen once _switchBtn reapplies it
 * to every button.
 */
using LWF;


namespace Jalsato.Service.Susanoo.Ui
{
	internal class InRollOptionMain : ViewBase
	{
		/// <summary>
		/// Indexed by the integer value of BtnTypeOptionMain; hit-testing, sizes and visibility all
		/// cast between index and type, so the slots must follow the enum order.
		/// </summary>
		private ListEx<SubButton> _btns;

		/// <summary>
		/// Button chosen by the last onPress; NotUse means nothing was hit. It is not reset after
		/// release, so getDispatchEventName still sees it.
		/// </summary>
		private BtnTypeOptionMain _nowBtn;

		/// <summary>
		/// Offset of the roll's origin on screen, added to each button's own position when building
		/// hit rectangles.
		/// </summary>
		private float ROLL_POS_X = 205f;

		private float ROLL_POS_Y = 130f;

		private float _unitHeight;

		private bool _isOnSE;

		private bool _isOnBGM;

		private bool _isOnNotice;

		private bool _isOnRec;

		private bool _isShowRecAll;

		private bool _isShowRecDetailBtn;

		private float BTN_OK_WIDTH = 210f;

		private float BTN_OK_HEIGHT = 50f;

		private float BTN_DETAIL_WIDTH = 125f;

		private float BTN_DETAIL_HEIGHT = 40f;

		private float BTN_SNS_WIDTH = 80f;

		private float BTN_SNS_HEIGHT = 90f;

		private string LINKAGE_GREEN = "_option__btn_btnInnerBgGreen";

		private string LINKAGE_RED = "_option__btn_btnInnerBgRed";

		public InRollOptionMain(LWF.Movie mc) : base(mc)
		{
			this._btns = new ListEx<SubButton>();
			for (int i = 0; i < 13; i++)
			{
				this._btns[i] = new SubButton(this.mc.SearchMovieInstance(this._getBtnName((BtnTypeOptionMain)i), true));
			}
		}

		public void init(bool isOnSE, bool isOnBGM, bool isOnNotice, bool isConnectLine, bool isConnectGoogle, bool isConnectTwitter, bool isConnectFacebook, bool isOnRec, bool isShowRecAll, bool isShowRecDetailBtn, string playerName, string playerID, float unitHeight)
		{
			this._isOnSE = isOnSE;
			this._isOnBGM = isOnBGM;
			this._isOnNotice = isOnNotice;
			this._isOnRec = isOnRec;
			this.setTxt("txtPlayerName", playerName);
			this.setTxt("txtPlayerID", playerID);
			this._isShowRecAll = isShowRecAll;
			this._isShowRecDetailBtn = isShowRecDetailBtn;
			this._unitHeight = unitHeight;
			// Resets every button and shows only those the flags allow; the flags must be stored
			// before this loop runs.
			for (int i = 0; i < 13; i++)
			{
				this._btns[i].init();
				this._btns[i].setVisible(this._isVisible((BtnTypeOptionMain)i));
			}
			// Indices 9 to 12 get a green background when _isConnect reports the account as linked
			// and red otherwise, attached under the name bg.
			for (int j = 9; j < 13; j++)
			{
				Movie target = this._btns[j].mc.SearchMovieInstance("inner", true).SearchMovieInstance("target", true);
				target.AttachMovie(this._getBtnBgLinkage(this._isConnect(isConnectLine, isConnectGoogle, isConnectTwitter, isConnectFacebook, (BtnTypeOptionMain)j)), "bg", -1, false, null, null, null, null, null, null);
			}
			// Runs last so its hiding of the recording parts is not undone by the visibility loop
			// above.
			this._setRecVisible(isShowRecAll, isShowRecDetailBtn);
		}

		/// <summary>
		/// Hides button 8 unless both flags are true; when the whole recording row is off it also
		/// hides that row's background, empties its text and hides buttons 6 and 7.
		/// </summary>
		private void _setRecVisible(bool isShowRecAll, bool isShowRecDetailBtn)
		{
			if (!isShowRecDetailBtn || !isShowRecAll)
			{
				this._btns[8].setVisible(false);
			}
			if (!isShowRecAll)
			{
				this.mc.SearchMovieInstance("bgRec", true).Visible = false;
				this.setTxt("txtRec", string.Empty);
				this._btns[6].setVisible(false);
				this._btns[7].setVisible(false);
			}
		}

		/// <summary>
		/// Hit-tests every visible button; if rectangles overlap, the highest index containing the
		/// point wins because later matches overwrite _nowBtn. Subtracting getY turns the touch
		/// into unscrolled roll coordinates, so with the roll scrolled to y = -100 a touch at 150
		/// is tested as 250.
		/// </summary>
		public void onPress(float posX, float posY)
		{
			this._nowBtn = BtnTypeOptionMain.NotUse;
			for (int i = 0; i < 13; i++)
			{
				if (this._isVisible((BtnTypeOptionMain)i))
				{
					SizeData btnSize = this._getBtnSize((BtnTypeOptionMain)i);
					if (btnSize.isContain(posX, posY - this.getY()))
					{
						this._btns[i].mc.GotoAndPlay("press");
						this._nowBtn = (BtnTypeOptionMain)i;
					}
				}
			}
		}

		/// <summary>
		/// Always resets the pressed button's animation, but toggles only when the release point
		/// lies inside the same button that was pressed, so dragging off cancels. Returns true
		/// exactly when a toggle happened.
		/// </summary>
		public bool releaseBtn(float posX, float posY)
		{
			if (this._nowBtn == BtnTypeOptionMain.NotUse)
			{
				return false;
			}
			this._btns[(int)this._nowBtn].init();
			bool ok = false;
			for (int i = 0; i < 13; i++)
			{
				if (this._isVisible((BtnTypeOptionMain)i) && (int)this._nowBtn == i)
				{
					SizeData btnSize = this._getBtnSize((BtnTypeOptionMain)i);
					if (btnSize.isContain(posX, posY - this.getY()))
					{
						ok = true;
						this._switchBtn((BtnTypeOptionMain)i);
						this.OnTap();
					}
				}
			}
			return ok;
		}

		/// <summary>
		/// Maps the pressed button to the change it requests: pressing the visible Off button asks
		/// to turn that setting on, and the reverse. NotUse and unlisted values fall to the
		/// default.
		/// </summary>
		public string getDispatchEventName()
		{
			switch (this._nowBtn)
			{
			case BtnTypeOptionMain.BGMOff:
				return OptionMainEvent.ON_BGM;
			case BtnTypeOptionMain.BGMOn:
				return OptionMainEvent.OFF_BGM;
			case BtnTypeOptionMain.SEOff:
				return OptionMainEvent.ON_SE;
			case BtnTypeOptionMain.SEOn:
				return OptionMainEvent.OFF_SE;
			case BtnTypeOptionMain.NoticeOff:
				return OptionMainEvent.ON_NOTICE;
			case BtnTypeOptionMain.NoticeOn:
				return OptionMainEvent.OFF_NOTICE;
			case BtnTypeOptionMain.RecOn:
				return OptionMainEvent.OFF_REC;
			case BtnTypeOptionMain.RecOff:
				return OptionMainEvent.ON_REC;
			case BtnTypeOptionMain.RecDetail:
				return OptionMainEvent.REC_DETAIL;
			case BtnTypeOptionMain.Line:
				return OptionMainEvent.LINE;
			case BtnTypeOptionMain.Google:
				return OptionMainEvent.GOOGLE;
			case BtnTypeOptionMain.Twitter:
				return OptionMainEvent.TWITTER;
			case BtnTypeOptionMain.Facebook:
				return OptionMainEvent.FACEBOOK;
			default:
				return OptionMainEvent.OFF_BGM;
			}
		}

		private string _getBtnName(BtnTypeOptionMain type)
		{
			switch (type)
			{
			case BtnTypeOptionMain.SEOff:
				return "btnOffSE";
			case BtnTypeOptionMain.SEOn:
				return "btnOnSE";
			case BtnTypeOptionMain.NoticeOff:
				return "btnOffNotice";
			case BtnTypeOptionMain.NoticeOn:
				return "btnOnNotice";
			case BtnTypeOptionMain.BGMOff:
				return "btnOffBGM";
			case BtnTypeOptionMain.BGMOn:
				return "btnOnBGM";
			case BtnTypeOptionMain.RecOff:
				return "btnOffRec";
			case BtnTypeOptionMain.RecOn:
				return "btnOnRec";
			case BtnTypeOptionMain.RecDetail:
				return "btnRecDetail";
			case BtnTypeOptionMain.Line:
				return "btnLineOption";
			case BtnTypeOptionMain.Google:
				return "btnGoogleOption";
			case BtnTypeOptionMain.Twitter:
				return "btnTwitterOption";
			case BtnTypeOptionMain.Facebook:
				return "btnFacebookOption";
			default:
				return "btnOffSE";
			}
		}

		/// <summary>
		/// Each on/off pair shows exactly one side, and the recording buttons also need
		/// _isShowRecAll. Line, Google and Twitter are always hidden, while Facebook and any
		/// unlisted type reach the final true.
		/// </summary>
		private bool _isVisible(BtnTypeOptionMain type)
		{
			switch (type)
			{
			case BtnTypeOptionMain.SEOff:
				return !this._isOnSE;
			case BtnTypeOptionMain.SEOn:
				return this._isOnSE;
			case BtnTypeOptionMain.NoticeOff:
				return !this._isOnNotice;
			case BtnTypeOptionMain.NoticeOn:
				return this._isOnNotice;
			case BtnTypeOptionMain.BGMOff:
				return !this._isOnBGM;
			case BtnTypeOptionMain.BGMOn:
				return this._isOnBGM;
			case BtnTypeOptionMain.RecOff:
				return !this._isOnRec && this._isShowRecAll;
			case BtnTypeOptionMain.RecOn:
				return this._isOnRec && this._isShowRecAll;
			case BtnTypeOptionMain.RecDetail:
				return this._isShowRecDetailBtn && this._isShowRecAll;
			case BtnTypeOptionMain.Line:
			case BtnTypeOptionMain.Google:
			case BtnTypeOptionMain.Twitter:
				return false;
			}
			return true;
		}

		private bool _isConnect(bool isConnectLine, bool isConnectGoogle, bool isConnectTwitter, bool isConnectFacebook, BtnTypeOptionMain type)
		{
			switch (type)
			{
			case BtnTypeOptionMain.Line:
				return isConnectLine;
			case BtnTypeOptionMain.Google:
				return isConnectGoogle;
			case BtnTypeOptionMain.Twitter:
				return isConnectTwitter;
			case BtnTypeOptionMain.Facebook:
				return isConnectFacebook;
			}
			return false;
		}

		/// <summary>
		/// Builds the rectangle as left, right, top, bottom. Example: a standard button at (10, 20)
		/// spans x 215 to 425 and y 150 to 200.
		/// </summary>
		private SizeData _getBtnSize(BtnTypeOptionMain type)
		{
			int index = (int)type;
			return new SizeData(this.ROLL_POS_X + this._btns[index].getX(), this.ROLL_POS_X + this._btns[index].getX() + this._getWidth(type), this.ROLL_POS_Y + this._btns[index].getY(), this.ROLL_POS_Y + this._btns[index].getY() + this._getHeight(type));
		}

		/// <summary>
		/// Any type not matched returns 0, giving a rectangle with no width.
		/// </summary>
		private float _getWidth(BtnTypeOptionMain type)
		{
			switch (type)
			{
			case BtnTypeOptionMain.SEOn:
			case BtnTypeOptionMain.SEOff:
			case BtnTypeOptionMain.BGMOff:
			case BtnTypeOptionMain.BGMOn:
			case BtnTypeOptionMain.NoticeOff:
			case BtnTypeOptionMain.NoticeOn:
			case BtnTypeOptionMain.RecOn:
			case BtnTypeOptionMain.RecOff:
				return this.BTN_OK_WIDTH;
			}
			if (type == BtnTypeOptionMain.RecDetail)
			{
				return this.BTN_DETAIL_WIDTH;
			}
			if (type == BtnTypeOptionMain.Line || type == BtnTypeOptionMain.Google || type == BtnTypeOptionMain.Twitter || type == BtnTypeOptionMain.Facebook)
			{
				return this.BTN_SNS_WIDTH;
			}
			return 0f;
		}

		private float _getHeight(BtnTypeOptionMain type)
		{
			switch (type)
			{
			case BtnTypeOptionMain.SEOn:
			case BtnTypeOptionMain.SEOff:
			case BtnTypeOptionMain.BGMOff:
			case BtnTypeOptionMain.BGMOn:
			case BtnTypeOptionMain.NoticeOff:
			case BtnTypeOptionMain.NoticeOn:
			case BtnTypeOptionMain.RecOn:
			case BtnTypeOptionMain.RecOff:
				return this.BTN_OK_HEIGHT;
			}
			if (type == BtnTypeOptionMain.RecDetail)
			{
				return this.BTN_DETAIL_HEIGHT;
			}
			if (type == BtnTypeOptionMain.Line || type == BtnTypeOptionMain.Google || type == BtnTypeOptionMain.Twitter || type == BtnTypeOptionMain.Facebook)
			{
				return this.BTN_SNS_HEIGHT;
			}
			return 0f;
		}

		/// <summary>
		/// Flips the flag of the pressed pair, so the visibility pass below shows the opposite
		/// button; RecDetail and account buttons change no flag and are only reset.
		/// </summary>
		private void _switchBtn(BtnTypeOptionMain pressedBtn)
		{
			switch (pressedBtn)
			{
			case BtnTypeOptionMain.SEOff:
				this._isOnSE = true;
				break;
			case BtnTypeOptionMain.SEOn:
				this._isOnSE = false;
				break;
			case BtnTypeOptionMain.BGMOff:
				this._isOnBGM = true;
				break;
			case BtnTypeOptionMain.BGMOn:
				this._isOnBGM = false;
				break;
			case BtnTypeOptionMain.NoticeOff:
				this._isOnNotice = true;
				break;
			case BtnTypeOptionMain.NoticeOn:
				this._isOnNotice = false;
				break;
			case BtnTypeOptionMain.RecOff:
				this._isOnRec = true;
				break;
			case BtnTypeOptionMain.RecOn:
				this._isOnRec = false;
				break;
			}
			this._btns[(int)pressedBtn].init();
			for (int i = 0; i < 13; i++)
			{
				this._btns[i].setVisible(this._isVisible((BtnTypeOptionMain)i));
			}
		}

		private string _getBtnBgLinkage(bool isGreen)
		{
			if (isGreen)
			{
				return this.LINKAGE_GREEN;
			}
			return this.LINKAGE_RED;
		}

		/// <summary>
		/// Swaps button 12's background by passing the opposite color's linkage to DetachMovie and
		/// attaching the matching color as bg.
		/// </summary>
		public void ChangeFacebookButton(bool isConnected)
		{
			Movie target = this._btns[12].mc.SearchMovieInstance("inner", true).SearchMovieInstance("target", true);
			target.DetachMovie(this._getBtnBgLinkage(!isConnected));
			target.AttachMovie(this._getBtnBgLinkage(isConnected), "bg", -1, false, null, null, null, null, null, null);
		}

		/// <summary>
		/// Releases every button and drops the list; no other method can be used afterwards.
		/// </summary>
		public override void finalize()
		{
			for (int i = 0; i < 13; i++)
			{
				this._btns[i].finalize();
			}
			this._btns = null;
		}
	}
}
