/*
 * Draws the shop header: a title frame, a gem counter, orb and materia gauges, and a header
 * background with back and close buttons. The constructor places the three counters at fixed
 * offsets from the right edge. init loads the player's balances and subscribes to the header's
 * buttons. UpdateResource later refreshes only the counters whose values changed. The header's
 * back and close events are forwarded as this view's own, each handler removing itself first.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class ShowcaseTitleView : ViewBase
	{
		ShopCrystalNumView _gaugeGem;
		ShopGaugeView _gaugeOrb;
		ShopGaugeView _gaugeMateria;
		
		LWF.Movie _title;
		HeaderBg _headerBg;
		
		private int _materia;
		private int _orb;
		private int _crystal;
		
		public ShowcaseTitleView(LWF.Movie mc, float width, bool isTablet = false) : base(mc)
		{
			
			this._gaugeGem = new ShopCrystalNumView(this.mc.SearchMovieInstance("gageGem", true));
			this._gaugeOrb = new ShopGaugeView(this.mc.SearchMovieInstance("gageOrb", true));
			this._gaugeMateria = new ShopGaugeView(this.mc.SearchMovieInstance("gageMateria", true));
			
			this._title = this.mc.SearchMovieInstance("title", true);
			// Closing is switched off while a tutorial is running, and this is checked only once,
			// at construction.
			this._headerBg = new HeaderBg(this.mc.SearchMovieInstance("headerBg", true), width, isTablet);

			this._headerBg.DontClose = TutorialEngine.Instance.IsBusy;
			
			var gemX = 263f;
			var orbX = 457f;
			var materiaX = 651f;
					
			// Counters are anchored to the right edge, e.g. a width of 1136 puts the gem counter
			// at x 873.
			this._gaugeGem.setX(width - gemX);
			this._gaugeOrb.setX(width - orbX);
			this._gaugeMateria.setX(width - materiaX);
		}
		
		public void init(string type, ShopPlayerData shopPlayerData, bool isShowBack = true, bool isTitle = true)
		{
			if (isTitle == true) {
				// The title jumps to the frame labelled with the shop type, or the title is hidden
				// entirely.
				this._title.GotoAndStop(type);
			} else {
				this._title.Visible = false;
			}
			
			// Balances are cached so UpdateResource can tell which counters changed.
			this._materia = (int)shopPlayerData.materia;
			this._orb = (int)shopPlayerData.orb;
			this._crystal = (int)shopPlayerData.gem;
			
			_gaugeGem.init(this._crystal);
			// Orb and materia gauges also take the player's maximums from the user data.
			_gaugeOrb.init(this._orb, (int)AnimalMain.Instance.UserData.GetPlayerMaxOrb());
			_gaugeMateria.init(this._materia, (int)AnimalMain.Instance.UserData.GetPlayerMaxMateria());
			
			ShowcaseTitleView self = this;
			// Calling init again adds these handlers again; each handler clears its own event
			// before dispatching.
			this._headerBg.AddEH("BACK_SHOP", delegate {
				self._back();
			});
			this._headerBg.AddEH("CLOSE_SHOP", delegate {
				self._close();
			});
			this._headerBg.init(isShowBack);
		}
		
		private void _back()
		{
			this._headerBg.ClearEH("BACK_SHOP");
			this.DispatchE("BACK_SHOP");
		}
		
		private void _close()
		{
			this._headerBg.ClearEH("CLOSE_SHOP");
			this.DispatchE("CLOSE_SHOP");
		}
		
		public override void finalize()
		{
			this._title.Stop();
			this._title = null;
			
			this._gaugeGem.finalize();
			this._gaugeGem = null;
			
			this._gaugeOrb.finalize();
			this._gaugeOrb = null;
			
			this._gaugeMateria.finalize();
			this._gaugeMateria = null;
			
			// Header handlers are cleared before the header is finalized so no event reaches this
			// view afterwards.
			this._headerBg.ClearEH("BACK_SHOP");
			this._headerBg.ClearEH("CLOSE_SHOP");
			this._headerBg.finalize();
			this._headerBg = null;
			
			base.finalize();
		}
		
				
		/// <summary>
		/// Only counters whose value differs from the cache are updated, and the cache follows each
		/// update.
		/// </summary>
		public void UpdateResource(int materia, int orb, int crystal)
		{
			if (_materia != materia) {
				_gaugeMateria.Update(materia);
				_materia = materia;
			}
			if (_orb != orb) {
				_gaugeOrb.Update(orb);
				_orb = orb;
			}
			if (_crystal != crystal) {
				_gaugeGem.Update(crystal);
				_crystal = crystal;
			}
		}
	}
}
