using Jalsato.Service.Susanoo.ServerAPI;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Connects an RtsClient and sends the player init, one step per Update: connect, wait for
	/// the link, send RtsPlayerInit, wait for its reply. Done with the reply in InitResponse
	/// (its status tells success). A failed connect, a lost link or a missing reply throws
	/// SusanooException.
	/// </summary>
	public class RtsConnect
	{
		enum Step
		{
			Connect,
			WaitConnected,
			WaitInitReply,
			Done
		}

		RtsClient client;
		string host;
		int port;
		string token;
		Step step = Step.Connect;
		long timeout;
		volatile RtsClient.PlayerInitResponse received;

		public RtsConnect(RtsClient client, string host, int port, string token)
		{
			this.client = client;
			this.host = host;
			this.port = port;
			this.token = token;
		}

		public bool Done { get; private set; }
		public RtsClient.PlayerInitResponse InitResponse { get; private set; }

		public void Update()
		{
			switch (step) {
			case Step.Connect:
				if (client.IsConnected) {
					client.Disconnect();
				}
				client.Init(host, port, token);
				if (!client.Connect()) {
					throw new SusanooException(MasterText.GetText(MasterText.RTS_CONNECT_FAILED), false);
				}
				timeout = Rts.GetTimeoutTime(0);
				step = Step.WaitConnected;
				break;
			case Step.WaitConnected:
				if (client.IsConnected) {
					received = null;
					client.OnReceivedPlayerInit = reply => received = reply;
					client.RtsPlayerInit();
					timeout = Rts.GetTimeoutTime(0);
					step = Step.WaitInitReply;
				} else if (IzanagiClient.GetTime() > timeout) {
					throw new SusanooException(MasterText.GetText(MasterText.RTS_CONNECT_FAILED), false);
				}
				break;
			case Step.WaitInitReply:
				RtsClient.PlayerInitResponse response = received;
				if (response != null) {
					client.OnReceivedPlayerInit = null;
					InitResponse = response;
					Done = true;
					step = Step.Done;
				} else if (!client.IsConnected) {
					throw new SusanooException(MasterText.GetText(MasterText.RTS_CONNECT_FAILED), false);
				} else if (IzanagiClient.GetTime() > timeout) {
					throw new SusanooException(MasterText.GetText(MasterText.TIMEDOUT), false);
				}
				break;
			}
		}
	}
}
