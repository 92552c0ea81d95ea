/*
 * Shows a shield plus button with a remaining-time readout and a fallback clip that takes the
 * readout's place when no time is left. init and updateRestTime both choose between the two: zero
 * or negative time hides the readout and shows the fallback clip, and positive time does the
 * reverse. A press disables the button and dispatches SHOW_WINDOW_SHIELD, and the button stays off
 * until enableBtn is called.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class BtnShield : ViewBase
	{
		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public BtnShield(LWF.Movie mc) : base(mc)
		{
			_btnPlus = new SubButton(mc.SearchMovieInstance("btnPlusUIShield"));
			_restTimeView = new RestTimeView(mc.SearchMovieInstance("restTimeView"), false);
			_noneMc = mc.SearchMovieInstance("noneMc");
		}

		private SubButton _btnPlus;
		private RestTimeView _restTimeView;
		private LWF.Movie _noneMc;

		public void init(int restTime)
		{
			// The count is written even when restTime is zero or less, just before the readout is
			// hidden.
			_restTimeView.timeCount(restTime);
			if (restTime <= 0) {
				_restTimeView.setVisible(false);
				_noneMc.Visible = true;
			} else {
				_restTimeView.setVisible(true);
				_noneMc.Visible = false;
			}
			
			_btnPlus.AddEH(SubButton.PRESS, () => _onPress());
			_btnPlus.init();
		}

		private void _onPress()
		{
			_btnPlus.disable();
			DispatchE(UiEvent.SHOW_WINDOW_SHIELD);
		}
		
		//	---------------------------------------------------------
		/**
		 * ボタンを有効化する
		 */
		//	---------------------------------------------------------
		public void enableBtn()
		{
			_btnPlus.enable();
		}
		
		//	---------------------------------------------------------
		/**
		 * ボタンを無効化する
		 */
		//	---------------------------------------------------------
		public void disableBtn()
		{
			_btnPlus.disable();
		}
		
		public override void finalize()
		{
			_btnPlus.ClearEH(SubButton.PRESS);
			_btnPlus.finalize(); _btnPlus = null;
			
			_restTimeView.finalize(); _restTimeView = null;
			
			base.finalize();
		}

		//	---------------------------------------------------------
		/**
		 * 残り時間の表示を更新する
		 */
		//	---------------------------------------------------------
		public void updateRestTime(int remainingTime)
		{
			if (remainingTime <= 0) {
				_restTimeView.setVisible(false);
				_noneMc.Visible = true;

				return;
			}
			
			// 非表示から表示に変わる場合
			if (!_restTimeView.getVisible()) {
				_restTimeView.setVisible(true);
				_noneMc.Visible = false;
			}

			_restTimeView.timeCount(remainingTime);
		}
	}
}
