/*
 * Displays one row of the player ranking list from a RankData: rank, change indicator, names,
 * flag, attack, defense and trophy counts, and a self highlight. The constructor looks up the
 * child clips, and numRank and bg are optional, so rows without them work. init may be called
 * again on a reused row, because it detaches the previous flag first. Getters return values copied
 * from the data at init time. getBtnSize and showFlash/hideFlash serve the owning list for
 * hit-testing and highlighting the row.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    class RankUnitRanking : ViewBase
    {
        private LWF.Movie _btnMc;
        private LWF.Button _btn;

        private NumDigit8 _numTrophy;
        private NumDigit3 _numDefense;
        private NumDigit3 _numAttack;

        private LWF.Movie _targetFlag;
        private DifferenceViewRanking _difference;

        private NumDigit8 _numRank;

        private string TXT_unionName = "txtUnionName";
        private string TXT_playerName = "txtPlayerName";

        /// <summary>
        /// These are copies of fields of data made in init. Except for getUnionName, the getters
        /// read these copies and not data.
        /// </summary>
        private ulong _unionId;
        private ulong _playerId;
        private int _rank;
        private string _name;
        private bool _isSelf;
        private string _unitName;

        private LWF.Movie _bg;
        private LWF.Movie _selfMc;

        public RankData data;

        private string LINKAGE_FLASH = "_ranking__unit__common_flash";
        private string LINKAGE_FLASH_O = "_ranking__unit__common_flashOther";

        public RankUnitRanking(LWF.Movie mc) : base(mc)
        {
            _btnMc = this.mc.SearchMovieInstance("btnMc", true);
            _btn = ButtonSearcher.search(_btnMc, "btn");

            _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy", true));
            _numDefense = new NumDigit3(this.mc.SearchMovieInstance("numDefense", true));
            _numAttack = new NumDigit3(this.mc.SearchMovieInstance("numAttack", true));
            _targetFlag = this.mc.SearchMovieInstance("targetFlag", true);
            _difference = new DifferenceViewRanking(this.mc.SearchMovieInstance("difference", true));
            // numRank and bg exist only in some row layouts. Every later use checks them for null.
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

        /// <summary>
        /// A null unitName leaves any earlier _unitName unchanged, so it stays null until a
        /// non-null value is passed.
        /// </summary>
        public void init(RankData data, string unitName = null)
        {
            this.data = data;
            if (unitName != null)
            {
                _unitName = unitName;
            }
            if (_numRank != null)
            {
                _numRank.setNum(data.RankNum);
            }
            _difference.setDifference(data.DifferenceNum, data.IsNewRankIn);
            this.setTxt(TXT_playerName, data.PlayerName);
            this.setTxt(TXT_unionName, data.UnionName);
            // Detaching the old flag first lets the row be filled again with a different player.
            // When FlagName is null, the row is left with no flag.
            if (_targetFlag["flag"] != null)
            {
                _targetFlag.DetachLWFObject("flag");
            }
            if (data.FlagName != null)
            {
                this._attachLWF(_targetFlag, "flag_s." + data.FlagName, "flag");
            }
            _numAttack.setNum(data.AttackNum);
            _numDefense.setNum(data.DefenseNum);
            _numTrophy.setNum(data.TrophyNum);

            _unionId = data.UnionId;
            _playerId = data.PlayerId;
            _rank = data.RankNum;
            _name = data.PlayerName;
            _isSelf = data.IsSelf;

            _selfMc.Visible = data.IsSelf;
        }

        public ulong getUnionId()
        {
            return _unionId;
        }

        public ulong getPlayerId()
        {
            return _playerId;
        }

        public int getRank()
        {
            return _rank;
        }

        public string getName()
        {
            return _name;
        }

        /// <summary>
        /// Unlike the other getters, this one reads through data, so it needs init to have run.
        /// </summary>
        public string getUnionName()
        {
            return data.UnionName;
        }

        public bool IsSelf()
        {
            return _isSelf;
        }

        public string getUnitName()
        {
            return _unitName;
        }

        /// <summary>
        /// Adds the row's position to the button clip's offset, and adds the button's size scaled
        /// by the clip. For example, mc.x = 10, _btnMc.x = 20, width = 100 and scaleX = 0.5 give
        /// left 30 and right 80.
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
        /// Ranks above 3 get the "Other" flash and ranks 3 or lower get the common one. The child
        /// is named "flash" so hideFlash and finalize can find it.
        /// </summary>
        public void showFlash()
        {
            if (_rank > 3)
            {
                this.mc.AttachMovie(LINKAGE_FLASH_O, "flash",-1, false);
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
        /// The flag and any flash are detached by name, and each is checked first because either
        /// may be absent. bg is stopped only when this layout has one.
        /// </summary>
        public override void finalize()
        {
            _btn = null;
            _btnMc = null;

            _numTrophy.finalize();
            _numTrophy = null;
            _numDefense.finalize();
            _numDefense = null;
            _numAttack.finalize();
            _numAttack = null;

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
