using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Outcome of a battle or a replay: the overall figures, and per offense player (by player
	/// id) the destruction share, the lords and soldiers used and whether union units joined.
	/// </summary>
	public class BattleResult
	{
		public int inflictedDamage;
		public int remainingMateria;
		public int remainingOrbs;
		public int numTreasureBoxes;
		public int trophiesToGainOnWin;
		public int trophiesToGainOnLose;
		public Dictionary<ulong, int> destructionRate = new Dictionary<ulong, int>();
		public Dictionary<ulong, ListEx<SoldierData>> usedLords = new Dictionary<ulong, ListEx<SoldierData>>();
		public Dictionary<ulong, ListEx<SoldierData>> usedSoldiers = new Dictionary<ulong, ListEx<SoldierData>>();
		public Dictionary<ulong, bool> unionUnitsCommitted = new Dictionary<ulong, bool>();
	}
}
