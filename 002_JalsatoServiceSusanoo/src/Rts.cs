using Jalsato.Ville;
using Jalsato.Service.Susanoo.ServerAPI;
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Owner of the two real-time clients: MAIN (session and battles) and SUB (lobby on another
	/// host). Lives on the GameObject "Rts", kept across scene loads, and pumps both clients every
	/// frame, which delivers queued lobby and union replies, pings and reconnects.
	/// </summary>
	public class Rts : MonoBehaviour
	{
		/// <summary>Seconds an RTS reply may take, added to the extra seconds of GetTimeoutTime.</summary>
		const long TIMEOUT_SECONDS = 30;

		static Rts instance;

		public RtsClient RtsMain { get; private set; }
		public RtsClient RtsSub { get; private set; }

		public static Rts SharedInstance()
		{
			if (instance == null) {
				GameObject go = new GameObject("Rts");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Rts>();
			}
			return instance;
		}

		/// <summary>
		/// Drops both links and the object; the next SharedInstance builds new clients.
		/// </summary>
		public static void DestroyInstance()
		{
			if (instance == null) {
				return;
			}
			instance.RtsMain.Disconnect();
			instance.RtsSub.Disconnect();
			Destroy(instance.gameObject);
			instance = null;
		}

		/// <summary>
		/// Deadline on the IzanagiClient.GetTime clock (ms) for a reply expected within
		/// TIMEOUT_SECONDS plus the given seconds; checked by RtsClient.CheckTimeout.
		/// </summary>
		public static long GetTimeoutTime(long seconds)
		{
			return IzanagiClient.GetTime() + (TIMEOUT_SECONDS + seconds) * 1000;
		}

		void Awake()
		{
			RtsMain = new RtsClient(RtsClient.Type.MAIN);
			RtsSub = new RtsClient(RtsClient.Type.SUB);
		}

		void Update()
		{
			ErrorEngine.Try(() => {
				RtsMain.Update();
				RtsSub.Update();
			});
		}
	}
}
