/*
 * Lists a private lobby's players as rows spaced UNIT_H apart in _target, keeps their ready marks
 * and data current, and shows invite buttons while fewer than four rows exist. Each row is a movie
 * attached as "unit" + id, and each UnitUserLobby keeps that id and its player id. Lookups go by
 * player id, detaching goes by id. Whenever rows are added or removed, _setEnableBtnInvite
 * re-registers or hides the invite buttons and _setVisibleLine updates the four separator lines. A
 * row's ON_SOLDIER_DETAIL is forwarded as this view's ON_SOLDIER_DETAIL with the player id.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
    class UserPrivateLobby : ViewBase
    {
        private SubButton _btnInviteUnion;
        private SubButton _btnInviteFriend;
        /// <summary>
        /// Caption shown and hidden together with the invite buttons.
        /// </summary>
        private LWF.Movie _txtMc;
        private LWF.Movie _target;
        private ListEx<UnitUserLobby> _unitArr;

        private string LINKAGE_UNIT = "_lobby__user_unitLobby";

        /// <summary>
        /// Vertical step between rows; init places row index i at UNIT_H * i, for example 139 for i
        /// = 2.
        /// </summary>
        private float UNIT_H = 69.5f;

        private LWF.Movie _line1;

        private LWF.Movie _line2;

        private LWF.Movie _line3;

        private LWF.Movie _line4;

        /// <summary>
        /// The four separator lines in order, indexed by _setVisibleLine.
        /// </summary>
        private ListEx<LWF.Movie> _lineArr;

        public UserPrivateLobby(LWF.Movie mc) : base(mc)
        {
            _btnInviteFriend = new SubButton(this.mc.SearchMovieInstance("btnInviteFriendLobby", true));
            _btnInviteUnion = new SubButton(this.mc.SearchMovieInstance("btnInviteUnionLobby", true));
            _txtMc = this.mc.SearchMovieInstance("txtMc", true);
            _target = this.mc.SearchMovieInstance("target", true);
            _line1 = this.mc.SearchMovieInstance("line1", true);
            _line2 = this.mc.SearchMovieInstance("line2", true);
            _line3 = this.mc.SearchMovieInstance("line3", true);
            _line4 = this.mc.SearchMovieInstance("line4", true);
            var self = this;
            ListEx<LWF.Movie> lineArr = new ListEx<LWF.Movie>
            {
                _line1,
                _line2,
                _line3,
                _line4
            };
            self._lineArr = lineArr;
        }

        public static string ON_SOLDIER_DETAIL = "ON_SOLDIER_DETAIL_UserPrivateLobby";

        public static string INVITE_UNION = "INVITE_UNION_UserPrivateLobby";

        public static string INVITE_FRIEND = "INVITE_FRIEND_UserPrivateLobby";

        /// <summary>
        /// Starts a fresh _unitArr and attaches one row per entry. Rows join _unitArr in their load
        /// callbacks, so the invite and line updates below count the rows added by then.
        /// </summary>
        public void init(ListEx<LobbyUserData> userDataArr)
        {
            var self = this;
            this._unitArr = new ListEx<UnitUserLobby>();
            var count = userDataArr.Length;
            {
                var index = 0;
                while (index < count)
                {
                    var userData = userDataArr[index];
                    var target = _target;
                    var onLoad = (Action<LWF.Movie>)delegate (LWF.Movie unitMc)
                    {
                        UnitUserLobby unit = new UnitUserLobby(unitMc);
                        // unit.init receives index as the row id; removeUser and finalize later
                        // rebuild the instance name as "unit" + getID().
                        unit.init(index, userData.PlayerId, userData.UserName, userData.IsSelf, userData.IsReady, userData.LeagueName, userData.LordNum, userData.SoldierNum, userData.TrophyNum);
                        unit.AddEH(UnitUserLobby.ON_SOLDIER_DETAIL, delegate
                        {
                            // The event arguments arrive as an object array in LWF.Movie.args, and
                            // element 1 is read as the player id.
                            self._onSoldierDetail((ulong)((object[])LWF.Movie.args)[1]);
                        });
                        unit.addBtnEventPrivate();
                        unit.setY(UNIT_H * index);
                        _unitArr.Add(unit);
                    };

                    target.AttachMovie(LINKAGE_UNIT, "unit" + index, -1, false, null, onLoad, null, null, null, null);
                    index++;
                }
            }

            _setEnableBtnInvite();
            _setVisibleLine();
        }

        /// <summary>
        /// Re-dispatches with the event name first and the id second, the same layout this class
        /// reads from row events.
        /// </summary>
        private void _onSoldierDetail(ulong id)
        {
            DispatchEventE(new object[]
                         {
                ON_SOLDIER_DETAIL,
                id
            });
        }

        /// <summary>
        /// Marks only the first row with a matching player id; an unknown id changes nothing.
        /// setUnReady works the same way.
        /// </summary>
        public void setReady(ulong playerId)
        {
            int count = _unitArr.Length;
            for (int i = 0; i < count; i++)
            {
                UnitUserLobby unit = _unitArr[i];
                if (unit.getPlayerId() == playerId)
                {
                    unit.setReady();
                    break;
                }
            }
        }

        public void setUnReady(ulong playerId)
        {
            int count = _unitArr.Length;
            for (int i = 0; i < count; i++)
            {
                UnitUserLobby unit = _unitArr[i];
                if (unit.getPlayerId() == playerId)
                {
                    unit.setUnReady();
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the last row, so at least one row must exist. The new row gets the last id plus 1
        /// and sits UNIT_H below it; example: last id 2 at y 139 gives id 3 at y 208.5.
        /// </summary>
        public void addUser(LobbyUserData userData)
        {
            var self = this;
            var lastUnit = _unitArr[_unitArr.Length - 1];
            var id = lastUnit.getID() + 1;
            var target = _target;
            Action<LWF.Movie> onLoad = delegate (LWF.Movie unitMc)
            {
                UnitUserLobby unit = new UnitUserLobby(unitMc);
                unit.init(id, userData.PlayerId, userData.UserName, userData.IsSelf, userData.IsReady, userData.LeagueName, userData.LordNum, userData.SoldierNum, userData.TrophyNum);
                unit.AddEH(UnitUserLobby.ON_SOLDIER_DETAIL, delegate
                {
                    self._onSoldierDetail((ulong)((object[])LWF.Movie.args)[1]);
                });
                unit.addBtnEventPrivate();
                unit.setY(lastUnit.getY() + UNIT_H);
                _unitArr.Add(unit);
                // The invite and line state refresh inside the callback because the row count
                // changes only once the movie has loaded.
                _setEnableBtnInvite();
                _setVisibleLine();
            };

            target.AttachMovie(LINKAGE_UNIT, "unit" + id, -1, false, null, onLoad, null, null, null, null);
        }

        /// <summary>
        /// Like addUser, but the row is set up by initBlank and gets no detail handler or button
        /// events.
        /// </summary>
        public void addBlankUser(LobbyUserData userData)
        {
            var lastUnit = _unitArr[_unitArr.Length - 1];
            var id = lastUnit.getID() + 1;
            var target = _target;
            Action<LWF.Movie> onLoad = delegate (LWF.Movie unitMc)
            {
                UnitUserLobby unit = new UnitUserLobby(unitMc);
                unit.initBlank(id, userData.PlayerId, userData.UserName, userData.IsReady);
                unit.setY(lastUnit.getY() + UNIT_H);
                _unitArr.Add(unit);
                _setEnableBtnInvite();
                _setVisibleLine();
            };

            target.AttachMovie(LINKAGE_UNIT, "unit" + id, -1, false, null, onLoad, null, null, null, null);
        }

        /// <summary>
        /// Updates the first row with a matching player id and clears its detail handler before
        /// adding it again, so repeated updates keep a single handler. No match leaves everything
        /// unchanged.
        /// </summary>
        public void updateUser(LobbyUserData userData)
        {
            var self = this;
            int count = _unitArr.Length;
            for (int i = 0; i < count; i++)
            {
                var unit = _unitArr[i];
                if (unit.getPlayerId() == userData.PlayerId)
                {
                    unit.update(userData.UserName, userData.IsReady, userData.LeagueName, userData.LordNum, userData.SoldierNum, userData.TrophyNum);
                    unit.ClearEH(UnitUserLobby.ON_SOLDIER_DETAIL);
                    unit.AddEH(UnitUserLobby.ON_SOLDIER_DETAIL, delegate
                    {
                        self._onSoldierDetail((ulong)((object[])LWF.Movie.args)[1]);
                    });
                    unit.addBtnEventPrivate();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the list position of the first matching row, or -1 when none matches.
        /// </summary>
        private int _getIndexByPlayerId(ulong playerId)
        {
            for (int i = 0; i < _unitArr.Length; i++)
            {
                UnitUserLobby unit = _unitArr[i];
                if (unit.getPlayerId() == playerId)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Detaches by the row's stored id, not its list position, because ids from addUser keep
        /// rising and stop matching positions after a removal.
        /// </summary>
        public void removeUser(ulong playerId)
        {
            bool isRemoved = false;
            int index = _getIndexByPlayerId(playerId);
            if (index >= 0)
            {
                UnitUserLobby unit = _unitArr[index];
                if (unit != null)
                {
                    int id = unit.getID();
                    unit.finalize();
                    unit = null;
                    _target.DetachMovie("unit" + id);
                    _unitArr.RemoveAt(index);
                    isRemoved = true;
                }
            }

            if (isRemoved)
            {
                // Every row from the removed position onward slides up by UNIT_H in a tween of
                // duration 6, and rows above it stay. Example: removing position 1 of 4 moves the
                // two rows that were below it.
                for (int i = 0; i < _unitArr.Length; i++)
                {
                    if (i >= index)
                    {
                        var movedUnit = _unitArr[i];
                        float newY = movedUnit.getY() - UNIT_H;
                        movedUnit.AddTween().Y(newY).Duration(6).Start();
                    }
                }
                _setEnableBtnInvite();
                _setVisibleLine();
            }
        }

        /// <summary>
        /// Clears both handlers first and adds them back only while fewer than four rows exist, so
        /// repeated calls keep one handler per button. At four or more rows the caption and both
        /// buttons are hidden and disabled.
        /// </summary>
        private void _setEnableBtnInvite()
        {
            int count = _unitArr.Length;
            _btnInviteFriend.ClearEH(SubButton.PRESS);
            _btnInviteUnion.ClearEH(SubButton.PRESS);
            var self = this;
            if (count < 4)
            {
                _btnInviteFriend.AddEH(SubButton.PRESS, delegate
                {
                    self.DispatchE(INVITE_FRIEND);
                });
                _btnInviteFriend.enable();
                _btnInviteUnion.AddEH(SubButton.PRESS, delegate
                {
                    self.DispatchE(INVITE_UNION);
                });
                _btnInviteUnion.enable();
                _btnInviteFriend.setVisible(true);
                _btnInviteUnion.setVisible(true);
                _txtMc.Visible = true;
            }
            else
            {
                _txtMc.Visible = false;
                _btnInviteFriend.disable();
                _btnInviteFriend.setVisible(false);
                _btnInviteUnion.disable();
                _btnInviteUnion.setVisible(false);
            }
        }

        private void _setVisibleLine()
        {
            int count = _unitArr.Length;
            for (int i = 0; i < 4; i++)
            {
                LWF.Movie line = _lineArr[i];
                if (i < count - 1)
                {
                    line.Visible = false;
                }
                else
                {
                    line.Visible = true;
                }
            }
        }

        /// <summary>
        /// Changes only the enabled state; visibility and handlers set by _setEnableBtnInvite stay
        /// as they are.
        /// </summary>
        public void ChangeButtonsState(bool enable)
        {
            if (enable)
            {
                _btnInviteFriend.enable();
                _btnInviteUnion.enable();
            }
            else
            {
                _btnInviteFriend.disable();
                _btnInviteUnion.disable();
            }
        }

        /// <summary>
        /// Each row's detail handler is removed before the row is finalized and its "unit" + id
        /// movie detached.
        /// </summary>
        public override void finalize()
        {
            int count = _unitArr.Length;
            for (int i = 0; i < count; i++)
            {
                var unit = _unitArr[i];
                unit.ClearEH(UnitUserLobby.ON_SOLDIER_DETAIL);
                int id = unit.getID();
                unit.finalize();
                _target.DetachMovie("unit" + id);
                unit = null;
            }

            _unitArr = null;
            _target = null;
            _line1 = null;
            _line2 = null;
            _line3 = null;
            _line4 = null;
            _lineArr = null;
            _btnInviteFriend.ClearEH(SubButton.PRESS);
            _btnInviteFriend.finalize();
            _btnInviteFriend = null;
            _btnInviteUnion.ClearEH(SubButton.PRESS);
            _btnInviteUnion.finalize();
            _btnInviteUnion = null;
            _txtMc = null;
            base.finalize();
        }
    }
}
