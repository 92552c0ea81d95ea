/*
 * Plays a looping transition movie that is centered on the stage and kept hidden and stopped until
 * Play. Play shows the movie and jumps to "loop". end plays "end", and the movie's ON_END event
 * then stops it and dispatches TransitionStageEvent.ON_END.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using LWF;

	public class TransitionStageLoop : ViewBase
	{
		static readonly string ON_END = "onEndTransitionStage"; //$NON-NLS-0$

		static readonly int DEF_W = 960;
		static readonly int DEF_H = 640;

		float _width;
		float _height;
		bool _isTablet;

		float _mcScale = 1.0f;

		public TransitionStageLoop(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			setVisible(false);

			_isTablet = isTablet;
			if (_isTablet)
			{
				_mcScale = 2.0f;
			}

			_width = width / _mcScale;
			_height = height / _mcScale;

			this.mc.scaleY = this.mc.scaleX = _mcScale;

			// Centers the 960×640 design area. A 2048×1536 tablet with scale 2 gives x = (1024 −
			// 960) / 2 × 2 = 64.
			setX((_width - DEF_W) / 2.0f * _mcScale);
			setY((_height - DEF_H) / 2.0f * _mcScale);

			this.mc.Stop();
		}

		public void Play()
		{
			setVisible(true);
			mc.GotoAndPlay("loop");
		}

		public void end()
		{
			TransitionStageLoop self = this;
			lwfSetEventHandler(ON_END, (m, b) =>
					{
						self._onEnd();
					});
			mc.GotoAndPlay("end");
		}

		void _onEnd()
		{
			lwfClearEventHandler(ON_END);
			mc.Stop();

			DispatchE(Jalsato.Service.Susanoo.Ui.TransitionStageEvent.ON_END);
		}

		public override void finalize()
		{
			lwfClearEventHandler(ON_END);
			base.finalize();
		}

	}
}
