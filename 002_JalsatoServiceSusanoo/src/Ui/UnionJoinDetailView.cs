/*
 * Defines the event names the union detail view dispatches, along with three views: a rank change
 * marker, the union header and the player action menu. The header fills its texts from a union
 * info record and hides the minimum-trophy figure when none is set. The menu builds only the
 * buttons allowed for a member type, each dispatching its own event. Its finalize uses the same
 * rule to decide which buttons to release.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    using UnityEngine;

    internal class UnionJoinDetailEvent
    {
		public const string PUSH_JOIN = "JOIN_IN_UNION" ;
		public const string PUSH_PLAYER_VISIT  = "PLAYER_VISIT" ;
		public const string PUSH_PLAYER_APPOINT  = "PLAYER_APPOINT" ;
		public const string PUSH_PLAYER_DEMOTION  = "PLAYER_DEMOTION" ;
		public const string PUSH_PLAYER_EXCLUDE  = "PLAYER_EXCLUDE" ;
		/// <summary>
		/// Same string as PlayerMenuUnionJoinDetail.VISIT, so both names refer to one event.
		/// </summary>
		public const string PUSH_PLAYER_VISIT_NEW  = "visit_PlayerMenuUnionJoinDetail" ;
    }

	internal class DifferenceViewUnionJoinDetail : ViewBase
	{
		private LWF.Movie _newMc;

		private string TXT_equal = "txtEqual";
        private string TXT_down = "txtDown";
        private string TXT_up = "txtUp";

		public DifferenceViewUnionJoinDetail(LWF.Movie mc) : base(mc)
		{
			_newMc = this.mc.SearchMovieInstance("newMc");
		}

		/// <summary>
		/// Exactly one of the three texts is filled: dNum 3 shows "▲3" in txtUp, 0 shows "=", and
		/// -2 is negated to show "▼2" in txtDown. When isNew is true, the new marker is shown and
		/// all three texts are blanked.
		/// </summary>
		public void setDifference(int dNum, bool isNew=false)
        {
			_newMc.Visible = isNew;
            if (!isNew)
            {
                if (dNum > 0)
                {
					setTxt ( TXT_equal, "" );
                    setTxt(TXT_down, "");
                    setTxt(TXT_up, "▲" + dNum);
                }
                else if (dNum == 0)
                {
					setTxt ( TXT_equal, "=" );
                    setTxt(TXT_down, "");
                    setTxt(TXT_up, "");
                }
                else
                {
                    int tmpNum = -dNum;
					setTxt ( TXT_equal, "" );
                    setTxt(TXT_down, "▼" + tmpNum);
                    setTxt(TXT_up, "");
                }
            }
            else
            {
                setTxt(TXT_equal, "");
                setTxt(TXT_down, "");
                setTxt(TXT_up, "");
            }
        }

        public override void finalize()
        {
			_newMc = null;
        }
	}

    internal class HeaderUnionUnionJoinDetail : ViewBase
    {
        private LWF.Movie _targetFlag;
        private LWF.Movie _trophyMin;

        private NumDigit8 _numUnionTrophy;
        private NumDigit8 _numUnionMinTrophy;

        public HeaderUnionUnionJoinDetail(LWF.Movie mc) : base(mc)
        {
            _numUnionTrophy = new NumDigit8(this.mc.SearchMovieInstance("numUnionTrophy"));
            _numUnionMinTrophy = new NumDigit8(this.mc.SearchMovieInstance("numUnionMinTrophy"));
            _targetFlag = this.mc.SearchMovieInstance("targetFlag");
            _trophyMin = mc.SearchMovieInstance("imgsTrophyMin");

        }

        /// <summary>
        /// Attaches the flag icon named "flag_l." plus the union's flagName into targetFlag, after
        /// the texts are set.
        /// </summary>
        public void init(MyUnion.UnionInfo unionInfo)
        {
            _setUnionInfo ( unionInfo ) ;
            _attachLWF(_targetFlag, "flag_l." + unionInfo.flagName, "icon", null, false);
        }

        /// <summary>
        /// Leaves the header in the same state as a union with no minimum trophy, with blank texts
        /// and a trophy count of 0.
        /// </summary>
        public void initDefaultStatus()
        {
            setTxt("txtUnionId", "");
            setTxt("txtUnionName", "");
            setTxt("txtUnionExplanation", "");
            setTxt("txtUnionStyle", "");
            setTxt("txtUnionTalk", "");
            setTxt("txtUnionJoin", "");
            _numUnionTrophy.setNum(0);
            _trophyMin.Visible = false;
            _numUnionMinTrophy.setVisible(false);
            setTxt("txtJoinMin", "指定なし");

            _setFixTxt();
        }

        private void _setUnionInfo(MyUnion.UnionInfo unionInfo)
        {
            setTxt("txtUnionId", "" + unionInfo.id);
            setTxt("txtUnionName", unionInfo.name);
            setTxt("txtUnionExplanation", unionInfo.explanation);
            setTxt("txtUnionStyle", unionInfo.style);
            setTxt("txtUnionTalk", unionInfo.talk);
            setTxt("txtUnionJoin", unionInfo.join);
            _numUnionTrophy.setNum(unionInfo.trophy);

            // A trophyMin of 0 means no minimum, so the icon and number are hidden and the "指定なし"
            // text is shown; otherwise the number is shown and that text is blanked.
            if (unionInfo.trophyMin == 0)
            {
                _trophyMin.Visible = false;
                _numUnionMinTrophy.setVisible(false);
                setTxt("txtJoinMin", "指定なし");
            }
            else
            {
                _trophyMin.Visible = true;
                _numUnionMinTrophy.setVisible(true);
                _numUnionMinTrophy.setNum(unionInfo.trophyMin);
                setTxt("txtJoinMin", "");
            }

            _setFixTxt();
        }
        /// <summary>
        /// Fixed label texts, written again on every fill.
        /// </summary>
        private void _setFixTxt()
        {
            setTxt("fixTxtJoin", "参加条件：");
            setTxt("fixTxtTalk", "会話：");
            setTxt("fixTxtStyle", "スタイル：");
            setTxt("fixTxtRanking", "ランキングポイント：");
        }

        public override void finalize()
        {
            _targetFlag.Stop () ;
			_trophyMin = null ;
			_targetFlag = null;
            _numUnionTrophy.finalize();
            _numUnionTrophy = null;
            _numUnionMinTrophy.finalize();
            _numUnionMinTrophy = null;

            base.finalize();
        }
    }

    internal class PlayerMenuUnionJoinDetail : ViewBase
    {

        public static string VISIT = "visit_PlayerMenuUnionJoinDetail" ;
        public static string APPOINT = "appoint_PlayerMenuUnionJoinDetail" ;
        public static string DEMOTION = "demotion_PlayerMenuUnionJoinDetail" ;
        public static string EXCLUDE = "exclude_PlayerMenuUnionJoinDetail" ;

        /// <summary>
        /// Button indices; the loops in init and finalize run from 0 to BtnKindCount - 1.
        /// </summary>
        public class BtnType
        {
            public const int Visit = 0;
            public const int Appoint = 1;
            public const int Demotion = 2;
            public const int Exclude = 3;
            public const int BtnKindCount = 4;
        }

        private LWF.Movie _scrollMaskSet;
        private ListEx<SubButton> _btnArr;
        private LWF.Movie _bg;
        private int _playerMemberType;

        public PlayerMenuUnionJoinDetail(LWF.Movie mc) : base(mc)
        {
            _scrollMaskSet = this.mc.SearchMovieInstance("scrollMaskSet");
            _btnArr = new ListEx<SubButton>();
            _bg = _scrollMaskSet.SearchMovieInstance("bg");
        }

        /// <summary>
        /// Creates a SubButton for each index the member type allows, wires it to its dispatch and
        /// initializes it, then plays "show" on both movies. The member type is stored before the
        /// loop because _isAvailableButton reads it.
        /// </summary>
        public void init(string playerName, int playerMemberType)
        {
            _bg.SetText("txtName", playerName);
            _playerMemberType = playerMemberType;
            for (int i = 0; i < BtnType.BtnKindCount; i++)
            {
                if(!_isAvailableButton(i))
                {
                    continue;
                }

                _btnArr[i] = new SubButton(_scrollMaskSet.SearchMovieInstance(_getInstanceName(i)));
                _btnArr[i].AddEH(SubButton.PRESS, _getBtnPressedFunction(i) ) ;
                _btnArr[i].init();
            }
            mc.GotoAndPlay("show");
            _scrollMaskSet.GotoAndPlay("show");
        }

        private System.Action _getBtnPressedFunction(int btnType)
        {
            switch (btnType)
            {
                case BtnType.Appoint:
                    return () => DispatchE(PlayerMenuUnionJoinDetail.APPOINT);
                case BtnType.Visit:
                    return () => DispatchE(PlayerMenuUnionJoinDetail.VISIT);
                case BtnType.Demotion:
                    return () => DispatchE(PlayerMenuUnionJoinDetail.DEMOTION);
                case BtnType.Exclude:
                    return () => DispatchE(PlayerMenuUnionJoinDetail.EXCLUDE);
                default:
                    return () => {};
            }
        }

        private string _getInstanceName(int btnType)
        {
            switch (btnType)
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

        /// <summary>
        /// Member type 0 allows Visit only, 1 allows Visit and Exclude, and any other value allows
        /// all four buttons.
        /// </summary>
        private bool _isAvailableButton(int btnType)
        {
            switch(_playerMemberType)
            {
                case 0:
                    return btnType == BtnType.Visit;
                case 1:
                    return btnType == BtnType.Visit || btnType == BtnType.Exclude;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Finalizes only the buttons init created, using the same availability check, so
        /// _playerMemberType must not change between init and finalize.
        /// </summary>
        public override void finalize()
        {
            _bg = null;
            for (int _i = 0; _i < BtnType.BtnKindCount; _i++)
            {
                if(_isAvailableButton(_i))
                {
                    _btnArr[_i].finalize();
                }
                _btnArr[_i] = null;
            }
            _scrollMaskSet.Stop();
            _scrollMaskSet = null;
            base.finalize();
        }
    }
}
