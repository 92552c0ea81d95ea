/*
 * Builds the lobby screen from child views for stage info, public chat, chat input and the player
 * list, and re-raises their events as LobbyEvent names for whoever owns the Lobby. The player list
 * is created inside an attach callback in init, while stage and chat are set up directly, so
 * user-related calls depend on that callback having run. Ready and leave switch the stage and
 * player buttons off and on together. A soldier-detail panel opens above a backdrop button that
 * closes it. finalize clears the handlers it added and detaches the clips it attached.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	//--------------------------------------------------
	//LobbyViewクラス
	//--------------------------------------------------
	class Lobby : ViewBase
	{
		//==================================================
		//変数
		//==================================================
		//ステージ情報
		StageInfoLobby _stageInfo;

		//チャット
		ChatLobby _chat;
		ChatInputLobby _chatInput;

		//ユーザー
		UserPrivateLobby _user;

		//ターゲットクリップ
		LWF.Movie _target;
		/// <summary>
		/// Linkage for the player list, attached into _target under the name "private".
		/// </summary>
		string LINKAGE_PRIVATE = "_lobby_userPrivate";

		// 兵力詳細
		string LINKAGE_SOLDIER_SCROLL = "_lobby_soldierScroll";
		// 兵力詳細ボタン
		string LINKAGE_BTN_MC = "_common__btn_btnMc";

		/// <summary>
		/// Panel size; the soldier scroll is placed at the integer halves, (425, 287).
		/// </summary>
		private int WW = 850;
		private int HH = 574;

		// 兵力詳細スクロール
		SoldierScrollLobby _soldierScroll;
		LWF.Movie _btnMcSoldierScroll;
		LWF.Button _btnSoldierScroll;
		// タブレットか
		bool _isTablet;

		// サイズ
		float _width;
		float _height;

		// 同盟勧誘
		bool _isUnionInvitationSent;

		//==================================================
		//Getter
		//==================================================
		public LWF.Point getMcPoint()
		{
			// Fixed offset that the constructor uses as this view's position.
			return new LWF.Point(-414f, -265f);
		}

		//==================================================
		//コンストラクタ
		//==================================================
		public Lobby(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			//リンクエージ登録
			this._stageInfo = new StageInfoLobby(this.mc.SearchMovieInstance("stageInfo", true));
			this._chat = new ChatLobby(this.mc.SearchMovieInstance("chat", true));
			this._chatInput = new ChatInputLobby(this.mc.SearchMovieInstance("chatInput", true));
			this._target = this.mc.SearchMovieInstance("target", true);

			// サイズ
			this._width = width;
			this._height = height;
			// タブレットか
			this._isTablet = isTablet;

			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}

		//==================================================
		//初期データ読み込み
		//==================================================
		public void init(ListEx<LobbyUserData> userDataArr, LobbyStage stageData, bool isNewStage, ListEx<LobbyChatData> chatDataArr)
		{
			//ユーザーリンクエージ読み込み
			Lobby self = this;
			// The player view exists only after this callback runs. Until then _user is null, and
			// addUser, setReady, removeUser and changeButtonsState have nothing to call.
			this._target.AttachMovie(this.LINKAGE_PRIVATE, "private", -1, false, null, (LWF.Movie userMC) => {
				self._user = new UserPrivateLobby(userMC);

				//ユーザークラスのイベントを設定
				self._user.AddEH(UserPrivateLobby.INVITE_FRIEND, () => {
					self.DispatchE(LobbyEvent.INVITE_FRIEND);
				});
				self._user.AddEH(UserPrivateLobby.INVITE_UNION, () =>
				{
					// Only the first invite press is dispatched. The flag is never reset in this
					// class, so later presses are ignored for the lifetime of this Lobby.
					if (!_isUnionInvitationSent)
					{
						self.DispatchE(LobbyEvent.INVITE_UNION);
						_isUnionInvitationSent = true;
					}
				});
				self._user.AddEH(UserPrivateLobby.ON_SOLDIER_DETAIL, () => {
					// The arguments are read from LWF.Movie.args, expected to be an object[] whose
					// element 1 is the player ID; that ID is forwarded with SHOW_SOLDIER_DETAIL.
					self.DispatchEventE(new object[] { LobbyEvent.SHOW_SOLDIER_DETAIL, (ulong)((object[])LWF.Movie.args)[1] });
				});
				self._user.init(userDataArr);
			});

			//ステージ、チャットの初期化
			this._initStageAndChat(stageData, isNewStage, chatDataArr);
		}

		private void _initStageAndChat(LobbyStage stageData, bool isNewStage, ListEx<LobbyChatData> chatDataArr)
		{
			//ステージクラスのイベントを設定
			Lobby self = this;
			this._stageInfo.AddEH(StageInfoLobby.ON_INFO, () => {
				self.DispatchE(LobbyEvent.SHOW_INFO_STAGE);
			});
			this._stageInfo.AddEH(StageInfoLobby.ON_READY, () => {
				self.DispatchE(LobbyEvent.READY);
				// Buttons are disabled after READY and enabled again after LEAVE, so stage info
				// and player actions are blocked while the player waits as ready.
				changeButtonsState(false);
			});
			this._stageInfo.AddEH(StageInfoLobby.ON_LEAVE, () => {
				self.DispatchE(LobbyEvent.LEAVE);
				changeButtonsState(true);
			});

			//ステージ初期化
			this._stageInfo.init(stageData.StageName, stageData.IsDarkLord, stageData.DamageNum, stageData.DamageLv, stageData.MateriaNum, stageData.OrbNum, stageData.NumGetRune, stageData.NumAllRune, stageData.IsClear, stageData.DarkLordName, stageData.DarkLordNowHP, stageData.DarkLordMaxHP);
			// Marks the stage as new or not after init has filled in its values.
			this._stageInfo.setNew(isNewStage);

			//チャット初期化
			this._chat.init(chatDataArr);

			//チャット送信クラスのイベントを設定
			this._chatInput.AddEH(ChatInputLobby.START_INPUT, () => {
				self.DispatchE(LobbyEvent.INPUT_CHAT);
			});
			this._chatInput.AddEH(ChatInputLobby.ON_SEND, () => {
				// Element 1 of LWF.Movie.args is the typed message; it is converted to a string
				// and sent with SEND_CHAT.
				self.DispatchEventE(new object[] { LobbyEvent.SEND_CHAT, ((object[])LWF.Movie.args)[1].ToString() });
			});
			this._chatInput.init();
		}

		private void changeButtonsState(bool enable)
		{
			this._stageInfo.ChangeInfoButtonState(enable);
			// Requires _user, which is created in init's attach callback.
			this._user.ChangeButtonsState(enable);
		}
		
		//==================================================
		//ユーザーリストを追加
		//==================================================
		public void addUser(LobbyUserData userData)
		{
			this._user.addUser(userData);
		}
		
		//==================================================
		//ユーザーリストを更新
		//==================================================
		public void updateUser(LobbyUserData userData)
		{
			this._user.updateUser(userData);
		}

		public void addBlankUser(LobbyUserData userData)
		{
			this._user.addBlankUser(userData);
		}

		//==================================================
		//ユーザーリストを削除
		//==================================================
		public void removeUser(ulong playerId)
		{
			// If the leaving player's soldier detail is open, it is closed first so it does not
			// outlive the player. The button check skips a panel whose hide has already started.
			if (this._soldierScroll != null && this._btnSoldierScroll != null && playerId == this._soldierScroll.PlayerId)
			{
				this._hideSoldierScroll();
			}
			this._user.removeUser(playerId);
		}
		
		//==================================================
		//ユーザーを準備状態にする
		//==================================================
		public void setReady(ulong playerId)
		{
			this._user.setReady(playerId);
		}

		//==================================================
		//ユーザーを待機中にする
		//==================================================
		public void setUnReady(ulong playerId)
		{
			this._user.setUnReady(playerId);
		}

		public void setButtonUnReady(ulong playerId)
		{
			// Puts the stage view back into its left state and re-enables the buttons; playerId is
			// not read.
			this._stageInfo.OnLeave();
			this.changeButtonsState(true);
		}

		//==================================================
		//パブリックチャットメッセージを追加
		//==================================================
		public void addNewMessage(LobbyChatData chatData)
		{
			// New messages go to the front of the chat list.
			this._chat.pushFront(chatData);
		}

		//==================================================
		//プライベートチャット
		//==================================================
		//テキストエリアに文字列設定
		public void setMessageChatInput(string message)
		{
			this._chatInput.setMessage(message);
		}

		//テキストエリアから文字列取得
		public string getMessageChatInput()
		{
			return this._chatInput.getMessage();
		}

		//==================================================
		//兵力詳細情報表示
		//==================================================
		public void showSoldierDetail(ulong playerId, ListEx<LobbySoldierData> lordDataArr, ListEx<LobbySoldierData> soldierDataArr, ListEx<LobbySoldierData> unionDataArr)
		{
			// Example: mc.x of -414 and a width of 1136 give -414 + 568 = 154, so the backdrop
			// button sits at x = -154.
			float pointPlusX = this.mc.x + MathEx.Floor(this._width / 2);
			float pointPlusY = this.mc.y + MathEx.Floor(this._height / 2);

			// 兵力詳細外ボタン表示
			Lobby self = this;
			this.mc.AttachMovie(this.LINKAGE_BTN_MC, "btnMcSS", -1, false, null, (LWF.Movie mc) => {
				self._btnMcSoldierScroll = mc;
				self._btnSoldierScroll = Jalsato.Service.Susanoo.Ui.ButtonSearcher.search(self._btnMcSoldierScroll, "btn");
				// The backdrop is moved to the negated offset and scaled so one button spans the
				// width by height area; pressing it hides the panel.
				self._btnMcSoldierScroll.x = -pointPlusX;
				self._btnMcSoldierScroll.y = -pointPlusY;
				self._btnMcSoldierScroll.scaleX = self._width / self._btnSoldierScroll.width;
				self._btnMcSoldierScroll.scaleY = self._height / self._btnSoldierScroll.height;
				self._btnSoldierScroll.AddEH(LwfButtonEvent.PRESS, () =>
				{
					self._hideSoldierScroll();
				});
			});

			// 兵力詳細表示
			this.mc.AttachMovie(this.LINKAGE_SOLDIER_SCROLL, "soldierScroll", -1, false, null, (LWF.Movie mc) => {
				self._soldierScroll = new SoldierScrollLobby(mc);
				self._soldierScroll.init(playerId, lordDataArr, soldierDataArr, unionDataArr);
				// Integer halves of WW and HH: 850 / 2 = 425 and 574 / 2 = 287.
				self._soldierScroll.setX(self.WW / 2);
				self._soldierScroll.setY(self.HH / 2);
			});
		}

		private void _hideSoldierScroll()
		{
			//ボタン削除
			this._btnSoldierScroll.ClearEH(LwfButtonEvent.PRESS);
			// The button is removed at once, but the panel first fades to alpha 0 over 5 and is
			// finalized and detached only when the fade completes.
			this.mc.DetachMovie("btnMcSS");
			this._btnSoldierScroll = null;
			this._btnMcSoldierScroll = null;

			//兵力リストを破棄
			Lobby self = this;
			if (this._soldierScroll != null)
			{
				this._soldierScroll.AddTween()
					.Alpha(0)
					.Duration(5)
					.OnComplete((LWF.Movie mc) => {
						self._onHideSoldierScroll();
					}).Start();
			}
		}

		private void _onHideSoldierScroll()
		{
			// Runs from the fade callback. Clearing _soldierScroll makes removeUser and finalize
			// skip the panel afterwards.
			this._soldierScroll.finalize();
			this.mc.DetachMovie("soldierScroll");
			this._soldierScroll = null;
		}
		
		//==================================================
		//終了
		//==================================================
		public override void finalize()
		{
			//ステージ削除
			this._stageInfo.ClearEH(StageInfoLobby.ON_INFO);
			this._stageInfo.ClearEH(StageInfoLobby.ON_READY);
			this._stageInfo.ClearEH(StageInfoLobby.ON_LEAVE);
			this._stageInfo.finalize();
			this._stageInfo = null;

			//チャット送信処理削除
			this._chatInput.ClearEH(ChatInputLobby.START_INPUT);
			this._chatInput.ClearEH(ChatInputLobby.ON_SEND);
			this._chatInput.finalize();
			this._chatInput = null;

			//チャット削除
			this._chat.finalize();
			this._chat = null;

			//ユーザー削除
			if (this._user != null)
			{
				this._user.ClearEH(UserPrivateLobby.INVITE_FRIEND);
				this._user.ClearEH(UserPrivateLobby.INVITE_UNION);
				this._user.ClearEH(UserPrivateLobby.ON_SOLDIER_DETAIL);
				this._user.finalize();
				this._target.DetachMovie("private");
				this._user = null;
			}

			// 兵力詳細ボタン削除
			if (this._btnMcSoldierScroll != null)
			{
				this._btnSoldierScroll.ClearEH(LwfButtonEvent.PRESS);
				this.mc.DetachMovie("btnMcSS");
				this._btnSoldierScroll = null;
				this._btnMcSoldierScroll = null;
			}

			// 兵力詳細削除
			if (this._soldierScroll != null)
			{
				this._soldierScroll.finalize();
				this.mc.DetachMovie("soldierScroll");
				this._soldierScroll = null;
			}

			this._target = null;

			// The base cleanup runs after every child is released.
			base.finalize();
		}
	}
}
