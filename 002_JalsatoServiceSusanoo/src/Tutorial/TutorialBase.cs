/*
 * Works through a scene's steps as a queue. Only steps[0] is live, and each completed step is
 * removed and the next one initialized.
 */
namespace Jalsato.Service.Susanoo.Tutorial
{
	using Scene = Jalsato.Service.Susanoo.UserData.Tutorial.Scene;
	using System.Collections.Generic;

	public abstract class TutorialBase
	{
		protected List<Step> steps;

		abstract public Scene Scene {
			get;
		}

		public void Start()
		{
			if (Done) {
				return;
			}

			steps[0].Init();
		}

		public bool Done
		{
			get{return steps == null || steps.Count == 0;}
		}

		public bool Event(Event e, object obj = null)
		{
			if (Done) {
				return false;
			}

			// If the head step reports completion, it is dropped and the new head is initialized.
			// The return value is Done, so it is true only once the list is empty.
			bool isDone = steps[0].Event(e, obj);
			if (isDone) {
				steps.RemoveAt(0);
				if (steps.Count > 0) {
					steps[0].Init();
				}
			}

			return Done;
		}

		public bool ShouldSkip(Event e, object obj)
		{
			return steps[0].ShouldSkip(e, obj);
		}
	}
}
