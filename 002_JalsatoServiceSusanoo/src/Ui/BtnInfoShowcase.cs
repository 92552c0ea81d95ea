/*
 * Wraps the info button clip, playing press and release animations and reporting its size scaled
 * by the inner clip's scale.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	class BtnInfoShowcase : ViewBase
	{
		LWF.Movie _btnMc;
		LWF.Button _btn;
		
		public BtnInfoShowcase(LWF.Movie mc):base(mc)
		{
			this._btnMc = this.mc.SearchMovieInstance("btnMc", true);
			this._btn = ButtonSearcher.search(this._btnMc, "btn");
		}
		
		public void init()
		{
			this.mc.GotoAndStop("def");
		}
		
		public float getBtnWidth()
		{
			return this._btn.width * this._btnMc.scaleX;
		}
		
		public float getBtnHeight()
		{
			return this._btn.height * this._btnMc.scaleY;
		}

		public void onPress()
		{
			this.mc.GotoAndPlay("press");
		}

	
		public void onRelease()
		{
			this.mc.GotoAndPlay("release");
		}
		
		/// <summary>
		/// Hides the whole clip instead of jumping to a frame, so BtnShowcase.isBtnInfoVisible
		/// reports false afterwards.
		/// </summary>
		public void disable()
		{
			this.mc.Visible = false;
		}
		
		public override void finalize()
		{
			this._btn = null;
			this._btnMc = null;
			base.finalize();
		}
	}
}
