/*
 * Represents one rank plate. init writes the union and leader names into text fields and attaches
 * the image "flag_m." + flagName under the "targetIcon" child. finalize detaches it by its "flag"
 * name before the base cleanup.
 */
using UnityEngine;
using TweenLWF;



namespace Jalsato.Service.Susanoo.Ui{
    internal class RankPlateUnionLeagueDecision : ViewBase
    {
        
        /**
         * コンポーネント
         */
        private LWF.Movie _targetIcon;


        /**
         * 定数
         */ 
        

        private string TXT_leaderName = "txtLeaderName";
        private string TXT_unionName = "txtUnionName";

        public RankPlateUnionLeagueDecision(LWF.Movie mc) : base(mc)
        {
            // Looked up once here; init and finalize both use it.
            _targetIcon = this.mc.SearchMovieInstance("targetIcon");
        }

        public void init(string unionName, string leaderName, string flagName)
        {
            setTxt(this.TXT_unionName, unionName);
            setTxt(this.TXT_leaderName, leaderName);

            
            _attachLWF(this._targetIcon, "flag_m." + flagName, "flag", null, false);


            
        }


        public override void finalize()
        {
            
            this._targetIcon.DetachLWFObject("flag");
            this._targetIcon = null;

            base.finalize();
        }
    }
}
