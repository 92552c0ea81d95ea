/*
 * A union creation and edit form with four pull-downs, a flag picker, and name and description
 * fields. init chooses between two confirm buttons: a price button for a new union and a plain
 * complete button otherwise. Either one dispatches PUSH_COMPLETE with the four selected ids and
 * the flag id. Only one pull-down stays open at a time, because each one's OPEN event closes the
 * other three. The Data object passed to init is kept and changed in place: flag selection and
 * purchase update its unionFlag entries, and the pull-downs update the isCheck flags of its Info
 * arrays. Other code reads the current state back through getUnionStatus and the text getters.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	public class UnionCreate : ViewBase
	{
		/// <summary>
		/// One pull-down entry. When isNum is true, content must parse as an integer and is shown
		/// as a number, with lessThan placing the wave on the left. isCheck marks the entry the
		/// button shows.
		/// </summary>
		public class Info
		{
			public int 			id;
			public readonly string 	content;
			public bool 		isCheck;
			public readonly bool	isNum;
			public readonly bool	lessThan;

			public Info( int id, string content, bool isCheck, bool isNum, bool lessThan=false )
			{
				this.id			= id;
				this.content	= content;
				this.isCheck	= isCheck;
				this.isNum		= isNum;
				this.lessThan	= lessThan;
			}
		}

		/// <summary>
		/// One selectable flag; isSelected is kept so that only the entry matching the chosen id is
		/// true.
		/// </summary>
		public class UnionFlag
		{
			public readonly uint	id;
			public readonly string	name;
			public bool				isSelected;

			// 無料か、購入済みか
			public readonly bool	isFree;
			public bool				isPurchased;

			public UnionFlag( uint id, string name, bool isSelected
			, bool isFree , bool isPurchased
			)
			{
				this.id				= id;
				this.name			= name;
				this.isSelected		= isSelected;

				this.isFree			= isFree;
				this.isPurchased	= isPurchased;
			}
		}

		/// <summary>
		/// Everything init needs; the four Info arrays feed the pull-downs of the same name.
		/// </summary>
		public class Data
		{
			public string		unionName;
			public string		description;
			public Info[]		join;
			public Info[]		style;
			public Info[]		talk;
			public Info[]		trophy;
			public UnionFlag[]	unionFlag;

			public Data( string unionName, string description, Info[] join, Info[] style, Info[] talk, Info[] trophy, UnionFlag[] unionFlag )
			{
				this.unionName		= unionName;
				this.description	= description;
				this.join			= join;
				this.style			= style;
				this.talk			= talk;
				this.trophy			= trophy;
				this.unionFlag		= unionFlag;
			}
		}


		/// <summary>
		/// A fixed, non-editable name field, filled only when an existing union is being edited.
		/// </summary>
		private const string TXT_unionNameFix = "txtUnionNameFix";

		private SubButton		_btnComplete;	// 完成ボタン(編集モード)
		private ButtonPrice		_btnPrice;		// 完成ボタン(ユニオン設立時)
		private SubButton		_btnFlagSelect;	// ユニオンのフラグ

		private LWF.Button		_btnUnionName;	// ユニオン名入力
		private LWF.Button		_btnDescription;// ユニオンの説明入力

		private LWF.Movie		_targetFlag;	// フラグを表示する場所

		/// <summary>
		/// Null until a flag is chosen; while it is null, every flag id that is sent or returned is
		/// 0.
		/// </summary>
		private UnionFlag					_selectedFlagData;
		private UnionCreateFlagSelect		unionCreateFlagSelectObj;
		private LWF.Movie _unionNameBg;

		private Data _data;
		public PullDownUnionCreate _joinPullDown		{ get; private set; }	// プルダウン
		public PullDownUnionCreate _stylePullDown		{ get; private set; }
		public PullDownUnionCreate _talkPullDown		{ get; private set; }
		public PullDownUnionCreate _trophyPullDown		{ get; private set; }

		private bool	_isTablet;	// タブレットか
		private float	_width;
		private float	_height;

		public UnionCreate( LWF.Movie mc, float width, float height, bool isTablet ) : base( mc )
		{
			_btnComplete	= new SubButton			(this.mc.SearchMovieInstance("btnComplete"));
			_btnFlagSelect	= new SubButton			(this.mc.SearchMovieInstance("btnFlagSelect"));

			_btnPrice		= new ButtonPrice(this.mc.SearchMovieInstance("btnPriceUnionCreate"));

			_btnUnionName	= ButtonSearcher.search(this.mc,"btnUnionName");
			_btnDescription	= ButtonSearcher.search(this.mc,"btnDescription");

			// All four pull-downs share this view's movie, and each finds its own button and
			// target by name suffix; the number passed last is handed on to the scroll list as its
			// show-area height.
			_joinPullDown	= new PullDownUnionCreate( mc, width, height, isTablet, "join"	, 223 );
			_stylePullDown	= new PullDownUnionCreate( mc, width, height, isTablet, "style"	, 223 );
			_talkPullDown	= new PullDownUnionCreate( mc, width, height, isTablet, "talk"	, 223 );
			_trophyPullDown	= new PullDownUnionCreate( mc, width, height, isTablet, "trophy", 420 );

			_targetFlag		= this.mc.SearchMovieInstance("targetFlag");
			_unionNameBg	= this.mc.SearchMovieInstance("unionNameBg");

			_isTablet		= isTablet;
			_width			= width;
			_height 		= height;
		}


/*------------------------------------------------------------------------------

	Init

------------------------------------------------------------------------------*/

		/// <summary>
		/// ユニオンの初期化
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="isEditMode">編集モードか.</param>
		public void init( Data data , bool isEditMode = false , bool isNewCreate = false , int numPriceCreate = 0 , bool isEnoughOrb = true )
		{
			// The view is reset to its normal frame before any handlers are added.
			mc.GotoAndStop("normal");
			UnionCreate self = this;
			_data = data;

			//新規作成でない場合は完成ボタン、新規作成の場合は価格付きボタンを使用する。
			if( !isNewCreate )
			{
				_btnComplete.AddEH( SubButton.PRESS , (() =>
				{
					// The flag id is read when the button is pressed, so a flag chosen after init
					// is still included.
					uint flagId= 0;

					if(_selectedFlagData != null){flagId = _selectedFlagData.id;}

					self.DispatchEventE( UnionCreateEvent.PUSH_COMPLETE ,
										 _joinPullDown.getSelectedId(),
										 _stylePullDown.getSelectedId(),
										 _talkPullDown.getSelectedId(),
										 _trophyPullDown.getSelectedId(),
										 flagId
					);
					// The complete button is enabled again after dispatching, so it can be pressed
					// again, for example after a failed request.
					_btnComplete.enable();
				}));
				_btnComplete.init();

				// When editing, the price button is given a price of 0, then disabled and hidden,
				// so only the complete button is active.
				_btnPrice.setPrice("orb" , 0 , true);
				_btnPrice.disable();			//無効化
				_btnPrice.setVisible( false );	//消しちゃう

				//新規作成でない場合はユニオン名を固定表示.
				setTxt("txtUnionName", "");
				setTxt(TXT_unionNameFix,data.unionName);
				_unionNameBg.Visible = false;

			}
			else
			{
				// The last argument is passed through to the price button as whether the player
				// has enough orbs.
				_btnPrice.setPrice("orb" , numPriceCreate  , isEnoughOrb );

				_btnPrice.AddEH( SubButton.PRESS , (() =>
				{
					uint flagId= 0;
					if(_selectedFlagData != null){flagId = _selectedFlagData.id;}
					self.DispatchEventE( UnionCreateEvent.PUSH_COMPLETE ,
					                    _joinPullDown.getSelectedId(),
					                    _stylePullDown.getSelectedId(),
					                    _talkPullDown.getSelectedId(),
					                    _trophyPullDown.getSelectedId(),
					                    flagId
					                    );
					_btnPrice.enable();
				}));
				_btnPrice.init();		//ユニオン設立時は【btnComplete】を無効化する

				_btnComplete.disable();			//無効化
				_btnComplete.setVisible( false );	//消しちゃう

				// For a new union the name is typed into the editable field, and the fixed field
				// is emptied.
				setTxt("txtUnionName", data.unionName);
				setTxt(TXT_unionNameFix,string.Empty);
			}
				
			//フラグ選択ボタン.
			_btnFlagSelect.AddEH( SubButton.PRESS, (() =>
			{
				self.DispatchE( UnionCreateEvent.PUSH_FLAG_SELECT);
			}));
				
			//ユニオン名変更ボタン.
			if( isNewCreate )
			{
				// Only a new union can change its name; when editing, the name button has no
				// handler.
				_btnUnionName.AddEH( LwfButtonEvent.PRESS, (() =>
				{
					self.DispatchE( UnionCreateEvent.PUSH_TXT_UNION_NAME );
				}));
			}

			//ユニオン説明変更ボタン.
			_btnDescription.AddEH( LwfButtonEvent.PRESS, (() =>
			{
				self.DispatchE( UnionCreateEvent.PUSH_TXT_DESCRIPTION );
			}));

			_btnFlagSelect.init();

			setTxt("txtDescription", data.description);

			// プルダウンの開閉処理。開いたらほかは閉じる
			AddEH( _joinPullDown.OPEN,(()=>{
				// Each pull-down's OPEN handler closes the other three, so at most one list is
				// open at a time.
				self._stylePullDown.closePullDown();
				self._talkPullDown.closePullDown();
				self._trophyPullDown.closePullDown();
			}));
			AddEH( _stylePullDown.OPEN,(()=>{
				self._joinPullDown.closePullDown();
				self._talkPullDown.closePullDown();
				self._trophyPullDown.closePullDown();
			}));
			AddEH( _talkPullDown.OPEN,(()=>{
				self._stylePullDown.closePullDown();
				self._joinPullDown.closePullDown();
				self._trophyPullDown.closePullDown();
			}));
			AddEH( _trophyPullDown.OPEN,(()=>{
				self._stylePullDown.closePullDown();
				self._talkPullDown.closePullDown();
				self._joinPullDown.closePullDown();
			}));

			//編集モードの場合はユニオン名説明の文を入れ替える.
			if(isEditMode){
				// This runs after the branch above, so it decides the final text of both fields:
				// the name and description show only in edit mode, and the fields are emptied
				// otherwise.
				setTxt("txtUnionName", data.unionName);
				setTxt("txtDescription", data.description);
			}
			else{
				setTxt("txtUnionName", string.Empty);
				setTxt("txtDescription", string.Empty);
			}

			// The pull-downs are initialised after the handlers above are registered, so the first
			// OPEN event already closes the others.
			_joinPullDown.init(  "参加条件"     , data.join		);
			_stylePullDown.init( "スタイル"   , data.style	);
			_talkPullDown.init(  "会話頻度"     , data.talk		);
			_trophyPullDown.init("トロフィー数" , data.trophy	);

			// The reset stops setSelectedFlag from detaching anything; the first flag marked
			// selected is shown, and if none is marked, no flag is attached.
			_selectedFlagData = null;
			for(int i=0; i<data.unionFlag.Length; ++i)
			{
				if(data.unionFlag[i].isSelected){
					setSelectedFlag(data.unionFlag[i]);
					break;
				}
			}
		}

		public UnionCreateFlagSelect getUnionCreateFlagSelectObj()
		{
			return unionCreateFlagSelectObj;
		}
		public void setUnionCreateFlagSelectObj(ref UnionCreateFlagSelect unionCreateFlagSelectObj)
		{
			this.unionCreateFlagSelectObj = unionCreateFlagSelectObj;
		}

		public string getUnionNameTxt()
		{
			// The text is read from the movie, so it reflects what was typed after init, not
			// data.unionName.
			return mc.GetText("txtUnionName");
		}
		public void setUnionNameTxt(string txt)
		{
			mc.SetText("txtUnionName" , txt);
		}

		public string getDescriptionTxt()
		{
			return mc.GetText("txtDescription");
		}
		public void setDescriptionTxt(string txt)
		{
			mc.SetText("txtDescription" , txt);
		}


		/// <summary>
		/// フラグ選択ボタンのリセット
		/// </summary>
		public void resetSelectBtn()
		{
			_btnFlagSelect.init();
		}

		/// <summary>
		/// フラグデータ情報を獲得する
		/// </summary>
		/// <returns>The flag data.</returns>
		public UnionFlag[] getFlagData()
		{
			return _data.unionFlag;
		}

		/// <summary>
		/// ユニオンフラグの設置
		/// </summary>
		/// <param name="data">Data.</param>
		public void setSelectedFlag( UnionFlag data )
		{
			// Any previously shown flag is removed first, because the new one is attached under
			// the same instance name.
			if( _selectedFlagData != null )
			{
				// 隠れる&消す
				_targetFlag.DetachLWFObject("flag");
			}
			_selectedFlagData = data;
			_attachLWF( _targetFlag , "flag_m."+data.name , "flag" , null , false );

			// 選択状態を更新
			for(int i = 0; i < _data.unionFlag.Length; i++)
			{
				// The update is by id; for example, with ids 3, 5 and 7, choosing 5 leaves false,
				// true, false.
				_data.unionFlag[i].isSelected = false;
				if(_selectedFlagData.id == _data.unionFlag[i].id)
				{
					_data.unionFlag[i].isSelected = true;
				}
			}
		}

		/// <summary>
		/// フラグの購入処理
		/// </summary>
		/// <param name="data">Data.</param>
		public void purchaseFlag( UnionFlag data )
		{
			//購入済みフラグを設定
			for( var i = 0; i < _data.unionFlag.Length; ++i )
			{
				// Matching is by id, so this updates the stored entry even when data is a
				// different object with the same id.
				if( data.id == _data.unionFlag[i].id ) { _data.unionFlag[i].isPurchased = true; }
			}
		}

		/// <summary>
		/// ユニオンのステータスを取得する
		/// </summary>
		/// <param name="unionName">Union name.</param>
		/// <param name="unionFlagId">Union flag identifier.</param>
		/// <param name="unionDescription">Union description.</param>
		/// <param name="join">Join.</param>
		/// <param name="style">Style.</param>
		/// <param name="talk">Talk.</param>
		/// <param name="requiredTrophy">Required trophy.</param>
		public void getUnionStatus(
			out string	unionName,
		    out uint	unionFlagId,
		    out string	unionDescription,
		    out int		join,
		    out int		style,
		    out int		talk,
		    out int		requiredTrophy )
		{
			// The name and description come from the movie's text fields, and the four ids come
			// from each button's stored selection.
			unionName			= getUnionNameTxt();
			unionFlagId			= 0;
			if( _selectedFlagData != null ) { unionFlagId = _selectedFlagData.id; }
			unionDescription	= getDescriptionTxt();
			join				= _joinPullDown.getSelectedId();
			style				= _stylePullDown.getSelectedId();
			talk				= _talkPullDown.getSelectedId();
			requiredTrophy		= _trophyPullDown.getSelectedId();
		}

		public override void finalize()
		{
			_btnComplete.finalize();	_btnComplete = null;

			// The price button's press handler is removed before the button is finalized.
			_btnPrice.ClearEH( SubButton.PRESS );
			_btnPrice.finalize();		_btnPrice = null;

			_btnFlagSelect.finalize();	_btnFlagSelect = null;
			_joinPullDown.finalize();	_joinPullDown = null;
			_stylePullDown.finalize();	_stylePullDown = null;
			_talkPullDown.finalize();	_talkPullDown = null;
			_trophyPullDown.finalize();	_trophyPullDown = null;

			// The attached flag is detached by its fixed instance name before the target is
			// released.
			_targetFlag.DetachLWFObject("flag"); _targetFlag = null;

			base.finalize();
		}
	}
}
