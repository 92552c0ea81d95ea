/*
 * Drives the treasure box animation. init plays the "show" label for the box type, and the ON_SHOW
 * timeline event stops it on "def" and arms a one-shot press handler. A press plays a sound,
 * dispatches ON_TAP and plays "open". The ON_OPEN event then dispatches OPEN_BOX. Frame labels use
 * boxType + 1; for example, type 0 uses "show1", "def1" and "open1".
 */
using LWF;
using TweenLWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class TreasureBoxLottery : ViewBase
	{
		public static string ON_TAP = "ON_TAP_TREASUREBOX";
		public static string OPEN_BOX = "OPEN_BOX";
		private Button _btn;
		public string _boxType;
		private string ON_SHOW = "ON_SHOW_TREASUREBOX";
		private string ON_OPEN = "ON_OPEN_TREASUREBOX";

		public TreasureBoxLottery(Movie mc) : base(mc)
		{
			_btn = ButtonSearcher.search(this.mc, "btn");
		}

		public void init(int boxType)
		{
			TreasureBoxLottery self = this;
			_boxType = (boxType + 1).ToString();
			lwfSetEventHandler(ON_SHOW, delegate(Movie m, Button b)
			{
				self._onShow();
			});
			mc.GotoAndPlay("show"+_boxType);
		}

		/// <summary>
		/// The ON_SHOW handler is cleared so the show event can't re-arm the button.
		/// </summary>
		private void _onShow()
		{
			lwfClearEventHandler(ON_SHOW);
			TreasureBoxLottery self = this;
			mc.GotoAndStop("def"+_boxType);
			_btn.AddEH(LwfButtonEvent.PRESS, delegate
			{
				self._onOpen();
			});
		}

		/// <summary>
		/// The press handler is cleared at once, so a second tap during the opening animation does
		/// nothing.
		/// </summary>
		private void _onOpen()
		{
			SusanooSoundEngine.GetInstance().Play(16236002u);
			_btn.ClearEH(LwfButtonEvent.PRESS);
			DispatchE(ON_TAP);
			TreasureBoxLottery self = this;
			lwfSetEventHandler(ON_OPEN, delegate(Movie m, Button b)
			{
				self._onOpenComplete();
			});
			mc.GotoAndPlay("open"+_boxType);
		}

		private void _onOpenComplete()
		{
			lwfClearEventHandler(ON_OPEN);
			DispatchE(OPEN_BOX);
		}

		/// <summary>
		/// Skips the show animation and goes straight to the idle "def" frame with the press
		/// handler armed again.
		/// </summary>
		public void retryLottery(int boxType)
		{
			_boxType = (boxType + 1).ToString();
			_onShow();
		}

		public override void finalize()
		{
			mc.Stop();
			lwfClearEventHandler(ON_SHOW);
			lwfClearEventHandler(ON_OPEN);
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_btn = null;
			base.finalize();
		}
	}
}
