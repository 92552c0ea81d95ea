/*
 * Shows a centered dialog with toggle buttons for microphone input and the self-camera, plus a
 * close button. Each setting is a pair of buttons, and only one button of a pair is visible at a
 * time. _setBtn shows one button, hides the other, and wires the visible one so that a press
 * reports the state it switches to through _pressedBtn and then swaps the pair. _pressedBtn links
 * the two settings: turning the microphone off also puts the camera in its off state, and turning
 * the camera on also turns the microphone on. For each setting that changes, it dispatches an
 * OptionRecEvent. init must run after construction to set the starting states and the close
 * handler.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/**
	 * ゲームオプション画面
	 */
	internal class OptionRec : ViewBase
	{
		//============================================================
		//定数
		//============================================================

		/**
		 * リンケージ名：マイク本
		 */
		private const string LINKAGE_MIC_ON = "btnOnMicOptionRec";
		/// <summary>
		/// _pressedBtn compares a button movie's name against these constants, so each one must
		/// match the instance name that the constructor searches for.
		/// </summary>
		private const string LINKAGE_MIC_OFF = "btnOffMicOptionRec";

		/**
		 * リンケージ名：カメラ本
		 */
		private const string LINKAGE_CAMERA_ON = "btnOnCameraOptionRec";
		private const string LINKAGE_CAMERA_OFF = "btnOffCameraOptionRec";


		//============================================================
		//変数
		//============================================================

		/**
		 * 文字列
		 */
		private Movie _message;

		/**
		 * 各ボタン
		 */
		private SubButton _btnMicOff;
		private SubButton _btnMicOn;
		private SubButton _btnCameraOff;
		private SubButton _btnCameraOn;

		/**
		 * 閉じるボタン
		 */
		private SubButton _btnClose;

		private bool _isOnMic;
		private bool _isOnCamera;


		//============================================================
		//コンストラクタ
		//============================================================

		/**
		 * コンストラクタ
		 */
		public OptionRec(Movie mc, float width, float height, bool isTablet):base(mc)
		{
			this._message = this.mc.SearchMovieInstance("message", true);

			this._btnMicOff = new SubButton(this.mc.SearchMovieInstance(LINKAGE_MIC_OFF, true));
			this._btnMicOn = new SubButton(this.mc.SearchMovieInstance(LINKAGE_MIC_ON, true));
			this._btnCameraOff = new SubButton(this.mc.SearchMovieInstance(LINKAGE_CAMERA_OFF, true));
			this._btnCameraOn = new SubButton(this.mc.SearchMovieInstance(LINKAGE_CAMERA_ON, true));

			this._btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseOptionRec", true));

			// Centers the dialog on the screen; for example, a width of 1136 gives x = 568.
			this.setX(width / 2);
			this.setY(height / 2);
		}


		//============================================================
		//初期化
		//============================================================

		/**
		 * 初期化
		 */
		public void init(bool isOnMic, bool isOnCamera)
		{
			this._isOnMic = isOnMic;
			this._isOnCamera = isOnCamera;

			//マイクON/OFFのボタンを表示
			if (isOnMic)
			{
				this._setBtn(this._btnMicOn, this._btnMicOff);
			}
			else
			{
				this._setBtn(this._btnMicOff, this._btnMicOn);
			}

			//カメラON/OFFのボタンを表示
			if (isOnCamera)
			{
				this._setBtn(this._btnCameraOn, this._btnCameraOff);
			}
			else
			{
				this._setBtn(this._btnCameraOff, this._btnCameraOn);
			}

			//閉じるボタン
			OptionRec self = this;
			// Pressing close only dispatches CLOSE; the owner of this view decides how to remove
			// it.
			this._btnClose.AddEH(SubButton.PRESS, () => { self._close(); });
			this._btnClose.init();

			this.setTxt("txt1", "マイク入力");
			this.setTxt("txt2", "自画撮りカメラ");
		}

		/// <summary>
		/// Clears PRESS on both buttons before rebinding, so repeated swaps never stack handlers.
		/// The closure captures this pair, so each press reverses the two roles for the next press.
		/// </summary>
		private void _setBtn(SubButton showBtn, SubButton hideBtn)
		{
			OptionRec self = this;

			hideBtn.init();
			hideBtn.ClearEH(SubButton.PRESS);
			hideBtn.setVisible(false);

			showBtn.ClearEH(SubButton.PRESS);
			showBtn.AddEH(SubButton.PRESS, () => {
				// Reports the name of the button about to be shown, which is the state being
				// switched to, and then swaps which button of the pair is visible.
				self._pressedBtn(hideBtn.mc.name);
				self._setBtn(hideBtn, showBtn);
			});
			showBtn.init();
			showBtn.setVisible(true);
		}

		/// <summary>
		/// Names that match none of the four constants fall through to the default case and change
		/// nothing.
		/// </summary>
		private void _pressedBtn(string name)
		{
			switch (name)
			{
				case LINKAGE_MIC_OFF:
					// Turning the microphone off also rebinds the camera pair so its off button
					// shows. It dispatches OFF_CAMERA before OFF_MIC.
					this._setBtn(this._btnCameraOff, this._btnCameraOn);
					this._isOnCamera = true;
					this._isOnMic = true;

					this.DispatchE(OptionRecEvent.OFF_CAMERA);
					this.DispatchE(OptionRecEvent.OFF_MIC);
					break;

				case LINKAGE_MIC_ON:
					this._isOnMic = false;
					this.DispatchE(OptionRecEvent.ON_MIC);
					break;

				case LINKAGE_CAMERA_OFF:
					this._isOnCamera = true;
					this.DispatchE(OptionRecEvent.OFF_CAMERA);
					break;

				case LINKAGE_CAMERA_ON:
					// Turning the camera on also rebinds the microphone pair so its on button
					// shows. It dispatches ON_CAMERA before ON_MIC.
					this._setBtn(this._btnMicOn, this._btnMicOff);
					this._isOnCamera = false;
					this._isOnMic = false;

					this.DispatchE(OptionRecEvent.ON_CAMERA);
					this.DispatchE(OptionRecEvent.ON_MIC);
					break;

				default:
					break;
			}
		}


		//============================================================
		//操作
		//============================================================

		private void _close()
		{
			this.DispatchE(OptionRecEvent.CLOSE);
		}



		//============================================================
		//終了処理
		//============================================================

		public override void finalize()
		{
			// Finalizes each toggle button and drops the reference, then lets the base class tear
			// down the movie.
			this._btnMicOff.finalize();
			this._btnMicOff = null;

			this._btnMicOn.finalize();
			this._btnMicOn =  null;

			this._btnCameraOff.finalize();
			this._btnCameraOff = null;

			this._btnCameraOn.finalize();
			this._btnCameraOn =  null;

			base.finalize();
		}
	}}
