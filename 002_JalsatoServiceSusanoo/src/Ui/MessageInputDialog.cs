/*
 * Shows a centered dialog with an explanation text, either Close/No/Yes buttons or a single OK
 * button, and a masked text area whose content can be dragged vertically with inertia. The
 * constructor finds the child movies and hides the dialog. init wires the buttons, resets the text
 * area and tweens the dialog in, and setMessage fills the text and, once its height is measured,
 * decides whether scrolling is needed. A drag runs through _setSwipe, _startSwipe, _checkSwipe on
 * each frame, _endSwipe on release or roll-out, and optionally _lastMoveSwipe for coasting, all
 * sharing the touch samples and scroll limits held in the fields. Button presses and a tap on the
 * text area reach the owner as MessageInputDialogEvent strings.
 */
using UnityEngine;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	// ******************************************************************************************************************
	// class
	// ******************************************************************************************************************
	internal class MessageInputDialog : ViewBase
	{
		// ------------------------------------------------------------------------------------------------------------------
		// variables private
		// ------------------------------------------------------------------------------------------------------------------
		private SubButton _btnClose;
		private SubButton _btnNo;
		private SubButton _btnYes;
		private LWF.Button _btnBase;
		private LWF.Movie _scrollMaskSet;
		private LWF.Movie _txtMc;
		private ScrollBarRow _scrollBar;
		private SubButton _btnOK;
		/// <summary>
		/// Content height fed to the scroll bar; it is never set below MASK_H.
		/// </summary>
		private float _txtH;
		/// <summary>
		/// Lowest y the text may reach; TXT_Y is the highest, so the text y is kept within [_minY,
		/// TXT_Y].
		/// </summary>
		private float _minY;
		/// <summary>
		/// True only when the measured text is taller than the mask; otherwise drags and inertia
		/// move nothing.
		/// </summary>
		private bool _isMustSwipe;
		// ------------------------------------------------------------------------------------------------------------------
		// variables easyAccess
		private string TXT_input = "txtInput";
		private string TXT_exp = "txtExp";
		private float TXT_H = 126.95f;
		/// <summary>
		/// Visible height of the scroll mask; text taller than this becomes scrollable.
		/// </summary>
		private float MASK_H = 102.7f;
		private int TXT_Y = 9;
		private int MIN_Y = -18;
		/// <summary>
		/// Cleared by _setSwipe; while true, _checkSwipe pins y to the previous sample so the text
		/// does not move.
		/// </summary>
		private bool _anyPressed;
		private float _firstX;
		private float _firstY;
		private float _beforeY;
		private float _beforeTargetY;
		private float _movePower;
		private float _mcScale;
		private float _width;
		private float _height;
		/// <summary>
		/// Nonzero while a press is still being judged as a drag or not; set to 0 once dragging
		/// starts or the press ends.
		/// </summary>
		private float _t0;		// 動き始め時間
		/// <summary>
		/// Time of the last touch sample taken during a drag.
		/// </summary>
		private float _t1;
		private float _pX0;		// 前座標
		/// <summary>
		/// The difference _pY1 - _pY0 becomes the inertia speed in _endSwipe.
		/// </summary>
		private float _pY0;
		private float _pX1;		// 現座標
		private float _pY1;
		// ******************************************************************************************************************
		// methods public
		// ******************************************************************************************************************
		// ------------------------------------------------------------------------------------------------------------------
		// constructor
		// ------------------------------------------------------------------------------------------------------------------
		public MessageInputDialog(LWF.Movie mc
			, float width
			, float height
			, bool isTablet
			) : base(mc)
		{
			this._btnBase = ButtonSearcher.search(this.mc, "btnBase");
			this._btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseMessageInputDialog", true));
			this._btnNo = new SubButton(this.mc.SearchMovieInstance("btnNoMessageInputDialog", true));
			this._btnYes = new SubButton(this.mc.SearchMovieInstance("btnYesMessageInputDialog", true));
			this._scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
			this._txtMc = this._scrollMaskSet.SearchMovieInstance("txtMc", true);
			this._scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar", true)
				, 98.0f
				, 10.0f
				);
			this._btnOK = new SubButton(this.mc.SearchMovieInstance("btnOKMessageInputDialog", true));

			this._width = width;
			this._height = height;
			if (isTablet)
			{
				this._mcScale = 1.5f;
			}
			else
			{
				this._mcScale = 1.0f;
			}
			// Centers the dialog at half the given screen size.
			this.setX(width / 2.0f);
			this.setY(height / 2.0f);

			this.mc.alpha = 0.0f;
			// Starts at a scale derived from ViewBase.BLACK_FRONT_ALPHA so the tween in init
			// animates to _mcScale while fading in from alpha 0.
			this.mc.scaleX = this.mc.scaleY = this._mcScale / (ViewBase.BLACK_FRONT_ALPHA);
			this.mc.Visible = false;
		}
		/// <summary>
		/// With isYesNo false, Close/No/Yes are disabled and hidden, only OK dispatches, and the
		/// "message" text is cleared. Each call adds new PRESS handlers to the buttons it enables.
		/// </summary>
		public void init(string exp, bool isYesNo = true)
		{
			this.setTxt(this.TXT_exp, exp);
			MessageInputDialog self = this;
			if (isYesNo)
			{
				this._btnClose.AddEH(SubButton.PRESS, () =>
				{
					self._close();
				});
				this._btnClose.init();
				this._btnNo.AddEH(SubButton.PRESS, () =>
				{
					self._no();
				});
				this._btnNo.init();
				this._btnYes.AddEH(SubButton.PRESS, () =>
				{
					self._yes();
				});
				this._btnYes.init();
				this._btnOK.disable();
				this._btnOK.setVisible(false);
			}
			else
			{
				this._btnClose.disable();
				this._btnClose.setVisible(false);
				this._btnNo.disable();
				this._btnNo.setVisible(false);
				this._btnYes.disable();
				this._btnYes.setVisible(false);
				this._btnOK.AddEH(SubButton.PRESS, () =>
				{
					self.DispatchE(MessageInputDialogEvent.OK);
				});
				this._btnOK.init();
				this.setTxt("message", string.Empty);
			}
			// テキストエリア初期化
			this._txtMc.SetText(this.TXT_input, string.Empty);
			// Puts the text back at its top and drops any scroll range from an earlier message
			// until setMessage measures new text.
			this._txtMc.y = this.TXT_Y;
			this._txtH = this.MASK_H;
			this._minY = this.TXT_Y;
			this._isMustSwipe = false;
			// スクロールバー初期化
			this._scrollBar.setVisible(false);
			this._scrollBar.setScroll(this.MASK_H, this._txtH, this.TXT_Y, this.TXT_Y);
			// スワイプの処理などセット
			this._setSwipe(false);
			// 表示
			this.mc.Visible = true;
			// 表示演出
			LWFTween.AddTween(mc)
				.Alpha(1.0f)
				.ScaleX(this._mcScale)
				.ScaleY(this._mcScale)
				.Duration(6)
				.Delay(1)
				.SetEasing(TweenLWF.Tween.Easing.Back.Out)
				.Start();
		}
		private void _close()
		{
			DispatchE(MessageInputDialogEvent.CLOSE);
		}
		private void _yes()
		{
			DispatchE(MessageInputDialogEvent.YES);
		}
		private void _no()
		{
			DispatchE(MessageInputDialogEvent.NO);
		}
		/// <summary>
		/// The text is set at once, but the scroll range is recomputed only in the
		/// RequestTextDimensions callback, with 5 units added to the measured height. Example: a
		/// measured height of 150 gives 155, so _txtH is 155 and _minY is 9 - (155 - 102.7) =
		/// -43.3, letting the text scroll up by 52.3.
		/// </summary>
		public void setMessage(string message)
		{
			this._txtMc.SetText(this.TXT_input, message);
			this._txtMc.RequestTextDimensions(this.TXT_input, (mc, name, w, h) => {
				h = h + 5.0f;
				if (h > this.MASK_H)
				{
					this._txtH = h;
					this._minY = this.TXT_Y - (h - this.MASK_H);
					this._isMustSwipe = true;
					this._scrollBar.setVisible(true);
					this._scrollBar.setScroll(this.MASK_H, this._txtH, this.TXT_Y, this.TXT_Y);
				}
				else
				{
					this._txtH = this.MASK_H;
					this._minY = this.TXT_Y;
					this._isMustSwipe = false;
					this._scrollBar.setVisible(false);
				}
				// Every new message starts scrolled to the top, with any running drag or inertia
				// cancelled by _setSwipe.
				this._txtMc.y = this.TXT_Y;
				// スワイプの処理などセット
				this._setSwipe(false);
			});
		}
		public string getMessage()
		{
			return this._txtMc.GetText(TXT_input);
		}
		/// <summary>
		/// Removes all frame and button handlers and clears _anyPressed. It then either begins a
		/// drag at once, which is how a press interrupts inertia, or waits for the next press on
		/// _btnBase.
		/// </summary>
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			MessageInputDialog self = this;
			// 初期化
			this._anyPressed = false;
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			// プレスの登録(常時有効)
			if (shouldStartSwipeImmeidately)
			{
				self._startSwipe();
			}
			else
			{
				this._btnBase.AddEH(LwfButtonEvent.PRESS, () =>
				{
					self._startSwipe();
				});
			}
		}
		/// <summary>
		/// Records the press position and time as the first sample and registers RELEASE and
		/// ROLL_OUT to end the drag. The frame handler is added only when scrolling is possible;
		/// without it a press still reaches _endSwipe, which is how a tap is detected.
		/// </summary>
		private void _startSwipe()
		{
			MessageInputDialog self = this;
			this.initTouchScale();
			// プレス
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);

			this._firstX = this.touchX;
			this._firstY = this.touchY;

			// 慣性に必要？
			this._t0 = this._t1 = Time.time;
			this._pX0 = this._pX1 = this._firstX;
			this._pY0 = this._pY1 = this._firstY;

			// 前Y座標設定
			this._beforeY = this._firstY;

			this._beforeTargetY = this._txtMc.y;

			// リリースorロールアウト登録
			this._btnBase.AddEH(LwfButtonEvent.RELEASE, () =>
			{
				self._endSwipe();
			});
			this._btnBase.AddEH(LwfButtonEvent.ROLL_OUT, () =>
			{
				self._endSwipe();
			});
			// スワイプ可能なら
			if (this._isMustSwipe)
			{
				// エンターフレーム登録
				this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
				{
					float x = self.touchX;
					float y = self.touchY;
					float time = Time.time;
					// 判定待ち
					if (self._t0 != 0.0f)
					{
						self._checkSwipe();
					}
					else
					{
						// 動いていて、０．３秒以上
						if ((self._pX1 != x || self._pY1 != y) || time - self._t1 > 0.3f)
						{
							self._t1 = time;
							self._pX0 = self._pX1;
							self._pX1 = x;
							self._pY0 = self._pY1;
							self._pY1 = y;
							self._checkSwipe();
						}
					}
				});
			}
		}
		/// <summary>
		/// Works in two phases: it first decides whether the press is a drag, then moves the text
		/// by the vertical touch change since the previous call and clamps it.
		/// </summary>
		private void _checkSwipe()
		{
			float x = this.touchX;
			float y = this.touchY;
			// スライド開始判定
			if (this._t0 != 0.0f)
			{
				// プレス場所からの距離
				Vector2 vec = new Vector2(x - this._firstX, y - this._firstY);
				float len = vec.magnitude;
				// 閾値以上離れたら
				if (len < ScreenParameters.DragStartThreshold)
				{
					if (Time.time - this._t0 > 0.3f)
					{
						this._t0 = 0.0f;
					}
					else
					{
						return;
					}
				}
				else
				{
					this._t0 = 0.0f;
				}
			}
			// ずれ防止
			if (this._anyPressed)
			{
				y = this._beforeY;
			}
			// 移動
			this._txtMc.y = this._txtMc.y - (this._isMustSwipe ? this._beforeY - y : 0.0f);
			// 止める
			if (this._txtMc.y < this._minY)
			{
				this._txtMc.y = this._minY;
			}
			else if (this._txtMc.y > this.TXT_Y)
			{
				this._txtMc.y = this.TXT_Y;
			}
			// バー更新
			this._scrollBar.setScroll(this.MASK_H, this._txtH, this.TXT_Y, this._txtMc.y);
			// 変更前Y座標
			this._beforeY = y;
			this._beforeTargetY = this._txtMc.y;
		}
		/// <summary>
		/// A release within 1 unit vertically of the press point counts as a tap: it resets the
		/// handlers and dispatches INPUT_START. Horizontal movement is not part of this test.
		/// </summary>
		private void _endSwipe()
		{
			MessageInputDialog self = this;
			// リリース地点
			float x = this.touchX;
			float y = this.touchY;
			// スライド開始判定
			if (this._t0 != 0.0f)
			{
				this._t0 = 0.0f;
			}
			// 登録破棄
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// イベント
			bool isSend = false;
			if (_firstY - y < 1.0f && _firstY - y > -1.0f)
			{
				isSend = true;
				this._setSwipe();
				this.DispatchE(MessageInputDialogEvent.INPUT_START);
			}
			if (!isSend)
			{
				// 慣性
				this._movePower = this._isMustSwipe ? this._pY1 - this._pY0 : 0.0f;
				// 一定以下なら
				if (this._movePower < 1.0f && this._movePower > -1.0f)
				{
					// プレスを止めてから
					this._setSwipe();
				}
				else
				{
					// プレスを受け付ける
					this._btnBase.AddEH(LwfButtonEvent.PRESS, () =>
					   {
						   // プレスを止めちゃう
						   this._setSwipe(true);
					   });
					// エンターフレーム登録(動かす)
					this.mc.AddEH(LwfEvent.ENTER_FRAME, () =>
					   {
						   self._lastMoveSwipe();
					   });
				}
			}
		}
		/// <summary>
		/// Runs each frame while coasting. The speed shrinks to 80 percent before each step, and
		/// coasting ends when the speed falls below 1 or the text hits either limit. Example: a
		/// speed of 10 moves by 8, 6.4, 5.12 and so on, about 36.6 in total over 11 frames.
		/// </summary>
		private void _lastMoveSwipe()
		{
			// 移動
			this._movePower = this._movePower * 0.80f;
			this._txtMc.y = this._txtMc.y + this._movePower;
			// 止める
			if (this._movePower < 1.0f && this._movePower > -1.0f)
			{
				// 登録削除
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			// 止める
			if (this._txtMc.y < this._minY)
			{
				this._txtMc.y = this._minY;
				// 登録削除
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			else if (this._txtMc.y > this.TXT_Y)
			{
				this._txtMc.y = this.TXT_Y;
				// 登録削除
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
				this._setSwipe();
			}
			// バー更新
			this._scrollBar.setScroll(this.MASK_H, this._txtH, this.TXT_Y, this._txtMc.y);
			this._beforeTargetY = this._txtMc.y;
		}
		// ------------------------------------------------------------------------------------------------------------------
		// override
		// ------------------------------------------------------------------------------------------------------------------
		public override void finalize()
		{
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			this._btnBase.ClearEH(LwfButtonEvent.PRESS);
			this._btnBase.ClearEH(LwfButtonEvent.RELEASE);
			this._btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
			this._scrollBar.finalize();
			this._scrollBar = null;
			this._txtMc = null;
			this._scrollMaskSet = null;
			this._btnClose.ClearEH(SubButton.PRESS);
			this._btnClose.finalize();
			this._btnClose = null;
			this._btnNo.ClearEH(SubButton.PRESS);
			this._btnNo.finalize();
			this._btnNo = null;
			this._btnYes.ClearEH(SubButton.PRESS);
			this._btnYes.finalize();
			this._btnYes = null;
			this._btnOK.ClearEH(SubButton.PRESS);
			this._btnOK.finalize();
			this._btnOK = null;

			base.finalize();
		}
	}
	// ******************************************************************************************************************
	// class event
	// ******************************************************************************************************************
	internal class MessageInputDialogEvent
	{
		public const string CLOSE = "CLOSE_MessageInputDialogEvent";
		public const string YES = "YES_MessageInputDialogEvent";
		public const string NO = "NO_MessageInputDialogEvent";
		// 文字入力開始
		public const string INPUT_START = "INPUT_START_MessageInputDialogEvent";
		// OK(OKボタンタイプの時のみ)
		public const string OK = "OK_MessageInputDialogEvent";
	}
}
