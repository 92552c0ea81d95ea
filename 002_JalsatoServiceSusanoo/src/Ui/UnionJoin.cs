/*
 * Builds the union search screen: four pull-downs named join, style, talk and trophy, a text-input
 * button, a search button and the scrolling result list. init fills each pull-down from its array
 * in Data and fills the list from Data.union. After that, the search button dispatches PUSH_SEARCH
 * with the current search id and the four selected ids. A detail view set through
 * setUnionJoinDetailObj has its join and visit events re-dispatched as this screen's own events.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	public class UnionJoin : ViewBase
	{
		private SubButton _btnSearch;
		private LWF.Button _btnTxtInput;
		private PullDownUnionJoin _joinPullDown;
		private PullDownUnionJoin _stylePullDown;
		private PullDownUnionJoin _talkPullDown;
		private PullDownUnionJoin _trophyPullDown;

		private Data _data;
		public ScrollListUnionJoin _scroll	{get;	private set;}

		private string _searchId;

		private bool _isTablet;

		private float _width;
		private float _height;

		/// <summary>
		/// One union row as shown in the result list; its values are fixed at construction.
		/// </summary>
		public class Union
		{

			public readonly ulong	id;
			public readonly string	flagName;
			public readonly string	unionName;
			public readonly string	condition;
			public readonly int		memberNow;
			public readonly int		memberMax;
			public readonly int		trophyNum;

			public Union( ulong id, string flagName, string unionName, string condition, int memberNow, int memberMax, int trophyNum )
			{
				this.id = id;
				this.flagName = flagName;
				this.unionName = unionName;
				this.condition = condition;
				this.memberNow = memberNow;
				this.memberMax = memberMax;
				this.trophyNum = trophyNum;
			}
		}


		/// <summary>
		/// Option arrays for the four pull-downs plus the union rows. The pull-downs keep these
		/// arrays and write their isCheck flags into them.
		/// </summary>
		public class Data
		{

			public UnionCreate.Info[]	join;
			public UnionCreate.Info[]	style;
			public UnionCreate.Info[]	talk;
			public UnionCreate.Info[]	trophy;
			public Union[]				union;

			public Data( UnionCreate.Info[] join, UnionCreate.Info[] style, UnionCreate.Info[] talk, UnionCreate.Info[] trophy, Union[] union )
			{
				this.join = join;
				this.style = style;
				this.talk = talk;
				this.trophy = trophy;
				this.union = union;
			}
		}

		public UnionJoin( LWF.Movie mc, float width, float height, bool isTablet ) : base( mc )
		{	
			_btnSearch = new SubButton( this.mc.SearchMovieInstance( "btnSearch", true ) );
			_btnTxtInput = ButtonSearcher.search( this.mc, "btnTxtInput" );

			// Each name selects the movie instances "btnPullDown_<name>" and
			// "targetPullDown_<name>" inside this screen's movie.
			_joinPullDown = new PullDownUnionJoin( mc, width, height, isTablet, "join", 300f );
			_stylePullDown = new PullDownUnionJoin( mc, width, height, isTablet, "style", 300f );
			_talkPullDown = new PullDownUnionJoin( mc, width, height, isTablet, "talk", 300f );
			_trophyPullDown = new PullDownUnionJoin( mc, width, height, isTablet, "trophy", 300f );
			_scroll = new ScrollListUnionJoin( mc, width, height, isTablet );

			_isTablet = isTablet;
			_width = width;
			_height = height;
		}

		public void init( Data data )
		{
			_data = data;

			// The search event sends _searchId, which is set only here and by setSearchId, not the
			// text read back by getSearchId.
			_searchId = string.Empty;

			_btnSearch.AddEH( SubButton.PRESS, delegate() {
				this.DispatchEventE( UnionJoinEvent.PUSH_SEARCH, _searchId, _joinPullDown.getSelectedId(), _stylePullDown.getSelectedId(), _talkPullDown.getSelectedId(), _trophyPullDown.getSelectedId() );
			} );
			_btnSearch.init();
			_btnTxtInput.AddEH( LwfButtonEvent.PRESS, delegate() {
				this.DispatchE( UnionJoinEvent.PUSH_TXT_INPUT );
			} );
			_joinPullDown.init( "参加条件", data.join );
			_stylePullDown.init( "スタイル", data.style );
			_talkPullDown.init( "会話頻度", data.talk );
			_trophyPullDown.init( "トロフィー", data.trophy );

			this.setSearchId( _searchId );
			_scroll.init( data.union );
		}

		/// <summary>
		/// Replaces only the union list; pull-down selections and the search id stay as they are.
		/// </summary>
		public void refreshUnionJoinData( Data data )
		{
			_data = data;

			_scroll.init( data.union );
		}

		private UnionJoinDetail unionJoinDetailObj;
		public UnionJoinDetail getUnionJoinDetailObj ()
		{
			return this.unionJoinDetailObj;
		}
		public void setUnionJoinDetailObj (ref UnionJoinDetail unionJoinDetailObj)
		{
			this.unionJoinDetailObj = unionJoinDetailObj;
			this.unionJoinDetailObj.AddEH (UnionJoinDetailEvent.PUSH_JOIN, delegate() {
				this.DispatchE (UnionJoinEvent.PUSH_JOIN);
			});
			this.unionJoinDetailObj.AddEH (UnionJoinDetailEvent.PUSH_PLAYER_VISIT_NEW, delegate() {
				this.DispatchE (UnionJoinEvent.PUSH_PLAYER_VISIT);
			});
		}

		public void callUnionJoinEvent_PUSH_JOIN ()
		{
			this.DispatchE (UnionJoinEvent.PUSH_JOIN);
		}

		/// <summary>
		/// Reads the live text field, which may differ from the _searchId that PUSH_SEARCH sends.
		/// </summary>
		public string getSearchId()
		{
			return mc.GetText("txtInput");
		}

		public void setSearchId( string id )
		{
			mc.SetText("txtInput", id);
			_searchId = id;
		}

		public void setNotFoundTxt( string txt )
		{
			mc.SetText( "txtNotFound", txt );
		}

		/// <summary>
		/// Releases the buttons and the four pull-downs; each pull-down also removes its option
		/// list if one is open.
		/// </summary>
		public override void finalize()
		{
			_btnSearch.finalize();
			_btnSearch = null;
			_btnTxtInput = null;

			_joinPullDown.finalize();
			_joinPullDown = null;
			_stylePullDown.finalize();
			_stylePullDown = null;
			_talkPullDown.finalize();
			_talkPullDown = null;
			_trophyPullDown.finalize();
			_trophyPullDown = null;

			base.finalize();
		}
	}
}
