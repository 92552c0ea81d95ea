/*
 * Shows a scrollable player or union ranking inside an LWF movie and turns touches into scrolling,
 * coasting and taps. init or initUnion fixes the mode. showRank or showUnionRank then gives each
 * row a Y, attaches movies for top-three rows and for rows inside the visible window, and ends in
 * _onSetUnit, which sizes the content and arms swiping. A press runs _startSwipe, then a per-frame
 * _checkSwipe, then _endSwipe, which opens a menu, dispatches an event or coasts via
 * _lastMoveSwipe. While the list moves, rows ranked below third are recycled between visible and
 * spare lists.
 */
using System;
using LWF;
namespace Jalsato.Service.Susanoo.Ui {
    /// <summary>
    /// Holds one mode at a time, chosen by _isPlayerLeague. Player rows use RankData and
    /// RankUnitRanking, union rows use RankUnionData and RankUnitUnionRanking, and most methods
    /// branch on that flag to pick the matching lists.
    /// </summary>
    internal class Ranking:ViewBase {
        // ヘッダー
        private HeaderRanking _header;
        private Movie         _scrollMaskSet;
        // ユニット
        private ListEx<RankUnitRanking>      _rankUnitArr;
        /// <summary>
        /// Linkage names are indexed by rank minus one for ranks 1 to 3, and every larger rank uses
        /// the last entry. For rank 7, LINKNUM is 4, so index 3 is taken.
        /// </summary>
        private ListEx<string>               LINKAGE_ARR     = new ListEx<string>
        {
            "_ranking__unit_unit1",
            "_ranking__unit_unit2",
            "_ranking__unit_unit3",
            "_ranking__unit_unitOther"
        };

        private ListEx<RankUnitUnionRanking> _rankUnitUnionArr;
        /// <summary>
        /// Union counterpart of LINKAGE_ARR, with the same rank-to-index rule.
        /// </summary>
        private ListEx<string>               LINKAGE_UNION_ARR = new ListEx<string>
        {
            "_ranking__unit_unitUnion1",
            "_ranking__unit_unitUnion2",
            "_ranking__unit_unitUnion3",
            "_ranking__unit_unitUnionOther"
        };
        // ユニットと背景
        private Movie       _target;
        /// <summary>
        /// Paper-edge effect, fed with the frame-to-frame movement of the target from _checkSwipe
        /// and _lastMoveSwipe.
        /// </summary>
        private PaperEdgeRow	_paperEdge;
        /// <summary>
        /// Current player entries. showRank links each entry to its neighbours through Prev/Next
        /// and assigns its Y, and the recycling and hit tests rely on both.
        /// </summary>
        private ListEx<RankData>               _rankDataArr;
        /// <summary>
        /// Current union entries, linked and positioned by showUnionRank the same way as the player
        /// entries.
        /// </summary>
        private ListEx<RankUnionData>          _rankUnionDataArr;

        // スクロールバー
        private ScrollBarRow _scrollBar;
        // ボタン
        private Button       _btnBase;
        // ライン（将軍以下、城主以上のランク）
        private Movie         _lineUp;
        private String       LINKAGE_LINE_UP   = "_ranking_lineUp";
        private Movie         _lineDown;
        private String       LINKAGE_LINE_DOWN = "_ranking_lineDown";
        // ランクボタンユニット
        private RankBtnUnitRanking _rankBtnUnit;
        private String        LINKAGE_BTN_UNIT = "_ranking_rankBtnUnit";

        /// <summary>
        /// Row whose button the current press landed on. _checkBtnPush sets it, _checkBtnPushing
        /// clears it when the finger leaves, and the player menu and its handlers read it
        /// afterwards.
        /// </summary>
        private RankUnitRanking     _nowRankUnit;
        private BtnShowRankRanking  _nowRankBtnUnit;
        private RankUnitUnionRanking _nowRankUnionUnit;
        /// <summary>
        /// True after init, false after initUnion. It selects which data and unit lists the shared
        /// scroll and tap code works on.
        /// </summary>
        private Boolean   _isPlayerLeague;
        /// <summary>
        /// Becomes true once a union row has a rank number below numUpLine. The up line is only
        /// inserted after such a row, so a list that starts below the line gets no up line.
        /// </summary>
        private Boolean   _hasUpLineUnit;
        /// <summary>
        /// Kept from showUnionRank so that rows recycled during scrolling get the same setBg zones
        /// as rows built at layout time.
        /// </summary>
        private int    _numUpLine;
        private int    _numDownLine;
        
        // データなしエリア
        private String     LINKAGE_NO_USER    = "_ranking_noUser";
        private String     LINKAGE_ATTENTION  = "_ranking_attention";
        private Movie       _noUserMc;
        private Movie       _noAttention;

        /// <summary>
        /// Evaluates to 172. It is the resting _target.y and the upper scroll clamp, and every
        /// on-screen test subtracts it, so a row's test value equals its own Y while the list is
        /// unscrolled.
        /// </summary>
        private float     TARGET_Y = -1 * 58 + 230;  // 初期位置
        private float     SHOW_AREA_H = 392;         // 表示エリアの大きさ
        /// <summary>
        /// Computed in _update as _allBtnH - SHOW_AREA_H - TARGET_Y; -_btnsH is the lowest
        /// _target.y allowed.
        /// </summary>
        private float     _btnsH;                    // TARGET_Yでスクロールできる量
        /// <summary>
        /// Sum of row heights, spacer lines, the rank button row and a 20 bottom margin, rebuilt by
        /// _onSetUnit.
        /// </summary>
        private float     _allBtnH;                  // 全てのボタンの画像サイズのY
        /// <summary>
        /// Touch position at the start of the press; _checkBtnPush tests this point, not the
        /// current one.
        /// </summary>
        private float     _firstX;
        private float     _firstY;
        /// <summary>
        /// Touch Y of the previous drag frame; each frame scrolls by the difference to it.
        /// </summary>
        private float     _beforeY;
        private float     _beforeTargetY;
        /// <summary>
        /// During a drag it holds the target's movement in the last frame. On release it is
        /// replaced by _pY1 - _pY0 and then multiplied by 0.8 each frame in _lastMoveSwipe.
        /// </summary>
        private float     _movePower;               // 急にタップを止めた時に加速して動けるように
        private Boolean   _isPressBtn;              // リストボタン
        private Boolean   _isPressRankBtn;          // ランクボタン
        /// <summary>
        /// Offsets that bring unit-local button bounds into the space of touchX/touchY: the movie's
        /// position plus half the view size, floored. For a width of 869 the half is floor(434.5) =
        /// 434.
        /// </summary>
        private float     _pointPlusX;
        private float     _pointPlusY;
        /// <summary>
        /// True only when the content is taller than the view area. It gates dragging, coasting and
        /// both recycling checks.
        /// </summary>
        private Boolean   _isMustSwipe;
        /// <summary>
        /// Set by a hit in _checkBtnPush. While it is true, _checkSwipe pins the touch Y so the
        /// list does not move under a pressed button.
        /// </summary>
        private Boolean   _anyPressed;
        
        // メニュー
        private float    _width;
        private float    _height;
        private Boolean   _isTablet;
        
        /// <summary>
        /// Passed to the player menu. Together with a ranker outside the player's own union, it
        /// allows the invite option.
        /// </summary>
        private Boolean _hasUnionRole;
        private PlayerMenuRanking  _playerMenu;
        private String LINKAGE_PLAYER_MENU = "_ranking_playerMenu";
        /// <summary>
        /// The player menu always opens at this X; its Y is computed per tap in _onPressBtn.
        /// </summary>
        private int X_PlayerMenu = 580;
        private int Y_PlayerMenu = 194;
        
        // 便利な変数
        private int _maxRank;
        // タップ防止
        private Movie               _btnMc;
        /// <summary>
        /// Full-screen catcher button shown together with the player menu; any press on it closes
        /// the menu.
        /// </summary>
        private Button              _btn;
        private String         LINKAGE_BTN_MC            = "_common__btn_btnMc";
        private int WW = 869;
        private int HH = 567;
        // 1~3位が含まれているかチェック
        private Boolean _isContainTop3;
        // 1~3位のデータ
        private ListEx<RankUnitRanking>          _top3UnitList;
        // 実際に表示されているユニット
        private ListEx<RankUnitRanking>          _visibleUnitList;
        // 表示されていないユニット達（使い回せるように）
        private ListEx<RankUnitRanking>         _restUnitList;
        // 1~3位のデータ
        private ListEx<RankUnitUnionRanking>     _top3UnitUnionList;
        // 実際に表示されているユニット
        private ListEx<RankUnitUnionRanking>     _visibleUnitUnionList;
        // 表示されていないユニット達（使い回せるように）
        private ListEx<RankUnitUnionRanking>    _restUnitUnionList;
        
