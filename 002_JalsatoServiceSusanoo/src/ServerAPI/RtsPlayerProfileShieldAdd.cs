/*
 * Adds a profile shield through the realtime client. It passes the field object id and the
 * resource snapshots, and raises onReceive with the reply.
 */
using PlayerShieldAddResponse = Jalsato.Service.Susanoo.RtsClient.PlayerShieldAddResponse;

namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class RtsPlayerProfileShieldAdd : PlayerProfileShieldAdd, IRtsCommand
	{
		public event System.Action<ICommand, RtsClient.RtsResponse> onReceive = delegate {};
		public void Send ()
		{
			Rts.SharedInstance().RtsMain.OnReceivedPlayerShieldAdd = (PlayerShieldAddResponse response) =>
			{
				// Any status other than 1 throws SusanooException with a master text message, and
				// onReceive is not raised for that reply.
				if(response.status != 1)
				{
					throw new SusanooException (MasterText.GetText(111000000u), true);
				}

				this.onReceive (this, response);
			};
			Rts.SharedInstance().RtsMain.PlayerShieldAdd(request.field_object_id, request.materia_before, request.materia_after, request.orb_before, request.orb_after, request.crystal_before, request.crystal_after);
		}
	}
}
