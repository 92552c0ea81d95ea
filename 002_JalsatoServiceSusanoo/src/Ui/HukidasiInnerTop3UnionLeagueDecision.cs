/*
 * Fills the top-three speech-bubble content: a rank message plus a bonus, shown either as a rune
 * image or as a resource icon with a count. Each bonus setter attaches a linked movie through
 * AttachMovie and stores the result only inside its callback, so _rune and _numBonus stay null
 * until that callback has run. finalize tears down only what was stored, then defers to the base
 * class.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui{
    internal class HukidasiInnerTop3UnionLeagueDecision : ViewBase
    {
        /**
         * コンポーネント
         */
        private LWF.Movie _rune;
        private NumPrice _numBonus;

        private string TXT_rank = "txtRank";

        private string LINKAGE_RUNE = "_unionLeagueDecision__naviView__hukidasi_rune";
        private string LINKAGE_NUM_BONUS = "_unionLeagueDecision__naviView__hukidasi_numBonus";

        public HukidasiInnerTop3UnionLeagueDecision(LWF.Movie mc) : base(mc)
        {
        }

        public void init(int rankNum)
        {
            // The rank number is placed inside a fixed Japanese sentence, so a rankNum of 2 yields
            // a line that states the union is rank 2.
            string str = "私たちのユニオンが " + rankNum + " 位です！";

            setTxt(this.TXT_rank, str);
        }

        public void setBonusRune(string runeName)
        {
            var self = this;
            this.mc.AttachMovie(this.LINKAGE_RUNE, "rune", -1, false, null, (m) =>
            {
                self._rune = m;
                var target = self._rune.SearchMovieInstance("target");
                // Loads the image "rune_s." + runeName under the attached movie's "target" child
                // and registers it as "rune_s", the name finalize later looks up to detach it.
                self._attachLWF(target, "rune_s." + runeName, "rune_s", null, false);
            });
        }

        public void setBonusResource(string type, int num)
        {
            var self = this;
            this.mc.AttachMovie(this.LINKAGE_NUM_BONUS, "numBonus", -1, false, null, (m) =>
            {
                self._numBonus = new NumPrice(m);
                self._numBonus.setIcon(type);
                self._numBonus.setNum(num);

            });
        }

        public override void finalize()
        {
            if (this._numBonus != null)
            {
                this._numBonus.finalize();
                this.mc.DetachMovie("numBonus");
                this._numBonus = null;
            }

            if (this._rune != null)
            {
                var target = this._rune.SearchMovieInstance("target");
                // Both the "target" child and the "rune_s" attachment are checked before
                // detaching.
                if (target != null && target.SearchAttachedLWF("rune_s") != null)
                {
                    target.DetachLWFObject("rune_s");
                    target = null;
                }
                this._rune = null;
            }
            
            base.finalize();
        }
    }
}
