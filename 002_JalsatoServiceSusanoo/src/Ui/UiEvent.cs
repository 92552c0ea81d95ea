namespace Jalsato.Service.Susanoo.Ui
{
	//  ===========================================================================
	/// <summary>
	/// UIEvent
	/// </summary>
	//  ===========================================================================
	internal class UiEvent
	{
		/// <summary>
		/// ズームボタン表示
		/// </summary>
		public const string SHOW_ZOOMBTN= "SHOW_ZOOMBTN";
		
		/// <summary>
		/// ズームボタン非表示
		/// </summary>
		public const string HIDE_ZOOMBTN= "HIDE_ZOOMBTN";
		
		/// <summary>
		/// ビルダーウインドウ表示
		/// </summary>
		public const string SHOW_WINDOW_BUILDER= "SHOW_WINDOW_BUILDER";
				
		/// <summary>
		/// ジェムウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_GEM= "SHOW_WINDOW_GEM";	
		
		/// <summary>
		/// シールドウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_SHIELD= "SHOW_WINDOW_SHIELD";
				
		/// <summary>
		/// バトルウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_BATTLE= "SHOW_WINDOW_BATTLE";	
				
		/// <summary>
		/// ショップウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_SHOP= "SHOW_WINDOW_SHOP";
		
		/// <summary>
		/// オプションウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_OPTION= "SHOW_WINDOW_OPTION";
		
		/// <summary>
		/// フレンドウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_FRIEND= "SHOW_WINDOW_FRIEND";
		
		/// <summary>
		/// インフォウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_INFO= "SHOW_WINDOW_INFO";
		
		/// <summary>
		/// ミッションウインドウ表示
		/// </summary>		
		public const string SHOW_WINDOW_MISSION= "SHOW_WINDOW_MISSION";
		
		/// <summary>
		/// ランキングウインドウ表示
		/// </summary>
		public const string SHOW_WINDOW_RANKING = "SHOW_WINDOW_RANKING";
		
		/// <summary>
		/// バトルログウインドウ表示
		/// </summary>
		public const string SHOW_WINDOW_BATTLELOG = "SHOW_WINDOW_BATTLELOG";
		
		/// <summary>
		/// アイテム一覧ウィンドウ表示
		/// </summary>
		public const string SHOW_WINDOW_ITEM = "SHOW_WINDOW_ITEM";
		
		/// <summary>
		/// ウィンドウ非表示
		/// </summary>		
		public const string HIDE_WINDOW= "HIDE_WINDOW";
		
		/// <summary>
		/// 建築メニューボタン押下
		/// </summary>		
		public const string BUILDER_MENU_BTN_PRESS= "BUILDER_MENU_BTN_PRESS";
		
		/// <summary>
		/// 建築メニュー非表示
		/// </summary>
		public const string HIDE_BUILDER_MENU = "HIDE_BUILDER_MENU";
		
		/// <summary>
		/// シーン遷移アニメーション開始
		/// </summary>
		public const string SHOW_TRANSITION = "SHOW_TRANSITION";

		/// <summary>
		/// シーン遷移アニメーションの途中でシーンが入れ替わるタイミングで発行されるコールバックごとにこのイベントを発行する
		/// </summary>
		public const string ON_SHOW_TRANSITION = "ON_SHOW_TRANSITION";
		
		/// <summary>
		/// シーン遷移アニメーション終了
		/// </summary>
		public const string HIDE_TRANSITION = "HIDE_TRANSITION";

		/// <summary>
		/// メニュー表示のアニメーションの終了時にこのイベントを発行する
		/// </summary>
		public const string ON_HIDE_TRANSITION = "ON_HIDE_TRANSITION";

		/// <summary>
		/// PVP画面出現
		/// </summary>
		public const string GO_BATTLE_PVP = "GO_BATTLE_PVP";
		
		/// <summary>
		/// アップデート下ゲーム停止
		/// </summary>
		public const string GAME_STOP = "GAME_STOP_UI";
		
		/// <summary>
		/// アップデート上ゲーム再開
		/// </summary>
		public const string GAME_RESTART = "GAME_RESTART";
		
		/// <summary>
		/// 拡張メニューの展開を開始
		/// </summary>
		public const string EXPANSION_OPEN = "EXPANSION_OPEN";

		/// <summary>
		/// 拡張メニューの格納を開始
		/// </summary>
		public const string EXPANSION_CLOSE = "EXPANSION_CLOSE";

		/// <summary>
		/// マルチプレイ募集ランキングウインドウ表示
		/// </summary>
		public const string SHOW_WINDOW_MULTIPLAY_LOBBY = "SHOW_WINDOW_MULTIPLAY_LOBBY";
    }
}
