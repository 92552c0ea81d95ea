/*
 * Shows the options screen: a scrollable roll of toggle buttons handled by InRollOptionMain, plus
 * close, credit, help, history and serial-code buttons that each dispatch a fixed OptionMainEvent
 * name. One invisible pane button collects touches. A press forwards the point to the roll's hit
 * test and starts tracking release, roll-out and per-frame dragging. The end of the touch removes
 * those handlers, lets the roll decide whether a toggle happened, dispatches its event name and
 * arms the press handler again. Dragging moves the roll and the paper edge together and keeps them
 * inside the visible window.
 */
using LWF;
using UnityEngine;


namespace Jalsato.Service.Susanoo.Ui
{
	internal class OptionMain : ViewBase
	{
		private InRollOptionMain _inRoll;

		private Movie _scrollMaskSet;

		private Movie _paperEdge;

		/// <summary>
		/// 1.5 on tablets; _width and _height are the screen size divided by it, so layout works in
		/// unscaled units.
		/// </summary>
		private float _mcScale = 1f;

		private SubButton _btnClose;

		private ScrollBarRow _scrollBar;

		private float UNIT_HEIGHT = 80f;

		private bool _isShowRecAll;

		private int W = 776;

		private int H = 548;

		private float ROLL_HEIGHT = 370f;

		private float CONTENT_HEIGHT = 575f;

		private Button _btn;

		private float _firstX;

		private float _firstY;

		private float _beforeY;

		private SubButton _btnCredit;

		private SubButton _btnHelp;

		private SubButton _btnHistory;

		private SubButton _btnSerialCode;

		private Movie _black;

		private float _width;

		private float _height;

		private bool _isTablet;

		public OptionMain(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			this._scrollMaskSet = this.mc.SearchMovieInstance("scroll", true).SearchMovieInstance("scrollMaskSet", true);
			this._inRoll = new InRollOptionMain(this._scrollMaskSet.SearchMovieInstance("inRoll", true));
			this._paperEdge = this._scrollMaskSet.SearchMovieInstance("paperEdge", true);
			this._btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseOption", true));
			this._scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scroll", true).SearchMovieInstance("scrollBar", true), 380f, 3.2f);
			this._btn = ButtonSearcher.search(this.mc.SearchMovieInstance("scroll_pane_btn_movie", true), "scroll_pane_btn");
			this._btnCredit = new SubButton(this.mc.SearchMovieInstance("btnCreditOption", true));
			this._btnHelp = new SubButton(this.mc.SearchMovieInstance("btnHelpOption", true));
			this._btnHistory = new SubButton(this.mc.SearchMovieInstance("btnHistoryOption", true));
			this._btnSerialCode = new SubButton(this.mc.SearchMovieInstance("btnSerialCodeOption", true));
			this._isTablet = isTablet;
			if (isTablet)
			{
				this._mcScale = 1.5f;
			}
			this.mc.scaleX = (this.mc.scaleY = this._mcScale);
			this._width = width / this._mcScale;
			this._height = height / this._mcScale;
			this.setX(width / 2f);
			this.setY(height / 2f);
			this._black = this.mc.SearchMovieInstance("black", true);
			// The movie's origin is the screen centre, so placing the overlay at minus width and
			// height and scaling it to twice that size, relative to the pane button, covers the
			// whole screen.
			this._black.x = (float)(-(float)MathEx.Floor(this._width));
			this._black.y = (float)(-(float)MathEx.Floor(this._height));
			this._black.scaleX = this._width / this._btn.width * 2f;
			this._black.scaleY = this._height / this._btn.height * 2f;
			this._black.alpha = ViewBase.BLACK_FRONT_ALPHA;
			OptionMain self = this;
			this._btnClose.AddEH(SubButton.PRESS, delegate
			{
				self._close();
			});
			this._btnClose.init();
			// Example: a 1136x640 phone passes 1 and 0.
			this.setMultiResolutionDiff(569 - MathEx.Floor(this._width / 2f), 320 - MathEx.Floor(this._height / 2f));
			this.initTouchScale();
		}

		public void init(bool isOnSE, bool isOnBGM, bool isOnNotice, bool isConnectLine, bool isConnectGoogle, bool isConnectTwitter, bool isConnectFacebook, bool isOnRec, bool isShowRecAll, bool isShowRecDetailBtn, string playerName, string playerID)
		{
			this._inRoll.init(isOnSE, isOnBGM, isOnNotice, isConnectLine, isConnectGoogle, isConnectTwitter, isConnectFacebook, isOnRec, isShowRecAll, isShowRecDetailBtn, playerName, playerID, this.UNIT_HEIGHT);
			this._isShowRecAll = isShowRecAll;
			OptionMain self = this;
			// The constructor already registered a close handler; clearing first leaves only one.
			this._btnClose.ClearEH(SubButton.PRESS);
			this._btnClose.AddEH(SubButton.PRESS, delegate
			{
				self._close();
			});
			this._btnClose.init();
			this._btnCredit.AddEH(SubButton.PRESS, delegate
			{
				self._credit();
			});
			this._btnCredit.init();
			this._btnHelp.AddEH(SubButton.PRESS, delegate
			{
				self._help();
			});
			this._btnHelp.init();
			this._btnHistory.AddEH(SubButton.PRESS, delegate
			{
				self._history();
			});
			this._btnHistory.init();
			this._btnSerialCode.AddEH(SubButton.PRESS, delegate
			{
				self._serialCode();
			});
			this._btnSerialCode.init();
			this._setMoveEvent();
			this._setScrollBar();
		}

