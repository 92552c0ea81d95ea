/*
 * Shows a battle dialog with yes, no and close choices over a button stretched to the given size,
 * and relays each choice as an event of the same name.
 */
namespace Jalsato.Service.Susanoo.Ui {
	using System;
	
	internal class BattleDialogView : ViewBase {
		
		private LWF.Movie _btnMc;
		
		private LWF.Button _btn;
		
		private BattleDialogInner _dialog;
		
		public BattleDialogView(LWF.Movie mc, float width, float height) : 
				base(mc) {
			this._btnMc = this.mc.SearchMovieInstance("btnMc", true);
			this._btn = ButtonSearcher.search(this._btnMc, "btn");
			this._dialog = new BattleDialogInner(this.mc.SearchMovieInstance("dialog", true));
			// Scales the button movie so the button covers width by height: a 960-wide area with a
			// 480-wide button gives scaleX 2.
			float scale = (width / this._btn.width);
			this._btnMc.scaleX = scale;
			float scale2 = (height / this._btn.height);
			this._btnMc.scaleY = scale2;
			this._dialog.setX((width / 2));
			this._dialog.setY((height / 2));
			// Hidden until init plays the opening animation.
			this._dialog.setVisible(false);
		}
		
		public void init(bool isStart) {
			this._dialog.AddEH(BattleDialogInner.CLOSE, new Action(() => {
				this._close();
			}));
			this._dialog.AddEH(BattleDialogInner.NO, new Action(() => {
				this._no();
			}));
			this._dialog.AddEH(BattleDialogInner.YES, new Action(() => {
				this._yes();
			}));
			this._dialog.init(isStart);
			this._dialog.setVisible(true);
			// The dialog pops in from half scale and 0.1 alpha to full size and opacity through a
			// tween of Duration(5).
			this._dialog.setScaleX(0.5f);
			this._dialog.setScaleY(0.5f);
			this._dialog.setAlpha(0.1f);
			this._dialog.AddTween().ScaleX(1f).ScaleY(1f).Alpha(1f).Duration(5).Start();
		}
		private void _close()
		{
			this.DispatchE(BattleDialogInner.CLOSE);
		}

		private void _no() {
			this.DispatchE(BattleDialogInner.NO);
		}
		
		private void _yes() {
			this.DispatchE(BattleDialogInner.YES);
		}
		
		/// <summary>
		/// Clears the relays before finalizing the dialog, so no choice is dispatched afterward.
		/// </summary>
		public override void finalize() {
			this._dialog.ClearEH(BattleDialogInner.CLOSE);
			this._dialog.ClearEH(BattleDialogInner.NO);
			this._dialog.ClearEH(BattleDialogInner.YES);
			this._dialog.finalize();
			this._dialog = null;
			this._btn = null;
			this._btnMc = null;
			base.finalize();
		}
	}
}
