namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Puts the village under shelter for the given seconds (0 lifts it) through RTS 1/201/101
	/// and waits for the reply, one step per Update. A link that is down, a failed reply or no
	/// reply in time throws SusanooException.
	/// </summary>
	public class RtsShelter
	{
		RtsClient client;
		uint seconds;
		bool sent;
		long timeout;
		volatile RtsClient.RtsResponse received;

		public RtsShelter(uint seconds, RtsClient client)
		{
			this.seconds = seconds;
			this.client = client;
		}

		public bool Done { get; private set; }

		public void Update()
		{
			if (Done) {
				return;
			}
			if (!sent) {
				if (!client.CheckConnectionStatus()) {
					throw new SusanooException(MasterText.GetText(MasterText.RTS_BAD_CONNECTION), false);
				}
				client.OnReceivedPlayerShelterAdd = response => received = response;
				client.PlayerShelterAdd(seconds);
				timeout = Rts.GetTimeoutTime(0);
				sent = true;
				return;
			}
			RtsClient.RtsResponse reply = received;
			if (reply == null) {
				client.CheckTimeout(timeout);
				return;
			}
			client.OnReceivedPlayerShelterAdd = null;
			if (reply.status != 1) {
				throw new SusanooException(MasterText.GetText(MasterText.DISCONNECTED), false);
			}
			Done = true;
		}
	}
}
