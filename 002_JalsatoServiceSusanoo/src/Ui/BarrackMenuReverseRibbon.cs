/*
 * Wraps a crystal-priced button: initialize wires an optional press callback and sets the price.
 * setNumPrice disables the button at a price of 0 and re-enables it for any other price, toggling
 * only when the state changes.
 */
namespace Jalsato.Service.Susanoo.Ui {
	internal class BarrackMenuReverseRibbon : ViewBase {
		private ButtonPrice _btn;

		public BarrackMenuReverseRibbon(LWF.Movie mc) : base(mc) {
			this._btn = new ButtonPrice(this.mc.SearchMovieInstance("btnMake", true));
		}

		/// <summary>
		/// A null onBtnClick leaves the press handler doing nothing.
		/// </summary>
		public void initialize(int numCrystal, System.Action onBtnClick = null, bool isEnoughCrystal = true) {
			this._btn.init();
			this._btn.AddEH(
				SubButton.PRESS,
				delegate() {
					if (onBtnClick != null) {
						onBtnClick();
					}
				});

			this.setNumPrice(numCrystal, isEnoughCrystal);
		}

		public void setNumPrice(int value, bool isEnoughCrystal = true) {
			if (this._btn.isEnabled() && value == 0) {
				this._btn.disable();
			} else if (!this._btn.isEnabled() && value != 0) {
				this._btn.enable();
			}

			this._btn.setPrice("crystal", value, isEnoughCrystal);
		}

		public override void finalize() {
			this._btn.ClearEH(SubButton.PRESS);
			this._btn.finalize();
			this._btn = null;
		}
	}
}
