/*
 * Drives one league button on a ranking screen. init labels and enables it, and getBtnSize reports
 * its tap rectangle in the parent's coordinates so outside code can hit-test it. press, release
 * and setEnable move its timeline between the "def", "press", "release" and "disable" labels, and
 * the getters return the stored rank and self flag after a tap.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    internal class BtnShowRankRanking : ViewBase
    {
        private LWF.Movie _btnMc;
        private LWF.Button _btn;
        private LWF.Movie _inner;

        private int _rank;
        private bool _isSelf;
        private bool _isEnable = false;

        public BtnShowRankRanking(LWF.Movie mc)
            : base(mc)
        {
            _btnMc = this.mc.SearchMovieInstance("btnMc", true);
            _btn = ButtonSearcher.search(_btnMc, "btn");
            _inner = this.mc.SearchMovieInstance("inner", true);
        }

        public void init(int rank, bool isSelf = false)
        {
            // Each call resets the timeline to "def", so a button left disabled looks enabled
            // again, which matches _isEnable being set to true below.
            mc.GotoAndStop("def");
            // A self button skips the label update and keeps the text already in the movie.
            if (isSelf == false)
            {
                int leagueNum = 1;
                // Only ranks 1, 51, 101, 151 and 201 map to league numbers 1 to 5. Any other rank
                // keeps 1, so rank 60 is labelled league 1.
                switch(rank)
                {
                    case 1:
                        leagueNum = 1;
                        break;
                    case 51:
                        leagueNum = 2;
                        break;
                    case 101:
                        leagueNum = 3;
                        break;
                    case 151:
                        leagueNum = 4;
                        break;
                    case 201:
                        leagueNum = 5;
                        break;
                        
                }
                _inner.SetText("txtRank", MasterText.GetText(11000034) + " "+leagueNum);
            }
            _rank = rank;
            _isSelf = isSelf;
            _isEnable = true;
        }

        public int getRank()
        {
            return _rank;
        }

        public bool getIsSelf()
        {
            return _isSelf;
        }

        /**
         * タップエリアをサイズを取得
         */
        public SizeData getBtnSize()
        {
            // The bounds add the button clip's offset to this view's position, and only the
            // button's size is scaled by the clip's scale. For example, mc.x 10, _btnMc.x 20,
            // width 100 and scaleX 0.5 give xMin 30 and xMax 80.
            var xMin = mc.x + _btnMc.x;
            var xMax = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;

            var yMin = mc.y + _btnMc.y;
            var yMax = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;

            SizeData sizeData = new SizeData(xMin, xMax, yMin, yMax);
            return sizeData;
        }

        public void press()
        {
            mc.GotoAndPlay("press");
        }

        public void release()
        {
            mc.GotoAndPlay("release");
        }

        public void setEnable(bool boo)
        {
            _isEnable = boo;
            if(_isEnable == true){
                mc.GotoAndStop("def");
            }else{
                mc.GotoAndStop("disable");
            }
        }

        public bool getIsEnable()
        {
            return (_isEnable);
        }

        override public void finalize()
        {
            _inner = null;
            _btnMc = null;
            _btn = null;
            base.finalize();
        }
    }
}
