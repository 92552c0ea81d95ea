/*
 * Draws one row of the scrolling pull-down list: a number through NumDigit8Wave or a text label, a
 * check mark, and edge decorations chosen by the row's place in the list. setIsCheck moves the
 * text between the plain and checked text fields and toggles the mark. getSize supplies the
 * rectangle the list hit-tests against.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using global::LWF;
	using global::UnityEngine;

	class UnitPullDownUnionJoin: ViewBase 
	{
		//MovieClip
		private Movie _btnMc;
		private Button _btn;
		private Movie _check;
		private bool _isCheck;
		private Movie _line;
		private Movie _patternUp;
		private Movie _patternDown;
		private NumDigit8Wave _nowNum;

		//コメントの選択時に利用　コメント毎に異なる要素を保存しておく
		private bool _isNum;
		private bool _lessThan;
		private int _id;
		private string _content;




		public UnitPullDownUnionJoin(Movie mc) : base(mc)
		{
			this._btnMc = this.mc.SearchMovieInstance ("btnMc", true);
			this._btn = ButtonSearcher.search(this._btnMc, "btn");
			this._check = this.mc.SearchMovieInstance ("check", true);
			this._line = this.mc.SearchMovieInstance ("line", true);
			this._patternDown = this.mc.SearchMovieInstance ("patternDown", true);
			this._patternUp = this.mc.SearchMovieInstance ("patternUp", true);

		} //ctor

		public void init(
            int id,
            string content,
			bool isCheck,
			bool isFirst,
			bool isLast,
            bool isNum,
            bool lessThan
		) {
            _id = id;
            _content = content;
			_isCheck = isCheck;
			_check.Visible = isCheck;

            _isNum = isNum;
            _lessThan = lessThan;
            if( isNum ){
                this._nowNum = new NumDigit8Wave(mc.SearchMovieInstance("nowNum", true));
				// Numeric rows need content to be integer text, since int.Parse throws a
				// FormatException otherwise.
				this._nowNum.setNumAndWave(int.Parse(content), lessThan, true);
			}
			else if(isCheck){
				setTxt("txt", string.Empty);
				setTxt("txtCheck", content);
			}else{
				setTxt("txt", content);
				setTxt("txtCheck", string.Empty);
			}

			// The first row hides patternDown, the last hides patternUp and line, and middle rows
			// hide both patterns. A single-row list takes only the first branch.
			if(isFirst) {
				_patternDown.Visible = false;

			}
			else if(isLast) {
				_patternUp.Visible = false;
				_line.Visible = false;
			}
			else {
				_patternDown.Visible = false;
				_patternUp.Visible = false;
			}
		} //init

		//========================================

		public void setIsCheck(bool boo) {
			_isCheck = boo;
			if(_isCheck){
				setTxt("txt", string.Empty);
				setTxt("txtCheck", _content);
			}else{
				setTxt("txt", _content);
				setTxt("txtCheck", string.Empty);
			}
			_check.Visible = _isCheck;
		}

		public bool getIsCheck() {return _isCheck;}



		/*画面のスワイプ処理上げ下げするときに判定を取る*/
		public SizeData getSize() {
			// The rectangle starts at the row's own x and y, not btnMc's offset, and spans the
			// button size scaled by btnMc.
			float a = mc.x;
			float b = ( mc.x + this._btn.width * this._btnMc.scaleX);
			float c = mc.y;
			float d = ( mc.y + this._btn.height * this._btnMc.scaleY);

			SizeData dd = new SizeData(a,b,c,d);
			return dd;
		}
		public int getId() {return _id;}
        public string getContent() {return _content;}


		//====================

		public override void finalize() {
			_btn = null;
			_btnMc = null;
			_check = null;
			_line = null;
			_patternDown = null;
			_patternUp = null;
			// _nowNum is created only for numeric rows, so only those rows finalize it.
			if(_isNum){
				_nowNum.finalize();
				_nowNum = null;
			}
			base.finalize();
		} //finalize

		public bool isNumber() {
			return _isNum;
		}

		public bool isLessThan() {
			return _lessThan;
		}
	} //class
}//namespace
