/*
 * Builds and drives a horizontally scrolled rune list. RuneList attaches one RuneUnit movie per
 * RuneData into a container, filling columns of three, and scrolls by changing that container's x.
 * A press on the swipe button starts a gesture. A per-frame handler tells a tap from a drag,
 * hit-tests units and their star buttons against the first touch, and moves the list. On release
 * the gesture either fires an info, star or check action or hands off to a decaying inertia loop.
 * Select mode adds checkboxes for bulk selling, a sort pull-down re-sorts the data and rebuilds
 * every unit, and results go out as RuneListEvent names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Event names used with DispatchE/DispatchEventE; RuneList itself raises SHOW_INFO, SELL,
	/// PRESS_STAR and PLUS.
	/// </summary>
	internal class RuneListEvent
	{
		public const string SHOW_INFO		= "SHOW_INFO_RUNELIST";
		public const string SELL			= "SELL_RUNELIST";
		public const string REPAIR			= "REPAIR_RUNELIST";
		public const string EQUIP			= "EQUIP_RUNELIST";
		public const string NEXT			= "NEXT_RUNELIST";
		public const string BACK			= "BACK_RUNELIST";
		public const string DATA_CHANGE 	= "DATA_CHANGE_RUNELIST";
		public const string PRESS_STAR		= "PRESS_STAR_RUNELIST";
		public const string YES				= "YES_RUNELIST";
		public const string NO				= "NO_RUNELIST";
		public const string PLUS			= "PLUS_RUNELIST";
	}

	/// <summary>
	/// ルーン一覧コンポーネントです。
	/// </summary>
	internal class RuneList : ViewBase
	{
		private const string LINKAGE_RUNEUNIT = "_runeList_runeUnit";
		/// <summary>
		/// Layout constants in container pixels: a column is UNIT_W + DISTANCE_W = 378 wide and a
		/// row is UNIT_H = 167 high. TARGET_X is the container's rest x and also its right scroll
		/// limit.
		/// </summary>
		private float UNIT_W 				  = 363f;
		private float DISTANCE_W 			  = 15f;
		private float UNIT_H 				  = 167f;
		private float TARGET_X 				  = 35f;
		private float SHOW_AREA_W 			  = 755f;
		/// <summary>
		/// Horizontal band used by _checkShowcaseVisible: a unit stays visible unless its left edge
		/// is past VISIBLE_MIN (829) or its right edge is before VISIBLE_MAX (21).
		/// </summary>
		private float VISIBLE_MAX 			  = 21f;
		private float VISIBLE_MIN 			  = 829f;
		
		//Movie
		private SubButton  _btnAllSelect;
		private SubButton  _btnSell;
		private SubButton  _btnCancel;
		private Button     _btnSwipe;
		
		private Movie      _scrollMaskSet;
		private Movie      _targetRuneUnit;
		
		//Movie-onに繋がれている情報
		private ListEx<RuneUnit>	_unitArr;
		private RuneUnit			_nowUnit;
		private PaperEdgeCol		_paperEdge;
		private ListEx<RuneData>	_runeDataArr;
		private OwnViewRuneList     _ownView;
		private ScrollBarCol		_scrollBar;

		//リストの状態
		private bool	_isSelectMode;
		
		//スワイプしている最中に使われるもの
		private float _btnsW;
		/// <summary>
		/// Gesture state: _firstX/_firstY is where the press began and is the point all tap
		/// hit-tests use; _beforeX and _beforeTargetX are the previous frame's touch x and
		/// container x, used to get per-frame deltas.
		/// </summary>
		private float _firstX;
		private float _firstY;
		private float _beforeX;
		private float _beforeTargetX;
		/// <summary>
		/// Horizontal speed handed from the last drag sample to the inertia loop, in pixels per
		/// frame.
		/// </summary>
		private float _movePower;
		private RuneUnit    _nowRuneUnit;
		private bool    _isPressUnit;
		private bool    _isPressStar;
		
		//スワイプが要るかどうか
		private bool _isMustSwipe;
		/// <summary>
		/// Set once a press lands on a unit or star; from then on the list stops scrolling for the
		/// rest of that gesture.
		/// </summary>
		private bool _anyPressed;
		
		//タップ用に必要な情報を使い回すためのメモ
		float _width;
		float _height;
		bool _isTablet;
		
		/// <summary>
		/// Offset that turns unit-local bounds (plus the container position) into touch
		/// coordinates, so hit-tests can compare them with touchX/touchY.
		/// </summary>
		float _pointPlusX;
		float _pointPlusY;
		
		private ListEx<RuneData> _checkList;
		
		public string _sortText;
		public RuneSortCondition.Condition _sortCondition;
		
		private BtnPullDownRuneList 	_btnPullDown;
		private Movie					_targetPullDown;
		private PullDownRuneList 		_pullDown;
		private ListEx<PullDownRuneScrollMenu>	_pullDownDataArr;

		private float _XX;
		private float _YY;
		
		private const string LINKAGE_PULLDOWN = "_runeList_pullDown";
		private bool _isPullDownPush;
		
		/// <summary>
		/// _t0 is the press time while the gesture is still undecided between tap and drag, and 0
		/// once decided. (_pX0,_pY0) and (_pX1,_pY1) are the two latest touch samples; their x
		/// difference becomes the inertia speed.
		/// </summary>
		private float _t0;
		private float _t1;
		private float _pX0;
		private float _pY0;
		private float _pX1;
		private float _pY1;
				
		/// <summary>
		/// ルーン一覧コンポーネントを生成します。
		/// </summary>
		public RuneList(Movie mc , float width , float height , bool isTablet) : base(mc) 
		{
			_isTablet = isTablet;
			_width  = width;
			_height = height;
			
			// All child movies are looked up once here and reused for the component's lifetime;
			// init must run before any gesture or pull-down use.
			_scrollMaskSet  = this.mc.SearchMovieInstance("scrollMaskSet" , true);
			_targetRuneUnit = _scrollMaskSet.SearchMovieInstance("targetRuneUnit" , true);
			
			_paperEdge      = new PaperEdgeCol(
				_scrollMaskSet.SearchMovieInstance("paperEdge", true) , 
				   new ListEx<float> { 265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f }, 
				   new ListEx<float> { 265.35f, 265.35f, 265.35f, 265.35f, 265.35f, 265.35f }, 
				1592.1f
			);
			
			_scrollBar      = new ScrollBarCol(this.mc.SearchMovieInstance("scrollBar" , true), 790.05f , 10);

			_btnAllSelect = new SubButton(this.mc.SearchMovieInstance ("btnAllSelectRuneList", true));
			_btnSell      = new SubButton(this.mc.SearchMovieInstance ("btnSellRuneList", true));
			_btnCancel    = new SubButton(this.mc.SearchMovieInstance ("btnCancelRuneList", true));
			_btnSwipe     = ButtonSearcher.search    (this.mc , "btnSwipe");
			_ownView      = new OwnViewRuneList (this.mc.SearchMovieInstance ("ownView" , true));

			_btnPullDown = new BtnPullDownRuneList(this.mc.SearchMovieInstance("btnPullDown" , true));
			_targetPullDown = this.mc.SearchMovieInstance("targetPullDown" , true);

			_targetRuneUnit.x = TARGET_X;

		}

		/// <summary>
		/// 他のオブジェクトとの位置関係を調整します
		/// </summary>
		public new Point getMcPoint()
		{
			return new Point(-424 , -254);
		}
		
		/// <summary>
		/// Content width for len units, with columns rounded up by integer division: 7 units give
		/// (7+2)/3 = 3 columns, so 3 * 378 = 1134. Zero units give 0.
		/// </summary>
		private float _getScrollWidth(int len)
		{
			return (UNIT_W + DISTANCE_W) * MathEx.Floor((float)((len + 2) / 3));
		}
		
		/// <summary>
		/// Rebuilds the whole list from runeDataArr, sets the scroll limits, wires the buttons and
		/// pull-down, and arms the swipe handler. The passed items are copied into a new internal
		/// list, so later sorting and selling reorder that copy rather than runeDataArr.
		/// </summary>
		public void init(ListEx<RuneData> runeDataArr , int runeNum, int runeLimitNum)
		{
			_runeDataArr = new ListEx<RuneData>();
			_unitArr     = new ListEx<RuneUnit>();
			
			int tmpLen = runeDataArr.Length;

			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneData runeData = runeDataArr[i];
				_runeDataArr.Add(runeData);
				// Units fill columns first: item i goes to column i/3 and row i%3, so i = 4 lands
				// at x = 378, y = 167.
				_targetRuneUnit.AttachMovie(LINKAGE_RUNEUNIT , "runeUnit" + i , -1 , false , null , (mc) => {
					RuneUnit tmpRuneUnit = new RuneUnit(mc);
					tmpRuneUnit.init(runeData , null);
					tmpRuneUnit.setX((this.UNIT_W + this.DISTANCE_W) * MathEx.Floor((float)(i / 3)));
					tmpRuneUnit.setY(this.UNIT_H * MathEx.Floor((float)(i % 3)));
					this._unitArr.Add(tmpRuneUnit);
				} , null , null , null , null);
			}
			
			//計算は一回だけなので、ここで行う
			if((DISTANCE_W + UNIT_W) * MathEx.Ceil((float)(tmpLen / 3)) > SHOW_AREA_W)
			{
				_setBtnsW(tmpLen);
				_isMustSwipe = true;
			}
			else
			{
				_isMustSwipe = false;
			}
			
			_btnAllSelect.AddEH(SubButton.PRESS, delegate (){
				_allSelect();
			});
			_btnAllSelect.init();

			_btnSell.disable();
			_btnSell.setVisible(false);

			_btnCancel.disable();
			_btnCancel.setVisible(false);

			_isSelectMode = false;
			
			// Combines the movie position, half the given screen size and the getMcPoint offset.
			// It is taken before the setX/setY calls at the end of init.
			_pointPlusX = mc.x + MathEx.Floor(_width / 2f) + getMcPoint().x;
			_pointPlusY = mc.y + MathEx.Floor(_height / 2f) + getMcPoint().y;
			
			_setSwipe();
			
			_ownView.AddEH(OwnViewRuneList.PLUS , delegate(){
				DispatchE(RuneListEvent.PLUS);
			});
			_ownView.init(runeNum , runeLimitNum);

			if(_isMustSwipe)
			{
				_setScrollBarScroll();
			}
			
			ListEx<PullDownRuneScrollMenu> tmpArr = new ListEx<PullDownRuneScrollMenu>();
			PullDownRuneScrollMenu tmp;
			
			tmp = new PullDownRuneScrollMenu(RuneSortCondition.Condition.ID_U , false);
			tmpArr.Add(tmp);
			
			tmp = new PullDownRuneScrollMenu(RuneSortCondition.Condition.ID_D , false);
			tmpArr.Add(tmp);
			
			tmp = new PullDownRuneScrollMenu(RuneSortCondition.Condition.RARE_U , false);
			tmpArr.Add(tmp);
			
			tmp = new PullDownRuneScrollMenu(RuneSortCondition.Condition.RARE_D , false);
			tmpArr.Add(tmp);
			
			tmp = new PullDownRuneScrollMenu(RuneSortCondition.Condition.QUANTITY_U , false);
			tmpArr.Add(tmp);
			
			tmp = new PullDownRuneScrollMenu(RuneSortCondition.Condition.QUANTITY_D , false);
			tmpArr.Add(tmp);
			
			_pullDownDataArr = tmpArr;

			// Pull-down screen position base, captured before setX/setY below so that it uses the
			// movie's current coordinates.
			_XX = this.mc.x;
			_YY = this.mc.y;
			
			_btnPullDown.AddEH(BtnPullDownRuneList.OPEN , delegate(){
				_openPullDown();
			});
			_btnPullDown.AddEH(BtnPullDownRuneList.CLOSE , delegate(){
				_closePullDown();
			});
			_btnPullDown.init(this);
			
			setX(getMcPoint().x);
			setY(getMcPoint().y);
		}
		
		private void _openPullDown()
		{
			// Creates the pull-down on each open. Its PRESS applies a sort, and its ON_HIDE tears
			// it down through _removePullDown, which is what makes ExistsPullDown false again.
			_targetPullDown.AttachMovie(LINKAGE_PULLDOWN , "pullDown" , -1 , false , null , delegate(Movie mc){
				this._pullDown = new PullDownRuneList(mc , this._width , this._height , this._isTablet);
				this._pullDown.AddEH(PullDownRuneList.PRESS , delegate(){
					this._onPressPullDown();
				});
				this._pullDown.AddEH(PullDownRuneList.ON_HIDE , delegate(){
					this._removePullDown();
				});
				this._pullDown.init(this._pullDownDataArr , this._XX + this._targetPullDown.x , this._YY + this._targetPullDown.y);
			} , null , null , null , null);
		}
		
		/// <summary>
		/// Re-sorts _runeDataArr in place and recreates every unit in the new order. The scroll
		/// position is kept, but unit check states are lost because the units are new.
		/// </summary>
		private void SortAndRefresh()
		{
			//データ整理
			int tmpLen = _runeDataArr.Length;
			
			for(int i = 0 ; i < tmpLen ; i++)
			{
				// Every item gets the current condition before Sort is called on the list.
				_runeDataArr[i].setRuneSortCondition (_sortCondition);
			}
			
			_runeDataArr.Sort();

			//ユニットだけを抜去
			tmpLen = _unitArr.Length;

			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				tmpRuneUnit.finalize();
				// Unit i was attached as "runeUnit" + i, so the array index names the movie to
				// detach.
				_targetRuneUnit.DetachMovie("runeUnit" + i);
				tmpRuneUnit = null;
			}
			
			_unitArr = new ListEx<RuneUnit>();
			
			//ここでソートして再生成(ソートは_runeDataArr自体に行う)
			tmpLen = _runeDataArr.Length;

			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneData runeData = _runeDataArr[i];
				_targetRuneUnit.AttachMovie(LINKAGE_RUNEUNIT , "runeUnit" + i , -1 , false , null , (mc) => {
					RuneUnit tmpRuneUnit = new RuneUnit(mc);
					tmpRuneUnit.init(runeData , this);
					tmpRuneUnit.setX((this.UNIT_W + this.DISTANCE_W) * MathEx.Floor((float)(i / 3)));
					tmpRuneUnit.setY(this.UNIT_H * MathEx.Floor((float)(i % 3)));
					this._unitArr.Add(tmpRuneUnit);
				} , null , null , null , null);
			}
			
			// New units are created without checkboxes, so select mode is re-entered to show them
			// again.
			if(_isSelectMode)
			{
				_allSelect();
			}
		}
		
		public RuneSortCondition.Condition GetSortCondition()
		{
			return _sortCondition;
		}
		
		private void _onPressPullDown()
		{
			// Applies on the first choice ever, or when the condition differs from the current
			// one; re-picking the current condition only closes the pull-down.
			if(!_isPullDownPush || _sortCondition != _pullDown.getSortCondition())
			{
				_sortCondition = _pullDown.getSortCondition();
				_sortText      = _pullDown.getSortText();
				
				//Checkのviewを更新
				_pullDown.ChangeChecked();

				//ドロップダウンのデータ更新
				_btnPullDown.setTxtSortStr(_sortText);

				SortAndRefresh();
				
				_isPullDownPush = true;
			}
			_btnPullDown.close();
		}

		private void _closePullDown()
		{
			if(_pullDown != null)
			{
				_pullDown.close();
			}
		}

		/// <summary>
		/// Clears the pull-down's handlers before finalizing and detaching it, then nulls the field
		/// so that ExistsPullDown and _closePullDown see it as gone.
		/// </summary>
		private void _removePullDown()
		{
			if(_pullDown != null)
			{
				_pullDown.ClearEH(PullDownRuneList.PRESS);
				_pullDown.ClearEH(PullDownRuneList.ON_HIDE);
				_pullDown.finalize();
				
				_targetPullDown.DetachMovie("pullDown");
				_pullDown = null;
			}
		}

		/// <summary>
		/// Swaps in a new data list, rebuilds all units and resets the scroll to TARGET_X. The
		/// swipe limits (_btnsW, _isMustSwipe) keep their earlier values.
		/// </summary>
		public void backList(ListEx<RuneData> runeDataArr)
		{
			_runeDataArr = runeDataArr;

			//現在のunitArrを削除
			int tmpLen = _unitArr.Length;

			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				tmpRuneUnit.finalize();
				_targetRuneUnit.DetachMovie("runeUnit" + i);
				tmpRuneUnit = null;
			}
			
			_unitArr = new ListEx<RuneUnit>();

			int tmpLen2 = _runeDataArr.Length;

			for(int i = 0 ; i < tmpLen2 ; i++)
			{
				RuneData runeData = _runeDataArr[i];
				_targetRuneUnit.AttachMovie(LINKAGE_RUNEUNIT , "runeUnit" + i , -1 , false , null , (mc) => {
					RuneUnit tmpRuneUnit = new RuneUnit(mc);
					tmpRuneUnit.init(runeData , this);
					tmpRuneUnit.setX((this.UNIT_W + this.DISTANCE_W) * MathEx.Floor((float)(i / 3)));
					tmpRuneUnit.setY(this.UNIT_H * MathEx.Floor((float)(i % 3)));
					this._unitArr.Add(tmpRuneUnit);
				} , null , null , null , null);
			}

			_targetRuneUnit.x = TARGET_X;

			_setSwipe();
		}
		
		//選択モード
		private void _allSelect()
		{
			_isSelectMode = true;
			_isPressStar  = false;

			_btnAllSelect.ClearEH(SubButton.PRESS);
			_btnAllSelect.disable();
			_btnAllSelect.setVisible(false);

			//一括売却とownViewの衝突を解決
			_ownView.setVisible(false);
			
			int tmpLen = _unitArr.Length;
			
			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				tmpRuneUnit.showCheckbox();
			}
			
			_btnSell.ClearEH(SubButton.PRESS);
			_btnSell.AddEH(SubButton.PRESS , delegate(){
				_onSell();
			});
			_btnSell.enable();
			_btnSell.setVisible(true);

			_btnCancel.ClearEH(SubButton.PRESS);
			_btnCancel.AddEH(SubButton.PRESS , delegate(){
				// Cancel unchecks every checked unit before leaving select mode.
				int unitLen = _unitArr.Length;
				
				for(int i = 0 ; i < unitLen ; i++)
				{
					RuneUnit tmpRuneUnit = _unitArr[i];
					if(tmpRuneUnit.getIsCheck()) tmpRuneUnit.offCheck();
				}
				_backNormal();
			});
			_btnCancel.enable();
			_btnCancel.setVisible(true);
		}
		
		//売却処理(チェックされたルーンの配列を生成して通知する)
		private void _onSell()
		{
			// Builds a fresh list of checked items in unit order and sends it with SELL;
			// getCheckList later returns this same list. Select mode stays on.
			_checkList = new ListEx<RuneData>();
			
			int tmpLen = _unitArr.Length;
			
			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				if(tmpRuneUnit.getIsCheck()) _checkList.Add(tmpRuneUnit.getRuneData());
			}
			
			_btnSell.enable();

			DispatchEventE(RuneListEvent.SELL , _checkList);
		}
		
		public ListEx<RuneData> getCheckList()
		{
			return _checkList;
		}
		
		/// <summary>
		/// Removes checked units and their data, then rebuilds the remaining units in place. The
		/// loop runs in reverse so that removing element i leaves lower indices unchanged; this
		/// keeps "runeUnit" + i pointing at the right movie.
		/// </summary>
		public void sellOut()
		{
			int i;
			int j;

			//逆順で_runeDataArrの削除
			for(i = _unitArr.Length - 1 ; i >= 0 ; i--)
			{
				RuneUnit tmpUnit = _unitArr[i];
				if(tmpUnit.getIsCheck())
				{
					for(j = _runeDataArr.Length - 1 ; j >= 0 ; j--)
					{
						RuneData tmpData = _runeDataArr[j];

						// Matches by reference, not by value, so only the exact RuneData instance
						// held by the unit is removed.
						if((object)tmpData == (object)tmpUnit.getRuneData())
						{
							_runeDataArr.Remove(_runeDataArr[j]);
							break;
						}
					}
					
					_unitArr.Remove(tmpUnit);
				}
				// Every unit is finalized and detached, checked or not, because all survivors are
				// recreated below.
				tmpUnit.finalize();
				_targetRuneUnit.DetachMovie("runeUnit" + i);
			}

			_unitArr = new ListEx<RuneUnit>();
			int dataLen = _runeDataArr.Length;

			for(i = 0 ; i < dataLen ; i++)
			{
				RuneData runeData = _runeDataArr[i];
				_targetRuneUnit.AttachMovie(LINKAGE_RUNEUNIT , "runeUnit" + i , -1 , false , null , (mc) => {
					RuneUnit newUnit = new RuneUnit(mc);
					newUnit.init(runeData , this);
					// Units rebuilt while still in select mode get their checkbox back.
					if(this._isSelectMode) newUnit.showCheckbox();
					this._unitArr.Add(newUnit);
				} , null , null , null , null);
			}

			//x座標をリセットして、ステータスの復活
			int tmpLen = _unitArr.Length;
			
			// Positions are set after the attach loop, so only units already added to _unitArr by
			// their callbacks get placed.
			for(i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				tmpRuneUnit.setX((this.UNIT_W + this.DISTANCE_W) * MathEx.Floor((float)(i / 3)));
				tmpRuneUnit.setY(this.UNIT_H * MathEx.Floor((float)(i % 3)));
			}
			
			// The left scroll limit is recomputed for the smaller list; _isMustSwipe is not
			// changed here.
			_setBtnsW(tmpLen);
		}

		private void _setBtnsW(int unitLen)
		{
			// Leftmost container x as a positive distance. With 7 units: 1134 - 15 - 755 - 35 =
			// 329, so x ranges over [-329, 35].
			_btnsW = _getScrollWidth(unitLen) - DISTANCE_W - SHOW_AREA_W - TARGET_X;
		}

		//ノーマルに戻る
		private void _backNormal()
		{
			_isSelectMode = false;

			_btnSell.ClearEH(SubButton.PRESS);
			_btnSell.disable();
			_btnSell.setVisible(false);

			_btnCancel.ClearEH(SubButton.PRESS);
			_btnCancel.disable();
			_btnCancel.setVisible(false);

			int tmpLen = _unitArr.Length;
			
			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				tmpRuneUnit.hideCheckBox();
			}

			_btnAllSelect.AddEH(SubButton.PRESS , delegate(){
				_allSelect();
			});
			_btnAllSelect.enable();
			_btnAllSelect.setVisible(true);

			_ownView.setVisible(true);
		}
		
		//チェックを入れる
		private void _onCheck()
		{
			_nowRuneUnit.onCheck();
		}
		
		//詳細表示
		private void _onInfo()
		{
			_nowRuneUnit.onReleaseInfo();
			DispatchEventE(RuneListEvent.SHOW_INFO , _nowRuneUnit.getRuneData());
		}
		
		private void _onStar()
		{
			DispatchEventE(RuneListEvent.PRESS_STAR , _nowRuneUnit.getRuneData());
		}
		
		/// <summary>
		/// Called after a star press has been handled: it updates the pressed unit's favorite
		/// display and data. It also re-arms swiping, because _endSwipe does not re-arm after a
		/// star or info tap.
		/// </summary>
		public void setStar(RuneData runeData)
		{
			_isPressStar = false;

			if(_nowRuneUnit != null)
			{
				_nowRuneUnit.setFavorite(runeData.getIsFavorite());
				
				_nowRuneUnit.setRuneData(runeData);
			}

			_setSwipe();
		}
		
		/// <summary>
		/// Callers use this after an info tap is handled, since _endSwipe leaves the swipe button
		/// without a PRESS handler in that case.
		/// </summary>
		public void callSetSwipe()
		{
			_setSwipe();
		}
		
		/// <summary>
		/// Valid only after a press picked a unit; _startSwipe resets _nowRuneUnit to null at the
		/// start of each gesture.
		/// </summary>
		public RuneData getNowRuneData()
		{
			return _nowRuneUnit.getRuneData();
		}
		
		public ListEx<RuneData> getRuneDataArr()
		{
			return _runeDataArr;
		}
		
		public bool ExistsPullDown()
		{
			if(_pullDown == null) return false;
			return true;
		}
		
		//ユニットの表示が必要かどうかを判定する
		private void _checkShowcaseVisible()
		{
			int tmpLen = _unitArr.Length;
			
			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				
				if(tmpRuneUnit != null)
				{
					// Container-relative span of the unit; for a unit at x = 1134 with the
					// container at 35, minX = 1169 > 829, so it is hidden.
					float minX = tmpRuneUnit.getX() + _targetRuneUnit.x;
					float maxX = tmpRuneUnit.getX() + UNIT_W + _targetRuneUnit.x;
					
					if(minX > VISIBLE_MIN || maxX < VISIBLE_MAX)
					{
						tmpRuneUnit.setVisible(false);
					}
					else
					{
						tmpRuneUnit.setVisible(true);
					}
				}
				
			}
		}
		
		// スワイプの初期化処理。ここから_startSwipe()に飛ぶ
		private void _setSwipe(bool shouldStartSwipeImmeidately = false)
		{
			_anyPressed  = false;
			_isPressUnit = false;

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			_btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			_btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);
			
			if (shouldStartSwipeImmeidately)
			{
				_startSwipe ();
			}
			else
			{
				_btnSwipe.AddEH(LwfButtonEvent.PRESS , delegate(){
					_startSwipe();
				});
			}
		}
		
		// ここからスワイプが好きにできる状態に遷移する
		private void _startSwipe()
		{
			initTouchScale();

			_btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			_nowRuneUnit = null;
			_firstX = touchX;
			_firstY = touchY;
			// A non-zero _t0 marks the press as undecided. Both samples start at the press point,
			// so the inertia speed is 0 until the finger moves after the drag is decided.
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeX = _firstX;
			_beforeTargetX = _targetRuneUnit.x;

			_btnSwipe.AddEH(LwfButtonEvent.RELEASE , delegate(){
				_endSwipe();
			});
			
			_btnSwipe.AddEH(LwfButtonEvent.ROLL_OUT , delegate(){
				_endSwipe();
			});
			
			//スワイプ中：常時描画対象
			if(_isMustSwipe)
			{
				// Frame handler only when content exceeds the view. It may call _checkSwipe twice
				// in one frame: once unconditionally, then again either while undecided or after
				// shifting in a new sample when the touch moved or 0.3 s passed.
				mc.AddEH(LwfEvent.ENTER_FRAME , delegate(){
					_checkSwipe();
					float x = touchX;
					float y = touchY;
					float t2 = Time.time;
					do
					{
						if(_t0 != 0)
						{
							_checkSwipe();
						}
						else if(_pX1 != x || _pY1 != y || t2 - _t1 > 0.3f)
						{
							_t1 = t2;
							_pX0 = _pX1;
							_pX1 = x;
							_pY0 = _pY1;
							_pY1 = y;
							_checkSwipe();
						}
					}
					while(false);
				});
			}
		}

		//ボタンが押された時の判定
		private void _checkBtnPush()
		{
			// Hit-tests the first touch against each unit, checking the star button first and only
			// outside select mode, then the unit body; the first hit wins and marks the gesture as
			// a press.
			int tmpLen = _unitArr.Length;

			do
			{
				for(int i = 0 ; i < tmpLen ; i++)
				{
					RuneUnit tmpRuneUnit = _unitArr[i];
					
					if(!_isSelectMode)
					{
						SizeData sizeData = tmpRuneUnit.getBtnStarSize();
						
						float minX = sizeData.getMinX() + _targetRuneUnit.x + _pointPlusX;
						float maxX = sizeData.getMaxX() + _targetRuneUnit.x + _pointPlusX;
						float minY = sizeData.getMinY() + _targetRuneUnit.y + _pointPlusY;
						float maxY = sizeData.getMaxY() + _targetRuneUnit.y + _pointPlusY;			
						
						if(_firstX >= minX && _firstX <= maxX && _firstY >= minY && _firstY <= maxY)
						{
							_nowRuneUnit = tmpRuneUnit;
							_isPressStar = true;
							_anyPressed  = true;
							OnTap();
							break;
						}
					}
					
					if(!_isPressStar)
					{
						SizeData sizeData = tmpRuneUnit.getBtnSize();

						float minX = sizeData.getMinX() + _targetRuneUnit.x + _pointPlusX;
						float maxX = sizeData.getMaxX() + _targetRuneUnit.x + _pointPlusX;
						float minY = sizeData.getMinY() + _targetRuneUnit.y + _pointPlusY;
						float maxY = sizeData.getMaxY() + _targetRuneUnit.y + _pointPlusY;

						if(_firstX >= minX && _firstX <= maxX && _firstY >= minY && _firstY <= maxY)
						{
							_nowRuneUnit = tmpRuneUnit;
							_nowRuneUnit.onPressInfo();
							_isPressUnit = true;
							_anyPressed  = true;
							OnTap();
							break;
						}
					}
				}
			}
			while(false);
		}

		//スワイプ中の移動処理
		private void _checkSwipe()
		{
			// With no room to scroll (_btnsW <= 0), nothing moves and no long-press hit-test runs
			// here; taps are then resolved only in _endSwipe.
			if (_btnsW <= 0f) {
				return;
			}
			float mouseX = touchX;
			float mouseY = touchY;
			// While undecided: staying inside DragStartThreshold for over 0.3 s counts as a long
			// press and runs the hit-test, waiting less returns, and moving beyond the threshold
			// decides on a drag with no hit-test.
			if(_t0 != 0)
			{
				Vector2 vector = new Vector2(mouseX - _firstX, mouseY - _firstY);
				if (vector.magnitude < ScreenParameters.DragStartThreshold)
				{
					if (Time.time - _t0 > 0.3f)
					{
						_t0 = 0;
						_checkBtnPush();
					}
					else
					{
						return;
					}
				}
				else
				{
					_t0 = 0;
				}
			}
			if (_anyPressed)
			{
				// A pressed unit or star pins mouseX to the previous x, so the delta is 0 and the
				// list holds still.
				mouseX = _beforeX;
			}

			//マウス移動量に基づいて移動
			_targetRuneUnit.x -= _isMustSwipe ? _beforeX - mouseX : 0;
			// Clamps the container between -_btnsW and TARGET_X; the paper edge then gets the real
			// movement after clamping.
			if (_targetRuneUnit.x < -_btnsW) {
				_targetRuneUnit.x = -_btnsW;
			} else if (_targetRuneUnit.x > TARGET_X) {
				_targetRuneUnit.x = TARGET_X;
			}

			float tmpMove = _targetRuneUnit.x - _beforeTargetX;
			_paperEdge.setMove(tmpMove);
		
			_setScrollBarScroll();
			
			_beforeX = mouseX;
			_beforeTargetX = _targetRuneUnit.x;
			
			_checkShowcaseVisible();

			_checkBtnPushing();
		}

		//押されているボタンからタッチ位置が外れたかどうか
		private void _checkBtnPushing()
		{
			// Cancels a press once the latest sample (_pX1,_pY1) leaves the pressed button's
			// bounds; for a unit this also drops its pressed look.
			if(_nowRuneUnit == null) return;
			if(!_isPressUnit && !_isPressStar) return;

			if (_isPressStar) {
				SizeData sizeData = _nowRuneUnit.getBtnStarSize();
				
				float minX = sizeData.getMinX() + _targetRuneUnit.x + _pointPlusX;
				float maxX = sizeData.getMaxX() + _targetRuneUnit.x + _pointPlusX;
				float minY = sizeData.getMinY() + _targetRuneUnit.y + _pointPlusY;
				float maxY = sizeData.getMaxY() + _targetRuneUnit.y + _pointPlusY;

				if(_pX1 < minX || _pX1 > maxX || _pY1 < minY || _pY1 > maxY)
				{
					_isPressStar = false;
				}
			} else {
				SizeData sizeData = _nowRuneUnit.getBtnSize();
				
				float minX = sizeData.getMinX() + _targetRuneUnit.x + _pointPlusX;
				float maxX = sizeData.getMaxX() + _targetRuneUnit.x + _pointPlusX;
				float minY = sizeData.getMinY() + _targetRuneUnit.y + _pointPlusY;
				float maxY = sizeData.getMaxY() + _targetRuneUnit.y + _pointPlusY;

				if(_pX1 < minX || _pX1 > maxX || _pY1 < minY || _pY1 > maxY)
				{
					_isPressUnit = false;
					_nowRuneUnit.onReleaseInfo();
				}
			}
		}

		//スワイプ修了
		private void _endSwipe()
		{
			_checkShowcaseVisible();
			
			float mouseX = touchX;
			float mouseY = touchY;
			// A release that is still undecided and inside the threshold is a quick tap, so the
			// hit-test runs here instead of in _checkSwipe.
			if(_t0 != 0)
			{
				Vector2 vector = new Vector2(mouseX - _firstX, mouseY - _firstY);
				if (vector.magnitude < ScreenParameters.DragStartThreshold)
				{
					_checkBtnPush();
					_checkBtnPushing();
				}
				_t0 = 0;
			}

			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			_btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);

			// Only horizontal drift decides a tap: the release x must be within 1 pixel of the
			// press x.
			float diffX = _firstX - mouseX;

			// When an info or star tap fires, no inertia or new PRESS handler is set up; swiping
			// resumes only after setStar, callSetSwipe or backList calls _setSwipe.
			var released = false;
			if(_isPressUnit && _isSelectMode && diffX < 1 && diffX > -1)
			{
				_onCheck();
			}
			if(_isPressUnit && !_isSelectMode && diffX < 1 && diffX > -1)
			{
				released = true;
				_onInfo();
			}
			
			if(_isPressStar && diffX < 1 && diffX > -1)
			{
				released = true;
				_onStar();
			}
			if (_nowRuneUnit != null) {
				_nowRuneUnit.onReleaseInfo();
			}

			if (!released) {
			do {

				// Speed is the last sample step: _pX0 = 500 and _pX1 = 530 give 30, which pushes
				// the list right. A speed under 1 pixel, or no scroll room, just re-arms for the
				// next press.
				_movePower = _isMustSwipe ? _pX1 - _pX0 : 0;
				if (_movePower < 1f && _movePower > -1f || _btnsW <= 0)
				{
					_setSwipe();
					break;
				}
				
				// A press during the coast calls _setSwipe(true), which removes the inertia frame
				// handler and starts a new gesture at once.
				_btnSwipe.AddEH(LwfButtonEvent.PRESS , delegate(){
					_setSwipe(true);
				});
				
				//慣性での移動
				mc.AddEH(LwfEvent.ENTER_FRAME , delegate(){
					_lastMoveSwipe();
				});
			} while (false);
			}
		}
		//スワイプ最後の慣性
		private void _lastMoveSwipe()
		{
			_movePower *= 0.8f;

			float targetX = _targetRuneUnit.x;
			// Two copies of the starting x: targetX sets the leftover speed on a clamp, and
			// target_x gives the paper edge the real per-frame movement.
			float target_x = _targetRuneUnit.x;
			
			_targetRuneUnit.x += _movePower;
			
			// On overshoot, the speed becomes the distance that was left and x is pinned to the
			// limit; the limit checks below then end the coast.
			if(Mathf.Abs(_targetRuneUnit.x) > _btnsW)
			{
				_movePower = _btnsW  -  Mathf.Abs(targetX);
				_targetRuneUnit.x = -_btnsW;
			}
			else if(_targetRuneUnit.x > TARGET_X)
			{
				_movePower = TARGET_X - targetX;
				_targetRuneUnit.x = TARGET_X;
			}
			
			//ここでストッパー
			if(_movePower < 1f && _movePower > -1f)
			{
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			if(_targetRuneUnit.x <= -_btnsW)
			{
				_targetRuneUnit.x = -_btnsW;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			else if(_targetRuneUnit.x >= TARGET_X)
			{
				_targetRuneUnit.x = TARGET_X;
				mc.ClearEH(LwfEvent.ENTER_FRAME);
				_setSwipe();
			}
			
			_beforeTargetX = _targetRuneUnit.x;
			_setScrollBarScroll();
			_paperEdge.setMove(_targetRuneUnit.x - target_x);
			_checkShowcaseVisible();
		}
		
		private void _setScrollBarScroll()
		{
			// Passes the visible width, the content width less TARGET_X, the rest x and the
			// current container x.
			_scrollBar.setScroll(SHOW_AREA_W , _getScrollWidth(_unitArr.Length) - TARGET_X , TARGET_X , _targetRuneUnit.x);
		}

		/// <summary>
		/// 消滅時に呼ばれるメソッド。
		/// </summary>
		public override void finalize()
		{
			// Handlers are removed first so that no frame or button callback runs against the
			// fields being nulled below.
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btnSwipe.ClearEH(LwfButtonEvent.PRESS);
			_btnSwipe.ClearEH(LwfButtonEvent.RELEASE);
			_btnSwipe.ClearEH(LwfButtonEvent.ROLL_OUT);

			int tmpLen = _unitArr.Length;

			for(int i = 0 ; i < tmpLen ; i++)
			{
				RuneUnit tmpRuneUnit = _unitArr[i];
				tmpRuneUnit.finalize();
				_targetRuneUnit.DetachMovie("runeUnit" + i);
				tmpRuneUnit = null;
			}
			
			_unitArr = null;

			_btnAllSelect.ClearEH(SubButton.PRESS);
			_btnAllSelect.finalize();
			_btnAllSelect = null;

			_btnCancel.ClearEH(SubButton.PRESS);
			_btnCancel.finalize();
			_btnCancel = null;

			_btnSell.ClearEH(SubButton.PRESS);
			_btnSell.finalize();
			_btnSell = null;

			_paperEdge.finalize();
			_paperEdge = null;

			_scrollBar.finalize();
			_scrollBar = null;
			
			_btnSwipe = null;
			
			_ownView.ClearEH(OwnViewRuneList.PLUS);
			_ownView.finalize();
			_ownView = null;
			
			_nowRuneUnit   = null;
			_runeDataArr   = null;
			
			// The pull-down is torn down through the same path as ON_HIDE, before its button is
			// finalized.
			_removePullDown();
			
			_btnPullDown.ClearEH(BtnPullDownRuneList.OPEN);
			_btnPullDown.ClearEH(BtnPullDownRuneList.CLOSE);
			_btnPullDown.finalize();
			_btnPullDown = null;

			_targetPullDown = null;
			_targetRuneUnit = null;

			base.finalize();
		}
	}
}
