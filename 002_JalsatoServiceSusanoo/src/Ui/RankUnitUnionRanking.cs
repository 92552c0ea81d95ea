/*
 * Displays one row of the union ranking list from a RankUnionData: rank, change indicator, leader
 * and union names, flag, member counts, trophies, a promotion or relegation background and a self
 * highlight. The constructor resolves the child clips and takes an optional unit name. numRank and
 * bg are optional, depending on the layout. init may refill a reused row, because it replaces the
 * flag. Rows for dismissed unions keep their names but hide counts and flag. The owning list uses
 * getBtnSize and the flash methods for hit-testing and highlighting.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class RankUnitUnionRanking : ViewBase
    {
        private LWF.Movie _btnMc;
        private LWF.Button _btn;

        private NumDigit8 _numTrophy;
        private NumDigit3 _numMax;
        private NumDigit3 _numNow;

        private LWF.Movie _targetFlag;
        private DifferenceViewRanking _difference;

        private NumDigit8 _numRank;

        private LWF.Movie _bg;

        private string TXT_unionName = "txtUnionName";
        private string TXT_leaderName = "txtLeaderName";

        /// <summary>
        /// These are copies of the union id, rank and union name made in init, and the getters read
        /// them.
        /// </summary>
        private ulong _unionId;
        private int _rank;
        private string _name;
        private string _unitName;
        private LWF.Movie _selfMc;

        public RankUnionData data;

        private string LINKAGE_FLASH = "_ranking__unit__common_flash";
        private string LINKAGE_FLASH_O = "_ranking__unit__common_flashOther";

        /// <summary>
        /// unitName is fixed here rather than in init. When it is null, getUnitName returns null.
        /// </summary>
        public RankUnitUnionRanking(LWF.Movie mc, string unitName = null) : base(mc)
        {
            _btnMc = this.mc.SearchMovieInstance("btnMc", true);
            _btn = ButtonSearcher.search(_btnMc, "btn");

            _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy", true));
            _numMax = new NumDigit3(this.mc.SearchMovieInstance("numMax", true));
            _numNow = new NumDigit3(this.mc.SearchMovieInstance("numNow", true));
            _targetFlag = this.mc.SearchMovieInstance("targetFlag", true);
            _difference = new DifferenceViewRanking(this.mc.SearchMovieInstance("difference", true));
            if(unitName != null)
            {
                _unitName = unitName;
            }
            // numRank and bg are kept only when the layout has them, and later code checks them
            // for null.
            if (this.mc.SearchMovieInstance("numRank",true) != null)
            {
                _numRank = new NumDigit8(this.mc.SearchMovieInstance("numRank", true));
            }
            if (this.mc.SearchMovieInstance("bg",true) != null)
            {
                _bg = this.mc.SearchMovieInstance("bg", true);
            }

            _selfMc = this.mc.SearchMovieInstance("selfMc", true);
        }

        public void init(RankUnionData data )
        {
            this.data = data;
            if (_numRank != null)
            {
                _numRank.setNum(data.RankNum); 
            }
            _difference.setDifference(data.DifferenceNum, data.IsNewRankIn);
            this.setTxt(TXT_leaderName, data.LeaderName);
            this.setTxt(TXT_unionName, data.UnionName);
            // The old flag is removed before attaching "flag_m." plus FlagName. A null FlagName
            // leaves no flag.
            if (_targetFlag["flag"] != null)
            {
                _targetFlag.DetachLWFObject("flag");
            }
            if (data.FlagName != null)
            {
                this._attachLWF(_targetFlag, "flag_m." + data.FlagName, "flag");
            }
            _numMax.setNum(data.MaxMemberNum);
            _numNow.setNum(data.NowMemberNum);
            _numTrophy.setNum(data.TrophyNum);

            _unionId = data.UnionId;
            _rank = data.RankNum;
            _name = data.UnionName;

            // isDismiss is true when the union is not dismissed. It shows the member counts,
            // trophies and flag in that case and hides them for a dismissed union.
            bool isDismiss = !data.IsDismissed;
            _numMax.setVisible(isDismiss);
            _numNow.setVisible(isDismiss);
            _numTrophy.setVisible(isDismiss);
            _targetFlag.Visible = isDismiss;
            // The background is set only when the layout has a bg clip.
            if (this._bg != null)
            {
                setBg(data.IsUpLine, data.IsDownLine);
            }

            _selfMc.Visible = data.IsSelf;
        }

        /// <summary>
        /// IsUpLine wins over IsDownLine. (true, true) plays "up", (false, true) plays "down", and
        /// (false, false) plays "normal". This public method uses _bg without a null check, so it
        /// must be called only on rows whose layout has a bg; init makes that check itself.
        /// </summary>
        public void setBg(bool isUpLine, bool isDownLine)
        {
            if (isUpLine)
            {
                this._bg.GotoAndStop("up");
            }
            else if (isDownLine)
            {
                this._bg.GotoAndStop("down");
            }
            else
            {
                this._bg.GotoAndStop("normal");
            }
        }

        public ulong getUnionId()
        {
            return _unionId;
        }

        public int getRank()
        {
            return _rank;
        }

        public string getName()
        {
            return _name;
        }

        public string getUnitName()
        {
            return _unitName;
        }

        /// <summary>
        /// The bounds are in the parent's coordinates: the row's position plus the button clip's
        /// offset, plus the button size scaled by the clip. For example, mc.y = 0, _btnMc.y = 40,
        /// height = 60 and scaleY = 1 give top 40 and bottom 100.
        /// </summary>
        public SizeData getBtnSize()
        {
            float leftX = (mc.x + _btnMc.x);
            float rightX = (mc.x + _btnMc.x + (_btn.width * _btnMc.scaleX));
            float topY = (mc.y + _btnMc.y);
            float bottomY = (mc.y + _btnMc.y + (_btn.height * _btnMc.scaleY));
            SizeData newSize = new SizeData(leftX, rightX, topY, bottomY);
            return newSize;
        }

        /// <summary>
        /// Ranks 1 to 3, or any rank of 3 or below, use the common flash. Higher ranks use the
        /// "Other" variant, attached under the child name "flash".
        /// </summary>
        public void showFlash()
        {
            if (_rank > 3)
            {
                this.mc.AttachMovie(LINKAGE_FLASH_O, "flash", -1, false); 
            }
            else
            {
                this.mc.AttachMovie(LINKAGE_FLASH, "flash", -1, false); 
            }
        }

        public void hideFlash()
        {
            if (this.mc["flash"] != null)
            {
                this.mc.DetachMovie("flash");
            }
        }


        /// <summary>
        /// The flag and flash children are detached only when present. The data reference is
        /// dropped, and bg is stopped when this layout has one.
        /// </summary>
        public override void finalize()
        {
            _btn = null;
            _btnMc = null;

            _numTrophy.finalize();
            _numTrophy = null;
            _numMax.finalize();
            _numMax = null;
            _numNow.finalize();
            _numNow = null;

            if (_targetFlag["flag"] != null)
            {
                _targetFlag.DetachLWFObject("flag");
            }
            _difference.finalize(); _difference = null;
            if (_numRank != null)
            {
                _numRank.finalize(); _numRank = null;
            }
            if (this.mc["flash"] != null)
            {
                this.mc.DetachMovie("flash");
            }

            this.data = null;

            if (this._bg != null)
            {
                this._bg.Stop(); this._bg = null;
            }
            _selfMc = null;
            
            base.finalize();
        }

    }
}
