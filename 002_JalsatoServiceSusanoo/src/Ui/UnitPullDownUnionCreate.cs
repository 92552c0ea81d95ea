using UnityEngine;

using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// One row of the pull-down list, showing either text or a number, with a check mark when
	/// chosen.
	/// </summary>
	public class UnitPullDownUnionCreate : ViewBase {

		private Movie _btnMc;
		private Button _btn;
		private Movie _check;
		private bool _isCheck;
		
		private Movie _line;
		private Movie _patternUp;
		private Movie _patternDown;

		private NumDigit8Wave _nowNum;
		private bool _isNum;
		private bool _lessThan;

		private int _id;
		private string _content;

		public UnitPullDownUnionCreate( LWF.Movie mc ) : base (mc)
		{
			_btnMc = this.mc.SearchMovieInstance( "btnMc", true );
			_btn = ButtonSearcher.search( _btnMc, "btn" );
			 _check = this.mc.SearchMovieInstance( "check", true );
			 _line = this.mc.SearchMovieInstance( "line", true );
			_patternDown = this.mc.SearchMovieInstance( "patternDown", true );
			_patternUp = this.mc.SearchMovieInstance( "patternUp", true );
		}

		public void init( int id,string content, bool isCheck, bool isFirst, bool isLast, bool isNum, bool lessThan ) {

			_id = id;
			_content = content;
			_isCheck = isCheck;
			_check.Visible = isCheck;
			_isNum = isNum;
			_lessThan = lessThan;

			if( isNum ) {
				//ナンバーの処理
				_nowNum = new NumDigit8Wave (mc.SearchMovieInstance ("nowNum", true));
				// For numeric rows, `content` must parse as an int; otherwise `int.Parse` throws
				// `FormatException`.
				_nowNum.setNumAndWave (int.Parse(content), lessThan, false);
			}
			else {
				// Only one text field holds the content, so the checked and unchecked styles never
				// show together.
				if (isCheck) {
					setTxt ("txt", string.Empty);
					setTxt ("txtCheck", content);
				} else {
					setTxt ("txt", content);
					setTxt ("txtCheck", string.Empty);
				}
			}


			// First rows hide `patternDown`, last rows hide `patternUp` and the line, and middle
			// rows hide both patterns. A single row counts as first only.
			if( isFirst ) {
				_patternDown.Visible = false;
			}
			else if( isLast ) {
				_patternUp.Visible = false;
				_line.Visible = false;
			}
			else {
				_patternDown.Visible = false;
				_patternUp.Visible = false;
			}

		}

		public void setIsCheck( bool boo ) {
			_isCheck = boo;
			if( _isCheck ) {
				setTxt( "txt", string.Empty );
				setTxt( "txtCheck", _content );
			}
			else {
				setTxt( "txt", _content );
				setTxt( "txtCheck", string.Empty );
			}

			_check.Visible = _isCheck;
		}
		
		public bool getIsCheck() {
			return _isCheck;
		}
		
		/// <summary>
		/// The bounds start at the row's position and span the button's size times `_btnMc`'s
		/// scale.
		/// </summary>
		public SizeData getSize() {
			float minX = mc.x;
			float maxX = mc.x + _btn.width * _btnMc.scaleX;
			float minY = mc.y;
			float maxY = mc.y + _btn.height * _btnMc.scaleY;
			SizeData sizeData = new SizeData( minX, maxX, minY, maxY );
			return sizeData;
		}

		public int getId() {
			return _id;
		}
		
		public string getContent() {
			return _content;
		}
		
		public override void finalize () {
			_btn = null;
			_btnMc = null;
			_check = null;
			_line = null;
			_patternDown = null;
			_patternUp = null;
			// `_nowNum` exists only for numeric rows.
			if( _isNum ) {
				_nowNum.finalize();
				_nowNum = null;
			}
			base.finalize ();
		}

		public bool isNumber() {
			return _isNum;
		}

		public bool isLessThan() {
			return _lessThan;
		}

	}
}
