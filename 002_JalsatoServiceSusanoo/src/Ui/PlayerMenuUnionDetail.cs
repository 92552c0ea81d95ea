/*
 * Pop-up action menu for one player row. It shows the player's name and creates only the buttons
 * that the viewer's member type allows. Each button press becomes one of four event names, which
 * listeners such as UnionDetail receive. init stores _playerMemberType, and finalize queries
 * _isAvailableButton again with that value, so it releases the same buttons init created.
 */
using System;
using LWF;

namespace Jalsato.Service.Susanoo.Ui {
    class PlayerMenuUnionDetail : ViewBase
  {
    private LWF.Movie _scrollMaskSet;
    private ListEx<SubButton> _btnArr;
    private LWF.Movie _bg;
    private int _playerMemberType;

    /// <summary>
    /// Each event name is suffixed with the class name, e.g. "visit_PlayerMenuUnionDetail".
    /// </summary>
    public static string VISIT = "visit_" + typeof(PlayerMenuUnionDetail).Name;
    public static string APPOINT = "appoint_" +typeof(PlayerMenuUnionDetail).Name;
    public static string DEMOTION = "demotion_" +typeof(PlayerMenuUnionDetail).Name;
    public static string EXCLUDE = "exclude_" +typeof(PlayerMenuUnionDetail).Name;
    /// <summary>
    /// These indices also serve as slots in _btnArr; BtnKindCount bounds the loops in init and
    /// finalize.
    /// </summary>
    public class BtnType
    {
      public const int Visit = 0;
      public const int Appoint = 1;
      public const int Demotion = 2;
      public const int Exclude = 3;
      public const int BtnKindCount = 4;
    }

    public PlayerMenuUnionDetail(LWF.Movie mc) : base(mc)
    {
      _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet", true);
      _btnArr = new ListEx<SubButton>();
      _bg = _scrollMaskSet.SearchMovieInstance("bg", true);
    }

    public void init(string playerName, int playerMemberType)
    {
      _bg.SetText("txtName", playerName);
      _playerMemberType = playerMemberType;
      for (int i = 0; i < BtnType.BtnKindCount; i++)
      {
        // Slots for unavailable buttons are left unset in _btnArr.
        if (!_isAvailableButton(i))
        {
          continue;
        }
        _btnArr[i] = new SubButton(_scrollMaskSet.SearchMovieInstance(_getInstanceName(i), true));
        _btnArr[i].AddEH(SubButton.PRESS, _getBtnPressedFunction(i));
        _btnArr[i].init();
      }
      this.mc.GotoAndPlay("show");
      _scrollMaskSet.GotoAndPlay("show");
    }
    
    private System.Action _getBtnPressedFunction(int unionDetailBtnType)
    {
      switch (unionDetailBtnType)
      {
        case BtnType.Appoint:
          return () => { DispatchE(PlayerMenuUnionDetail.APPOINT); };
        case BtnType.Visit:
          return () => { DispatchE(PlayerMenuUnionDetail.VISIT); };
        case BtnType.Demotion:
          return () => { DispatchE(PlayerMenuUnionDetail.DEMOTION); };
        case BtnType.Exclude:
          return () => { DispatchE(PlayerMenuUnionDetail.EXCLUDE); };
        // An unknown index gets a handler that does nothing.
        default:
          return ()=>{return;};
      }
    }

    private string _getInstanceName(int unionDetailBtnType)
    {
      switch (unionDetailBtnType)
      {
        case BtnType.Appoint:
          return "btnAppoint";
        case BtnType.Visit:
          return "btnVisit";
        case BtnType.Demotion:
          return "btnDemotion";
        case BtnType.Exclude:
          return "btnExclude";
        default:
          return "btnAppoin";
      }
    }

    private bool _isAvailableButton(int unionDetailBtnType)
    {
      // MEMBER gets only Visit, ELDER gets Visit and Exclude, and every other type, the leader
      // included, gets all four buttons.
      switch (_playerMemberType)
      {
        case MyUnion.PlayerInfo.MEMBER_TYPE_MEMBER:
          return (unionDetailBtnType == BtnType.Visit);
        case MyUnion.PlayerInfo.MEMBER_TYPE_ELDER:
          return (unionDetailBtnType == BtnType.Visit || unionDetailBtnType == BtnType.Exclude);
        default:
          return true;
      }
    }

    public override void finalize()
    {
      _bg = null;

      // This relies on _playerMemberType still holding init's value: only created buttons are
      // finalized, while every slot is cleared.
      for (int i = 0; i < BtnType.BtnKindCount; i++)
      {
        if (_isAvailableButton(i))
        {
          _btnArr[i].finalize();
        }
        _btnArr[i] = null;
      }

      this._scrollMaskSet.Stop();
      this._scrollMaskSet = null;

      base.finalize();
    }
  }
}
