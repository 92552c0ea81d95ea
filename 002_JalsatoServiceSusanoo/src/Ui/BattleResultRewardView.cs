/*
 * Shows the reward panel: materia, orb and treasure counts plus a signed crown count. init fills
 * the single-player layout, optionally without the crown row, and ends on the "single" frame.
 * initMulti fills the multi layout without the crown digits and sign and ends on the "multi"
 * frame. finalize releases the four digit counters and stops the sign clip.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using UnityEngine;
	using LWF;

	//戦功報酬等級と王冠と宝
	internal class BattleResultRewardView: ViewBase
	{
		private Movie iconTreasure;
		private Movie iconCrown;
		
		private NumDigit8 _numCrown;
		private NumDigit8 _numTreasure;
		private Movie _plusMinus;
		private Movie _x;
		
		private NumDigit8 _numOrb;
		private NumDigit8 _numMateria;
		
		public BattleResultRewardView(Movie mc): base(mc)
		{
			this._numCrown = new NumDigit8((Movie)this.mc.SearchMovieInstance("numCrown", true));
			this._numTreasure = new NumDigit8((Movie)this.mc.SearchMovieInstance("numTreasure", true));
			this._plusMinus =(Movie)this.mc.SearchMovieInstance("plusMinus", true);
			
			this._numOrb = new NumDigit8( (Movie)this.mc.SearchMovieInstance("numOrb", true) );
			this._numMateria = new NumDigit8((Movie)this.mc.SearchMovieInstance("numMateria", true) );
			
			this._plusMinus = (Movie)this.mc.SearchMovieInstance("plusMinus", true);
			
			this._x =(Movie)this.mc.SearchMovieInstance("x", true);
			
			this.iconTreasure = (Movie)this.mc.SearchMovieInstance("iconTreasure", true);
			
			this.iconCrown = (Movie)this.mc.SearchMovieInstance("iconCrown", true);
		}
		
		/// <summary>
		/// NumDigit8 gets only the magnitude of nCrown, and the sign is shown by the plusMinus
		/// frame, so -3 shows "minus" and 3.
		/// </summary>
		public void init(int nMateria, int nOrb, int nCrown, int nTreasure, bool showCrown) {
			
			this._numMateria.setNum(nMateria);
			this._numOrb.setNum(nOrb);
			
			int k;
			if (nCrown < 0) {
				this._plusMinus.GotoAndStop("minus");
				k = -nCrown;
			}else {
				this._plusMinus.GotoAndStop("plus");
				k = nCrown;
			}
			
			this._numCrown.setNum(k);
			this._numTreasure.setNum(nTreasure);
			
			this.iconCrown.SetVisible(showCrown);
			this._plusMinus.SetVisible(showCrown);
			this._numCrown.setVisible(showCrown);
			
			// With the crown row hidden, the treasure icon, the x sign and the treasure digits
			// move up to the crown row's y so no gap is left; their x stays.
			if (!showCrown) {
				//置換
				this.iconTreasure.MoveTo(this.iconTreasure.x, this.iconCrown.y);
				
				this._x.MoveTo(this._x.x, this._plusMinus.y);
				this._numTreasure.setY(this._numCrown.getY());
			}
			
			mc.GotoAndStop("single");
		}
		
		/// <summary>
		/// Hides the sign and zeroes and hides the crown digits; treasure is shown unsigned.
		/// </summary>
		public void initMulti(int nMateria, int nOrb, int nTreasure) {
			
			this._numMateria.setNum(nMateria);
			this._numOrb.setNum(nOrb);
			
			this._plusMinus.Stop();
			this._plusMinus.Visible = false;
			
			this._numCrown.setNum(0);
			this._numCrown.setVisible(false);
			
			this._numTreasure.setNum(nTreasure);
			
			mc.GotoAndStop("multi");
		}
		
		public override void finalize()
		{
			this._numCrown.finalize();
			this._numCrown = null;
			
			this._numTreasure.finalize();
			this._numTreasure = null;
			
			this._numMateria.finalize();
			this._numMateria = null;
			
			this._numOrb.finalize();
			this._numOrb = null;
			
			this._plusMinus.Stop();
			this._plusMinus = null;
			
			base.finalize();
		}
	}
}
