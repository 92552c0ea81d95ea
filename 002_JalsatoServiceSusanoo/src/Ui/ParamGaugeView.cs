/*
 * Shows a current value against a maximum with two eight-digit counters and a gauge bar. init
 * clamps the value to the maximum, and numPlus adds to it without passing the maximum, moving both
 * the counter and the gauge by the same trimmed amount.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ParamGaugeView : ViewBase
	{
		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public ParamGaugeView(LWF.Movie mc) : base(mc)
		{
			_maxNum = new NumDigit8(mc.SearchMovieInstance("maxNum"));
			_num = new NumDigit8(mc.SearchMovieInstance("num"));
			_gaugeBar = new GaugeBarNoTexture(mc.SearchMovieInstance("gageBar"));
		}

		private NumDigit8 _maxNum;
		private NumDigit8 _num;
		private GaugeBarNoTexture _gaugeBar;

		private int max;
		private int current;

		public void init(int nNum, int maxNum)
		{
			max = maxNum;
			// Clamps the start value, so init(120, 100) shows 100 of 100.
			if (nNum > max) nNum = max;
			current = nNum;
			_num.setNum(nNum);
			
			_maxNum.setNum(maxNum);
			_gaugeBar.setParam(nNum, maxNum);
		}

		public void numPlus(int plusNum)
		{
			// Trims the increase to what fits: with current 90, max 100 and plusNum 15, overNum is
			// 5, so 10 is added and current becomes 100. A negative plusNum is applied as given,
			// with no lower bound.
			if (current + plusNum > max) {
				int overNum = (current + plusNum) - max;
				plusNum -= overNum;
				current = max;
			} else {
				current += plusNum;
			}
				
			_num.numPlus(plusNum);
			_gaugeBar.numPlus(plusNum);
		}
		
		//	---------------------------------------------------------
		/**
		 * 最大値を変更する
		 */
		//	---------------------------------------------------------
		public void SetMax(int max)
		{
			_maxNum.setNum(max);
			_gaugeBar.SetMax(max);
		}
		
		//	---------------------------------------------------------
		/**
		 * 破棄
		 */
		//	---------------------------------------------------------
		public override void finalize()
		{
			_maxNum.finalize(); _maxNum = null;
			_num.finalize(); _num = null;
			_gaugeBar.finalize(); _gaugeBar = null;
			
			base.finalize();
		}
	}
}
