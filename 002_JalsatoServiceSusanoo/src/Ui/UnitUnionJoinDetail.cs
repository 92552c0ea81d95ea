/*
 * Represents one member row. init fills the name, rank, trophy, league icon and member-type icon
 * from a PlayerInfo and keeps that PlayerInfo for later lookups. The row also reports its button's
 * rectangle in its parent's coordinates through getBtnSize, and can attach or remove a "flash"
 * movie. init must run before getPlayerInfo, getName or getBtnSize, since it sets _playerInfo,
 * _btnMc and the button size they read.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui{
    public class UnitUnionJoinDetail : ViewBase
    {
        
        /**
         * コンポーネント
         */
        private NumDigit8 _numRank;
        private NumDigit8 _numTrophy;
        private LWF.Movie _targetLeague;
        private LWF.Movie _icon;
        private DifferenceViewUnionJoinDetail _difference;
        private LWF.Movie _btnMc;
        private LWF.Button _btn;
        private string LINKAGE_FLASH = "_unionJoinDetail__down__unit_flash";

        private float _btnWidth;
        private float _btnHeight;

        private MyUnion.PlayerInfo _playerInfo;

        public UnitUnionJoinDetail(LWF.Movie mc) :base(mc)
        {
            _numRank = new NumDigit8(this.mc.SearchMovieInstance("numRank")); 
            _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy"));
           _difference = new DifferenceViewUnionJoinDetail(this.mc.SearchMovieInstance("difference"));
            // The difference view is built here but starts hidden.
            _difference.mc.Visible = false;
            _targetLeague = this.mc.SearchMovieInstance("targetLeague");
            _icon = this.mc.SearchMovieInstance("icon");
        }


        public void init(MyUnion.PlayerInfo playerInfo, float btnHeight)
        {
            _attachLWF(_targetLeague, "iconLeague_m." + playerInfo.leagueName, "icon", null, false);

            _btnMc = mc.SearchMovieInstance("btnMc");
            // The button movie and its button are looked up in init rather than the constructor,
            // so getBtnSize depends on init having run.
            _btn = ButtonSearcher.search(_btnMc, "scroll_pane_btn");
            setTxt("txtPlayerName", playerInfo.name);
            _playerInfo = playerInfo;
            _numRank.setNum(playerInfo.rank);
            _numTrophy.setNum(playerInfo.trophy);
            _icon.GotoAndStop(_getIconName(playerInfo.memberType));
            _btnHeight = btnHeight;
            // The width is fixed at 790, while the height comes from the caller.
            _btnWidth = 790.0f;
        }

        public MyUnion.PlayerInfo getPlayerInfo()
        {
            return _playerInfo;
        }

        public string getName()
        {
            return _playerInfo.name;
        }

        public void showFlash()
        {
            // Attaches under the name "flash", the same name hideFlash looks up.
            this.mc.AttachMovie(LINKAGE_FLASH, "flash");

        }

        public void hideFlash()
        {
            // Detaches only when a "flash" child exists, so it can be called when no flash is
            // attached.
            if (this.mc["flash"] != null)
            {
                this.mc.DetachMovie("flash");
            }
        }

        /// <summary>
        /// Returns a frame label for _icon: 0 gives "default", 1 gives "elder", and every other
        /// value, such as 2 or -1, gives "leader".
        /// </summary>
        private string _getIconName(int memberType)
        {
            switch (memberType)
            {
                case 0:

                    return "default";
                case 1:

                    return "elder";
                    
                default:
                    return "leader";
            }
        }

        public SizeData getBtnSize()
        {
            // Offsets the button movie by the row's own position, so the box is in the row's
            // parent space. Example: mc.x 10, _btnMc.x 5 and width 790 give left 15 and right 805.
            // Top and bottom use the y values and _btnHeight in the same way.
            var left = this.mc.x + _btnMc.x;
            var right = this.mc.x + _btnMc.x + _btnWidth;
            var top = this.mc.y + _btnMc.y;
            var bottom = this.mc.y + _btnMc.y + _btnHeight;
            SizeData data = new SizeData(left, right, top, bottom);
            return data;
        }

        public override void finalize()
        {
            this._numRank.finalize();
            this._numRank = null;
            this._numTrophy.finalize();
            this._numTrophy = null;
            
            this._targetLeague = null;
            this._icon = null;

            this._difference.finalize();
            this._difference = null;

            this._btnMc = null;
            this._btn = null;

            
            base.finalize();
        }

        

    }
}
