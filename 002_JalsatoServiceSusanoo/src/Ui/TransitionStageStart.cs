/*
 * Shows the start part of a transition at a given position. The movie stays hidden and stopped
 * until Play, which then plays "start" and forwards each ON_START event as
 * TransitionStageEvent.ON_LOOP.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Ui
{
	using LWF;

	public class TransitionStageStart : ViewBase
	{
		static readonly string ON_START = "onStartTransitionStage"; //$NON-NLS-0$

		private bool _isTablet;


		public TransitionStageStart(Movie mc, float width, float height, bool isTablet) : base(mc)
		{
			Debug.LogError ("eeetttt");
			setVisible(false);

			_isTablet = isTablet;
			if (_isTablet)
			{
				this.mc.scaleY = this.mc.scaleX = 2.0f;
			}
			this.mc.Stop();
		}

		public void Play(float tapX, float tapY)
		{
			lwfSetEventHandler(ON_START, (m, b) =>
				{
					Debug.LogError(mc.currentFrame);
					Debug.LogError("eea");
					DispatchE(Jalsato.Service.Susanoo.Ui.TransitionStageEvent.ON_LOOP);
				});

			// The tap is used directly as the position, with no scaling or centering.
			setX(tapX);
			setY(tapY);

			setVisible(true);
			mc.GotoAndPlay("start");

		}

		public override void finalize()
		{
			lwfClearEventHandler(ON_START);
			base.finalize();
		}
	}
}
