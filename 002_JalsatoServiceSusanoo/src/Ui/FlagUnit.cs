using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// A selectable flag tile showing whether the flag is free, purchased or for sale.
	/// </summary>
	public class FlagUnit : ViewBase
	{
		private LWF.Movie _targetFlag;
		private LWF.Movie _targetSelected;
		private UnionCreate.UnionFlag _data;
		private bool _isSelected;
		private bool _isFree;
		private bool _isPurchased;

		private string LINKAGE_SELCTED = "_unionCreateFlagSelect__scroll_selected";

		public FlagUnit (LWF.Movie mc) : base (mc)
		{
			_targetFlag = mc.SearchMovieInstance ("targetFlag", true);	
			_targetSelected = mc.SearchMovieInstance ("targetSelected", true);	
		}

		public void init(UnionCreate.UnionFlag data){
			_data = data;
			setSelected (data.isSelected);
			_isFree = data.isFree;
			_isPurchased = data.isPurchased;
            // Free takes precedence over purchased; every other flag shows the "pay" frame.
            if (_isFree)
            {
                mc.GotoAndStop("free");
            }else if (_isPurchased)
            {
                mc.GotoAndStop("purchased");
            }
            else
            {
                mc.GotoAndStop("pay");
            }

            // The artwork is loaded by the flag's name with the "flag_l." prefix.
            _attachLWF (_targetFlag, "flag_l." + data.name, "flag");

		}

        public uint GetFlagId()
        {
            return _data.id;
        }

        public bool isPurchased(){
			return _isPurchased;
		}

		public bool isSelected(){
			return _isSelected;
		}

		public bool isFree(){
			return _isFree;
		}

		/// <summary>
		/// Selection attaches or detaches the same "selected" instance name, keeping at most one
		/// marker.
		/// </summary>
		public void setSelected(bool value){
			_isSelected = value;
			if(value){
				_targetSelected.AttachMovie (LINKAGE_SELCTED, "selected");
			}else{
				_targetSelected.DetachMovie("selected");
			}
		}

		public UnionCreate.UnionFlag getData(){
			return _data;
		}

		/// <summary>
		/// This is a fixed 100 × 140 hit box from the tile's position, independent of the artwork's
		/// size.
		/// </summary>
		public SizeData getBtnSize(){
			float minX = mc.x;
			float maxX = mc.x + 100f;//width
			float minY = mc.y;
			float maxY = mc.y + 140f; //height

			SizeData size = new SizeData( minX, maxX, minY, maxY );
			return size;
		}

		public override void finalize ()
		{
			_targetFlag = null;
			_targetSelected = null;
			base.finalize ();
		}
	}
}
