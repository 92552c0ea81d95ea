/*
 * Shows a long item list in a scrolling LWF list by reusing a fixed grid of cell movies
 * ("Row<n>.Column<m>") and rebinding them to item indices as the scroll offset changes. On each
 * UpdateLWF call, pointer input is fed to a state machine (init, normal, press, move, decelerate,
 * indicator scroll), and then the LWF is run and rendered. AdjustScroll clamps the scroll position
 * and splits it into a whole-row item offset plus a sub-row pixel offset for the scroll event. It
 * also places the indicator movies and calls UpdateCells when the offset changes. UpdateCells
 * shows or hides cells, runs the per-cell callbacks and builds per-item attached LWFs inside a
 * cache window, which UpdateAttachLWFs attaches, detaches or destroys every frame. Scroll geometry
 * comes from six marker movies registered in PrepareList, and StateInitCells waits until all of
 * them have reported unless the indicator is hidden.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Jalsato.Ville;
using jalsato.system.handler;

using System;
using System.Reflection;
using LWF;
using UnityEngine;
using System.Linq;

public class LwfList : LwfIntegration {
	/// <summary>
	/// Pairs a child-movie suffix with a factory that builds, for a given item index, the LWF to
	/// attach under that suffix inside the item's cell; ConstructAttachLWFs calls every factory
	/// once per item index.
	/// </summary>
	public class AttachLWFConstructorData {
		public string TargetMovieSuffix;
		/// <summary>
		/// May return null; null results are still stored, but AttachLWFs, DetachLWFs and
		/// DestroyLWFs skip them.
		/// </summary>
		public Func<int, LwfBase> AttachLWFConstructor;
		
		public AttachLWFConstructorData(
			string pTargetMovieSuffix,
			Func<int, LwfBase> pAttachLWFConstructor)
		{
			this.TargetMovieSuffix = pTargetMovieSuffix;
			this.AttachLWFConstructor = pAttachLWFConstructor;
		}
	}
	/// <summary>
	/// One built LWF for one item, kept with the suffix that AttachLWFs searches for inside the
	/// cell movie to find its parent.
	/// </summary>
	public class AttachLWFData {
		public string TargetMovieSuffix;
		public LwfBase LwfBase;
		
		public AttachLWFData(
			string pTargetMovieSuffix,
			LwfBase pLwfBase)
		{
			this.TargetMovieSuffix = pTargetMovieSuffix;
			this.LwfBase = pLwfBase;
		}
	}
	/// <summary>
	/// Pointer position captured in UpdateLWF; int.MinValue in both coordinates means no pointer,
	/// which StateMove and StateIndicatorScroll treat as a release.
	/// </summary>
	protected Vector2 mPoint;
	protected bool mPress;
	protected bool mRelease;
	/// <summary>
	/// Counts frames in StateMove without pointer movement, stopping at 3; a value above 2 at
	/// release means no fling.
	/// </summary>
	protected int mStationaryFrames;
	/// <summary>
	/// Button under the pointer this frame, or null when there is no pointer; StateNormal reads it
	/// to choose the next state.
	/// </summary>
	protected Button mButton;
	protected string mItemPrefix;

	/// <summary>
	/// The three delegate types are filled by setDelegators from public methods named "ItemCount",
	/// "ScrollHorizontal" and "List" on the type named by the class name.
	/// </summary>
	public delegate int IntDelegator();

	public delegate bool BoolDelegator();

	public delegate void ListDelegator(LwfIntegration pLwf, Movie pMovie, int pIndex);

	/// <summary>
	/// Set in OnLoad to one more than the largest number found after "Row" in the LWF string table,
	/// and used as the number of cell rows in the LWF.
	/// </summary>
	public int Row; //!< 総行数
	public int Column;//!< 総列数

	/// <summary>
	/// Keyed first by child movie name, then by the full name of the movie that registered it; the
	/// single LWF handler per name calls the first key, in enumeration order, that is a prefix of
	/// the event movie's full name.
	/// </summary>
	protected Dictionary<string, Dictionary<string, Action<Movie>>> mMovieEventDelegates;
	//!< 一度の更新処理につき、さらにもう一回更新処理を実行する為の実行済み判定フラグ
	protected bool mExecuted;
	protected	IntDelegator			mNumItemCountDelegator;
	protected	BoolDelegator			mScrollHorizontalDelegator;
	protected ListDelegator			mListDelegator;

	/// <summary>
	/// ステートマシン
	/// </summary>
	private StateMachine mStateMachine;
	/// <summary>
	/// ポイント情報(2フレーム前)
	/// </summary>
	private Vector2 mBeforeLastPoint;
	/// <summary>
	/// ポイント情報(1フレーム前)
	/// </summary>
	private Vector2 mLastPoint;
	/// <summary>
	/// スクロールによる移動量
	/// </summary>
	private Vector2 mScrollDistance;
	
	/// <summary>
	/// スクロールによる移動量(最大値)
	/// </summary>
	private Vector2 mTotalScrollDistance;
	/// <summary>
	/// スクロール位置
	/// </summary>
	private Vector2 mScrollPosition;
	/// <summary>
	/// リストの位置(0,0起点)
	/// </summary>
	private Vector2 mOldListPosition;
	/// <summary>
	/// スクロールの現在位置
	/// </summary>
	private Vector2 mCurrentPosition;
	/// <summary>
	/// リストインジケータヘッドの初期位置
	/// </summary>
	private Vector2 mListIndicatorHeadBasePosition;
	/// <summary>
	/// リストインジケータテールの初期位置
	/// </summary>
	private Vector2 mListIndicatorTailBasePosition;
	/// <summary>
	/// スクロール速度の減衰率
	/// </summary>
	private float mDecelerationRate;
	/// <summary>
	/// 減衰時の下限速度( 下限以下の速度に達するとスクロールを停止する )
	/// </summary>
	private static float DecelerationTolerance = 1.0f;
	/// <summary>
	/// スクロール更新フラグ
	/// </summary>
	private bool mScrolling;
	/// <summary>
	/// 縦スクロールか横スクロールか
	/// </summary>
	private bool mVertical;
	/// <summary>
	/// スクロールを使うかどうか
	/// </summary>
	private bool mIsScrollEnabled = true;
	/// <summary>
	/// オフセットのロウ数
	/// </summary>
	private int mItemOffset;
	/// <summary>
	/// アイテムロウの総数
	/// </summary>
	private int mItemCount;
	/// <summary>
	/// アイテムロウ内の列数
	/// </summary>
	private int mNumberOfColumnsInRow;
	/// <summary>
	/// アイテムロウのLWF内への表示数
	/// </summary>
	private int mNumberOfRowsInLWF;
	/// <summary>
	/// アイテムロウの総数
	/// </summary>
	private int mNumberOfRows;
	/// <summary>
	/// 消さないLWFのキャッシュ数
	/// < 0のときLWF内への表示数. 0 < のときmItemOffset - mCacheNum ～ mItemLast + mCacheNumの数
	/// </summary>
	private int mCacheNum;
	/// <summary>
	/// 表示の最後のアイテムロウ
	/// </summary>
	private int mItemLast;
	/// <summary>
	/// マスクする一番上のチェック数
	/// </summary>
	private int mCacheTop;
	/// <summary>
	/// マスクする一番下のチェック数
	/// </summary>
	private int mCacheBottom;
	/// <summary>
	/// 削除したチェック数
	/// </summary>
	private int mDestroyed;
	
	/// <summary>
	/// Receives the sub-row offset as integers (x, y); the default set in InitList moves the "List"
	/// movie by that amount from its current position.
	/// </summary>
	private Action<int, int> mScrollEvent;
	/// <summary>
	/// Called with the item index and cell movie for each cell that holds an item;
	/// mCellDisableEvent gets the cells past the last item.
	/// </summary>
	private Action<int, Movie> mCellUpdateEvent;
	private Action<int, Movie> mCellDisableEvent;

	/// <summary>
	/// Keyed "&lt;button name&gt;_&lt;cell row&gt;_&lt;cell column&gt;", filled by
	/// SetButtonEventHandlerForCell and looked up in StateNormal when a cell button is under the
	/// pointer.
	/// </summary>
	private Dictionary<string, ButtonEventHandler> mButtonEventHandlerDictionary;

	/// <summary>
	/// Handler of the cell pressed last, chosen in StateNormal; it is null when no entry matches,
	/// and press, focus and select then do nothing for the cell.
	/// </summary>
	private ButtonEventHandler mTargetButtonEventHandler;
	/// <summary>
	/// スクロールエリア左上の位置 : LWFで設定された移動量
	/// </summary>
	private	Vector2 mScrollAreaTopLeft;
	/// <summary>
	/// スクロールエリア右下の位置 : LWFで設定された移動量
	/// </summary>
	private	Vector2 mScrollAreaBottomRight;
	/// <summary>
	/// 横スクロールエリア左上の位置 : LWFで設定された移動量 : 1行の増減量
	/// </summary>
	private	Vector2 mRowAreaTopLeft;
	/// <summary>
	/// 横スクロールエリアの次の位置 : LWFで設定された移動量 : 1行の増減量
	/// </summary>
	private	Vector2 mRowAreaNextPosition;

	/// <summary>
	/// ボタン
	/// </summary>
	private Button mTargetButton;
	/// <summary>
	/// Prefix of every cell instance name; StateNormal also uses it to tell cell buttons from other
	/// buttons by full-name prefix.
	/// </summary>
	private string mInstanceNameRowPrefixForFocus;

	private string mInstanceNameColumnPrefixForFocus;
	
	/// <summary>
	/// Keyed by absolute item index, not by cell; entries are created in ConstructAttachLWFs and
	/// removed in UpdateAttachLWFs once they fall outside the cache window.
	/// </summary>
	private Dictionary<int, List<AttachLWFData>> mAttachLWFs;
	private List<AttachLWFConstructorData> mAttachLWFConstructors;
	/// <summary>
	/// リストインジケーターヘッドの初期位置
	/// </summary>
	private bool mIsSetListIndicatorHeadBasePosition = false;

	/// <summary>
	/// リストインジケーターテールの初期位置
	/// </summary>
	private bool mIsSetListIndicatorTailBasePosition = false;

	/// <summary>
	/// スクロールエリア左上の位置
	/// </summary>
	private bool mIsSetScrollAreaTopLeft = false;

	/// <summary>
	/// スクロールエリア右下の位置
	/// </summary>
	private bool mIsSetScrollAreaBottomRight = false;

	/// <summary>
	/// 横スクロールエリア左上の位置
	/// </summary>
	private bool mIsSetRowAreaTopLeft = false;

	/// <summary>
	/// 横スクロールエリアの次の位置
	/// </summary>
	private bool mIsSetRowAreaNextPosition = false;

	/// <summary>
	/// インジケータを表示するかどうか
	/// </summary>
	private bool mVisibleListIndicator = true;

	/// <summary>
	/// 指定したアイテムが一番上にスクロールされるように調整する
	/// -1のときは調整しない
	/// </summary>
	private int mScrollItemOffset = -1;

	/// <summary>
	/// Does nothing; setup happens in setDelegators, OnLoad and InitList.
	/// </summary>
	public LwfList() {}

	/// <summary>
	/// Resolves the optional List, ItemCount and ScrollHorizontal delegates by reflection; if the
	/// type or a method is not found, that field stays null and OnLoad falls back to the virtual
	/// methods of this class.
	/// </summary>
	protected override void setDelegators(string pClassName) {

		Type type = Type.GetType(pClassName);
		if(type != null) {
			MethodInfo method = type.GetMethod("List");
			if(method != null) {
				mListDelegator = (ListDelegator)Delegate.CreateDelegate(typeof(ListDelegator), method);
			}
			method								= type.GetMethod("ItemCount");
			if(method != null) {
				mNumItemCountDelegator				= (IntDelegator)Delegate.CreateDelegate(typeof(IntDelegator), method);
			}
			method								= type.GetMethod("ScrollHorizontal");
			if(method != null) {
				mScrollHorizontalDelegator			= (BoolDelegator)Delegate.CreateDelegate(typeof(BoolDelegator), method);
			}
		}

		base.setDelegators(pClassName);
	}

	/// <summary>
	/// Order matters here: the input snapshot is taken first, then the state machine reads it, then
	/// the LWF runs and renders, so a scroll decided this frame is already drawn.
	/// </summary>
	public override void UpdateLWF(float tick, int pointX, int pointY, bool press, bool release) {
		if(lwf == null) {
			return;
		}
		// For a non-interactive LWF the input fields keep their values from the last interactive
		// frame.
		if(lwf.interactive) {
			mPoint = new Vector2(pointX, pointY);
			mPress = press;
			mRelease = release;

			// int.MinValue marks "no pointer"; mButton is cleared so StateNormal cannot start a
			// press.
			if( pointX != int.MinValue && pointY != int.MinValue ){
				mButton = lwf.InputPoint(pointX, pointY);
			
			}else{
				mButton = null;
			
			}
		}
		//状態を更新
		ExecState(tick);
		//マウス関係ない項目系を更新する
		lwf.Exec(tick, null, null);
		//マウス関係する項目を更新する
		lwf.ForceExecWithoutProgress(null, null);

		// Runs UpdateCells only once, after the first Exec; later rebinds come from StateInitCells
		// and from AdjustScroll when the item offset changes.
		if(mExecuted == false) {
			mExecuted = true;
			UpdateCells();
		}
		lwf.Render();


	}


	public virtual void List(Movie pMovie, int pIntdex) {}
	/// <summary>
	/// Default item count, used only when no ItemCount delegate was resolved.
	/// </summary>
	public virtual int ItemCount() {
		return 100;
	}
	/// <summary>
	/// Default orientation; false here leads to a vertical list because OnLoad negates the result.
	/// </summary>
	public virtual bool ScrollHorizontal() {
		return false;
	}

	public override void OnLoad() {
		base.OnLoad();
		
		//リストモードONにして、LWF整理を走らせる(setDelegators以降からOnLoad時かawakeで読んでいる最初に呼び出す)
		mIsList = true;
		// Must run before InitList, whose InitState starts StateInitCells, which waits for the
		// marker handlers registered here.
		PrepareList(); //スクロール用パーツ読み込む
		
		
		int numItemCount = ItemCount();
		if (mNumItemCountDelegator != null) {
			numItemCount = mNumItemCountDelegator();
		}
		// Holds "is vertical", the negation of ScrollHorizontal, and is passed as pVertical to
		// InitList.
		bool scrollHorizontal = !ScrollHorizontal();
		if (mScrollHorizontalDelegator != null) {
			scrollHorizontal = !mScrollHorizontalDelegator();
		}
		
		//lwfファイルの情報からいくつListがあるか取得する。
		this.Column = this.Row = 1;
		//文字列を走って最大ロウ列の数を探す
		foreach(string s in lwf.data.strings) {
			int cn;
			if(s.StartsWith("Column") && int.TryParse(s.Replace("Column", string.Empty), out cn)) {
				this.Column = Math.Max(this.Column, cn + 1);
			} else if(s.StartsWith("Row") && int.TryParse(s.Replace("Row", string.Empty), out cn)) {
				this.Row = Math.Max(this.Row, cn + 1);
			}
		}
		
		// Cell update callback: the resolved List delegate runs first, then the virtual List, both
		// with the item index.
		Action<int, Movie> list = (index, movie) => {
			if(mListDelegator != null) {
				mListDelegator(this, movie, index);
			}
			this.List(movie, index);
		};
		

		// Uses the counted rows and columns as the cell grid, with no disable handler, the default
		// "List" mover as scroll event, and cache 0 (only visible items keep attached LWFs).
		InitList(numItemCount, Row, Column, scrollHorizontal, 0.95f, "_root.Pane.List.Row", ".Column", list, null, null, 0);
		// The check runs after InitList has already set up the list, so the exception only reports
		// a missing setDelegators call.
		if (mClassName == null) {
			throw new Exception("please call this function after SetDelegators!");
		}
		// Every cell's "Hit" button clears focus and fires "HitEvent" with the item index on
		// release.
		string[] registerClickParts = {"Hit"};
		registerSelectEventButton(registerClickParts);
		
		if(mPostInitListDelegator != null) {
			mPostInitListDelegator(this);
		}
		
		//このクラスを継承したクラス用の関数
		OnPostInitList();
	}
	
	/// <summary>
	/// Registers one LWF movie event handler per movie name on first use; later calls only add or
	/// replace the entry for pMovie's full name, and pDelegate also runs at once if pMovie already
	/// has that child.
	/// </summary>
	public void SetMovieDelegate(Movie pMovie, string pMovieName, Action<Movie> pDelegate) {
		if (mMovieEventDelegates == null) {
			mMovieEventDelegates = new Dictionary<string, Dictionary<string, Action<Movie>>>();
		}
		Dictionary<string, Action<Movie>> movieEventDelegates;
		if (mMovieEventDelegates.TryGetValue(pMovieName, out movieEventDelegates) == false) {
			mMovieEventDelegates[pMovieName] = new Dictionary<string, Action<Movie>>();
			
			lwf.SetMovieEventHandler(pMovieName, m => {
				foreach (var key in mMovieEventDelegates[pMovieName].Keys) {
					if (m.GetFullName().StartsWith(key)) {
						mMovieEventDelegates[pMovieName][key](m);
						break;
					}
				}
			});
		}
		// Registering the same parent movie again replaces its earlier delegate.
		mMovieEventDelegates[pMovieName][pMovie.GetFullName()] = pDelegate;
		LWF.Movie movie = pMovie[pMovieName];
		if ( movie != null ) {
			pDelegate(movie);
		}
	}
	
	public virtual void OnPostInitList() {}
	
	/// <summary>
	/// 選択した時に呼び出すイベントを定義する
	/// </summary>
	protected void registerSelectEventButton(string[] tSelectEventButtonName){
		foreach( string tButtonName in tSelectEventButtonName ){
			string tEventName = tButtonName + "Event";
			Action<int, Button> e = (index, button) => {
				ClearFocus();
				FireEvent (tEventName, index, new object[] { index });
			};
			SetButtonEventHandlerForCell(tButtonName, null, null, e);
		}
	}
	/// <summary>
	/// シンボルのデフォルト位置を保持しておく
	/// </summary>
	public void PrepareList() {
		
		Action<Movie> setDelegat = m => {
			Matrix mat = m.matrix;
			this.mScrollAreaTopLeft = new Vector2( (float)(mat.translateX) / mat.scaleX, (float)(mat.translateY) / mat.scaleY );
			mIsSetScrollAreaTopLeft = true;
		};
		base.SetMovieEventHandler("ScrollAreaTopLeft", null, null, null, null, null, setDelegat);
		
		setDelegat = m => {
			Matrix mat = m.matrix;
			this.mScrollAreaBottomRight = new Vector2( (float)(mat.translateX) / mat.scaleX, (float)(mat.translateY) / mat.scaleY );
			mIsSetScrollAreaBottomRight = true;
		};
		base.SetMovieEventHandler("ScrollAreaBottomRight", null, null, null, null, null, setDelegat);
		
		setDelegat = m => {
			Matrix mat = m.matrix;
			this.mRowAreaTopLeft = new Vector2( (float)(mat.translateX) / mat.scaleX, (float)(mat.translateY) / mat.scaleY );
			mIsSetRowAreaTopLeft = true;
		};
		base.SetMovieEventHandler("RowAreaTopLeft", null, null, null, null, null, setDelegat);
		
		setDelegat = m => {
			Matrix mat = m.matrix;
			this.mRowAreaNextPosition = new Vector2( (float)(mat.translateX) / mat.scaleX, (float)(mat.translateY) / mat.scaleY );
			mIsSetRowAreaNextPosition = true;
		};
		base.SetMovieEventHandler("RowAreaNextPosition", null, null, null, null, null, setDelegat);
		
		setDelegat = m => {
			Matrix mat = m.matrix;
			this.mListIndicatorHeadBasePosition = new Vector2( (float)(mat.translateX) / mat.scaleX, (float)(mat.translateY) / mat.scaleY );
			mIsSetListIndicatorHeadBasePosition = true;
		};
		base.SetMovieEventHandler("ListIndicatorHeadBase", null, null, null, null, null, setDelegat);
		
		setDelegat = m => {
			Matrix mat = m.matrix;
			this.mListIndicatorTailBasePosition = new Vector2( (float)(mat.translateX) / mat.scaleX, (float)(mat.translateY) / mat.scaleY );
			mIsSetListIndicatorTailBasePosition = true;
		};
		base.SetMovieEventHandler("ListIndicatorTailBase", null, null, null, null, null, setDelegat);
	}
	/// <summary>
	/// リストの初期化を行う
	/// </summary>
	/// <param name="pItemCount">表示するアイテムロウ数</param>
	/// <param name="pNumberOfRowsInLWF">LWFファイル内に用意した表示してほしいアイテムロウ数(Repeatで縦横に出してほしい数。通常5行)</param>
	/// <param name="pNumberOfColumnsInRow">アイテムロウ内の列数</param>
	/// <param name="pVertical">リストが縦向きというのならtrue</param>
	/// <param name="pDecelerationRate">スクロールの終端で減速する影響力(0.8しかなくても量が大きければ影響大, 1.0で減速しない)</param>
	/// <param name="pRowPrefix">リストを表示したいパーツ位置等で決められた名前</param>
	/// <param name="pColumnPrefix">リストを表示したいパート位置などで決められた名前</param>
	/// <param name="pCellUpdateEvent">パーツとそのパーツのインデックスで更新してほしい処理</param>
	/// <param name="pCellDisableHandler">LWFの上で見えなくしたいパーツの処理</param>
	/// <param name="pCacheNum">マスクをするLWFのキャッシュ数</param>
	public void InitList(int pItemCount = 0, int pNumberOfRowsInLWF = 1, int pNumberOfColumnsInRow = 1, bool pVertical = true, float pDecelerationRate = 0.95f,
		string pRowPrefix = "_root.Pane.List.Row", string pColumnPrefix = ".Column", Action<int, Movie> pCellUpdateEvent = null, Action<int, Movie> pCellDisableHandler = null, Action<int, int> pScrollEvent = null, int pCacheNum = 0) {
		
		// Destroys the attached LWFs of an earlier InitList before the dictionary is replaced
		// below; on the first call the dictionary is still null and nothing happens.
		ClearAttachLWFs();
		//アイテムロウをスクロールしないで表示するため列数と行数を掛けたものがアイテムロウの数
		this.mItemCount = pItemCount;
		this.mNumberOfColumnsInRow = pNumberOfColumnsInRow;
		// Number of item rows, rounded up: 7 items in 2 columns give ceil(3.5) = 4 rows.
		this.mNumberOfRows = (int)Mathf.Ceil(this.mItemCount / (float)this.mNumberOfColumnsInRow);

		this.mNumberOfRowsInLWF = pNumberOfRowsInLWF;
		this.mScrollEvent = pScrollEvent;
		this.mCellUpdateEvent = pCellUpdateEvent;
		this.mCellDisableEvent = pCellDisableHandler;
		this.mVertical = pVertical;
		this.mDecelerationRate = pDecelerationRate;
		
		this.mInstanceNameRowPrefixForFocus = pRowPrefix;
		this.mInstanceNameColumnPrefixForFocus = pColumnPrefix;
		// Recreated here, so handlers from SetButtonEventHandlerForCell must be registered after
		// InitList, as OnLoad does.
		this.mButtonEventHandlerDictionary = new Dictionary<string, ButtonEventHandler>();
	
		//スクロールポジションを初期化
		this.mScrollPosition = Vector2.zero;
		this.mItemOffset = 0;
		this.mAttachLWFs = new Dictionary<int, List<AttachLWFData>>();
		// Recreated here as well, so AddAttachLWFConstructor only has an effect when called after
		// InitList.
		this.mAttachLWFConstructors = new List<AttachLWFConstructorData>();
		this.mCacheNum = pCacheNum;
		// A negative cache count becomes one screen of items, for example 5 rows of 2 columns give
		// 10 items above and below the visible range.
		if (this.mCacheNum < 0) {
			this.mCacheNum = pNumberOfRowsInLWF * pNumberOfColumnsInRow;
		}
		//スクロール処理が指定されていなかったら"List"ムービーを移動させる
		if (this.mScrollEvent == null) {
			// Default scroll handler, used when the caller passes none.
			this.mScrollEvent = (x, y) => {
				Movie movie = this.lwf["List"];
				if (movie != null) {
					movie.MoveTo(movie.GetX() + x, movie.GetY() + y);
				}
			};
		}
		//ステートをリセットする
		InitState();
	}


	public override void OnDestroy() {
		ClearAttachLWFs();
		base.OnDestroy();
	}

	/// <summary>
	/// Detaches and destroys every attached LWF but leaves the entries in the dictionary;
	/// mDestroyed makes ExecState run GC.Collect on its next call.
	/// </summary>
	private void ClearAttachLWFs() {
		if(mAttachLWFs != null) {
			foreach(var kvp in this.mAttachLWFs) {
				DetachLWFs(kvp.Value);
				DestroyLWFs(kvp.Value);
				mDestroyed++;
			}
		}
	}

	/// <summary>
	/// フォーカス用インスタンス名を取得する
	/// </summary>
	/// <returns>インスタンスの名前.</returns>
	/// <param name="tRowIndex">ロウ番号(ロウ内列番号から算出)</param>
	/// <param name="tColumnIndex">ロウ内列番号(0起点)</param>
	private string GetInstanceNameForFocus(int tRowIndex, int tColumnIndex){
		// With the default prefixes, cell row 2 and column 1 give "_root.Pane.List.Row2.Column1";
		// the indices are cell positions in the LWF, not item indices.
		string tInstanceNameForFocus = string.Format ("{0}{1}{2}{3}", this.mInstanceNameRowPrefixForFocus, tRowIndex, this.mInstanceNameColumnPrefixForFocus, tColumnIndex);
		return tInstanceNameForFocus;
	}

	/// <summary>
	/// Registers one handler per cell for a button name; if no focus or unfocus action is given,
	/// the cell movie plays "Press" on focus and "Normal" on unfocus, and each lambda captures its
	/// own cell name.
	/// </summary>
	public void SetButtonEventHandlerForCell(string pButtonName, Action<int, Button> pFocusEvent = null, Action<int, Button> pUnfocusEvent = null, Action<int, Button> pSelectEvent = null){
		
		for(int rowIndex = 0 ; rowIndex < this.mNumberOfRowsInLWF; rowIndex++) {
			for(int columnIndex = 0 ; columnIndex < this.mNumberOfColumnsInRow ; columnIndex++){
				
				string tInstanceNameForFocus = GetInstanceNameForFocus(rowIndex, columnIndex);
				
				Action<int, Button> focusEvent = pFocusEvent ?? ((index, button) =>
				{
					var tRowMovie = this.lwf[tInstanceNameForFocus];
					if (tRowMovie == null) {
						return;
					}
					tRowMovie.GotoAndPlay("Press");
				});
				Action<int, Button> unfocusEvent = pUnfocusEvent ?? ((index, button) =>
				{
					var tRowMovie = this.lwf[tInstanceNameForFocus];
					if (tRowMovie == null) {
						return;
					}
					tRowMovie.GotoAndPlay("Normal");
				});

				// For example "Hit" in cell row 2, column 1 gives "Hit_2_1", the same key
				// StateNormal builds from the pressed button.
				string tKey = string.Format ("{0}_{1}_{2}", pButtonName, rowIndex, columnIndex);
				this.mButtonEventHandlerDictionary [tKey] = new ButtonEventHandler (rowIndex, columnIndex, focusEvent, unfocusEvent, pSelectEvent);

			}
		}
	}
	/// <summary>
	/// 特定のサフィックスにアタッチするLWFを指定する
	/// </summary>
	/// <param name="pTargetMovieSuffix">追加されるスコープ名に対するサフィックスのスコープ名。</param>
	/// <param name="pConstructor">アタッチするLWFのコンストラクタ。</param>
	public void AddAttachLWFConstructor(string pTargetMovieSuffix, Func<int, LwfBase> pConstructor) {
		// Applies only to items not built yet; items already in mAttachLWFs keep the LWFs made
		// with the earlier constructor list.
		this.mAttachLWFConstructors.Add(new AttachLWFConstructorData(pTargetMovieSuffix, pConstructor));
	}

	/// <summary>
	/// スクロールをさせたい数値を指定する
	/// 指定したアイテムが一番上になるように表示する
	/// </summary>
	/// <param name="pItemOffset">アイテムのオフセット番号</param>
	public void SetScrollPosition( int pItemOffset )
	{
		// Applied on the next AdjustScroll call, which then sets it back to -1.
		this.mScrollItemOffset = pItemOffset;
	}

	/// <summary>
	/// Builds the LWFs for one item once; new LWFs start inactive and are shown only when
	/// AttachLWFs succeeds in attaching them.
	/// </summary>
	private void ConstructAttachLWFs(int pItemIndex) {
		// アタッチするLWF指定がない
		if(this.mAttachLWFConstructors.Count == 0) {
			return;
		}
		// 登録済みだったら返す
		List<AttachLWFData> attachlwfs;
		if(this.mAttachLWFs.TryGetValue(pItemIndex, out attachlwfs)) {
			return;
		}
		
		//まだ同じ行にあるLWFの生成がされていないので、生成する
		attachlwfs = new List<AttachLWFData>();
		foreach(var pConstructorData in this.mAttachLWFConstructors) {
			
			LwfBase lwfBase = pConstructorData.AttachLWFConstructor(pItemIndex);
			if (lwfBase != null) {
				lwfBase.gameObject.SetActive(false);
			}
			attachlwfs.Add(new AttachLWFData(pConstructorData.TargetMovieSuffix, lwfBase));
		}
		//生成したLWFを切り替えで使えるように保持しておく
		this.mAttachLWFs[pItemIndex] = attachlwfs;
	}
	//ロウ番号を取得する
	protected int GetRow(int pItemIndex) {
		if(this.mNumberOfColumnsInRow == 0) {
			return 0;
		}
		int offsetIndex = pItemIndex - this.mItemOffset;
		//列数でロウ番号を算定する
		return offsetIndex / this.mNumberOfColumnsInRow;
	}
	//行番号を取得する
	protected int GetColumn(int pItemIndex) {
		if(this.mNumberOfColumnsInRow == 0) {
			return 0;
		}
		int offsetIndex = pItemIndex - this.mItemOffset;
		//列数でロウ番号を取って、余りを動かす
		return offsetIndex % this.mNumberOfColumnsInRow;
	}
	//見えるように設定しながら結び付ける
	private void AttachLWFs(int pItemIndex, List<AttachLWFData> pAttachLWFs) {

		int row = GetRow(pItemIndex);
		int column = GetColumn(pItemIndex);
		
		string pInstanceName = GetInstanceNameForFocus(row, column);
		Movie movie = this.lwf[pInstanceName];
		if (movie == null) {
			return;
		}

		foreach(var lwf in pAttachLWFs) {
			if (lwf.LwfBase == null) {
				continue;
			}
	 		Movie m = movie.SearchMovieInstance(lwf.TargetMovieSuffix, true);
			if (m == null) {
				continue;
			}
			if (lwf.LwfBase.AttachToParentAt(m.GetFullName())) {
				lwf.LwfBase.gameObject.SetActive(true);
			}
		}
	}
	//見えないように設定しながら結び付ける
	private void DetachLWFs(List<AttachLWFData> pAttachLWFs) {
		
		foreach(var lwf in pAttachLWFs) {
			if (lwf.LwfBase == null) {
				continue;
			}
			lwf.LwfBase.gameObject.SetActive(false);
			lwf.LwfBase.DetachFromParent();
		}
	}
	//削除する
	private void DestroyLWFs(List<AttachLWFData> pAttachLWFs) {
		
		foreach(var lwf in pAttachLWFs) {
			if (lwf.LwfBase == null) {
				continue;
			}
			GameObject.Destroy(lwf.LwfBase.gameObject);
		}
	}
	/// <summary>
	/// Splits entries into three bands: outside the cache window they are destroyed and removed,
	/// inside the window but off screen they are detached, and on screen they are attached; removal
	/// is deferred because the dictionary is being enumerated.
	/// </summary>
	private void UpdateAttachLWFs() {
		List<int> removeIndexList = new List<int>();
		foreach(var kvp in this.mAttachLWFs) {
			int index = kvp.Key;
			//キャッシュの範囲外だったら削除
			if(index < this.mCacheTop ||this.mCacheBottom  < index) {
				DetachLWFs(kvp.Value);
				DestroyLWFs(kvp.Value);
				removeIndexList.Add(kvp.Key);
			} else if(index < this.mItemOffset || this.mItemLast < index) {//見えない範囲にあるものだったら消す
				DetachLWFs(kvp.Value);
			} else {
				AttachLWFs(index, kvp.Value);
			}
				
		}
		//削除用の配列に残っている項目を削除する
		foreach(var index in removeIndexList) {
			this.mAttachLWFs.Remove(index);
		}
	}

	/// <summary>
	/// LWF上で作り直しを行う(mItemOffsetがここでちゃんと動いているか)
	/// </summary>
	/// <returns><c>true</c>, if cells was updated, <c>false</c> otherwise.</returns>
	public bool UpdateCells() {
		// 表示するパーツの更新を行う
		for(int rowIndex = 0; rowIndex < this.mNumberOfRowsInLWF; rowIndex++) {
			for(int columnIndex = 0 ; columnIndex < this.mNumberOfColumnsInRow ; columnIndex++){
				int itemIndex = mItemOffset + rowIndex * this.mNumberOfColumnsInRow + columnIndex;
				string tInstanceNameForFocus = GetInstanceNameForFocus(rowIndex, columnIndex);
				
				Movie tRowMovie = this.lwf[tInstanceNameForFocus];
				
				if (tRowMovie == null) {
					return false;
				}
				
				//アイテムの数に満たない時
				if(itemIndex < mItemCount) {
					//ムービーを見えるようにする
					tRowMovie.SetVisible(true);
					if(mCellUpdateEvent != null) {
						//更新時の処理を呼び出す
						mCellUpdateEvent(itemIndex, tRowMovie);
					}
				
				} else {
					//ムービーを見えなくする
					tRowMovie.SetVisible(false);
					//更新不要時の処理を呼ぶ
					if(mCellDisableEvent != null) {
						mCellDisableEvent(itemIndex, tRowMovie);
					}
				}
			}
		}

		//最後の項目を設定
		this.mItemLast = mItemOffset + this.mNumberOfRowsInLWF * this.mNumberOfColumnsInRow - 1;
		//キャッシュを決める
		if(this.mCacheNum == 0) {
			//キャッシュがないから表示しているところだけ消して表示する
			this.mCacheTop = mItemOffset;
			this.mCacheBottom = this.mItemLast;
		} else {			
			//表示している場所から上下にキャッシュを用意する
			this.mCacheTop = mItemOffset - this.mCacheNum;
			this.mCacheBottom = mItemLast + this.mCacheNum;
		}
		// Clamps the window to existing items: with cache 0 the example gives top 4 and bottom 13,
		// clamped to 8; with no items bottom becomes -1 and nothing is built.
		if(this.mCacheTop < 0) {
			this.mCacheTop = 0;
		}
		if(this.mCacheBottom >= this.mItemCount) {
			this.mCacheBottom = this.mItemCount - 1;
		}
		
		//キャッシュ分を読み込む
		for(int i = this.mCacheTop; i <= this.mCacheBottom; i++) {
			ConstructAttachLWFs(i);
		}
	
		return true;
	}
	/// <summary>
	/// フォーカスを解除する
	/// Listはフォーカスがどこかで外れた時にClearFocusを呼び出す
	/// </summary>
	public void ClearFocus() {
		//フォーカスを解除する
		for(int rowIndex = 0 ; rowIndex < this.mNumberOfRowsInLWF ; rowIndex++){
			for(int columnIndex = 0 ; columnIndex < this.mNumberOfColumnsInRow ; columnIndex++){
				string tInstanceNameForFocus = GetInstanceNameForFocus(rowIndex, columnIndex);
				Movie tRowMovie = this.lwf[tInstanceNameForFocus];
				if (tRowMovie == null) {
					continue;
				}
				tRowMovie.GotoAndPlay("Normal");
			}
		}
	}

	/// <summary>
	/// ステート情報をリセットする
	/// 一度だけ呼ばれる
	/// </summary>
	protected void InitState() {
		
		mStateMachine = new StateMachine();
		mStateMachine.Spawn(this.StateInitCells);
		mCurrentPosition = Vector2.zero;
		mOldListPosition = new Vector2( float.MinValue, float.MinValue );
		
	}
	/// <summary>
	/// ステート情報を更新を行う
	/// </summary>
	/// <param name="pTick">1フレーム前から何秒たっているか</param>
	private void ExecState(float pTick){
		//ステートが空じゃなかったらステートを更新する
		if ( this.mStateMachine != null ){
			this.mStateMachine.Exec();
		
		}
		//表示するLWF等を操作する
		UpdateAttachLWFs();
		//表示するLWFの削除処理を行って動作を軽くする
		if( mDestroyed > 0 ) {
			GC.Collect();
			mDestroyed = 0;
		}
	}
	/// <summary>
	/// スクロールの調整を行う 
	/// </summary>
	public void AdjustScroll(bool pScrollByIndicator = false) {
		// When the indicator is hidden this returns at once, so the item offset, the scroll event
		// and the cells do not follow the scroll position.
		if( !mVisibleListIndicator ) {
			return;
		}
		int tOldItemOffset = this.mItemOffset;
		//１列ほどの移動量
		Vector2 rowMove = this.mRowAreaNextPosition - this.mRowAreaTopLeft;
		
		//指定したパーツが一番上になるように表示する
		if( this.mScrollItemOffset != -1 )
		{
			// Moves item row mScrollItemOffset near the middle of the area: rowMove 100, row 5 and
			// area 400 give -(500 - 250) = -250; the pending fling is cancelled.
			this.mScrollPosition = -(rowMove * this.mScrollItemOffset - (this.mScrollAreaBottomRight - this.mScrollAreaTopLeft + rowMove) / 2.0f);
			this.mScrollDistance = Vector2.zero;
			this.mScrollItemOffset = -1;
		}
		
		//スクロールのために移動する量
		float offset = 0.0f;
		// mScrolling stays false when the position was clamped or the list fits the area, which
		// StateDecelerate and StateMove read as "stop".
		mScrolling = false;
		//リストが表示エリアに収まっているか
		bool stopScroll = false;
		if(this.mVertical) {
			float totalSize = this.mNumberOfRows * rowMove.y;
			float areaSize = this.mScrollAreaBottomRight.y - this.mScrollAreaTopLeft.y;
			float minScroll = -totalSize + areaSize;			
			if(totalSize < areaSize) {
				stopScroll = true;
			}

			if(stopScroll || 0f < this.mScrollPosition.y) {
				mCurrentPosition.Set(0, 0);
			} else if(this.mScrollPosition.y < minScroll) {
				mCurrentPosition.y = minScroll;
			} else {
				mCurrentPosition = this.mScrollPosition;
				mScrolling = true;
			}
			// The int cast truncates toward zero, so the remainder offset lies between -rowMove
			// and 0 and moves the cell grid within one row.
			int tmpOffset = (int)(mCurrentPosition.y / rowMove.y);
			offset = mCurrentPosition.y - rowMove.y * tmpOffset;
			this.mItemOffset = -(tmpOffset * this.mNumberOfColumnsInRow);
		} else {
			float totalSize = this.mNumberOfRows * rowMove.x;
			float areaSize = this.mScrollAreaBottomRight.x - this.mScrollAreaTopLeft.x;
			float minScroll = -totalSize + areaSize;
			if(totalSize < areaSize) {
				stopScroll = true;
			}
			
			if(stopScroll || 0f < this.mScrollPosition.x) {
				mCurrentPosition.Set(0.0f, 0.0f);
			} else if(this.mScrollPosition.x < minScroll) {			
				mCurrentPosition.x = minScroll;
			} else {
				mCurrentPosition = this.mScrollPosition;
				mScrolling = true;
			}
			int tmpOffset = (int)(mCurrentPosition.x / rowMove.x);
			offset = mCurrentPosition.x - rowMove.x * tmpOffset;
			this.mItemOffset = -(tmpOffset * this.mNumberOfColumnsInRow);
		}
		
		Vector2 vOffset = Vector2.zero;
		if(mVertical) {
			vOffset.y = offset;
		} else {
			vOffset.x = offset;
		}		
 
		// The scroll event fires only when the sub-row offset changes, not on every call.
		if(this.mOldListPosition != vOffset) {
			this.mScrollEvent((int)vOffset.x, (int)vOffset.y);
			this.mOldListPosition = vOffset;
		}
		
		//Listインジケータ
		var indicatorHead = lwf["ListIndicatorHead"];
		var indicatorBody = lwf["ListIndicatorBody"];
		var indicatorGauge = lwf["ListIndicatorGauge"];
		var indicatorTail = lwf["ListIndicatorTail"];
		
		//全て見つかった時
		if ( indicatorHead != null &&
		     indicatorBody != null &&
		     indicatorGauge != null &&
		     indicatorTail != null) {
			//はみ出す部分がない
			if (stopScroll) {
				indicatorHead.MoveTo(indicatorHead.GetX(), indicatorHead.GetY());
				indicatorBody.MoveTo(indicatorBody.GetX(), indicatorBody.GetY());
				indicatorGauge.ScaleTo( 1.0f, 1.0f );
				indicatorTail.MoveTo(indicatorTail.GetX(), indicatorTail.GetY());
				
			} else if(mVertical) {

				// Worked case: total 1000, area 400 and position -250 give moveSize 0.25,
				// endScrollRatio 0.65 and gauge 0.4; the head moves 0.25 of the walk area from its
				// base and the tail moves 0.35 of it back from its base, minus 1.
				float totalSize = (this.mNumberOfRows) * rowMove.y;
				float moveSize =  -mCurrentPosition.y / (totalSize );
				
				//はみ出している終点の長さ(0〜1)
				float endScrollRatio = moveSize + (mScrollAreaBottomRight.y - mScrollAreaTopLeft.y) / (totalSize );

				//表示エリアがリスト全体に占める割合
				float gaugeRatio = (mScrollAreaBottomRight.y - mScrollAreaTopLeft.y) / (totalSize );
				//インジケータが移動できる幅
				float walkArea = mListIndicatorTailBasePosition.y - mListIndicatorHeadBasePosition.y;

				//インジケーターの位置
				indicatorHead.MoveTo(indicatorHead.GetX(), mListIndicatorHeadBasePosition.y + walkArea * moveSize );
				indicatorBody.MoveTo(indicatorBody.GetX(), mListIndicatorHeadBasePosition.y + walkArea * moveSize );
				indicatorGauge.ScaleTo( 1.0f, gaugeRatio );
				indicatorTail.MoveTo(indicatorTail.GetX(), mListIndicatorTailBasePosition.y + walkArea * ( endScrollRatio - 1.0f ) - 1.0f );
			} else {
				float totalSize = (this.mNumberOfRows) * rowMove.x;
				//ヘッダーのムービーは常にスクロールでリストの隣を移動しなくてはならない
				float moveSize =  -mCurrentPosition.x / (totalSize );
				//はみ出している終点の長さ(0〜1)
				float endScrollRatio = moveSize + (mScrollAreaBottomRight.x - mScrollAreaTopLeft.x) / (totalSize );

				//表示エリアがリスト全体に占める割合
				float gaugeRatio = (mScrollAreaBottomRight.x - mScrollAreaTopLeft.x) / (totalSize );
				//インジケータが移動できる幅
				float walkArea = mListIndicatorTailBasePosition.x - mListIndicatorHeadBasePosition.x;
				
				//インジケーターの位置
				indicatorHead.MoveTo(mListIndicatorHeadBasePosition.x + walkArea * moveSize, indicatorHead.GetY());
				indicatorBody.MoveTo(mListIndicatorHeadBasePosition.x + walkArea * moveSize, indicatorBody.GetY());
				indicatorGauge.ScaleTo( gaugeRatio, 1);
				indicatorTail.MoveTo(mListIndicatorTailBasePosition.x + walkArea * ( endScrollRatio - 1.0f ) - 1.0f, indicatorTail.GetY());
			}
		}

		// Cells are rebound only when the whole-row offset changed, not on every pixel of scroll.
		if(tOldItemOffset != this.mItemOffset) {
			UpdateCells();
		}
	}

	/// <summary>
	/// ステート : 減速中
	/// </summary>
	private void StateDecelerate() {

		if(this.mPress) {
			// A new press during a fling stops it and hands over to dragging.
			this.mStateMachine.SwitchTo(this.StateStopDecelerate);
		} else {
			this.mScrollPosition += this.mScrollDistance;
			this.AdjustScroll();

			this.mScrollDistance *= this.mDecelerationRate;
			float tmpScroll = this.mVertical ? Mathf.Abs(this.mScrollDistance.y) : Mathf.Abs(this.mScrollDistance.x);
			if(tmpScroll <= DecelerationTolerance || mScrolling == false) {
				this.mScrollDistance = Vector2.zero;
				this.mScrollPosition = this.mCurrentPosition;
				this.mStateMachine.SwitchTo(this.StateNormal);
			}
		}
	}

	/// <summary>
	/// ステート : インジケータ操作中
	/// </summary>
	private void StateIndicatorScroll() {
		//ポインタが離されている
		if( mPoint.x == int.MinValue && mPoint.y == int.MinValue ){
			//リリースしているのでノーマル状態へ
			mStateMachine.SwitchTo(this.StateIndicatorScrollWait);
		}else{
			//画面上をホールドしている
			//オブジェクトがインジケータのボタンだったら
			if( mButton != null && mButton.name == "ListIndicatorButton" )
			{
				//動かせるリストの大きさ
				Vector2 rowMove = this.mRowAreaNextPosition - this.mRowAreaTopLeft;
				//ボタンに対して押していた位置からスクロール値を求める
				float scrollPosition;
				if( this.mVertical == true )
				{
					// For example 10 rows of 100, button height 200, hitY 50 and area 400 give
					// -1000 * 50 / 200 + 200 = -50.
					scrollPosition = (-rowMove.y * this.mNumberOfRows * mTargetButton.hitY) / mTargetButton.height + (this.mScrollAreaBottomRight.y - this.mScrollAreaTopLeft.y) / 2;
				}else
				{
					scrollPosition = (-rowMove.x * this.mNumberOfRows * mTargetButton.hitX) / mTargetButton.width + (this.mScrollAreaBottomRight.x - this.mScrollAreaTopLeft.x) / 2;
				}
				
				if( this.mVertical == true ){
					this.mScrollPosition.y = scrollPosition;
				}else{
					this.mScrollPosition.x = scrollPosition;
				}
			}
			
			//スクロールさせる
			AdjustScroll(true);
		}
	}


	/// <summary>
	/// ステート : インジケータ操作終了待ち
	/// </summary>
	private void StateIndicatorScrollWait() {
		//スクロールを止める
		this.AdjustScroll(true);
		
		//ステートを通常状態へ
		this.mStateMachine.SwitchTo(this.StateNormal);
	}
	

	/// <summary>
	/// ステート : 起動時のセル初期化状態
	/// </summary>	
	private void StateInitCells() {
		//必要情報が揃っていない時もチェック
		if( !isSetScrollParam() && mVisibleListIndicator){
			return;
		}
		
		//再起動
		if ( UpdateCells() == true ) {
			this.AdjustScroll();
			this.mStateMachine.SwitchTo(this.StateNormal);
		}
	}

	/// <summary>
	/// ステート : 移動中
	/// </summary>
	private void StateMove() {
		//ポインタが離されている
		if( mPoint.x == int.MinValue && mPoint.y == int.MinValue ){
			//スクロールをしていない or 2フレームより長くポイント情報が変わっていなかったら
			if(this.mScrolling == false || this.mStationaryFrames > 2) {
				this.mScrollDistance = Vector2.zero;
			} else {
				this.mScrollDistance = (this.mLastPoint - this.mBeforeLastPoint);
			}
			this.mStateMachine.SwitchTo(this.StateDecelerate);
		} 
		//前回ポイント値から変更されている
		else if( this.mPoint != this.mLastPoint ) {
			// The list follows the pointer delta directly, one frame at a time, with clamping done
			// by AdjustScroll.
			this.mScrollPosition += (this.mPoint - this.mLastPoint);
			this.AdjustScroll();
			this.mBeforeLastPoint = this.mLastPoint;
			this.mLastPoint = this.mPoint;
			this.mStationaryFrames = 0;
			//動かしていないなら止まっているフレーム数を数える
		} else if(this.mStationaryFrames <= 2) {
			this.mStationaryFrames++;
		}
	}

	/// <summary>
	/// ステート : 平常時
	/// </summary>		
	private void StateNormal() {
		string tButtonFullName = null;
		if(null != this.mButton) {
			mTargetButton = mButton;
			//ステートの状態でコードを進める
			tButtonFullName = mTargetButton.GetFullName();
		}
		if( tButtonFullName != null && tButtonFullName.StartsWith( mInstanceNameRowPrefixForFocus ) ){
			// ボタンしているのでRow???とColumnの数?のMovieのみを取得し後段処理へ
			Regex regex = new Regex("Row(?<Row>\\d+).*Column(?<Column>\\d+)");
			Match m = regex.Match(tButtonFullName);
			//取得しているボタンのLWFが何行目なのか取得する
			int rowIndex = Convert.ToInt32 (m.Groups["Row"].Value);
			//取得しているボタンのLWFが行の何番目なのか取得する
			int columnIndex = Convert.ToInt32 (m.Groups["Column"].Value);
			//ボタンハンドラの名前を行と行内の位置から取得する
			string tEventHandlerKey = string.Format ("{0}_{1}_{2}", this.mTargetButton.name, rowIndex, columnIndex);
			this.mTargetButtonEventHandler = null;
			this.mButtonEventHandlerDictionary.TryGetValue (tEventHandlerKey, out this.mTargetButtonEventHandler);
			
			//押したパーツに処理を割り当てる
			this.mStateMachine.SwitchTo (this.StatePressInit);
		}else if(null != this.mButton && mButton.name == "ListIndicatorButton"){
			mStateMachine.SwitchTo(this.StateIndicatorScroll);
		} else if(this.mPress) {
			//決定ボタンが入力された処理
			this.lwf.InputPress();
		} else if(this.mRelease) {
			//キャンセルボタンが入力された処理
			this.lwf.InputRelease();
		}
	}
	
	/// <summary>
	/// ステート : プレス中
	/// </summary>
	private void StatePress() {
		
		//画面を離している
		if(this.mRelease) {
			this.mStateMachine.SwitchTo(this.StateRelease);
		}
		//mPointの情報が変わっている
		else if(this.mPoint != this.mLastPoint) {
			
			//スクロールが有効ならスクロール量を加算する
			if(this.mIsScrollEnabled) {
				this.mTotalScrollDistance += (this.mPoint - this.mLastPoint);
			}
			
			//移動量がドラッグ開始の閾値を超えたら
			if( mTotalScrollDistance.magnitude > ScreenParameters.DragStartThreshold ) {
				if( this.mTargetButtonEventHandler != null ) {
					//ボタンのハンドラが空じゃなかったらフォーカス解除のイベントを呼ぶ
					this.mTargetButtonEventHandler.ExecUnfocusEvent(this.mItemOffset, this.mNumberOfColumnsInRow, this.mTargetButton);
				}
				//ステートを移動中へ切り替える
				this.mStateMachine.SwitchTo(this.StateMove);
			}
			//この時点で取得している位置を次回の比較用に保持する
			this.mLastPoint = this.mPoint;
		}
	}
	/// <summary>
	/// ステート : 押している時の初期化処理
	/// </summary>
	private void StatePressInit() {
	
		//スクロール位置を更新
		this.mScrollPosition = this.mCurrentPosition;
		//スクロールの移動量を保持する
		this.mTotalScrollDistance = Vector2.zero;
		//スクロールの調整
		this.AdjustScroll();
		
		//前回のポイント情報を変更した値で初期化する
		this.mBeforeLastPoint = this.mPoint;
		this.mLastPoint = this.mPoint;
		//フレーム数を初期化する
		this.mStationaryFrames = 0;
		if (this.mTargetButtonEventHandler != null) {
			this.mTargetButtonEventHandler.ExecFocusEvent(this.mItemOffset, this.mNumberOfColumnsInRow, this.mTargetButton);
		}
		//ステートの変更をする
		this.mStateMachine.SwitchTo(this.StatePress);
	}

	/// <summary>
	/// ステート : リリース
	/// </summary>
	private void StateRelease() {
		//ボタンハンドラが空じゃなかったら
		if (this.mTargetButtonEventHandler != null) {
			//選択したイベントを呼ぶ
			this.mTargetButtonEventHandler.ExecSelectEvent(this.mItemOffset, this.mNumberOfColumnsInRow, this.mTargetButton);
		}
		this.mTotalScrollDistance = Vector2.zero;
		this.mStateMachine.SwitchTo(this.StateNormal);
	}
	
	/// <summary>
	/// ステート : スクロール解除中
	/// </summary>
	private void StateStopDecelerate() {
		//スクロールに対する量をゼロにして
		this.mScrollDistance = Vector2.zero;
		//スクロールの位置を現在位置のその場に止める
		this.mScrollPosition = this.mCurrentPosition;
		//スクロールの量を再調整する
		this.AdjustScroll();
		//前回フレームとポイントで値を状態をリセットする
		this.mBeforeLastPoint = this.mPoint;
		this.mLastPoint = this.mPoint;
		//動かすステートに切り替え
		this.mStateMachine.SwitchTo(this.StateMove);
	}
	/// <summary>
	/// スクロールの有効状態を変更する
	/// </summary>
	protected void SetScroll( bool enable ) {
		this.mIsScrollEnabled = enable;
	}
	
	/// <summary>
	/// 必要情報を所持しているかどうか
	/// </summary>
	private bool isSetScrollParam() {
		return (  true == mIsSetListIndicatorHeadBasePosition
		      && true == mIsSetListIndicatorTailBasePosition
		      && true == mIsSetScrollAreaTopLeft
		      && true == mIsSetScrollAreaBottomRight
		      && true == mIsSetRowAreaTopLeft
		      && true == mIsSetRowAreaNextPosition );
	}
	
	/// <summary>
	/// インジケータを非表示にする
	/// </summary>
	protected void HideListIndicator() {
		Jalsato.Ville.LwfMovieUtility.SetMovieDelegate( this, "ListIndicator", pMovie => {
			pMovie.SetVisible( false );
		});
		mVisibleListIndicator = false;
	}
}
