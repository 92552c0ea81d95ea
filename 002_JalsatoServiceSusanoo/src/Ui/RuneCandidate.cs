/*
 * Shows the candidate runes of a treasure lottery as a row of units, each with its win chance as a
 * percentage. init rescales the odds of the unsettled runes so they sum to 100 and attaches one
 * unit per rune. It positions the units across the row, and pressing a unit's info button
 * dispatches a per-index event. OpenTreasureBox then marks the prize unit as settled and returns
 * its rune data.
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneCandidate : ViewBase
	{
		/// <summary>
		/// The info event is built as PRESS_INFO_BASE plus the unit index, which produces
		/// PRESS_INFO0 to PRESS_INFO8.
		/// </summary>
		public static string PRESS_INFO_BASE = "PRESS_INFO_RuneCandidate";
		public static string PRESS_INFO0 = "PRESS_INFO_RuneCandidate0";
		public static string PRESS_INFO1 = "PRESS_INFO_RuneCandidate1";
		public static string PRESS_INFO2 = "PRESS_INFO_RuneCandidate2";
		public static string PRESS_INFO3 = "PRESS_INFO_RuneCandidate3";
		public static string PRESS_INFO4 = "PRESS_INFO_RuneCandidate4";
		public static string PRESS_INFO5 = "PRESS_INFO_RuneCandidate5";
		public static string PRESS_INFO6 = "PRESS_INFO_RuneCandidate6";
		public static string PRESS_INFO7 = "PRESS_INFO_RuneCandidate7";
		public static string PRESS_INFO8 = "PRESS_INFO_RuneCandidate8";
		private Movie _targetRune;
		private string LINKAGE_UNIT;
		private  ListEx<RuneUnitTreasureLottery> _unitArr;
		private  int UNIT_W;
		private  int DISTANCE;
		private  float START_W;
		private  float END_W;
		private  string _runeName;
		private ListEx<TreasureRuneData> _runeDataArr;

		public RuneCandidate(Movie mc) : base(mc)
		{
			LINKAGE_UNIT = "_treasureLottery__runeCandidate_runeUnit";
			UNIT_W = 73;
			DISTANCE = 31;
			START_W = 10f;
			END_W = 820f;
			_targetRune = mc.SearchMovieInstance("targetRune");
		}

		/// <summary>
		/// Units from any earlier call are removed first. The passed TreasureRuneData objects are
		/// changed in place: settled runes get 0 odds and the rest become percentages.
		/// </summary>
		public void init(ListEx<TreasureRuneData> runeDataArr)
		{
			_removeUnit();
			_runeDataArr = runeDataArr;
			_unitArr = new ListEx<RuneUnitTreasureLottery>();
			RuneCandidate self = this;
			int len = _runeDataArr.Length;
			setVisible(false);
			float sumOdds = 0f;
			for (int i = 0; i < len; i++)
			{
				if (!_runeDataArr[i].isSettled)
				{
					sumOdds += _runeDataArr[i].numOdds;
				}
			}
			// Example: unsettled odds 1 and 3 give a sum of 4 and a coe of 25, so the runes show
			// 25 and 75. If every rune is settled, coe is never applied, because all entries are
			// set to 0.
			float coe = 100f / sumOdds;
            for (int i = 0; i < len; i++)
			{
				TreasureRuneData runeData = _runeDataArr[i];
				if (runeData.isSettled)
				{
					runeData.numOdds = 0f;
				}
				else
				{
					runeData.numOdds *= coe;
				}
				// Each unit is attached as "unit"+i. _removeUnit and finalize detach it by the
				// same name.
				_targetRune.AttachMovie(LINKAGE_UNIT, "unit" + i, -1, false, null, delegate(Movie unitMc)
				{
					self._addRuneUnit(unitMc, CalculateCenteringPosition(i, len, START_W, END_W), runeData, i);
				});
			}
			setVisible(true);
		}

		/// <summary>
		/// Marks the first unit whose data has isPrize set and returns that rune. It returns null
		/// if no unit is the prize.
		/// </summary>
		public RuneData OpenTreasureBox()
		{
			RuneData result = null;
			foreach (RuneUnitTreasureLottery current in _unitArr)
			{
				if (current.getTreasureRuneData().isPrize)
				{
					current.PrizeRuneSettled();
					result = current.getTreasureRuneData().GetRuneData();
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Fewer than five units are spaced evenly, with gaps at both ends. Example: 3 units over
		/// 10..820 give a step of 202.5 and positions 212.5, 415 and 617.5. Five or more span the
		/// full range edge to edge; 6 units step by 162, from 10 to 820.
		/// </summary>
		private float CalculateCenteringPosition(int num, int maxNumber, float firstPos, float endPos)
		{
			float result = 0f;
			if (maxNumber < 5)
			{
				float distance = (endPos - firstPos) / ((float)maxNumber + 1);
				result = distance * ((float)num + 1) + firstPos;
			}
			else
			{
				float distance2 = (endPos - firstPos) / ((float)maxNumber - 1);
				result = distance2 * (float)num + firstPos;
			}
			return result;
		}

		private void _addRuneUnit(Movie mc, float pos, TreasureRuneData runeData, int index)
		{
			RuneCandidate self = this;
			RuneUnitTreasureLottery unit = new RuneUnitTreasureLottery(mc);
			unit.AddEH(RuneUnitTreasureLottery.PRESS_INFO, delegate
			{
				self._pressRuneInfo(unit.getTreasureRuneData().GetRuneData().getName(), index);
			});
			unit.init(runeData);
			unit.setX(pos);
			_unitArr.Add(unit);
		}

		/// <summary>
		/// The rune name is stored before dispatching, so a listener can read it through
		/// getRuneName while handling the event.
		/// </summary>
		private void _pressRuneInfo(string runeName, int index)
		{
			_runeName = runeName;
			DispatchE(PRESS_INFO_BASE + index.ToString());
		}

		public string getRuneName()
		{
			return _runeName;
		}

		/// <summary>
		/// The list is not cleared here; init replaces it with a new list right after.
		/// </summary>
		private void _removeUnit()
		{
			if (_unitArr == null)
			{
				return;
			}
			int unitArrLen = _unitArr.Length;
			for (int i = 0; i < unitArrLen; i = 1 + i)
			{
				RuneUnitTreasureLottery unit = _unitArr[i];
				unit.ClearEH(RuneUnitTreasureLottery.PRESS_INFO);
				unit.finalize();
				_targetRune.DetachMovie("unit" + i);
				unit = null;
			}
		}

		public override void finalize()
		{
			int unitArrLen = _unitArr.Length;
			for (int i = 0; i < unitArrLen; i = 1 + i)
			{
				RuneUnitTreasureLottery unit = _unitArr[i];
				unit.ClearEH(RuneUnitTreasureLottery.PRESS_INFO);
				unit.finalize();
				_targetRune.DetachMovie("unit" + i);
				unit = null;
			}
			_unitArr = null;
			_targetRune = null;
			_runeName = null;
			base.finalize();
		}
	}
}
