/*
 * Hosts the item detail view in a window clip and forwards its buy and close events as the
 * window's own. init subscribes to the detail view, keeps it hidden and plays the window timeline
 * from frame 1. The timeline's ON_SHOW event reveals the view and then unsubscribes.
 */
namespace Jalsato.Service.Susanoo.Ui {
	internal class DetailWindow:ViewBase
	{
		DetailView _detailView;
		string ON_SHOW = "ON_SHOW_DETAILWINDOW";

		public DetailWindow(LWF.Movie mc):base(mc)
		{
			this._detailView = new DetailView(this.mc.SearchMovieInstance("detailView", true));
		}

		public void init(ItemData itemData, string type, bool isEnable)
		{
			DetailWindow self = this;
			this._detailView.AddEH("CLOSE_SHOP", delegate {
				self._close();
			});
			this._detailView.AddEH("BUY_SHOP", delegate {
				self._buy();
			});
			// The detail view stays hidden until the window animation fires ON_SHOW.
			this._detailView.init(itemData, type, isEnable);
			this._detailView.setVisible(false);
			this.lwfSetEventHandler(this.ON_SHOW, delegate {
				self._onShow();
			});
			this.mc.GotoAndPlay(1);
		}

		private void _onShow()
		{
			this.lwfClearEventHandler(this.ON_SHOW);
			this._detailView.setVisible(true);
		}

		private void _buy()
		{
			// Blocks input under the name "Shop" for 0.5 seconds before passing the buy event
			// upward.
			ViewEngine.GetInstance().BlockInteraction("Shop", false, 0.5f);
			this.DispatchE("BUY_SHOP");
		}

		private void _close()
		{
			// The close handler is removed before forwarding, so further close events from the
			// view are not passed on.
			this._detailView.ClearEH("CLOSE_SHOP");
			this.DispatchE("CLOSE_SHOP");
		}

		public override void finalize()
		{
			this._detailView.ClearEH("CLOSE_SHOP");
			this._detailView.finalize();
			this._detailView = null;
			this.lwfClearEventHandler(this.ON_SHOW);
			base.finalize();
		}
	}
}
