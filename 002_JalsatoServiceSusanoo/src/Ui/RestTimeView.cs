/*
 * Shows remaining seconds as two two-digit pairs on one movie, picking its frame by the largest
 * non-zero unit. The "day" frame shows days and hours, "hour" shows hours and minutes, "minute"
 * shows minutes and seconds, and "second" shows seconds alone. With withoutSecond, the minute
 * frame shows only minutes and is used even at zero minutes. Each pair's tens digit can be hidden
 * when it is 0.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// 残り○日　○時間　○分　○秒　を表示する時間ビュー
	/// </summary>
	class RestTimeView : ViewBase
	{
		
		private DigitNum _num1_10;
		private DigitNum _num1_1;
		private DigitNum _num2_10;
		private DigitNum _num2_1;
		private bool _withoutSecond;
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="mc">2桁の変換対象に必要なフレーム構成を持つMovie</param>
		public RestTimeView(Movie mc, bool withoutSecond=false) : base(mc)
		{
			this._num1_1 = new DigitNum(this.mc.SearchMovieInstance("num1_1", true));
			this._num1_10 = new DigitNum(this.mc.SearchMovieInstance("num1_10", true));
			this._num2_1 = new DigitNum(this.mc.SearchMovieInstance("num2_1", true));
			this._num2_10 = new DigitNum(this.mc.SearchMovieInstance("num2_10", true));
			this._withoutSecond = withoutSecond;
		}
		
		/// <summary>
		/// 残り時間を表示する
		/// </summary>
		/// <param name="restTime">残り時間(秒単位)</param>
		public void timeCount(int restTime, bool isHide10=true)
		{
			// Splits with integer division. For example, 90061 seconds gives 1 day, 1 hour, 1
			// minute and 1 second, and takes the "day" frame showing 01 and 01.
			int resDate = MathEx.Floor(restTime / 60 / 60 / 24);
			int resTime = MathEx.Floor((restTime - resDate * 60 * 60 * 24) / 60 / 60);
			int resMinute = MathEx.Floor((restTime - resDate * 60 * 60 * 24 - resTime * 60 * 60) / 60);
			int resSecond = restTime - resDate * 60 * 60 * 24 - resTime * 60 * 60 - resMinute * 60;
			
			int pair1Tens, pair1Ones, pair2Tens, pair2Ones;
			
			if (resDate > 0)
			{
				this.mc.GotoAndStop("day");
				pair1Tens = MathEx.Floor(resDate / 10);
				pair1Ones = resDate - pair1Tens * 10;
				pair2Tens = MathEx.Floor(resTime / 10);
				pair2Ones = resTime - pair2Tens * 10;
				this._num1_1.setVisible(true);
				this._num1_10.setVisible(true);
				this._num2_1.setVisible(true);
				this._num2_10.setVisible(true);
			}
			else if (resTime > 0)
			{
				mc.GotoAndStop("hour");
				pair1Tens = MathEx.Floor(resTime / 10);
				pair1Ones = resTime - pair1Tens * 10;
				pair2Tens = MathEx.Floor(resMinute / 10);
				pair2Ones = resMinute - pair2Tens * 10;
				this._num1_1.setVisible(true);
				this._num1_10.setVisible(true);
				this._num2_1.setVisible(true);
				this._num2_10.setVisible(true);
			}
			else if (resMinute > 0 || (resMinute >= 0 && this._withoutSecond))
			{
				this.mc.GotoAndStop("minute");
				if (this._withoutSecond)
				{
					// Pair 1 is hidden and zeroed, and minutes move to pair 2.
					pair1Tens = 0;
					pair1Ones = 0;
					pair2Tens = MathEx.Floor(resMinute / 10);
					pair2Ones = resMinute - pair2Tens * 10;
					this._num1_1.setVisible(false);
					this._num1_10.setVisible(false);
					this._num2_1.setVisible(true);
					this._num2_10.setVisible(true);
				}
				else
				{
					pair1Tens = MathEx.Floor(resMinute / 10);
					pair1Ones = resMinute - pair1Tens * 10;
					pair2Tens = MathEx.Floor(resSecond / 10);
					pair2Ones = resSecond - pair2Tens * 10;
					this._num1_1.setVisible(true);
					this._num1_10.setVisible(true);
					this._num2_1.setVisible(true);
					this._num2_10.setVisible(true);
				}
				
			}
			else
			{
				// Only pair 1 is used for seconds; pair 2 stays hidden because pair2Tens is 0.
				this.mc.GotoAndStop("second");
				pair1Tens = MathEx.Floor(resSecond / 10);
				pair1Ones = resSecond - pair1Tens * 10;
				pair2Tens = 0;
				pair2Ones = 0;
				this._num1_1.setVisible(true);
				this._num1_10.setVisible(true);
				this._num2_1.setVisible(false);
				this._num2_10.setVisible(false);
				
			}
			
			
			this._num1_10.setNum(pair1Tens);
			this._num1_1.setNum(pair1Ones);
			this._num2_10.setNum(pair2Tens);
			this._num2_1.setNum(pair2Ones);
			
			// Runs after the branch's own visibility, and can hide or re-show only the tens
			// digits. A branch that hid a pair has set its tens value to 0, so that pair stays
			// hidden. Without isHide10, the branch's visibility stands and leading zeros show.
			if (isHide10)
			{
				if (pair1Tens == 0)
				{
					this._num1_10.setVisible(false);
				}
				else
				{
					this._num1_10.setVisible(true);
				}
				if (pair2Tens == 0)
				{
					this._num2_10.setVisible(false);
				}
				else
				{
					this._num2_10.setVisible(true);
				}
			}
			
			
		}
		
		/// <summary>
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		/// </summary>
		public override void finalize()
		{
			// Each of the four digit wrappers is finalized before the container.
			this._num1_1.finalize();
			this._num1_10.finalize();
			this._num2_1.finalize();
			this._num2_10.finalize();
			base.finalize();
		}
	}
}
