/*
 * Shows a vertically scrolling list of unions in which at most eight unit movies exist at once;
 * they are recycled as the list scrolls. showUnion attaches units for the first entries and sets
 * the scroll range. A press on the base button starts a gesture that first waits to tell a tap
 * from a drag, then moves the content with the finger each frame. On release it either reports a
 * tap on a unit as PUSH_UNION_UNIT or keeps scrolling with decaying speed. After each move, units
 * that leave the visible band go to a spare list and are re-initialised for rows that have come
 * into view.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	public class ScrollListUnionJoin : ViewBase
	{
		/// <summary>
		/// Content y when scrolled to the top, which is also the upper clamp for _target.y; the
		/// lower clamp is -_btnsH.
		/// </summary>
		private float TARGET_Y	= 172f;
		private float SHOW_AREA_H	= 360f;

		/// <summary>
		/// A unit counts as on screen when its content y lies strictly between VISIBLE_MIN and
		/// VISIBLE_MAX; rows are UNIT_SIZE apart.
		/// </summary>
		private float VISIBLE_NUM	= 8;

		private float VISIBLE_MAX	= 660f;
		private float VISIBLE_MIN	= 3f;
		private float UNIT_SIZE	= 77f;
		private string LINKAGE	= "_unionJoin__unit_unitOther";

		private LWF.Movie				_scrollMaskSet;
		private LWF.Movie				_target;
		private PaperEdgeRow			_paperEdge;
		private UnionJoin.Union[]		_unionDataArr;
		private ScrollBarRow			_scrollBar;
		private LWF.Button				_btnBase;

		public ScrollUnitUnionJoin _nowUnionUnit;

		private float			_btnsH;
		private float			_allBtnH;
		private float			_firstX;
		private float			_firstY;
		private float			_beforeY;
		private float			_beforeTargetY;
		private float			_movePower;
		private bool			_isPressBtn;

		private float			_pointPlusX;
		private float			_pointPlusY;

		private bool			_isMustSwipe;

		private float			_width;
		private float _height;
		private bool _isTablet;

		private ListEx<ScrollUnitUnionJoin>						_visibleUnitList;
		private ListEx<ScrollUnitUnionJoin>						_restUnitList;

		/// <summary>
		/// Gesture samples. _t0 is the press time and stays non-zero while a tap is still possible.
		/// _pX0/_pY0 and _pX1/_pY1 are the two latest pointer samples, used for the release speed
		/// and for cancelling a press.
		/// </summary>
		private float					_t0;
		private float					_t1;
		private float					_pX0;
		private float					_pY0;
		private float					_pX1;
		private float					_pY1;

		public ScrollListUnionJoin( LWF.Movie mc, float width, float height, bool isTablet ) : base( mc )
		{

			_scrollMaskSet = this.mc.SearchMovieInstance( "scrollMaskSet", true );
			_target = _scrollMaskSet.SearchMovieInstance( "target", true );
			_paperEdge = new PaperEdgeRow( _scrollMaskSet.SearchMovieInstance( "paperEdge", true ), new ListEx<float>(){228f,228f,228f,228f}, new ListEx<float>(){228f,228f,228f,228f}, 912f );
			_scrollBar = new ScrollBarRow( this.mc.SearchMovieInstance( "scrollBar", true ), 368f, 10f );
			_btnBase = ButtonSearcher.search( this.mc, "btnBase" );
			_width = width;
			_height = height;
			_isTablet = isTablet;
		}

		public void init(  UnionJoin.Union[] unionDataArr )
		{
			// Offset between touch coordinates and list coordinates for this screen size, used by
			// the hit tests and by the top-row index.
			_pointPlusX = _width/2f - 433f;
			_pointPlusY = _height/2f - 264f;

			showUnion( unionDataArr );
		}

		public void showUnion( UnionJoin.Union[] unionDataArr )
		{
			_unionDataArr = unionDataArr;

			_removeVisibleUnitList();

			_target.y = TARGET_Y;

			_visibleUnitList = new ListEx<ScrollUnitUnionJoin>();
			_restUnitList = new ListEx<ScrollUnitUnionJoin>();

			int length = unionDataArr.Length;
			float unitHeight;
			// Rows 0 to 7 sit at y 10 to 549, all inside the visible band, so each of the first
			// min(8, length) entries gets a unit. Each unit fades in with a delay of twice its row
			// index, with the index capped at 5.
			for( int a = 0; a < VISIBLE_NUM; a++ )
			{
				if( a >= length )
					break;

				UnionJoin.Union unionData = unionDataArr[a];

				unitHeight = _getHeight( a );

				if( VISIBLE_MAX > unitHeight && unitHeight > VISIBLE_MIN )
				{
					_target.AttachMovie( LINKAGE, "unionUnit" + a, -1,
						false, null, delegate( LWF.Movie mc ){

							ScrollUnitUnionJoin unit = new ScrollUnitUnionJoin( mc );
							unit.init( unionData, a);
							unit.setY( unitHeight );
							unit.setX( 3f );
							this._visibleUnitList.Add( unit );
							int delay = a <= 5 ? a : 5;
							unit.setAlpha( 0f );
							unit.AddTween().Alpha( 1f ).Duration( 5 ).Delay( delay * 2 ).Start();
						}, null, null, null, null );
				}
			}

			// The full content height decides whether scrolling is needed. For example, 10 entries
			// give 780, which is above 360, so _btnsH = 780 - 360 - 172 = 248 and _target.y ranges
			// from -248 to 172. Four entries give 318, and the list stays fixed.
			_onSetUnit(  _getHeight( length ) );
		}

		private float _getHeight( int index )
		{
			return (10 + UNIT_SIZE * index);
		}

		private void _onSetUnit( float btnH ){
			_allBtnH = btnH;
			if( btnH > SHOW_AREA_H )
			{
				_isMustSwipe = true;
				_btnsH = btnH - SHOW_AREA_H - TARGET_Y ;
			}else
			{
				_isMustSwipe = false;
			}

			_scrollBar.setScroll( SHOW_AREA_H, btnH, TARGET_Y, TARGET_Y );
			// Stops any running drag or inertia before re-arming, because showUnion can rebuild
			// the list in the middle of a scroll.
			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_setSwipe();
		}


		private void _removeVisibleUnitList()
		{
			if (_visibleUnitList == null){
				return;
			}
			for( int i = 0, n = _visibleUnitList.Length; i < n; i++ )
			{
				ScrollUnitUnionJoin unit = _visibleUnitList[i];
				unit.finalize();
				unit = null;
			}
			// Detaches by name every slot created so far, visible or spare, since recycled units
			// keep the names they were first attached with.
			for( int i = 0, n = _visibleUnitList.Length + _restUnitList.Length; i < n; i++ )
			{
				_target.DetachMovie( "unionUnit" + i );
			}
		}


		private void _setSwipe( bool shouldStartSwipeImmeidately = false )
		{
			_isPressBtn = false;
			
			// A new press during inertia passes true, so the gesture starts at once instead of
			// waiting for another PRESS.
			if (shouldStartSwipeImmeidately) 
			{
				_startSwipe ();
				return;
			}
			
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			_btnBase.AddEH(LwfButtonEvent.PRESS, () =>
			{
				_startSwipe();
			});
		}


		private void _startSwipe()
		{
			this.initTouchScale();
			
			_btnBase.ClearEH(LwfButtonEvent.PRESS);
			
			_nowUnionUnit = null;

			_firstX		= this.touchX;
			_firstY		= this.touchY;
			_t0 = _t1 = Time.time;
			_pX0 = _pX1 = _firstX;
			_pY0 = _pY1 = _firstY;
			_beforeY	= _firstY;
			_beforeTargetY = _target.y;

			_movePower = 0;
			_checkBtnPush();

			_btnBase.AddEH( LwfButtonEvent.RELEASE, _endSwipe );
			_btnBase.AddEH( LwfButtonEvent.ROLL_OUT, _endSwipe );

			// A list that fits needs no per-frame tracking; its tap is resolved only on release.
			if( _isMustSwipe ){
				mc.AddEH( LwfEvent.ENTER_FRAME, delegate() {
					
					float touchX2 = this.touchX;
					float touchY2 = this.touchY;
					float time = Time.time;
					// While a tap is still possible, each frame goes to _checkSwipe, which waits
					// for the drag threshold or 0.3 s. After that, a new sample is taken only when
					// the pointer has moved or 0.3 s has passed, so _pY1 - _pY0 reflects the last
					// real movement.
					if( _t0 != 0 )
					{
						_checkSwipe();
						return;
					}
					
					if( _pX1 != touchX2 || _pY1 != touchY2 || time - _t1 > 0.3f )
					{
						_t1 = time;
						_pX0 = _pX1;
						_pX1 = touchX2;
						_pY0 = _pY1;
						_pY1 = touchY2;
						_checkSwipe();
					}
				} );
			}
		}


		private void _checkBtnPush()
		{
			for( int i = 0, n = _visibleUnitList.Length; i < n; i++ )
			{
				ScrollUnitUnionJoin unit = _visibleUnitList[i];
				SizeData size = unit.getBtnSize();

				if( size.isContain( _firstX - _target.x - _pointPlusX, _firstY - _target.y - _pointPlusY ) )
				{
					_nowUnionUnit = unit;
					_isPressBtn = true;
					this.OnTap();
					break;
				}
			}
		}


		private void _checkSwipe()
		{
			float touchX2 = this.touchX;
			float touchY2 = this.touchY;
			if( _t0 != 0 ){
				Vector2 movePoint = new Vector2( touchX2 - _firstX, touchY2 - _firstY );
				float moveDistance = movePoint.magnitude;
				// Under the drag threshold the gesture stays a possible tap. Holding still for
				// over 0.3 s ends that phase and re-runs the hit test before scrolling is allowed.
				if( moveDistance < ScreenParameters.DragStartThreshold )
				{
					if( Time.time - _t0 > 0.3f )
					{
						_t0 = 0;
						_checkBtnPush();
					}else
					{
						return;
					}
				}else
				{
					_t0 = 0;
				}
			}

			// Content follows the finger: moving the pointer 20 toward smaller y lowers _target.y
			// by 20, and the result is then clamped to the range -_btnsH to 172.
			_target.y -= _isMustSwipe ? _beforeY - touchY2 : 0f;

			if( _target.y < -_btnsH )
			{
				_target.y = -_btnsH;
			}else if( _target.y > TARGET_Y)
			{
				_target.y = TARGET_Y;
			}

			_movePower = _target.y - _beforeTargetY;

			_paperEdge.setMove( _movePower );
			_scrollBar.setScroll( SHOW_AREA_H, _allBtnH, TARGET_Y, _target.y );

			_beforeY = touchY2;

			_beforeTargetY = _target.y;

			_checkBtnPushing();

			_checkShowcaseVisible();
		}


		/// <summary>
		/// Index of the first row in view. For example, with _target.y = -100 and _pointPlusY = 0,
		/// floor((100 + 170) / 77) = 3; negative results are clamped to 0.
		/// </summary>
		private int _getTopIndex()
		{
			int index = MathEx.Floor (((-_target.y - _pointPlusY) + 170) / UNIT_SIZE);
			return (index >= 0)? index: 0;
		}


		/// <summary>
		/// First recycles the units that left the band, then fills each of the eight slots from the
		/// top row that has no unit, as long as data and spare units remain.
		/// </summary>
		private void _checkShowcaseVisible()
		{
			_checkVisibleUnitList();

			if( _restUnitList.Length == 0 )
				return;

			int topIndex = _getTopIndex();
			ListEx<bool> _topCheck = _getCheckList( topIndex );
			for( int a = 0; a < 8; a++ ){
				int index = a + topIndex;
				if(! _topCheck[a] )
				{
					if( _unionDataArr.Length > index ){
						_setRestUnit(index);
					}

					
				}
				
			}
		}

		private ListEx<bool> _getCheckList( int topIndex )
		{
			ListEx<bool> checkList = new ListEx<bool>();

			for( int a = 0; a < VISIBLE_NUM; a++ )
			{
				checkList.Add(false);
			}

			for( int a = _visibleUnitList.Length-1; a >= 0; a-- ){
				ScrollUnitUnionJoin unit = _visibleUnitList[a];
				int index = unit.getIndex() - topIndex;
				
				if( index >= 0 && index < VISIBLE_NUM )
				{
					checkList[index] = true;
				}
				
				if( a == 0 )
					break;
			}

			return checkList;
		}

		private void _checkVisibleUnitList()
		{
			// Walks backwards so that RemoveAt does not shift entries still to be checked.
			for( int a = _visibleUnitList.Length-1; a >= 0; a-- ){
				ScrollUnitUnionJoin unit = _visibleUnitList[a];
				float y = unit.getY() + _target.y;
				if( _isUnitOutY( y ) )
				{
					unit.setVisible(false);
					unit.detachTarget();
					_visibleUnitList.RemoveAt(a);
					_restUnitList.Add(unit);
				}
				
				if( a == 0 )
					break;
			}
		}

		private bool _isUnitOutY( float y )
		{
			return (y > VISIBLE_MAX || VISIBLE_MIN > y);
		}


		private void _setRestUnit( int index )
		{
			if( _restUnitList.Length == 0 ){
				return;
			}

			// Reuses the oldest spare unit by re-initialising it with the row's data and index and
			// moving it to that row's height.
			ScrollUnitUnionJoin unit = _restUnitList[0];
			unit.setVisible(true);
			unit.setY( _getHeight(index) );

			unit.init( _unionDataArr[index], index );
			_restUnitList.RemoveAt(0);
			_visibleUnitList.Add( unit );
		}


		private void _checkBtnPushing()
		{
			if( _nowUnionUnit == null ){
				return;
			}
			if( _isPressBtn )
			{
				SizeData size = _nowUnionUnit.getBtnSize();

				// Converts the bounds back to touch coordinates, the reverse of the offsets in
				// _checkBtnPush. The press is dropped once the latest sample leaves these bounds.
				float noteMinX = size.getMinX() + _target.x + _pointPlusX;
				float noteMaxX = size.getMaxX() + _target.x + _pointPlusX;
				float noteMinY = size.getMinY() + _target.y + _pointPlusY;
				float noteMaxY = size.getMaxY() + _target.y + _pointPlusY;

				if( _pX1 < noteMinX || _pX1 > noteMaxX || _pY1 < noteMinY || _pY1 > noteMaxY )
				{
					_isPressBtn = false;
					_nowUnionUnit = null;
					
				}
			}
		}


		private void _endSwipe()
		{
			float touchX2 = this.touchX;
			float touchY2 = this.touchY;

			// A release during the tap phase with little movement hit-tests again, so a quick tap
			// still finds its unit.
			if( _t0 != 0 ){
				Vector2 movePoint = new Vector2( touchX2 - _firstX, touchY2 - _firstY );
				float moveDistance = movePoint.magnitude;
				if( moveDistance < ScreenParameters.DragStartThreshold )
				{
					_checkBtnPush();
					_checkBtnPushing();
				}
				_t0 = 0;
			}

			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_btnBase.ClearEH( LwfButtonEvent.RELEASE );
			_btnBase.ClearEH( LwfButtonEvent.ROLL_OUT );

			float moveHeight = _firstY - touchY2;
			bool dontShort = false;
			// A tap counts only if the pointer ended within 1 unit of its starting y and
			// _checkBtnPushing has not cancelled the press.
			if( _isPressBtn && moveHeight < 1f && moveHeight > -1f )
			{
				_onPressBtn();
			}

			if( !dontShort )
			{
				// The release speed is the last sample step. If it is below 1 in size, or there is
				// nothing to scroll, the list simply re-arms. Otherwise inertia runs each frame,
				// and a new press interrupts it.
				_movePower = _isMustSwipe ? _pY1 - _pY0 : 0; //移動量

				if( _movePower < 1f && _movePower > -1f || (_btnsH <= 0f || !_isMustSwipe))
				{
					_setSwipe();
					
				}else
				{
					_btnBase.AddEH(LwfButtonEvent.PRESS, () =>
					{
						mc.ClearEH( LwfEvent.ENTER_FRAME );
						_setSwipe( true );
						
					});
					
					mc.AddEH( LwfEvent.ENTER_FRAME, _lastMoveSwipe );
				}
			}
		}


		private void _lastMoveSwipe()
		{
			// Speed decays by a fifth each frame, so a release speed of 10 falls below 1 after 11
			// frames; reaching either bound also stops the motion.
			_movePower = _movePower * 0.8f;

			float beforeY = _target.y;

			_target.y += _movePower;

			if( _movePower < 1f && _movePower > -1f)
			{
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe();
			}

			if( _target.y < -_btnsH )
			{
				_target.y = -_btnsH;
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe();
			}else if( _target.y > TARGET_Y )
			{
				_target.y = TARGET_Y;
				mc.ClearEH( LwfEvent.ENTER_FRAME );
				_setSwipe();
			}

			_paperEdge.setMove( _target.y - beforeY );
			_scrollBar.setScroll( SHOW_AREA_H, _allBtnH, TARGET_Y, _target.y );
			_beforeTargetY = _target.y;
			
			_checkShowcaseVisible();
		}

		private void _onPressBtn()
		{
			DispatchEventE( UnionJoinEvent.PUSH_UNION_UNIT,_nowUnionUnit.getId() );
		}

		public override void finalize()
		{
			mc.ClearEH( LwfEvent.ENTER_FRAME );
			_btnBase.ClearEH( LwfButtonEvent.PRESS );
			_btnBase.ClearEH( LwfButtonEvent.RELEASE );
			_btnBase.ClearEH( LwfButtonEvent.ROLL_OUT );
			_scrollMaskSet = null;
			_removeVisibleUnitList();
			_target = null;
			_paperEdge.finalize();
			_paperEdge = null;
			_scrollBar.finalize();
			_scrollBar = null;
			_btnBase = null;
			base.finalize();
		}
	}
}
