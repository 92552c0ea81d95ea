/*
 * Extends the eight-digit number display with a wave mark, placed either left of the digits or
 * just right of the last digit, taken from a fixed table of x positions.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 波線付き8桁の数値表示クラス.
	/// </summary>
	internal class NumDigit8Wave : NumDigit8
	{
		private LWF.Movie _wave;
		private bool _isWaveLeft;

		/// <summary>
		/// Index 0 is the left position; index n is the right edge after n digits, so 1234 puts the
		/// wave at 54 + 5 = 59.
		/// </summary>
		private float[] _xArr = { -24, 14, 26.5f, 39, 54, 66.5f, 79, 94, 106.5f };

		public NumDigit8Wave( LWF.Movie mc ) : base( mc )
		{
			if(this.mc.SearchMovieInstance("wave") != null){_wave = this.mc.SearchMovieInstance("wave");}
		}

		public void setNumAndWave(int nNum,bool isWaveLeft,bool isLeftAlignment = false)
		{
			base.setNum(nNum);

			_isWaveLeft = isWaveLeft;

			string num = "" + nNum;

			int numdigit = num.Length;

			if(isWaveLeft){
				_wave.x = _xArr[0];
			}
			else{
				_wave.x = _xArr[numdigit]+5;
				if(isLeftAlignment)
				{
					this.mc.x = 35.05f;
				}
			}
		}
	}
}
