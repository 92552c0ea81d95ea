/*
 * Shows one name row on another player's field: either a union with its flag and an info button,
 * or a user with a league icon.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// 他人のフィールドでの名前表示
    /// </summary>
    internal class NameViewAnotherField : ViewBase
    {
		private LWF.Movie _targetIcon;
		private SubButton _btnInfo;
		
		private bool _isUnion;
		
		private string _iconName;
		
		private const string TXT_NAME = "txtName";

		public static string ON_INFO = "ON_INFO_NameViewAnotherField";

        public NameViewAnotherField(LWF.Movie mc, bool isUnion) : base(mc)
        {
			_targetIcon = this.mc.SearchMovieInstance("targetIcon");
			
			_isUnion = isUnion;
			
			if (isUnion)
			{
				_btnInfo = new SubButton(this.mc.SearchMovieInstance("btnInfoAnotherField"));
			}
        }
		
		public void init(string uName, string iconName)
		{
			// A union row with no name gets blank text, a hidden button and no icon; _iconName
			// stays null, so finalize skips the detach.
			if (_isUnion && uName == null)
			{
				setTxt(TXT_NAME, string.Empty);
				
				_btnInfo.disable();
				_btnInfo.setVisible(false);
				return;
			}
			
			setTxt(TXT_NAME, uName);
			
			_iconName = iconName;
			
			if (_isUnion)
			{
				_attachLWF(_targetIcon, "flag_s."+iconName, "icon");
				
				// The info button is disabled and hidden in both union paths.
				_btnInfo.disable();
				_btnInfo.setVisible(false);
            }
			else
			{
				_attachLWF(_targetIcon, "iconLeague_s."+iconName, "icon");
            }
		}

        public override void finalize()
        {
			if (_btnInfo != null)
			{
				_btnInfo.ClearEH(SubButton.PRESS);
				_btnInfo.finalize();
				_btnInfo = null;
			}
			
			// _iconName is set only when an icon was attached under "icon", so it guards the
			// detach.
			if (_iconName != null)
			{
				_targetIcon.DetachLWFObject("icon");
			}
            _targetIcon = null;
			
			base.finalize();
        }
    }
}
