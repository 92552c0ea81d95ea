/*
 * Start plays the start label and dispatches the completion event string when the movie fires
 * onFadeOut; End plays the end label.
 */
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
	public class BlackFadeOut : ViewBase
	{
		public BlackFadeOut(LWF.Movie mc, float width, float height, bool isTablet) : base(mc)
		{
		}

		public void Start(){
			this.mc.GotoAndPlay("start");

			this.lwfSetEventHandler("onFadeOut", (LWF.Movie m, LWF.Button b) => {
				this.DispatchE("ON_COMPLETE_BlackFadeOutEvent");
			});
		}

		public void End(){
			this.mc.GotoAndPlay("end");
		}
	}
}
