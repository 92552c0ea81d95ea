/*
 * Runs a one-step opening scene. It pairs an action that ends the transition and plays sound 8
 * with the Opening_1 movie. The movie is the step's only trigger, so it alone decides when the
 * scene completes.
 */
namespace Jalsato.Service.Susanoo.Tutorial
{
	using Jalsato.Service.Susanoo.Ui;
	using Scene = Jalsato.Service.Susanoo.UserData.Tutorial.Scene;
	using System.Collections.Generic;

	public sealed class OpeningMovie : TutorialBase
	{
		public OpeningMovie ()
		{
			OpeningMovie self = this;
			List<Step> steps = new List<Step>();
			//オープニングの案内
			steps.Add(new Step.Builder()
				.AddAction(new Simple(() => {
					Transition.GetInstance().End();
					SusanooSoundEngine.GetInstance().Play(8);
				}))
				.AddActionAsTrigger(new ActionMovie("Opening_1"))
				.Build()
			);

			self.steps = steps;
		}

		public override Scene Scene
		{
			get { return Scene.OpeningMovie; }
		}
	}
}
