/*
 * Drives a builder plus button alongside two three-digit counters, one for the rest count and one
 * for the total, all found by instance name inside the given clip. init writes both numbers and
 * attaches the press handler. A press disables the button and dispatches SHOW_WINDOW_BUILDER, so
 * the button stays off until a caller invokes enableBtn.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	//  ===========================================================================
	/**
	 * ビルダーのボタン(#btnPlusのビルダー着せ替え版)
	 */
	 //  ===========================================================================
	
	internal class BtnBuilder : ViewBase
	{
		private SubButton _btnPlus;
		private NumDigit3 _nowNum;
		private NumDigit3 _maxNum;

		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public BtnBuilder(LWF.Movie mc) : base(mc)
		{
			_btnPlus = new SubButton(mc.SearchMovieInstance("btnPlusUIBuilder"));
			_nowNum = new NumDigit3(mc.SearchMovieInstance("nowNum"));
			_maxNum = new NumDigit3(mc.SearchMovieInstance("maxNum"));
		}

		//	---------------------------------------------------------
		/**
		 * 初期化
		 * @param	restNum 残数
		 * @param	totalNum 最大数
		 */
		//	---------------------------------------------------------
		public void init(int restNum, int totalNum)
		{
			setNum(restNum, totalNum);

			_btnPlus.AddEH(SubButton.PRESS, () => _onPress());
			_btnPlus.init();
		}

		private void _onPress()
		{
			// Disabling before the dispatch keeps repeated taps from raising the builder window
			// event again; turning the button back on is left to enableBtn.
			_btnPlus.disable();
			DispatchE(UiEvent.SHOW_WINDOW_BUILDER);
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

		/// <summary>
		/// Writes the rest and total to separate counters without comparing them, so a rest above
		/// the total is shown exactly as given.
		/// </summary>
		public void setNum(int restNum, int totalNum)
		{
			_nowNum.setNum(restNum);
			_maxNum.setNum(totalNum);
		}

		//	---------------------------------------------------------
		/**
		 * 破棄
		 */
		//	---------------------------------------------------------
		public override void finalize()
		{
			// The press handler is cleared before the button is finalized, then each field is
			// nulled, so later calls on this view throw rather than reach released clips.
			_btnPlus.ClearEH(SubButton.PRESS);
			_btnPlus.finalize(); _btnPlus = null;
			
			_maxNum.finalize(); _maxNum = null;
			_nowNum.finalize(); _nowNum = null;

			base.finalize();
		}
	}
}
