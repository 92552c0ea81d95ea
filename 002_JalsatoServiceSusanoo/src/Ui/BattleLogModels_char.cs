namespace Jalsato.Service.Susanoo.Ui
{
	/// ==============================================
	/// 味方データ
	/// 
	/// @category UI
	/// @since	2017/11/14
	/// ==============================================
	public class BattleLogAllyData
	{
		/// <summary>
		/// プレーヤーID
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ulong playerId;
		/// <summary>
		/// 武将
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ListEx<BattleLogUnitData> lordDataArr;
		/// <summary>
		/// 兵士
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ListEx<BattleLogUnitData> soldierDataArr;
		/// <summary>
		/// ユニオン
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ListEx<BattleLogUnitData> unionDataArr;
		/// <summary>
		/// 殲滅率
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int destructionRate;
		/// <summary>
		/// ユザー名
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public string userName;
	}

	/// ==============================================
	/// ユニットの使用状況データ
	/// 
	/// @category UI
	/// @since	2017/11/14
	/// ==============================================
	public class BattleLogUnitData
	{
		/// <summary>
		/// 名前
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public string name;
		/// <summary>
		/// 武将LV
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int lvNum;
		/// <summary>
		/// 個数
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int useNum;
	}

	/// ==============================================
	/// 戦闘ログデータ
	/// 
	/// @category UI
	/// @since	2017/11/14
	/// ==============================================
	public class BattleLogData
	{
		/// <summary>
		/// 戦闘ID
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ulong			battleId;
		/// <summary>
		/// 自分が勝ったときtrue
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public bool			isWin;
		/// <summary>
		/// プレーヤーID
		/// 
		/// @category プロパティー
		/// @since	2017/11/17
		/// </summary>
		public ulong playerId;
		/// <summary>
		/// 相手の名前
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public string			enemyName;
		/// <summary>
		/// 相手のリーグ名
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public string			playerLeague;
		/// <summary>
		/// 相手のユニオン名
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public string			unionName;
		/// <summary>
		/// 相手のユニオンの旗
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public string			unionFlag;
		/// <summary>
		/// トロフィー数
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int			trophyNum;
		/// <summary>
		/// オーブを獲得できる量
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int			resultOrbNum;
		/// <summary>
		/// マテリアを獲得できる量
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int			resultMateriaNum;
		/// <summary>
		/// トロフィーを獲得できる量
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int			resultTrophyNum;
		/// <summary>
		/// 武将データ
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ListEx<BattleLogUnitData> lordDataArr;
		/// <summary>
		/// 兵士データ
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ListEx<BattleLogUnitData> soldierDataArr;
		/// <summary>
		/// ユニオンデータ
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ListEx<BattleLogUnitData> unionDataArr;
		/// <summary>
		/// 味方のデータ
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public ListEx<BattleLogAllyData> battleLogAllyData;
		/// <summary>
		/// 破壊数
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int			damageNum;
		/// <summary>
		/// 破壊レベルのスコア
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public int			damageLv;
		/// <summary>
		/// 戦闘した時間
		/// 
		/// @category プロパティー
		/// @since	2017/11/14
		/// </summary>
		public long battleTime;
		/// <summary>
		/// リプレイボタンが表示されているときtrue
		/// 
		/// @category プロパティー
		/// @since	2017/11/17
		/// </summary>
		public bool isEnableReplay;
		/// <summary>
		/// リベンジできるときtrue
		/// 
		/// @category プロパティー
		/// @since	2017/11/17
		/// </summary>
		public bool isEnableRevenge;
		/// <summary>
		/// マルチ戦のログならtrue
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public bool isMulti;
		/// <summary>
		/// 前のデータ
		/// 
		/// @category プロパティー
		/// @since	2017/11/17
		/// </summary>
		public BattleLogData prev;
		/// <summary>
		/// 次のデータ
		/// 
		/// @category プロパティー
		/// @since	2017/11/17
		/// </summary>
		public BattleLogData next;
		/// <summary>
		/// Y座標
		/// 
		/// @category プロパティー
		/// @since	2017/11/17
		/// </summary>
		public float y;

		/// <summary>
		/// 	New表示するときtrue
		/// 	
		/// 	@category	プロパティー
		/// 	@param 最後にログインしたときの時間
		/// 	@since		2017/11/14
		/// 	@return		最後のログインより新しいときtrue
		/// </summary>
		public bool IsNew(long lastLoginTime)
		{
			// The battle must be strictly later than the last login, so one at exactly that time
			// is not marked new.
			return battleTime > lastLoginTime;
		}
	}




	/// ==============================================
	/// 戦闘ログ
	/// 
	/// @category UI
	/// @since	2017/11/17
	/// ==============================================
	internal class BattleLogEvent
	{
		/// <summary>
		/// リプレイボタンを押したときに送るイベント名
		/// 
		/// @category プロパティー
		/// @since	2017/11/16
		/// </summary>
		public const string REPLAY = "REPLAY_BattleLogEvent";
		/// <summary>
		/// リベンジボタンを押したときに送るイベント名
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		public const string REVENGE = "REVENGE_BattleLogEvent";
		/// <summary>
		/// 兵士の情報を見る
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		public const string SOLDIER_DETAIL = "SOLDIER_DETAIL_BattleLogEvent";
		/// <summary>
		/// 相手の情報を見る
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		public const string VISIT_PLAYER = "VISIT_PLAYER_BattleLogEvent";
		/// <summary>
		/// ユニオンの情報を見る
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		public const string SHOW_UNION = "SHOW_UNION_BattleLogEvent";

		/// <summary>
		/// マルチ戦のログ(結果詳細を見る)
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public const string SHOW_MULTI_RESULT = "SHOW_MULTI_RESULT_BattleLogEvent";

		/// <summary>
		/// マルチ戦のログ(結果詳細から、兵士の情報を見る)
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public const string SHOW_MULTI_RESULT_SOLDIER_DETAIL = "SHOW_MULTI_RESULT_SOLDIER_DETAIL_BattleLogEvent";
	}


	public class MultiBattleLogData
	{
		/// <summary>
		/// ユーザネーム
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public string userName;
		/// <summary>
		/// プレーヤーID
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public ulong playerId;
		/// <summary>
		/// 自分のときtrue
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public bool isSelf;
		/// <summary>
		/// パーセンテージ
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public int percentNum;
	}

	/// ==============================================
	/// マルチリザルトウィンドウ
	/// 
	/// @category UI
	/// @since	2017/11/24
	/// ==============================================
	internal class MultiResultWindowBattleLog : ViewBase
	{
		/// <summary>
		/// 詳細画面を開く
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public static string ON_INFO = "ON_INFO_MultiResultWindowBattleLog";
		/// <summary>
		/// 詳細画面を閉じる
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		public static string CLOSE = "CLOSE_MultiResultWindowBattleLog";
		/// <summary>
		/// ユニットリンケージ名
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		private string LINKAGE_UNIT = "_battleLog_" + "_multiResultWindow_unitMultiResult";
		/// <summary>
		/// ユニットの縦
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		private int UNIT_H			       = 53;
		/// <summary>
		/// 閉じるボタン
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		private SubButton _btnClose;
		/// <summary>
		/// ターゲット
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		private LWF.Movie _target;
		/// <summary>
		/// ユニット
		/// 
		/// @category プロパティー
		/// @since	2017/11/24
		/// </summary>
		private ListEx<UnitMultiResultBattleLog> _unitArr;

		/// <summary>
		/// ==============================================
		/// コンストラクタ
		/// 
		/// @category 関数
		/// @since	2017/11/24
		/// @return 生成後のインスタンス
		/// ==============================================
		public MultiResultWindowBattleLog(LWF.Movie mc)
			: base(mc)
		{
			_btnClose				= new SubButton(this.mc.SearchMovieInstance("btnCloseBattleLog",true));
			_target = this.mc.SearchMovieInstance("target", true);

		}
		/// ==============================================
		/// 初期化
		/// 
		/// @category 関数
		/// @since	2017/11/24
		/// ==============================================
		public void init(ListEx<MultiBattleLogData> userDataArr)
		{
			MultiResultWindowBattleLog self = this;

			_unitArr			       = new ListEx<UnitMultiResultBattleLog>();
			int userLen				= userDataArr.Length;
			for(int i = 0; i < userLen; i++)
			{
				// userData is declared inside the loop, so each row's callback keeps its own entry
				// and dispatches that row's playerId.
				MultiBattleLogData userData = userDataArr[i];
				// The child name "unit" + i must match the name finalize detaches.
				_target.AttachMovie(LINKAGE_UNIT,"unit" + i, -1,false
				                   ,null
				                   ,(LWF.Movie mc) =>
				                   {
										UnitMultiResultBattleLog unit = new UnitMultiResultBattleLog(mc);
										unit.AddEH(UnitMultiResultBattleLog.ON_INFO,()=>
										           {
										          	self.DispatchEventE(ON_INFO,userData.playerId);
										           });
				                        unit.init(i,userData.userName,userData.isSelf,userData.percentNum);
				                        // Rows stack downward 53 units apart, so the third row (i
				                        // = 2) sits at y = 106.
				                        unit.setY(UNIT_H*i);
				                        _unitArr.Add(unit);
				                   }
				                   ,null
				                   ,null
				                   ,null
				                   ,null
                                   );
			}
			_btnClose.AddEH(SubButton.PRESS							,()=>
			 {
				self.DispatchE(CLOSE);
			 });
			_btnClose.init ();
		}
		/// ==============================================
		/// 破棄
		///
		/// @category 関数
		/// @since	2017/11/24
		/// ==============================================
		public override void finalize()
		{
			int unitLen = _unitArr.Length;
			for(int i = 0; i < unitLen; i++)
			{
				UnitMultiResultBattleLog unit = _unitArr[i];
				// The ON_INFO handler is cleared before the unit is finalized and its movie
				// detached.
				unit.ClearEH (UnitMultiResultBattleLog.ON_INFO);
				unit.finalize();
				_target.DetachMovie("unit" + i);
				unit = null;
			}
			_unitArr			= null;
			_target             = null;
			_btnClose.ClearEH(SubButton.PRESS);
			_btnClose.finalize();
			_btnClose			= null;


			base.finalize();
		}

	}



	/// ==============================================
	/// プレイヤー一覧の選択メニュー
	/// 
	/// @category UI
	/// @since	2017/11/20
	/// ==============================================
	internal class PlayerMenuBattleLog : ViewBase
	{
		/// <summary>
		/// ボタンを表示するマスク
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		private LWF.Movie _scrollMaskSet;
		/// <summary>
		/// 相手の情報を共有するボタン
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		private SubButton _btnVisit;
		/// <summary>
		/// 相手のユニオンを見る
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		private SubButton _btnUnion;
		/// <summary>
		/// 背景
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		private LWF.Movie _bg;

		/// <summary>
		/// 相手の情報を共有
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		public static string VISIT = "visit_PlayerMenuBattleLog";
		/// <summary>
		/// 相手のユニオンを見る
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		public static string UNION = "union_PlayerMenuBattleLog";
		/// <summary>
		/// プレーヤーID
		/// 
		/// @category プロパティー
		/// @since	2017/11/20
		/// </summary>
		private ulong playerId;

		/// ==============================================
		/// コンストラクタ
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// @return 生成後のインスタンス
		/// ==============================================
		public PlayerMenuBattleLog(LWF.Movie mc)
			:base(mc)
		{
			_scrollMaskSet						= this.mc.SearchMovieInstance("scrollMaskSet",true);
			_btnVisit							= new SubButton(_scrollMaskSet.SearchMovieInstance("btnVisitBattleLog",true));
			_btnUnion							= new SubButton(_scrollMaskSet.SearchMovieInstance("btnUnionBattleLog",true));
			_bg									= _scrollMaskSet.SearchMovieInstance("bg",true);
		}

		/// ==============================================
		/// 初期化
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		public void init(ulong playerId, string playerName,string unionName)
		{
			PlayerMenuBattleLog self = this;
			this.playerId = playerId;
			// A null name becomes an empty string, so SetText always receives a string.
			if (playerName == null) {
				playerName = string.Empty;
			}
			_bg.SetText("txtName",playerName);
			_btnVisit.AddEH(SubButton.PRESS			,()=>
				{
					self._visit();
				});
			_btnVisit.init();

			// The union button is kept hidden, and only the visit button gets a handler here.
			_btnUnion.setVisible (false);
			mc.GotoAndPlay ("show");
			// Both the menu and its mask play "show", and finalize stops the mask's timeline.
			_scrollMaskSet.GotoAndPlay ("show");
		}
		/// ==============================================
		/// ボタンを押したときの処理
		/// 
		/// @category 関数
		/// @since	2017/2/25
		/// ==============================================
		private void _visit()
		{
			DispatchEventE(VISIT, playerId);
		}
        /// ==============================================
        /// ボタンを押したときの処理
        /// 
        /// @category 関数
        /// @since	2017/2/25
        /// ==============================================
        private void _showUnion()
		{
            DispatchE(UNION);
		}
		/// ==============================================
		/// 破棄
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		public override void finalize()
		{

			_bg				= null;
			_btnUnion.finalize();
			_btnUnion		= null;
			_btnVisit.finalize();
			_btnVisit		= null;



			_scrollMaskSet.Stop();
			_scrollMaskSet		= null;

			base.finalize ();
		}
	}

	/// ==============================================
	/// 使用したユニット一覧のスクロールメニュー
	/// 
	/// @category UI
	/// @since	2016/5/30
	/// ==============================================
	internal class SoldierScrollBattleLog : ViewBase
	{
		/// <summary>
		/// 開いたら、右にスクロールさせる
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private string ON_SHOW = "onShowSoldierScrollBattleLog";
		/// <summary>
		/// リンケージ名
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private string				LINKAGE_UNIT						= "_battleLog_" + "_unit_unitUseSoldier";
		/// <summary>
		/// ボタン同士の横のスペース
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private int					DISTANCE_X							= 2;
		/// <summary>
		/// ボタンの横サイズ
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private int					BTN_W								= 77;
		/// <summary>
		/// ボタン同士の縦のスペース
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private int					DISTANCE_Y							= 7;
		/// <summary>
		/// ボタンの縦サイズ
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private int					BTN_H								= 95;
		/// <summary>
		/// ポウザーション前のtargetのx座標
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float					TARGET_X							= -159;
		/// <summary>
		/// 見えているエリアの横サイズ
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float					SHOW_AREA_W							= 380;
		/// <summary>
		/// 見えているエリアの最大x座標
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float					VISIBLE_MAX							= -273;
		/// <summary>
		/// 見えているエリアの最小x座標
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float					VISIBLE_MIN							= 195;
		/// <summary>
		/// ベースボタン
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private LWF.Button			_btnBase;
		/// <summary>
		/// ボタンを表示するマスク
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private LWF.Movie			_scrollMaskSet;
		/// <summary>
		/// ターゲットムービー
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private LWF.Movie			_target;
		/// <summary>
		/// インスタンスを参照する
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private ListEx<UnitUseSoldierBattleLog> _btnArr;
		/// <summary>
		/// 現在タップしているボタン
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private UnitUseSoldierBattleLog _nowBtn;
		/// <summary>
		/// 冊子の端
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private PaperEdgeCol		_paperEdge;
		/// <summary>
		/// 各ボタンの横幅の合計－表示エリアの横幅
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_btnsW;
		/// <summary>
		/// 始めに触った場所のｘ座標
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_firstX;
		/// <summary>
		/// 始めに触った場所のｙ座標
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_firstY;
		/// <summary>
		/// 動く前のx座標
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_beforeX;
		/// <summary>
		/// 移動前のtargetのx座標
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_beforeTargetX;
		/// <summary>
		/// 移動力
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_movePower;
		/// <summary>
		/// スワイプが必要かを判定するbool
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private bool				_isMustSwipe;
		/// <summary>
		/// 押されているかを判定するbool
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private bool				_anyPressed;
		/// <summary>
		/// スワイプを開始した時間
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_t0;
		/// <summary>
		/// 最後に座標を更新した時間
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_t1;
		/// <summary>
		/// マウスで触った座標x
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_pX0;
		/// <summary>
		/// マウスで触った座標y
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_pY0;
		/// <summary>
		/// マウスで触った座標x
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_pX1;
		/// <summary>
		/// マウスで触った座標y
		/// 
		/// @category プロパティ
		/// @since	2017/11/20
		/// </summary>
		private float				_pY1;
		/// <summary>
		/// ==============================================
		/// コンストラクタ
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// @return 生成後のインスタンス
		/// ==============================================
		public SoldierScrollBattleLog(LWF.Movie mc)
			: base(mc)
		{
			_btnBase							= ButtonSearcher.search(this.mc,"btnBase");
			_scrollMaskSet						= this.mc.SearchMovieInstance("scrollMaskSet",true);
			_target							    = _scrollMaskSet.SearchMovieInstance("target",true);
			_paperEdge							= new PaperEdgeCol(_scrollMaskSet.SearchMovieInstance("paperEdge",true)
			                                                       ,new ListEx<float>(){208f,227.35f,208f,227.35f,208f,227.35f},
                                                                      new ListEx<float> { 227.35f, 208f, 227.35f, 208f, 227.35f, 208f }, 1306.05f);
		}

		/// ==============================================
		/// 初期化
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		public void init(ListEx<BattleLogUnitData> soldierDataArr, ListEx<BattleLogUnitData> unionDataArr, ListEx<BattleLogUnitData> lordDataArr = null)
		{
			SoldierScrollBattleLog self = this;
			_btnArr							= new ListEx<UnitUseSoldierBattleLog>();
			int num = 0;
			if(lordDataArr != null)
			{
				int lordLen					= lordDataArr.Length;
				for(int i = 0; i < lordLen; i++)
				{
					BattleLogUnitData lData		= lordDataArr[i];
					// num keeps counting across lords, soldiers and union units in that order, so
					// all three share one grid and one "unit" + num naming sequence.
					_target.AttachMovie(LINKAGE_UNIT,"unit" + num,-1
				                    ,false
				                    ,null
				                    ,(LWF.Movie mc) =>
				                    {
												UnitUseSoldierBattleLog unit				= new UnitUseSoldierBattleLog(mc);
												unit.init("lord",lData.name,lData.lvNum, lData.useNum);
												// Units fill a two-row grid column by column. Even
												// num goes to the top row and odd num to the bottom,
												// and each pair shares a column. For num = 5, x = 79
												// * 2 = 158 and y = 102 * 1 = 102.
												unit.setX((BTN_W + DISTANCE_X) * MathEx.Floor(num/2));
												unit.setY((BTN_H + DISTANCE_Y ) * (num%2));
												_btnArr.Add(unit);
				                    }
				                    ,null
				                    ,null
				                    ,null
				                    ,null
                                   );
					num++;
				}
			}

			if(soldierDataArr != null)
			{
				int unitLen                     = soldierDataArr.Length;
				for(int i = 0; i < unitLen; i++)
				{
					BattleLogUnitData uData		= soldierDataArr[i];
					_target.AttachMovie(LINKAGE_UNIT,"unit" + num,-1
					                    ,false
					                    ,null
					                    ,(LWF.Movie mc) =>
				                    {
						UnitUseSoldierBattleLog unit				= new UnitUseSoldierBattleLog(mc);
						unit.init("soldier",uData.name,uData.lvNum, uData.useNum);
						unit.setX((BTN_W + DISTANCE_X) * MathEx.Floor(num/2));
						unit.setY((BTN_H + DISTANCE_Y ) * (num%2));
						_btnArr.Add(unit);
					}
					                    ,null
					                    ,null
					                    ,null
					                    ,null
                                     );
					num++;
				}
			}


			if(unionDataArr != null)
			{
				int unitLen                     = unionDataArr.Length;
				for(int i = 0; i < unitLen; i++)
				{
					BattleLogUnitData uData		= unionDataArr[i];
					_target.AttachMovie(LINKAGE_UNIT,"unit" + num,-1
					                    ,false
					                    ,null
					                    ,(LWF.Movie mc) =>
				                    {
						UnitUseSoldierBattleLog unit				= new UnitUseSoldierBattleLog(mc);
						unit.init("union",uData.name,uData.lvNum, uData.useNum);
						unit.setX((BTN_W + DISTANCE_X) * MathEx.Floor(num/2));
						unit.setY((BTN_H + DISTANCE_Y ) * (num%2));
						_btnArr.Add(unit);
					}
					                    ,null
					                    ,null
					                    ,null
					                    ,null
                                     );
					num++;
				}
			}

			// Swiping is enabled only when the two-row grid plus a 30-unit margin is wider than
			// SHOW_AREA_W. Each column is 79 wide, so 9 units make 5 columns and give 395 + 30 =
			// 425 > 380, which turns swiping on. 8 units give 316 + 30 = 346, and swiping stays
			// off.
			if((DISTANCE_X + BTN_W)*MathEx.Ceil(_btnArr.Length/2.0f ) + 30 > SHOW_AREA_W)
			{
				// _btnsW is the size of the leftmost allowed target x, and the target is kept
				// between -_btnsW and TARGET_X. For 9 units this is 395 - 380 + 159 + 50 = 224, so
				// x stays within [-224, -159].
				_btnsW						= (BTN_W + DISTANCE_X)*MathEx.Ceil(_btnArr.Length/2.0f ) - SHOW_AREA_W - TARGET_X + 50;
				_isMustSwipe				= true;
			}
			else
			{
				// _btnsW is not touched here, so it keeps its previous value, 0 on first use.
				// _checkSwipe and _endSwipe both treat 0 or less as having no scroll range.
				_isMustSwipe				= false;
			}
			// ON_SHOW is registered before "show" plays so the event raised by that timeline is
			// caught.
			lwfSetEventHandler(ON_SHOW,(LWF.Movie m,LWF.Button c)=>
			                   {
				self._onShow();
			});
			mc.GotoAndPlay("show");
		}
		/// ==============================================
		/// 開いたら、右にスクロールさせる
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		private void _onShow()
		{
			// The handler is cleared first so the timeline event is handled once. The movie is
			// then stopped on the frame that raised it, and only after that are the touch handlers
			// armed.
			lwfClearEventHandler(ON_SHOW);

			mc.Stop ();
			_setSwipe();
		}
		/// ==============================================
		/// 見えているかを判定する
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		private void _checkShowcaseVisible()
		{
			int btnLen										= _btnArr.Length;
			for(int i = 0; i < btnLen; i++)
			{
				UnitUseSoldierBattleLog unit						= _btnArr[i];
				if(unit != null)
				{
					// Adding the current target offset converts a unit's position from
					// target-local to mask coordinates.
					float unitX 									= unit.getX() + _target.x;
					float unitRightX 								= unit.getX() + BTN_W + _target.x;

					// A unit is hidden when its left edge is right of VISIBLE_MIN (195) or its
					// right edge is left of VISIBLE_MAX (-273). Anything overlapping that span
					// stays visible.
					if(unitX > VISIBLE_MIN
					|| unitRightX < VISIBLE_MAX)
					{
						unit.setVisible(false);
					}
					else
					{
						unit.setVisible(true);
					}
				}
			}
		}
		/// ==============================================
		/// スワイプするかを判定
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			SoldierScrollBattleLog self						= this;
			_anyPressed										= false;
			// Clearing ENTER_FRAME also stops a running fling. Every button handler is cleared
			// first, so re-arming never stacks handlers.
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			// true comes only from a press that interrupts a fling, and that press is taken as the
			// start of a new drag.
			if (shouldStartSwipeImmeidately) {
				self._startSwipe ();
			} else {
				_btnBase.AddEH(LwfButtonEvent.PRESS				,()=>
				                                                {
					self._startSwipe();
				});
			}
		}
		/// ==============================================
		/// スワイプが開始されたら、スワイプ
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		private void _startSwipe()
		{
			initTouchScale();

			// PRESS is cleared so further presses during this drag do not restart it. _setSwipe or
			// _endSwipe adds it again.
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_nowBtn										= null;

			_firstX										= touchX;
			_firstY										= touchY;
			// A non-zero _t0 marks a touch that has not yet passed the drag threshold. It is set
			// to 0 once the drag starts or the touch ends.
			_t0											= _t1 = UnityEngine.Time.time;
			_pX0										= _pX1 = _firstX;
			_pY0										= _pY1 = _firstY;
			_beforeX									= _firstX;
			_beforeTargetX								= _target.x;

			SoldierScrollBattleLog self					= this;
			_btnBase.AddEH(LwfButtonEvent.RELEASE			,()=>
				                                {
					self._endSwipe();
				});
			_btnBase.AddEH(LwfButtonEvent.ROLL_OUT			,()=>
				                                {
					self._endSwipe();
				});

			// Without a scroll range no frame handler is added, so a press and release only re-arm
			// the button.
			if(_isMustSwipe)
			{
				mc.AddEH(LwfEvent.ENTER_FRAME					,()=>
				         {
					float x									= touchX;
					float y									= touchY;

					float t									= UnityEngine.Time.time;

					// While _t0 is non-zero the touch has not yet become a drag. Samples are not
					// updated, and _checkSwipe decides whether the threshold has been passed.
					if(_t0 != 0)
					{
						self._checkSwipe();
					}
					//ちょっと滑らせて少し置いたあと、リリースした場合、滑らせている状態になっているので、0.3秒経っていたら止める
					else if(_pX1 != x || _pY1 != y || (t - _t1) > 0.3f)
					{
						_t1						= t;

						// Shifting the last sample into _pX0 keeps _pX1 - _pX0 as the latest
						// movement, which _endSwipe uses as the release velocity. A finger held
						// still for 0.3 s produces a zero delta, so no fling follows.
						_pX0					= _pX1;
						_pX1					= x;
						_pY0					= _pY1;
						_pY1					= y;
						self._checkSwipe();
					}

				});
			}
		}
		/// ==============================================
		/// スワイプ中の移動処理
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		private void _checkSwipe()
		{
			// With no scroll range there is nothing to move.
			if(_btnsW <= 0)
			{
				return;
			}

			float x                                         = touchX;
			float y                                         = touchY;

			if(_t0 != 0)
			{
				UnityEngine.Vector2 delta                                 = new UnityEngine.Vector2(x-_firstX,y-_firstY);
				float dLength                   = delta.magnitude;

				// Movement shorter than DragStartThreshold does not scroll yet, so a short tap
				// leaves the list in place. If the touch is held for more than 0.3 s, the drag
				// starts anyway.
				if (dLength < ScreenParameters.DragStartThreshold) {
					if(UnityEngine.Time.time - _t0 > 0.3f)
					{
						_t0							= 0;
					}
					else
					{
						return;
					}
				}
				else
				{
					// When the drag starts, _beforeX still holds the first touch x. The first move
					// therefore covers the whole distance from the touch point, and the list
					// catches up with the finger.
					_t0							= 0;
				}
			}
			// With _anyPressed set, x is pinned to _beforeX, so the delta is zero and the list
			// does not follow the finger.
			if(_anyPressed)
			{
				x 											= _beforeX;
			}

			_target.x 									-= _isMustSwipe? _beforeX - x: 0;



			// The target is clamped to [-_btnsW, TARGET_X]. The paper edge moves only by the
			// clamped change, so it stops when the list hits either end.
			if(_target.x < -_btnsW)
			{
				_target.x 								= -_btnsW;
			}
			else if(_target.x > TARGET_X)
			{
				_target.x 								= TARGET_X;
			}

			float moveX = _target.x - _beforeTargetX;
			_paperEdge.setMove(moveX);

			// _beforeX follows the finger even while the target is clamped, so reversing after
			// overdragging past an end moves the list at once.
			_beforeX 									= x;
			_beforeTargetX								= _target.x;

			_checkShowcaseVisible ();
		}

		/// ==============================================
		/// スワイプ終了時の処理
		/// 
		/// @category 関数
		/// @since	2017/11/20
		/// ==============================================
		private void _endSwipe()
		{
			SoldierScrollBattleLog self						= this;
			_checkShowcaseVisible ();
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);

			if(_t0 != 0)
			{
				_t0 = 0;
			}
			// The release velocity is the last sampled finger delta.
			_movePower							= _isMustSwipe? _pX1 - _pX0:0;

			// && binds tighter than ||. The list re-arms without inertia when the delta is within
			// (-1, 1), when there is no scroll range, or when swiping is off.
			if (_movePower < 1 && _movePower > -1 || _btnsW <= 0 ||!_isMustSwipe) {
				_setSwipe (false);
			} else {
				// A press during the fling calls _setSwipe(true). That clears the fling's frame
				// handler and starts a new drag at once, without waiting for another press.
				_btnBase.AddEH(LwfButtonEvent.PRESS				,()=>
				               {
					self._setSwipe(true);
				});

				mc.AddEH(LwfEvent.ENTER_FRAME,()=>
				                     {
					self._lastMoveSwipe();
				});
			}
		}

		/// ==============================================
		/// 少し滑らせて終了
		/// 
		/// @category 関数
		/// @since	2017/11/24
		/// ==============================================
		private void _lastMoveSwipe()
		{
			_movePower										*= 0.8f;


			float nowX										= _target.x;

			_target.x										+= _movePower;


			// Below -_btnsW the list passed the left end, and _movePower becomes the remaining
			// distance to that end.
			if(_target.x < -_btnsW)
			{
				_movePower									= _btnsW - UnityEngine.Mathf.Abs(nowX);
				_target.x									= -_btnsW;
			}
			else if(_target.x > TARGET_X)
			{
				_movePower                                  = TARGET_X - nowX;
				_target.x									= TARGET_X;
			}


			// These stop branches can call _setSwipe more than once in a frame. It clears PRESS
			// before adding it, so only one handler stays registered.
			if (_movePower < 1 && _movePower > -1)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}

			if(_target.x <= -_btnsW)
			{
				_target.x									= -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(_target.x >= TARGET_X)
			{
				_target.x									= TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}

			float moveX = _target.x - nowX;
			_paperEdge.setMove(moveX);

			_beforeTargetX									= _target.x;

			//見えているかを判定する
			_checkShowcaseVisible ();
		}


		/// ==============================================
		/// 破棄
		///
		/// @category 関数
		/// @since	2017/8/23
		/// ==============================================
		public override void finalize()
		{
			mc.ClearEH (LwfEvent.ENTER_FRAME);
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.ClearEH(LwfButtonEvent.RELEASE);
			_btnBase.ClearEH(LwfButtonEvent.ROLL_OUT);


			// Names are rebuilt as "unit" + i. They match the names from init as long as _btnArr
			// holds one entry per attached movie, in attach order.
			int btnLen										= _btnArr.Length;
			for(int i = 0; i < btnLen; i++)
			{
				UnitUseSoldierBattleLog unit					= _btnArr[i];

				unit.finalize();
				_target.DetachMovie("unit" + i);
				unit										= null;
			}
			_btnArr											= null;
			_target											= null;
			_nowBtn											= null;

			_btnBase                                        = null;

			_paperEdge.finalize();
			_paperEdge										= null;

			_scrollMaskSet									= null;

			base.finalize ();
		}
	}
}
