/*
 * Read-only bundle of one union's rank and its bonus. The values are set once in the constructor
 * and exposed through getter-only properties. UnionLeagueDecision.showNavi passes them unchanged
 * down to the speech bubble. There, a non-null BonusRuneName selects the rune display; otherwise
 * BonusResourceType and BonusResourceNum are shown.
 */
using UnityEngine;



namespace Jalsato.Service.Susanoo.Ui {
    /**
     * ユニオンリーグ報酬データコレクション
     */ 
    public class UnionLeagueBonusData {

        private int rankNum;
        private string bonusRuneName;
        private string bonusResourceType;
        private int bonusResourceNum;

        public int RankNum {
            get { return rankNum; }
        }

        public string BonusRuneName {
            get { return bonusRuneName; }
        }

        public string BonusResourceType {
            get { return bonusResourceType;}
        }

        public int BonusResourceNum {
            get { return bonusResourceNum; }
        }

        
        /**
         * @param rankNum ユニオンランク
         * @param bonusRuneName ボーナスルーン画像名
         * @param bonusResourceType ボーナス報酬種別
         * @param bonusResourceNum ボーナス報酬数量
         */
        public UnionLeagueBonusData(
            int rankNum, 
            string bonusRuneName, 
            string bonusResourceType, 
            int bonusResourceNum
            ) {

            this.rankNum = rankNum;
            this.bonusRuneName = bonusRuneName;
            this.bonusResourceType = bonusResourceType;
            this.bonusResourceNum = bonusResourceNum;
        } 
    }
}
