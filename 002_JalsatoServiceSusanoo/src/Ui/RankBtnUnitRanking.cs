/*
 * Shows a row of five page-jump buttons starting at ranks 1, 51, 101, 151 and 201, plus a button
 * for the player's own rank. init decides which buttons are visible and enabled from the total
 * number of ranked entries and the current page offset. getBtnArr gives callers the buttons so
 * they can attach handlers, and setEnable lets them toggle all six at once. The order is always 1
 * to 5 and then self.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class RankBtnUnitRanking : ViewBase
    {
        private BtnShowRankRanking _btn1;
        private BtnShowRankRanking _btn2;
        private BtnShowRankRanking _btn3;
        private BtnShowRankRanking _btn4;
        private BtnShowRankRanking _btn5;
        private BtnShowRankRanking _btnSelf;

        public RankBtnUnitRanking(LWF.Movie mc) : base(mc)
        {
            _btn1 = new BtnShowRankRanking(this.mc.SearchMovieInstance("btn1", true));
            _btn2 = new BtnShowRankRanking(this.mc.SearchMovieInstance("btn2", true));
            _btn3 = new BtnShowRankRanking(this.mc.SearchMovieInstance("btn3", true));
            _btn4 = new BtnShowRankRanking(this.mc.SearchMovieInstance("btn4", true));
            _btn5 = new BtnShowRankRanking(this.mc.SearchMovieInstance("btn5", true));
            _btnSelf = new BtnShowRankRanking(this.mc.SearchMovieInstance("btnSelf", true));
        }

        /// <summary>
        /// The height is a fixed 75, whatever the buttons' state.
        /// </summary>
        public int getHeight()
        {
            return 75;
        }

        /// <summary>
        /// The five range buttons are given start ranks 50 apart, and the self button gets 0 with
        /// the flag true. numNowRank is compared with the value one below each start rank, so the
        /// button for the page already shown is disabled.
        /// </summary>
        public void init(int numAllRank, int numNowRank, bool isSelfEnable)
        {
            _btn1.init(1, false);
            _btn2.init(51, false);
            _btn3.init(101, false);
            _btn4.init(151, false);
            _btn5.init(201, false);
            _btnSelf.init(0, true);

            if(numNowRank == 0)
            {
                _btn1.setEnable(false);
            }

            // Each later button is shown only when numAllRank exceeds its offset. For example,
            // numAllRank = 120 and numNowRank = 100 leave btn2 visible and enabled, btn3 visible
            // but disabled, and btn4 and btn5 hidden and disabled. btn1 is never hidden.
            if(numAllRank > 50)
            {
                _btn2.setVisible(true);
                if(numNowRank == 50)
                {
                    _btn2.setEnable(false);
                }
            }
            else
            {
                _btn2.setEnable(false);
                _btn2.setVisible(false);
            }

            if(numAllRank > 100)
            {
                _btn3.setVisible(true);
                if(numNowRank == 100)
                {
                    _btn3.setEnable(false);
                }
            }
            else
            {
                _btn3.setEnable(false);
                _btn3.setVisible(false);
            }

            if(numAllRank > 150)
            {
                _btn4.setVisible(true);
                if (numNowRank == 150)
                {
                    _btn4.setEnable(false);
                }
            }
            else
            {
                _btn4.setEnable(false);
                _btn4.setVisible(false);
            }

            if(numAllRank > 200)
            {
                _btn5.setVisible(true);
                if (numNowRank == 200)
                {
                    _btn5.setEnable(false);
                }
            }
            else
            {
                _btn5.setEnable(false);
                _btn5.setVisible(false);
            }

            // The self button is hidden and disabled when isSelfEnable is false. When it is true,
            // it is shown but its enabled state is left as it is.
            _btnSelf.setVisible(isSelfEnable);
            if (!isSelfEnable) { _btnSelf.setEnable(false); }
        }

        /// <summary>
        /// Returns a new list on every call, in the same order as setEnable's parameters.
        /// </summary>
        public ListEx<BtnShowRankRanking> getBtnArr()
        {
            return new ListEx<BtnShowRankRanking> { _btn1, _btn2, _btn3, _btn4, _btn5, _btnSelf };
        }

        public void setEnable(bool boo1, bool boo2, bool boo3, bool boo4, bool boo5, bool booSelf)
        {
            _btn1.setEnable(boo1);
            _btn2.setEnable(boo2);
            _btn3.setEnable(boo3);
            _btn4.setEnable(boo4);
            _btn5.setEnable(boo5);
            _btnSelf.setEnable(booSelf);
        }


        /// <summary>
        /// All six buttons are finalized first and their references cleared after.
        /// </summary>
        public override void finalize()
        {
            _btn1.finalize();
            _btn2.finalize();
            _btn3.finalize();
            _btn4.finalize();
            _btn5.finalize();
            _btnSelf.finalize();

            _btn1 = null;
            _btn2 = null;
            _btn3 = null;
            _btn4 = null;
            _btn5 = null;
            _btnSelf = null;
            base.finalize();
        }
    }
}
