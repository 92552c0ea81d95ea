/*
 * Shows one entry of a scrolling list. init copies the entry's id, flag, name, condition, member
 * counts and trophy count into fields and pushes each to its LWF element: a flag LWF in
 * targetFlag, two text fields and three digit counters. getBtnSize gives the button rectangle in
 * the parent's coordinates for hit tests, and finalize detaches the flag and releases the
 * counters.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using global::System;
	using global::LWF;

	/*
	＜スクロール＞　showcaseとは違うもの
	unitは1つのボタンでひとつの指示子をもつ
	*/
	public class ScrollUnitUnionJoin: ViewBase 
	{
		//MovieClip
		private Movie _btnMc;
		private Button _btn;
		private Movie _targetFlag;
		private NumDigit8 _numTrophy;
		private NumDigit3 _maxNum;
		private NumDigit3 _nowNum;
		private ListEx<int> _xArr;
		private ulong _id;
		private int _index;
		private string _flagName;
		private string _unionName;
		private string _condition;
		private int _memberNow;
		private int _memberMax;
		private int _trophyNum;


		public ScrollUnitUnionJoin(Movie mc): base(mc)
		{
			this._xArr = new ListEx<int>(){0, 16, 32, 47};
			this._btnMc = this.mc.SearchMovieInstance ("btnMc", true);
			this._btn = ButtonSearcher.search(this._btnMc, "btn");
			this._numTrophy = new NumDigit8(this.mc.SearchMovieInstance ("numTrophy", true));
			this._targetFlag = this.mc.SearchMovieInstance ("targetFlag", true);
			this._nowNum = new NumDigit3(this.mc.SearchMovieInstance ("numNow", true));
			this._maxNum = new NumDigit3(this.mc.SearchMovieInstance ("numMax", true));
		}
		public void init(
			UnionJoin.Union unionData,
			int index
		){
			setId(unionData.id);
			setFlagName(unionData.flagName);
			setUnionName(unionData.unionName);
			setCondition(unionData.condition);
			setMember(unionData.memberNow, unionData.memberMax);
			setTrophyNum(unionData.trophyNum);
			setIndex(index);
		}
		public void setId(ulong id){_id = id;}
		public ulong getId(){return _id;}
		public void setIndex(int index){_index = index;}
		public int getIndex(){return _index;}
		public void setFlagName(string flagName){
			_flagName = flagName;
			// The flag LWF is attached under "flag_m." plus the flag name. detachTarget and
			// finalize detach by the same name built from _flagName, so _flagName must still hold
			// the name used here.
			_attachLWF(this._targetFlag, "flag_m."+flagName, "flag_m."+flagName, null, false);
		}
		public string getFlagName(){return _flagName;}

		public void setUnionName(string unionName){
			_unionName = unionName;
			this.mc.SetText ("txtUnionName", unionName);
		}
		public string getUnionName(){return _unionName;}

		public void setCondition(string condition){
			_condition = condition;
			this.mc.SetText ("txtCondition", condition);
		}
		public string getCondition(){return _condition;}

		public void setMemberNow(int memberNow){_memberNow = memberNow;}
		public int getMemberNow(int memberNow){return memberNow;}
		public void setMemberMax(int memberMax){_memberMax = memberMax;}
		public int getMemberMax(int memberMax){return memberMax;}

		/// <summary>
		/// Stores both counts and makes both 3-digit counters visible with their values.
		/// </summary>
		public void setMember(int memberNow, int memberMax){
			setMemberNow(memberNow);
			setMemberMax(memberMax);
			_nowNum.setNum(memberNow);
			_nowNum.setVisible(true);
			_maxNum.setNum(memberMax);
			_maxNum.setVisible(true);
		}
		public void setTrophyNum(int trophyNum){
			_trophyNum = trophyNum;
			_numTrophy.setNum(trophyNum);
		}
		public int getTrophyNum(){return _trophyNum;}


		/*
		スワイプする、しないの判定を行う時に利用。
		判定をどうするか次第では_mcごとスワイプ
		*/
		public SizeData getBtnSize(){
			// Example: mc at x 100, btnMc at x 20 and a button 200 wide at scaleX 0.5 give minX
			// 120 and maxX 220. y is worked out the same way.
			float minX = mc.x + this._btnMc.x;
			float maxX = (mc.x + this._btnMc.x +( _btn.width * this._btnMc.scaleX));
			float minY = (mc.y + this._btnMc.y);
			float maxY = (mc.y + this._btnMc.y + ( _btn.height * this._btnMc.scaleY));

			return new SizeData(minX,maxX,minY,maxY);
		}

		public void detachTarget(){
			this._targetFlag.DetachLWFObject("flag_m."+_flagName);
		}

		/// <summary>
		/// Detaches the flag first, while _flagName and _targetFlag still hold their values.
		/// </summary>
		public override void finalize(){
			_targetFlag.DetachLWFObject("flag_m."+_flagName);

			_btnMc = null;
			_btn = null;
			_numTrophy.finalize();
			_numTrophy = null;
			_targetFlag = null;
			_nowNum.finalize();
			_nowNum = null;
			_maxNum.finalize();
			_maxNum = null;

			base.finalize();
		} //finalize
	} //class
}//namespace
