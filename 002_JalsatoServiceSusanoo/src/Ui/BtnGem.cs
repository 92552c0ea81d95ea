//  ===========================================================================
/**
 * ジェムのボタン(#btnPlus)
 */
 //  ===========================================================================

using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Pairs a plus button with an eight-digit counter, both found by instance name in the given
	/// clip. init sets the number and wires the press, and setNum can refresh the count later
	/// without touching the button.
	/// </summary>
	internal class BtnGem : ViewBase
	{
		private SubButton _btnPlus;
		private NumDigit8 _num;

		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public BtnGem(LWF.Movie mc) : base(mc)
		{
			_btnPlus = new SubButton(mc.SearchMovieInstance("btnPlusUIGem"));
			_num = new NumDigit8(mc.SearchMovieInstance("num"));
		}

		//	---------------------------------------------------------
		/**
		 * 初期化
		 * @param	nNum 表示する数値
		 */
		//	---------------------------------------------------------
		public void init(int nNum)
		{
			setNum(nNum);

			_btnPlus.AddEH(SubButton.PRESS, () => _onPress());
			_btnPlus.init();
		}

		/// <summary>
		/// Unlike the builder and shield buttons, this one is not disabled on press, so it stays
		/// pressable and each tap dispatches SHOW_WINDOW_GEM again.
		/// </summary>
		private void _onPress()
		{
			DispatchE(UiEvent.SHOW_WINDOW_GEM);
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

		//	---------------------------------------------------------
		/**
		 * 数字をセットする
		 * @param	nNum 表示する数値
		 */
		//	---------------------------------------------------------
		public void setNum(int nNum)
		{
			_num.setNum(nNum);
		}
		
		/// <summary>
		/// Clears the press handler before finalizing the button, and releases the counter before
		/// calling the base finalize.
		/// </summary>
		public override void finalize()
		{
			_btnPlus.ClearEH(SubButton.PRESS);
			_btnPlus.finalize(); _btnPlus = null;
			_num.finalize(); _num = null;

			base.finalize();
		}
	}
}
