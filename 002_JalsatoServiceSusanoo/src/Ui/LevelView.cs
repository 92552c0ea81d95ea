//  ===========================================================================
/**
 * レベル
 */
 //  ===========================================================================

using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Pairs a three-digit level number with an experience gauge, both found in the clip by name.
	/// </summary>
	internal class LevelView : ViewBase
	{
		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public LevelView(LWF.Movie mc) : base(mc)
		{
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
			_gaugeBar = new GaugeBar(this.mc.SearchMovieInstance("gageBar", true));
		}

		private NumDigit3 _numLv;
		private GaugeBar _gaugeBar;

		//	---------------------------------------------------------
		/**
		 * 初期化
		 */
		//	---------------------------------------------------------
		public void init(int lvNum, int expNum, int nextLVExpNum)
		{
			_numLv.setNum(lvNum);
			// The gauge gets the current experience and the amount needed for the next level.
			_gaugeBar.setParam(expNum, nextLVExpNum);
		}
		
		public void expPlus(int plusNum)
		{
			// Only the gauge advances here; the level number changes only through another init
			// call.
			_gaugeBar.numPlus(plusNum);
		}
		
		//	---------------------------------------------------------
		/**
		 * 破棄
		 */
		//	---------------------------------------------------------
		public override void finalize()
		{
			base.finalize();
		}
	}
}
