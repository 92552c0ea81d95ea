/**
*@file : BtnRuneEquip.cs
*@brief: ルーン装着選択ボタン
*/


namespace Jalsato.Service.Susanoo.Ui
{
	class BtnRuneEquip : ViewBase
	{
		private LWF.Movie _selectMc;
		private LWF.Button _btn;
		private LWF.Movie _no;
		private LWF.Movie _plus;
		private bool _hasRune;
		
		public BtnRuneEquip(LWF.Movie mc)
			: base(mc)
		{
			_selectMc = this.mc.SearchMovieInstance("selectMc", recursive: true);
			_btn = ButtonSearcher.search(this.mc, "btn");
			_no = this.mc.SearchMovieInstance("no", recursive: true);
			_plus = this.mc.SearchMovieInstance("plus", recursive: true);
		}
		
		public static string PRESS = "PRESS_BTN_RUNE_EQUIP";
		
		/// <summary>
		/// Puts the plus movie back on its "def" frame, shows the "no" overlay only when the slot
		/// is disabled, and stores whether the slot already holds a rune. setOnPressEvent reads
		/// both _no.Visible and _hasRune, so it has to run after they are set.
		/// </summary>
		public void init(bool isEnable, bool hasRune)
		{
			_plus.GotoAndStop("def");
			
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_hasRune = hasRune;
			
			_no.Visible = !isEnable;
			
			setOnPressEvent();
			setIsShowPlusBtn(false);
			setSelect(false);
		}


		public void setSelect(bool isSelect)
		{
			_selectMc.Visible = isSelect;
		}
		
		public void setIsShowPlusBtn(bool isShow)
		{
			_plus.Visible = isShow;
		}

		/// <summary>
		/// Clears any earlier handler first, so repeated calls never stack listeners. A press
		/// listener is attached only for an enabled slot with no rune in it.
		/// </summary>
		public void setOnPressEvent()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			
			var self = this;
			
			if (!_no.Visible && !_hasRune)
			{
				_btn.AddEH(LwfButtonEvent.PRESS, () => self._onPress());
			}
		}
		
		/// <summary>
		/// Removes its own handler, so a press fires once until init or setOnPressEvent arms it
		/// again.
		/// </summary>
		private void _onPress()
		{
			_btn.ClearEH( LwfButtonEvent.PRESS );
			_plus.GotoAndPlay("press");
			
			DispatchE(PRESS);
		}

		public void alreadyEquip()
		{
			_btn.ClearEH( LwfButtonEvent.PRESS );
			_plus.GotoAndStop("def");
			_no.Visible = false;
		}

		override public void finalize()
		{
			_btn.ClearEH(LwfButtonEvent.PRESS);
			_btn = null;
			
			_plus.Stop();
			_plus = null;
			_no = null;
			
			base.finalize();
		}
	}
}
