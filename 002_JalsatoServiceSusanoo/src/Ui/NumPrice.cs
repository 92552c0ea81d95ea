/*
 * Number display that also drives an "icon" child movie: setIcon jumps it to a labelled frame, and
 * finalize stops it before base teardown.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class NumPrice : NumDigit8
	{
		private Movie _icon;
		public NumPrice(Movie mc) : base(mc)
		{
			this._icon = this.mc.SearchMovieInstance("icon", true);
		}
		public void setIcon(string iconType)
		{
			this._icon.GotoAndStop(iconType);
		}
		/// <summary>
		/// インスタンスを破棄する<br />
		/// ※このクラスのインスタンスを使わなくなったタイミングで呼ぶこと
		/// </summary>
		public override void finalize()
		{
			this._icon.Stop();
			this._icon = null;
			
			base.finalize();
		}
	}
}
