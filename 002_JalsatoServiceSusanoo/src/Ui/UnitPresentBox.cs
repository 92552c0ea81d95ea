/*
 * One row of the present list. The constructor finds the child movies. init fills the row from a
 * PresentData, choosing the item graphic and count layout by ItemType. getBtnSize returns the
 * row's touch area in the coordinates of its parent, which PresentBox offsets for hit tests. press
 * and release play animation labels on btnGet. finalize stops and detaches the children, including
 * whichever item graphic init attached.
 */
using LWF;
namespace Jalsato.Service.Susanoo.Ui
{
	//プレゼントボックスの項目を表すクラス
	internal class UnitPresentBox : ViewBase
	{
		private Movie _btnMc;
		private Button _btn;
		private Movie _btnGet;
		private Movie _newMc;
		private LimitViewPresentBox _limitView;
		private DateViewPresentBox _dateView;
		private NumDigit8 _numItem;
		private Movie _itemTarget;
		private int NUM_X_RESOURSE = 249;
		private int NUM_X_RUNE = 393;
		private Movie _resourceMc;
		private Movie _frame;
		private string LINKAGE_RESOURCE = "_presentBox__unit_resource";

		private PresentData _presentData;
		private int _id;
		
		public UnitPresentBox(Movie mc):base(mc)
		{
			this._btnMc = this.mc.SearchMovieInstance("btnMc", true);
			this._btn = ButtonSearcher.search(this._btnMc, "btn");
			this._btnGet = this.mc.SearchMovieInstance("btnGet", true);
			this._newMc = this.mc.SearchMovieInstance("newMc", true);
			this._limitView = new LimitViewPresentBox(this.mc.SearchMovieInstance("limitView", true));
			this._dateView = new DateViewPresentBox(this.mc.SearchMovieInstance("dateView", true));
			this._numItem = new NumDigit8(this.mc.SearchMovieInstance("numItem", true));
			this._itemTarget = this.mc.SearchMovieInstance("itemTarget", true);
			this._frame = this.mc.SearchMovieInstance("frame", true);
		}
		
		/// <summary>
		/// The id is the row's index from PresentBox.init and forms its "unit" instance name.
		/// ItemType must also be a frame label of _frame.
		/// </summary>
		public void init(int id, PresentData pData)
		{
			
			this._presentData = pData;
			this._id = id;
			var self = this;

			this.setTxt("txtItemName", pData.ItemJName);
			this.setTxt("txtExp", pData.Exp);

			this.setNew(pData.IsNew);
			this._frame.GotoAndStop(pData.ItemType);
			// Item types other than the four cases attach no graphic and leave the count as it is.
			switch (pData.ItemType)
			{
				case "rune":
					this._attachLWF(this._itemTarget, "rune_m."+pData.ItemName, "item", null, false);
					this._numItem.setNum(pData.ItemNum);
					// Places the count after the Japanese name. For example, a 4-character name
					// gives x = 20*4 + 137 = 217.
					this._numItem.setX(20*(pData.ItemJName).Length + 137);
					break;

				case "flag":
					this._attachLWF(this._itemTarget, "flag_l."+pData.ItemName, "item", null, false);
					this._numItem.setNum(0);
					this._numItem.setVisible(false);
					break;

				case "resource":
					// Resource rows pick their graphic by jumping to the frame labeled ItemName.
					// The count sits at the fixed x 249.
					this._itemTarget.AttachMovie(this.LINKAGE_RESOURCE, "resource", -1, false, null, (a)=>{
						self._resourceMc = a;
						self._resourceMc.GotoAndStop(pData.ItemName);
					});
					this._numItem.setNum(pData.ItemNum);
					this._numItem.setX(NUM_X_RESOURSE);
					break;

				case "decoration":
					// Decoration rows always show the same icon and hide the count.
					this._attachLWF(this._itemTarget, "icon_s.lord_alon", "item", null, false);
					this._numItem.setNum(0);
					this._numItem.setVisible(false);
					break;
			}
			this._dateView.setDate(pData.NumYear, pData.NumMonth, pData.NumDay);
			this._limitView.setLimit(pData.IsNoLimit, pData.NumLimitMinute);
			this._btnGet.GotoAndStop("def");
		}

		public void setNew(bool isNew)
		{
			this._newMc.SetVisible(isNew);
		}

		/// <summary>
		/// Bounds are relative to the row's parent. For example, mc.y 260, _btnMc.y 10, height 110
		/// and scaleY 1 give y from 270 to 380. Only _btnMc's scale is applied.
		/// </summary>
		public SizeData getBtnSize()
		{
			var minX = this.mc.x + this._btnMc.x;
			var maxX = this.mc.x + this._btnMc.x + this._btn.width * this._btnMc.scaleX;
			var minY = this.mc.y + this._btnMc.y;
			var maxY = this.mc.y + this._btnMc.y + this._btn.height * this._btnMc.scaleY;
			var sizeData = new SizeData(minX, maxX, minY, maxY);
			return sizeData;

		}

		public void press()
		{
			this._btnGet.GotoAndPlay("press");
		}

		public void release()
		{
			this._btnGet.GotoAndPlay("release");
		}

		public int getID()
		{
			return this._id;
		}

		public PresentData getPresentData()
		{
			return this._presentData;
		}
		
		public override void finalize ()
		{
			this._btnGet.Stop();
			this._btnGet = null;
			this._btn = null;
			this._btnMc = null;
			this._dateView.finalize();
			this._dateView = null;
			this._frame.Stop();
			this._frame = null;
			this._limitView.finalize();
			this._limitView = null;
			this._numItem.finalize();
			this._numItem = null;
			this._presentData = null;
			// Only resource rows set _resourceMc. The other shown types attach a graphic named
			// "item", which is detached only if it is present.
			if (this._resourceMc != null){
				this._resourceMc.Stop();
				this._itemTarget.DetachMovie("resource");
				this._resourceMc =  null;
			}
			if (this._itemTarget["item"] != null){
				this._itemTarget.DetachLWFObject("item");
			}
			base.finalize ();
		}

	}
}
