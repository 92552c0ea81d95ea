/*
 * Wait-event step that shows its arrow in Init and hides it in Dispose; it passes no allow list,
 * so any other event is skippable.
 */
using UnityEngine;
namespace Jalsato
{
	namespace Service
	{
		namespace Susanoo
		{
			namespace Tutorial
			{
				public class ActionWaitUITap : ActionWaitEvent
				{
					/// <summary>
					/// Set once by either constructor and passed to ShowArrow after base Init runs.
					/// </summary>
					private Arrow arrow;
					public override void Init ()
					{
						base.Init ();
						TutorialEngine.Instance.Ui.ShowArrow (arrow);
					}
					public override void Dispose ()
					{
						TutorialEngine.Instance.Ui.HideArrow ();
						base.Dispose ();
					}
					public ActionWaitUITap (Event wait, Arrow arrow) : base(wait)
					{
						this.arrow = arrow;
					}
					public ActionWaitUITap (Event wait, int index, Arrow arrow) : base(wait, index)
					{
						this.arrow = arrow;
					}
				}
			}
		}
	}
}
