/*
 * Drives a buy-button clip that holds two price readouts, one drawn for an affordable price and
 * one for a price the player cannot cover. Both readouts carry the same currency icon and number,
 * and the affordability flag decides which one is shown. init fills both readouts and resets the
 * clip to its "def" frame. ChangePriceColor later flips the visible readout only when the flag
 * actually changes. Press, release, enable and the two disable calls just move the clip to named
 * frames.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class BtnBuyShowcase : ViewBase
	{
		NumPrice _price;
		NumPrice _priceNotEnough;
		
		LWF.Movie _btnMc;
		LWF.Button _btn;
		
		/// <summary>
		/// Last affordability flag applied, compared in ChangePriceColor so an unchanged flag skips
		/// the visibility toggles.
		/// </summary>
		bool _isEnough;
		
		public BtnBuyShowcase(LWF.Movie mc):base(mc)
		{
			this._price = new NumPrice(this.mc.SearchMovieInstance("numPrice", true));
			this._priceNotEnough = new NumPrice(this.mc.SearchMovieInstance("numPriceNotEnough", true));			
			this._btnMc = this.mc.SearchMovieInstance("btnMc", true);
			this._btn = ButtonSearcher.search(this._btnMc, "btn");
		}
		
		public void init(int numPrice, string type, bool isEnough)
		{
			this._price.setIcon(type);
			this._price.setNum(numPrice);
			
			this._priceNotEnough.setIcon(type);
			this._priceNotEnough.setNum(numPrice);
			
			this.SetPriceColor(isEnough);
			
			this.mc.GotoAndStop("def");
		}
		
		private void SetPriceColor(bool isEnough)
		{
			this._isEnough = isEnough;
			if (this._isEnough) {
				this._price.setVisible(true);
				this._priceNotEnough.setVisible(false);
			} else {
				this._price.setVisible(false);
				this._priceNotEnough.setVisible(true);
			}
		}
		
		public void ChangePriceColor(bool isEnough) 
		{
			if (this._isEnough != isEnough) {
				this.SetPriceColor(isEnough);
			}
		}
		
		/// <summary>
		/// Size in the parent clip's space: raw button width times btnMc's horizontal scale, e.g.
		/// 100 × 0.5 gives 50.
		/// </summary>
		public float getBtnWidth()
		{
			return this._btn.width * this._btnMc.scaleX;
		}
		
		public float getBtnHeight()
		{
			return this._btn.height * this._btnMc.scaleY;
		}

		public void onPress()
		{
			this.mc.GotoAndPlay("press");
		}

	
		public void onRelease()
		{
			this.mc.GotoAndPlay("release");
		}
		
		public void enable()
		{
			this.mc.GotoAndStop("def");
		}
		
		public void disable()
		{
			this.mc.GotoAndStop("disable");
		}
		
		/// <summary>
		/// A separate frame from disable, used by BtnShowcase when an item has reached its maximum
		/// and must stay unpressable.
		/// </summary>
		public void disableMax()
		{
			this.mc.GotoAndStop("disableMax");
		}
		
		/// <summary>
		/// Readouts are finalized before being dropped, and the base class is finalized last.
		/// </summary>
		public override void finalize()
		{
			this._price.finalize();
			this._price = null;
			this._priceNotEnough.finalize();
			this._priceNotEnough = null;
			this._btn = null;
			this._btnMc = null;
			base.finalize();
		}
	}
}
