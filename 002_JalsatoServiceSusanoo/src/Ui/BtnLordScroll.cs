/*
 * One lord entry in the scroll strip. It attaches the lord's icon, shows a new marker and a
 * three-digit level, and turns a selection highlight on or off. After init, a per-frame handler
 * re-reads the lord's level from the user data, so the number follows level changes while the
 * entry is shown. getSize gives the parent scroller a hit rectangle in its own coordinates.
 * finalize removes the frame handler and the icon.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui {
	class BtnLordScroll: ViewBase {
		private LWF.Movie _btnMc;
		private LWF.Button _btn;
		private LWF.Movie _choice;
		private LWF.Movie _newMc;
		private NumDigit3 _numLv;
		private LWF.Movie _iconTarget;
		private LordData _lordData;

		public BtnLordScroll(LWF.Movie mc):base(mc){
			_btnMc       = this.mc.SearchMovieInstance("btnMc", true);
			_btn         = ButtonSearcher.search(_btnMc, "btn");
			_choice      = this.mc.SearchMovieInstance("choice", true);
			_newMc       = this.mc.SearchMovieInstance("newMc", true);
			_numLv       = new NumDigit3(this.mc.SearchMovieInstance("numLv", true));
			_iconTarget  = this.mc.SearchMovieInstance("iconTarget", true);
		}

		public void init(LordData lordData){
			_lordData = lordData;
			// The icon linkage is built from the lord's name and attached under the instance name
			// "icon", which finalize detaches by that same name.
			_attachLWF(_iconTarget, "icon." + _lordData.getName(), "icon", null, false);
			_newMc.Visible = _lordData.getIsNew();
			_numLv.setNum(AnimalMain.Instance.UserData.GetLordLevel(_lordData.getFieldObjectId()));
			_choice.Visible = false;

			// The frame handler is only registered here, so Update runs each frame only after
			// init.
			mc.AddEH(LwfEvent.ENTER_FRAME, () => {
				Update();
			});
		}
		
		public void Update() {
			if (_numLv != null && _lordData != null) {
				_numLv.setNum(AnimalMain.Instance.UserData.GetLordLevel(_lordData.getFieldObjectId()));
			}
		}

		public void select(){
			_choice.Visible = true;
		}

		public void reset(){
			_choice.Visible = false;
		}

		/// <summary>
		/// The rectangle starts at this view's position and spans the button's size scaled by the
		/// button movie's scale. For example, x 89, width 70 and scaleX 1.1 give x from 89 to 166.
		/// </summary>
		public SizeData getSize(){
			float x1 = mc.x;
			float x2 = mc.x + _btn.width * _btnMc.scaleX;
			float y1 = mc.y;
			float y2 = mc.y + _btn.height * _btnMc.scaleY;
			SizeData size = new SizeData(x1, x2, y1, y2);
			return size;
		}
		
		public LordData getLordData(){
			return _lordData;
		}

		public override void finalize(){
			mc.ClearEH(LwfEvent.ENTER_FRAME);
			_btn = null;
			_btnMc = null;
			_iconTarget.DetachLWFObject("icon");
			_iconTarget = null;
			_numLv.finalize();
			_numLv = null;
			_choice = null;
			_newMc = null;
			_lordData = null;
			base.finalize();
		}
	}
}
