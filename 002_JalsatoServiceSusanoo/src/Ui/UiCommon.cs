/*
 * Wraps LWF movies in small view classes that show digits, dates, prices and gauges. Each view
 * finds named child instances under its movie in the constructor and drives them by jumping digit
 * clips to frames or by changing visibility and scale. Each view releases its children in finalize
 * before calling the base finalize. Most number views turn the value into a decimal string and
 * read digits from the right into ones, tens and hundreds slots, and jump the parent movie to a
 * frame equal to the digit count. The gauges and the eight-digit counter animate a change through
 * an enterFrame handler that moves one step per frame and clears itself when done.
 */
using System;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    //LWFのイベント
    class LwfEvent
    {
        /// <summary>
        /// Event names passed to Movie.AddEH and Movie.ClearEH. In this file, ENTER_FRAME drives
        /// the per-frame animations and UN_LOAD drops a bar reference.
        /// </summary>
        public static string ENTER_FRAME = "enterFrame";
        public static string LOAD = "load";
        public static string POST_LOAD = "postLoad";
        public static string UN_LOAD = "unload";
        public static string UPDATE = "update";
        public static string RENDER = "render";
        public static string TWEEN = "tween";
    }

    //LWFのボタンイベント
    class LwfButtonEvent
    {
        /// <summary>
        /// Button event names, kept as plain strings like the movie event names above.
        /// </summary>
        public static string PRESS = "press";
        public static string RELEASE = "release";
        public static string ROLL_OVER = "rollOver";
        public static string ROLL_OUT = "rollOut";
    }

    //LWFのブレンドモード
    class LwfBlendMode
    {

      /// <summary>
      /// Blend mode names, kept as strings.
      /// </summary>
      public static string  NORMAL = "normal";
        public static string ADD = "add";
        public static string ERASE = "erase";
        public static string MASK = "mask";
        public static string LAYER = "layer";
    }
    //ボタン検索
    internal class ButtonSearcher
    {
        /// <summary>
        /// Looks up a button instance by name under pTarget, passing true as the second argument
        /// like every lookup in this file.
        /// </summary>
        public static Button search(Movie pTarget, string pInstanceName)
        {
            return pTarget.SearchButtonInstance(pInstanceName, true);
        }
    }

    internal class ButtonPrice : SubButton
    {
        /// <summary>
        /// Required price display, which the constructor wraps unconditionally.
        /// </summary>
        private NumPrice _numPrice;
        /// <summary>
        /// Optional price display, null when the movie has no numPriceNotEnough instance; setPrice
        /// touches it only when it is present.
        /// </summary>
        private NumPrice _numPriceNotEnough;

		public
        ButtonPrice(Movie mc) : base(mc)
        {
			_numPrice = new NumPrice(this.mc.SearchMovieInstance(
				"numPrice",
				true
			));

			// The instance is looked up once to test for it and again to wrap it, so layouts
			// without the not-enough variant still build.
			if (this.mc.SearchMovieInstance("numPriceNotEnough", true) != null)
			{
				_numPriceNotEnough = new NumPrice(this.mc.SearchMovieInstance(
					"numPriceNotEnough",
					true
				));
			}
        }

		public void
		setPrice(string priceType, int num, bool isEnough = true)
		{
			// Writes the same icon type and amount to both displays, so switching between them
			// never shows a stale price. Without the second display, visibility is left as it is.
			_numPrice.setIcon(priceType);
			_numPrice.setNum(num);

			if (_numPriceNotEnough != null)
			{
				_numPriceNotEnough.setIcon(priceType);
				_numPriceNotEnough.setNum(num);

				setEnough(isEnough);
			}
		}

		public void
		setEnough(bool isEnough)
		{
			// Afterwards exactly one of the two displays is visible: true shows the normal price
			// and false the not-enough one. This method expects the numPriceNotEnough display to
			// exist.
			if (isEnough)
			{
				_numPrice.setVisible(true);
				_numPriceNotEnough.setVisible(false);
			}
			else
			{
				_numPrice.setVisible(false);
				_numPriceNotEnough.setVisible(true);
			}
		}

		override public void
		finalize()
		{
			// Finalizes the children before base.finalize and skips the optional display when it
			// was never created.
			_numPrice.finalize();
			_numPrice = null;

			if (_numPriceNotEnough != null)
			{
				_numPriceNotEnough.finalize();
				_numPriceNotEnough = null;
			}

			base.finalize();
		}
    }

    internal class DateView : ViewBase
    {
        /// <summary>
        /// Eight digit clips found by instance name: four for the year and two each for month and
        /// day.
        /// </summary>
        private DigitNum _numYear1 = null;
        private DigitNum _numYear10 = null;
        private DigitNum _numYear100 = null;
        private DigitNum _numYear1000 = null;

        private DigitNum _numMonth1 = null;
        private DigitNum _numMonth10 = null;

        private DigitNum _numDay1 = null;
        private DigitNum _numDay10 = null;

        public
        DateView(Movie mc) : base(mc)
        {
			_numYear1 = new DigitNum(this.mc.SearchMovieInstance("numYear1", true));
			_numYear10 = new DigitNum(this.mc.SearchMovieInstance("numYear10", true));
			_numYear100 = new DigitNum(this.mc.SearchMovieInstance("numYear100", true));
			_numYear1000 = new DigitNum(this.mc.SearchMovieInstance("numYear1000", true));

			_numMonth1 = new DigitNum(this.mc.SearchMovieInstance("numMonth1", true));
			_numMonth10 = new DigitNum(this.mc.SearchMovieInstance("numMonth10", true));

			_numDay1 = new DigitNum(this.mc.SearchMovieInstance("numDay1", true));
			_numDay10 = new DigitNum(this.mc.SearchMovieInstance("numDay10", true));
        }

        public void
		setDate(int nYear, int nMonth, int nDay)
		{
			string stringYMD = string.Empty + nYear;
			int i = stringYMD.Length;

			ListEx<DigitNum> cListYear = new ListEx<DigitNum>() {
				_numYear1,
				_numYear10,
				_numYear100,
				_numYear1000
			};

			// Digits are read from the right of the decimal string. For 2024, _numYear1 gets 4,
			// _numYear10 gets 2, _numYear100 gets 0 and _numYear1000 gets 2; a longer year shows
			// only its last four digits.
			for (int j=0; j<4; j++)
			{
				DigitNum cNum = cListYear[j];

				int index = i-j-1;
				int val = int.Parse(stringYMD.Substring(index, 1));
				cNum.setNum(val);
			}

			stringYMD = string.Empty + nMonth;
			i = stringYMD.Length;

			// Pads a one-digit month to two characters and fixes i at 2, so month 3 becomes "03":
			// _numMonth1 gets 3 and _numMonth10 gets 0.
			stringYMD = i<2 ? "0"+stringYMD : stringYMD;
			i = 2;

			ListEx<DigitNum> cListMonth = new ListEx<DigitNum>() {
				_numMonth1,
				_numMonth10
			};

			for (int j=0; j<2; j++)
			{
				DigitNum cNum = cListMonth[j];

				int index = i-j-1;
				int val = int.Parse(stringYMD.Substring(index, 1));
				cNum.setNum(val);
			}

			stringYMD = string.Empty + nDay;
			i = stringYMD.Length;

			// The day gets the same padding: day 25 stays "25" and gives 5 and 2, while day 7
			// becomes "07".
			stringYMD = i<2 ? "0"+stringYMD : stringYMD;
			i = 2;

			ListEx<DigitNum> cListDay = new ListEx<DigitNum>() {
				_numDay1,
				_numDay10
			};

			for (int j=0; j<2; j++)
			{
				DigitNum cNum = cListDay[j];

				int index = i-j-1;
				int val = int.Parse(stringYMD.Substring(index, 1));
				cNum.setNum(val);
			}
		}

		override public void
		finalize()
		{
			// Finalizes each digit clip and drops its reference before the base cleanup.
			_numDay1.finalize();
			_numDay1 = null;

			_numDay10.finalize();
			_numDay10 = null;

			_numMonth1.finalize();
			_numMonth1 = null;

			_numMonth10.finalize();
			_numMonth10 = null;

			_numYear1.finalize();
			_numYear1 = null;

			_numYear10.finalize();
			_numYear10 = null;

			_numYear100.finalize();
			_numYear100 = null;

			_numYear1000.finalize();
			_numYear1000 = null;

			base.finalize();
		}
    }

    //数字
    internal class DigitNum : ViewBase
    {
        public DigitNum(Movie mc) : base(mc) { }

		public void
		setNum(int num)
		{
			// Frames count from 1, so digit 0 maps to frame 1 and digit 9 to frame 10.
			mc.GotoAndStop(num+1);
		}

		override public void
		finalize()
		{
			base.finalize();
		}
    }

    //ゲージ
    internal class GaugeBar : ViewBase
    {
        /// <summary>
        /// Child clips of the gauge. The unload handler clears _barCenter, so setParam checks it
        /// before scaling.
        /// </summary>
        Movie _barRight;
        Movie _barCenter;
        Movie _barLeft;

        /// <summary>
        /// Last values passed to setParam, in the caller's units; numPlus and _plus read them for
        /// their end checks and steps.
        /// </summary>
        float _currentNum;
        float _maxNum;

        /// <summary>
        /// _currentPlusNum is the per-frame step and _plusCount the number of frames run so far in
        /// the current animation.
        /// </summary>
        float _plusNum;
        float _currentPlusNum;

        int _plusCount;

        public GaugeBar(Movie mc) : base(mc)
        {
            _barRight = this.mc.SearchMovieInstance("barRight", true);
            _barCenter = this.mc.SearchMovieInstance("barCenter", true);
            _barLeft = this.mc.SearchMovieInstance("barLeft", true);

            // Drops the centre bar once LWF unloads it, so later setParam calls skip scaling
            // instead of touching a removed clip.
            _barCenter.AddEH(LwfEvent.UN_LOAD, () => {
				_barCenter = null;
			});
        }

		//現在値と最大値を渡す
		public void
		setParam(float currentNum, float maxNum)
		{
			//※前回からの変化量に関してはマネージャ側で計算する

			_currentNum = currentNum;
			_maxNum = maxNum;

			//0～1
			float per;

			// A range of zero is treated as a full gauge, with per set to 1.
			if (maxNum == 0)
			{
				per = 1;
			}
			else
			{
				// currentNum 30 and maxNum 100 give per 0.3, so the centre bar scale becomes 0.7,
				// the left end stays hidden and the right end shows.
				per = currentNum/maxNum;
			}

			//中央バーのサイズを変更した上で・・・

            if (_barCenter != null)
            {
				//fla上で、中央バーは絵のサイズ一杯に1目盛分（totalFrames=11）という感じになっている
				//widthは鏡写しになっていて、中央0
				//よって中央バーは1から減らしていけば減っていく感じになる
                _barCenter.scaleX = 1f - per;
            }

			//totalFrames=9
			//1目盛１０％
			//中央バーが0の時のみ左端を表示する
			if (per > 0)
			{
				// The left end is shown only when per is zero or below.
				_barLeft.Visible = false;
			}
			else
			{
				_barLeft.Visible = true;
			}

			//totalFrames=9
			//1目盛１０％
			//中央バーが1の時のみ右端を表示する
			if (per < 1)
			{
				// The right end is shown whenever the gauge is below full.
				_barRight.Visible = true;
			}
			else
			{
				_barRight.Visible = false;
			}
		}

		public void
		numPlus(float plusNum)
		{
			//もう加算できないっていう場合は無視する

			if (plusNum > 0)
			{
				// Returns without animating when the gauge already sits at the end the change
				// moves toward. A plusNum of zero takes the decreasing branch.
				if (_currentNum >= _maxNum)
				{
					return;
				}
			}
			else
			{
				if (_currentNum <= 0)
				{
					return;
				}
			}
			
			//-------------------------

			GaugeBar self = this;

			_plusNum = plusNum;
			// Each frame adds a tenth of plusNum. From 50/100, numPlus(20) steps 52, 54 and so on.
			// The handler stops at either end or after the tenth frame, whichever comes first.
			_currentPlusNum = plusNum/10f;
			_plusCount = 0;

			// Each frame, _plus runs until it clears ENTER_FRAME on this movie.
			mc.AddEH(LwfEvent.ENTER_FRAME, ()=>{
                self._plus();
            } );
		}

		//-------------------------
        // private method.
        //-------------------------

		void
		_plus()
        {
			// setParam stores the new value in _currentNum, so each frame builds on the previous
			// one.
			setParam(_currentNum+_currentPlusNum, _maxNum);

			// On overshoot, the value is clamped to the end it reached and the handler is removed.
			// The sign of the step chooses which end is tested.
			if (_currentNum>=_maxNum && _currentPlusNum>0)
			{
				setParam(_maxNum, _maxNum);
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			}
			else if (_currentNum<=0 && _currentPlusNum<0)
			{
				setParam(0, _maxNum);
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			}

			_plusCount++;
			// Ten steps of a tenth each cover the whole change, so this count ends the animation
			// when no end was hit first.
			if (_plusCount>=10)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
			}
        }

		override public void
		finalize()
		{
			_barCenter = null;
			_barLeft = null;
			_barRight = null;

			// Clearing ENTER_FRAME stops a running animation from calling setParam after the bar
			// references are dropped.
			mc.ClearEH(LwfEvent.ENTER_FRAME);

			base.finalize();
		}
    }

	//ゲージ
	internal class GaugeBarNoTexture : ViewBase
	{
		Movie _barRight;
		Movie _barCenter;
		Movie _barLeft;

		/// <summary>
		/// From setParam onward, _currentNum and _maxNum hold ten times the caller's values.
		/// </summary>
		float _currentNum;
		float _maxNum;

		float _plusNum;
		float _currentPlusNum;

		/// <summary>
		/// The centre bar's scaleX as read at construction, used as the width of a full bar.
		/// </summary>
		float _defaultScale;

		int _plusCount;

		/// <summary>
		/// Pending per-frame steps: each numPlus appends ten and _plus uses one per frame.
		/// </summary>
		System.Collections.Generic.Queue<float> queue;

		public GaugeBarNoTexture(Movie mc) : base(mc)
        {
			queue = new System.Collections.Generic.Queue<float>();
            _barRight = this.mc.SearchMovieInstance("barRight", true);
            _barCenter = this.mc.SearchMovieInstance("barCenter", true);
            _barLeft = this.mc.SearchMovieInstance("barLeft", true);

			_defaultScale = _barCenter.scaleX;


			// Drops the centre bar on unload; SetMax checks it before redrawing.
			_barCenter.AddEH(LwfEvent.UN_LOAD, () => {
				_barCenter = null;
			});
        }

		//現在値と最大値を渡す
		public void
		setParam(float currentNum, float maxNum)
		{
			//※前回からの変化量に関してはマネージャ側で計算する
			_currentNum = currentNum > maxNum ? maxNum : currentNum;

			// Clamps current to max and then scales both by ten before drawing. For example,
			// setParam(120, 100) stores 1000 and 1000 and draws a full bar.
			_maxNum = maxNum;

			_currentNum = _currentNum*10;
			_maxNum = _maxNum*10;

			UpdateParam(_currentNum);
			
		}

		public void SetMax(float maxNum)
		{

			if (_barCenter == null)
			{
				return;
			}
			
			// Only the maximum is rescaled, and the stored current value is kept. setParam(50,
			// 100) followed by SetMax(200) draws 500 of 2000, a quarter.
			_maxNum = maxNum * 10;

			UpdateParam(_currentNum);
		}

		/// <summary>
		/// Takes a value already in the ×10 units, stores it as _currentNum and redraws. A maximum
		/// of 0 is drawn as empty here, whereas GaugeBar draws it as full.
		/// </summary>
		private void UpdateParam(float currentNum)
		{

			//0～1
			float per;
			_currentNum = currentNum;

			if (_maxNum == 0)
			{
				per = 0;
			}
			else
			{
				// With 500 of 1000, per is 0.5 and the centre bar is drawn at half its default
				// scale.
				per = currentNum/_maxNum;
			}

			//中央バーのサイズを変更した上で・・・
			_barCenter.scaleX = _defaultScale * per;

			//totalFrames=9
			//1目盛１０％
			if (per > 0)
			{
				// The left end shows once anything is filled; the right end shows only when per
				// reaches 1.
				_barLeft.Visible = true;
			}
			else
			{
				_barLeft.Visible = false;
			}

			//totalFrames=9
			//1目盛１０％
			//中央バーが1の時のみ右端を表示する
			if (per < 1)
			{
				_barRight.Visible = false;
			}
			else
			{
				_barRight.Visible = true;
			}
		}

		public void
		numPlus(float plusNum)
		{
			// A zero change starts no animation and queues nothing.
			if (plusNum == 0)
			{
				return;
			}

			// Converts the change to the internal ×10 units before comparing it with the stored
			// values.
			plusNum = plusNum * 10;
			
			//もう加算できないっていう場合は無視する

			if (plusNum > 0)
			{
				if (_currentNum >= _maxNum)
				{
					return;
				}
			}
			else
			{
				if (_currentNum <= 0)
				{
					return;
				}
			}



			//-------------------------

			GaugeBarNoTexture self = this;

			_plusNum = plusNum;
			_currentPlusNum = plusNum/10f;
			// Queues ten equal steps. setParam(50, 100) followed by numPlus(20) queues ten steps
			// of 20 that raise 500 to 700 over ten frames, drawn as 0.7. A second call before the
			// queue empties appends its steps behind the remaining ones.
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);
			queue.Enqueue(_currentPlusNum);

			// Each frame, _plus takes one queued step until it clears ENTER_FRAME.
			mc.AddEH(LwfEvent.ENTER_FRAME, ()=>{
				self._plus();
			} );
		}

		//-------------------------
		// private method.
		//-------------------------

		void
		_plus()
		{
			// An empty queue ends the animation; a run that hits neither end stops on the frame
			// after its last step.
			if (queue.Count <= 0)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				return;
			}
			// Each frame adds the next queued step to the current stored value.
			UpdateParam(_currentNum + queue.Dequeue());

			// Reaching an end clamps to that end, stops the handler and discards any steps still
			// queued. _currentPlusNum holds the step of the latest numPlus call.
			if (_currentNum>=_maxNum && _currentPlusNum>0)
			{
				UpdateParam(_maxNum);
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);

				queue.Clear();
			}
			else if (_currentNum<=0 && _currentPlusNum<0)
			{
				UpdateParam(0);
				this.mc.ClearEH(LwfEvent.ENTER_FRAME);

				queue.Clear();
			}


		}

		override public void finalize()
		{
			_barCenter = null;
			_barLeft = null;
			_barRight = null;

			// Clearing ENTER_FRAME stops a queued animation from drawing after the bar references
			// are dropped.
			mc.ClearEH(LwfEvent.ENTER_FRAME);

			base.finalize();
		}
	}

    //2桁数字表示
    internal class NumDigit2 : ViewBase
    {
        private DigitNum _num10 = null;
        private DigitNum _num1 = null;

        public NumDigit2(Movie mc) : base(mc)
        {
            _num1 = new DigitNum(this.mc.SearchMovieInstance("num1", true));
            _num10 = new DigitNum(this.mc.SearchMovieInstance("num10", true));
        }

		public void
		setNum(int nNum)
		{
			// Writes the number as decimal text, and its length picks the movie frame: one digit
			// goes to frame 1 and two digits to frame 2.
			string num = string.Empty + nNum;
			int figure = num.Length;

			//modeをfigureにする
			mc.GotoAndStop(figure);

			ListEx<DigitNum> cList = new ListEx<DigitNum>() { _num1, _num10 };

			//2回くりかえし
			for (int i=0; i<2; i++)
			{
				DigitNum cNum = cList[i];

				// Slot i reads the character i places from the right. 42 sets _num1 to 2 and
				// _num10 to 4, while 7 sets _num1 to 7 and hides _num10.
				int index = figure-i-1;

				if (index < 0)
				{
					cNum.setVisible(false);
				}
				else
				{
					int val = int.Parse(num.Substring(index, 1));
					//切り分けした数
					cNum.setNum(val);
					cNum.setVisible(true);
				}
			}
		}

		override public void
		finalize()
		{
			_num1.finalize();
			_num1 = null;

			_num10.finalize();
			_num10 = null;

			base.finalize();
		}
    }

    //3桁数字表示
    internal class NumDigit3 : ViewBase
    {
        private DigitNum _num100 = null;
        private DigitNum _num10 = null;
        private DigitNum _num1 = null;

		/// <summary>
		/// Optional edge digits stay null when the layout lacks them; when present, they mirror the
		/// main digits.
		/// </summary>
		private DigitNum _numEdge1 = null;
		private DigitNum _numEdge10 = null;
		private DigitNum _numEdge100 = null;

        public NumDigit3(Movie mc) : base(mc)
        {
            _num1 = new DigitNum(this.mc.SearchMovieInstance("num1", true));
            _num10 = new DigitNum(this.mc.SearchMovieInstance("num10", true));
            _num100 = new DigitNum(this.mc.SearchMovieInstance("num100", true));
			// Each edge instance is searched twice, once to test for it and once to wrap it.
			if (this.mc.SearchMovieInstance("numEdge1", true) != null)
			{
				_numEdge1 = new DigitNum(this.mc.SearchMovieInstance("numEdge1", true));
			}
			if (this.mc.SearchMovieInstance("numEdge10", true) != null)
			{
				_numEdge10 = new DigitNum(this.mc.SearchMovieInstance("numEdge10", true));
			}
			if (this.mc.SearchMovieInstance("numEdge100", true) != null)
			{
				_numEdge100 = new DigitNum(this.mc.SearchMovieInstance("numEdge100", true));
			}
        }

		virtual public void
		setNum(int nNum)
		{
			// Uses the magnitude, so -25 displays as 25; subclasses such as NumDigit3PlusMinus
			// show the sign.
			int num = UnityEngine.Mathf.Abs(nNum);
			string str = num.ToString();
			int figure = str.Length;

			//modeをfigureにする
			mc.GotoAndStop(figure);

			ListEx<DigitNum> cList = new ListEx<DigitNum>() { _num1, _num10, _num100 };
			ListEx<DigitNum> cEdgeList = new ListEx<DigitNum>() { _numEdge1, _numEdge10, _numEdge100 };
			DigitNum cNum;
			DigitNum cEdgeNum;

			//3回くりかえし
			for (int i=0; i<3; i++)
			{
				cNum = cList[i];
				cEdgeNum = cEdgeList[i];

				// For 305, _num1 gets 5, _num10 gets 0 and _num100 gets 3 on frame 3; for 8, only
				// _num1 is shown, on frame 1.
				int index = figure-i-1;

				if (index < 0)
				{
					cNum.setVisible(false);

					if (cEdgeNum != null)
					{
						cEdgeNum.setVisible(false);
					}
				}
				else
				{
					int val = int.Parse(str.Substring(index, 1));
					//切り分けした数
					cNum.setNum(val);
					cNum.setVisible(true);
				
					// Each edge digit gets the same value and visibility as its main digit, where
					// it exists.
					if (cEdgeNum != null)
					{
						cEdgeNum.setNum(val);
						cEdgeNum.setVisible(true);
					}
				}
			}
		}

		override public void
		finalize()
		{
			_num1.finalize();
			_num1 = null;

			_num10.finalize();
			_num10 = null;

			_num100.finalize();
			_num100 = null;

			// Optional edge digits are finalized only when they were created.
			if (_numEdge100 != null)
			{
				_numEdge100.finalize();
				_numEdge100 = null;
			}
			if (_numEdge10 != null)
			{
				_numEdge10.finalize();
				_numEdge10 = null;
			}
			if (_numEdge1 != null)
			{
				_numEdge1.finalize();
				_numEdge1 = null;
			}

			base.finalize();
		}
    }

    //3桁数字表示（パーセント表示）
    internal class NumDigit3Percent : ViewBase
    {
        private DigitNum _num100 = null;
        private DigitNum _num10 = null;
        private DigitNum _num1 = null;

        /// <summary>
        /// _dot is the decimal point; _plus and _minus are sign marks, used only when both exist.
        /// </summary>
        private Movie _dot = null;

        private Movie _plus = null;
        private Movie _minus = null;

        public NumDigit3Percent(Movie mc) : base(mc)
        {
            _num1 = new DigitNum(this.mc.SearchMovieInstance("num1", true));
            _num10 = new DigitNum(this.mc.SearchMovieInstance("num10", true));
            _num100 = new DigitNum(this.mc.SearchMovieInstance("num100", true));
            _dot = this.mc.SearchMovieInstance("dot", true);

			_plus = this.mc.SearchMovieInstance("plus", true);
			_minus = this.mc.SearchMovieInstance("minus", true);
        }

		public void
		setNum(float nNum)
		{
			//プラスマイナスが存在する場合
			if (_plus != null && _minus != null)
			{
				// Zero counts as positive and shows the plus mark.
				if ((nNum) >= 0)
				{
					_plus.Visible = true;
					_minus.Visible = false;
				}
				else
				{
					_plus.Visible = false;
					_minus.Visible = true;
				}
			}

			//-----------------------

			//正の数にしておく

			nNum = nNum > 0 ? nNum : -nNum;

			//-----------------------

			//nNum=7.7とか表示したい
			//nNum=12.3とか表示したい
			//nNum=89.2とか表示したい

			//nNum=100はもう100%で・・・

			//-----------------------

			if (nNum < 100)
			{
				//10倍して小数点消してやる
				int num = MathEx.Floor(nNum * 10);
				
				//-----------------------

				string str = string.Empty+num;
				// Values below 100 show one decimal place. The value is scaled by ten and passed
				// through MathEx.Floor, so 7.5 becomes 75 and 12.5 becomes 125, and the string
				// length picks frame 1 to 3.
				int figure = str.Length;

				//modeをfigureにする
				mc.GotoAndStop(figure);

				ListEx<DigitNum> cList = new ListEx<DigitNum>() { _num1, _num10, _num100 };
				DigitNum cNum;

				//3回くりかえし
				for (int i=0; i<3; i++)
				{
					cNum = cList[i];

					int index = figure-i-1;

					if (index < 0)
					{
						// A missing tens place is drawn as 0 so a value under 1 still has a
						// leading zero. For example, 0.5 becomes 5 and shows as 0, the dot and 5.
						cNum.setVisible(false);

						//10の位の場合は０表示する

						if (cNum == _num10)
						{
							_num10.setNum(0);
							_num10.setVisible(true);
						}
					}
					else
					{
						int val = int.Parse(str.Substring(index, 1));
						//切り分けした数
						cNum.setNum(val);
						cNum.setVisible(true);
					}
				}

				// The decimal point shows for every value below 100.
				_dot.Visible = true;
			}
			else
			{
				// Any value of 100 or more is drawn as 1, 0, 0 on frame 4 with no decimal point.
				_num1.setNum(0);
				_num10.setNum(0);
				_num100.setNum(1);
				_dot.Visible = false;

				mc.GotoAndStop(4);
			}
		}


		override public void
		finalize()
		{
			// Only the three digit views are finalized; the dot and sign clips are just
			// dereferenced.
			_num1.finalize();
			_num1 = null;

			_num10.finalize();
			_num10 = null;

			_num100.finalize();
			_num100 = null;

			_dot = null;
			_minus = null;
			_plus = null;

			base.finalize();
		}
    }

    //3桁数字表示（＋－つき）
    internal class NumDigit3PlusMinus : NumDigit3
    {
        /// <summary>
        /// Sign marks looked up by instance name.
        /// </summary>
        private Movie _plus = null;
        private Movie _minus = null;

        public NumDigit3PlusMinus(Movie mc) : base(mc)
        {
            _plus = this.mc.SearchMovieInstance("plus", true);
            _minus = this.mc.SearchMovieInstance("minus", true);
        }

		/**
		 * 数値を変更する。
		 * 
		 * @param nNum 数値。マイナス値の場合はマイナス記号と絶対値を表示します。
		 */
        public override void setNum(int nNum)
        {
            // Shows plus for zero and above and minus below zero, then passes the magnitude down;
            // -42 shows the minus mark and 42.
            if (nNum >= 0)
            {
                _plus.Visible = true;
                _minus.Visible = false;
            }
            else
            {
                _plus.Visible = false;
                _minus.Visible = true;
            }

			//正の数にしておく
			nNum = nNum > 0 ? nNum : -nNum;
			base.setNum(nNum);
        }

		/**
		 * 終了処理
		 */
		override public void
		finalize()
		{
			// The sign marks are dereferenced before the digit cleanup in NumDigit3.finalize.
			_minus = null;
			_plus = null;
			
			base.finalize();
		}
   }

	//8桁数字表示
	internal class NumDigit8 : ViewBase
	{
		private DigitNum _num1 = null;
		private DigitNum _num10 = null;
		private DigitNum _num100 = null;

		/// <summary>
		/// Optional dot clips: changeNum shows _dot1 from four digits and _dot2 from seven.
		/// </summary>
		private Movie _dot1 = null;
		private DigitNum _num1000 = null;
		private DigitNum _num10000 = null;
		private DigitNum _num100000 = null;

		private Movie _dot2 = null;
		private DigitNum _num1000000 = null;
		private DigitNum _num10000000 = null;


		/// <summary>
		/// Optional edge digits and dots mirror the main ones when the layout provides them.
		/// </summary>
		private DigitNum _numEdge1 = null;
		private DigitNum _numEdge10 = null;
		private DigitNum _numEdge100 = null;

		private Movie _dotEdge1 = null;
		private DigitNum _numEdge1000 = null;
		private DigitNum _numEdge10000 = null;
		private DigitNum _numEdge100000 = null;

		private Movie _dotEdge2 = null;
		private DigitNum _numEdge1000000 = null;
		private DigitNum _numEdge10000000 = null;

		/// <summary>
		/// The value last drawn, which during numPlus can be an intermediate value.
		/// </summary>
		private int _currentNum = 0;

		private int _plusNum;
		private bool _isPlus = false;

		private int _currentPlusNum = 0;

		/// <summary>
		/// Animation state. targetNumber is where numPlus is heading, startNumber is where the
		/// current run began, step counts the frames run up to STEP_COUNT, and isHandlerActive
		/// records whether Converge is registered.
		/// </summary>
		private int targetNumber;
		private int startNumber;
		private int step;
		private bool isHandlerActive;
		private const int STEP_COUNT = 10;

		//---------------------

		public
		NumDigit8(Movie mc) : base(mc)
		{
			_num1 = new DigitNum(this.mc.SearchMovieInstance("num1", true));
			_num10 = new DigitNum(this.mc.SearchMovieInstance("num10", true));
			_num100 = new DigitNum(this.mc.SearchMovieInstance("num100", true));

			if (this.mc.SearchMovieInstance("dot1", true) != null)
			{
				_dot1 = this.mc.SearchMovieInstance("dot1", true);
			}
			_num1000 = new DigitNum(this.mc.SearchMovieInstance("num1000", true));
			_num10000 = new DigitNum(this.mc.SearchMovieInstance("num10000", true));
			_num100000 = new DigitNum(this.mc.SearchMovieInstance("num100000", true));

			if (this.mc.SearchMovieInstance("dot2", true) != null)
			{
				_dot2 = this.mc.SearchMovieInstance("dot2", true);
			}
			_num1000000 = new DigitNum(this.mc.SearchMovieInstance("num1000000", true));
			_num10000000 = new DigitNum(this.mc.SearchMovieInstance("num10000000", true));

			if (this.mc.SearchMovieInstance("numEdge1", true) != null)
			{
				_numEdge1 = new DigitNum(this.mc.SearchMovieInstance("numEdge1", true));
			}
			if (this.mc.SearchMovieInstance("numEdge10", true) != null)
			{
				_numEdge10 = new DigitNum(this.mc.SearchMovieInstance("numEdge10", true));
			}
			if (this.mc.SearchMovieInstance("numEdge100", true) != null)
			{
				_numEdge100 = new DigitNum(this.mc.SearchMovieInstance("numEdge100", true));
			}

			if (this.mc.SearchMovieInstance("dotEdge1", true) != null)
			{
				_dotEdge1 = this.mc.SearchMovieInstance("dotEdge1", true);
			}
			if (this.mc.SearchMovieInstance("numEdge1000", true) != null)
			{
				_numEdge1000 = new DigitNum(this.mc.SearchMovieInstance("numEdge1000", true));
			}
			if (this.mc.SearchMovieInstance("numEdge10000", true) != null)
			{
				_numEdge10000 = new DigitNum(this.mc.SearchMovieInstance("numEdge10000", true));
			}
			if (this.mc.SearchMovieInstance("numEdge100000", true) != null)
			{
				_numEdge100000 = new DigitNum(this.mc.SearchMovieInstance("numEdge100000", true));
			}

			if (this.mc.SearchMovieInstance("dotEdge2", true) != null)
			{
				_dotEdge2 = this.mc.SearchMovieInstance("dotEdge2", true);
			}
			if (this.mc.SearchMovieInstance("numEdge1000000", true) != null)
			{
				_numEdge1000000 = new DigitNum(this.mc.SearchMovieInstance("numEdge1000000", true));
			}
			if (this.mc.SearchMovieInstance("numEdge10000000", true) != null)
			{
				_numEdge10000000 = new DigitNum(this.mc.SearchMovieInstance("numEdge10000000", true));
			}
		}

		virtual public void
		setNum(int nNum)
		{
			// Draws the value at once and makes it the new target, so a following numPlus counts
			// from it.
			targetNumber = nNum;
			changeNum(nNum);
		}

		private void
		changeNum(int nNum)
		{
			// Stores the signed value but draws its magnitude; as in NumDigit3, the digit count
			// picks the frame.
			_currentNum = nNum;
			
			int num = UnityEngine.Mathf.Abs(nNum);
			string str = num.ToString();
			int figure = str.Length;

			//modeをfigureにする
			mc.GotoAndStop(figure);

			ListEx<DigitNum> cList = new ListEx<DigitNum>() { _num1, _num10, _num100, _num1000, _num10000, _num100000, _num1000000, _num10000000 };
			ListEx<DigitNum> cEdgeList = new ListEx<DigitNum>() { _numEdge1, _numEdge10, _numEdge100, _numEdge1000, _numEdge10000, _numEdge100000, _numEdge1000000, _numEdge10000000 };
			DigitNum cNum;
			DigitNum cEdgeNum;

			//8回くりかえし
			for (int i=0; i<8; i++)
			{
				cNum = cList[i];
				cEdgeNum = cEdgeList[i];

				// Slot i reads the character i places from the right; slots beyond the value's
				// length are hidden.
				int index = figure-i-1;

				if (index < 0)
				{
					cNum.setVisible(false);

					if (cEdgeNum != null)
					{
						cEdgeNum.setVisible(false);
					}
				}
				else
				{
					int val = int.Parse(str.Substring(index, 1));
					//切り分けした数
					cNum.setNum(val);
					cNum.setVisible(true);

					if (cEdgeNum != null)
					{
						cEdgeNum.setNum(val);
						cEdgeNum.setVisible(true);
					}
				}
			}

			//dot

			if (_dot1 != null && _dot2 != null)
			{
				//7桁以上
				if (figure>=7)
				{
					// 1234567 has seven digits, so both dots show; 12345 shows only _dot1, and 999
					// shows none.
					_dot1.Visible = true;
					_dot2.Visible = true;
				}
				//4～6
				else if (figure<7 && figure>=4)
				{
					_dot1.Visible = true;
					_dot2.Visible = false;
				}
				//1～3
				else
				{
					_dot1.Visible = false;
					_dot2.Visible = false;
				}
			}

			if (_dotEdge1 != null)
			{
				// The edge dots copy the visibility of the main dots.
				_dotEdge1.Visible = _dot1.Visible;
			}

			if (_dotEdge2 != null)
			{
				_dotEdge2.Visible = _dot2.Visible;
			}
		}

		public void
		numPlus(int plusNum)
		{
			// Each call restarts from the value currently drawn and moves the target by plusNum. A
			// run from 100 to 200 that is drawn at 150 when another 50 arrives continues from 150
			// toward 250.
			startNumber = _currentNum;

			targetNumber += plusNum;
			step = 0;

			// Only one Converge handler is registered at a time, and a call that lands on the
			// drawn value registers none.
			if (targetNumber!=_currentNum && !isHandlerActive)
			{
				mc.AddEH(LwfEvent.ENTER_FRAME, Converge);
				isHandlerActive = true;
			}
		}

		private void
		Converge()
		{
			step++;

			if (step < STEP_COUNT)
			{
				// Interpolates linearly with integer division: from 100 to 200, frames 1 to 9 draw
				// 110 to 190, and frame 10 draws 200 and unregisters.
				int currentNum = startNumber + (targetNumber - startNumber)*step / STEP_COUNT;
				changeNum(currentNum);
			}
			else
			{
				changeNum(targetNumber);
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				isHandlerActive = false;
			}
		}

		override public void
		finalize()
		{
			// The handler is cleared first so that Converge cannot redraw digits while they are
			// being finalized.
			mc.ClearEH(LwfEvent.ENTER_FRAME);

			_num10000000.finalize();
			_num1000000.finalize();
			_num100000.finalize();
			_num10000.finalize();
			_num1000.finalize();
			_num100.finalize();
			_num10.finalize();
			_num1.finalize();

			_num10000000 = null;
			_num1000000 = null;
			_num100000 = null;
			_num10000 = null;
			_num1000 = null;
			_num100 = null;
			_num10 = null;
			_num1 = null;

			if (_dot1 != null)
			{
				_dot1 = null;
			}
			if (_dot2 != null)
			{
				_dot2 = null;
			}

			// Optional edge digits and dots are released only when they were found.
			if (_numEdge10000000 != null)
			{
				_numEdge10000000.finalize();
				_numEdge10000000 = null;
			}
			if (_numEdge1000000 != null)
			{
				_numEdge1000000.finalize();
				_numEdge1000000 = null;
			}
			if (_numEdge100000 != null)
			{
				_numEdge100000.finalize();
				_numEdge100000 = null;
			}
			if (_numEdge10000 != null)
			{
				_numEdge10000.finalize();
				_numEdge10000 = null;
			}
			if (_numEdge1000 != null)
			{
				_numEdge1000.finalize();
				_numEdge1000 = null;
			}
			if (_numEdge100 != null)
			{
				_numEdge100.finalize();
				_numEdge100 = null;
			}
			if (_numEdge10 != null)
			{
				_numEdge10.finalize();
				_numEdge10 = null;
			}
			if (_numEdge1 != null)
			{
				_numEdge1.finalize();
				_numEdge1 = null;
			}
			if (_dotEdge1 != null)
			{
				_dotEdge1 = null;
			}
			if (_dotEdge2 != null)
			{
				_dotEdge2 = null;
			}

			base.finalize();
		}
	}

    //8桁数字表示（＋－つき）
    internal class NumDigit8PlusMinus : NumDigit8
    {
		/// <summary>
		/// Sign marks looked up by instance name.
		/// </summary>
		private Movie _plusMC;
		private Movie _minus;

        public NumDigit8PlusMinus(Movie mc) : base(mc)
        {
			_plusMC = this.mc.SearchMovieInstance("plus", true);
			_minus = this.mc.SearchMovieInstance("minus", true);
        }

		/**
		 * 数値を変更する。
		 * 
		 * @param nNum 数値。マイナス値の場合はマイナス記号と絶対値を表示します。
		 */
        public override void setNum(int nNum)
        {
            // Handles the sign as NumDigit3PlusMinus does and passes the magnitude down, so
            // targetNumber and later numPlus steps start from the magnitude.
            if (nNum >= 0)
            {
                _plusMC.Visible = true;
                _minus.Visible = false;
            }
            else
            {
                _plusMC.Visible = false;
                _minus.Visible = true;
            }

			//正の数にしておく
			nNum = nNum > 0 ? nNum : -nNum;
			base.setNum(nNum);
        }

		/**
		 * 終了処理
		 */
		override public void
		finalize()
		{
			// The sign marks are dereferenced before the digit and handler cleanup in
			// NumDigit8.finalize.
			_minus = null;
			_plusMC = null;

			base.finalize();
		}
    }
}
