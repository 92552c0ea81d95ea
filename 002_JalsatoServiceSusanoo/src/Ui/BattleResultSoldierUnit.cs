/*
 * Draws one cell of the battle result strip: an attached icon plus level and use-count numbers.
 * init jumps the movie to the frame named by type and lays the cell out. A lord shows its icon and
 * level, a soldier shows its icon, level and count, and any other type is treated as a union flag
 * with both numbers hidden. finalize releases both number views and detaches the icon before the
 * base cleanup.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class BattleResultSoldierUnit   : ViewBase
	{
		NumDigit3 _numLv;
		NumDigit3 _numUse;
		LWF.Movie _iconTarget;

		public BattleResultSoldierUnit(LWF.Movie mc) : base(mc)
		{
			_numLv = new NumDigit3(this.mc.SearchMovieInstance("numLv"));
			_numUse = new NumDigit3(this.mc.SearchMovieInstance("numUse"));
			this._iconTarget = this.mc.SearchMovieInstance("iconTarget");
		}

		/// <summary>
		/// アイコンとLvの表示
		/// </summary>
		/// <param name="type"></param>
		/// <param name="name"></param>
		/// <param name="lvNum"></param>
		/// <param name="useNum"></param>
		public void init(string type, string name, int lvNum, int useNum)
		{
			_numLv.setNum(lvNum);
			_numUse.setNum(useNum);

			mc.GotoAndStop(type);

			if(type == "lord")
			{
				this._attachLWF(this._iconTarget, "icon." + (name), "icon");
				this._numUse.setVisible(false);

				this._iconTarget.x = 0;
				this._iconTarget.y = 0;
			}
			else if(type == "soldier")
			{
				this._attachLWF(this._iconTarget, "icon." + (name), "icon");
				this._iconTarget.x = 0;
				this._iconTarget.y = 0;
			}
			else
			{
				//ユニオンの場合
				this._attachLWF(this._iconTarget, "flag_s." + name, "icon");
				this._numLv.setVisible(false);
				this._numUse.setVisible(false);

				// Flag art is offset to (29, 26) inside the cell, while unit icons sit at the
				// origin.
				this._iconTarget.x = 29;
				this._iconTarget.y = 26;
			}
		}
		
		public override void finalize()
		{


			_numLv.finalize();
			_numLv = null;

			_iconTarget.DetachLWFObject("icon");
			_iconTarget = null;

			_numUse.finalize();
			_numUse = null;
			
			base.finalize();
		}
	}
}
