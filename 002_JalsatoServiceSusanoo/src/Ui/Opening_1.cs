/*
 * Plays the opening animation scaled to cover the screen and dispatches Opening_1Event.ON_COMPLETE
 * once, when the animation's completion event fires.
 */
using LWF;
using UnityEngine;


namespace Jalsato.Service.Susanoo.Ui
{
	public class Opening_1 : ViewBase
	{
		private string ON_COMPLETE = "onCompleteOpening_1";

		private int DEF_W = 960;

		private int DEF_H = 640;

		public Opening_1(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			float scaleX = width / (float)this.DEF_W;
			float scaleY = height / (float)this.DEF_H;
			// Takes the larger factor so the 960x640 art fills both axes, centred, with the
			// overflow outside the screen; at 1136x640 the scale is about 1.183 and y about -58.7.
			float scale = (scaleX <= scaleY) ? scaleY : scaleX;
			this.mc.scaleX = scale;
			this.mc.scaleY = scale;
			this.mc.x = (width - (float)this.DEF_W * scale) / 2f;
			this.mc.y = (height - (float)this.DEF_H * scale) / 2f;
			this.mc.lwf.interactive = true;
		}

		public void init()
		{
			this.mc.GotoAndPlay(1);
			Opening_1 self = this;
			this.lwfSetEventHandler(this.ON_COMPLETE, delegate(Movie m, Button b)
			{
				// Removes itself before dispatching so completion is reported only once.
				self.lwfClearEventHandler(self.ON_COMPLETE);
				self.DispatchE("ON_COMPLETE_Opening_1Event");
			});
		}

		public override void finalize()
		{
			this.lwfClearEventHandler(this.ON_COMPLETE);
			base.finalize();
		}
	}
}
