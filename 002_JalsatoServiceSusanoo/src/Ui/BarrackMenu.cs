/*
 * Drives the barrack dialog: three scroll lists built over the same LWF movie (reserved, in
 * production, selectable soldiers) plus counters for current and maximum units. init gives each
 * list its data and guide text, and update refreshes the lists and counters with fresh values. The
 * getPress methods turn how long a list button has been held into a step size for the caller.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// 兵舎画面のダイアログ
    /// </summary>
    internal class BarrackMenu : ViewBase
    {
        BarrackMenuReverseScroll _scrollReserve;
        BarrackMenuMakeScroll _scrollMake;
        BarrackMenuSelectScroll _scrollSelect;
        NumDigit3 _numNow;
        NumDigit3 _numMax;

        private float _width;
        private float _height;
        private bool _isTablet;

        object _data;
		
		/// <summary>
		/// Press-and-hold repeat timings in frames; being static and writable, a change applies to
		/// every instance.
		/// </summary>
		public static int ButtonRepeatIntervalFrame = 3; 
		public static int ButtonStartRepeatingFrame = 15;
		
		public BarrackMenu(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _width = width;
            _height = height;
            _isTablet = isTablet;

            _scrollMake = new BarrackMenuMakeScroll(this.mc, _width, _height, _isTablet);
            _scrollSelect = new BarrackMenuSelectScroll(this.mc, _width, _height, _isTablet);
            _scrollReserve = new BarrackMenuReverseScroll(this.mc, _width, _height, _isTablet);

            _numNow = new NumDigit3(this.mc.SearchMovieInstance("numNow"));
            _numMax = new NumDigit3(this.mc.SearchMovieInstance("numMax"));
        }

        /// <summary>
        /// Only the lists' data, totals and guide texts are set here; the current soldier's
        /// remaining and total time and isProducingStuck reach the scrolls only through update.
        /// </summary>
        public void init(ListEx<BarrackSoldierMakeData> reservingDataArr, int numCrystalsToProduceAllReservedNow,
            ListEx<BarrackSoldierMakeData> makingDataArr, int totalTimeToProduceAllSoldiers, int numCrystalsToProduceAllNow, float timeRemainsToProduceCurrentSoldier, int totalTimeToProduceCurrentSoldier,
            ListEx<BarrackSoldierData> soldiersListDataArr, int numUnitUsed, int unitCapacity, bool isProducingStuck)
        {
            _numNow.setNum(numUnitUsed);
            _numMax.setNum(unitCapacity);

            _scrollMake.initialize(makingDataArr, totalTimeToProduceAllSoldiers, numCrystalsToProduceAllNow, "マテリアで兵士を錬成します。");
            _scrollSelect.initialize(soldiersListDataArr);
            _scrollReserve.initialize(reservingDataArr, numCrystalsToProduceAllReservedNow, "マテリアが不足している場合クリスタルを使って兵士を錬成出来ます");
        }

        public void update(ListEx<BarrackSoldierMakeData> reservingDataArr, int numCrystalsToProduceAllReservedNow,
        ListEx<BarrackSoldierMakeData> makingDataArr, int totalTimeToProduceAllSoldiers, int numCrystalsToProduceAllNow, float timeRemainsToProduceCurrentSoldier, int totalTimeToProduceCurrentSoldier,
        ListEx<BarrackSoldierData> soldiersListDataArr, int numUnitUsed, int unitCapacity, bool isProducingStuck)
        {
            // A null scroll is skipped, while the two counters below are set without a check.
            if (_scrollReserve != null)
            {
                _scrollReserve.update(reservingDataArr, numCrystalsToProduceAllReservedNow, isProducingStuck);
            }

            if (_scrollMake != null)
            {
                _scrollMake.update(makingDataArr, totalTimeToProduceAllSoldiers, numCrystalsToProduceAllNow, timeRemainsToProduceCurrentSoldier, totalTimeToProduceCurrentSoldier);
            }
            
            if (_scrollSelect != null)
            {
                _scrollSelect.update(soldiersListDataArr);
            }
            
            _numNow.setNum(numUnitUsed);
            _numMax.setNum(unitCapacity);
        }

        /// <summary>
        /// Each getPress method reads its scroll's held-frame count and maps it through
        /// _getPressCount; unlike update, they call the scroll without a null check.
        /// </summary>
        public int getPressSelectZoneCount()
        {
            return _getPressCount(_scrollSelect.getPressingFrameCount());
        }

        public int getPressMakeZoneCount()
        {
            return _getPressCount(_scrollMake.getPressingFrameCount());
        }

        public int getPressReservedZoneCount()
        {
            return _getPressCount(_scrollReserve.getPressingFrameCount());
        }

        /// <summary>
        /// 押しっぱなしの経過フレーム数から、ボタンで足す量を計算します
        /// </summary>
        /// <param name="pressingFrameCount">押しっぱなしの経過フレーム数</param>
        /// <returns>足す量</returns>
        private int _getPressCount(int pressingFrameCount)
        {
			// The step grows with hold time: under 70 frames adds 1, 70-109 adds 2, 110-139 adds
			// 3, and 140 or more adds 5; e.g. 100 frames gives 2, and zero or negative counts give
			// 1.
			if(pressingFrameCount<70) return 1;
            if (pressingFrameCount < 110) return 2;
			if(pressingFrameCount<140) return 3;
            return 5;
        }

        /// <summary>
        /// 表示しているMount
        /// </summary>
        public LWF.Point getMcPoint()
        {
            // The point is fixed and does not depend on the width, height or tablet flag passed to
            // the constructor.
            return new LWF.Point(-414, -276);
        }

        public override void finalize()
        {
        }
    }
}
