/*
 * One player row in the union list. It shows the league icon, name, rank, trophies and a
 * member-type icon, and keeps the PlayerInfo for menu events. It reports its button rectangle so
 * UnionDetail can hit-test touches, and it adds or removes a "flash" highlight movie. init must
 * run before getBtnSize, getName or getPlayerInfo, because it sets _btnMc, _btn and _playerInfo.
 */
using LWF;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
    class UnitUnionDetail : ViewBase
  {
    private NumDigit8 _numRank;
    private NumDigit8 _numTrophy;

    private LWF.Movie _targetLeague;
    private LWF.Movie _icon;

    private DifferenceViewUnionDetail _difference;

    private LWF.Movie _btnMc;
    private LWF.Button _btn;
    private MyUnion.PlayerInfo _playerInfo;

    private string LINKAGE_FLASH = "_unionDetail__down__unit_flash";

    public UnitUnionDetail(LWF.Movie mc) : base(mc)
    {
      _numRank = new NumDigit8(this.mc.SearchMovieInstance("numRank", true));
      _numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy", true));

      _difference = new DifferenceViewUnionDetail(this.mc.SearchMovieInstance("difference", true));
      // The difference indicator starts hidden, and nothing in this class shows it.
      this._difference.mc.Visible = false;

      _targetLeague = this.mc.SearchMovieInstance("targetLeague", true);

      _icon = this.mc.SearchMovieInstance("icon", true);
    }

    public void init(MyUnion.PlayerInfo playerInfo) {
      this._attachLWF(_targetLeague, "iconLeague_m." + playerInfo.leagueName, "icon");
	    
      _btnMc = mc.SearchMovieInstance("btnMc", true);
      
      _btn = ButtonSearcher.search(_btnMc, "scroll_pane_btn");
	    
      setTxt("txtPlayerName", playerInfo.name);
      _playerInfo = playerInfo;
      
      _numRank.setNum(playerInfo.rank);
      _numTrophy.setNum(playerInfo.trophy);
      
      _icon.GotoAndStop(_getIconName(playerInfo.memberType));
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
      this.mc.AttachMovie(LINKAGE_FLASH, "flash", -1, false, null, null, null);
    }

    public void hideFlash()
    {
      // Skips detaching when no flash is attached, so hideFlash can be called without a prior
      // showFlash.
      if (this.mc["flash"] != null)
      {
        this.mc.DetachMovie("flash");
      }
    }

    private string _getIconName(int memberType)
    {
      switch (memberType)
      {
        case MyUnion.PlayerInfo.MEMBER_TYPE_MEMBER:
          return "default";
        case MyUnion.PlayerInfo.MEMBER_TYPE_ELDER:
          return "elder";
        // Any type other than member or elder shows the leader icon.
        default:
          return "leader";
      }
    }

    /// <summary>
    /// The rectangle is in the list's coordinates: the row offset plus the button offset, sized by
    /// the button scaled by btnMc's scale. A row at y 152 with btnMc y 4, height 60 and scale 1
    /// spans y 156 to 216.
    /// </summary>
    public SizeData getBtnSize()
    {
      float minX = mc.x + _btnMc.x;
      float maxX = mc.x + _btnMc.x + _btn.width * _btnMc.scaleX;
      float minY = mc.y + _btnMc.y;
      float maxY = mc.y + _btnMc.y + _btn.height * _btnMc.scaleY;
      var sizeData = new SizeData(minX, maxX, minY, maxY);
      return sizeData;
    }


    public override void finalize()
    {
      _numRank.finalize();
      _numRank = null;

      _numTrophy.finalize();
      _numTrophy = null;

      _targetLeague = null;

      _icon = null;

      _difference.finalize();
      _difference = null;

      _btnMc = null;

      _btn = null;

      base.finalize();
    }
  }
}
