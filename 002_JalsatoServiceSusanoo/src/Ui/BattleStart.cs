/*
 * Centres the battle start signal using the raw width and height; Show attaches the signal
 * animation.
 */
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	class BattleStart : ViewBase
	{
		private const string LINK = "_battle_signalStart";

		//可動域
		int _width;
		int _height;
		
		bool _isTablet;
		
		public BattleStart(LWF.Movie mc, int width, int height, bool isTablet) : base(mc)
		{
			this._isTablet = isTablet;
			
			if (isTablet)
			{
				// On tablets the movie is scaled by 1.5 and the stored area by its inverse, e.g.
				// 1536 gives floor(1023.9989) = 1023.
				this._width = (int)MathEx.Floor(width * 0.666666f);
				this._height = (int)MathEx.Floor(height * 0.666666f);
				
				this.mc.scaleX = this.mc.scaleY = 1.5f;
			}
			else
			{
				this._width = width;
				this._height = height;
			}


			this.setX(width / 2);
			this.setY(height / 2);
			
		}

		public void Show()
		{
			mc.AttachMovie(LINK, "signalStart");
		}

		public override void finalize()
		{
			base.finalize();
		}
	}
}
