/*
 * Runs the union chat screen. Initialize opens the chat window and registers its UI event
 * handlers, which post comments, open the reinforcement dialog and join lobbies. Update is polled
 * every frame: it applies finished keyboard input and map taps, fetches chat pages every 1.5
 * seconds and refreshes elapsed-time labels every second. Fetched chats grow _chats at both ends,
 * and CreateChatData turns each one into a UI entry and indexes it in three lookup maps used by
 * the handlers and the timers. Update does nothing until the window callback has set _window, and
 * Finish tears the UI down.
 */
using Unit = Jalsato.Service.Susanoo.ServerAPI.Union.Unit;
using ChatData = Jalsato.Service.Susanoo.UserData.Data.ChatData;
using UnionChatData = Jalsato.Service.Susanoo.UserData.Data.UnionChatData;
using ReinforcementData = Jalsato.Service.Susanoo.UserData.Data.ReinforcementData;
using Jalsato.Service.Susanoo.Ui;
using UnionInfo = Jalsato.Service.Susanoo.Ui.MyUnion.UnionInfo;
using UnityEngine;

namespace Jalsato.Service.Susanoo {
	/// <summary>
	/// 同盟チャットエンジン
	/// </summary>
	public class UnionChatEngine {

		/// <summary>
		/// Page size requested by each of the three chat fetch calls.
		/// </summary>
		const int MAX_RANGE_SIZE = 10;

		Building _building;
		/// <summary>
		/// Set just before a fetch and cleared in its callback, so at most one chat request is in
		/// flight; if a callback never runs, no later fetch starts.
		/// </summary>
		bool _inRequest;
		/// <summary>
		/// _t1 paces the one-second time-label refresh, and _t2 paces the 1.5-second fetch poll.
		/// </summary>
		float _t1;
		float _t2;
		UnionInfo _info;
		System.Collections.Generic.List<ChatData> _chats;
		/// <summary>
		/// Keyed by the "microtime/player_id" serial built in CreateChatData; the dialog and lobby
		/// handlers look chats up by the id the UI passes back.
		/// </summary>
		System.Collections.Generic.Dictionary<string, ChatData> _id2chat;
		/// <summary>
		/// Update looks up every entry of _chats here, so every chat added to _chats must also have
		/// gone through CreateChatData.
		/// </summary>
		System.Collections.Generic.Dictionary<ChatData, Jalsato.Service.Susanoo.Ui.UnionChat.ChatData> _chat2data;
		/// <summary>
		/// Reinforcement serial to UI entries; a list because several chats can carry the same
		/// serial.
		/// </summary>
		System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<Jalsato.Service.Susanoo.Ui.UnionChat.ChatData>> _serial2dataList;
		/// <summary>
		/// Set when an older-chats fetch returns nothing; it stops further downward loading until
		/// the union changes.
		/// </summary>
		bool _isChatsEndReached;
		UnionChatWindow _window;
		TouchScreenKeyboard _keyboard;
		MapTap _mapTap;

		public UnionChatEngine( Building building ) {
			_building = building;
		}


