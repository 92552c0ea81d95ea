//  ===========================================================================
/**
 * トロフィーのボタン(#btnJoint)
 */
 //  ===========================================================================

using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Displays one eight-digit number found by the name num in the given clip. It has no button or
	/// handler, so it only shows values.
	/// </summary>
	internal class TrophyView : ViewBase
	{
		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public TrophyView(LWF.Movie mc) : base(mc)
		{
			_num = new NumDigit8(mc.SearchMovieInstance("num"));
		}

		private NumDigit8 _num;

		//	---------------------------------------------------------
		/**
		 * 初期化
		 * @param	nNum 表示する数値
		 */
		//	---------------------------------------------------------
		public void init(int nNum)
		{
			// init just forwards to setNum, so later updates call setNum directly and follow the
			// same rules.
			setNum(nNum);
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
		
		//	---------------------------------------------------------
		/**
		 * 破棄
		 */
		//	---------------------------------------------------------
		public override void finalize()
		{
			// Finalizes the counter and nulls it before the base finalize, after which setNum
			// would throw.
			_num.finalize(); _num = null;
			base.finalize();
		}
	}
}
