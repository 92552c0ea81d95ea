/*
 * Shows one number through a NumDigit8 bound to the "num" instance. init and Update both simply
 * pass a new value to it.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class ShopCrystalNumView : ViewBase
	{
		private NumDigit8 _num = null;
		public ShopCrystalNumView(Movie mc) : base(mc)
		{
			this._num = new NumDigit8(this.mc.SearchMovieInstance ("num"));
		}

		public void init(int nowNum){
			this._num.setNum (nowNum);
		}

		public override void finalize()
		{
			this._num.finalize();
			this._num = null;

			base.finalize();
		}

		public void Update( int pNum){
			this._num.setNum (pNum);
		}
	}
}
