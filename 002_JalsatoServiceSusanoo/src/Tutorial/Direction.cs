/*
 * Runs the scene where the map is held and the camera reset once a building has started. The UI is
 * then hidden, and the tutorial ends with a closing movie. That last step's post action undoes the
 * map hold and brings the UI back.
 */
namespace Jalsato.Service.Susanoo.Tutorial
{
	using Jalsato.Service.Susanoo.Ui;
	using Scene = Jalsato.Service.Susanoo.UserData.Tutorial.Scene;
	using System.Collections.Generic;

	public sealed class Direction : BuildingBase
	{
		public Direction ()
		{
			Direction self = this;
			List<Step> steps = new List<Step>();
			steps.Add(new Step.Builder()
				.SetName("direction")
				.AddActionAsTrigger(new ActionWaitEvent(Jalsato.Service.Susanoo.Tutorial.Event.BuildingStarted))
				.AddAction(new Simple(() => {
					// The trigger listed first in this step is waiting for Event.BuildingStarted,
					// and this step advances only when that trigger reports it.
					Jalsato.Service.Eden.Interaction.Instance.HoldMap = true;
					MapCamera.Instance.InitCameraPosition();
				}))
				.Build()
			);

			steps.Add(new Step.Builder()
				.AddActionAsTrigger(new ActionHideUi())
				.Build()
			);

			//エンディング処理
			steps.Add(new Step.Builder()
				.SetName("ending")
				.AddActionAsTrigger(new ActionMovie("TutorialEnd"))
				.AddAction(new Simple(() => {
					Transition.GetInstance().End();
					SusanooSoundEngine.GetInstance().Play(6);
				}))
				.AddPostAction(() => {
					// Post actions run only from Step.Dispose, after the movie trigger fires. This
					// restores the UI and releases the map hold set in the first step.
					Jalsato.Service.Susanoo.Ui.Ui ui = ViewEngine.GetInstance().GetUIController<Jalsato.Service.Susanoo.Ui.Ui> ("Ui");
					ui.mc.Visible = true;
					global::LwfIntegration.ForciblyInvisibleLwf.Remove ("ui.lwf");
					Jalsato.Service.Eden.Interaction.Instance.HoldMap = false;
				})
				.Build()
			);

			// Order matters here, because TutorialBase always works on steps[0] and removes it
			// when it completes.
			self.steps = steps;
		}

		public override Scene Scene
		{
			get { return Scene.Direction; }
		}
	}
}