        /// <summary>
        /// Visibility window in row coordinates, -122 and 396 with TARGET_Y at 172. A row counts as
        /// on screen when its Y plus the scroll offset lies strictly between the two.
        /// </summary>
        private float VISIBLE_MAX;
        private float VISIBLE_MIN;
        /// <summary>
        /// Used in the self-rank jump. The target moves so that the player's row Y plus target.y
        /// becomes 172 + 142 - 77 = 237.
        /// </summary>
        private int X_SELF_PLUS = 142;

        // ------------------ 自己ランク表示機能向け ----------------
        private int selfRankNum;    // 自己プレイヤーが自己ランク表示に使うプレイヤーランキング
        private int selfUnionRankNum; // 自己プレイヤーが属している連盟が自己ランク表示に使う連盟ランキング
        /// <summary>
        /// Set by the owner of this view. In player mode, _addRankBtnUnit disables the self-rank
        /// button when it is 0, and _onPressRankBtn sends it with SHOW_SELF_RANK_RankingEvent.
        /// </summary>
        public int SelfRankNum 
        {
            get { return selfRankNum; }
            set { selfRankNum = value; }
        }
        /// <summary>
        /// Sent instead of SelfRankNum when the self-rank button is pressed in union mode.
        /// </summary>
        public int SelfUnionRankNum
        {
            get { return selfUnionRankNum; }
            set { selfUnionRankNum = value; }
        }
        /// <summary>
        /// Latest requested visibility. The lazily attached movie's callback reads this field, so a
        /// request made before the movie exists is still applied.
        /// </summary>
        private Boolean _isShowNoUser;
        private Boolean _isShowAttention;
        #region コンストラクタ
        // コンストラクタ
        public Ranking(Movie mc, float width, float height, Boolean isTablet):base(mc) {
            // Looks up the header, scroll mask, target, paper edge, scroll bar and base button by
            // instance name. It then stores the view size and tablet flag, places the view at
            // getMcPoint and fixes the visibility window from TARGET_Y.
            _header				= new HeaderRanking(mc);
            _scrollMaskSet			= this.mc.SearchMovieInstance("scrollMaskSet", true);
            // target
            _target					= _scrollMaskSet.SearchMovieInstance("target", true);
             
            // paperEdge
            Movie paperEdgeMc = _scrollMaskSet.SearchMovieInstance("paperEdge", true);
            ListEx<float> edgeList1 = new ListEx<float>{228f, 228f, 228f, 228f};
            ListEx<float> edgeList2 = new ListEx<float>{228f, 228f, 228f, 228f};
            _paperEdge = new PaperEdgeRow(paperEdgeMc, edgeList1, edgeList2, 912f);	

            // ScrollBarRow
            _scrollBar = new ScrollBarRow(this.mc.SearchMovieInstance("scrollBar", true), 382, 10);
      
            // btnBase		
            _btnBase				= ButtonSearcher.search(this.mc, "btnBase");
      
            _width = width;
            _height = height;
            _isTablet = isTablet;
            setX(getMcPoint().x);
            setY(getMcPoint().y);
            VISIBLE_MAX =  50 - TARGET_Y;
            VISIBLE_MIN = 568 - TARGET_Y;
        }
        /// <summary>
        /// Fixed position of the view, applied by the constructor through setX and setY.
        /// </summary>
        public LWF.Point getMcPoint() {
            return new LWF.Point(-434, -258);
        }
 
        // 初期化
        public void init(ListEx<LeagueData> leagueDataArr, int firstLeagueNum, Boolean isSelfRankin, Boolean hasUnionRole) {
            // Switches to player mode, wires the header events, computes the touch offsets and
            // lays out an empty list. The empty showRank never reaches _onSetUnit, so no press
            // handler exists until real data is shown.
            _isPlayerLeague = true;
            _hasUnionRole = hasUnionRole;
            
            // ヘッダー
            _header.AddEH(HeaderRanking.ON_MOVE, new Action(() => _onMoveHeader()));
            _header.AddEH(HeaderRanking.SHOW_INFO, new Action(() => _showInfoHeader()));
            _header.init(leagueDataArr, firstLeagueNum);

            _pointPlusX = mc.x + MathEx.Floor(_width/2);
            _pointPlusY = mc.y + MathEx.Floor(_height/2);
            
            // An empty list makes showRank show the no-data movie, which the next line hides
            // again.
            showRank(new ListEx<RankData>(), 0, 1, isSelfRankin);
      
            _setNoUserMcVisible(false);
        }

        // 初期化
        public void initUnion(ListEx<UnionLeagueData> unionLeagueDataArr, TopUnionLeagueData topUnionLeagueData, int firstLeagueNum, Boolean hasUnionRole) {
            // Union version of init. The empty layout passes 3 and 20 as up and down line ranks,
            // which the next showUnionRank call replaces with its own values.
            _isPlayerLeague = false;
            _hasUnionRole = hasUnionRole;
            
            // ヘッダー
            _header.AddEH(HeaderRanking.ON_MOVE, new Action(() => _onMoveHeader()));
            _header.AddEH(HeaderRanking.SHOW_INFO, new Action(() => _showInfoHeader()));
            _header.initUnion(unionLeagueDataArr, topUnionLeagueData, firstLeagueNum);
            
            _pointPlusX = mc.x + MathEx.Floor(_width/2);
            _pointPlusY = mc.y + MathEx.Floor(_height/2);
            
            showUnionRank(false, new ListEx<RankUnionData>(), 3, 20, 0, 1, false);
      
            _setNoUserMcVisible(false);
        }

        /// <summary>
        /// Forwards a header move as SHOW_RANKING_LEAGUE_RankingEvent, carrying the header's
        /// current league id.
        /// </summary>
        private void _onMoveHeader() {
            DispatchEventE("SHOW_RANKING_LEAGUE_RankingEvent", _header.getNowLeagueId());
        }
        
        private void _showInfoHeader() {
            DispatchE("SHOW_INFO_RankingEvent");
        }
        #endregion

        // 表示
        public void showRank(ListEx<RankData> rankDataArr, int numAllRankin, int numNowRank, Boolean isSelfRankin, Boolean isShowSelfRank = false, int selfRankArrNum = 0) {
            // 注目連盟非表示
            _setAttentionVisible(false);
            
            // Rebuilds the player list. Each entry gets Prev/Next links and a Y, with rows 105
            // tall for ranks 1 to 3 and 77 otherwise. Top-three rows are always attached, other
            // rows only inside the visible window. After the last entry, either the rank button
            // unit or _onSetUnit finishes the layout. Example: ranks 1, 2, 3, 4, 5 get Y 0, 105,
            // 210, 315, 392.
            _rankDataArr = rankDataArr;
            
            // Old rows and spacers must be detached first, because the new rows reuse names such
            // as rankUnitTop30 and rankUnit0.
            _removeRankUnit();
            
            // Scrolls back to the top before the optional self-rank offset is applied below.
            _target.y = TARGET_Y;
            
            // ユニット生成&初期位置決定
            var _this = this;  
            _rankUnitArr = new ListEx<RankUnitRanking>();
            _top3UnitList = new ListEx<RankUnitRanking>();
            _visibleUnitList = new ListEx<RankUnitRanking>();
            _restUnitList = new ListEx<RankUnitRanking>();
            // When the top three are present, the window test below is shifted by 315, which is
            // three rows of 105.
            _isContainTop3 = _rankDataArr != null && _rankDataArr.Length > 0 && _rankDataArr[0].RankNum <= 3;
            var numData = _rankDataArr.Length;
            if (numData != 0) {
                // _maxRank comes from the last entry, so the list is taken as sorted by rank. The
                // recycling checks do nothing when it is 3 or less.
                _maxRank = _rankDataArr[numData-1].RankNum;
            } else {
                _maxRank = 0;
            }
            
            float rankY = 0;
            for (int i = 0; i < numData; i++) {
                var rankData = _rankDataArr[i];
                // LINKNUM is 1 to 3 for top ranks and 4 for all others; it picks the linkage and
                // decides which branch builds the row.
                int LINKNUM = rankData.RankNum <= 3 ? rankData.RankNum : 4;
                String LINKAGE_UNIT = LINKAGE_ARR[LINKNUM-1];
                // 前後のデータ
                if (i - 1 >= 0) {
                    rankData.Prev = _rankDataArr[i - 1];
                } else {
                    rankData.Prev = null;
                }
                if (i + 1 < _rankDataArr.Length) {
                    rankData.Next = _rankDataArr[i+1];
                } else {
                    rankData.Next = null;
                }
                rankData.Y = rankY;
                rankY += rankData.RankNum <= 3 ? 105 : 77;
                
                // 自分のランキングまで移動
                if (isSelfRankin && selfRankArrNum - 1 == i) {
                    _target.y -= rankData.Y;
                    _target.y += X_SELF_PLUS - 77;
                }
                
                // 1~3位と残りで処理わけ
                if (LINKNUM <= 3) {
                    // Named by count so that _removeRankUnit can rebuild the same names. Each row
                    // fades in after a delay of 2 per index, so the rows appear from the top down.
                    _target.AttachMovie(LINKAGE_UNIT, "rankUnitTop3"+_top3UnitList.Length, -1, false, null, movie => {
                        var unit = new RankUnitRanking(movie);
                        unit.init(rankData);
                        unit.setY(rankData.Y);
                        _top3UnitList.Add(unit);
                        // 上位ランクは早く出す
                        unit.setAlpha(0);
                        unit.AddTween().Alpha(1).Duration(5).Delay(i*2).Start();
                    });
                } else if ((!_isContainTop3 && VISIBLE_MAX < rankData.Y && rankData.Y < VISIBLE_MIN) || 
                           ( _isContainTop3 && VISIBLE_MAX+315 < rankData.Y && rankData.Y < VISIBLE_MIN+315)) {
                    String unitName = "rankUnit"+_visibleUnitList.Length;
                    _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                        var unit = new RankUnitRanking(movie);
                        unit.init(rankData, unitName);
                        unit.setY(rankData.Y);
                        _visibleUnitList.Add(unit);
                        // 上位ランクは早く出す
                        if (!isShowSelfRank && !_isContainTop3 && i < 5 ) {
                            unit.setAlpha(0);
                            unit.AddTween().Alpha(1).Duration(5).Delay(i*2).Start();
                        }
                    });
                }
                
