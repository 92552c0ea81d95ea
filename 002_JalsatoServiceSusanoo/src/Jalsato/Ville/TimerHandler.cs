/*
 * Timer event handler that passes each event's name and data to the shared CommandEngine instance.
 */
using UnityEngine;

namespace Jalsato.Ville {
	/// <summary>
	/// ハンドラのイベント定義
	/// </summary>
	public class TimerHandler : EventHandlerBase {

		public TimerHandler () { }

		public override void HandleEvent(EventInfo pEvent)
		{
			CommandEngine.GetInstance().Execute (pEvent.Name, pEvent.Data);
		}
	}
}
