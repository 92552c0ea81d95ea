/*
 * Controls a collapsible menu of seven entry buttons, each with a new-item badge, behind an arrow
 * button, and shows a total badge while the menu is collapsed. Opening and closing run on the
 * clip's timeline: a press plays the open or close label, and the ON_OPEN or ON_CLOSE event, fired
 * when that animation ends, stops the clip and re-arms the arrow for the opposite action. Every
 * press handler returns if interaction is blocked, otherwise sets a fresh block, may consult the
 * tutorial, then dispatches a UiEvent. The enable flags remember setEnable choices so enableBtns
 * can restore them.
 */
using LWF;
using Jalsato.Service.Susanoo.Tutorial;

using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class ExpansionMenu : ViewBase
	{
		/// <summary>
		/// The arrow's handler is swapped on each state change: an open handler while collapsed, a
		/// close handler while open, and none while animating.
		/// </summary>
		private SubButton _btnArrow;
		private ButtonExpantionMenu _btnOption;
		private ButtonExpantionMenu _btnFriend;
		private ButtonExpantionMenu _btnInfo;
		private ButtonExpantionMenu _btnMission;
		private ButtonExpantionMenu _btnRanking;
		private ButtonExpantionMenu _btnBattleLog;
		private ButtonExpantionMenu _btnItem;
		
		private LWF.Movie _newNumView;
		private NumDigit3 _num;
		
		/// <summary>
		/// True when the last total badge count was zero; it stops _onCloseMenu from showing the
		/// badge again after the menu folds.
		/// </summary>
		private bool _isO;
		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public ExpansionMenu(LWF.Movie mc) : base(mc)
		{
			_btnArrow = new SubButton(mc.SearchMovieInstance("btnArrowUIExpand"));
			_btnOption = new ButtonExpantionMenu(mc. SearchMovieInstance("btnOptionUIExpand"));
			_btnFriend = new ButtonExpantionMenu(mc.SearchMovieInstance("btnFriendUIExpand"));
			_btnInfo = new ButtonExpantionMenu(mc.SearchMovieInstance("btnInfoUIExpand"));
			_btnMission = new ButtonExpantionMenu(mc.SearchMovieInstance("btnMissionUIExpand"));
			_btnRanking = new ButtonExpantionMenu(mc.SearchMovieInstance("btnRankingUIExpand"));
			_btnBattleLog = new ButtonExpantionMenu(mc.SearchMovieInstance("btnBattleLogUIExpand"));
			_btnItem = new ButtonExpantionMenu(mc.SearchMovieInstance("btnItemUIExpand"));

			_newNumView = mc.SearchMovieInstance("newNumView");
			_num = new NumDigit3(_newNumView.SearchMovieInstance("num"));
		}

		/// <summary>
		/// Frame labels of the menu timeline: close and open are played from, and onClose is the
		/// collapsed resting frame that init jumps to.
		/// </summary>
		private string FRAME_CLOSE = "close";
		private string FRAME_ONCLOSE = "onClose";
		private string FRAME_OPEN = "open";

		/// <summary>
		/// Names of timeline events fired when the open or close animation finishes; a handler is
		/// set for one cycle and cleared when it arrives.
		/// </summary>
		private string ON_CLOSE = "onClose_ExpantionMenu";
		private string ON_OPEN = "onOpen_ExpantionMenu";

		/// <summary>
		/// Per-button flags set to true when the menu opens and overwritten by setEnable;
		/// enableBtns reads them so it re-enables only the buttons left enabled.
		/// </summary>
		private bool _isOpen = false;
		private bool _isEnableItem = false;
		private bool _isEnableOption = false;
		private bool _isEnableFriend = false;
		private bool _isEnableMission = false;
		private bool _isEnableInfo = false;
		private bool _isEnableRanking = false;
		private bool _isEnableBattleLog = false;

		// メニュー初期化
		public void init()
		{
		    _isOpen = false;
			// Starts collapsed without playing; the entry buttons get no handlers until the menu
			// opens.
			mc.GotoAndStop(FRAME_ONCLOSE);

			// The first arrow handler opens the menu only when no interaction block is active and
			// the tutorial does not skip the SubMenu event, and it reports that event before
			// opening.
			_btnArrow.AddEH(SubButton.PRESS, () => {
				if (ViewEngine.GetInstance().IsInteractionBlocked) {
					return;
				}
				// The block is set before the tutorial check, so even a press the tutorial then
				// cancels holds off further presses until the block ends.
				ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);

                if (TutorialEngine.Instance.ShouldSkip(Susanoo.Tutorial.Event.SubMenu)) {
                    return;
                }

                TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.SubMenu);
                // The menu starts opening before EXPANSION_OPEN is dispatched, so listeners
                // already see isOpen return true.
                this._openMenu();
                this._onPressArrow();
            });
			
			_btnArrow.init();
		}
		
		// 外から取得
		public bool isOpen() {
			return _isOpen;
		}
		
		// 開く
		private void _openMenu ()
		{
			// Guards against reopening; the arrow handler is also removed below, so only one
			// opening can be in progress.
			if (_isOpen) {
				return;
			}
			// 一旦通知マーク消しておく
			_newNumView.Visible = false;
			
		    _isOpen = true;
		    
		    // The arrow is stripped and disabled during the animation so a tap cannot start a
		    // close midway; _onOpenMenu re-arms it.
		    _btnArrow.ClearEH(SubButton.PRESS);
		    _btnArrow.disable();
		    
		    lwfSetEventHandler(ON_OPEN, (m, b) => {
				// When the tutorial is busy at this moment, only the timeline stops; _onOpenMenu
				// does not run. The arrow then stays disabled, so the menu stays open for the
				// tutorial's mission entry (which closes it), and this handler stays attached.
				if (TutorialEngine.Instance.IsBusy) {
					mc.Stop();
					return;
				}
				this._onOpenMenu();
				
			});

		    // Entry handlers are attached on every open and removed on every close. Mission is
		    // gated by the tutorial's ShouldSkip and reports the Mission event; the other buttons
		    // only refuse while the tutorial is busy.
		    _btnOption.AddEH(SubButton.PRESS, () => {
				if (ViewEngine.GetInstance().IsInteractionBlocked) {
					return;
				}
				ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				
                if (TutorialEngine.Instance.IsBusy) {
                    return;
                }
                this._onPressOption();
            });

			 _btnFriend.AddEH(SubButton.PRESS, () => {
				 if (ViewEngine.GetInstance().IsInteractionBlocked) {
					 return;
				 }
				 ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				 if (TutorialEngine.Instance.IsBusy) {
                    return;
                }
                this._onPressFriend();
            });

			_btnInfo.AddEH(SubButton.PRESS, () => {
				if (ViewEngine.GetInstance().IsInteractionBlocked) {
					return;
				}
				ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				
                if (TutorialEngine.Instance.IsBusy) {
                    return;
                }
                this._onPressInfo();
            });
			
			_btnMission.AddEH(SubButton.PRESS, () => {
				if (ViewEngine.GetInstance().IsInteractionBlocked) {
					return;
				}
				ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				
                if (TutorialEngine.Instance.ShouldSkip(Susanoo.Tutorial.Event.Mission)) {
                    return;
                }

                TutorialEngine.Instance.Event(Susanoo.Tutorial.Event.Mission);
                this._onPressMission();
            });

			 _btnRanking.AddEH(SubButton.PRESS, () => {
				 if (ViewEngine.GetInstance().IsInteractionBlocked) {
					 return;
				 }
				 ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				
                if (TutorialEngine.Instance.IsBusy) {
                    return;
                 }
                this._onPressRanking();
            });

		    _btnBattleLog.AddEH(SubButton.PRESS, () => {
				if (ViewEngine.GetInstance().IsInteractionBlocked) {
					return;
				}
				ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				
                if (TutorialEngine.Instance.IsBusy) {
                    return;
                }
                this._onPressBattleLog();
            });

		    _btnItem.AddEH(SubButton.PRESS, () => {
			    if (ViewEngine.GetInstance().IsInteractionBlocked) {
				    return;
			    }
			    ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				
			    if (TutorialEngine.Instance.IsBusy) {
				    return;
			    }
			    this._onPressItem();
		    });
		    
		    _btnOption.init();
		    _btnFriend.init();
		    _btnInfo.init();
		    _btnMission.init();
		    _btnRanking.init();
		    _btnBattleLog.init();
		    _btnItem.init();
		    
		    // Opening resets every enable flag to true, replacing earlier setEnable choices, so
		    // setEnable must be called again after opening to restrict buttons.
		    _isEnableItem = true;
		    _isEnableOption = true;
		    _isEnableFriend = true;
		    _isEnableMission = true;
		    _isEnableInfo = true;
		    _isEnableRanking = true;
		    _isEnableBattleLog = true;
			// Playing from the open label leads to the ON_OPEN event that completes the opening.
			mc.GotoAndPlay(FRAME_OPEN);
		}
		
		public void setNewNum(
			int item, int option, int friend, int mission, 
			int info, int ranking, int battleLog) {
			_btnItem.setNewNum(item);
		    _btnOption.setNewNum(option);
		    _btnFriend.setNewNum(friend);
		    _btnMission.setNewNum(mission);
		    _btnInfo.setNewNum(info);
		    _btnRanking.setNewNum(ranking);
		    _btnBattleLog.setNewNum(battleLog);
		    
		    // The collapsed badge shows the sum of all seven counts: item 1, friend 2 and the rest
		    // 0 give a total of 3, shown on frame 1.
		    setAllNewNum(
		    	item + option + friend + mission + 
		    	info + ranking + battleLog
		    );
		}
		
		public void setAllNewNum(int newNum) {
			_num.setNum(newNum);
			
			string str = string.Empty + newNum;
			// Same frame choice as the button badges: 9 selects frame 1 and 10 selects frame 2. A
			// nonzero total is shown only while collapsed; with the menu open, _onCloseMenu shows
			// it later by reading _isO.
			int num = (str.Length > 1) ? 2 : 1;
			
			_newNumView.GotoAndStop(num);
		    
		    if (newNum == 0)
		    {
		    	_isO = true;
		    	_newNumView.Visible = false;
		    }
		    else
		    {
		    	_isO = false;
		    	if (!_isOpen) _newNumView.Visible = true;
		    }
		}
			
		/// <summary>
		/// Rebuilds each entry handler from scratch: the handler is cleared, then the button is
		/// either disabled or given a new handler and enabled. These handlers skip the tutorial
		/// checks of the open-time ones, and they are attached even while the menu is collapsed.
		/// </summary>
		public void setEnable(
			bool item, bool option, bool friend, bool mission, 
			bool info, bool ranking, bool battleLog){
			
		    _btnItem.ClearEH(SubButton.PRESS);
		    if (!item) {
		    	_btnItem.disable();
		    }else {
		    	_btnItem.AddEH(SubButton.PRESS, () => {
					if (ViewEngine.GetInstance().IsInteractionBlocked) {
						return;
					}
					ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
					this._onPressItem();
				});
				_btnItem.enable();
			}
			_isEnableItem = item;
			
			_btnOption.ClearEH(SubButton.PRESS);
		    if (!option) {
		    	_btnOption.disable();
		    } else {
				_btnOption.AddEH(SubButton.PRESS, () => {
                    if (ViewEngine.GetInstance().IsInteractionBlocked) {
                        return;
                    }
                    ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
                    this._onPressOption();
                });
                _btnOption.enable();
			}
			_isEnableOption = option;

		    _btnFriend.ClearEH(SubButton.PRESS);
		    if (!friend) {
		    	_btnFriend.disable();
		    } else {
				_btnFriend.AddEH(SubButton.PRESS, () => {
                    if (ViewEngine.GetInstance().IsInteractionBlocked) {
                        return;
                    }
                    ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
                    this._onPressFriend();
                });
                _btnFriend.enable();
			}
			_isEnableFriend = friend;
			
		    _btnMission.ClearEH(SubButton.PRESS);
		    if (!mission) {
		    	_btnMission.disable();
		    } else {
				_btnMission.AddEH(SubButton.PRESS, () => {
                    if (ViewEngine.GetInstance().IsInteractionBlocked) {
                        return;
                    }
                    ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
                    this._onPressMission();
                });
                _btnMission.enable();
			}
			_isEnableMission = mission;
			
		    _btnInfo.ClearEH(SubButton.PRESS);
		    if (!info) {
		    	_btnInfo.disable();
		    } else {
				_btnInfo.AddEH(SubButton.PRESS, () => {
                    if (ViewEngine.GetInstance().IsInteractionBlocked) {
                        return;
                    }
                    ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
                    this._onPressInfo();
                });
                _btnInfo.enable();
			}
			_isEnableInfo = info;

		    _btnRanking.ClearEH(SubButton.PRESS);
		    if (!ranking) {
		    	_btnRanking.disable();
		    } else {
				_btnRanking.AddEH(SubButton.PRESS, () => {
                    if (ViewEngine.GetInstance().IsInteractionBlocked) {
                        return;
                    }
                    ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
                    this._onPressRanking();
                });
                _btnRanking.enable();
			}
			_isEnableRanking = ranking;

		    _btnBattleLog.ClearEH(SubButton.PRESS);
		    if (!battleLog) {
		    	_btnBattleLog.disable();
		    } else {
				_btnBattleLog.AddEH(SubButton.PRESS, () => {
                    if (ViewEngine.GetInstance().IsInteractionBlocked) {
                        return;
                    }
                    ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
                    this._onPressBattleLog();
                });
                _btnBattleLog.enable();
			}
			_isEnableBattleLog = battleLog;
		}
		
		private void _onOpenMenu() {
			
			// Holds the clip on the last open frame, detaches ON_OPEN so it fires once per
			// opening, then re-arms the arrow to close.
			mc.Stop();
			lwfClearEventHandler(ON_OPEN);
			
			_btnArrow.enable();
			// メニューを格納する
			_btnArrow.AddEH(SubButton.PRESS, () => {
				if (ViewEngine.GetInstance().IsInteractionBlocked) {
					return;
				}
				ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);

				this._closeMenu();
			});
		}

		/// <summary>
		/// isArrowButtonTapped only decides whether EXPANSION_CLOSE is dispatched; the close
		/// animation plays either way.
		/// </summary>
		private void _closeMenu(bool isArrowButtonTapped = true)
		{
		    if (!_isOpen) {
				return;
			}

		    _isOpen = false;
		    
		    // タップ連打阻止
			_btnArrow.ClearEH(SubButton.PRESS);
		    _btnArrow.disable();
		    
		    // Entry handlers are removed at once so no window can open while the menu folds; the
		    // entry buttons themselves stay enabled.
		    _btnOption.ClearEH(SubButton.PRESS);
			_btnFriend.ClearEH(SubButton.PRESS);
			_btnInfo.ClearEH(SubButton.PRESS);
			_btnMission.ClearEH(SubButton.PRESS);
			_btnRanking.ClearEH(SubButton.PRESS);
			_btnBattleLog.ClearEH(SubButton.PRESS);
			_btnItem.ClearEH(SubButton.PRESS);

		    // ON_CLOSE fires when the close animation ends, and _onCloseMenu then detaches it.
		    lwfSetEventHandler(ON_CLOSE, (m, b) => {
				this._onCloseMenu();
			});

			if (isArrowButtonTapped) {
				// EXPANSION_CLOSE is dispatched before the close animation starts.
				_onPressArrowClose();
			}
			
			mc.GotoAndPlay(FRAME_CLOSE);
		}

		// メニューを閉じ終えた時
		private void _onCloseMenu() {
			mc.Stop();
			if(!_isO) _newNumView.Visible = true;
			
			lwfClearEventHandler(ON_CLOSE);
			
			_btnArrow.enable();
			//タップ連打阻止ここまで
			// メニュー開く
			_btnArrow.AddEH(SubButton.PRESS, () => {
				if (ViewEngine.GetInstance().IsInteractionBlocked) {
					return;
				}
				ViewEngine.GetInstance().BlockInteraction("Building", false, 0.5f);
				this._openMenu();
				this._onPressArrow();
			});

		}
		
		// 友達のランキングから移動してくるときに使う
		// (友達のランキング見てたとき、メニュー閉じてないと、受け取りに失敗するので)
		public void closeMenu() {
			bool isArrowButtonTapped = false;
			// Passing false folds the menu without dispatching EXPANSION_CLOSE; nothing happens if
			// the menu is already closed.
			_closeMenu(isArrowButtonTapped);
		}

		// ボタンを有効化する
		public void enableBtns() {
			
			// Re-enables only the buttons whose flag is set. Enabling attaches no handlers, so on
			// a collapsed menu the entry buttons have none unless setEnable added them.
			_btnArrow.enable();
		    if (_isEnableFriend) _btnFriend.enable();
		    if (_isEnableInfo) _btnInfo.enable();
		    if (_isEnableBattleLog) _btnBattleLog.enable();
		    if (_isEnableMission) _btnMission.enable();
		    if (_isEnableOption) _btnOption.enable();
		    if (_isEnableRanking) _btnRanking.enable();
		    if (_isEnableItem) _btnItem.enable();
		}
		
		// ボタンを無効化する
		public void disableBtns() {
			// Disables every button regardless of the flags, which are kept unchanged for the next
			// enableBtns.
			_btnArrow.disable();
		    _btnFriend.disable();
		    _btnInfo.disable();
		    _btnBattleLog.disable();
		    _btnMission.disable();
		    _btnOption.disable();
		    _btnRanking.disable();
		    _btnItem.disable();
		}
		
		private void _onPressArrow()
		{
			DispatchE(UiEvent.EXPANSION_OPEN);
		}

		private void _onPressArrowClose()
		{
			DispatchE(UiEvent.EXPANSION_CLOSE);
		}

		private void _onPressOption()
		{
			DispatchE(UiEvent.SHOW_WINDOW_OPTION);
		}

		private void _onPressFriend()
		{
			DispatchE(UiEvent.SHOW_WINDOW_FRIEND);
		}
		
		private void _onPressInfo()
		{
			DispatchE(UiEvent.SHOW_WINDOW_INFO);
		}

		private void _onPressMission()
		{
			DispatchE(UiEvent.SHOW_WINDOW_MISSION);
		}
		
		private void _onPressRanking()
		{
			DispatchE(UiEvent.SHOW_WINDOW_RANKING);
		}

		private void _onPressBattleLog()
		{
			DispatchE(UiEvent.SHOW_WINDOW_BATTLELOG);
		}

		private void _onPressItem()
		{
			DispatchE(UiEvent.SHOW_WINDOW_ITEM);
		}

		//	---------------------------------------------------------
		/**
		 * 破棄
		 */
		//	---------------------------------------------------------
		public override void finalize()
		{
			// Both timeline handlers are removed and the clip is stopped before the children are
			// finalized, so no end-of-animation callback runs against a released button.
			lwfClearEventHandler(ON_OPEN);
			lwfClearEventHandler(ON_CLOSE);
		    mc.Stop();
		    
			_btnArrow.ClearEH(SubButton.PRESS);
			_btnArrow.finalize(); _btnArrow = null;
			
			_btnOption.ClearEH(SubButton.PRESS);
			_btnFriend.ClearEH(SubButton.PRESS);
			_btnInfo.ClearEH(SubButton.PRESS);
			_btnMission.ClearEH(SubButton.PRESS);
			_btnRanking.ClearEH(SubButton.PRESS);
			_btnBattleLog.ClearEH(SubButton.PRESS);
			_btnItem.ClearEH(SubButton.PRESS);
			
			_btnOption.finalize(); _btnOption = null;
			_btnFriend.finalize(); _btnFriend = null;
			_btnInfo.finalize(); _btnInfo = null;
			_btnMission.finalize(); _btnMission = null;
			_btnRanking.finalize(); _btnRanking = null;
			_btnBattleLog.finalize(); _btnBattleLog = null;
			_btnItem.finalize(); _btnItem = null;
			
			_num.finalize(); _num = null;
			
			_newNumView.Stop(); _newNumView = null;
			
			base.finalize();
		}
	}

}
