/*
 * Tutorial step that waits for one event, optionally with an int payload equal to a stored index,
 * and marks every other event skippable unless it is in an allow list.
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
				public class ActionWaitEvent : ActionBase
				{
					private Event waitEvent;
					private Event[] allowEvents;
					private int? index;
					public override void Init()
					{
					}
					public ActionWaitEvent (Event wait, int index)
					{
						this.waitEvent = wait;
						this.index = index;
					}
					public ActionWaitEvent (Event wait, Event allow)
					{
						this.waitEvent = wait;
						allowEvents = new Event[] {allow};
			}
					public ActionWaitEvent (Event wait, Event[] allow)
					{
						this.waitEvent = wait;
						allowEvents = allow;
					}
					public ActionWaitEvent (Event wait)
					{
						this.waitEvent = wait;
					}
					/// <summary>
					/// With an index, the payload must also be an int equal to it: index 2 accepts
					/// payload 2, but not 3 or a string.
					/// </summary>
					protected override bool IsTriggered (Event e, object o)
					{
						if (index == null)
							return e == waitEvent;
						if (e == waitEvent && o is int) {
							if (index != null) {
								int num = (int)o;
								if ( num == index.GetValueOrDefault() && index != null )
								{
									return true;
								}
							}
						}
						return false;
					}
					public override bool ShouldSkip (Event e, object o)
					{
						if (IsTriggered (e, o))
							return false;
						// With no allow list, as after the index or single-event constructors,
						// every event that does not trigger the step is skippable.
						if (allowEvents == null)
							return true;
				
				for (int i = 0; i < allowEvents.Length; i++) {
					if (e == allowEvents [i])
						return false;
				}
				return true;
			}
		}
	}
}
}
}
