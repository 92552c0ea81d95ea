/*
 * Rows for the level-up detail list. UnitDetailOtherLordLevelUp shows one line of text with a
 * number placed right after it, showing the percent display, the plain display or neither.
 * UnitDetailSkillLordLevelUp shows a skill name and stacks such rows beneath it. It attaches one
 * child movie per detail and keeps them in a list, so finalize can detach each one by the same
 * "detail" plus index name.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
//	===========================================================
//	Class	: UnitDetailOtherLordLevelUp
//	Date	: 2013/06/04
//	Summary	: その他の変化表示ユニット
//	===========================================================
	internal class UnitDetailOtherLordLevelUp : ViewBase
	{
		private NumDigit3Percent _numPlusPercent;
		private NumDigit3Percent _numPlus;
		
		private int TXT_X = 27;
		private int TXT_W = 18;
		private int HEIGHT = 24;
		
		public UnitDetailOtherLordLevelUp (LWF.Movie mc) : base(mc)
		{
			this._numPlusPercent = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlusPercent", true));
			this._numPlus = new NumDigit3Percent(this.mc.SearchMovieInstance("numPlus", true));
		}
		
		/// <summary>
		/// A txtX of 0 means the default left margin TXT_X; the skill unit passes its own margin
		/// instead.
		/// </summary>
		public void init(string detailStr, float plusNum, bool isPercent, float txtX=0)
		{
			this.setTxt("txt", detailStr);
			this._numPlus.setNum(plusNum);
			this._numPlusPercent.setNum(plusNum);
			
			// The number starts after the text at 18 units per character: four characters give 27
			// + 72 = 99 with the default margin, or 39 + 72 = 111 with the skill margin.
			float tx = (txtX == 0) ? (TXT_X + (TXT_W * detailStr.Length)) : (txtX + (TXT_W * detailStr.Length));
			this._numPlus.setX(tx);
			this._numPlusPercent.setX(tx);
			
			// A zero change hides both numbers; otherwise only the display matching isPercent
			// stays visible.
			if(plusNum != 0){
				if(isPercent){
					this._numPlus.setVisible(false);
				}else{
					this._numPlusPercent.setVisible(false);
				}
			}else{
				this._numPlus.setVisible(false);
				this._numPlusPercent.setVisible(false);
			}
		}
		
		public int getHeight()
		{
			return HEIGHT;
		}
		
		public override void finalize()
		{
			this._numPlus.finalize();
			this._numPlus = null;
			this._numPlusPercent.finalize();
			this._numPlusPercent = null;
			
			
			base.finalize();						
		}
	}
	
//	===========================================================
//	Class	: UnitDetailSkillLordLevelUp
//	Date	: 2013/06/04
//	Summary	: スキルの変化表示ユニット
//	===========================================================
	internal class UnitDetailSkillLordLevelUp : ViewBase
	{
		private int _height;
		private ListEx<UnitDetailOtherLordLevelUp> _detailArr;
		private int TXT_X = 39;
		private int TXT_W = 18;
		private int HEIGHT = 47;
		private string LINKAGE_DETAIL = "_lordLevelUp__skillDetail_unitDetailSkill";
		
		public UnitDetailSkillLordLevelUp (LWF.Movie mc) : base(mc)
		{
		}
		
		public void init(string skillName, string detailStr, float plusNum, bool isPercent)
		{
			this.setTxt("txtName", skillName);
			// init must run before addDetail, because it creates the list that names and positions
			// the detail rows.
			this._detailArr = new ListEx<UnitDetailOtherLordLevelUp>();
			this.addDetail(detailStr, plusNum, isPercent);
		}
		
		public void addDetail(string detailStr, float plusNum, bool isPercent)
		{
			UnitDetailSkillLordLevelUp self = this;
			
			// The child name uses the count before this row is added, which matches the index
			// finalize detaches by.
			this.mc.AttachMovie(LINKAGE_DETAIL, "detail"+ this._detailArr.Length, -1, false, null, 
			                    (LWF.Movie a)=>{
				UnitDetailOtherLordLevelUp unit = new UnitDetailOtherLordLevelUp(a);
				unit.init(detailStr, plusNum, isPercent, self.TXT_X);
				self._height = unit.getHeight();
				
				self._detailArr.Add(unit);
				// Rows sit below the skill name according to the count after adding, so the first
				// is at 24 and the second at 48.
				unit.setY(unit.getHeight() * self._detailArr.Length);
			},
			                    null, null, null, null, null);
		}
		
		public int getHeight()
		{
			return HEIGHT;
		}
		
		public int getPlusHeight()
		{
			return this._height;
		}
		
		public override void finalize ()
		{
			int num = this._detailArr.Length;
			for (int i = 0; i < num; i++) {
				UnitDetailOtherLordLevelUp unit = this._detailArr[i];
				unit.finalize();
				mc.DetachMovie("detail"+ i);
				unit = null;
			}
			
			this._detailArr = null;
			
			base.finalize ();
		}
	}
}