		/// <summary>
		/// 初期化する
		/// </summary>
		public void Initialize() {
			// Both timers start now, so the first fetch happens about 1.5 seconds after
			// Initialize.
			_t1 = _t2 = Time.time;
			_info = AnimalMain.Instance.UserData.GetUnionInfo();
			_chats = new System.Collections.Generic.List<ChatData>();
			_id2chat = new System.Collections.Generic.Dictionary<string, ChatData>();
			_chat2data = new System.Collections.Generic.Dictionary<ChatData, Jalsato.Service.Susanoo.Ui.UnionChat.ChatData>();
			_serial2dataList = new System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<Jalsato.Service.Susanoo.Ui.UnionChat.ChatData>>();
			_isChatsEndReached = false;

			// チャット画面を開く
			ViewEngine.GetInstance().AddUI("unionChatWindow", (cw) => {
				// Fills the window with the current union's name and flag and an empty chat list;
				// both names are null when there is no union.
				UnionChatWindow self = cw as UnionChatWindow;
				string unionName = (_info == null) ? null : _info.name;
				string unionFlagName = (_info == null) ? null : _info.flagName;
				ListEx< Jalsato.Service.Susanoo.Ui.UnionChat.ChatData > cds = new ListEx< Jalsato.Service.Susanoo.Ui.UnionChat.ChatData >();
				self.initialize(unionName, unionFlagName, cds);

				self.AddEH("PUSH_INFO_UnionChatEvent", () => {
					// 誰かのinfoが押された
					_mapTap = new MapTap();
				});

				self.AddEH("PUSH_TXT_INPUT_UnionChatEvent", () => {
					// 書き込み欄が押された → 入力する
					if(_keyboard == null) {
						// Opens the keyboard only when none is open, prefilled with the current
						// input text; Update reads the result once it is done.
						_keyboard = TouchScreenKeyboard.Open(self.unionChat == null ? string.Empty : self.unionChat.getTxtInput(), TouchScreenKeyboardType.Default, false, false);
					}
				});

				self.AddEH("SUBMIT_TXT_UnionChatEvent", () => {
					// 書き込み欄の入力を確定
					string comment = (string)LWF.Movie.args[1];
					// Null, empty and whitespace-only comments are dropped silently.
					if(comment == null || comment.Length == 0 || System.Text.RegularExpressions.Regex.IsMatch(comment, @"^\s*$")) {
						return;
					}
					// Comments over 125 characters show a red toast and are not sent.
					if(comment.Length > 125) {
						Toast.SharedInstance().PopupMessage(MasterText.GetText(91900001u), Color.red);
						return;
					}

					// 入力内容を送信する
					AnimalMain.Instance.UserData.CommentUnionChat(comment, (ok)=>{
						if(!ok) {
							Toast.SharedInstance().PopupMessage(MasterText.GetText(92000000u), Color.red);
						}
					});
					// Clears the input right away, before the send result is known; on failure
					// only a toast appears.
					self.unionChat.setTxtInput(string.Empty);
				});

				// 援軍コメントのダイアログを開く
				self.AddEH("SHOW_DIALOG_UnionChatEvent", () => {
					string id = (string)LWF.Movie.args[1];
					// The id must be a serial created by CreateChatData; the dictionary indexer
					// throws for an unknown key.
					ChatData chat = _id2chat[id];
					if(chat.reinforcement != null) {
						uint alreadyHelpCount;
						if(!AnimalMain.Instance.UserData.donations.TryGetValue(chat.reinforcement.player_id, out alreadyHelpCount)) {
							alreadyHelpCount = 0u;
						}
						// Caps help at the remaining need or 5, whichever is smaller; for example,
						// require 10 and received 7 gives min(3, 5) = 3.
						uint maxHelpCount = System.Math.Min(chat.reinforcement.require_count - chat.reinforcement.received_count, 5u);
						// ヘルプが不要？
						if(maxHelpCount == 0u) {
							ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK,
								MasterText.GetText(18703005u),
								string.Empty, string.Empty, string.Empty,
								0, 0, 0, 0, 0, 0, null, null, null, () => {}, null, null, false
							);
							return;
						}
						// ヘルプ可能な数に達した？
						if(alreadyHelpCount >= maxHelpCount) {
							ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK,
								MasterText.GetText(18703004u),
								string.Empty, string.Empty, string.Empty,
								0, 0, 0, 0, 0, 0, null, null, null, () => {}, null, null, false
							);
							return;
						}
						// 本部がない？
						Jalsato.Service.Susanoo.UserData.Map.MapObject flag = AnimalMain.Instance.UserData.GetUnionFlag();
						if(flag == null) {
							ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK,
								MasterText.GetText(18701301u),
								string.Empty, string.Empty, string.Empty,
								0, 0, 0, 0, 0, 0, null, null, null, () => {}, null, null, false
							);
							return;
						}
						// 派遣可能な兵士の数
						uint total, capacity;
						AnimalMain.Instance.UserData.GetUnitsCapacityInfo(flag.id, out total, out capacity);
						// Free room at the union flag; for example, capacity 50 and total 30
						// leaves 20.
						uint unitCapacity = capacity - total;
						// ダイアログを作成する
						ViewEngine.GetInstance().AddUI("unionChatDialog", (cd) => {
							UnionChatDialog dialog = cd as UnionChatDialog;
							// 城門にいる兵士を取得
							ListEx<BuildingDetailUnitData> units = AnimalMain.Instance.UserData.GetGateUnitsInfo();
							ListEx<UnionChatDialog.SoldierData> sds = new ListEx<UnionChatDialog.SoldierData>();
							// Each row's id is its index in units, and SUBMIT uses that id to find
							// the unit again.
							for(int i = 0; i < units.Count; ++ i) {
								BuildingDetailUnitData unitData = units[i];
								sds.Add(new UnionChatDialog.SoldierData(i, unitData.getName(), unitData.getLv(), MasterFieldObject.Get(unitData.getMasterFieldObjectId()).Value, 0, unitData.getNum()));
							}
							dialog.initialize((int)alreadyHelpCount, (int)maxHelpCount, (int)unitCapacity, sds);

							// ダイアログを閉じる
							dialog.AddEH(Jalsato.Service.Susanoo.Ui.UnionChatDialogEvent.CLOSE, () => {
								dialog.finalize();
								ViewEngine.GetInstance().RemoveUI("unionChatDialog");
							});

							// 送り出す
							dialog.AddEH(Jalsato.Service.Susanoo.Ui.UnionChatDialogEvent.SUBMIT, () => {
								System.Collections.Generic.List<UnionChatDialog.Param> ps = (System.Collections.Generic.List<UnionChatDialog.Param>)LWF.Movie.args[1];
								System.Collections.Generic.List<Unit> us = new System.Collections.Generic.List<Unit>();
								for(int i = 0; i < ps.Count; ++ i) {
									// Only rows with a positive give count become Units; if none
									// qualify, the dialog shows a failure message instead of
									// sending.
									if(ps[i].giveNum > 0) {
										Unit unit = new Unit();
										BuildingDetailUnitData unitData = units[ps[i].id];
										unit.master_field_object_id = unitData.getMasterFieldObjectId();
										unit.soldier_level = (uint)unitData.getLv();
										unit.quantity = (uint)ps[i].giveNum;
										us.Add(unit);
									}
								}
								if(us.Count > 0) {
									// 送った
									AnimalMain.Instance.UserData.SendReinforcements(us.ToArray(), chat.player_id, (ok, msg) => {
										dialog.showResult(msg, ok);
									});
								}else {
									// 送れなかった
									dialog.showResult(MasterText.GetText(18704000u), false);
								}
							});
						});
					}
				});

