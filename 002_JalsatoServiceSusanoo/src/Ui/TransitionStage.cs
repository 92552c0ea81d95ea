/*
 * Runs a three-phase screen transition on an LWF movie, which starts hidden. init places the movie
 * relative to a tap and plays "start". When the movie raises ON_START, _loop recenters it,
 * attaches a fading-in loading movie, and forwards the first loop event as
 * TransitionStageEvent.ON_LOOP. end plays "end" and fades the loading movie out; ON_END then runs
 * _onEnd, which removes what is left and dispatches TransitionStageEvent.ON_END.
 */
namespace Jalsato.Service.Susanoo.Ui
{
	using Jalsato.Ville;
	using LWF;

	class TransitionStage : ViewBase
	{
		static readonly string ON_START = "onStartTransitionStage"; //$NON-NLS-0$

		static readonly string ON_END = "onEndTransitionStage"; //$NON-NLS-0$

		static readonly string ON_LOOP = "onLoopTransitionStage"; //$NON-NLS-0$

		static readonly string LINKAGE_LOADING = "_transitionStage_nowLoading"; //$NON-NLS-0$

		static readonly int DEF_W = 960;
		static readonly int DEF_H = 640;

		float _width;
		float _height;
		bool _isTablet;

		/// <summary>
		/// 2 on tablets, else 1. _width and _height are kept divided by it, and offsets are
		/// multiplied back by it.
		/// </summary>
		float _mcScale = 1.0f;

		Movie _loading;

		Button _btn;
		Movie _btnMc;

		public TransitionStage(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			_btn = ButtonSearcher.search(this.mc, "btn"); //$NON-NLS-0$
			_btn.lwf.interactive = true;

			_isTablet = isTablet;
			if (isTablet)
			{
				_mcScale = 2.0f;
			}

			// Example: a 2048×1536 tablet stage gives _width 1024 and _height 768 in movie units.
			_width = width / _mcScale;
			_height = height / _mcScale;

			this.mc.scaleY = this.mc.scaleX = _mcScale;
			setVisible(false);
		}

		public void init(float tapX, float tapY)
		{
			initTouchScale();

			// The tap is converted to movie units, then the 960×640 design area is offset around
			// it. A tap that converts to tx 1200 gives x = (1200 − 960) / 2 × scale = 120 × scale.
			float tx = tapX / scaleToPointX * 2.0f;
			float ty = tapY / scaleToPointY * 2.0f;
			setX((tx - DEF_W) / 2.0f * _mcScale);
			setY((ty - DEF_H) / 2.0f * _mcScale);

			setVisible(true);

			TransitionStage self = this;
			lwfSetEventHandler(ON_START, (m, b) =>
					{
						self._loop();
					});
			mc.GotoAndPlay("start");
		}

		public void _loop()
		{
			lwfClearEventHandler(ON_START);

			lwfSetEventHandler(ON_LOOP, (m, b) =>
					{
						DispatchE(Jalsato.Service.Susanoo.Ui.TransitionStageEvent.ON_LOOP);
						// The handler clears itself, so ON_LOOP is dispatched only for the first
						// loop event.
						lwfClearEventHandler(ON_LOOP);
					});

			// Recenters the design area on the stage. With the 1024×768 tablet example and scale
			// 2, x = 64 and y = 128.
			setX((_width - DEF_W) / 2.0f * _mcScale);
			setY((_height - DEF_H) / 2.0f * _mcScale);

			Movie mcs = mc;

			TransitionStage self = this;
			if (_loading == null)
			{
				mcs.AttachMovie(LINKAGE_LOADING, "loading", -1, false, null, (l) =>
						{
							self._loading = l;
							self._loading.alpha = 0.0f;
							self._loading.x = self._width - 308.0f - self.mc.x;
							self._loading.y = self._height - 88.0f - self.mc.y;

							TweenLWF.LWFTween.AddTween(self._loading)
									.Alpha(1.0f)
									.Duration(5)
									.Start();
						});
			}
		}

		public void end()
		{
			TransitionStage self = this;
			lwfSetEventHandler(ON_END, (m, b) =>
					{
						self._onEnd();
					});
			mc.GotoAndPlay("end");

			// If the end animation finishes before this 7-step fade, _onEnd stops the fade and
			// detaches the loading movie itself.
			if (_loading != null)
			{
				TweenLWF.LWFTween.StopTweens(_loading);
				TweenLWF.LWFTween.AddTween(_loading)
						.Alpha(0.0f)
						.Duration(7)
						.OnComplete((__) =>
								{
									mc.DetachMovie("loading");
									_loading = null;
								})
						.Start();
			}
		}

		void _onEnd()
		{
			if (_loading != null)
			{
				TweenLWF.LWFTween.StopTweens(_loading);
				mc.DetachMovie("loading");
				_loading = null;
			}

			lwfClearEventHandler(ON_END);
			mc.Stop();

			DispatchE(Jalsato.Service.Susanoo.Ui.TransitionStageEvent.ON_END);
		}

		public override void finalize()
		{
			lwfClearEventHandler(ON_START);
			lwfClearEventHandler(ON_END);
			base.finalize();
		}
	}
}
