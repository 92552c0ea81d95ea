/*
 * Shows one candidate rune in the lottery row: its small icon, its odds as a percentage and an
 * info button. Settled runes get a "settled" overlay instead of a working button, and the prize
 * rune gets the same overlay later through PrizeRuneSettled.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	internal class RuneUnitTreasureLottery : ViewBase
	{
		public static string PRESS_INFO = "PRESS_INFO_RuneUnitTreasureLottery";
		private  SubButton _btnInfo;
		private  NumDigit3Percent _numPercent;
		private  string LINKAGE_SETTLED;
		private  LWF.Movie _iconTarget;
		private TreasureRuneData _treasureRuneData;

		public RuneUnitTreasureLottery(LWF.Movie mc) : base(mc)
		{
			LINKAGE_SETTLED = "_treasureLottery__runeCandidate__runeUnit_settledRune";
			_btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoRuneTreasureLottery"));
			_numPercent = new NumDigit3Percent(this.mc.SearchMovieInstance("numPercent"));
			_iconTarget = this.mc.SearchMovieInstance("iconTarget");
			// The button and the percent display stay hidden until init has filled them in.
			_btnInfo.setVisible(false);
			_numPercent.setVisible(false);
		}

		/// <summary>
		/// Only unsettled runes get a press handler. Settled ones have their button disabled and
		/// the overlay attached as "settled", which finalize detaches.
		/// </summary>
		public void init(TreasureRuneData rune)
		{
			_treasureRuneData = rune;
			_attachLWF(_iconTarget, "rune_s."+_treasureRuneData.GetRuneData().getName(), "rune");
			_numPercent.setNum(_treasureRuneData.numOdds);
			if (!_treasureRuneData.isSettled)
			{
				RuneUnitTreasureLottery self = this;
				_btnInfo.AddEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS, delegate
				{
					self._pressInfo();
				});
				_btnInfo.init();
			}
			else
			{
				_btnInfo.disable();
                mc.AttachMovie(LINKAGE_SETTLED, "settled", -1, false, null, null, null, null, null, null);
			}
			_btnInfo.setVisible(true);
			_numPercent.setVisible(true);
		}

		/// <summary>
		/// Does nothing unless this unit's data is marked as the prize.
		/// </summary>
		public void PrizeRuneSettled()
		{
			if (_treasureRuneData.isPrize)
			{
				_btnInfo.disable();
                mc.AttachMovie(LINKAGE_SETTLED, "settled", -1, false, null, null, null, null, null, null);
			}
		}

		/// <summary>
		/// The button is enabled right after the event is dispatched.
		/// </summary>
		private void _pressInfo()
		{
			DispatchE(PRESS_INFO);
			_btnInfo.enable();
		}

		public TreasureRuneData getTreasureRuneData()
		{
			return _treasureRuneData;
		}

		public override void finalize()
		{
			if (_iconTarget["rune"] != null) { _iconTarget.DetachLWFObject("rune"); }
			_iconTarget = null;
			_btnInfo.ClearEH(Jalsato.Service.Susanoo.Ui.SubButton.PRESS);
			_btnInfo.finalize();
			_btnInfo = null;
			_numPercent.finalize();
			_numPercent = null;
			_treasureRuneData = null;
			if (mc["settled"] != null) { mc.DetachMovie("settled"); }
			base.finalize();
		}
	}
}
