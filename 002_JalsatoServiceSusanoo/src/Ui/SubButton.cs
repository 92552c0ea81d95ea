/*
 * Wraps a button movie with "enable", "press" and "disable" frames plus an optional text "inner".
 * enable attaches the press handler on the "btn" Button. A press plays the "press" frame and
 * registers an LWF event handler named onPress plus the movie name. When that LWF event fires, the
 * handler is cleared and PRESS is dispatched on the movie. disable shows the disabled frame and
 * removes the press handler.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// インナー持つ汎用ボタン。
	/// 
	/// ButtonはenableとdisableとでPressを行うか行わないかだけの変更に収める。すべてのフレームはMovie側で持つ。
	/// </summary>
	class SubButton : ViewBase
	{
		
		private Button _btn;
		private Movie _inner;
		private bool _isEnabled;
		public static string PRESS = "PRESS";
		
		private string FRAME_ENABLE="enable";
		private string FRAME_PRESS="press";
		private string FRAME_DISABLE="disable";
		
		private string ON_PRESS="onPress";
		
		public SubButton(Movie mc) : base(mc)
		{
			this._btn = ButtonSearcher.search(this.mc, "btn");
			if (this.mc.SearchMovieInstance("inner", true) != null)
			{
				this._inner = this.mc.SearchMovieInstance("inner", true);
			}
		}
		
		/// 初期化
		public void init()
		{
			// Clears earlier press handlers before enable adds one, so a repeated init leaves a
			// single handler.
			this._btn.ClearEH(LwfButtonEvent.PRESS);
			this.enable();
		}
		
		/// ボタンテキスト変更
		public void setTxt(string txt)
		{
			if (this._inner != null)
			{
				this._inner.SetText("txt", txt);
			}
		}
		
		private void _onPress()
		{
			this.OnTap();
			var self = this;
			mc.GotoAndPlay(this.FRAME_PRESS);
			// The movie name in the key keeps each button's handler separate within the shared
			// LWF.
			this.lwfSetEventHandler(this.ON_PRESS + mc.name, (Movie m, Button b) => {
				self._dispatchPress();
			});
		}
		
		
		private void _dispatchPress()
		{
			// Clearing before dispatching means one press yields one PRESS event, even if the LWF
			// event fires again.
			this.lwfClearEventHandler(this.ON_PRESS + mc.name);
			this.DispatchE(SubButton.PRESS);
		}
		
		public bool isEnabled()
		{
			return this._isEnabled;
		}
		
		public void enable()
		{
			var self = this;
			mc.GotoAndStop(this.FRAME_ENABLE);
			this._btn.AddEH(LwfButtonEvent.PRESS, () => {
				self._onPress();
			});
			this._isEnabled = true;
		}
		
		public void disable()
		{
			mc.GotoAndStop(this.FRAME_DISABLE);
			this._btn.ClearEH(LwfButtonEvent.PRESS);
			this._isEnabled = false;
		}
		
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		public override void finalize()
		{
			if (this._btn != null)
			{
				this._btn.ClearEH(LwfButtonEvent.PRESS);
				this._btn = null;
			}
			if (this._inner != null)
			{
				this._inner = null;
			}
			// The LWF handler cleanup and base teardown run only while mc is set. A second
			// finalize skips them.
			if (mc != null)
			{
				mc.Stop();
				this.lwfClearEventHandler(this.ON_PRESS + mc.name);
				base.finalize();
			}
			
		}
	}
}
