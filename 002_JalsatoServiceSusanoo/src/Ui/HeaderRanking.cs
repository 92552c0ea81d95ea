/*
 * Shows a horizontal strip of league headers, one W_HEADER-wide slot per league, and lets the user
 * page through them with the back and next arrows or by swiping a header. init builds the strip
 * from player league data, and initUnion builds it from union league data plus one extra top
 * header placed after the rest. Both set _nowLeagueNum (counted from 1) and place each header
 * relative to it, so the current one sits at x 0. _goLeftHeader and _goRightHeader shift every
 * header by one slot with a tween, suspend input, and poll each frame through _countEF until the
 * tracked header reaches _goalX. _onMove then restores input and dispatches ON_MOVE, while
 * _isPlayerLeague decides which set of lists every method works on.
 */
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Ui
{
    internal class HeaderRanking : ViewBase
    {
        /// <summary>
        /// Dispatched by _onMove once a slide has finished and input is back; listeners can then
        /// read getNowLeagueNum or getNowLeagueId for the new position.
        /// </summary>
        public static string ON_MOVE = "ON_MOVE_HeaderRanking";

        /// <summary>
        /// Dispatched when any header fires ON_INFO; which header it came from is not passed along.
        /// </summary>
        public static string SHOW_INFO = "SHOW_INFO_HeaderRanking";

        private SubButton _btnArrowNext;

        private SubButton _btnArrowBack;

        private LWF.Movie _headerMaskSet;

        /// <summary>
        /// Parent movie, found inside _headerMaskSet, that every header is attached to and later
        /// detached from by name.
        /// </summary>
        private LWF.Movie _targetHeader;

        /// <summary>
        /// Player-mode headers in the order their init handlers ran; filled only by init.
        /// </summary>
        private ListEx<HeaderUnitRanking> _headerUnitArr;

        private ListEx<HeaderUnitUnionRanking> _headerUnionUnitArr;

        private HeaderUnitUnionTopRanking _headerUnionUnitTop;

        /// <summary>
        /// Union headers followed by the top header; its Length is the last league number in union
        /// mode, used by the bound checks in _goLeftHeader and _checkArrowEnable.
        /// </summary>
        private ListEx<object> _allUnionHeaderArr;

        private ListEx<LeagueData> _leagueDataArr;

        private ListEx<UnionLeagueData> _unionLeagueDataArr;

        /// <summary>
        /// Current league number counted from 1: getNowLeagueId reads index _nowLeagueNum - 1.
        /// </summary>
        private int _nowLeagueNum;

        /// <summary>
        /// Target x of the tracked header for the slide in progress; _countEF compares against it
        /// to detect the end of the move.
        /// </summary>
        private float _goalX;

        /// <summary>
        /// Tracked header in player mode; it is never set in union mode, where _countEF falls back
        /// to _headerUnionUnitTop.
        /// </summary>
        private HeaderUnitRanking _lastUnit;

        private HeaderUnitUnionRanking _lastUnionUnit;

        /// <summary>
        /// True after init and false after initUnion; it selects which header lists the other
        /// methods use.
        /// </summary>
        private bool _isPlayerLeague;

        /// <summary>
        /// Linkage names of the header movies that init and initUnion attach to _targetHeader.
        /// </summary>
        private string LINKAGE_HEADER = "_ranking_headerUnit";

        private string LINKAGE_UNION_HEADER = "_ranking_headerUnionUnit";

        private string LINKAGE_UNION_TOP_HEADER = "_ranking_headerUnionTopUnit";

        /// <summary>
        /// Width of one header slot; used both as the slide distance and as the visibility bound in
        /// _checkUnitVisible.
        /// </summary>
        private int W_HEADER = 800;

        public HeaderRanking(LWF.Movie mc)
			: base(mc)
        {
            // The back arrow goes to the previous league and the next arrow to the following one;
            // their press handlers are bound only later, by _checkArrowEnable.
            _btnArrowBack = new SubButton(this.mc.SearchMovieInstance("btnArrowBackRanking", true));
            _btnArrowNext = new SubButton(this.mc.SearchMovieInstance("btnArrowNextRanking", true));
            _headerMaskSet = this.mc.SearchMovieInstance("headerMaskSet", true);
            _targetHeader = _headerMaskSet.SearchMovieInstance("targetHeader", true);
        }



        /// <summary>
        /// Builds one HeaderUnitRanking per league entry by attaching a movie named "header" +
        /// index to _targetHeader, then shows both arrows and wires them for the starting position.
        /// firstLeagueNum is used as a 1-based index by getNowLeagueId, so a value outside 1 to the
        /// entry count makes that call index outside the list.
        /// </summary>
        public void init(ListEx<LeagueData> leagueDataArr, int firstLeagueNum)
        {
            _isPlayerLeague = true;
            _leagueDataArr = leagueDataArr;
            _nowLeagueNum = firstLeagueNum;
            HeaderRanking self = this;
            _headerUnitArr = new ListEx<HeaderUnitRanking>();
            int length = _leagueDataArr.Length;
            for (int i = 0; i < length; i++)
            {
                LeagueData leagueData = _leagueDataArr[i];
                LWF.Movie movie = _targetHeader;
                string pLinkage = LINKAGE_HEADER;
                string pInstanceName = "header" + i;
                int pZ = -1;
                // The init handler wraps the attached movie, subscribes its swipe and info events,
                // fills it from this entry's data and places it in its slot.
                System.Action<LWF.Movie> pOnInitHandler = delegate (LWF.Movie a)
                {
                    HeaderUnitRanking headerUnitRanking = new HeaderUnitRanking(a);
                    // Header swipes drive the slide directly: GO_LEFT comes from a leftward swipe
                    // and advances to the next league.
                    headerUnitRanking.AddEH(HeaderUnitRanking.GO_LEFT, delegate
                    {
                        self._goLeftHeader();
                    });
                    headerUnitRanking.AddEH(HeaderUnitRanking.GO_RIGHT, delegate
                    {
                        self._goRightHeader();
                    });
                    headerUnitRanking.AddEH(HeaderUnitRanking.ON_INFO, delegate
                    {
                        self._showInfoHeader();
                    });
                    headerUnitRanking.init(leagueData.LeagueName, leagueData.LeagueJName, leagueData.TrophyNumMin, leagueData.TrophyNumMax, leagueData.BonusOrbNum, leagueData.BonusMateriaNum, 
						leagueData.IsSelf, leagueData.IsPreSelection3);
                    // Slot formula x = W_HEADER * (i - _nowLeagueNum + 1): with _nowLeagueNum 2,
                    // indices 0, 1 and 2 land at -800, 0 and 800.
                    headerUnitRanking.setX((float)(self.W_HEADER * (i - self._nowLeagueNum + 1)));
                    ((List<HeaderUnitRanking>)self._headerUnitArr).Add(headerUnitRanking);
                };
                movie.AttachMovie(pLinkage, pInstanceName, pZ, false, null, pOnInitHandler, null, null, null, null);
            }
            // Only headers within one slot of x 0 start visible.
            _checkUnitVisible();
            _btnArrowNext.setVisible(true);
            _btnArrowBack.setVisible(true);
            // Disables back on the first league and next on the last, and binds press handlers for
            // whichever arrows remain enabled.
            _checkArrowEnable();
        }

        /// <summary>
        /// Union counterpart of init: it builds one HeaderUnitUnionRanking per remaining entry,
        /// then one HeaderUnitUnionTopRanking from topUnionLeagueData in the slot after them.
        /// </summary>
        public void initUnion(ListEx<UnionLeagueData> unionLeagueDataArr, TopUnionLeagueData topUnionLeagueData, int firstLeagueNum)
        {
            _isPlayerLeague = false;
            ((List<UnionLeagueData>)unionLeagueDataArr).RemoveAt(unionLeagueDataArr.Count - 1);
            _unionLeagueDataArr = unionLeagueDataArr;
            _nowLeagueNum = firstLeagueNum;

            HeaderRanking self = this;
            _headerUnionUnitArr = new ListEx<HeaderUnitUnionRanking>();
            _allUnionHeaderArr = new ListEx<object>();
            int length = _unionLeagueDataArr.Length;
            // i is declared outside the loop so that after the loop it equals the entry count,
            // which the top header's handler uses as its slot index.
            int i;
            for (i = 0; i < length; i++)
            {
                UnionLeagueData leagueData = _unionLeagueDataArr[i];
                LWF.Movie movie = _targetHeader;
                string pLinkage = LINKAGE_UNION_HEADER;
                string pInstanceName = "header" + i;
                int pZ = -1;
                System.Action<LWF.Movie> pOnInitHandler = delegate (LWF.Movie a)
                {
                    HeaderUnitUnionRanking headerUnitRanking = new HeaderUnitUnionRanking(a);
                    headerUnitRanking.AddEH(HeaderUnitUnionRanking.GO_LEFT, delegate
                    {
                        self._goLeftHeader();
                    });
                    headerUnitRanking.AddEH(HeaderUnitUnionRanking.GO_RIGHT, delegate
                    {
                        self._goRightHeader();
                    });
                    headerUnitRanking.AddEH(HeaderUnitUnionRanking.ON_INFO, delegate
                    {
                        self._showInfoHeader();
                    });
                    headerUnitRanking.init(leagueData.LeagueName, leagueData.LeagueJName, leagueData.BonusOrbNum, leagueData.BonusMateriaNum, leagueData.RestTime, leagueData.IsSelf, 
						leagueData.IsPreSelection3);
                    headerUnitRanking.setX((float)(self.W_HEADER * (i - self._nowLeagueNum + 1)));
                    ((List<HeaderUnitUnionRanking>)self._headerUnionUnitArr).Add(headerUnitRanking);
                    ((List<object>)self._allUnionHeaderArr).Add(headerUnitRanking);
                };
                movie.AttachMovie(pLinkage, pInstanceName, pZ, false, null, pOnInitHandler, null, null, null, null);
            }
            LWF.Movie movie2 = _targetHeader;
            string pLinkage2 = LINKAGE_UNION_TOP_HEADER;
            string pInstanceName2 = "topHeader";
            int pZ2 = -1;
            System.Action<LWF.Movie> pOnInitHandler2 = delegate (LWF.Movie a)
            {
                self._headerUnionUnitTop = new HeaderUnitUnionTopRanking(a);
                self._headerUnionUnitTop.AddEH(HeaderUnitUnionTopRanking.GO_LEFT, delegate
                {
                    self._goLeftHeader();
                });
                self._headerUnionUnitTop.AddEH(HeaderUnitUnionTopRanking.GO_RIGHT, delegate
                {
                    self._goRightHeader();
                });
                self._headerUnionUnitTop.AddEH(HeaderUnitUnionTopRanking.ON_INFO, delegate
                {
                    self._showInfoHeader();
                });
                self._headerUnionUnitTop.init(topUnionLeagueData.LeagueId, topUnionLeagueData.LeagueName, topUnionLeagueData.LeagueJName, topUnionLeagueData.BonusOrbNum, 
					topUnionLeagueData.BonusMateriaNum, topUnionLeagueData.RestTime, topUnionLeagueData.BonusDataArr, topUnionLeagueData.IsSelf, topUnionLeagueData.IsPreSelection3);
                // With i equal to the entry count, the top header sits one slot right of the last
                // union header: 3 entries and _nowLeagueNum 1 give 800 * (3 - 1 + 1) = 2400.
                self._headerUnionUnitTop.setX((float)(self.W_HEADER * (i - self._nowLeagueNum + 1)));
                ((List<object>)self._allUnionHeaderArr).Add(self._headerUnionUnitTop);
            };
            movie2.AttachMovie(pLinkage2, pInstanceName2, pZ2, false, null, pOnInitHandler2, null, null, null, null);
            _checkUnitVisible();
            _btnArrowNext.setVisible(true);
            _btnArrowBack.setVisible(true);
            _checkArrowEnable();
        }

        /// <summary>
        /// Advances to the next league by moving every header one slot left, which brings the
        /// header on the right to x 0. It is reached from a left swipe on a header and from the
        /// next arrow.
        /// </summary>
        private void _goLeftHeader()
        {
            // Already on the last league (the header count in player mode, or union headers plus
            // the top header in union mode), so nothing moves.
            if ((_headerUnitArr != null && _nowLeagueNum == _headerUnitArr.Length && _isPlayerLeague) || (_allUnionHeaderArr != null && _nowLeagueNum == _allUnionHeaderArr.Length 
			                                                                                             && !_isPlayerLeague))
            {
                return;
            }

            // _nowLeagueNum changes before the tween starts, so getNowLeagueNum already reports
            // the new league while the headers are still moving.
            _nowLeagueNum++;
            HeaderRanking self = this;
            // The arrows are hidden and the header events cleared for the whole slide, so no
            // second slide can start until _onMove restores them.
            _btnArrowBack.setVisible(false);
            _btnArrowNext.setVisible(false);

            if (_isPlayerLeague)
            {
                int length = _headerUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitRanking unit = _headerUnitArr[i];
                    unit.ClearEH(HeaderUnitRanking.GO_LEFT);
                    unit.ClearEH(HeaderUnitRanking.GO_RIGHT);
                    unit.ClearEH(HeaderUnitRanking.ON_INFO);
                    // Both branches start the same tween; only the last header is also remembered,
                    // with its target x, for _countEF.
                    if (i < length - 1)
                    {
                        // Every slide in this class uses the same Duration(7), in the tween
                        // library's own units.
                        unit.AddTween().X(unit.getX() - (float)W_HEADER).Duration(7).Start();
                    }
                    else
                    {
                        unit.AddTween().X(unit.getX() - (float)W_HEADER).Duration(7).Start();
                        _lastUnit = unit;
                        _goalX = unit.getX() - (float)W_HEADER;
                    }
                }
            }
            else
            {
                int max = _headerUnionUnitArr.Length;
                for (int i = 0; i < max; i++)
                {
                    HeaderUnitUnionRanking unit = _headerUnionUnitArr[i];
                    unit.ClearEH(HeaderUnitUnionRanking.GO_LEFT);
                    unit.ClearEH(HeaderUnitUnionRanking.GO_RIGHT);
                    unit.ClearEH(HeaderUnitUnionRanking.ON_INFO);
                    unit.AddTween().X(unit.getX() - (float)W_HEADER).Duration(7).Start();
                }
                // The top header is kept apart from the list and is the header tracked in union
                // mode.
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionTopRanking.GO_LEFT);
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionTopRanking.GO_RIGHT);
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionTopRanking.ON_INFO);
                _headerUnionUnitTop.AddTween().X(_headerUnionUnitTop.getX() - (float)W_HEADER).Duration(7).Start();
                _goalX = _headerUnionUnitTop.getX() - (float)W_HEADER;
            }
            // On each frame of the slide, this refreshes visibility so that headers entering the
            // range appear, and checks whether the tracked header has arrived.
            AddEH(LwfEvent.ENTER_FRAME, delegate
            {
                self._checkUnitVisible();
                self._countEF(self);
            });
        }

        /// <summary>
        /// Mirror of _goLeftHeader: it goes back one league by moving every header one slot right.
        /// It is reached from a right swipe and from the back arrow, and does nothing on league 1.
        /// </summary>
        private void _goRightHeader()
        {
            if (_nowLeagueNum == 1)
            {
                return;
            }

            _nowLeagueNum--;
            HeaderRanking self = this;
            _btnArrowBack.setVisible(false);
            _btnArrowNext.setVisible(false);

            if (_isPlayerLeague)
            {
                int length = _headerUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitRanking unit = _headerUnitArr[i];
                    unit.ClearEH(HeaderUnitRanking.GO_LEFT);
                    unit.ClearEH(HeaderUnitRanking.GO_RIGHT);
                    unit.ClearEH(HeaderUnitRanking.ON_INFO);
                    if (i < length - 1)
                    {
                        unit.AddTween().X(unit.getX() + (float)W_HEADER).Duration(7).Start();
                    }
                    else
                    {
                        unit.AddTween().X(unit.getX() + (float)W_HEADER).Duration(7).Start();
                        _lastUnit = unit;
                        _goalX = unit.getX() + (float)W_HEADER;
                    }
                }
            }
            else
            {
                int length = _headerUnionUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitUnionRanking unit = _headerUnionUnitArr[i];
                    unit.ClearEH(HeaderUnitUnionRanking.GO_LEFT);
                    unit.ClearEH(HeaderUnitUnionRanking.GO_RIGHT);
                    unit.ClearEH(HeaderUnitUnionRanking.ON_INFO);
                    unit.AddTween().X(unit.getX() + (float)W_HEADER).Duration(7).Start();
                }
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionTopRanking.GO_LEFT);
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionTopRanking.GO_RIGHT);
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionTopRanking.ON_INFO);
                _headerUnionUnitTop.AddTween().X(_headerUnionUnitTop.getX() + (float)W_HEADER).Duration(7).Start();
                _goalX = _headerUnionUnitTop.getX() + (float)W_HEADER;
            }
            AddEH(LwfEvent.ENTER_FRAME, delegate
            {
                self._checkUnitVisible();
                self._countEF(self);
            });
        }

        /// <summary>
        /// Ends the slide once the tracked header's x equals _goalX exactly; that header is
        /// _lastUnit in player mode and otherwise the top header. Until the tween leaves it at that
        /// exact value, the check runs again every frame.
        /// </summary>
        private void _countEF(HeaderRanking self)
        {
            if (_lastUnit != null)
            {
                if (self._lastUnit.getX() == self._goalX)
                {
                    // Removing the frame handler here stops the check from firing again once
                    // _onMove takes over.
                    self.ClearEH(LwfEvent.ENTER_FRAME);
                    self._onMove();
                }
            }
            else if (_headerUnionUnitTop != null)
            {
                if (self._headerUnionUnitTop.getX() == self._goalX)
                {
                    self.ClearEH(LwfEvent.ENTER_FRAME);
                    self._onMove();
                }
            }
        }

        /// <summary>
        /// Restores what a slide suspended: it re-subscribes every header's swipe and info events,
        /// refreshes visibility, shows the arrows and rebinds them for the new _nowLeagueNum, then
        /// notifies listeners with ON_MOVE.
        /// </summary>
        private void _onMove()
        {
            HeaderRanking self = this;
            ClearEH(LwfEvent.ENTER_FRAME);
            if (_isPlayerLeague)
            {
                int length = _headerUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitRanking unit = _headerUnitArr[i];
                    // The slide cleared these handlers, so adding them back here leaves each
                    // header with one handler per event.
                    unit.AddEH(HeaderUnitRanking.GO_LEFT, delegate
                    {
                        self._goLeftHeader();
                    });
                    unit.AddEH(HeaderUnitRanking.GO_RIGHT, delegate
                    {
                        self._goRightHeader();
                    });
                    unit.AddEH(HeaderUnitRanking.ON_INFO, delegate
                    {
                        self._showInfoHeader();
                    });
                }
            }
            else
            {
                int max = _headerUnionUnitArr.Length;
                for (int i = 0; i < max; i++)
                {
                    HeaderUnitUnionRanking unit = _headerUnionUnitArr[i];
                    unit.AddEH(HeaderUnitUnionRanking.GO_LEFT, delegate
                    {
                        self._goLeftHeader();
                    });
                    unit.AddEH(HeaderUnitUnionRanking.GO_RIGHT, delegate
                    {
                        self._goRightHeader();
                    });
                    unit.AddEH(HeaderUnitUnionRanking.ON_INFO, delegate
                    {
                        self._showInfoHeader();
                    });
                }
                _headerUnionUnitTop.AddEH(HeaderUnitUnionTopRanking.GO_LEFT, delegate
                {
                    self._goLeftHeader();
                });
                _headerUnionUnitTop.AddEH(HeaderUnitUnionTopRanking.GO_RIGHT, delegate
                {
                    self._goRightHeader();
                });
                _headerUnionUnitTop.AddEH(HeaderUnitUnionTopRanking.ON_INFO, delegate
                {
                    self._showInfoHeader();
                });
            }
            _checkUnitVisible();
            _btnArrowBack.setVisible(true);
            _btnArrowNext.setVisible(true);
            _checkArrowEnable();
            DispatchE(ON_MOVE);
        }

        public int getNowLeagueNum()
        {
            return _nowLeagueNum;
        }

        /// <summary>
        /// Returns the id of the current league. Player mode indexes _leagueDataArr at
        /// _nowLeagueNum - 1. In union mode the slot after the remaining entries is the top header:
        /// 4 entries passed to initUnion leave 3, so league 4 returns the top header's LeagueId,
        /// while leagues 1 to 3 read the list.
        /// </summary>
        public uint getNowLeagueId()
        {
            if (_isPlayerLeague)
            {
                return _leagueDataArr[getNowLeagueNum() - 1].LeagueId;
            }
            if (_nowLeagueNum == _unionLeagueDataArr.Length + 1)
            {
                return _headerUnionUnitTop.LeagueId;
            }
            return _unionLeagueDataArr[_nowLeagueNum - 1].LeagueId;
        }

        /// <summary>
        /// Forwards a header's ON_INFO to listeners of this view as SHOW_INFO.
        /// </summary>
        private void _showInfoHeader()
        {
            DispatchE(SHOW_INFO);
        }

        /// <summary>
        /// Shows a header only while its x lies in the inclusive range -W_HEADER to W_HEADER. At
        /// rest that covers the current header and its neighbours at -800, 0 and 800; a header at
        /// 1600 stays hidden until a slide brings it to 800.
        /// </summary>
        private void _checkUnitVisible()
        {
            if (_isPlayerLeague)
            {
                int length = _headerUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitRanking unit = _headerUnitArr[i];
                    if (unit.getX() >= -(float)W_HEADER && unit.getX() <= (float)W_HEADER)
                    {
                        unit.setVisible(true);
                    }
                    else
                    {
                        unit.setVisible(false);
                    }
                }
            }
            else
            {
                int length = _headerUnionUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitUnionRanking unit = _headerUnionUnitArr[i];
                    if (unit.getX() >= -(float)W_HEADER && unit.getX() <= (float)W_HEADER)
                    {
                        unit.setVisible(true);
                    }
                    else
                    {
                        unit.setVisible(false);
                    }
                }
                if (_headerUnionUnitTop.getX() >= -(float)W_HEADER && _headerUnionUnitTop.getX() <= (float)W_HEADER)
                {
                    _headerUnionUnitTop.setVisible(true);
                }
                else
                {
                    _headerUnionUnitTop.setVisible(false);
                }
            }
        }

        /// <summary>
        /// Clears both arrows' PRESS handlers first, so calling this after every slide does not
        /// stack handlers. Back is disabled on league 1 and otherwise calls _goRightHeader; next is
        /// disabled on the last league and otherwise calls _goLeftHeader.
        /// </summary>
        private void _checkArrowEnable()
        {
            HeaderRanking self = this;
            _btnArrowBack.ClearEH(SubButton.PRESS);
            _btnArrowNext.ClearEH(SubButton.PRESS);
            if (_nowLeagueNum == 1)
            {
                _btnArrowBack.disable();
            }
            else
            {
                _btnArrowBack.AddEH(SubButton.PRESS, delegate
                {
                    self._goRightHeader();
                });
                _btnArrowBack.enable();
            }
            // In union mode the top header counts as a league, so the last league number is the
            // remaining union entries plus 1.
            if ((_isPlayerLeague && _headerUnitArr != null && _nowLeagueNum == _headerUnitArr.Length) || (!_isPlayerLeague && _allUnionHeaderArr != null && _nowLeagueNum 
			                                                                                              == _allUnionHeaderArr.Length))
            {
                _btnArrowNext.disable();
            }
            else
            {
                _btnArrowNext.AddEH(SubButton.PRESS, delegate
                {
                    self._goLeftHeader();
                });
                _btnArrowNext.enable();
            }
        }

        /// <summary>
        /// Tears down in order: it stops any slide in progress, unbinds and hides the arrows, then
        /// finalizes each header and detaches it by the name it was attached under. The lists are
        /// set to null afterwards.
        /// </summary>
        public override void finalize()
        {
            ClearEH(LwfEvent.ENTER_FRAME);
            _btnArrowBack.ClearEH(SubButton.PRESS);
            _btnArrowNext.ClearEH(SubButton.PRESS);
            _btnArrowBack.setVisible(false);
            _btnArrowNext.setVisible(false);
            if (_headerUnitArr != null)
            {
                int length = _headerUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitRanking obj = _headerUnitArr[i];
                    if (obj != null)
                    {
                        obj.ClearEH(HeaderUnitRanking.GO_LEFT);
                        obj.ClearEH(HeaderUnitRanking.GO_RIGHT);
                        obj.ClearEH(HeaderUnitRanking.ON_INFO);
                        obj.finalize();
                        _targetHeader.DetachMovie("header" + i);
                        obj = null;
                    }
                }
                _headerUnitArr = null;
            }
            if (_headerUnionUnitArr != null)
            {
                int length = _headerUnionUnitArr.Length;
                for (int i = 0; i < length; i++)
                {
                    HeaderUnitUnionRanking obj = _headerUnionUnitArr[i];
                    if (obj != null)
                    {
                        obj.ClearEH(HeaderUnitUnionRanking.GO_LEFT);
                        obj.ClearEH(HeaderUnitUnionRanking.GO_RIGHT);
                        obj.ClearEH(HeaderUnitUnionRanking.ON_INFO);
                        obj.finalize();
                        _targetHeader.DetachMovie("header" + i);
                        obj = null;
                    }
                }
                _headerUnionUnitArr = null;
            }
            if (_headerUnionUnitTop != null)
            {
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionRanking.GO_LEFT);
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionRanking.GO_RIGHT);
                _headerUnionUnitTop.ClearEH(HeaderUnitUnionRanking.ON_INFO);
                _headerUnionUnitTop.finalize();
            }
            // "topHeader" is detached whether or not initUnion ran.
            _targetHeader.DetachMovie("topHeader");
            _targetHeader = null;
            _headerMaskSet = null;
            base.finalize();
        }
    }
}
