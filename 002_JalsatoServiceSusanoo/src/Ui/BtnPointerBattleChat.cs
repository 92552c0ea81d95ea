/*
 * Two-state toggle button for pointer mode, driven by a single LWF PRESS handler that is replaced
 * on every press. In the off state a press runs _on, which plays "press", dispatches ON and rearms
 * the handler to _off. _off plays "release", dispatches OFF and rearms the handler to _on.
 * ChangeOn and ChangeOff set the same visuals and handler without dispatching, so init and outside
 * callers can set the state without raising an event.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class BtnPointerBattleChat : ViewBase
	{
		public BtnPointerBattleChat(Movie mc) : base(mc)
		{
			_btn         = ButtonSearcher.search (this.mc, "btn");
		}
		private LWF.Button                     _btn;
		//イベント--------------------------------------//
		public static string ON              = "ON_BtnPointerBattleChat";
		public static string OFF             = "OFF_BtnPointerBattleChat";

		public void init(bool isBattlePointerMode)
		{
			if (isBattlePointerMode) {
				ChangeOn ();
			} else {
				ChangeOff ();
			}
		}

		private void _on()
		{
			_btn.ClearEH (LwfButtonEvent.PRESS);
			DispatchE (ON);
			mc.GotoAndPlay("press");
			_btn.AddEH (LwfButtonEvent.PRESS, () => {
				this._off();
			});
		}

		public void ChangeOn()
		{
			_btn.ClearEH (LwfButtonEvent.PRESS);
			mc.GotoAndPlay("press");
			_btn.AddEH (LwfButtonEvent.PRESS, () => {
				this._off();
			});
		}

		private void _off()
		{
			_btn.ClearEH (LwfButtonEvent.PRESS);
			DispatchE (OFF);
			mc.GotoAndPlay("release");
			_btn.AddEH (LwfButtonEvent.PRESS, () => {
				this._on();
			});
		}

		public void ChangeOff()
		{
			_btn.ClearEH (LwfButtonEvent.PRESS);
			mc.GotoAndPlay("release");
			_btn.AddEH (LwfButtonEvent.PRESS, () => {
				// While the tutorial is busy, a press in the state set by ChangeOff is swallowed
				// and nothing changes.
				if (TutorialEngine.Instance.IsBusy) {
					return;
				}
				this._on();
			});
		}

        public override void finalize ()
        {
            _btn.ClearEH (LwfButtonEvent.PRESS);
            _btn              = null;

            base.finalize ();
        }
	}
}
