/*
 * Test handler that records the outcome of a communication event in public fields, so a caller can
 * poll for completion. Events other than "finish" are logged key by key from their JSON data.
 * HandleEvent and HandleError both set mDataReceivedCompleted, and mErrorFlag shows which of the
 * two ran.
 */
using UnityEngine;
using System;

namespace Jalsato.Ville {
	public class TestCommunicationHandler : EventHandlerBase {

		public bool mDataReceivedCompleted;
		public bool mErrorFlag;
		public EventInfo mReceivedEvent;

		protected static TestCommunicationHandler mInstance;

		public TestCommunicationHandler () { }

		public static TestCommunicationHandler GetInstance()
		{
			if( mInstance == null )
			{
				mInstance = new TestCommunicationHandler();
			}

			return mInstance;
		}

		public static void DestroyInstance()
		{
			if( mInstance != null )
			{
				mInstance = null;
			}
		}

		public override void HandleEvent(EventInfo pEvent)
		{
			if (pEvent.Name.Equals ("finish") == false) {
				ErrorEngine.Log ("[HandleEvent Communication]:" + pEvent.Name);
				// The event data must be a LitJson object, because the cast throws
				// InvalidCastException for any other type.
				LitJson.JsonData data = (LitJson.JsonData)pEvent.Data;
				foreach (string key in data.Keys) {
					ErrorEngine.Log ("tKey => " + key);
					ErrorEngine.Log ("tValue => " + data [key].ToString ());
				}

				ErrorEngine.Log ("pData => " + (LitJson.JsonData)pEvent.Data.ToString ());
			}
			if (pEvent.Name != null) {
				mDataReceivedCompleted = true;
				mErrorFlag = false;
				mReceivedEvent = pEvent;
			}
		}

		public override void HandleError(EventInfo pEvent)
		{
			ErrorEngine.Log("[HandleEvent Error]:" + pEvent.Name);
			// The error path leaves mReceivedEvent as it was, so it may still hold an earlier
			// event.
			mDataReceivedCompleted = true;
			mErrorFlag = true;
		}

	}

}
