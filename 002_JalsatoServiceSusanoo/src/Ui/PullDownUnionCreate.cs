/*
 * Pairs a header button with a scroll list that is built only while it is open. When the button
 * dispatches its OPEN event, this class dispatches its own OPEN on the shared movie, attaches the
 * list movie into the target, and then wires the list's PRESS and ON_HIDE events. A press copies
 * the chosen unit into the button and closes everything. On hide, the choice is written back as
 * isCheck flags into the data array the caller passed in, and the list is detached. init must run
 * before the button can open the list.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	public class PullDownUnionCreate
	{
		public string OPEN = "OPEN_PullDownUnionCreate";

		private LWF.Movie				_mc;

		private BtnPullDownUnionCreate	_btnPullDown;
		private LWF.Movie				_targetPullDown;

		private ScrollPullDownUnionCreate _pullDown;
		private UnionCreate.Info[]		_pullDownDataArr;

		private string					LINKAGE_PULLDOWN;
		private string					_name;
		private float					_showAreaHeight;

		private float					_XX;
		private float					_YY;

		private bool					_isTablet;
		private float					_width;
		private float					_height;

		private float WIDTH		= 850;
		private float HEIGHT	= 575;

		public PullDownUnionCreate( LWF.Movie mc, float width, float height, bool isTablet, string name, float showAreaHeight )
		{
			_mc					= mc;
			_isTablet			= isTablet;
			_width				= width;
			_height				= height;
			_name				= name;
			_showAreaHeight		= showAreaHeight;
			// The OPEN name is specific to each instance; for example, the name "join" gives
			// "OPEN_PullDownUnionCreatejoin", so the owner can tell the four pull-downs apart.
			OPEN				+= name;
			LINKAGE_PULLDOWN	= "_unionCreate__pulldown_pullDown_"+name;

			_btnPullDown		= new BtnPullDownUnionCreate( mc.SearchMovieInstance("btnPullDown_" +name) );
			_targetPullDown		= mc.SearchMovieInstance("targetPullDown_" +name);
		}

/*------------------------------------------------------------------------------

	Init

------------------------------------------------------------------------------*/
		public void init( string btnText, UnionCreate.Info[] pullDownDataArr )
		{
			PullDownUnionCreate self = this;
			// The list is centred on the screen and shifted by the target's position; for example,
			// a width of 1136 with a target x of 40 gives 608.
			_XX	= _width/2 + _targetPullDown.x;
			_YY	= _height/2 + _targetPullDown.y;

			_pullDownDataArr	= pullDownDataArr;

			_btnPullDown.AddEH( BtnPullDownUnionCreate.OPEN , (()=>
			{
				self._openPullDown();
			}));

			_btnPullDown.AddEH( BtnPullDownUnionCreate.CLOSE , (()=>
			{
				if(self._pullDown != null){self._pullDown.close();	}
			}));

			_btnPullDown.init( btnText );

			// Only the first checked entry is shown; if none is checked, the button keeps btnText
			// and returns id 0.
			for(int i=0; i<pullDownDataArr.Length; ++i)
			{
				if(pullDownDataArr[i].isCheck)
				{
					_btnPullDown.setData(pullDownDataArr[i]);
					break;
				}
			}
		}

		/// <summary>
		/// Marks the entry at index as checked without clearing the others, and it throws if index
		/// is outside the array.
		/// </summary>
		public void setStatus(int index){
			_btnPullDown.setData(_pullDownDataArr[index]);
			_pullDownDataArr[index].isCheck = true;
		}

		private void _openPullDown()
		{
			_mc.DispatchE( OPEN , null , null );

			PullDownUnionCreate self = this;

			// The list object only exists once this attach callback runs, so _pullDown is null
			// until then, and each close path checks for null.
			_targetPullDown.AttachMovie( LINKAGE_PULLDOWN , "pullDown" , -1 , false , null , (( mc )=>
			{
				self._pullDown = new ScrollPullDownUnionCreate
				(mc, self._width, self._height, self._isTablet,
				 self._name, self._showAreaHeight);

				self._pullDown.AddEH( ScrollPullDownUnionCreate.PRESS , (()=>
				{
					self._onPressPullDown();
				}));

				self._pullDown.AddEH( ScrollPullDownUnionCreate.ON_HIDE , (()=>
				{
					self._removePullDown();
				}));

				self._pullDown.init( self._pullDownDataArr, self._XX, self._YY );
			}), null , null , null , null);
		}

		private void _onPressPullDown()
		{
			UnitPullDownUnionCreate unit = _pullDown.getSelectedUnit();
			_btnPullDown.setUnit(unit);
			_btnPullDown.close();
			if(_pullDown != null){_pullDown.close();	}
		}

		public void closePullDown()
		{
			if(_pullDown != null){_pullDown.close();	}
		}

		/// <summary>
		/// The write-back sets isCheck to true on every entry whose id matches the selected unit
		/// and to false on all the rest; if no unit is selected, the flags stay as they were.
		/// </summary>
		private void _removePullDown()
		{
			if(_pullDown != null)
			{
				UnitPullDownUnionCreate unit = _pullDown.getSelectedUnit();
				if( unit != null ){
					for(int i = 0; i < _pullDownDataArr.Length; i++)
					{
						if(_pullDownDataArr[i].id == unit.getId()){_pullDownDataArr[i].isCheck = true;	}
						else{_pullDownDataArr[i].isCheck = false;	}
					}
				}

				_pullDown.ClearEH(ScrollPullDownUnionCreate.PRESS);
				_pullDown.ClearEH(ScrollPullDownUnionCreate.ON_HIDE);
				_pullDown.finalize();
				// finalize sets _targetPullDown to null before calling this method, so the detach
				// is skipped in that case.
				if(_targetPullDown != null){_targetPullDown.DetachMovie("pullDown");}
				_pullDown = null;
			}
		}

		public int getSelectedId()
		{
			return _btnPullDown.getSelectedId();
		}

/*------------------------------------------------------------------------------

	Finalize

------------------------------------------------------------------------------*/

		public void finalize()
		{
			// The button is finalized first; the list, if any, is then finalized without being
			// detached, because the target has already been released.
			_btnPullDown.finalize(); _btnPullDown = null;

			_targetPullDown = null;

			_removePullDown();
		}
	}
}
