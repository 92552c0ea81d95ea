/*
 * Shows one row of the sort pull-down, holding a sort label, its RuneSortCondition and a checked
 * state. When the row is checked, the label goes to "txtCheck" and the check mark shows; otherwise
 * the label goes to "txt". The unused text field is always emptied. PullDownRuneList hit-tests
 * rows with getSize and reads the label and condition of the one tapped.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class UnitPullDownRuneList : ViewBase { 

		#region field
		private Movie _btnMc;
		private Button _btn;
		private Movie _check;
		private bool _isCheck;
		private Movie _line;
		private Movie _patternUp;
		private Movie _patternDown;

		private string _sortStr;
			private RuneSortCondition.Condition _sortCondition;
		#endregion

		#region constructor
		public UnitPullDownRuneList( Movie mc ) : base( mc ) 
			{

					// set variables.
					_btnMc = 	this.mc.SearchMovieInstance( "btnMc", true );
					_btn = 	ButtonSearcher.search( _btnMc, "btn" );
					_check = this.mc.SearchMovieInstance( "check", true );
					_line = this.mc.SearchMovieInstance( "line", true );
					_patternDown = this.mc.SearchMovieInstance( "patternDown", true );
					_patternUp = this.mc.SearchMovieInstance( "patternUp", true );

					// Default until init supplies the real condition.
					_sortCondition = RuneSortCondition.Condition.ID_D;
			}
		#endregion

		#region method
		public void init ( RuneSortCondition.Condition condition, string sortStr, bool isCheck, bool isFirst, bool isLast )
		{
				_sortCondition = condition;

				// set variables.
				_sortStr = sortStr;
				_isCheck = isCheck;
				_check.Visible = isCheck;
				if (isCheck) {
						setTxt ("txt", string.Empty);
						setTxt ("txtCheck", sortStr);
				} else {
						setTxt ("txt", sortStr);
						setTxt ("txtCheck", string.Empty);
				}

				// set pattern.
				if( isFirst ){
						_patternDown.Visible = false;
				}else
				if( isLast ){
						_patternUp.Visible = false;
						_line.Visible = false;
				}else{
						_patternDown.Visible = false;
						_patternUp.Visible = false;
				}
		}

		/// <summary>
		/// Updates both text fields and the check mark together, the same way init does.
		/// </summary>
		public void setIsCheck ( bool boo )
		{
			_isCheck = boo;

			if(_isCheck){
				setTxt( "txt", string.Empty );
				setTxt( "txtCheck", _sortStr );
			}else{
				setTxt( "txt", _sortStr );
				setTxt( "txtCheck", string.Empty );
			}

			_check.Visible = _isCheck;
		}

		public bool getIsCheck ()
		{
				return _isCheck;
		}

		/// <summary>
		/// Bounds start at the row's own position and span the button size scaled by its clip,
		/// without adding the clip's own offset. For example, mc.y 178, height 77 and scale 1 give
		/// 178 to 255.
		/// </summary>
		public SizeData getSize ()
		{
				var 	minX = mc.x;
				var 	maxX = mc.x + _btn.width * _btnMc.scaleX;
				var 	minY = mc.y;
				var 	maxY = mc.y + _btn.height * _btnMc.scaleY;
				var		sizeData = new SizeData( minX, maxX, minY, maxY );
				return sizeData;
		}

		public string getSortText ()
		{
			return _sortStr;
		}

		public RuneSortCondition.Condition getSortCondition ()
		{
				return _sortCondition;
		}
		#endregion


		#region finalize
		public override void finalize ()
		{
				_btn = null;
				_btnMc = null;
				_check = null;
				_line = null;
				_patternDown = null;
				_patternUp = null;
				base.finalize ();
		}
		#endregion
	}
}
