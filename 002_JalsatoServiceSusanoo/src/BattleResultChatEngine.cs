/*
 * Runs a chat panel on the battle-result screen. Initialize registers the "unionChatWindow" UI and
 * hooks its input and submit events, Update is meant to run every frame, and Finish leaves the
 * lobby chat and removes the window. Update works on two clocks. Every 1.5 seconds it fetches the
 * first batch of chats once, then older pages while the list is scrolled far enough. Every second
 * it recomputes each message's age from the times kept in chatTimes.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Jalsato.Service.Susanoo.Ui;
using LobbyChat = Jalsato.Service.Susanoo.UserData.Data.LobbyChat;
using ChatData = Jalsato.Service.Susanoo.Ui.UnionChat.ChatData;

namespace Jalsato.Service.Susanoo {
	public class BattleResultChatEngine {	
		private LobbyChat lobbyChat;
		private bool isFirstUpdate = true; 
		private bool _inRequest = false;
		private float _t1 = 0;	//チャットの時間を刻む
		private float _t2 = 0;	//新規チャット取得
		private bool _isChatsEndReached;

		/// <summary>
		/// Keyed by chat id, holds the time each message arrived with, so its shown age can be
		/// recomputed from ServerTime each second.
		/// </summary>
		private Dictionary<string, long> chatTimes;
		private UnionChatWindow _window;
		private TouchScreenKeyboard _keyboard;

		public BattleResultChatEngine (LobbyChat lobbyChat)
		{
			this.lobbyChat = lobbyChat;
		}
		
		public void Initialize() {
			this._t1 = this._t2 = Time.time;
			this.chatTimes = new Dictionary<string, long> ();
			this._isChatsEndReached = false;
			this.isFirstUpdate = true;

			// The window arrives through this callback, so _window stays null until then and
			// Update and the Add methods return early.
			ViewEngine.GetInstance().AddUI("unionChatWindow",delegate( object cw ) {
		        _window = cw as UnionChatWindow;
				ListEx<ChatData> list = new ListEx<ChatData>();
				_window.initBattleResultChat(list);

				//focusボタンが押されたとき
				_window.AddEH( "PUSH_TXT_INPUT_UnionChatEvent", delegate() {
					if(this._keyboard == null) {
						// A keyboard is opened only when none is active, starting from the current
						// input text; Update copies its text back once done.
						this._keyboard = TouchScreenKeyboard.Open(this._window.unionChat == null? string.Empty : this._window.unionChat.getTxtInput(), TouchScreenKeyboardType.Default, false, false);
					}
				});

				//送信ボタンが押されたとき
				_window.AddEH( "SUBMIT_TXT_UnionChatEvent", delegate () {
					string inputText = (string)LWF.Movie.args[1];
					// Empty or whitespace-only input such as "  " is ignored: nothing is sent and
					// the field keeps its text.
					if(inputText == null || Regex.IsMatch(inputText, "^\\s*$")) {
						return;
					}
					SendChatMessage(inputText);
					this._window.unionChat.setTxtInput(string.Empty);
				});
			}, null, -1);
		}
		
		public void Update () {
			if(this._window == null || this._window.unionChat == null) {
				return;
			}
			if(this._keyboard != null && this._keyboard.done) {
				this._window.unionChat.setTxtInput(this._keyboard.text);
				this._keyboard = null;
			}

			//非同期を1.5秒に1回実行する
			float timeNow = Time.time;
			// Example: with _t2 at 10.0 and Time.time at 11.6, 1.6 >= 1.5, so a fetch may run and
			// _t2 becomes 11.6.
			if (timeNow - this._t2 >= 1.5f) {
				this._t2 = timeNow;

				if(!_inRequest && this._window.getMode() != 0) {
					if(this.isFirstUpdate) {
						this._isChatsEndReached = false;
						this._inRequest = true;
						// Newer chats go to the front and older ones to the back; only the last
						// callback clears _inRequest.
						this.lobbyChat.GetInitBattleEndChat(
							(list) => { 
								this.AddNewChat(list); 
							},
							(list) => { 
								this.AddOldChat(list); 
							},
							() => {
								_inRequest = false;
							});
						this.isFirstUpdate = false;
					} else {
							// Older pages load when the scroll position passes 0.6, and stop for
							// good once a page comes back empty.
							if(!this._isChatsEndReached && this._window.unionChat.getScrollPosition() > .6f) {
							_inRequest = true;
							this.lobbyChat.GetBattleEndChatBefore(
								(bool isOldChatEmpty) => { 
									if(isOldChatEmpty) {
										this._isChatsEndReached = true;
									}
									_inRequest = false;
								});					
						}
					}
				}
			}

			//1秒に1回チャットの時間を刻む
			if (timeNow - this._t1 >= 1.0f) {
				this._t1 = timeNow;

				//非同期によりキー値チャット時間をもとに表示用のチャット時間を計算する
				//さらにupdateChats()を読んでセットする
				if(this._window.getMode() != 0) {
					foreach (ChatData item in this._window.unionChat._dataList) {
						if(this.chatTimes.ContainsKey(item.id)) {
							// Age is server now minus the stored time, e.g. 1060 - 1000 = 60.
							item.time = ServerTime.Instance.Now - this.chatTimes[item.id];
						}
					}
					this._window.unionChat.updateChats();
				}
			}
		}

		public void Finish() {
			if(this.lobbyChat != null) {
				this.lobbyChat.ExitLobbyChat(false);
			}
			ViewEngine.GetInstance().RemoveUI("unionChatWindow");
			this._window = null;
			this._t1 = this._t2 = 0;
		}

		private void AddNewChat(ListEx<ChatData> chatData) {
			if(this._window == null || this._window.unionChat == null) {
				return;
			}
			foreach( ChatData item in chatData ) {
				this.chatTimes[item.id] = item.time;
				// The raw time is saved before being replaced by the age, so Update can recompute
				// it.
				item.time = ServerTime.Instance.Now - item.time;
				this._window.unionChat.pushFront (item);	
			}
		}

		private void AddOldChat(ListEx<ChatData> chatData) {
			if(this._window == null || this._window.unionChat == null) {
				return;
			}
			foreach( ChatData item in chatData ) {
				this.chatTimes[item.id] = item.time;
				item.time = ServerTime.Instance.Now - item.time;
				this._window.unionChat.pushBack (item);	
			}
		}

		private void SendChatMessage(string message) {
			lobbyChat.SendBattleEndChat(message, 
				(bool ok) => { 
				if (!ok) {
					// A failed send only shows master text 92000000 in red; the message is not
					// resent.
					Toast.SharedInstance().PopupMessage(MasterText.GetText(92000000),Color.red);
				}
				}); 
		}
	}
}
