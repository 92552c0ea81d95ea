/*
 * Shows a league result screen: the league name and icon, and up to three rank plates for the top
 * unions. After a Delay(60) tween it dispatches SHOW_NAVI, so the owner can call showNavi.
 * showNavi attaches the navi movie and forwards the bonus data. When the navi dispatches CLOSE,
 * this view tears the navi down and dispatches NAVI_CLOSED. _isTween is shared between the tween
 * callback and finalize, so a finalized view no longer raises SHOW_NAVI.
 */
using UnityEngine;
using TweenLWF;

using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Ui{
    public class UnionLeagueDecision : ViewBase
    {

        /// <summary>
        /// Input for one plate. init hands the three strings to RankPlateUnionLeagueDecision.init
        /// in the order union, leader, flag.
        /// </summary>
        public struct UnionDecisionData
        {
            public string leaderName;
            public string unionName;
            public string flagName;

            public UnionDecisionData(string lName, string uName, string fName)
            {
                leaderName = lName;
                unionName = uName;
                flagName = fName;
            }
        }

        /**
         * コンポーネント
         */
        private RankPlateUnionLeagueDecision _plate1;
        private RankPlateUnionLeagueDecision _plate2;
        private RankPlateUnionLeagueDecision _plate3;
        private ListEx<RankPlateUnionLeagueDecision> _plateArr;
        private LWF.Movie _targetLeague;
        private NaviViewUnionLeagueDecision _naviView;
        private TweenLWF.Tween _delayTween;
        private bool _isTween;

        /*
         * 定数 
         */
        private string TXT_leagueName = "txtLeagueName";
        private string LINKAGE_NAVI = "_unionLeagueDecision_naviView";
        

        public UnionLeagueDecision(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            _plate1 = new RankPlateUnionLeagueDecision(this.mc.SearchMovieInstance("plate1"));
            _plate2 = new RankPlateUnionLeagueDecision(this.mc.SearchMovieInstance("plate2"));
            _plate3 = new RankPlateUnionLeagueDecision(this.mc.SearchMovieInstance("plate3"));
            // Index i of this list pairs with entry i of init's data, and with case i of
            // setRankInvisible.
            _plateArr = new ListEx<RankPlateUnionLeagueDecision> { _plate1, _plate2, _plate3 };


            _targetLeague = this.mc.SearchMovieInstance("targetLeague");

            // Moves the root to the fixed offset returned by getMcPoint.
            setX(getMcPoint().x);
            setY(getMcPoint().y);
        }

        public LWF.Point getMcPoint()
        {
            return new LWF.Point(-415.0f, -256.0f);
        }

        public void init(string leagueName, string leagueIconName, ListEx<UnionDecisionData> top3UnionDataArr)
        {
            setTxt(this.TXT_leagueName, leagueName);

            _attachLWF(_targetLeague, "iconUnionLeague_l." + leagueIconName, "icon", null, false);

            // Always walks three slots, and any slot past the list's end hides its plate. With two
            // entries, Length - 1 is 1, so i = 2 hides plate3. An empty list hides all three, and
            // entries beyond the third are ignored.
            for (int i = 0; i < 3; i++)
            {
                if (i > top3UnionDataArr.Length - 1)
                {
                    setRankInvisible(i);
                    continue;
                }
                UnionDecisionData data = top3UnionDataArr[i];

                RankPlateUnionLeagueDecision plate = _plateArr[i];
                plate.init(data.unionName, data.leaderName, data.flagName);
            }


            var self = this;

            _isTween = true;
            _delayTween = TweenLWF.LWFTween.AddTween(this.mc).Delay(60).OnComplete(_ =>
            {
                // finalize sets _isTween to false, so a delay that ends after teardown dispatches
                // nothing. The flag is also cleared here, so this callback dispatches only while
                // it is still set.
                if (!self._isTween) return;
                self._isTween = false;
                self.DispatchE(UnionLeagueDecisionEvent.SHOW_NAVI);

            }).Start();

        }

        /// <summary>
        /// Positions outside 0 to 2 match no case and change nothing.
        /// </summary>
        private void setRankInvisible(int position)
        {
            switch (position)
            {
                case 0:
                    _plate1.setVisible(false);
                    break;
                case 1:
                    _plate2.setVisible(false);
                    break;
                case 2:
                    _plate3.setVisible(false);
                    break;
                
            }

        }


        /**
         * ナビを出す
         */
        public void showNavi(bool isHighestLeague, UnionLeagueBonusData bonusData)
        {
            var self = this;
            // _naviView is set only once this callback runs, so _hideNavi does nothing before
            // then.
            this.mc.AttachMovie(LINKAGE_NAVI, "navi", -1, false, null, (LWF.Movie m) =>
            {
                self._naviView = new NaviViewUnionLeagueDecision(m);
                self._naviView.AddEH(NaviViewUnionLeagueDecision.CLOSE, () =>
                {
                    self._hideNavi();
                    self.DispatchE(UnionLeagueDecisionEvent.NAVI_CLOSED);
                });

                self._naviView.init(isHighestLeague, bonusData.RankNum, bonusData.BonusRuneName, bonusData.BonusResourceType, bonusData.BonusResourceNum);

            });
        }

        /**
         * ナビを閉じる 
         */
        private void _hideNavi()
        {
            if (this._naviView != null)
            {
                // The CLOSE handler is removed first, so none remains on the navi while it is
                // finalized and detached.
                this._naviView.ClearEH(NaviViewUnionLeagueDecision.CLOSE);

                this._naviView.finalize();
                this.mc.DetachMovie("navi");
                this._naviView = null;
            }
        }

        public override void finalize()
        {
            // Detaches the league icon that init attached under the name "icon". The plates and
            // any open navi are finalized after it.
            this._targetLeague.DetachLWFObject("icon");
            this._targetLeague = null;
            this._plate1.finalize();
            this._plate1 = null;
            this._plate2.finalize();
            this._plate2 = null;
            this._plate3.finalize();
            this._plate3 = null;
            this._plateArr = null;
            this._isTween = false;
            this._hideNavi();
            
            base.finalize();
        }




    }

    
}
