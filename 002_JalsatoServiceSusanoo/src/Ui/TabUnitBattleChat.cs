/*
 * One category tab that keeps the category's text id, shows the matching master text, and switches
 * between the off and on art to mark whether it can be pressed. It has no handler of its own; its
 * owner hit-tests it through getBtnSize and flips it with setEnable.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class TabUnitBattleChat : ViewBase
	{
		public TabUnitBattleChat(Movie mc) : base(mc)
		{
			_btnMc      = this.mc.SearchMovieInstance ("btnMc", true);
			_btn        = ButtonSearcher.search (_btnMc, "btn");
			_tabOff     = this.mc.SearchMovieInstance ("tabOff", true);
			_tabOn      = this.mc.SearchMovieInstance ("tabOn", true);
		}

		private Movie         _btnMc;
		private LWF.Button    _btn;
		private Movie         _tabOff;
		private Movie         _tabOn;
		private uint          _categoryTextId;
		private string        _category;
		private bool          _isEnable;


		public void init(uint textId)
		{
			_categoryTextId = textId;
			_category = MasterText.GetText(textId);
			// The same label goes into txt1 through txt5 of both art states, so whichever state is
			// visible shows the text.
			for(int i = 1; i <= 5; i++) {
				_tabOff.SetText("txt" + i.ToString(), _category);
				_tabOn.SetText("txt" + i.ToString(), _category);
			}
		}

		public string getCategory() {
			return _category;
		}

		public uint getCategoryTextID() {
			return _categoryTextId;
		}

		public void setEnable(bool boo)
		{
			_isEnable = boo;
			// Enabled shows tabOff and hides tabOn; disabled, used for the current tab, does the
			// reverse.
			if ( _isEnable == true ) {
				_tabOff.Visible = true;
				_tabOn.Visible  = false;
			} else {
				_tabOff.Visible = false;
				_tabOn.Visible  = true;
			}
		}

		public bool getEnable()
		{
			return _isEnable;
		}

		public SizeData getBtnSize()
		{
			// Bounds are in the parent's space: for example, mc.y 87, _btnMc.y 0, button height 80
			// and scaleY 1 give 87 to 167.
			float                minX = mc.x+_btnMc.x;
			float                maxX = mc.x+_btnMc.x+_btn.width*_btnMc.scaleX;
			float                minY = mc.y+_btnMc.y;
			float                maxY = mc.y+_btnMc.y+_btn.height*_btnMc.scaleY;
			SizeData             result = new SizeData(minX, maxX, minY, maxY);
			return                                          result;
		}

        public override void finalize ()
        {
			_btn          = null;
			_btnMc        = null;
			_tabOff       = null;
			_tabOn        = null;

            base.finalize ();
        }
	}
}
