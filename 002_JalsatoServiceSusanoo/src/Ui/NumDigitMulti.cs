/*
 * Shows an integer's magnitude as up to eight single-digit movies, choosing the container frame by
 * digit count, with optional plus/minus signs and two comma marks. init must run before setNum,
 * because it fills the digit slots and looks up the sign and comma movies that setNum then reads.
 * setNum strips the sign first, then works only on the magnitude's decimal string.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 数字を文字列に変換して表示するベースクラス
	/// </summary>
	class NumDigitMulti : ViewBase
	{
		/// <summary>
		/// Loop bound for the digit slots, so indexes 0 through 7 are used. Digits beyond the
		/// eighth are never shown.
		/// </summary>
		private const float MULTI_NUM_MAX = 8;
		
		private ListEx<DigitNum> _nums;
		private Movie _plus;
		private Movie _minus;
		private Movie _comma1;
		private Movie _comma2;
		private float _showNotUseKetaNum;
		private bool _isShowPlusMinus;
		private bool _isSetComma;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="mc">1桁の変換対象に必要なフレーム構成を持つMovie</param>
		public NumDigitMulti(Movie mc) : base(mc)
		{
			this._nums = new ListEx<DigitNum>();
		}
		
		/// <summary>
		/// 初期化。
		/// movie側のインスタンス名は、num1 + 桁数分の0（num100なら3桁目の数字を表示する）
		/// </summary>
		public void init(int isShowNotUseKetaNum=0, bool isShowPlusMinus=false, bool isSetComma=false)
		{
			for (var i = 0; i < MULTI_NUM_MAX; i++)
			{
				// Slot 0 is the ones digit "num1", slot 1 is "num10", slot 2 is "num100", and so
				// on.
				this._nums[i] = new DigitNum(mc.SearchMovieInstance(_getInstanceName(i), true));
			}
			// This is the number of low slots that still show a 0 when the value has fewer digits.
			// For example, with 3 and a value of 5, the display reads 005.
			this._showNotUseKetaNum = isShowNotUseKetaNum;
			this._isShowPlusMinus = isShowPlusMinus;
			this._isSetComma = isSetComma;
			
			this._plus = this.mc.SearchMovieInstance("plus", true);
			this._minus = this.mc.SearchMovieInstance("minus", true);
			this._comma1 = this.mc.SearchMovieInstance("comma1", true);
			this._comma2 = this.mc.SearchMovieInstance("comma2", true);
			
		}
		
		/// <summary>
		/// 数値を表示する
		/// </summary>
		/// <param name="nNum">表示する数値</param>
		public void setNum(int nNum)
		{
			if (this._isShowPlusMinus)
			{
				nNum = this._setPlusMinus(nNum);
			}
			else
			{
				_setShowPlusMinus(false, false);
				nNum = (nNum < 0) ? (-nNum) : nNum;
			}
			
			// The decimal string of the magnitude gives the digit count, for example 1234 gives 4.
			// The container is stopped on the frame with that number.
			string str = "" + nNum;
			int len = str.Length;
			
			mc.GotoAndStop(len);
			
			if (this._isSetComma)
			{
				// Commas are judged on the unsigned value, so -1500 and 1500 both show the first
				// comma.
				this._setComma(nNum);
			}
			else
			{
				if (this._comma1 != null)
				{
					this._comma1.SetVisible(false);
				}
				if (this._comma2 != null)
				{
					this._comma2.SetVisible(false);
				}
			}
			
			
			for (var i=0; i<MULTI_NUM_MAX; i++)
			{
				// Slots whose DigitNum holds no movie are skipped.
				if (this._nums[i].mc == null)
				{
					continue;
				}
				if (i < len)
				{
					// Reads the string from its right end. For "1234", slot 0 gets 4 and slot 3
					// gets 1.
					int num = int.Parse(str.Substring(len - i - 1 , 1));
					this._nums[i].setNum(num);
					this._nums[i].setVisible(true);
				}
				else
				{
					// Slots past the value's length show 0 only below the padding count; higher
					// slots are hidden.
					if (i < this._showNotUseKetaNum)
					{
						this._nums[i].setNum(0);
						this._nums[i].setVisible(true);
					}
					else
					{
						this._nums[i].setNum(0);
						this._nums[i].setVisible(false);
					}
				}
			}
			
			
		}
		
		/// プラスとマイナスの記号が必要なフレームか
		private void _setShowPlusMinus(bool isShowPlus, bool isShowMinus)
		{
			if (this._plus != null)
			{
				this._plus.Visible = isShowPlus;
			}
			if (this._minus != null)
			{
				this._minus.Visible = isShowMinus;
			}
			
		}
		
		/// <summary>
		/// Appends one "0" for each digit position, so 2 gives "num100".
		/// </summary>
		private string _getInstanceName(float ketaNum)
		{
			string instanceName = "num1";
			for (var i = 0; i < ketaNum; i++)
			{
				instanceName += "0";
			}
			
			
			return instanceName;
		}
		
		/// プラスとマイナスを操作する
		private int _setPlusMinus(int nNum)
		{
			// Zero counts as positive and shows the plus mark.
			if (nNum >= 0)
			{
				this._setShowPlusMinus(true, false);
			}
			else
			{
				this._setShowPlusMinus(false, true);
			}
			
			
			// Returns the magnitude for digit layout.
			return (nNum > 0) ? nNum : (-nNum);
		}
		
		/// <summary>
		/// comma1 shows from 1000 and comma2 from 1,000,000. So 999 shows neither, and 1,234,567
		/// shows both.
		/// </summary>
		private void _setComma(float nNum)
		{
			if (this._comma1 != null)
			{
				if(nNum >= 1000)
				{
					this._comma1.Visible = true;
				}
				else
				{
					this._comma1.Visible = false;
				}
			}
			if (this._comma2 != null)
			{
				if(nNum >= 1000000)
				{
					this._comma2.Visible = true;
				}
				else
				{
					this._comma2.Visible = false;
				}
				
			}
			
		}
		
		/// <summary>
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		/// </summary>
		public override void finalize()
		{
			base.finalize();
		}
		
	}
}
