/*
 * Wires one pull-down out of a BtnPullDownUnionJoin found as "btnPullDown_<name>" and a scrolling
 * option list that is attached under "targetPullDown_<name>" only when needed. The button's OPEN
 * event attaches and fills the list. Picking an item copies it into the button and closes the
 * button, and the button's CLOSE event asks the list to close. When the list dispatches ON_HIDE,
 * the choice is recorded in the shared data array and the list is removed. getSelectedId reads the
 * selected id back from the button.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class PullDownUnionJoin
	{
		private LWF.Movie					_mc;

		private BtnPullDownUnionJoin		_btnPullDown;
		private LWF.Movie					_targetPullDown;
		private ScrollPullDownUnionJoin		_pullDown;
		private UnionCreate.Info[]			_pullDownDataArr;

		private string						LINKAGE_PULLDOWN = "_unionJoin__pullDown_pullDown_join";


		private float						_XX;
		private float _YY;
		private string _name;
		private float _showAreaHeight;
		private bool _isTablet;
		private float _width;
		private float _height;

		private float WIDTH = 850;
		private float HEIGHT = 575;

		public PullDownUnionJoin( LWF.Movie mc, float width, float height, bool isTablet, string name, float showAreaHeight )
		{	
			_mc = mc;
			_isTablet = isTablet;
			_width = width;
			_height = height;
			_name = name;
			_showAreaHeight = showAreaHeight;

			_btnPullDown = new BtnPullDownUnionJoin( mc.SearchMovieInstance( "btnPullDown_" + name, true ) );
			_targetPullDown = mc.SearchMovieInstance( "targetPullDown_" + name, true );
		}

		public void init( string btnText, UnionCreate.Info[] pullDownDataArr )
		{
			// Positions the list at half the screen size plus the target's position; for example,
			// width 1136 and target x 40 give _XX = 608.
			_XX = _width/2f + _targetPullDown.x;
			_YY = _height/2f + _targetPullDown.y;

			_pullDownDataArr	= pullDownDataArr;

			_btnPullDown.ClearEH( BtnPullDownUnionJoin.OPEN );
			_btnPullDown.AddEH( BtnPullDownUnionJoin.OPEN, delegate()
			{
				_openPullDown();
			});

			_btnPullDown.ClearEH( BtnPullDownUnionJoin.CLOSE );
			_btnPullDown.AddEH( BtnPullDownUnionJoin.CLOSE, delegate()
			{
				_closePullDown();
			});

			_btnPullDown.init( btnText );

			// The first option flagged isCheck becomes the button's initial content. If none is
			// flagged, the button keeps its text and id 0.
			for( int i = 0; i < pullDownDataArr.Length; i++ )
				if( pullDownDataArr[i].isCheck )
				{
					_btnPullDown.setData( pullDownDataArr[i] );
					break;
				}
		}

		private void _openPullDown()
		{
			_targetPullDown.AttachMovie(
				LINKAGE_PULLDOWN, "pullDown"
				, -1
				, false
				, null, delegate(LWF.Movie mc)
				{
					_pullDown = new ScrollPullDownUnionJoin( mc, _width, _height, _isTablet, _name, _showAreaHeight);
					_pullDown.AddEH( ScrollPullDownUnionJoin.PRESS, delegate() {
						_onPressPullDown();
					});
					_pullDown.AddEH( ScrollPullDownUnionJoin.ON_HIDE, delegate() {
						_removePullDown();
					});
					_pullDown.init( _pullDownDataArr, _XX, _YY );
				}, null, null, null, null
			);
		}


		private void _onPressPullDown()
		{
			UnitPullDownUnionJoin selectedUnit = _pullDown.getSelectedUnit();
			_btnPullDown.setUnit( selectedUnit );
			_btnPullDown.close();
		}


		private void _closePullDown()
		{
			if( _pullDown != null ){
				_pullDown.close();
			}
		}


		/// <summary>
		/// Writes the selection back into the caller's Info array, so the list built on the next
		/// open shows it as checked. Only entries whose id equals the selected unit's id get
		/// isCheck true, and with no selected unit the flags stay as they were.
		/// </summary>
		private void _removePullDown()
		{
			if( _pullDown != null )
			{
				UnitPullDownUnionJoin unit = _pullDown.getSelectedUnit();
				if(unit != null){
					for( int i = 0; i < _pullDownDataArr.Length; i++ )
					{
						if( _pullDownDataArr[i].id == unit.getId() )
						{
							_pullDownDataArr[i].isCheck = true;
						}else
						{
							_pullDownDataArr[i].isCheck = false;
						}
					}
				}
				_pullDown.ClearEH( ScrollPullDownUnionJoin.PRESS );
				_pullDown.ClearEH( ScrollPullDownUnionJoin.ON_HIDE );
				_pullDown.finalize();
				_targetPullDown.DetachMovie( "pullDown" );
				_pullDown = null;
			}
		}


		public int getSelectedId()
		{
			return	_btnPullDown.getSelectedId();
		}


		public void finalize()
		{
			_btnPullDown.finalize();
			_btnPullDown = null;

			_removePullDown();

			_targetPullDown = null;
		}
	}
}
