/*
 * One row of the invasion result list, showing the attacker name, trophies and time since the
 * battle, recounted each frame from ServerTime.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	class UnitAlertBattleResult : ViewBase
	{
		private RestTimeView _restTimeView;
		private NumDigit8 _numTrophy;
		
		private long battleTime;

		public UnitAlertBattleResult(LWF.Movie mc) : base(mc)
		{
			_restTimeView = new RestTimeView(this.mc.SearchMovieInstance("restTimeView"), false);
			_numTrophy = new NumDigit8(this.mc.SearchMovieInstance("numTrophy"));
		}

		public void init(string playerName, int trophyNum, long battleTime)
		{
			setTxt("txtName", playerName);
			_numTrophy.setNum(trophyNum);
			this.battleTime = battleTime;
			
			// Elapsed time is Now minus battleTime, truncated to int: Now 1000 and battleTime 940
			// shows 60.
			this._restTimeView.timeCount((int)(ServerTime.Instance.Now-this.battleTime), true);
			mc.AddEH(LwfEvent.ENTER_FRAME, () => { Update(); });
		}
		
		public void Update()
		{
			this._restTimeView.timeCount((int)(ServerTime.Instance.Now-this.battleTime), true);
		}

		/// <summary>
		/// The given value lasts only until the next frame, when Update redraws from battleTime.
		/// </summary>
		public void setBattleTime(int battleTime)
		{
			this._restTimeView.timeCount(battleTime, true);
		}

		override public void finalize()
		{
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_numTrophy.finalize();
			_numTrophy = null;
			_restTimeView.finalize();
			_restTimeView = null;
			
			base.finalize();
		}
	}
}