                // 最後のユニットの後にランクボタンユニット生成
                if (i >= numData - 1) {
                    // A rank button unit is added only with more than 50 ranked entries. Its
                    // attach callback calls _onSetUnit, so both branches end in _onSetUnit.
                    if (numAllRankin > 50) {
                        _addRankBtnUnit(numAllRankin, isSelfRankin, numNowRank, rankData.Y+77);
                    } else {
                        _onSetUnit();
                    }
                }
            }
            
            // ランキングデータを持たない場合NoUserを表示
            _setNoUserMcVisible(numData == 0);
            
            
            // With no entries the loop never reaches _onSetUnit, so the swipe flag is cleared and
            // the scroll bar hidden here.
            if (numData == 0) {
                _isMustSwipe = false;
                _scrollBar.setVisible(false);
            } else {
                _scrollBar.setVisible(true);
            }
        }
        
        // 連盟ランキング表示
        public void showUnionRank(Boolean isAggregate, ListEx<RankUnionData> rankUnionDataArr, int numUpLine, int numDownLine, int numAllRankin, int numNowRank, Boolean isSelfRankin, Boolean isShowSelfRank = false, int selfRankArrNum = 0) {
            // While aggregating, only the attention movie is shown and the current rows are left
            // as they are. Otherwise this mirrors showRank for unions, adding spacer lines of 77
            // for the up and down zones and giving each non-top row setBg flags for them.
            if (isAggregate) {
                _setNoUserMcVisible(false);
                _setAttentionVisible (true);
                return;
            } else {
                _setAttentionVisible(false);
            }
            _rankUnionDataArr = rankUnionDataArr;
            
            _removeRankUnit();
            
            _target.y = TARGET_Y;
            
            // ユニット生成&初期位置決定
            var _this = this;
            _rankUnitUnionArr = new ListEx<RankUnitUnionRanking>();
            _top3UnitUnionList = new ListEx<RankUnitUnionRanking>();
            _visibleUnitUnionList = new ListEx<RankUnitUnionRanking>();
            _restUnitUnionList = new ListEx<RankUnitUnionRanking>();
            _numUpLine = numUpLine;
            _numDownLine = numDownLine;
            _isContainTop3 = _rankUnionDataArr != null && _rankUnionDataArr.Length > 0 && _rankUnionDataArr[0].RankNum <= 3;
            var numData = _rankUnionDataArr.Length;
            if (numData != 0) {
                _maxRank = _rankUnionDataArr[numData-1].RankNum;
            } else {
                _maxRank = 0;
            }
            
            float rankY = 0;
            _hasUpLineUnit = false;
            for (int i = 0; i < numData; i++) {
                var rankData = _rankUnionDataArr[i];
                // Beyond the last entry's rank, _maxRank also takes the largest rank seen in the
                // loop.
                _maxRank = rankData.RankNum > _maxRank ? rankData.RankNum : _maxRank;
                int LINKNUM = rankData.RankNum <= 3 ? rankData.RankNum : 4;
                String LINKAGE_UNIT = LINKAGE_UNION_ARR[LINKNUM-1];
                // 前後のデータ
                if (i - 1 >= 0) {
                    rankData.Prev = _rankUnionDataArr[i-1];
                } else {
                    rankData.Prev = null;
                }
                if (i+1 < _rankUnionDataArr.Length) {
                    rankData.Next = _rankUnionDataArr[i+1];
                } else {
                    rankData.Next = null;
                }
                
                // Example with numUpLine 3 and ranks 1 to 25: rank 1 sets the flag, and rows 1 to
                // 3 take Y 0, 105 and 210.
                if (!_hasUpLineUnit && numUpLine > rankData.RankNum) {
                    _hasUpLineUnit = true;
                }
                // Continuing the example, at rank 4 the up line takes Y 315 and rank 4 moves to
                // 392. Because of the else-if, at most one spacer is inserted before a single row.
                if (_lineUp == null && numUpLine < rankData.RankNum && _hasUpLineUnit) {
                    _target.AttachMovie(LINKAGE_LINE_UP, "lineUp", -1, false, null, movie => {
                        _lineUp = movie;
                        _lineUp.y = rankY;
                    });
                    rankY += 77;
                } else if (_lineDown == null && numDownLine < rankData.RankNum) {
                    _target.AttachMovie(LINKAGE_LINE_DOWN, "lineDown", -1, false, null, movie => {
                        _lineDown = movie;
                        _lineDown.y = rankY;
                    });
                    rankY += 77;
                }
                
                rankData.Y = rankY;
                rankY += rankData.RankNum <= 3 ? 105 : 77;
                
                // 自分のランキングまで移動
                if (isSelfRankin && selfRankArrNum - 1 == i) {
                    _target.y -= rankData.Y;
                    _target.y += X_SELF_PLUS - 77;
                }
                
                
                // 1~3位と残りで処理わけ
                if (LINKNUM <= 3) {
                    _target.AttachMovie(LINKAGE_UNIT, "rankUnitTop3"+_top3UnitUnionList.Length, -1, false, null, movie => {
                        var unit = new RankUnitUnionRanking(movie, null);
                        unit.init(rankData);
                        unit.setY(rankData.Y);
                        _top3UnitUnionList.Add(unit);
                        // 上位ランクは早く出す
                        unit.setAlpha(0);
                        unit.AddTween().Alpha(1).Duration(5).Delay(i*2).Start();
                    });
                } else if ((!_isContainTop3 && VISIBLE_MAX < rankData.Y && rankData.Y < VISIBLE_MIN) ||
                           ( _isContainTop3 && VISIBLE_MAX+315 < rankData.Y && rankData.Y < VISIBLE_MIN+315)) {
                    String unitName = "rankUnit"+_visibleUnitUnionList.Length;
                    _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                        var unit = new RankUnitUnionRanking(movie, unitName);
                        unit.init(rankData);
                        unit.setY(rankData.Y);
                        _visibleUnitUnionList.Add(unit);
                        // 上位ランクは早く出す
                        if (!isShowSelfRank && !_isContainTop3 && i < 5 ) {
                            unit.setAlpha(0);
                            unit.AddTween().Alpha(1).Duration(5).Delay(i*2).Start();
                        }
                        // The first flag marks rows at or above the up line, but only if an upper
                        // row exists; the second marks rows below the down line.
                        unit.setBg(_hasUpLineUnit && numUpLine >= rankData.RankNum, numDownLine < rankData.RankNum);
                    });
                }
                
                // 最後のユニットの後にランクボタンユニット生成
                if (i >= numData - 1) {
                    if (numAllRankin > 50) {
                        _addRankBtnUnit(numAllRankin, isSelfRankin, numNowRank, rankData.Y+77);
                    } else {
                        _onSetUnit();
                    }

                }
            }
            
            // ランキングデータを持たない場合NoUserを表示
            _setNoUserMcVisible(numData == 0);

            if (numData == 0) {
                _isMustSwipe = false;
                _scrollBar.setVisible(false);
            } else {
                _scrollBar.setVisible(true);
            }
        }
        /// <summary>
        /// Attaches the no-data movie on first use as "no" and afterwards only toggles it; finalize
        /// detaches it by that name.
        /// </summary>
        private void _setNoUserMcVisible(Boolean isShow) {
            _isShowNoUser = isShow;
            var _this = this;
            if (_noUserMc == null) {
                mc.AttachMovie(LINKAGE_NO_USER, "no", -1, false, null, movie => {
                    _noUserMc = movie;
                    _noUserMc.Visible = _this._isShowNoUser;
                });
            } else {
                _noUserMc.Visible = _isShowNoUser;
            }
        }

        /// <summary>
        /// Same lazy pattern for the attention movie, named "attention", which is shown during
        /// aggregation.
        /// </summary>
        private void _setAttentionVisible(Boolean isShow) {
            _isShowAttention = isShow;
            var _this = this;
            if (_noAttention == null) {
                mc.AttachMovie(LINKAGE_ATTENTION, "attention", -1, false, null, movie => {
                    _noAttention = movie;
                    _noAttention.Visible = _this._isShowAttention;
                });
            } else {
                _noAttention.Visible = _isShowAttention;
            }
        }

        // ランクボタンユニット生成
        private void _addRankBtnUnit(int numAllRankin, Boolean isSelfRankin, int numNowRank, float yy) {
            // Builds the rank button unit below the last row and finishes the layout from its
            // attach callback.
            var _this = this;
            var enableSelfRanking = isSelfRankin;
            // In player mode the self-rank button also needs a non-zero SelfRankNum; union mode
            // takes isSelfRankin as given.
            if (_isPlayerLeague) {
                enableSelfRanking = isSelfRankin && selfRankNum != 0;
            }
            _target.AttachMovie(LINKAGE_BTN_UNIT, "rankBtnUnit", -1, false, null, movie => {
                _rankBtnUnit = new RankBtnUnitRanking(movie);
                _rankBtnUnit.init(numAllRankin, numNowRank, enableSelfRanking);
                _rankBtnUnit.setY(yy);
                _this._onSetUnit();
            });
        }
        
        // ユニットのセットが終わったらスワイプできるように
        private void _onSetUnit() {
            // Recomputes the content height from the data rather than from attached movies, since
            // rows outside the window may have no movie yet. It then sizes scrolling, clamps the
            // target and arms the press handler. Example: 50 rows ranked 4 and below plus a rank
            // button give 50*77 + 77 + 20 = 3947.
            _allBtnH = 0;
            if (_isPlayerLeague) {
                for (int i = _rankDataArr.Length, j = 0; j < i; j++) {
                    _allBtnH += _rankDataArr[j].RankNum <= 3 ? 105 : 77;
                }
                if (_rankBtnUnit != null) {
                    _allBtnH += 77;	// btnH
                }
            } else {
                for (int i = _rankUnionDataArr.Length, j = 0; j < i; j++) {
                    _allBtnH += _rankUnionDataArr[j].RankNum <= 3 ? 105 : 77;
                }
                if (_lineUp != null) {
                    _allBtnH += 77;	// lineH
                }
                if (_lineDown != null) {
                    _allBtnH += 77;	// lineH
                }
                if (_rankBtnUnit != null) {
                    _allBtnH += 77;	// btnH
                }
            }
            _allBtnH += 20;	// 下部余白
            _update(); 
            // The clamp matters after a self-rank jump has moved the target past either end of the
            // scroll range.
            _moveTargetInRoll();
            _setSwipe();
        }
        
        // 領域
        private void _update() {
            // Example: _allBtnH 3947 gives _btnsH = 3947 - 392 - 172 = 3383, so _target.y ranges
            // from -3383 to 172. Three top rows alone give 335, which fits and turns swiping off.
            // In that case _btnsH keeps its previous value.
            if (_allBtnH > SHOW_AREA_H) {		// 表示範囲より大きければspan
                _btnsH = (_allBtnH - SHOW_AREA_H - TARGET_Y);
                _isMustSwipe = true;
            } else {
                _isMustSwipe = false;
            }
            _scrollBar.setScroll(SHOW_AREA_H,_allBtnH, TARGET_Y, _target.y);
        }
        
        // 既存のユニットを排除
        private void _removeRankUnit() {
            // Finalizes and detaches every row movie of both modes, the rank button and the spacer
            // lines. Top-three movies are found by rebuilding their "rankUnitTop3"+index names,
            // visible rows by the name they stored. Nulling _lineUp and _lineDown is needed
            // because showUnionRank inserts a line only while the field is null.
            if (_visibleUnitList != null) {
                for (int i = _visibleUnitList.Length, j = 0; j < i; j++) {
                    RankUnitRanking unit = _visibleUnitList[j];
                    unit.finalize();
                    if (unit.getUnitName() != null) {
                        _target.DetachMovie(unit.getUnitName());	
                    }
                    unit = null;
                }
            }
            if (_top3UnitList != null) {
                for (int i = _top3UnitList.Length, j = 0; j < i; j++) {
                    RankUnitRanking unit = _top3UnitList[j];
                    unit.finalize();
                    _target.DetachMovie("rankUnitTop3"+j);	
                    unit = null;
                }
            }
            
            
            if (_visibleUnitUnionList != null) {
                for (int i = _visibleUnitUnionList.Length, j = 0; j < i; j++) {
                    RankUnitUnionRanking unit = _visibleUnitUnionList[j];
                    unit.finalize();
                    if (unit.getUnitName() != null) {
                        _target.DetachMovie(unit.getUnitName());	
                    }
                    unit = null;
                }
            }
            if (_top3UnitUnionList != null) {
                for (int i = _top3UnitUnionList.Length, j = 0; j < i; j++) {
                    RankUnitUnionRanking unit = _top3UnitUnionList[j];
                    unit.finalize();
                    _target.DetachMovie("rankUnitTop3"+j);	
                    unit = null;
                }
            }
            if (_rankBtnUnit != null) {
                _rankBtnUnit.finalize();
                _target.DetachMovie("rankBtnUnit");
                _rankBtnUnit = null;
            }
            if (_lineDown != null) {
                _target.DetachMovie("lineDown");
                _lineDown = null;
            }
            if (_lineUp != null) {
                _target.DetachMovie("lineUp");
                _lineUp = null;
            }
            
        }
        
        // 表示範囲から外れたユニットをVisibleUnitListから移動し、画面内のものだけを可視の状態に
        // また、画面内へ入るユニットが来たらそこも付け足す
        private void _checkShowcaseVisible() {
            // Player-mode recycling. It returns at once in union mode, when the content fits, or
            // when no rank above 3 exists, because top-three rows are never recycled.
            if (_visibleUnitList == null || !_isPlayerLeague || !_isMustSwipe || _maxRank <= 3) {
                return;
            }
            
            int i;
            // visibleからrestへ
            for (i = _visibleUnitList.Length - 1; i != -1; i--) {
                RankUnitRanking unit = _visibleUnitList[i];
                float yy = unit.getY() + _target.y - TARGET_Y;
                if (yy < VISIBLE_MAX || VISIBLE_MIN < yy) {
                    unit.setVisible(false);
                    _visibleUnitList.RemoveAt(i);
                    _restUnitList.Add(unit);
                }
            }
            
            // 空っぽだったらデータの中から探し出して挿入
            if (_visibleUnitList.Length == 0) {
                float start	= 0;
                float end	= _rankDataArr.Length;
                
                while (start <= end) {
                    int m = MathEx.Floor((start+end)/2);
                    float mY = _rankDataArr[m].Y + _target.y - TARGET_Y;
                    if (VISIBLE_MAX < mY && mY < VISIBLE_MIN) {
                        if (_rankDataArr[m].RankNum > 3) {
                            i = m;
                            break;
                        } else {
                            start = m+1;
                        }
                    } else if (mY <= VISIBLE_MAX) {
                        start = m+1;
                    } else {
                        end = m-1;
                    }
                }
                
                // The loop ending without a hit means no entry ranked below third lies inside the
                // window.
                if (start > end) {
                    // 範囲内のデータが無し
                    return;
                }
                
                // i番目のデータを追加する
                RankData rankData = _rankDataArr[i];
                // Reuses a spare unit if one exists; otherwise it attaches a new unit named "unit"
                // plus the current total number of units.
                if (_restUnitList.Length > 0) {
                    RankUnitRanking unit = _restUnitList[0];
                    unit.init(rankData);
                    unit.setY(rankData.Y);
                    _restUnitList.Remove(unit);
                    if (_rankDataArr[i].RankNum > 3) {
                        unit.setVisible(true);
                    } else {
                        unit.setY(1000);
                        unit.setVisible(false);
                    }
                    _visibleUnitList.Add(unit);
                } else {
                    String LINKAGE_UNIT = LINKAGE_ARR[4-1];
                    int num = _visibleUnitList.Length + _restUnitList.Length;
                    String unitName = "unit"+num;
                    _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                        RankUnitRanking unit = new RankUnitRanking(movie);
                        unit.init(rankData, unitName);
                        unit.setY(rankData.Y);
                        _restUnitList.Remove(unit);
                        if (_rankDataArr[i].RankNum > 3) {
                            unit.setVisible(true);
                        } else {
                            unit.setY(1000);
                            unit.setVisible(false);
                        }
                        _visibleUnitList.Add(unit);
                    });
                }
            }
            if (_visibleUnitList.Length == 0) {
                return;
            }
            
            
            // 上方向へ追加
            RankData data = _visibleUnitList[0].data.Prev;
            while (data != null && data.RankNum > 3) {
                float dataY = data.Y + _target.y - TARGET_Y;
                if (VISIBLE_MAX < dataY) {
                    if (_restUnitList.Length > 0) {
                        RankUnitRanking unit = _restUnitList[0];
                        _restUnitList.Remove(unit);
                        unit.init(data);
                        unit.setY(data.Y);
                        unit.setVisible(true);
                        _visibleUnitList.Insert(0, unit);
                        data = data.Prev;
                    } else {
                        String LINKAGE_UNIT = LINKAGE_ARR[4-1];
                        int num = _visibleUnitList.Length + _restUnitList.Length;
                        String unitName = "unit"+num;
                        _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                            var unit = new RankUnitRanking(movie);
                            unit.init(data, unitName);
                            unit.setY(data.Y);
                            unit.setVisible(true);
                            _visibleUnitList.Insert(0, unit);
                            data = data.Prev;
                        });
                    }
                } else {
                    break;
                }
            }
            
            // 下方向へ追加
            data = _visibleUnitList[_visibleUnitList.Length - 1].data.Next;
            while (data != null && data.RankNum > 3) {
                float dataY = data.Y + _target.y - TARGET_Y;
                if (VISIBLE_MIN > dataY) {
                    if (_restUnitList.Length > 0) {
                        RankUnitRanking unit = _restUnitList[0];
                        _restUnitList.Remove(unit);
                        unit.init(data);
                        unit.setY(data.Y);
                        unit.setVisible(true);
                        _visibleUnitList.Add(unit);
                        data = data.Next;
                    } else {
                        String LINKAGE_UNIT = LINKAGE_ARR[4-1];
                        int num = _visibleUnitList.Length + _restUnitList.Length;
                        String unitName = "unit"+num;
                        _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                            var unit = new RankUnitRanking(movie);
                            unit.init(data, unitName);
                            unit.setY(data.Y);
                            unit.setVisible(true);
                            _visibleUnitList.Add(unit);
                        });
                        data = data.Next;
                    }
                } else {
                    break;
                }
            }
            // Refreshes the scroll range and the scroll bar after the set of rows has changed.
            _update();
        }

        // 表示範囲から外れたユニットをVisibleUnitUnionListから移動し、画面内のものだけを可視の状態に
        // また、画面内へ入るユニットが来たらそこも付け足す
        private void _checkUnionUnitVisible() {
            // Union counterpart of _checkShowcaseVisible, using the same window and search. Spare
            // units are taken from the end of the spare list, and every placed unit also gets its
            // setBg zones from _numUpLine and _numDownLine.
            if (_visibleUnitUnionList == null || _isPlayerLeague || !_isMustSwipe || _maxRank <= 3) {
                return;
            }
            
            int i;
            // visibleからrestへ
            for (i = _visibleUnitUnionList.Length - 1; i != -1; i--) {
                RankUnitUnionRanking unit = _visibleUnitUnionList[i];
                float yy = unit.getY() + _target.y - TARGET_Y;
                if (yy < VISIBLE_MAX || VISIBLE_MIN < yy) {
                    unit.setVisible(false);
                    _visibleUnitUnionList.RemoveAt(i);
                    _restUnitUnionList.Add(unit);
                }
            }
            
            // 空っぽだったらデータの中から探し出して挿入
            if (_visibleUnitUnionList.Length == 0) {
                float start	= 0;
                float end	= _rankUnionDataArr.Length;
                
                while (start <= end) {
                    int m = MathEx.Floor((start+end)/2);
                    float mY = _rankUnionDataArr[m].Y + _target.y - TARGET_Y;
                    if (VISIBLE_MAX < mY && mY < VISIBLE_MIN) {
                        if (_rankUnionDataArr[m].RankNum > 3) {
                            i = m;
                            break;
                        } else {
                            start = m+1;
                        }
                    } else if (mY <= VISIBLE_MAX) {
                        start = m+1;
                    } else {
                        end = m-1;
                    }
                }
                
                if (start > end) {
                    // 範囲内のデータが無し
                    return;
                }
                
                // i番目のデータを追加する
                RankUnitUnionRanking unit = null;
                if (_restUnitUnionList.Length > 0) {
                    unit = _restUnitUnionList[_restUnitUnionList.Length - 1];
                    _restUnitUnionList.RemoveAt(_restUnitUnionList.Length - 1);
                } else {
                    String LINKAGE_UNIT = LINKAGE_UNION_ARR[4-1];
                    int num = _visibleUnitUnionList.Length + _restUnitUnionList.Length;
                    String unitName = "unit"+num;
                    _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                        unit = new RankUnitUnionRanking(movie, unitName);
                    });
                }
                unit.init(_rankUnionDataArr[i]);
                unit.setY(_rankUnionDataArr[i].Y);
                unit.setBg(_hasUpLineUnit && _numUpLine >= _rankUnionDataArr[i].RankNum, _numDownLine < _rankUnionDataArr[i].RankNum);
                if (_rankUnionDataArr[i].RankNum > 3) {
                    unit.setVisible(true);
                } else {
                    unit.setY(1000);
                    unit.setVisible(false);
                }
                _visibleUnitUnionList.Insert(0, unit);
            }
            
            
            // 上方向へ追加
            RankUnionData data = _visibleUnitUnionList[0].data.Prev;
            while (data != null && data.RankNum > 3) {
                float dataY = data.Y + _target.y - TARGET_Y;
                if (VISIBLE_MAX < dataY) {
                    RankUnitUnionRanking unit = null;
                    if (_restUnitUnionList.Length > 0) {
                        unit = _restUnitUnionList[_restUnitUnionList.Length - 1];
                        _restUnitUnionList.RemoveAt(_restUnitUnionList.Length - 1);
                    } else {
                        String LINKAGE_UNIT = LINKAGE_UNION_ARR[4-1];
                        int num = _visibleUnitUnionList.Length + _restUnitUnionList.Length;
                        String unitName = "unit"+num;
                        _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                            unit = new RankUnitUnionRanking(movie, unitName);
                        });
                    }
                    
                    
                    unit.init(data);
                    unit.setY(data.Y);
                    unit.setBg(_hasUpLineUnit && _numUpLine >= data.RankNum, _numDownLine < data.RankNum);
                    unit.setVisible(true);
                    _visibleUnitUnionList.Insert(0, unit);
                    data = data.Prev;
                } else {
                    break;
                }
            }
            
            // 下方向へ追加
            data = _visibleUnitUnionList[_visibleUnitUnionList.Length - 1].data.Next;
            while (data != null && data.RankNum > 3) {
                float dataY = data.Y + _target.y - TARGET_Y;
                if (VISIBLE_MIN > dataY) {
                    RankUnitUnionRanking unit = null;
                    if (_restUnitUnionList.Length > 0) {
                        unit = _restUnitUnionList[_restUnitUnionList.Length - 1];
                        _restUnitUnionList.RemoveAt(_restUnitUnionList.Length - 1);
                    } else {
                        String LINKAGE_UNIT = LINKAGE_UNION_ARR[4-1];
                        int num = _visibleUnitUnionList.Length + _restUnitUnionList.Length;
                        String unitName = "unit"+num;
                        _target.AttachMovie(LINKAGE_UNIT, unitName, -1, false, null, movie => {
                            unit = new RankUnitUnionRanking(movie, unitName);
                        });
                    }
                    unit.init(data);
                    unit.setY(data.Y);
                    unit.setVisible(true);
                    unit.setBg(_hasUpLineUnit && _numUpLine >= data.RankNum, _numDownLine < data.RankNum);
                    _visibleUnitUnionList.Add(unit);
                    data = data.Next;
                } else {
                    break;
                }
            }
            _update();
        }
 
        // 最初の一回目、そして押した時にスワイプ可能に
        private void _setSwipe(Boolean shouldStartSwipeImmeidately = false) {
            // Resets the press state and removes every per-frame and button handler so none stack.
            // It then runs both recycling checks for the current position and either starts a
            // swipe at once or waits for the next press. Starting at once is used when a press
            // interrupts coasting.
            _anyPressed = false;
            _isPressBtn = false;
            _isPressRankBtn = false;
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            
            // 表示制御
            _checkShowcaseVisible();
            _checkUnionUnitVisible();
            
            var _this = this;
            if (shouldStartSwipeImmeidately) {
                _this._startSwipe();
            } else {
                _btnBase.AddEH(LwfButtonEvent.PRESS, new Action(() => _this._startSwipe()));
            }
        }
        
        /// <summary>
        /// Records where and when the touch began; both history samples start equal, so coasting is
        /// zero until the finger moves. Release and roll-out end the swipe. The per-frame check is
        /// installed only when the content can scroll, so with short lists taps are recognised only
        /// in _endSwipe.
        /// </summary>
        private void _startSwipe() {
            initTouchScale();
            _firstX = touchX;
            _firstY = touchY;
            // タップ判定用の時刻と位置
            _t0 = _t1 = UnityEngine.Time.time;
            _pX0 = _pX1 = _firstX;
            _pY0 = _pY1 = _firstY;
            _beforeY = _firstY;
            _beforeTargetY = _target.y;
            _movePower = 0;
            _btnBase.ClearEH(LwfButtonEvent.PRESS);
            
            // 押下中のユニットをリセット
            _nowRankUnit = null;
            _nowRankUnionUnit = null;
            
            // リスナ
            Action endSwipeVar = () => _endSwipe();
            _btnBase.AddEH(LwfButtonEvent.RELEASE, endSwipeVar);
            _btnBase.AddEH(LwfButtonEvent.ROLL_OUT, endSwipeVar);
            
            // 手動スワイプ
            if (_isMustSwipe) {
                // While _t0 is set, the check runs every frame to time the tap. Afterwards it runs
                // only when the touch moved or 0.3 seconds passed, and each run shifts the last
                // sample into _pX0/_pY0, so their difference is the latest movement used for
                // coasting.
                Action checkSwipeVar = () => {
                    float touchX_ = touchX;
                    float touchY_ = touchY;
                    float now = UnityEngine.Time.time;
                    if (_t0 != 0) {
                        _checkSwipe();
                    } else if (_pX1 != touchX_ || _pY1 != touchY_ || now - _t1 > 0.3f) {
                        _t1 = now;
                        _pX0 = _pX1;
                        _pX1 = touchX_;
                        _pY0 = _pY1;
                        _pY1 = touchY_;
                        _checkSwipe();
                    }
                };
                mc.AddEH(LwfEvent.ENTER_FRAME, checkSwipeVar);
            }
        }
        
        /* タップ位置にあるリストボタン・ランクボタンを調べ、押されたボタンのインスタンスを記録しておく */
        private void _checkBtnPush() {
            // Hit-tests the starting touch point against each row button, shifted by the target
            // position and the touch offsets: visible rows first, then top-three rows. Rank
            // buttons sit inside the rank button unit, so their test also adds that unit's
            // position. A hit records the unit, sets the press flags and calls OnTap. In player
            // mode, a tap on the player's own row returns without marking anything, and a disabled
            // rank button does the same.
            if (_isPlayerLeague) {
                // 見えているボタンと比べる
                int i = _visibleUnitList.Length;
                RankUnitRanking unit;
                for (int j = 0; j < i; j++) {
                    unit = _visibleUnitList[j];
                    SizeData btnSize = unit.getBtnSize();
                    float minBtX = btnSize.getMinX() + _target.x + _pointPlusX;
                    float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX;
                    float minBtY = btnSize.getMinY() + _target.y + _pointPlusY;
                    float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= minBtX && _firstX <= maxBtX && _firstY >= minBtY && _firstY <= maxBtY) {
                        if (unit.IsSelf()) {
                            return;
                        }
                        _nowRankUnit = unit;
                        _isPressBtn = true;
                        _anyPressed = true;
                        OnTap();
                        break;
                    }
                }
                // 1~3位のボタンと比べる
                i = _top3UnitList.Length;
                for (int j = 0; j < i; j++) {
                    unit = _top3UnitList[j];
                    SizeData btnSize = unit.getBtnSize();
                    float minBtX = btnSize.getMinX() + _target.x + _pointPlusX;
                    float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX;
                    float minBtY = btnSize.getMinY() + _target.y + _pointPlusY;
                    float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= minBtX && _firstX <= maxBtX && _firstY >= minBtY && _firstY <= maxBtY) {
                        if (unit.IsSelf()) {
                            return;
                        }
                        _nowRankUnit = unit;
                        _isPressBtn = true;
                        _anyPressed = true;
                        OnTap();
                        break;
                    }
                }
            } else {
                // 見えているボタンと比べる
                int i = _visibleUnitUnionList.Length;
                for (int j = 0; j < i; j++) {
                    RankUnitUnionRanking unit = _visibleUnitUnionList[j];
                    SizeData btnSize = unit.getBtnSize();
                    float minBtX = btnSize.getMinX() + _target.x + _pointPlusX;
                    float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX;
                    float minBtY = btnSize.getMinY() + _target.y + _pointPlusY;
                    float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= minBtX && _firstX <= maxBtX && _firstY >= minBtY && _firstY <= maxBtY) {
                        _nowRankUnionUnit = unit;
                        _isPressBtn = true;
                        _anyPressed = true;
                        OnTap();
                        break;
                    }
                }
                // 1~3位のボタンと比べる
                i = _top3UnitUnionList.Length;
                for (int j = 0; j < i; j++) {
                    RankUnitUnionRanking unit = _top3UnitUnionList[j];
                    SizeData btnSize = unit.getBtnSize();
                    float minBtX = btnSize.getMinX() + _target.x + _pointPlusX;
                    float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX;
                    float minBtY = btnSize.getMinY() + _target.y + _pointPlusY;
                    float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY;
                    if (_firstX >= minBtX && _firstX <= maxBtX && _firstY >= minBtY && _firstY <= maxBtY) {
                        _nowRankUnionUnit = unit;
                        _isPressBtn = true;
                        _anyPressed = true;
                        OnTap();
                        break;
                    }
                }
            }
            
            // ランクボタン
            if (_rankBtnUnit != null) {
                ListEx<BtnShowRankRanking> rBtns = _rankBtnUnit.getBtnArr();
                int i = rBtns.Length;
                for (int j = 0; j < i; j++) {
                    BtnShowRankRanking btn = rBtns[j];
                    SizeData btnSize = btn.getBtnSize();
                    if (btnSize != null) {
                        float minBtX = btnSize.getMinX() + _target.x + _pointPlusX + _rankBtnUnit.getX();
                        float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX + _rankBtnUnit.getX();
                        float minBtY = btnSize.getMinY() + _target.y + _pointPlusY + _rankBtnUnit.getY();
                        float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY + _rankBtnUnit.getY();
                        if (_firstX >= minBtX && _firstX <= maxBtX && _firstY >= minBtY && _firstY <= maxBtY) {
                            if (!btn.getIsEnable()) {
                                return;
                            }
                            _nowRankBtnUnit = btn;
                            _nowRankBtnUnit.press();
                            _isPressRankBtn = true;
                            _anyPressed = true;
                            OnTap();
                            break;
                        }
                    }
                }
            }
        }
        
        
        /// <summary>
        /// _t0 holds the press time while a tap is still possible and becomes 0 once the touch is
        /// resolved as a drag or a press. _t1 is the time of the last history sample.
        /// </summary>
        private float _t0, _t1;
        /// <summary>
        /// Previous and latest touch samples. Their Y difference is the release speed, and
        /// _checkBtnPushing tests the latest point.
        /// </summary>
        private float _pX0, _pY0;
        private float _pX1, _pY1;
        
        /// <summary>
        /// Per-frame drag step. While a tap is pending, a touch that stays within
        /// DragStartThreshold for more than 0.3 seconds becomes a press, a shorter one does nothing
        /// yet, and a larger movement becomes a drag. The target then follows the finger's Y delta
        /// and is clamped; the clamped movement drives the paper edge and scroll bar before
        /// recycling and the press check run.
        /// </summary>
        private void _checkSwipe() {
            float touchX_ = touchX;
            float touchY_ = touchY;
            // タップしたかどうかチェック
            if (_t0 != 0) {
                UnityEngine.Vector2 v = new UnityEngine.Vector2(touchX_ - _firstX, touchY_ - _firstY);
                float dist = v.magnitude;
                if (dist < ScreenParameters.DragStartThreshold) {
                    if (UnityEngine.Time.time - _t0 > 0.3f) {
                        _t0 = 0;
                        _checkBtnPush();
                    } else {
                        return;
                    }
                } else {
                    _t0 = 0;
                }
            }
            
            // どこか押していたら移動しない
            if (_anyPressed) {
                touchY_ = _beforeY;
            }
            
            // Example: the finger moving from Y 300 to 310 gives _beforeY - touchY_ of -10, so the
            // list moves down by 10.
            _target.y -= _isMustSwipe ? (_beforeY - touchY_) : 0;
            _moveTargetInRoll();
            _movePower = _target.y - _beforeTargetY;
            _paperEdge.setMove(_movePower);
            _scrollBar.setScroll(SHOW_AREA_H, _allBtnH, TARGET_Y, _target.y);
            _beforeY = touchY_;
            _beforeTargetY = _target.y;
            
            _checkShowcaseVisible();
            _checkUnionUnitVisible();
            
            _checkBtnPushing();
        }
        
        // 範囲
        private void _moveTargetInRoll() {
            // Clamps the target between -_btnsH at the bottom and TARGET_Y at the top, the range
            // set in _update.
            if (_target.y < -_btnsH) {
                _target.y = -_btnsH;
            } else if (_target.y > TARGET_Y) {
                _target.y = TARGET_Y;
            }
        }
        
        // 指がボタンから外れたら押下状態を解除
        private void _checkBtnPushing() {
            // プレイヤーが押したランクや、リストのbtnが押されてた場合でボタンから指が外れていたら
            if (_nowRankUnit == null && _nowRankBtnUnit == null && _nowRankUnionUnit == null) {
                return;
            }
            
            // A press is dropped as soon as the latest touch sample leaves the pressed button's
            // bounds, computed as in _checkBtnPush; a rank button is also released visually. The
            // flags cleared here decide whether _endSwipe acts.
            if (_isPressBtn) {
                if (_isPlayerLeague) {
                    SizeData btnSize = _nowRankUnit.getBtnSize();
                    float minBtX = btnSize.getMinX() + _target.x + _pointPlusX;
                    float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX;
                    float minBtY = btnSize.getMinY() + _target.y + _pointPlusY;
                    float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY;
                    if (_pX1 < minBtX || _pX1 > maxBtX || _pY1 < minBtY || _pY1 > maxBtY) {
                        _isPressBtn = false;
                        _nowRankUnit = null;
                    }
                } else {
                    SizeData btnSize = _nowRankUnionUnit.getBtnSize();
                    float minBtX = btnSize.getMinX() + _target.x + _pointPlusX;
                    float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX;
                    float minBtY = btnSize.getMinY() + _target.y + _pointPlusY;
                    float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY;
                    if (_pX1 < minBtX || _pX1 > maxBtX || _pY1 < minBtY || _pY1 > maxBtY) {
                        _isPressBtn = false;
                        _nowRankUnionUnit = null;
                    }
                }
            }
            if (_isPressRankBtn) {
                SizeData btnSize = _nowRankBtnUnit.getBtnSize();
                float minBtX = btnSize.getMinX() + _target.x + _pointPlusX + _rankBtnUnit.getX();
                float maxBtX = btnSize.getMaxX() + _target.x + _pointPlusX + _rankBtnUnit.getX();
                float minBtY = btnSize.getMinY() + _target.y + _pointPlusY + _rankBtnUnit.getY();
                float maxBtY = btnSize.getMaxY() + _target.y + _pointPlusY + _rankBtnUnit.getY();
                if (_pX1 < minBtX || _pX1 > maxBtX || _pY1 < minBtY || _pY1 > maxBtY) {
                    _isPressRankBtn = false;
                    _nowRankBtnUnit.release();
                    _nowRankBtnUnit = null;
                }
            }
        }
        
        // スワイプ終了
        private void _endSwipe() {
            // A release before the tap timer resolved still counts as a tap if it stayed within
            // the drag threshold. All swipe handlers are then removed. A press is acted on only
            // when the finger ended less than 1 from its starting Y; otherwise a pressed rank
            // button is released and the list may coast.
            float touchX_ = touchX;
            float touchY_ = touchY;
            // タップ中だったとしても猶予時間内に指が離れていたらタップ判定
            if (_t0 != 0) {
                UnityEngine.Vector2 v = new UnityEngine.Vector2(touchX_ - _firstX, touchY_ - _firstY);
                float dist = v.magnitude;
                if (dist < ScreenParameters.DragStartThreshold) {
                    _checkBtnPush();
                    _checkBtnPushing();
                }
                _t0 = 0;
            }
            mc.ClearEH(LwfEvent.ENTER_FRAME);
            _btnBase.ClearEH(LwfButtonEvent.RELEASE);
            _btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);
            
            float move = _firstY - touchY_;
            Boolean isHandled = false;
            
            //どこかが押されていたら
            if (_isPressBtn) {
                if (move < 1 && move > -1) {
                    isHandled = true;
                    _onPressBtn();
                }
            } else if (_isPressRankBtn) {
                if (move < 1 && move > -1) {
                    isHandled = true;
                    _onPressRankBtn();
                } else {
                    _nowRankBtnUnit.release();
                }
            }
            if (!isHandled) {
                // スワイプが終了したらそのままスワイプし続ける
                _movePower = _isMustSwipe ? _pY1 - _pY0 : 0;
                if ((_movePower < 1 && _movePower > -1) || _btnsH <= 0 || !_isMustSwipe) {
                    _setSwipe();
                } else {
                    var _this = this;
                    _btnBase.AddEH(LwfButtonEvent.PRESS, new Action(() => _this._setSwipe(true)));
                    mc.AddEH(LwfEvent.ENTER_FRAME, new Action(() => _this._lastMoveSwipe()));
                }
            }
        }
        
        // 即マウスを離した時に、勢いがしばらく続くように
        private void _lastMoveSwipe() {
            // Each frame scales the speed by 0.8 and moves by it; from 20 it drops below 1 after
            // 14 frames (20 × 0.8^14 ≈ 0.88). Reaching either end clamps the target and stops
            // coasting. Every stop hands control back to _setSwipe.
            _movePower *= 0.8F;
            float beforeY = _target.y;
            _target.y += _movePower;
            
            if (_movePower < 1 && _movePower > -1) {
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }
            
            if (_target.y < -_btnsH) {
                _target.y = -_btnsH;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            } else if (_target.y > TARGET_Y) {
                _target.y = TARGET_Y;
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _setSwipe();
            }
            
            _scrollBar.setScroll(SHOW_AREA_H,_allBtnH, TARGET_Y, _target.y);
            _paperEdge.setMove(_target.y - beforeY);
            _beforeTargetY = _target.y;
            _checkShowcaseVisible();
            _checkUnionUnitVisible();
        }
        
        // ランクボタン
        private void _onPressRankBtn() {
            // Removes the button's pressed look, then reports either the rank it shows or, for the
            // self button, the current league id with the self rank of the active mode.
            _nowRankBtnUnit.release();
            if (!_nowRankBtnUnit.getIsSelf()) {
                DispatchEventE("SHOW_OTHER_RANK_RankingEvent", _nowRankBtnUnit.getRank());
            } else {
                int selfRank = _isPlayerLeague ? selfRankNum : selfUnionRankNum;
                DispatchEventE("SHOW_SELF_RANK_RankingEvent", _header.getNowLeagueId(), selfRank);
            }
        }
        
        // リストボタン
        private void _onPressBtn() {
            // Highlights the pressed row and attaches two movies. One is a catcher button, moved
            // back by the touch offsets and scaled to the view size so it covers the whole view;
            // the other is the player menu. The menu's Y is the row's screen position minus 70,
            // clamped to limits that depend on which menu options apply.
            if (_isPlayerLeague) {
                _nowRankUnit.showFlash();
            } else {
                _nowRankUnionUnit.showFlash();
            }
            
            var _this = this;
            mc.AttachMovie(LINKAGE_BTN_MC, "btnMc", -1, false, null, movie => {
                _this._btnMc = movie;
                _this._btn = ButtonSearcher.search(_this._btnMc, "btn");
                _this._btnMc.x      = -_this._pointPlusX;
                _this._btnMc.y      = -_this._pointPlusY;
                _this._btnMc.scaleX = _this._width/_this._btn.width;
                _this._btnMc.scaleY = _this._height/_this._btn.height;
                // 画面をタップしたらメニューを閉じる
                _this._btn.AddEH(LwfButtonEvent.PRESS, new Action(() => _this._hidePlayerMenu()));
            });
            
            mc.AttachMovie(LINKAGE_PLAYER_MENU, "playerMenu", -1, false, null, movie => {
                _this._playerMenu = new PlayerMenuRanking(movie);
                
                _this._playerMenu.AddEH(PlayerMenuRanking.VISIT, new Action(() => _this._visitPlayerMap()));
                _this._playerMenu.AddEH(PlayerMenuRanking.UNION, new Action(() => _this._showUnionDetail()));
                _this._playerMenu.AddEH(PlayerMenuRanking.UNION_INVITE, new Action(() => _this._showUnionInvite()));
                Boolean belongToUnion = false;
                Boolean rankerIsBelongToUnion = false;
                if (_this._isPlayerLeague) {
                    // Inviting needs a union role and a ranker outside the player's own union.
                    belongToUnion = _this._hasUnionRole && !_this._nowRankUnit.data.DoesBelongToSameUnion;
                    rankerIsBelongToUnion = _this._nowRankUnit.data.DoesBelongToUnion;
                    _this._playerMenu.init(_this._nowRankUnit.getName(), belongToUnion, rankerIsBelongToUnion);
                } else {
                    _this._playerMenu.initUnion(_this._nowRankUnionUnit.getName());
                }
                
                _playerMenu.setX(X_PlayerMenu);
                float btnY = _isPlayerLeague ? _nowRankUnit.getY() : _nowRankUnionUnit.getY();
                // Example in union mode: row Y 392 with target 172 gives 494, clamped to 350. Row
                // Y 0 at target 172 gives 102, raised to 140.
                float yy = btnY + _target.y - 2*35;
                float MAX_Y = _getPlayerMenuMaxY(_this._isPlayerLeague, belongToUnion, rankerIsBelongToUnion);
                float MIN_Y = _getPlayerMenuMinY(_this._isPlayerLeague, belongToUnion, rankerIsBelongToUnion);
                yy =  yy >= MAX_Y ? MAX_Y : yy;
                yy =  yy <= MIN_Y ? MIN_Y : yy;
                _playerMenu.setY(yy);
            });
        }

        // プレイヤーメニューのY座標の最小値を条件で切り替え
        private float _getPlayerMenuMinY(Boolean isPlayerLeague, Boolean canInviteToUnion, Boolean rankerIsBelongToUnion) {
            // Lower limit of the menu's Y. Only the player case with an invite option and a ranker
            // already in a union uses 170; all other cases use 140.
            if (!isPlayerLeague) {
                return 140;
            }
            if (canInviteToUnion) {
                if (rankerIsBelongToUnion) {
                    return 170;
                } else {
                    return 140;
                }
            } else {
                if (rankerIsBelongToUnion) {
                    return 140;
                } else {
                    return 140;
                }
            }
        }

        // プレイヤーメニューのY座標の最大値を条件で切り替え
        private float _getPlayerMenuMaxY(Boolean isPlayerLeague, Boolean canInviteToUnion, Boolean rankerIsBelongToUnion) {
            // Upper limit: 350 for unions and for players with neither option, 330 with exactly
            // one of invite or ranker-in-union, and 310 with both.
            if (!isPlayerLeague) {
                return 350;
            }
            if (canInviteToUnion) {
                if (rankerIsBelongToUnion) {
                    return 310;
                } else {
                    return 330;
                }
            } else {
                if (rankerIsBelongToUnion) {
                    return 330;
                } else {
                    return 350;
                }
            }
        }
        
        // ランキングデータを差し替える
        public void RefreshRankData(ListEx<RankData> rankDataArr, int numAllRankin, int numNowRank, Boolean isSelfRankin, Boolean isShowSelfRank = false, int selfRankArrNum = 0) {
            // Replacing the data runs the full rebuild in showRank, including detaching the old
            // rows.
            showRank(rankDataArr, numAllRankin, numNowRank, isSelfRankin, isShowSelfRank, selfRankArrNum);
        }
        
        // 連盟ランキングデータを差し替える
        public void RefreshUnionRankData(Boolean isAggregate, ListEx<RankUnionData> rankUnionDataArr, int numUpLine, int numDownLine, int numAllRankin, int numNowRank, Boolean isSelfRankin, Boolean isShowSelfRank = false, int selfRankArrNum = 0) {
            // Same full rebuild for unions, including the early return while aggregating.
            showUnionRank(isAggregate, rankUnionDataArr, numUpLine, numDownLine, numAllRankin, numNowRank, isSelfRankin, isShowSelfRank, selfRankArrNum);
        }
        
        // 街マップへ
        private void _visitPlayerMap() {
            // Sends the pressed row's player id. Unlike the union and invite handlers, it leaves
            // the menu open.
            DispatchEventE("VISIT_PLAYER_RankingEvent", _nowRankUnit.getPlayerId());
        }
        
        // 連盟詳細へ
        private void _showUnionDetail() {
            // In union mode _nowRankUnit is null, since _startSwipe clears it and _checkBtnPush
            // sets only the union unit, so the union row's id is sent instead.
            if (_nowRankUnit != null) {
                DispatchEventE("SHOW_UNION_RankingEvent", _nowRankUnit.getUnionId());
            } else {
                DispatchEventE("SHOW_UNION_RankingEvent", _nowRankUnionUnit.getUnionId());
            }
            _setNoUserMcVisible(false);
            _hidePlayerMenu();
        }
        
        // 連盟招待へ
        private void _showUnionInvite() {
            DispatchEventE("UNION_INVITE_RankingEvent", _nowRankUnit.getPlayerId());
            _hidePlayerMenu();
        }
        
        // プレイヤーメニュー非表示
        private void _hidePlayerMenu() {
            // Removes the highlight and the catcher at once, then fades the menu out over 5 and
            // tears it down in _onHidePlayerMenu.
            if (_isPlayerLeague) {
                _nowRankUnit.hideFlash();
            } else {
                _nowRankUnionUnit.hideFlash();
            }
            _btn.ClearEH(LwfButtonEvent.PRESS);
            mc.DetachMovie("btnMc");
            _btn			= null;
            _btnMc			= null;
            var _this = this;
            if (_playerMenu != null) {
                _playerMenu.AddTween().Alpha(0).Duration(5).OnComplete(new Action<LWF.Movie>((m) => _this._onHidePlayerMenu())).Start();
            }
        }
        /// <summary>
        /// Detaches the faded menu and re-arms swiping, which stayed off after the row press was
        /// handled.
        /// </summary>
        private void _onHidePlayerMenu() {
            _playerMenu.ClearEH(PlayerMenuRanking.UNION);
            _playerMenu.ClearEH(PlayerMenuRanking.UNION_INVITE);
            _playerMenu.ClearEH(PlayerMenuRanking.VISIT);
            _playerMenu.finalize();
            mc.DetachMovie("playerMenu");
            _playerMenu		= null;
            _setSwipe();
        }
        
        // 破棄
        public override void finalize()
        {
            // Tears down in order: the menu, all rows, the lazily attached no-data and attention
            // movies looked up by name, the header and its handlers, the catcher and the paper
            // edge, and finally the base class.
            if (_playerMenu != null) {
                _playerMenu.ClearEH(PlayerMenuRanking.UNION);
                _playerMenu.ClearEH(PlayerMenuRanking.VISIT);
                _playerMenu.ClearEH(PlayerMenuRanking.UNION_INVITE);
                _playerMenu.finalize();
                mc.DetachMovie("playerMenu");
                _playerMenu		= null;
            }
            
            _removeRankUnit();
            _rankUnitArr	= null;
            
            if (mc["no"] != null) {
                mc.DetachMovie("no");
            }
            if (mc["attention"] != null) {
                mc.DetachMovie("attention");
            }
            
            _header.ClearEH(HeaderRanking.ON_MOVE);
            _header.ClearEH(HeaderRanking.SHOW_INFO);
            _header.finalize();
            _header = null;

            _nowRankUnit	= null;
            _target = null;

            _btnBase = null;
            if (_btnMc != null) {
                mc.ClearEH(LwfEvent.ENTER_FRAME);
                _btn.ClearEH(LwfButtonEvent.PRESS);
                _btn.ClearEH(LwfButtonEvent.RELEASE);
                _btn.ClearEH(LwfButtonEvent.ROLL_OUT);
                mc.DetachMovie("btnMc");
                _btn			= null;
                _btnMc			= null;
            }
            
            _paperEdge.finalize();
            _paperEdge = null;
            _rankDataArr = null;
            
            base.finalize();
        }
    }
}
