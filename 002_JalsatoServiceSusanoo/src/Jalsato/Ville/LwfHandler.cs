/*
 * Process-wide LWF event handler that forwards each event's name and data to the command object
 * inherited from EventHandlerBase.
 */
using UnityEngine;


using LWF;

namespace Jalsato.Ville {
	/// <summary>
	/// ハンドラのイベント定義
	/// </summary>
	public class LwfHandler : EventHandlerBase {
		protected static LwfHandler mInstance;
		protected LwfHandler () { }

		public static LwfHandler GetInstance()
		{
			if( mInstance == null )
			{
				mInstance = new LwfHandler();
			}

			return mInstance;
		}

		public static void DestroyInstance()
		{
			if( mInstance != null )
			{
				// Clearing the reference makes the next GetInstance call build a fresh handler.
				mInstance = null;
			}
		}

		public override void HandleEvent(EventInfo pEvent)
		{
			this.mCommand.Execute (pEvent.Name, pEvent.Data);
		}
	}
}