				// 連合に合流する
				self.AddEH("JOIN_LOBBY_UnionChatEvent", () => {
					string id = (string)LWF.Movie.args[1];
					ChatData chat = _id2chat[id];
					// Only chats carrying a lobby invitation respond; the invitation is forwarded
					// to the main Ui controller, which opens the multiplayer lobby window.
					if(chat.lobbyInvitation != null) {
						Jalsato.Service.Susanoo.Ui.Ui ui = ViewEngine.GetInstance().GetUIController<Jalsato.Service.Susanoo.Ui.Ui>("Ui");
						if(ui != null) {
							ui.DispatchEventE("SHOW_WINDOW_MULTIPLAY_LOBBY", chat.lobbyInvitation);
						}
					}
				});
				// Assigned last, so Update and the chat helpers stay inactive until all handlers
				// are registered.
				_window = self;
			});
		}


		/// <summary>
		/// 毎ループの処理
		/// </summary>
		public void Update() {
			// Until the window and its chat view exist, no input, polling or time updates happen.
			if(_window == null || _window.unionChat == null) {
				return;
			}

			// 書き込み欄入力
			if(_keyboard != null && _keyboard.done) {
				// Copies the finished text into the input field; clearing _keyboard lets the input
				// handler open a new keyboard.
				_window.unionChat.setTxtInput(_keyboard.text);
				_keyboard = null;
			}

			// マップタップ
			if(_mapTap != null) {
				_mapTap.Update();
				if(_mapTap.IsDone) {
					// When a tap finishes, it either starts a visit to the tapped player or asks
					// the building's own map tap to recheck its target.
					if(_mapTap.hasTargetPlayerId()) {
						_building.StartVisit(_mapTap.targetPlayerId);
					}else if(_building.MapTap != null) {
						_building.MapTap.ReCheckTarget();
					}
					_mapTap = null;
				}
			}

			float t = Time.time;

			// プレイヤーデータの読み込み
			if(t - _t2 >= 1.5f) {
				_t2 = t;

				// 連合が変わっていたらやり直す
				UnionInfo info = AnimalMain.Instance.UserData.GetUnionInfo();
				// This return also skips the time refresh for the frame while there is no union.
				if(_info == null && info == null) {
					// やることなし
					return;
				}else if(_info == null || info == null || _info.id != info.id) {
					// 初期化やり直し
					_info = info;
					_chats = new System.Collections.Generic.List<ChatData>();
					_id2chat = new System.Collections.Generic.Dictionary<string, ChatData>();
					_chat2data = new System.Collections.Generic.Dictionary<ChatData, Jalsato.Service.Susanoo.Ui.UnionChat.ChatData>();
					_serial2dataList = new System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<Jalsato.Service.Susanoo.Ui.UnionChat.ChatData>>();
					_isChatsEndReached = false;
					ViewEngine.GetInstance().RemoveUI("unionChatDialog");
					string unionName = (_info == null) ? null : _info.name;
					string unionFlagName = (_info == null) ? null : _info.flagName;
					ListEx< Jalsato.Service.Susanoo.Ui.UnionChat.ChatData > cds = new ListEx< Jalsato.Service.Susanoo.Ui.UnionChat.ChatData >();
					_window.initialize(unionName, unionFlagName, cds);
				}

				// チャットを取得する
				if(!_inRequest && _window.getMode() != 0) {
					// チャット一覧を取得しようとする
					if(_chats.Count == 0) {
						_inRequest = true;
						AnimalMain.Instance.UserData.GetUnionChat(0, MAX_RANGE_SIZE, (UnionChatData unionChatData, System.Collections.Generic.List<ChatData> chatList, uint offset, uint limit) => {
							PrependChats(chatList, UnixTimeNow());
							_inRequest = false;
						});
					}else {
						// １番上まで行かず下にもコメントがあるとき、下まで読み込む
						if(!_isChatsEndReached && (!_window.unionChat.isMustSwipe() || _window.unionChat.getScrollPosition() > 0.6f)) {
							_inRequest = true;
							AnimalMain.Instance.UserData.GetUnionChatBefore(_chats[_chats.Count - 1].microtime, _chats[_chats.Count - 1].player_id, MAX_RANGE_SIZE, (UnionChatData unionChatData, System.Collections.Generic.List<ChatData> chatList, System.Collections.Generic.List<ReinforcementData> reinforcementList, ulong timeStamp, ulong playerId, uint limit) => {
								AppendChats(chatList, UnixTimeNow());
								UpdateReinforcementChats(reinforcementList);
								// An empty page means there are no older chats.
								if(chatList.Count == 0) {
									// もうそれ以上チャットはない
									_isChatsEndReached = true;
								}
								_inRequest = false;
							});
						}else {
							_inRequest = true;
							// Otherwise polls for chats newer than the first entry and updates
							// reinforcement progress.
							AnimalMain.Instance.UserData.GetUnionChatSince(_chats[0].microtime, _chats[0].player_id, MAX_RANGE_SIZE, (UnionChatData unionChatData, System.Collections.Generic.List<ChatData> chatList, System.Collections.Generic.List<ReinforcementData> reinforcementList, ulong timeStamp, ulong playerId, uint limit) => {
								PrependChats(chatList, UnixTimeNow());
								UpdateReinforcementChats(reinforcementList);
								_inRequest = false;
							});
						}
					}
				}
			}

			// 時間表示の更新
			if(t - _t1 >= 1L) {
				_t1 = t;
				if(_window.getMode() != 0) {
					long unixTimeNow = UnixTimeNow();
					for(int i = 0; i < _chats.Count; ++ i) {
						ChatData c0 = _chats[i];
						Jalsato.Service.Susanoo.Ui.UnionChat.ChatData c1 = _chat2data[c0];
						// Elapsed seconds since the chat was created; for example, now 1000 and
						// ctime 940 give 60.
						c1.time = unixTimeNow - c0.ctime;
					}
					_window.unionChat.updateChats();
				}
			}
		}


		/// <summary>
		/// 終了する
		/// </summary>
		public void Finish() {
			// The lookup maps are not cleared here; Initialize recreates them.
			ViewEngine.GetInstance().RemoveUI("unionChatDialog");
			ViewEngine.GetInstance().RemoveUI("unionChatWindow");
			_window = null;
			_chats = null;
			_info = null;
			_t1 = _t2 = 0;
		}


		/// <summary>
		/// UIにチャットを追加する
		/// </summary>
		private void PrependChats(System.Collections.Generic.List<ChatData> chatList, long ut) {
			if(_window == null || _window.unionChat == null) {
				return;
			}
			// The batch keeps its order at the front of _chats; pushing to the UI in reverse
			// leaves chatList[0] frontmost too, so [a, b] pushes b and then a.
			_chats.InsertRange(0, chatList);
			for(int i = chatList.Count - 1; i >= 0; -- i) {
				_window.unionChat.pushFront(CreateChatData(chatList[i], ut));
			}
		}
		private void AppendChats(System.Collections.Generic.List<ChatData> chatList, long ut) {
			if(_window == null || _window.unionChat == null) {
				return;
			}
			// Older chats go to the back in the same order in both _chats and the UI.
			_chats.AddRange(chatList);
			for(int i = 0; i < chatList.Count; ++ i) {
				_window.unionChat.pushBack(CreateChatData(chatList[i], ut));
			}
		}


		/// <summary>
		/// 援軍が変わったかチェック
		/// </summary>
		private void UpdateReinforcementChats(System.Collections.Generic.List<ReinforcementData> reinforcementList) {
			if(_window == null || _window.unionChat == null) {
				return;
			}
			// Every UI entry registered under a reinforcement's serial gets its received, required
			// and valid values; unknown serials are ignored.
			for(int i = 0; i < reinforcementList.Count; ++ i) {
				ReinforcementData r = reinforcementList[i];
				System.Collections.Generic.List< Jalsato.Service.Susanoo.Ui.UnionChat.ChatData > cds;
				if(_serial2dataList.TryGetValue(r.serial, out cds)) {
					for(int j = 0; j < cds.Count; ++ j) {
						Jalsato.Service.Susanoo.Ui.UnionChat.ChatData c1 = cds[j];
						uint received = r.received_count;
						uint required = r.require_count;
						bool valid = r.is_valid;
						_window.unionChat.updateReinforcementChat(c1, received, required, valid);
					}
				}
			}
		}

		/// <summary>
		/// UI用のチャットデータを作る
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.UnionChat.ChatData CreateChatData(ChatData c0, long ut) {
			// プレイヤーリーグ
			string smallImagePath = string.Empty;
			// The league image stays empty when the league id has no master entry.
			MasterPersonalLeague.Element personalLeague = MasterPersonalLeague.Get(c0.player_league_id);
			if(personalLeague != null) {
				smallImagePath = personalLeague.NameLwf;
			}
			// データを作る
			string serial = c0.microtime + "/" + c0.player_id;
			// Marks the chat as the player's own by comparing player ids; time is the elapsed
			// seconds, and the reinforcement fields default to 0 and false when there is none.
			Jalsato.Service.Susanoo.Ui.UnionChat.ChatData c1 = new Jalsato.Service.Susanoo.Ui.UnionChat.ChatData(serial, (int)c0.type, c0.name, smallImagePath, c0.player_id == AnimalMain.Instance.UserData.GetPlayerId(), (int)c0.type, c0.comment, ut - c0.ctime, (c0.reinforcement == null)?0:c0.reinforcement.serial, (c0.reinforcement == null)?0:c0.reinforcement.received_count, (c0.reinforcement == null)?0:c0.reinforcement.require_count, (c0.reinforcement == null)?false:c0.reinforcement.is_valid);
			_id2chat[serial] = c0;
			_chat2data[c0] = c1;
			// Only soldier-request chats that carry a reinforcement are indexed for progress
			// updates.
			if(c0.type == ChatData.Type.SoldierRequest && c0.reinforcement != null) {
				// 援軍のジェネレーターなら
				long key = c0.reinforcement.serial;
				System.Collections.Generic.List< Jalsato.Service.Susanoo.Ui.UnionChat.ChatData > list;
				if(!_serial2dataList.TryGetValue(key, out list)) {
					list = new System.Collections.Generic.List< Jalsato.Service.Susanoo.Ui.UnionChat.ChatData >();
					_serial2dataList[key] = list;
				}
				list.Add(c1);
			}
			return c1;
		}


		/// <summary>
		/// 時刻
		/// </summary>
		private long UnixTimeNow() {
			// Whole seconds since 1970-01-01 UTC, truncated by the cast.
			return (long)(System.DateTime.UtcNow - (new System.DateTime(1970, 1, 1, 0, 0, 0))).TotalSeconds;
		}
	}
}
