/*
 * Manages a chat panel that slides in from the right edge of the screen. The constructor scales
 * the layout for tablets, stretches the frame to the screen height and parks the panel so that
 * only its open tab shows. Both initialize methods attach the chat movie, and only its load
 * callback builds the UnionChat object and forwards that object's events upward. Opening and
 * closing are tweens on x; _mode (0 closed, 1 moving, 2 open) stops a completion handler from
 * rewiring the buttons in the wrong state. After each tween, exactly one of the open and close
 * buttons is visible and listening.
 */
using LWF;
using TweenLWF;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// ユニオンチャットのウィンドウを管理するクラス.
	/// </summary>
	class UnionChatWindow : ViewBase
	{
		//======================================================================
		//  定数
		//======================================================================
		int OPEN_FRAME_NUM		= 6;	//画面が開く時間
		/// <summary>
		/// Tween durations, counted in frames.
		/// </summary>
		int CLOSE_FRAME_NUM		= 6;	//画面が閉じる時間
		/// <summary>
		/// These are instance fields rather than const because the constructor multiplies them by
		/// the tablet scale.
		/// </summary>
		float MOVE_X 			= 396f;	//開く時に移動する量
		float DEF_W				= 965f;	//背景画像の幅
		float DEF_H				= 640f;	//背景画像の高さ

		//======================================================================
		//  変数
		//======================================================================
		/// <summary>
   		/// モード設定.
		///	0: 閉じた状態（初期状態）
		///	1: 動作中
		///	2: 開いた状態
   		/// </summary>
		private int _mode;

		/// <summary>
   		/// 開くボタン.
   		/// </summary>
		private SubButton _btnOpen;

		/// <summary>
   		/// 閉じるボタン.
   		/// </summary>
		private SubButton _btnClose;

		/// <summary>
   		/// ユニオンチャットが表示される場所.
   		/// </summary>
		private LWF.Movie _target;

		/// <summary>
		/// 取得しているユニオンチャットオブジェクト
		/// </summary>
		public UnionChat unionChat { get; private set; }

		/// <summary>
		/// タブのフレーム
		/// </summary>
		private LWF.Movie _tabFrame;

		/// <summary>
		/// タブの名前
		/// </summary>
		private LWF.Movie _tabName;

		/// <summary>
		/// Shown when opening starts and hidden again once closing completes.
		/// </summary>
		private LWF.Movie _base;

		// 設定
		private bool	_isTablet;	// タブレットか
		private float	_scale;		// スケール
		private float	_width;		// 幅
		private float	_height;	// 高さ

	//======================================================================
	//  関数
	//======================================================================
		/// <summary>
   		/// コンストラクタ.
   		/// </summary>
   		/// <param name="mc">LWFのオブジェクト.</param>
   		/// <param name="width">幅.</param>
   		/// <param name="height">高さ.</param>
   		/// <param name="isTablet">タブレットか.</param>
		public UnionChatWindow( LWF.Movie mc , float width , float height , bool isTablet ) :	base( mc )
		{
			// Starts at 0, so the _onCloseComplete call in either initialize method passes its
			// guard and wires the open button.
			_mode	 	= 0;
			_target 	= this.mc.SearchMovieInstance("target");
			_btnOpen 	= new SubButton( this.mc.SearchMovieInstance("btnOpen"));
			_btnClose 	= new SubButton( this.mc.SearchMovieInstance("btnClose"));

			_tabFrame 	= this.mc.SearchMovieInstance("frame_tab");
			_tabName 	= this.mc.SearchMovieInstance("tab_name");

			_base	 	= this.mc.SearchMovieInstance("base");

			_isTablet	= isTablet;
			// Tablets draw the whole panel at 1.5 times its size, and the move distance and
			// background size scale with it.
			_scale		= 1.0f;
			if(_isTablet)
			{
				_scale = 1.5f;
			}
			_width		= width;
			_height 	= height;

			// 画面調整用計算
			MOVE_X		*= _scale;
			DEF_W		*= _scale;
			DEF_H		*= _scale;

			// The extra screen height is converted into the movie's own units, because this.mc is
			// scaled by _scale below; for example, a tablet with a height of 1200 has DEF_H 960
			// and gets (1200 - 960) / 1.5 = 160.
			float offset			= (_height - DEF_H) / _scale;

			// フレームのY位置とサイズ調整
			LWF.Movie bottomMC		= this.mc.SearchMovieInstance("frameBottom");
			// The bottom frame moves down by that extra height, and the centre frame below is
			// stretched to fill the gap.
			bottomMC.y 				+= offset;

			LWF.Movie centerMC		= this.mc.SearchMovieInstance("frameCenter");
			// With scale 1 and offset 0 this is 1.0. With the tablet example above it is
			// (522.6+160)/522.6, about 1.31.
			centerMC.scaleY			 = (522.6f + offset) / 522.6f;

			// mcのスケール調整
			this.mc.scaleX*= _scale;
			this.mc.scaleY*= _scale;

			// This right-aligns the scaled background; for example, a width of 1136 on a phone
			// gives x = 171, while a width of 2048 on a tablet gives 2048 - 1447.5 = 600.5.
			setX( _width - DEF_W );	//x軸の調整
			setY( 0f );				//y軸の調整
		}

		/// <summary>
   		/// 初期化処理.
   		/// </summary>
   		/// <param name="unionName">Union name.</param>
   		/// <param name="unionFlag">Union flag.</param>
   		/// <param name="dataList">Data list.</param>
		public void initialize( string unionName, string unionFlag, ListEx<UnionChat.ChatData> dataList)
		{
			// イベント時の対応
			UnionChatWindow self = this;

			// The tabs show for the normal chat and are hidden for the battle-result chat below.
			_tabFrame.SetVisible(true);
			_tabName.SetVisible(true);

			// ユニオンログチャットの情報を初期化
			_attachLWF(_target, "unionChat", "unionChat", (() => {
				// unionChat stays null until the attached movie reports that it has loaded.
				self._onAddUnionChat(unionName,unionFlag,dataList);
			}), false);

			// 初期化
			_onCloseComplete();
		}

		// 戦闘結果ユニオンチャットの情報を初期化
		public void initBattleResultChat( ListEx<UnionChat.ChatData> dataList)
		{
			// イベント時の対応
			UnionChatWindow self = this;
			_tabFrame.SetVisible(false);
			_tabName.SetVisible(false);

			//戦闘結果ユニオン情報を初期化.
			_attachLWF(_target, "unionChat", "unionChat", (() => {
				self._onAddBattleResultChat(dataList);
			}), false);

			// 初期化
			_onCloseComplete();
		}

		/// <summary>
   		/// モード取得.
   		/// </summary>
   		/// <returns>The mode.</returns>
		public int getMode()
		{
			return _mode;
		}

		/// <summary>
   		/// ユニオンチャット中身追加
   		/// </summary>
   		/// <param name="unionName">Union name.</param>
   		/// <param name="unionFlag">Union flag.</param>
   		/// <param name="dataList">Data list.</param>
		private void _onAddUnionChat(string unionName,string unionFlag,ListEx<UnionChat.ChatData > dataList)
		{
			// イベント時の対応
			UnionChatWindow self = this;
			// The chat is sized with the unscaled screen width and height, not with the scaled
			// DEF_W and DEF_H.
			unionChat = new UnionChat( _target["unionChat"] , _width , _height , _isTablet );
			unionChat.initialize(unionName,unionFlag,dataList);
			// Each event is re-dispatched under the same name from this window, so listeners only
			// need to register here.
			unionChat.AddEH( "PUSH_INFO_UnionChatEvent", (() => {
				self.DispatchE( "PUSH_INFO_UnionChatEvent" );
			}));

			unionChat.AddEH( "PUSH_TXT_INPUT_UnionChatEvent", (() => {
				self.DispatchE( "PUSH_TXT_INPUT_UnionChatEvent" );
			}));

			unionChat.AddEH("SUBMIT_TXT_UnionChatEvent", (() => {
				// The second element of the current event arguments is passed on unchanged.
				self.DispatchEventE( "SUBMIT_TXT_UnionChatEvent" ,
									((object[])LWF.Movie.args)[1]			// ユニオンチャットボタンのインスタンスネーム
				);
			}));

			unionChat.AddEH("SHOW_DIALOG_UnionChatEvent", (() => {
				self.DispatchEventE( "SHOW_DIALOG_UnionChatEvent" ,
									((object[])LWF.Movie.args)[1]
				);
			}));

			unionChat.AddEH("JOIN_LOBBY_UnionChatEvent", (() => {
				self.DispatchEventE( "JOIN_LOBBY_UnionChatEvent" ,
									((object[])LWF.Movie.args)[1]			// ユニオンチャットボタンのインスタンスネーム
				);
			}));
		}

		// 戦闘結果ユニオンチャット中身追加
		private void _onAddBattleResultChat(ListEx<UnionChat.ChatData > dataList)
		{
			UnionChatWindow self = this;
			// The battle-result chat forwards only the text-input and submit events.
			unionChat = new UnionChat( _target["unionChat"] , _width , _height , _isTablet );
			unionChat.initBattleResultChat(dataList);


			//イベント情報を受取る【戦闘結果ユニオンチャット】
			unionChat.AddEH("PUSH_TXT_INPUT_UnionChatEvent", (() => {
				self.DispatchE( "PUSH_TXT_INPUT_UnionChatEvent" );
			}));

			//戦闘結果ユニオンチャットの入力.
			unionChat.AddEH("SUBMIT_TXT_UnionChatEvent", (() => {
				self.DispatchEventE( "SUBMIT_TXT_UnionChatEvent" ,
									((object[])LWF.Movie.args)[1]			// ユニオンチャットボタンのインスタンスネーム
				);
			}));
		}


		/// <summary>
   		/// 表示完了
   		/// </summary>
   		private void _onShowComplete()
   		{
			// Only a finished opening tween, which has set _mode to 2, may wire the close button.
			if(_mode != 2) return;
	   		//閉じるボタンの初期化
	   		UnionChatWindow self = this;
	   		_btnOpen.setVisible(false);
	   		_btnClose.setVisible(true);
	   		_btnClose.init();
	   		_btnClose.AddEH(SubButton.PRESS, (() =>
	   		{
				_mode = 1;	// モード変更
	   			// The handler is removed at once, so further presses during the tween cannot start
	   			// a second slide.
	   			_btnClose.ClearEH(SubButton.PRESS);

				Tween tween = LWFTween.AddTween(self.mc);
				// Closing moves the panel right by the scaled MOVE_X, which undoes the opening
				// move.
				tween.X(self.mc.x + MOVE_X).Duration(CLOSE_FRAME_NUM);
				tween.OnComplete((m)=>
				{
					_mode = 0;
					self._onCloseComplete();
				});
				tween.Start();
			}));
	   }

		/// <summary>
   		/// 閉じるON_END
   		/// </summary>
   		private void _onCloseComplete()
   		{
			// Skips the wiring unless the panel is closed, which is the constructor state or the
			// state after a finished closing tween.
			if(_mode != 0) return;
	   		//開くボタンの初期化
	   		UnionChatWindow self = this;
	   		_btnClose.setVisible(false);
	   		_btnOpen.setVisible(true);
	   		_btnOpen.init();
	   		// The background stays hidden while only the tab is on screen.
	   		_base.Visible = false;

	   		_btnOpen.AddEH(SubButton.PRESS, (() =>
	   		{
	   			self._base.Visible = true;
				_mode = 1;	// モード変更
	   			_btnOpen.ClearEH(SubButton.PRESS);

				Tween tween = LWFTween.AddTween(self.mc);
				// Opening moves the panel left by the scaled MOVE_X, for example 396 on a phone or
				// 594 on a tablet.
				tween.X(self.mc.x - MOVE_X).Duration(OPEN_FRAME_NUM);
				tween.OnComplete((m)=>
				{
					_mode = 2;
					self._onShowComplete();
				});
				tween.Start();
			}));
	   }

	   /// <summary>
   		/// クリア.
   		/// </summary>
		public override void finalize()
		{
			// Running tweens on this LWF are stopped before the buttons they would rewire are
			// released.
			TweenLWF.LWFTween.StopTweens(mc.lwf);

			// ボタン
	   		_btnOpen.finalize(); _btnOpen = null;
	   		_btnClose.finalize(); _btnClose = null;

	   		// ユニオンチャット
			unionChat.finalize();
			unionChat = null;

			base.finalize();
		}
	}
}
