/*
 * Kicks a union member through the realtime client by sending the union id, target player and
 * comment; the reply goes to onReceiveUnionMemberKick, then to onReceive.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	using UnionMemberKickResponse = RtsClient.UnionMemberKickResponse;
	
	public class RtsUnionMemberKick : UnionMemberKick, IRtsCommand
	{
		public event System.Action<ICommand, RtsClient.RtsResponse> onReceive = delegate {};
		
		public System.Action<UnionMemberKickResponse> onReceiveUnionMemberKick;

		public void Send ()
		{
			Rts.SharedInstance().RtsMain.OnReceivedUnionMemberKick = (UnionMemberKickResponse response) =>
			{
				if(onReceiveUnionMemberKick != null)
				{
					onReceiveUnionMemberKick(response);
				}

				this.onReceive(this, response);
			};

			// Runs after the reply handler is set and before the kick request is sent.
			if(this.onSend != null) onSend();
			
			Rts.SharedInstance().RtsMain.UnionMemberKick(request.union_id, request.target_player_id, request.comment);
		}
	}
}
