/*
 * Shows one cell of the used-unit grid: a level count, a use count and an icon, with the clip's
 * frame chosen by the cell type.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using UnityEngine;
	using LWF;
	
	//戦績に出る部隊
	internal class UnitSoldierScrollBattleResultMulti: ViewBase
	{
		private NumDigit3 _numLv;

		private NumDigit3 _numUse;

		private Movie _iconTarget;


		
		public UnitSoldierScrollBattleResultMulti(Movie mc): base(mc)
		{
			this._numLv = new NumDigit3((Movie)this.mc.SearchMovieInstance("numLv", true) );
			
			this._numUse = new NumDigit3((Movie) this.mc.SearchMovieInstance("numUse", true));


			this._iconTarget = (Movie) this.mc.SearchMovieInstance("iconTarget", true);

		}
		/// <summary>
		/// For "lord" the use count is hidden, and for "soldier" both counts show. Any other type
		/// is treated as a union flag: it uses the flag_s icon set, hides both counts and offsets
		/// the icon to (29, 26) instead of the origin.
		/// </summary>
		public void init(string type, string name, int lvNum, int useNum) {
			this._numLv.setNum(lvNum);
			this._numUse.setNum(useNum);
			
			this.mc.GotoAndStop(type);
			
			if (type == "lord")
			{
					this._attachLWF(this._iconTarget, "icon."+name, "icon");
					this._numUse.setVisible(false);
					
					this._iconTarget.x = 0;
					this._iconTarget.y = 0;
			}else if (type == "soldier")
			{
					this._attachLWF(this._iconTarget, "icon."+name, "icon");
					this._iconTarget.x = 0;
					this._iconTarget.y = 0;

			}else {
					this._attachLWF(this._iconTarget, "flag_s."+name, "icon");
					this._numLv.setVisible(false);
					this._numUse.setVisible(false);
					
					this._iconTarget.x = 29;
					this._iconTarget.y = 26;
			}
			
		}
		
		public override void finalize()
		{
			this._numLv.finalize();
			this._numLv = null;
			
			this._iconTarget.DetachLWFObject("icon");
			this._iconTarget = null;
			
			this._numUse.finalize();
			this._numUse = null;
			
			base.finalize();
		}
	}
}