		private void _setMoveEvent()
		{
			OptionMain self = this;
			this._btn.AddEH(LwfButtonEvent.PRESS, delegate
			{
				self._onPress();
			});
		}

		/// <summary>
		/// Release, roll-out and per-frame handlers are added on every press; _endPress clears them
		/// all, otherwise they would pile up.
		/// </summary>
		private void _onPress()
		{
			this._firstX = this.touchX;
			this._firstY = this.touchY;
			this._inRoll.onPress(this._firstX, this._firstY);
			OptionMain self = this;
			this._btn.AddEH(LwfButtonEvent.RELEASE, delegate
			{
				self._endPress();
			});
			this._btn.AddEH(LwfButtonEvent.ROLL_OUT, delegate
			{
				self._endPress();
			});
			this._beforeY = this.touchY;
			this.mc.AddEH(LwfEvent.ENTER_FRAME, delegate
			{
				self._updateSwipe();
			});
		}

		/// <summary>
		/// Keeps the roll's y between ROLL_HEIGHT minus the content height and 0. Example: with the
		/// roll at -100 its bottom is 475; a drag of -150 would leave 325, so the move becomes -105
		/// and the roll stops at -205, its lowest position.
		/// </summary>
		private void _updateSwipe()
		{
			float toY = this.touchY;
			float move = toY - this._beforeY;
			float topY = this._getTopY();
			float bottomY = this._getBottomY();
			if (topY + move > 0f)
			{
				move = -topY;
			}
			else if (bottomY + move < this.ROLL_HEIGHT)
			{
				move = this.ROLL_HEIGHT - bottomY;
			}
			this._inRoll.setY(this._inRoll.getY() + move);
			this._paperEdge.y += move;
			this._beforeY = toY;
			this._setScrollBar();
		}

		private void _setScrollBar()
		{
			// Hiding the recording row removes one unit of height, giving a total of 485 instead
			// of 565.
			float margin = this._isShowRecAll ? 0f : -this.UNIT_HEIGHT;
			float viewHeight = this.ROLL_HEIGHT;
			float totalHeight = this.CONTENT_HEIGHT - 10f + margin;
			float scrollHeight = 0f;
			float posY = this._inRoll.getY();
			this._scrollBar.setScroll(viewHeight, totalHeight, scrollHeight, posY);
		}

		/// <summary>
		/// Release and roll-out both end the touch here; the roll's hit test on the final point
		/// decides whether anything toggles. Re-arming the press handler last restores the idle
		/// state.
		/// </summary>
		private void _endPress()
		{
			this._clearOnPressEvent();
			if (this._inRoll.releaseBtn(this.touchX, this.touchY))
			{
				this.DispatchE(this._inRoll.getDispatchEventName());
			}
			this._setMoveEvent();
		}

		private void _clearOnPressEvent()
		{
			this._btn.ClearEH(LwfButtonEvent.PRESS);
			this._btn.ClearEH(LwfButtonEvent.RELEASE);
			this._btn.ClearEH(LwfButtonEvent.ROLL_OUT);
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
		}

		private float _getBottomY()
		{
			float margin = this._isShowRecAll ? 0f : -this.UNIT_HEIGHT;
			return this._inRoll.getY() + this.CONTENT_HEIGHT + margin;
		}

		private float _getTopY()
		{
			return this._inRoll.getY();
		}

		private void _close()
		{
			this.DispatchE(OptionMainEvent.CLOSE);
		}

		private void _credit()
		{
			this.DispatchE(OptionMainEvent.CREDIT);
		}

		private void _help()
		{
			this.DispatchE(OptionMainEvent.HELP);
		}

		private void _history()
		{
			this.DispatchE(OptionMainEvent.HISTORY);
		}

		private void _serialCode()
		{
			this.DispatchE(OptionMainEvent.SERIAL_CODE);
		}

		/// <summary>
		/// _inRoll is null after finalize, so a call then does nothing.
		/// </summary>
		public void ChangeFacebookButton(bool isConnected)
		{
			if (this._inRoll != null)
			{
				this._inRoll.ChangeFacebookButton(isConnected);
			}
		}

		public override void finalize()
		{
			// Handlers are removed first so no frame update reaches the roll after it is released.
			this._clearOnPressEvent();
			this._scrollMaskSet = null;
			this._paperEdge = null;
			this._inRoll.finalize();
			this._inRoll = null;
			this._scrollBar.finalize();
			this._scrollBar = null;
			this._black = null;
			this._btnClose.ClearEH(SubButton.PRESS);
			this._btnClose.finalize();
			this._btnClose = null;
			this._btnCredit.ClearEH(SubButton.PRESS);
			this._btnCredit.finalize();
			this._btnCredit = null;
			this._btnHelp.ClearEH(SubButton.PRESS);
			this._btnHelp.finalize();
			this._btnHelp = null;
			this._btnHistory.ClearEH(SubButton.PRESS);
			this._btnHistory.finalize();
			this._btnHistory = null;
			this._btnSerialCode.ClearEH(SubButton.PRESS);
			this._btnSerialCode.finalize();
			this._btnSerialCode = null;
			base.finalize();
		}
	}
}
