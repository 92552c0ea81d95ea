/*
 * Builds the navi speech bubble by attaching one of two inner movies under the bubble's movie: a
 * plain rank line, or the top-three variant with a bonus. The league flag and rank choose the
 * variant. The inner view is created in the AttachMovie callback and kept in a field, so finalize
 * can finalize and detach whichever one was attached.
 */
using UnityEngine;
using TweenLWF;



namespace Jalsato.Service.Susanoo.Ui{
    /**
     * ナビ・吹き出し
     */
    internal class HukidasiUnionLeagueDecision : ViewBase
    {

        /**
         * コンポーネント
         */
        private LWF.Movie _innerNormal;
        private HukidasiInnerTop3UnionLeagueDecision _innerTop3;


        /**
         * 定数
         */ 
        private string LINKAGE_NORMAL = "_unionLeagueDecision__naviView__hukidasi_hukidasiInnerNormal";
        private string LINKAGE_TOP3 = "_unionLeagueDecision__naviView__hukidasi_hukidasiInnerTop3";


        public HukidasiUnionLeagueDecision(LWF.Movie mc) : base(mc)
        {
        }

        public void init(bool isHighestLeague, int rankNum, string bonusRuneName = null, string bonusResourceType = null, int bonusResourceNum = 0)
        {
            var self = this;

            // Top-three content appears only in the highest league with a rankNum of 3 or less.
            // Rank 2 there gets "top3"; rank 2 in another league, or rank 4 anywhere, gets
            // "normal".
            if (rankNum > 3 || isHighestLeague == false) {
                this.mc.AttachMovie(this.LINKAGE_NORMAL, "normal", -1, false, null, (m) => {
                    self._innerNormal = m;
                    self._innerNormal.SetText("txtRank", rankNum + "位だったみたいですね。");
                });
            } else {
                this.mc.AttachMovie(this.LINKAGE_TOP3, "top3", -1, false, null, (m) => {
                    self._innerTop3 = new HukidasiInnerTop3UnionLeagueDecision(m);
                    self._innerTop3.init(rankNum);

                    // A non-null rune name wins. Otherwise the resource type and count are passed
                    // on as given, including their defaults of null and 0.
                    if (bonusRuneName != null)
                    {
                        self._innerTop3.setBonusRune(bonusRuneName);
                    }
                    else
                    {
                        self._innerTop3.setBonusResource(bonusResourceType, bonusResourceNum);
                    }
                });
            }   
            
        }

        public override void finalize()
        {
            if (this._innerNormal != null)
            {
                this.mc.DetachMovie("normal");
                this._innerNormal = null;
            }

            if (this._innerTop3 != null)
            {
                // The inner view's own finalize runs before its movie is detached and the field
                // cleared.
                this._innerTop3.finalize();
                this.mc.DetachMovie("top3");
                this._innerTop3 = null;
            }
            
            base.finalize();
        }

        
    }

}
