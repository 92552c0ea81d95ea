/*
 * Shows the battle bonus panel: a league icon with materia and orb counts, plus a second union row
 * that appears only when a union league icon name is given. The constructor looks up every child
 * clip once. init or initMulti then fills the clips. finalize releases the icon and the first
 * row's digit counters before the base view.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using System;
	using UnityEngine;
	using LWF;

	//戦功報酬みかづきと素材
	internal class BattleResultBonusView: ViewBase
	{
		private Movie _iconTarget;
		private NumDigit8 _numOrb;
		private NumDigit8 _numMateria;
		private Movie _iconUnionTarget;
		private NumDigit8 _numOrbUnion;
		private NumDigit8 _numMateriaUnion;
		private Movie _unionBonusBg;
		
		public BattleResultBonusView(Movie mc): base(mc)
		{
			_iconTarget = (Movie)this.mc.SearchMovieInstance("iconTarget", true);
			_numMateria = new NumDigit8( (Movie)this.mc.SearchMovieInstance("numMateria", true) );
			_numOrb = new NumDigit8( (Movie)this.mc.SearchMovieInstance("numOrb", true) );

			_iconUnionTarget = (Movie)this.mc.SearchMovieInstance("iconUnionTarget", true);
			_numMateriaUnion = new NumDigit8( (Movie)this.mc.SearchMovieInstance("numMateriaUnion", true) );
			_numOrbUnion = new NumDigit8( (Movie)this.mc.SearchMovieInstance("numOrbUnion", true) );
			
			_unionBonusBg = (Movie)this.mc.SearchMovieInstance("unionBonusBg", true);
		}
		
		/// <summary>
		/// A null or empty leagueIconName leaves the icon slot empty but still sets both counts. A
		/// null or empty unionLeagueIconName hides the union background and zeroes and hides the
		/// union digits, ignoring unionMateriaNum and unionOrbNum.
		/// </summary>
		public void init(string leagueIconName, int materiaNum, int orbNum, string unionLeagueIconName, int unionMateriaNum, int unionOrbNum) {
			
			if (leagueIconName != null && leagueIconName != String.Empty)
				this._attachLWF(this._iconTarget, "iconLeague_m."+leagueIconName, "icon");
			
			this._numMateria.setNum(materiaNum);
			this._numOrb.setNum(orbNum);
			
			if (unionLeagueIconName != null && unionLeagueIconName != String.Empty) {
				this._attachLWF(this._iconUnionTarget, "iconUnionLeague_m."+unionLeagueIconName, "iconUnion");
				this._numMateriaUnion.setNum(unionMateriaNum);
				this._numOrbUnion.setNum(unionOrbNum);
			}else {
				this._unionBonusBg.Visible = false;
				
				this._numMateriaUnion.setNum(0);
				this._numMateriaUnion.setVisible(false);
				this._numOrbUnion.setNum(0);
				this._numOrbUnion.setVisible(false);
			}
		}
		
		/// <summary>
		/// Zeroes every count, hides the union row and then hides the whole view, so nothing of
		/// this panel shows in the multi-player layout.
		/// </summary>
		public void initMulti() {
			
			this._numMateria.setNum(0);
			this._numOrb.setNum(0);
			
			
			this._unionBonusBg.Visible = false;
				
			this._numMateriaUnion.setNum(0);
			this._numMateriaUnion.setVisible(false);
			this._numOrbUnion.setNum(0);
			this._numOrbUnion.setVisible(false);
			
			this.setVisible(false);
		}
		
		public override void finalize()
		{
			this._iconTarget.DetachLWFObject("icon");
			
			this._numMateria.finalize();
			this._numMateria = null;
			
			this._numOrb.finalize();
			this._numOrb = null;
			
			base.finalize();
		}
	}
}
