/*
 * Three small panels for the screen shown before a level-up, each wrapping an LWF movie and
 * looking up its number displays by instance name in the constructor. The experience panel jumps
 * its movie to a frame labeled with the lord name and shows the next level. The condition panel
 * shows the current and next level plus a required building name and level, and the upgrade panel
 * shows only the two levels. Each finalize releases its number displays before calling the base
 * finalize.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
//	===========================================================
//	Class	: ExpBeforeLordLevelUp
//	Date	: 2013/06/04
//	Summary	: 領主強化前の表示 経験値表示部分
//	===========================================================
	internal class ExpBeforeLordLevelUp : ViewBase
	{
		private NumDigit3 _lvNum;
		
		/// <summary>
		/// The "lvNum" child is looked up once here, so init only needs values.
		/// </summary>
		public ExpBeforeLordLevelUp (LWF.Movie mc) : base(mc)
		{
			this._lvNum = new NumDigit3(this.mc.SearchMovieInstance("lvNum", true));
		}
		
		public void init(string lordName, int nextLv)
		{
			// The lord name is used as a frame label, so it must match a label in the movie.
			this.mc.GotoAndStop(lordName);
			this._lvNum.setNum(nextLv);
		}
		
		public override void finalize()
		{
			this._lvNum.finalize();
			this._lvNum = null;
			
			base.finalize();						
		}
	}
	
//	===========================================================
//	Class	: NecessaryConditionLordLevelUp
//	Date	: 2013/06/04
//	Summary	: 制限表示
//	===========================================================
	internal class NecessaryConditionLordLevelUp : ViewBase
	{
		private NumDigit3 _numLVCondition;
		private NumDigit3 _numLVAfter;
		private NumDigit3 _numLVBefore;
		/// <summary>
		/// Base x position for the required-level number, shifted right by the name length in init.
		/// </summary>
		private int DEF_X = 539;
		
		private string TXT_condition = "conditionTxt";
		
		public NecessaryConditionLordLevelUp (LWF.Movie mc) : base(mc)
		{
			this._numLVCondition = new NumDigit3(this.mc.SearchMovieInstance("numLVCondition", true));
			this._numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter", true));
			this._numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore", true));
		}
		
		/// <summary>
		/// Sets the levels and the building name text first, then places the required level after
		/// that text.
		/// </summary>
		public void init(int nowLv, int nextLv, string buildName, int lvNum)
		{
			this._numLVBefore.setNum(nowLv);
			this._numLVAfter.setNum(nextLv);
			this.setTxt(TXT_condition, buildName);
			this._numLVCondition.setNum(lvNum);
			
			// The required level follows the building name at 24 units per character: a
			// five-character name gives 539 + 120 = 659.
			int name_Len = buildName.Length;
			this._numLVCondition.setX( DEF_X + (24 * name_Len));
		}
		
		public override void finalize()
		{
			this._numLVAfter.finalize();
			this._numLVAfter = null;
			this._numLVBefore.finalize();
			this._numLVBefore = null;
			this._numLVCondition.finalize();
			this._numLVCondition = null;
			
			base.finalize();						
		}
	}
	
//	===========================================================
//	Class	: UpgradeExpLordLevelUp
//	Date	: 2013/06/04
//	Summary	: 強化のLVを表示
//	===========================================================
	internal class UpgradeExpLordLevelUp : ViewBase
	{
		private NumDigit3 _numLVBefore;
		private NumDigit3 _numLVAfter;
		
		public UpgradeExpLordLevelUp (LWF.Movie mc) : base(mc)
		{
			this._numLVAfter = new NumDigit3(this.mc.SearchMovieInstance("numLVAfter", true));
			this._numLVBefore = new NumDigit3(this.mc.SearchMovieInstance("numLVBefore", true));
		}
		
		public void init(int nowLv, int nextLv)
		{
			this._numLVBefore.setNum(nowLv);
			this._numLVAfter.setNum(nextLv);
		}
		
		public override void finalize()
		{
			this._numLVAfter.finalize();
			this._numLVAfter = null;
			this._numLVBefore.finalize();
			this._numLVBefore = null;
			
			base.finalize();						
		}
	}
}
