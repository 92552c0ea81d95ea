/*
 * Shows the two counts that GetShopPlayerItemState returns for an item, side by side, plus a
 * build-time countdown for the item. The constructor binds the three child views from named movie
 * instances. init fills and positions them from an ItemData, placing the second count to the right
 * of nowNum according to how many digits nowNum has. finalize tears the children down before the
 * base.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    class DetailTimeAndBuild : ViewBase
    {
        private const float OFFSET_X = 10;
        private NumDigit8 _maxNum = null;
        private ListEx<float> _xArr = null;
        private NumDigit8 _nowNum = null;
        private RestTimeView _buildTime = null;

        public DetailTimeAndBuild(Movie mc) : base(mc)
        {
            // Extra x offset for _maxNum, indexed by the number of characters in nNowNum; index 3
            // serves three characters and more, because init clamps the index.
            this._xArr = new ListEx<float> { 0, 10.5f, 23f, 35.5f };

            this._maxNum = new NumDigit8(this.mc.SearchMovieInstance("maxNum"));
            this._nowNum = new NumDigit8(this.mc.SearchMovieInstance("nowNum"));

            this._buildTime = new RestTimeView(this.mc.SearchMovieInstance("buildTime"));

        }

        public void init(ItemData itemData)
        {
            int nRealKeepNum;
            int nNowNum;
            AnimalMain.Instance.UserData.GetShopPlayerItemState(itemData.getId(), out nRealKeepNum, out nNowNum);
            this._maxNum.setNum(nRealKeepNum);
            this._nowNum.setNum(nNowNum);
            //xの調整
            var txt = "" + nNowNum;
            int txtLen = txt.Length;
            if (txtLen >= this._xArr.Length)
            {
                txtLen = this._xArr.Length - 1;
            }

            //現在数のXをずらす
            this._nowNum.setX(this._nowNum.getX() + OFFSET_X);

            // Example: nNowNum 42 has length 2, so _maxNum sits 23 + 10 to the right of the
            // already shifted _nowNum; 12345 is clamped to index 3 and uses 35.5.
            this._maxNum.setX(this._nowNum.getX() + this._xArr[txtLen] + OFFSET_X);
            this._buildTime.timeCount(itemData.getTime(), true);
            this._buildTime.setX(this._buildTime.getX() + OFFSET_X);
        }

        public override void finalize()
        {
            this._nowNum.finalize();
            this._nowNum = null;

            this._maxNum.finalize();
            this._maxNum = null;

            this._buildTime.finalize();
            this._buildTime = null;

            base.finalize();
        }
    }
}
