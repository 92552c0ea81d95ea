/*
 * Builds the battle-map header by stretching the background to the given width, placing the title,
 * close button and map-clear badge, and switching the title frame between map and area labels.
 * Back and close presses are re-dispatched as this class's BACK and CLOSE events, which BattleMap
 * listens for.
 */
using System;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	internal class HeaderViewBattleMap : ViewBase
	{
		private float WIDTH_R = 12;
		private float WIDTH_C = 10;
		
		private float X_BTNCLOSE = -55;
		
		private SubButton _btnBack;
		private SubButton _btnClose;
		private Movie _title;
		
		private Movie _bgRight;
		private Movie _bgCenter;

		private Movie _mapClearMc;

		public HeaderViewBattleMap(Movie mc, float width, bool isTablet) : base(mc)
		{
			_btnBack = new SubButton(this.mc.SearchMovieInstance("btnBackBattleMap"));
			_btnClose = new SubButton(this.mc.SearchMovieInstance("btnCloseBattleMap"));
			_title = this.mc.SearchMovieInstance("title");
			
			_bgRight = this.mc.SearchMovieInstance("bgRight");
			_bgCenter = this.mc.SearchMovieInstance("bgCenter");

			_mapClearMc = this.mc.SearchMovieInstance("mapClearMc");
			
			_bgRight.x = width;
			// Stretches the center piece to fill the space from its own x to the right cap; width
			// 640 with _bgCenter.x 12 gives (640 - 12 - 12) / 10 = 61.6.
			_bgCenter.scaleX = (width - WIDTH_R - _bgCenter.x)/WIDTH_C;
			
			_btnClose.setX(width + X_BTNCLOSE);
			
			_title.x = width/2;

			_mapClearMc.x = _title.x - 273;
			_mapClearMc.Visible = false;

			_btnClose.setX(width - 55);
		}
		
		public static string BACK = "BACK_HeaderViewBattleMap";
		public static string CLOSE = "CLOSE_HeaderViewBattleMap";
		
		public void setTitle(bool isMap, bool isClear, int mapNum, int areaNum = 0)
		{
			// Existing press handlers are cleared first, so repeated calls do not stack handlers
			// on the buttons.
			_btnBack.ClearEH(SubButton.PRESS);
			_btnClose.ClearEH(SubButton.PRESS);

			_mapClearMc.Visible = isClear;

			if (isMap) {
				_title.GotoAndStop("map"+mapNum);
				hideBtnBack();
			} else {
				// Area frame labels join both numbers, so map 2, area 3 gives "area2_3".
				_title.GotoAndStop("area"+mapNum+"_"+areaNum);
				showBtnBack();
			}
			
			_btnClose.AddEH(SubButton.PRESS, () => {
				_close();
			});
			
			_btnClose.init();
		}
		
		public void showBtnBack()
		{
			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.AddEH(SubButton.PRESS, () => {
				_back();
			});
			_btnBack.enable();
			_btnBack.setVisible(true);
		}
		
		public void hideBtnBack()
		{
			// The handler is cleared as well as the button disabled, so a hidden back button
			// dispatches nothing.
			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.disable();
			_btnBack.setVisible(false);
		}

		public void showMapClear()
		{
			_mapClearMc.Visible = true;
		}

		public void hideMapClear()
		{
			_mapClearMc.Visible = false;
		}
		
		private void _back()
		{
			DispatchE(BACK);
		}
		
		private void _close()
		{
			DispatchE(CLOSE);
		}
		
		#region IDisposable implementation
		public override void finalize ()
		{
			_title.Stop();
			_title = null;
			_btnBack.ClearEH(SubButton.PRESS);
			_btnBack.finalize();
			_btnBack = null;
			_btnClose.ClearEH(SubButton.PRESS);
			_btnClose.finalize();
			_btnClose = null;
			_bgCenter = null;
			_bgRight = null;
			_mapClearMc = null;


			base.finalize ();
		}
		#endregion
	}
}
