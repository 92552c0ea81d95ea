/*
 * Places a league detail panel at a fixed offset from its parent and removes any per-frame
 * handlers when it is finalized. The constructor stores the tablet flag, and init currently does
 * nothing.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	/**
	 * PlayerLeagueDetail
	 */
	internal class PlayerLeagueDetail : ViewBase
	{
		//============================================================
		//変数
		//============================================================

		private bool _isTablet;
		
		//============================================================
		//コンストラクタ
		//============================================================
		
		public PlayerLeagueDetail(LWF.Movie mc, float width, float height, bool isTablet):base(mc)
		{
			_isTablet = isTablet;
			
			// getMcPoint builds a new point on each call, so both axes come from the same constant
			// (-438, -256).
			this.setX(this.getMcPoint().x);
			this.setY(this.getMcPoint().y);
		}

		public LWF.Point getMcPoint()
		{
			return new LWF.Point(-438,-256);
		}
		
		//============================================================
		//初期化
		//============================================================
		
		/**
		 * 初期化
		 */
		public void init()
		{
			
		}
		
		//============================================================
		//終了処理
		//============================================================

		public override void finalize()
		{
			// Removes every ENTER_FRAME handler on the movie before the base class finalizes it.
			this.mc.ClearEH(LwfEvent.ENTER_FRAME);
			base.finalize();
		}
	}
}
