//  ===========================================================================
/**
 * 拡張メニュー内ボタン
 */
 //  ===========================================================================
 


using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Expansion-menu entry button that adds a badge clip holding a three-digit new-item count.
	/// </summary>
	internal class ButtonExpantionMenu : SubButton
	{
		//	---------------------------------------------------------
		/**
		 * コンストラクタ
		 */
		//	---------------------------------------------------------
		public ButtonExpantionMenu(LWF.Movie mc) : base(mc)
		{
			_newNumView = mc.SearchMovieInstance("newNumView");
			_num = new NumDigit3(_newNumView.SearchMovieInstance("num"));
		}
		
		private LWF.Movie _newNumView;
		private NumDigit3 _num;

		public void setNewNum(int newNum) {
			_num.setNum(newNum);
			
			string str = string.Empty + newNum;
			// Picks the badge frame by decimal width: 7 gives frame 1, while 12 or 150 give frame
			// 2; -3 has length 2 and also gets frame 2. The badge is hidden at zero.
			int num = (str.Length > 1) ? 2 : 1;
			
			_newNumView.GotoAndStop(num);
		    _newNumView.Visible = (newNum == 0) ? false : true;
		}
		
		public override void finalize()
		{
			_num.finalize(); _num = null;
			_newNumView.Stop(); _newNumView = null;

			base.finalize();
		}
	}
}
